/*
 * Base64 of a string's UTF-8 bytes; WebAPI builds its Basic credentials with it.
 */
using System;
using System.Text;

namespace ZATCA
{
    public static class Base64
    {
        public static string EncodeTo64(string toEncode)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(toEncode));
        }
    }
}
