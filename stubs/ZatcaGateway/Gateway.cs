// Stand-in for ZATCA's Fatoora gateway, which can't be reached from here: it takes the compliance check,
// reporting and clearance calls, checks the invoice on its own (it does not call the library) and answers
// in the shape of ZATCA's validation results. Start: dotnet run --project stubs/ZatcaGateway -- http://127.0.0.1:PORT/
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Xml;

namespace ZatcaGateway
{
    public sealed class Gateway : IDisposable
    {
        readonly HttpListener listener = new HttpListener();

        public Gateway(string prefix)
        {
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            using var gateway = new Gateway(args[0]);
            Console.WriteLine($"ZATCA gateway stand-in listening on {args[0]}");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose() => listener.Close();

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException) { return; }
                using HttpListenerResponse response = context.Response;
                (int status, object answer) = Answer(context.Request);
                response.StatusCode = status;
                response.ContentType = "application/json";
                byte[] body = JsonSerializer.SerializeToUtf8Bytes(answer);
                response.OutputStream.Write(body);
            }
        }

        static (int, object) Answer(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            string call = new[] { "/compliance/invoices", "/invoices/reporting/single", "/invoices/clearance/single" }.FirstOrDefault(path.EndsWith);
            if (request.HttpMethod != "POST" || call == null)
                return (404, Results(new[] { Message("ERROR", "NOT_FOUND", "No such call: " + request.HttpMethod + " " + path) }, null, null));

            string[] credentials = Credentials(request.Headers["Authorization"]);
            // Any non-empty token and secret pass here, whereas the real gateway accepts only
            // credentials it has issued.
            if (credentials == null || credentials.Any(string.IsNullOrEmpty))
                return (401, Results(new[] { Message("ERROR", "UNAUTHORIZED", "Basic authentication with a token and a secret is required") }, null, null));

            using JsonDocument json = JsonDocument.Parse(new StreamReader(request.InputStream).ReadToEnd());
            string Field(string name) => json.RootElement.TryGetProperty(name, out JsonElement v) ? v.GetString() : null;
            var errors = new List<object>();
            // Only the UUID, the invoice hash, the signature and a simplified invoice's QR tag 6
            // are checked here; the real gateway also validates the XML against the UBL schema and
            // ZATCA's business rules.
            bool simplified = Check(Field("invoice"), Field("uuid"), Field("invoiceHash"), errors);

            bool reporting = call.Contains("reporting") || call.Contains("compliance") && simplified;
            string status = reporting ? (errors.Count == 0 ? "REPORTED" : "NOT_REPORTED") : (errors.Count == 0 ? "CLEARED" : "NOT_CLEARED");
            // Clearance answers here carry no cleared invoice, unlike the real gateway's clearance
            // response, which returns the cleared XML.
            return (errors.Count == 0 ? 200 : 400, Results(errors, reporting ? "reportingStatus" : "clearanceStatus", status));
        }

        static string[] Credentials(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Basic ")) return null;
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(authorization[6..])).Split(':', 2) is { Length: 2 } pair ? pair : null; }
            catch (FormatException) { return null; }
        }

        /// <summary>Checks the invoice, adding an error message for each failure; true for a simplified invoice.</summary>
        static bool Check(string invoice, string uuid, string invoiceHash, List<object> errors)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            try { doc.Load(new MemoryStream(Convert.FromBase64String(invoice ?? ""))); }
            catch (Exception e) when (e is XmlException || e is FormatException)
            {
                errors.Add(Message("ERROR", "XSD_SCHEMA_ERROR", "The invoice is not well-formed XML: " + e.Message));
                return false;
            }
            XmlNamespaceManager ns = Names(doc);
            string Value(string xpath) => doc.SelectSingleNode(xpath, ns)?.InnerText;

            if (Value("/*/cbc:UUID") != uuid)
                errors.Add(Message("ERROR", "UUID_MISMATCH", "cbc:UUID differs from the request's uuid"));

            byte[] hash = SHA256.HashData(HashedPart(doc));
            string computed = Convert.ToBase64String(hash);
            if (computed != invoiceHash || computed != Value("//ds:Reference[@Id='invoiceSignedData']/ds:DigestValue"))
                errors.Add(Message("ERROR", "INVALID_INVOICE_HASH", "The invoice hash computed from the invoice is " + computed + ", not the one given"));

            try
            {
                using X509Certificate2 certificate = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(Value("//ds:X509Certificate") ?? ""));
                using ECDsa publicKey = certificate.GetECDsaPublicKey();
                byte[] signature = Convert.FromBase64String(Value("//ds:SignatureValue") ?? "");
                if (publicKey?.VerifyHash(hash, signature, DSASignatureFormat.Rfc3279DerSequence) != true)
                    errors.Add(Message("ERROR", "INVALID_SIGNATURE", "ds:SignatureValue does not verify with the certificate's public key"));
            }
            catch (Exception e) when (e is CryptographicException || e is FormatException)
            {
                errors.Add(Message("ERROR", "INVALID_SIGNATURE", "No usable certificate and signature: " + e.Message));
            }

            bool simplified = doc.SelectSingleNode("/*/cbc:InvoiceTypeCode/@name", ns)?.Value.StartsWith("02") == true;
            byte[] qrHash = QrTag(Value("/*/cac:AdditionalDocumentReference[cbc:ID='QR']//cbc:EmbeddedDocumentBinaryObject"), 6);
            if (simplified && (qrHash == null || Encoding.UTF8.GetString(qrHash) != computed))
                errors.Add(Message("ERROR", "QRCODE_INVALID", "A simplified invoice needs a QR whose tag 6 is the invoice hash"));
            return simplified;
        }

        /// <summary>The canonical invoice less UBLExtensions, cac:Signature and the QR reference, which the invoice hash covers.</summary>
        public static byte[] HashedPart(XmlDocument signed)
        {
            var doc = (XmlDocument)signed.CloneNode(true);
            XmlNamespaceManager ns = Names(doc);
            foreach (string xpath in new[] { "/*/ext:UBLExtensions", "/*/cac:Signature", "/*/cac:AdditionalDocumentReference[cbc:ID='QR']" })
                foreach (XmlNode node in doc.SelectNodes(xpath, ns))
                    node.ParentNode.RemoveChild(node);
            var c14n = new XmlDsigC14NTransform();
            c14n.LoadInput(doc);
            using var canonical = (MemoryStream)c14n.GetOutput();
            return canonical.ToArray();
        }

        static XmlNamespaceManager Names(XmlDocument doc)
        {
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
            ns.AddNamespace("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");
            ns.AddNamespace("ext", "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2");
            ns.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
            return ns;
        }

        /// <summary>The value of a tag of ZATCA's base64 TLV QR, or null.</summary>
        public static byte[] QrTag(string qr, int tag)
        {
            byte[] tlv;
            try { tlv = Convert.FromBase64String(qr ?? ""); }
            catch (FormatException) { return null; }
            for (int i = 0; i + 1 < tlv.Length; i += 2 + tlv[i + 1])
                if (tlv[i] == tag && i + 2 + tlv[i + 1] <= tlv.Length)
                    return tlv[(i + 2)..(i + 2 + tlv[i + 1])];
            return null;
        }

        static object Message(string type, string code, string message) =>
            new { type, code, category = "GATEWAY", message, status = type == "ERROR" ? "ERROR" : "PASS" };

        static object Results(IEnumerable<object> errors, string statusName, string status)
        {
            var results = new Dictionary<string, object>
            {
                ["infoMessages"] = errors.Any() ? new object[0] : new[] { Message("INFO", "XSD_ZATCA_VALID", "The invoice passed the gateway's checks") },
                ["warningMessages"] = new object[0],
                ["errorMessages"] = errors
            };
            if (statusName != null) results[statusName] = status;
            return new { validationResults = results };
        }
    }
}
