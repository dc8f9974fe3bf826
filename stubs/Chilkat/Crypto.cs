// Stand-in for the Chilkat .NET library (ChilkatDnCore), which no registry here serves:
// only the members that src/ calls, doing the work with .NET's own cryptography.
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;

namespace Chilkat
{
    /// <summary>The licence check. This stand-in holds no licence, so it always refuses.</summary>
    public class Global
    {
        public string LastErrorText { get; private set; } = "";
        public int UnlockStatus { get; private set; }

        /// <summary>
        /// Always refuses in this stub, whatever the code. Chilkat itself starts a 30-day trial for
        /// any code.
        /// </summary>
        public bool UnlockBundle(string unlockCode)
        {
            UnlockStatus = 0;
            LastErrorText = "UnlockBundle refused: this Chilkat stand-in has no licence to grant.";
            return false;
        }
    }

    /// <summary>Randomness comes from the platform's generator inside ECDsa.</summary>
    public class Prng { }

    public class Ecc
    {
        public bool LastMethodSuccess { get; private set; }

        public PrivateKey GenEccKey(string curveName, Prng prng)
        {
            try
            {
                var key = new PrivateKey { Key = ECDsa.Create(ECCurve.CreateFromFriendlyName(curveName)) };
                LastMethodSuccess = true;
                return key;
            }
            catch (CryptographicException) { LastMethodSuccess = false; return null; }
        }
    }

    public class PrivateKey
    {
        internal ECDsa Key;

        /// <summary>The key as an EC JWK (kty, crv, x, y, d in base64url).</summary>
        public string GetJwk()
        {
            ECParameters p = Key.ExportParameters(true);
            return JsonSerializer.Serialize(new Dictionary<string, string>
            {
                ["kty"] = "EC", ["crv"] = p.Curve.Oid.FriendlyName.ToLowerInvariant(),
                ["x"] = Base64Url.EncodeToString(p.Q.X), ["y"] = Base64Url.EncodeToString(p.Q.Y), ["d"] = Base64Url.EncodeToString(p.D)
            });
        }

        public bool LoadJwk(string jwk)
        {
            return Try(() =>
            {
                using JsonDocument doc = JsonDocument.Parse(jwk);
                byte[] Part(string name) => Base64Url.DecodeFromChars(doc.RootElement.GetProperty(name).GetString());
                Key = ECDsa.Create(new ECParameters
                {
                    Curve = ECCurve.CreateFromFriendlyName(doc.RootElement.GetProperty("crv").GetString()),
                    Q = new ECPoint { X = Part("x"), Y = Part("y") },
                    D = Part("d")
                });
            });
        }

        /// <summary>Reads a PEM key from the file at path.</summary>
        public bool LoadPem(string path) => Try(() => Key = FromPem(File.ReadAllText(path), null));

        /// <summary>Takes PEM (plain, or encrypted with password) or a JWK.</summary>
        public bool LoadAnyFormat(BinData data, string password)
        {
            string text = Encoding.UTF8.GetString(data.Bytes.ToArray()).Trim();
            return text.StartsWith('{') ? LoadJwk(text) : Try(() => Key = FromPem(text, password));
        }

        internal static ECDsa FromPem(string pem, string password)
        {
            ECDsa key = ECDsa.Create();
            if (pem.Contains("ENCRYPTED")) key.ImportFromEncryptedPem(pem, password);
            else key.ImportFromPem(pem);
            return key;
        }

        /// <summary>Chilkat reports a failure as false, not as an exception.</summary>
        internal static bool Try(Action action)
        {
            try { action(); return true; }
            catch (Exception) { return false; }
        }
    }

    public class Cert
    {
        X509Certificate2 cert;
        ECDsa key;

        /// <summary>Loads a certificate file, PEM or DER.</summary>
        public bool LoadFromFile(string path) => PrivateKey.Try(() => cert = X509CertificateLoader.LoadCertificate(File.ReadAllBytes(path)));

        /// <summary>Loads the base64 of a certificate's DER.</summary>
        public bool LoadFromBase64(string base64) => PrivateKey.Try(() => cert = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(base64)));

        /// <summary>Sets the certificate's private key; false when it does not match the public key.</summary>
        public bool SetPrivateKey(PrivateKey privateKey)
        {
            if (cert == null || privateKey?.Key == null) return false;
            if (!cert.PublicKey.ExportSubjectPublicKeyInfo().AsSpan().SequenceEqual(privateKey.Key.ExportSubjectPublicKeyInfo())) return false;
            key = privateKey.Key;
            return true;
        }

        public string ExportCertPem() => cert?.ExportCertificatePem();

        public bool ExportCertPemFile(string path) => cert != null && PrivateKey.Try(() => File.WriteAllText(path, ExportCertPem()));

        /// <summary>The private key set on the certificate, as PKCS#8 PEM.</summary>
        public string GetPrivateKeyPem() => key?.ExportPkcs8PrivateKeyPem();
    }

    public class BinData
    {
        internal List<byte> Bytes = new();

        public bool AppendString(string text, string charset)
        {
            Bytes.AddRange(Encoding.GetEncoding(charset).GetBytes(text));
            return true;
        }

        public bool LoadBinary(byte[] data)
        {
            Bytes = new List<byte>(data);
            return true;
        }

        /// <summary>The data in the encoding named; this stand-in knows base64.</summary>
        public string GetEncoded(string encoding) => encoding == "base64" ? Convert.ToBase64String(Bytes.ToArray()) : null;
    }

    public class StringBuilder
    {
        string text = "";

        public bool LoadFile(string path, string charset) => PrivateKey.Try(() => text = File.ReadAllText(path, Encoding.GetEncoding(charset)));

        public string GetAsString() => text;
    }
}
