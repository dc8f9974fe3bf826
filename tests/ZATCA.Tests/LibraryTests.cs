/*
 * Tests the parts below cUBL: CSR creation, certificate loading, InvTool's totals, UBLTool's code
 * tables and cCookies' gateway names and licence check. Most tests that touch files or totals call
 * Setup.NewAppPath first, because these settings are static and carry over between tests.
 */
using System;
using System.Diagnostics;
using System.Formats.Asn1;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Xunit;
using ZATCA.DBL;
using ZATCA.Entity.Shared;

namespace ZATCA.Tests
{
    public class LibraryTests
    {
        [Theory]
        [InlineData(0, 0, "0100", "PREZATCA-Code-Signing")]
        [InlineData(1, 2, "1000", "ZATCA-Code-Signing")]
        [InlineData(2, 1, "1100", "PREZATCA-Code-Signing")]
        public void CSR_Create_makes_the_onboarding_request_and_its_key(int sysInvType, int api, string title, string template)
        {
            Setup.NewAppPath();
            cCookies.ZatcaAPI = api;
            // The cases map sysInvType 0, 1 and 2 to titles 0100, 1000 and 1100. Only api 1 gives
            // the template ZATCA-Code-Signing.
            Entity.CSR csr = new DBL.CSR().Create("PC1", "Main Branch", "POS-1", "Jeddah", Setup.VATNO, "Test Co", sysInvType);

            // UnsafeLoadCertificateExtensions keeps the request's extensions in
            // CertificateExtensions so they can be read below.
            CertificateRequest request = CertificateRequest.LoadSigningRequestPem(Encoding.UTF8.GetString(Convert.FromBase64String(csr.csr)),
                HashAlgorithmName.SHA256, CertificateRequestLoadOptions.UnsafeLoadCertificateExtensions);
            Assert.Equal("CN=POS-1, O=Test Co, OU=Main Branch, C=SA", request.SubjectName.Name);
            // The template name is expected first and the subject alternative name second.
            X509Extension templateName = request.CertificateExtensions[0], subjectAltName = request.CertificateExtensions[1];
            // The template name is stored as a single DER PrintableString.
            Assert.Equal(template, new AsnReader(templateName.RawData, AsnEncodingRules.DER).ReadCharacterString(UniversalTagNumber.PrintableString));
            // The alternative name is one DirName. Its SN ends with the first argument, "3-PC1",
            // and UID, registeredAddress and title come from the arguments.
            Assert.Equal($"DirName:/SN=1-melteRo|2-V01|3-PC1/UID={Setup.VATNO}/title={title}/registeredAddress=Jeddah/businessCategory=FS",
                new AsnEncodedData(subjectAltName.Oid, subjectAltName.RawData).Format(false));
            using ECDsa key = Setup.Key(csr.pk);
            // The request's public key must match the key stored as pk.
            Assert.Equal(request.PublicKey.ExportSubjectPublicKeyInfo(), key.ExportSubjectPublicKeyInfo());

            File.Delete(cCookies.AppPath + "/CSR.csr");
            // With CSR.csr gone from AppPath, Create returns null instead of throwing.
            Assert.Null(new DBL.CSR().Create("PC1", "Main Branch", "POS-1", "Jeddah", Setup.VATNO, "Test Co", sysInvType));
        }

        [Fact]
        public void Certificate_loads_with_its_private_key_from_each_source()
        {
            Setup.NewAppPath();
            Entity.CSR csr = Setup.Onboard();
            string pem = File.ReadAllText(cCookies.AppPath + "/DATA/cer.pem");
            // Onboard writes one certificate and key to both DATA and ONBOARDING, so all three
            // loaders must give the same PEM and a private key.
            foreach (Chilkat.Cert cert in new[] { Certificate.Load(csr), Certificate.LoadFromFolder(), Certificate.LoadFromOnBoardingFolder() })
            {
                Assert.Equal(pem, cert.ExportCertPem());
                Assert.Contains("PRIVATE KEY", cert.GetPrivateKeyPem());
            }
            Certificate.LoadFromOnBoardingFolder(out string strCer, out string strPK);
            Assert.Equal(pem, strCer);
            Assert.Contains("PRIVATE KEY", strPK);
            using X509Certificate2 fromBase64 = X509Certificate2.CreateFromPem(Encoding.UTF8.GetString(Convert.FromBase64String(Certificate.getBase64())));
            Assert.Equal(csr.Cer, Convert.ToBase64String(fromBase64.RawData));
        }

