/*
 * Signs an invoice file with the certificate's ECDSA key. The canonical invoice part from
 * XInvoiceTool.HashedPart is hashed with SHA-256 and also signed. XAdES signed properties naming
 * the certificate are built and hashed. A ds:Signature holding both digests, the signature value,
 * the certificate and the properties is then appended inside sac:SignatureInformation and saved.
 * Because HashedPart leaves out UBLExtensions, inserting the signature there does not change the
 * hashed bytes, and QR.Create later reads the digest, signature value and certificate back from
 * this output.
 */
using System;
using System.Globalization;
using System.Numerics;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace ZATCA.BL.General
{
    /// <summary>Signs an invoice XML in place (XAdES, as ZATCA publishes it) inside the sac:SignatureInformation that cUBL.CreateExt() wrote.</summary>
    public class XDgSn
    {
        const string Xades = "http://uri.etsi.org/01903/v1.3.2#";
        const string Ds = "http://www.w3.org/2000/09/xmldsig#";
        const string Sha256 = "http://www.w3.org/2001/04/xmlenc#sha256";

        public bool OnBoarding { get; set; }
        public string XMLFILE { get; set; }

        public void SignXML(string path, Entity.CSR CerData)
        {
            // With OnBoarding set, CerData is not used and the certificate comes from the
            // onboarding folder.
            Chilkat.Cert cert = OnBoarding ? DBL.Certificate.LoadFromOnBoardingFolder() : DBL.Certificate.Load(CerData);
            using ECDsa key = ECDsa.Create();
            key.ImportFromPem(cert.GetPrivateKeyPem());
            using X509Certificate2 x509 = X509Certificate2.CreateFromPem(cert.ExportCertPem());

            XInvoiceTool invoice = new XInvoiceTool(path);
            byte[] hashed = invoice.HashedPart();
            string invoiceHash = Convert.ToBase64String(SHA256.HashData(hashed));
            // Rfc3279DerSequence writes the signature as a DER SEQUENCE of r and s, instead of
            // .NET's default fixed-length concatenation of r and s.
            string signatureValue = Convert.ToBase64String(key.SignData(hashed, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence));

            // SerialNumber is big-endian hex, and HexNumber parsing treats a first digit of 8 or
            // more as a sign bit; the leading 0 keeps the value positive, e.g. FF gives -1 but 0FF
            // gives 255.
            string serial = BigInteger.Parse("0" + x509.SerialNumber, NumberStyles.HexNumber).ToString();
            // This text is used twice: parsed on its own to compute propertiesHash, and embedded
            // in QualifyingProperties below. The issuer name is escaped because it goes into XML
            // text.
            string signedProperties =
                $"<xades:SignedProperties xmlns:xades=\"{Xades}\" xmlns:ds=\"{Ds}\" Id=\"xadesSignedProperties\"><xades:SignedSignatureProperties>" +
                $"<xades:SigningTime>{DateTime.UtcNow:yyyy-MM-ddTHH:mm:ss}</xades:SigningTime><xades:SigningCertificate><xades:Cert>" +
                $"<xades:CertDigest><ds:DigestMethod Algorithm=\"{Sha256}\"/><ds:DigestValue>{Convert.ToBase64String(x509.GetCertHash(HashAlgorithmName.SHA256))}</ds:DigestValue></xades:CertDigest>" +
                $"<xades:IssuerSerial><ds:X509IssuerName>{SecurityElement.Escape(x509.Issuer)}</ds:X509IssuerName><ds:X509SerialNumber>{serial}</ds:X509SerialNumber></xades:IssuerSerial>" +
                "</xades:Cert></xades:SigningCertificate></xades:SignedSignatureProperties></xades:SignedProperties>";
            XmlDocument properties = new XmlDocument { PreserveWhitespace = true };
            properties.LoadXml(signedProperties);
            string propertiesHash = Convert.ToBase64String(SHA256.HashData(XInvoiceTool.Canonical(properties)));

            // Each XPath transform excludes one of the three parts that HashedPart removes, so the
            // declared transforms match the bytes that invoiceHash was computed over.
            string xpath = "<ds:Transform Algorithm=\"http://www.w3.org/TR/1999/REC-xpath-19991116\"><ds:XPath>not(//ancestor-or-self::{0})</ds:XPath></ds:Transform>";
            XmlDocumentFragment signature = invoice.Doc.CreateDocumentFragment();
            signature.InnerXml =
                $"<ds:Signature xmlns:ds=\"{Ds}\" Id=\"signature\"><ds:SignedInfo>" +
                "<ds:CanonicalizationMethod Algorithm=\"http://www.w3.org/2006/12/xml-c14n11\"/>" +
                "<ds:SignatureMethod Algorithm=\"http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256\"/>" +
                "<ds:Reference Id=\"invoiceSignedData\" URI=\"\"><ds:Transforms>" +
                string.Format(xpath, "ext:UBLExtensions") + string.Format(xpath, "cac:Signature") +
                string.Format(xpath, "cac:AdditionalDocumentReference[cbc:ID='QR']") +
                "<ds:Transform Algorithm=\"http://www.w3.org/2006/12/xml-c14n11\"/></ds:Transforms>" +
                $"<ds:DigestMethod Algorithm=\"{Sha256}\"/><ds:DigestValue>{invoiceHash}</ds:DigestValue></ds:Reference>" +
                "<ds:Reference Type=\"http://www.w3.org/2000/09/xmldsig#SignatureProperties\" URI=\"#xadesSignedProperties\">" +
                $"<ds:DigestMethod Algorithm=\"{Sha256}\"/><ds:DigestValue>{propertiesHash}</ds:DigestValue></ds:Reference></ds:SignedInfo>" +
                $"<ds:SignatureValue>{signatureValue}</ds:SignatureValue>" +
                $"<ds:KeyInfo><ds:X509Data><ds:X509Certificate>{Convert.ToBase64String(x509.RawData)}</ds:X509Certificate></ds:X509Data></ds:KeyInfo>" +
                $"<ds:Object><xades:QualifyingProperties xmlns:xades=\"{Xades}\" Target=\"signature\">{signedProperties}</xades:QualifyingProperties></ds:Object>" +
                "</ds:Signature>";
            // Throws if the file has no sac:SignatureInformation under UBLExtensions, since
            // SelectSingleNode then returns null.
            invoice.Doc.SelectSingleNode("/*/ext:UBLExtensions//sac:SignatureInformation", invoice.Ns).AppendChild(signature);
            invoice.Save();
        }
    }
}
