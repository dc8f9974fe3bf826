/*
 * Loads one invoice file into an XmlDocument that keeps whitespace, with the ext, cac, cbc, sac
 * and ds prefixes registered for XPath. QR and XDgSn edit Doc and call Save to overwrite the same
 * file. HashedPart and Canonical give the bytes whose SHA-256 is the invoice hash.
 */
using System;
using System.IO;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace ZATCA.BL.General
{
    /// <summary>Reads a signed invoice XML: its UUID, hash, QR and bytes, and the part that the invoice hash covers.</summary>
    public class XInvoiceTool
    {
        readonly string path;
        /// <summary>
        /// Whitespace is kept because canonicalization keeps whitespace text nodes, so dropping
        /// them would change the hashed bytes.
        /// </summary>
        internal readonly XmlDocument Doc = new XmlDocument { PreserveWhitespace = true };
        internal readonly XmlNamespaceManager Ns;

        public XInvoiceTool(string path)
        {
            this.path = path;
            Doc.Load(path);
            Ns = new XmlNamespaceManager(Doc.NameTable);
            Ns.AddNamespace("ext", "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2");
            Ns.AddNamespace("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");
            Ns.AddNamespace("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
            Ns.AddNamespace("sac", "urn:oasis:names:specification:ubl:schema:xsd:SignatureAggregateComponents-2");
            Ns.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
        }

        public string getUUID() => Text("/*/cbc:UUID");

        public string getInvoiceHash() => Text("//ds:Reference[@Id='invoiceSignedData']/ds:DigestValue");

        /// <summary>
        /// Reads the file, not Doc, so edits that have not been saved yet are left out.
        /// </summary>
        public string getBase64() => Convert.ToBase64String(File.ReadAllBytes(path));

        /// <summary>
        /// Gives an empty string instead of null when there is no QR reference.
        /// </summary>
        public string getQR() => Text("/*/cac:AdditionalDocumentReference[cbc:ID='QR']//cbc:EmbeddedDocumentBinaryObject") ?? "";

        /// <summary>
        /// Returns null when no node matches.
        /// </summary>
        internal string Text(string xpath) => Doc.SelectSingleNode(xpath, Ns)?.InnerText;

        internal void Save() => File.WriteAllText(path, Doc.OuterXml);

        /// <summary>The canonical invoice without UBLExtensions, cac:Signature and the QR reference: what the invoice hash covers.</summary>
        internal byte[] HashedPart()
        {
            // Only the clone is trimmed, so Doc keeps the removed parts.
            XmlDocument copy = (XmlDocument)Doc.Clone();
            foreach (XmlNode node in copy.SelectNodes("/*/ext:UBLExtensions | /*/cac:Signature | /*/cac:AdditionalDocumentReference[cbc:ID='QR']", Ns))
                node.ParentNode.RemoveChild(node);
            return Canonical(copy);
        }

        internal static byte[] Canonical(XmlDocument doc)
        {
            var transform = new XmlDsigC14NTransform();
            transform.LoadInput(doc);
            // XmlDsigC14NTransform gives inclusive C14N 1.0 without comments.
            using var output = (MemoryStream)transform.GetOutput(typeof(Stream));
            return output.ToArray();
        }
    }
}
