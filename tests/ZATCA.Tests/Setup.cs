/*
 * Acts as the library's caller for the tests. NewAppPath builds a temporary AppPath and resets
 * cCookies, Onboard makes a CSR and a self-signed certificate for its key, Invoice builds a fixed
 * sale, and Ubl wraps it in a cUBL. NewAppPath has to come before Onboard, which writes under
 * cCookies.AppPath and needs CSR.csr there. Parallel runs are turned off because every test uses
 * the static cCookies and WebAPI settings.
 */
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using ZATCA.DBL;
using ZATCA.Entity.Shared;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ZATCA.Tests
{
    /// <summary>What the library's caller does: an AppPath, onboarding with a self-signed certificate, an invoice of two lines.</summary>
    static class Setup
    {
        public const string PIH = "NWZlY2ViNjZmZmM4NmYzOGQ5NTI3ODZjNmQ2OTZjNzljMmRiYzIzOWRkNGU5MWI0NjcyOWQ3M2EyN2ZiNTdlOQ==";
        public const string VATNO = "300000000000003";

        /// <summary>
        /// ISystem, ZatcaAPI and rounding are set on every call because tests change them, e.g. to
        /// 'F' or api 2.
        /// </summary>
        public static string NewAppPath()
        {
            string app = Directory.CreateTempSubdirectory("zatca").FullName;
            foreach (string folder in new[] { "EINV", "ONBOARDING", "DATA" })
                Directory.CreateDirectory(Path.Combine(app, folder));
            // CSR.Create needs this file in AppPath.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "CSR.csr"), Path.Combine(app, "CSR.csr"));
            cCookies.AppPath = app;
            cCookies.ISystem = 'M';
            cCookies.ZatcaAPI = 0;
            cCookies.rounding = 2;
            return app;
        }

        /// <summary>The CSR's key from its JWK (pk).</summary>
        public static ECDsa Key(string pk)
        {
            using JsonDocument jwk = JsonDocument.Parse(Convert.FromBase64String(pk));
            // Each JWK member is base64url and is decoded on its own.
            byte[] Part(string name) => Base64Url.DecodeFromChars(jwk.RootElement.GetProperty(name).GetString());
            return ECDsa.Create(new ECParameters
            {
                Curve = ECCurve.CreateFromFriendlyName(jwk.RootElement.GetProperty("crv").GetString()),
                Q = new ECPoint { X = Part("x"), Y = Part("y") },
                D = Part("d")
            });
        }

        /// <summary>Onboards as ZATCA would: a self-signed certificate for the CSR's key, in ONBOARDING/ and DATA/ and in cCookies.</summary>
        public static Entity.CSR Onboard()
        {
            // The CSR's own key signs a self-signed certificate valid from a day ago, standing in
            // for the issued one.
            Entity.CSR csr = new DBL.CSR().Create("PC1", "Main Branch", "POS-1", "Riyadh", VATNO, "Test Co", 2);
            using ECDsa key = Key(csr.pk);
            using X509Certificate2 cert = new CertificateRequest("CN=POS-1", key, HashAlgorithmName.SHA256)
                .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            // Certificate and key are written to both folders. The key lands as key.pem beside
            // each cert file, i.e. ONBOARDING/key.pem and DATA/key.pem.
            foreach (string file in new[] { "ONBOARDING/cert.pem", "DATA/cer.pem" })
            {
                File.WriteAllText(Path.Combine(cCookies.AppPath, file), cert.ExportCertificatePem());
                File.WriteAllText(Path.Combine(cCookies.AppPath, Path.GetDirectoryName(file), "key.pem"), key.ExportECPrivateKeyPem());
            }
            csr.Cer = Convert.ToBase64String(cert.RawData);
            csr.sec = "secret";
            // CCSID holds the pair for the compliance check. Base64Certificate and Secr hold the
            // same pair for reporting and clearance.
            cCookies.CCSID = new Entity.ResponseObject { binarySecurityToken = csr.Cer, secret = csr.sec };
            cCookies.Base64Certificate = csr.Cer;
            cCookies.Secr = csr.sec;
            return csr;
        }

        /// <summary>A cash sale (movement 31) of 2 x 50.00 at 15% VAT and 1 x 20.00 zero-rated, to a customer with a VAT number.</summary>
        public static (TrHD, List<TrDT>) Invoice()
        {
            // TOTAL 120 is 2 x 50 + 20, VATLIN 15 is 15% of 100, and CASHAMT 135 is their sum.
            // ourref "6" becomes the billing reference on a return, and ISSDAT with TIM gives the
            // QR time 2026-12-11T10:15:00.
            var hd = new TrHD
            {
                INVNO = 7, ISSDAT = 20261211, TIM = "10:15:00", MOVMNT = 31, UUID = Guid.NewGuid().ToString(), REMARK = "",
                TOTAL = 120.00m, VATLIN = 15.00m, CASHAMT = 135.00m, ourref = "6", Customer_Name = "Buyer Co", Customer_VATNO = "311111111100003",
                IdentificationCode = "TIN", StreetName = "King Fahd Rd", BuildingNumber = "1234", PlotIdentification = "5678",
                CitySubdivisionName = "Olaya", CityName = "Riyadh", PostalZone = "12345"
            };
            var dt = new List<TrDT>
            {
                new TrDT { INVLN = 1, ITMCODE = "A", ITMNAME = "Item A", ITMQTY = 2, PRIC = 50.00m, VAT = 15 },
                new TrDT { INVLN = 2, ITMCODE = "B", ITMNAME = "Medicine B", ITMQTY = 1, PRIC = 20.00m, VAT = 0 }
            };
            return (hd, dt);
        }

        /// <summary>The caller's order: totals of the lines, then cUBL with the header, lines and company.</summary>
        public static cUBL Ubl(TrHD hd, List<TrDT> dt)
        {
            // Lines are filled before cUBL is built. Under 'M' this sets hd.VATAMT to the 15%
            // base, 100.
            InvTool.Fill_Items_Discount(hd, dt);
            return new cUBL
            {
                hd = hd, dt = dt,
                CompInfo = new CompanyInfo
                {
                    Compony_Name = "Test Co", VATNO = VATNO, RegisterNo = "1010010000", StreetName = "Olaya St", BuildingNumber = "4321",
                    PlotIdentification = "8765", CitySubdivisionName = "Sulaimania", CityName = "Riyadh", PostalZone = "54321"
                }
            };
        }
    }
}