        [Fact]
        public void InvTool_totals_come_from_the_header_by_method_1_and_from_the_lines_by_method_2()
        {
            Setup.NewAppPath();
            var (hd, dt) = Setup.Invoice();
            hd.DISAMT = 10;
            hd.VATLIN = 13.50m;
            // Method 1 takes tax from the header: 13.50, with 120 lines less discount 10 giving
            // 110 exclusive and 123.50 inclusive. Method 2 takes tax from the lines: 15% of 100 is
            // 15, so inclusive is 125.
            InvTool.Fill_Invoice_Totals(1, hd, dt);
            Assert.Equal((13.50m, 120m, 110m, 123.50m), (InvTool.TaxAmount, InvTool.LineExtensionAmount, InvTool.TaxExclusiveAmount, InvTool.TaxInclusiveAmount));
            InvTool.Fill_Invoice_Totals(2, hd, dt);
            Assert.Equal((15m, 120m, 110m, 125m), (InvTool.TaxAmount, InvTool.LineExtensionAmount, InvTool.TaxExclusiveAmount, InvTool.TaxInclusiveAmount));
        }

        [Fact]
        public void InvTool_Fill_Items_Discount_spreads_the_header_discount_over_the_lines_only_under_F()
        {
            Setup.NewAppPath();
            var (hd, dt) = Setup.Invoice();
            hd.DISAMT = 12;
            InvTool.Fill_Items_Discount(hd, dt);
            Assert.Equal((100m, 120m, 100m), (InvTool.VATAMT, InvTool.LINESTOTAL, hd.VATAMT));
            cCookies.ISystem = 'F';
            InvTool.Fill_Items_Discount(hd, dt);
            Assert.Equal((90m, 108m, 90m), (InvTool.VATAMT, InvTool.LINESTOTAL, hd.VATAMT));
        }

        [Fact]
        public void UBLTool_codes_follow_the_movement_under_M_and_F()
        {
            // system, movement, card amount, type code, return, payment means
            var cases = new (char, int, decimal, string, bool, string)[]
            {
                ('M', 31, 0, "388", false, "10"), ('M', 31, 5, "388", false, "48"), ('M', 34, 0, "388", false, "30"),
                ('M', 21, 0, "381", true, "10"), ('M', 24, 0, "381", true, "30"), ('M', 99, 0, "383", true, "10"),
                ('F', 3, 5, "388", false, "48"), ('F', 7, 0, "388", false, "30"), ('F', 4, 0, "381", true, "10"),
                ('F', 20, 0, "381", true, "30"), ('F', 21, 0, "381", true, "10"), ('F', 35, 0, "383", true, "10")
            };
            // The pairs show the payment code turns to 48 when CARDAMT is above zero. Otherwise it
            // follows the movement, e.g. 34 under 'M' gives 30.
            foreach (var (system, movement, card, code, isReturn, payment) in cases)
            {
                cCookies.ISystem = system;
                var expected = (code, isReturn, payment);
                Assert.Equal(expected, (UBLTool.getNoteValute(movement), UBLTool.IS_Return(movement), UBLTool.getPayment(new TrHD { MOVMNT = movement, CARDAMT = card })));
            }
            // The type 'T' selects name 0100000 and 'S' selects 0200000, whatever the movement.
            Assert.Equal(("0100000", "381"), (UBLTool.getCODE(21, 'T').name, UBLTool.getCODE(21, 'T').Value));
            Assert.Equal("0200000", UBLTool.getCODE(3, 'S').name);

            var (_, dt) = Setup.Invoice();
            // A 15% line is category S at 15. A 0% line is Z, and getZeroVAT sums the zero-rated
            // base, 20.
            Assert.Equal(("S", 15m), (UBLTool.getLineVATCat(dt[0]).TypeCode, UBLTool.getLineVATCat(dt[0]).Percentage));
            Assert.Equal("Z", UBLTool.getLineVATCat(dt[1]).TypeCode);
            Assert.Equal(20m, UBLTool.getZeroVAT(dt, null));
        }

        [Fact]
        public void cCookies_names_the_gateway_in_use_and_only_core_is_not_simulation()
        {
            foreach (var (api, name) in new[] { (0, "Developer API"), (1, "simulation API"), (2, "Core API") })
            {
                cCookies.ZatcaAPI = api;
                // Only api 2 is not simulation. Each name is expected from getAPIDec both with and
                // without the code passed in.
                Assert.Equal((name, name, api != 2), (cCookies.getAPIDec(), cCookies.getAPIDec(api.ToString()), cCookies.Is_Simulation()));
            }
            // An unknown code gives an empty name, not an exception.
            Assert.Equal("", cCookies.getAPIDec("9"));
        }

        [Fact]
        public void cCookies_UnLookChilkat_stays_locked_without_a_licence()
        {
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(listener);
            // The listener is removed in finally so later tests do not write into this log.
            try { cCookies.UnLookChilkat(); }
            finally { Trace.Listeners.Remove(listener); }
            // The stub's UnlockBundle refuses, so the log must hold its "refused" and no
            // "Unlocked".
            Assert.Contains("refused", log.ToString());
            Assert.DoesNotContain("Unlocked", log.ToString());
        }
    }
}
