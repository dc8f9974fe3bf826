/*
 * Builds ZATCA's tag-length-value QR payload from company data, the invoice header and values read
 * back from an already signed invoice file, then stores it in that file as a new
 * AdditionalDocumentReference. XDgSn.SignXML must have run first, because tags 6, 7 and 9 come
 * from the signature's invoice digest, ds:SignatureValue and ds:X509Certificate.
 */
using System;
using System.Formats.Asn1;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using ZATCA.Entity.Shared;

namespace ZATCA.BL.General
{
    public static class QR
    {
        /// <summary>Makes ZATCA's TLV QR (tags 1 to 9) from the company, the header and the signed XML at path, adds it to the XML after the PIH reference and returns it as base64.</summary>
        public static string Create(CompanyInfo CompInfo, TrHD hd, string path)
        {
            XInvoiceTool invoice = new XInvoiceTool(path);
            byte[] certificate = Convert.FromBase64String(invoice.Text("//ds:X509Certificate"));
            // An X.509 certificate is a DER SEQUENCE of tbsCertificate, signatureAlgorithm and
            // signatureValue, so skipping two elements leaves the issuer's signature bit string,
            // which becomes tag 9.
            AsnReader signed = new AsnReader(certificate, AsnEncodingRules.DER).ReadSequence();
            signed.ReadEncodedValue();
            signed.ReadEncodedValue();
            byte[] certificateSignature = signed.ReadBitString(out _);

            MemoryStream tlv = new MemoryStream();
            void Add(int tag, byte[] value)
            {
                tlv.WriteByte((byte)tag);
                // A length is one byte, and the cast keeps only the low 8 bits, so a 300-byte
                // value would be written with length 44.
                tlv.WriteByte((byte)value.Length);
                tlv.Write(value);
            }
            void AddText(int tag, string value) => Add(tag, Encoding.UTF8.GetBytes(value));
            AddText(1, CompInfo.Compony_Name);
            AddText(2, CompInfo.VATNO);
            // For a numeric ISSDAT such as 12345678, the pattern gives 1234-56-78.
            AddText(3, hd.ISSDAT.ToString("####-##-##") + "T" + hd.TIM.Trim());
            AddText(4, invoice.Text("/*/cac:LegalMonetaryTotal/cbc:TaxInclusiveAmount"));
            AddText(5, invoice.Text("/*/cac:TaxTotal/cbc:TaxAmount"));
            AddText(6, invoice.getInvoiceHash());
            AddText(7, invoice.Text("//ds:SignatureValue"));
            using (X509Certificate2 x509 = X509CertificateLoader.LoadCertificate(certificate))
                Add(8, x509.PublicKey.ExportSubjectPublicKeyInfo());
            Add(9, certificateSignature);
            string qr = Convert.ToBase64String(tlv.ToArray());

            // The QR reference is a deep copy of the PIH reference, so it gets the same Attachment
            // structure, and it goes right after it; with no PIH reference, pih is null and the
            // call throws.
            XmlNode pih = invoice.Doc.SelectSingleNode("/*/cac:AdditionalDocumentReference[cbc:ID='PIH']", invoice.Ns);
            XmlNode reference = pih.CloneNode(true);
            reference.SelectSingleNode("cbc:ID", invoice.Ns).InnerText = "QR";
            reference.SelectSingleNode(".//cbc:EmbeddedDocumentBinaryObject", invoice.Ns).InnerText = qr;
            pih.ParentNode.InsertAfter(reference, pih);
            invoice.Save();
            return qr;
        }
    }
}
