/*
 * Checks the invoice cUBL builds from Setup's two-line sale. The first test reads the
 * UblSharp.InvoiceType from Create, for a sale and then for a return. The second signs through
 * CreateEInvoice and checks the saved file's hash, signature, certificate and QR tags against the
 * gateway's own helpers, Gateway.HashedPart and Gateway.QrTag.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using Xunit;
using ZatcaGateway;
using ZATCA.DBL;

namespace ZATCA.Tests
{
    public class InvoiceTests
    {
        [Fact]
        public void cUBL_Create_builds_the_invoice_with_its_parties_VAT_breakdown_and_note_reference()
        {
            Setup.NewAppPath();
            var (hd, dt) = Setup.Invoice();
            cUBL ubl = Setup.Ubl(hd, dt);
            // Movement 31 with type 'S' must give type code 388 named 0200000.
            UblSharp.InvoiceType invoice = ubl.Create(hd, dt, Setup.PIH, 5, 'S', 1);

            Assert.Equal(hd.UUID, invoice.UUID.Value);
            Assert.Equal(("388", "0200000"), (invoice.InvoiceTypeCode.Value, invoice.InvoiceTypeCode.name));
            var supplier = invoice.AccountingSupplierParty.Party;
            // The supplier is identified by RegisterNo under scheme CRN.
            Assert.Equal(("CRN", "1010010000", Setup.VATNO), (supplier.PartyIdentification[0].ID.schemeID, supplier.PartyIdentification[0].ID.Value, supplier.PartyTaxScheme[0].CompanyID.Value));
            var customer = invoice.AccountingCustomerParty.Party;
            // Under identification code TIN, the customer has only a tax scheme with its VAT
            // number. Under NAT, below, it has only a party identification.
            Assert.Null(customer.PartyIdentification);
            Assert.Equal("311111111100003", customer.PartyTaxScheme[0].CompanyID.Value);
            var subtotals = invoice.TaxTotal[1].TaxSubtotal.Select(s => (s.TaxCategory.ID.Value, s.TaxableAmount.Value, s.TaxAmount.Value));
            // Worked subtotals: the 15% line is 2 x 50 = 100 with tax 15, and the 0% line is 20
            // under Z with tax 0.
            Assert.Equal(new[] { ("S", 100m, 15m), ("Z", 20m, 0m) }, subtotals);
            Assert.Null(invoice.BillingReference);

            hd.MOVMNT = 21;
            hd.IdentificationCode = "NAT";
            // Movement 21 with type 'T' must give code 381 named 0100000. The billing reference
            // must then carry hd.ourref, which is "6".
            invoice = ubl.Create(hd, dt, Setup.PIH, 6, 'T', 1);
            Assert.Equal(("381", "0100000"), (invoice.InvoiceTypeCode.Value, invoice.InvoiceTypeCode.name));
            Assert.Equal("6", invoice.BillingReference[0].InvoiceDocumentReference.ID.Value);
            customer = invoice.AccountingCustomerParty.Party;
            Assert.Equal(("NAT", "311111111100003"), (customer.PartyIdentification[0].ID.schemeID, customer.PartyIdentification[0].ID.Value));
            Assert.Null(customer.PartyTaxScheme);
        }

        [Fact]
        public void cUBL_CreateEInvoice_signs_the_invoice_adds_its_QR_and_keeps_it_on_disk()
        {
            Setup.NewAppPath();
            Entity.CSR csr = Setup.Onboard();
            var (hd, dt) = Setup.Invoice();
            Entity.Invoice result = Setup.Ubl(hd, dt).CreateEInvoice(2026, 31, 1, 7, Setup.PIH, 5, 'S', csr);

            string path = cCookies.AppPath + "/EINV/2026-31-1-7.xml";
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(path)), result.invoice);
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(path);
            string Value(string name) => doc.GetElementsByTagName(name)[0].InnerText;
            // The digest is recomputed with the gateway's HashedPart of the saved file. It must
            // equal both invoiceHash and ds:DigestValue.
            byte[] hash = SHA256.HashData(Gateway.HashedPart(doc));
            Assert.Equal((hd.UUID, Convert.ToBase64String(hash), result.invoiceHash), (result.uuid, result.invoiceHash, Value("ds:DigestValue")));

            using X509Certificate2 certificate = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(Value("ds:X509Certificate")));
            Assert.Equal(csr.Cer, Convert.ToBase64String(certificate.RawData));
            // The signature is checked over that hash with the certificate's key, in DER (RFC
            // 3279) form.
            Assert.True(certificate.GetECDsaPublicKey().VerifyHash(hash, Convert.FromBase64String(Value("ds:SignatureValue")), DSASignatureFormat.Rfc3279DerSequence));

            // The QR is the EmbeddedDocumentBinaryObject under the element whose ID child is "QR".
            string qr = doc.SelectSingleNode("//*[*[local-name()='ID']='QR']//*[local-name()='EmbeddedDocumentBinaryObject']").InnerText;
            Assert.Equal(result.QR, qr);
            // Tags 1 to 7 carry seller name, VAT number, the timestamp from ISSDAT 20261211 and
            // TIM 10:15:00, total 135.00, VAT 15.00, hash and signature. Tag 8 is the public key
            // info, and tag 9 is over 64 bytes and ends the certificate.
            Assert.Equal(new[] { "Test Co", Setup.VATNO, "2026-12-11T10:15:00", "135.00", "15.00", result.invoiceHash, Value("ds:SignatureValue") },
                Enumerable.Range(1, 7).Select(tag => Encoding.UTF8.GetString(Gateway.QrTag(qr, tag))));
            Assert.Equal(certificate.PublicKey.ExportSubjectPublicKeyInfo(), Gateway.QrTag(qr, 8));
            Assert.True(Gateway.QrTag(qr, 9).Length > 64 && certificate.RawData.AsSpan().EndsWith(Gateway.QrTag(qr, 9)));

            // Two invoices numbered 7 or 17 under another movement or book must not overwrite
            // 2026-31-1-7.xml.
            foreach (var (movement, book, number) in new[] { (3, 1, 17), (31, 2, 7) })
            {
                (hd, dt) = Setup.Invoice();
                Setup.Ubl(hd, dt).CreateEInvoice(2026, movement, book, number, Setup.PIH, 5, 'S', csr);
            }
            Assert.Equal(result.invoice, Convert.ToBase64String(File.ReadAllBytes(path)));
        }
    }
}
