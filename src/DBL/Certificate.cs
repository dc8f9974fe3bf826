/*
 * Builds Chilkat Cert objects paired with their private keys from several sources: fixed file
 * paths, PEM files under cCookies.AppPath, base64 values held in cCookies, and the entity that
 * CSR.Create fills. Each Load variant creates a Cert, loads the certificate, loads a PrivateKey
 * and attaches it with SetPrivateKey. Load3 also exports the certificate as PEM and stores it in
 * cCookies.XCert. getBase64 and the out-parameter overload return certificate text rather than a
 * Cert.
 */
using Chilkat;
using System;
using System.Text;

namespace ZATCA.DBL
{
    public class Certificate
    {
       public static Chilkat.Cert Load()
        {
            Chilkat.Cert cert = new Chilkat.Cert();

            cert.LoadFromFile(@"C:\Users\devuser\Desktop\MyCert\cert.pem");

            Chilkat.PrivateKey pvk = new Chilkat.PrivateKey();
            pvk.LoadPem(@"C:\Users\devuser\Desktop\MyCert\ec-secp256k1-priv-key.pem");

            cert.SetPrivateKey(pvk);



            return cert;

        }


        public static Chilkat.Cert Load(ZATCA.Entity.CSR csr)
        {
            Chilkat.Cert cert = new Chilkat.Cert();
            // csr.Cer must hold a base64 certificate. csr.pk must hold base64 of UTF-8 JWK text,
            // the form CSR.Create writes, so the key goes from base64 to bytes to string before
            // LoadJwk.
            bool opr = cert.LoadFromBase64(csr.Cer);

            Chilkat.PrivateKey pvk = new Chilkat.PrivateKey();

            string jwk = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(csr.pk));
            
            opr = pvk.LoadJwk(jwk);

           

            opr = cert.SetPrivateKey(pvk);

            return cert;

        }



        public static Chilkat.Cert Load2()
        {
            Chilkat.Cert cert = new Chilkat.Cert();

            // cCookies.CCSID must be set before this call, because its binarySecurityToken is
            // loaded as base64 certificate data.
            bool opr = cert.LoadFromBase64(cCookies.CCSID.binarySecurityToken);

            Chilkat.PrivateKey pvk = new Chilkat.PrivateKey();
            pvk.LoadPem(@"C:\Users\devuser\Desktop\MyCert\PriviateKey.pem");

            cert.SetPrivateKey(pvk);

            return cert;

        }

        public static Chilkat.Cert Load3()
        {

            Chilkat.Cert cert = new Chilkat.Cert();
            bool opr = cert.LoadFromBase64(cCookies.Base64Certificate);

            Chilkat.PrivateKey pvk = new Chilkat.PrivateKey();

            Chilkat.BinData bdPvkPw = new Chilkat.BinData();
            // cCookies.PrivateKey is treated as text, turned into UTF-8 bytes and passed to
            // LoadAnyFormat, which detects the key format itself.
            bdPvkPw.LoadBinary(Encoding.UTF8.GetBytes(cCookies.PrivateKey));
            opr = pvk.LoadAnyFormat(bdPvkPw, "123");

            opr = cert.SetPrivateKey(pvk);

            string filename=@"C:\Users\devuser\Desktop\MyCert\Test\";
            //==================
            opr = cert.ExportCertPemFile(filename + @"\Cer.pem");

            // Storing the pair in cCookies.XCert makes it available to other code through shared
            // state.
            cCookies.XCert = cert;

            return cert;
        }


        public static Chilkat.Cert LoadFromFolder()
        {
            Chilkat.Cert cert = new Chilkat.Cert();

            cert.LoadFromFile($"{cCookies.AppPath}/DATA/cer.pem");

            Chilkat.PrivateKey pvk = new Chilkat.PrivateKey();
            pvk.LoadPem($"{cCookies.AppPath}/DATA/key.pem");

            cert.SetPrivateKey(pvk);

            return cert;

        }

        public static string getBase64()
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert = new System.Security.Cryptography.X509Certificates.X509Certificate2($"{cCookies.AppPath}/DATA/cer.pem", "XXXXXXXXXXXXXX", System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable);
            
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.AppendLine("-----BEGIN CERTIFICATE-----");
            // The exported DER bytes are base64-encoded with line breaks and wrapped in BEGIN/END
            // CERTIFICATE lines. The resulting PEM text is then passed whole to Base64.EncodeTo64.
            builder.AppendLine(Convert.ToBase64String(cert.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Cert, "XXXXXXXXXXXXXX"), Base64FormattingOptions.InsertLineBreaks));
            builder.AppendLine("-----END CERTIFICATE-----");

            return (ZATCA.Base64.EncodeTo64(builder.ToString()));

        }
       public static Chilkat.Cert LoadFromOnBoardingFolder()
        {
            Chilkat.Cert cert = new Chilkat.Cert();
            cert.LoadFromFile($"{cCookies.AppPath}/ONBOARDING/cert.pem");

            Chilkat.PrivateKey pvk = new Chilkat.PrivateKey();
            pvk.LoadPem($"{cCookies.AppPath}/ONBOARDING/key.pem");

            cert.SetPrivateKey(pvk);

            return cert;

        }

        /// <summary>
        /// Returns the onboarding certificate and key as raw file text instead of a Cert, reading
        /// the same two files as the overload above.
        /// </summary>
        public static void LoadFromOnBoardingFolder(out string strCer,out string strPK)
        {          
             strCer = System.IO.File.ReadAllText($"{cCookies.AppPath}/ONBOARDING/cert.pem");
             strPK = System.IO.File.ReadAllText($"{cCookies.AppPath}/ONBOARDING/key.pem");
           
        }

    }
}
