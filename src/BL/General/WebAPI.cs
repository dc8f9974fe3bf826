/*
 * Posts an invoice's hash, UUID and base64 XML as JSON to a gateway route with Basic credentials
 * from cCookies, and parses the reply into the static Msg, which each call overwrites.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using ZATCA.API;
using ZATCA.Entity;

namespace ZATCA.BL.General
{
    /// <summary>ZATCA's gateway calls; each answer's body is read into Msg.</summary>
    public static class WebAPI
    {
        /// <summary>When set, replaces the gateway's base address that cCookies.ZatcaAPI chooses.</summary>
        public static string BaseAddress { get; set; }

        public static validationModel Msg { get; set; }

        public static Task CheckAsync(Invoice invoice) =>
            PostAsync("compliance/invoices", invoice, cCookies.CCSID.binarySecurityToken, cCookies.CCSID.secret, false);

        public static Task ReportAsync(Invoice invoice) =>
            PostAsync("invoices/reporting/single", invoice, cCookies.Base64Certificate, cCookies.Secr, false);

        public static Task ClearanceAsync2(Invoice invoice) =>
            PostAsync("invoices/clearance/single", invoice, cCookies.Base64Certificate, cCookies.Secr, true);

        static async Task PostAsync(string route, Invoice invoice, string token, string secret, bool clearance)
        {
            // ?? binds looser than +, so a set BaseAddress is used as it is; otherwise ZatcaAPI 2
            // gives .../e-invoicing/core, 1 gives simulation and any other value developer-portal.
            string gateway = BaseAddress ?? "https://gw-fatoora.zatca.gov.sa/e-invoicing/"
                + cCookies.ZatcaAPI switch { 1 => "simulation", 2 => "core", _ => "developer-portal" };
            // The anonymous type's member names become the JSON keys invoiceHash, uuid and
            // invoice.
            string body = JsonSerializer.Serialize(new { invoice.invoiceHash, invoice.uuid, invoice.invoice });
            using HttpClient client = new HttpClient();
            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, gateway.TrimEnd('/') + "/" + route)
            {
                Content = new StringContent(body, Encoding.UTF8, "application/json")
            };
            request.Headers.Add("Accept-Version", "V2");
            request.Headers.Add("Accept-Language", "en");
            // The credentials are base64 of token:secret; CheckAsync sends the CCSID pair, while
            // reporting and clearance send Base64Certificate with Secr.
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Base64.EncodeTo64($"{token}:{secret}"));
            if (clearance)
                request.Headers.Add("Clearance-Status", "1");
            using HttpResponseMessage response = await client.SendAsync(request);
            // The status code is not checked, so the body of any reply, error or success, is
            // deserialized into Msg.
            Msg = JsonSerializer.Deserialize<validationModel>(await response.Content.ReadAsStringAsync());
        }
    }
}
