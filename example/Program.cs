// Plays the library's caller: onboarding, then invoices through each gateway job.
// Argument: the gateway's address, e.g. http://127.0.0.1:5080/ where the gateway stand-in listens.
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using ZATCA;
using ZATCA.API;
using ZATCA.BL.General;
using ZATCA.DBL;
using ZATCA.Entity.Shared;

// Trace output goes to the console before the licence check on the next line, so the message that
// check writes to Trace is shown.
Trace.Listeners.Add(new ConsoleTraceListener());
cCookies.UnLookChilkat();

// A fresh temporary folder serves as AppPath. EINV and ONBOARDING are created here because the
// library and this program write the invoice, certificate and key files into them.
string app = Directory.CreateTempSubdirectory("zatca-example").FullName;
Directory.CreateDirectory(app + "/EINV");
Directory.CreateDirectory(app + "/ONBOARDING");
// CSR.csr must sit in AppPath before CSR.Create runs. Without it, Create returns null, as
// LibraryTests checks.
File.Copy(Path.Combine(AppContext.BaseDirectory, "CSR.csr"), app + "/CSR.csr");
cCookies.AppPath = app;
cCookies.ISystem = 'M';
// ZatcaAPI 0 is the gateway that getAPIDec names "Developer API". Its address is then replaced by
// the first argument, so running without an argument throws.
cCookies.ZatcaAPI = 0;
WebAPI.BaseAddress = args[0];
Console.WriteLine($"AppPath {app}, {cCookies.getAPIDec()} replaced by {args[0]}");

// The last argument, 2, gives the certificate title "1100" in LibraryTests.
ZATCA.Entity.CSR csr = new ZATCA.DBL.CSR().Create("PC1", "Main Branch", "POS-1", "Riyadh", "300000000000003", "Example Co", 2);
// csr.csr holds the base64 of the PEM request, so one decode prints it as text.
Console.WriteLine(Encoding.UTF8.GetString(Convert.FromBase64String(csr.csr)));

// ZATCA's part of onboarding, played here: a self-signed certificate for the CSR's key.
using JsonDocument jwk = JsonDocument.Parse(Convert.FromBase64String(csr.pk));
// csr.pk is the base64 of a JWK whose members are base64url, so each member is decoded on its own.
byte[] Part(string name) => Base64Url.DecodeFromChars(jwk.RootElement.GetProperty(name).GetString());
using ECDsa key = ECDsa.Create(new ECParameters
{
    Curve = ECCurve.CreateFromFriendlyName(jwk.RootElement.GetProperty("crv").GetString()),
    Q = new ECPoint { X = Part("x"), Y = Part("y") },
    D = Part("d")
});
using X509Certificate2 certificate = new CertificateRequest("CN=POS-1", key, HashAlgorithmName.SHA256)
    .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
File.WriteAllText(app + "/ONBOARDING/cert.pem", certificate.ExportCertificatePem());
File.WriteAllText(app + "/ONBOARDING/key.pem", key.ExportECPrivateKeyPem());
csr.Cer = Convert.ToBase64String(certificate.RawData);
csr.sec = "example-secret";
// The same certificate and secret go into three places: the CSR, CCSID and the pair
// Base64Certificate and Secr. The compliance check reads CCSID, and reporting and clearance read
// the pair.
cCookies.CCSID = new ZATCA.Entity.ResponseObject { binarySecurityToken = csr.Cer, secret = csr.sec };
cCookies.Base64Certificate = csr.Cer;
cCookies.Secr = csr.sec;

// pih starts as the base64 of the SHA-256 of empty input. It is replaced by the e-invoice's hash
// once that invoice is made.
string pih = Convert.ToBase64String(SHA256.HashData(Array.Empty<byte>()));
int number = 0;
// Each call raises number, so every invoice has its own INVNO, and the same number goes into the
// number arguments of the later calls. Totals: 2 x 50 at 15% plus 1 x 20 at 0 gives TOTAL 120, VAT
// 15 and cash 135.
cUBL NextInvoice()
{
    var hd = new TrHD
    {
        INVNO = ++number, ISSDAT = int.Parse(DateTime.Now.ToString("yyyyMMdd")), TIM = DateTime.Now.ToString("HH:mm:ss"), MOVMNT = 31,
        UUID = Guid.NewGuid().ToString(), REMARK = "", TOTAL = 120m, VATLIN = 15m, CASHAMT = 135m, Customer_Name = "Buyer Co",
        Customer_VATNO = "311111111100003", IdentificationCode = "TIN", StreetName = "King Fahd Rd", BuildingNumber = "1234",
        PlotIdentification = "5678", CitySubdivisionName = "Olaya", CityName = "Riyadh", PostalZone = "12345"
    };
    var dt = new List<TrDT>
    {
        new TrDT { INVLN = 1, ITMNAME = "Item A", ITMQTY = 2, PRIC = 50m, VAT = 15 },
        new TrDT { INVLN = 2, ITMNAME = "Medicine B", ITMQTY = 1, PRIC = 20m, VAT = 0 }
    };
    // The lines are filled before cUBL is built, the same order Setup.Ubl keeps.
    InvTool.Fill_Items_Discount(hd, dt);
    return new cUBL
    {
        hd = hd, dt = dt,
        CompInfo = new CompanyInfo
        {
            Compony_Name = "Example Co", VATNO = "300000000000003", RegisterNo = "1010010000", StreetName = "Olaya St", BuildingNumber = "4321",
            PlotIdentification = "8765", CitySubdivisionName = "Sulaimania", CityName = "Riyadh", PostalZone = "54321"
        }
    };
}
void Print(string job, validationModel msg)
{
    ValidationResult r = msg.validationResults;
    Console.WriteLine($"{job}: reportingStatus={r.reportingStatus} clearanceStatus={r.clearanceStatus}");
    // Info, warning and error messages are printed in that order. All three lists are read without
    // a null check.
    foreach (MessageModel m in r.infoMessages.Concat(r.warningMessages).Concat(r.errorMessages))
        Console.WriteLine($"  {m.type} {m.code}: {m.message}");
}

cUBL invoice = NextInvoice();
// onBoarding true makes this call the compliance check, which takes the CSR and files under
// ONBOARDING.
Print("compliance check", invoice.CreateXML(2026, 31, 1, number, 'S', pih, number, true, true, csr));

invoice = NextInvoice();
// CreateEInvoice keeps the signed file as EINV/year-movement-book-number.xml, the path printed
// next.
ZATCA.Entity.Invoice einvoice = invoice.CreateEInvoice(2026, 31, 1, number, pih, number, 'S', csr);
Console.WriteLine($"e-invoice {app}/EINV/2026-31-1-{number}.xml\n  uuid {einvoice.uuid}\n  hash {einvoice.invoiceHash}\n  QR {einvoice.QR}");
pih = einvoice.invoiceHash;

invoice = NextInvoice();
Print("reporting", invoice.CreateXML(2026, 31, 1, number, 'S', pih, number, true, false, csr));
invoice = NextInvoice();
// Type 'T' goes to clearance, while 'S' above was reported.
Print("clearance", invoice.CreateXML(2026, 31, 1, number, 'T', pih, number, true, false, csr));
