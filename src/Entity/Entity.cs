/*
 * Data holders for certificate signing fields, invoices with their hash and QR text, API response
 * tokens and VAT rates. Only CSR and Invoice carry System.Text.Json attributes that change their
 * serialized form.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ZATCA.Entity
{
    [Serializable]
    public class CSR
    {
        /// <summary>
        /// JsonPropertyOrder fixes the JSON field order from mcid through SYSINVTYPE, whatever
        /// order the properties are declared in.
        /// </summary>
        [JsonPropertyOrder(1)]
        public String mcid { get; set; }
        [JsonPropertyOrder(2)]
        public String csr { get; set; }

        [JsonPropertyOrder(3)]
        public String Cer { get; set; }

        [JsonPropertyOrder(4)]
        public String pk { get; set; }

        [JsonPropertyOrder(5)]
        public String sec { get; set; }

        [JsonPropertyOrder(6)]
        public Int32 SYSINVTYPE { get; set; }
    }

    public class Invoice
    {
        public String invoiceHash { get; set; }
        public String uuid { get; set; }
        public String invoice { get; set; }

        /// <summary>
        /// CLEARED starts false and ErrMsg starts empty, not null, so a new Invoice can be read
        /// without null checks on these two.
        /// </summary>
        public bool CLEARED { get; set; } = false;

        /// <summary>
        /// JsonIgnore leaves QR out of any JSON written from this type. SInvoice keeps QR as a
        /// normal property.
        /// </summary>
        [JsonIgnore]
        public String QR { get; set; }
        public string ErrMsg { get; set; } = "";


    }


    public class InvoiceResponce
    {
        public string invoiceHash { get; set; }
        public string status { get; set; }
        public List<object> warnings { get; set; }
        public List<object> errors { get; set; }
    }

    public class ResponseObject
    {
        /// <summary>
        /// UInt64, so a negative requestID in JSON cannot bind.
        /// </summary>
        public UInt64 requestID { get; set; }
        public String dispositionMessage { get; set; }
        public String binarySecurityToken { get; set; }
        public String secret { get; set; }
    }

    public class VAT
    {
        public decimal Percentage { get; set; }
        public String TypeCode { get; set; }
    }

    [Serializable]
    public class SInvoice
    {
        public String invoiceHash { get; set; }
        public String uuid { get; set; }
        public String invoice { get; set; }
        public String QR { get; set; }
    }

}
