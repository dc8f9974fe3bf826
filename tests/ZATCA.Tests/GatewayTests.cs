/*
 * Runs cUBL.CreateXML's three gateway jobs and WebAPI.ReportAsync against a ZatcaGateway.Gateway
 * listening on a free loopback port. The constructor starts the gateway, points WebAPI at it, and
 * gives each test a new AppPath with onboarded credentials. Dispose stops the gateway and sets
 * WebAPI.BaseAddress back to null.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using ZatcaGateway;
using ZATCA.API;
using ZATCA.BL.General;
using ZATCA.DBL;

namespace ZATCA.Tests
{
    /// <summary>The gateway jobs through cUBL.CreateXML, against the gateway stand-in on a free 127.0.0.1 port.</summary>
    public sealed class GatewayTests : IDisposable
    {
        readonly Gateway gateway;
        readonly Entity.CSR csr;

        public GatewayTests()
        {
            // Binding port 0 lets the system pick a free port. The probe is stopped at once so the
            // gateway can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            gateway = new Gateway($"http://127.0.0.1:{port}/");
            // WebAPI gets the developer-portal path under the gateway's root on that port.
            WebAPI.BaseAddress = $"http://127.0.0.1:{port}/e-invoicing/developer-portal";
            Setup.NewAppPath();
            csr = Setup.Onboard();
        }

        public void Dispose()
        {
            gateway.Dispose();
            WebAPI.BaseAddress = null;
        }

        [Theory]
        [InlineData('S', true, "ONBOARDING", "REPORTED")]
        [InlineData('S', false, "EINV", "REPORTED")]
        [InlineData('T', false, "EINV", "CLEARED")]
        public void CreateXML_passes_the_compliance_check_reporting_and_clearance(char invType, bool onBoarding, string folder, string status)
        {
            // Each case removes the credential its job does not use. This shows reporting and
            // clearance work without CCSID, and the compliance check works without
            // Base64Certificate.
            if (onBoarding)
                cCookies.Base64Certificate = null; // the compliance check authenticates with CCSID alone
            else
                cCookies.CCSID = null;
            var (hd, dt) = Setup.Invoice();
            // The compliance check gets no CSR (null). The other jobs get the onboarded one.
            validationModel msg = Setup.Ubl(hd, dt).CreateXML(2026, 31, 1, 7, invType, Setup.PIH, 5, true, onBoarding, onBoarding ? null : csr);

            Assert.True(System.IO.File.Exists($"{cCookies.AppPath}/{folder}/2026-31-1-7.xml"));
            // The result must be the very object left in WebAPI.Msg, not a copy.
            Assert.Same(WebAPI.Msg, msg);
            Assert.Empty(msg.validationResults.errorMessages);
            Assert.Equal(status, invType == 'S' ? msg.validationResults.reportingStatus : msg.validationResults.clearanceStatus);
        }

        [Fact]
        public async Task The_gateway_rejects_an_invoice_changed_after_signing_and_missing_credentials()
        {
            var (hd, dt) = Setup.Invoice();
            Entity.Invoice invoice = Setup.Ubl(hd, dt).CreateEInvoice(2026, 31, 1, 7, Setup.PIH, 5, 'S', csr);
            string xml = Encoding.UTF8.GetString(Convert.FromBase64String(invoice.invoice));
            // Changing the signed total from 135.00 to 13.50 leaves the stored hash stale, so the
            // gateway must answer INVALID_INVOICE_HASH.
            invoice.invoice = Convert.ToBase64String(Encoding.UTF8.GetBytes(xml.Replace(">135.00<", ">13.50<")));
            await WebAPI.ReportAsync(invoice);
            Assert.Equal("NOT_REPORTED", WebAPI.Msg.validationResults.reportingStatus);
            Assert.Contains(WebAPI.Msg.validationResults.errorMessages, m => m.code == "INVALID_INVOICE_HASH");

            // With no secret, the call must fail with a single UNAUTHORIZED error and no reporting
            // status.
            cCookies.Secr = null;
            (hd, dt) = Setup.Invoice();
            validationModel msg = Setup.Ubl(hd, dt).CreateXML(2026, 31, 1, 8, 'S', Setup.PIH, 6, true, false, csr);
            Assert.Equal("UNAUTHORIZED", Assert.Single(msg.validationResults.errorMessages).code);
            Assert.Null(msg.validationResults.reportingStatus);
        }
    }
}
