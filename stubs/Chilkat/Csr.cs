// Stand-in for the Chilkat .NET library (ChilkatDnCore), which no registry here serves:
// the CSR and the ASN.1-as-XML tree that DBL/CSR.cs builds, done with .NET's CertificateRequest and AsnWriter.
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Chilkat
{
    public class Csr
    {
        CertificateRequest request;
        Xml extensionRequest;

        public string CommonName { get; set; }
        public string Country { get; set; }
        public string CompanyDivision { get; set; }
        public string Company { get; set; }
        public bool LastMethodSuccess { get; private set; }

        /// <summary>The extension request, as the XML form of its ASN.1 SET of extensions.</summary>
        public bool SetExtensionRequest(Xml xml)
        {
            extensionRequest = xml;
            return true;
        }

        /// <summary>A PEM CSR for the subject and extension request, signed with ECDSA-SHA256.</summary>
        public string GenCsrPem(PrivateKey privateKey)
        {
            LastMethodSuccess = false;
            var subject = new X500DistinguishedNameBuilder(); // encodes last added first: C, OU, O, CN
            subject.AddCommonName(CommonName);
            subject.AddOrganizationName(Company);
            subject.AddOrganizationalUnitName(CompanyDivision);
            subject.AddCountryOrRegion(Country);
            var req = new CertificateRequest(subject.Build(), privateKey.Key, HashAlgorithmName.SHA256);
            if (extensionRequest != null)
            {
                var writer = new AsnWriter(AsnEncodingRules.DER);
                extensionRequest.Write(writer);
                AsnReader extensions = new AsnReader(writer.Encode(), AsnEncodingRules.DER).ReadSetOf().ReadSequence();
                while (extensions.HasData)
                {
                    AsnReader ext = extensions.ReadSequence();
                    string oid = ext.ReadObjectIdentifier();
                    bool critical = ext.PeekTag().HasSameClassAndValue(Asn1Tag.Boolean) && ext.ReadBoolean();
                    req.CertificateExtensions.Add(new X509Extension(oid, ext.ReadOctetString(), critical));
                }
            }
            string pem = req.CreateSigningRequestPem();
            LastMethodSuccess = true;
            return pem;
        }

        public bool LoadCsrPem(string pem) => PrivateKey.Try(() => request = CertificateRequest.LoadSigningRequestPem(
            pem, HashAlgorithmName.SHA256, CertificateRequestLoadOptions.UnsafeLoadCertificateExtensions));

        /// <summary>Reads the loaded CSR's extension request into xml; false when it has none.</summary>
        public bool GetExtensionRequest(Xml xml)
        {
            if (request == null || request.CertificateExtensions.Count == 0) return false;
            var writer = new AsnWriter(AsnEncodingRules.DER);
            using (writer.PushSetOf())
            using (writer.PushSequence())
                foreach (X509Extension ext in request.CertificateExtensions)
                    using (writer.PushSequence())
                    {
                        writer.WriteObjectIdentifier(ext.Oid.Value);
                        if (ext.Critical) writer.WriteBoolean(true);
                        writer.WriteOctetString(ext.RawData);
                    }
            xml.Read(new AsnReader(writer.Encode(), AsnEncodingRules.DER));
            return true;
        }
    }

    /// <summary>A tree of tagged nodes; in the ASN.1 form a node's tag names its ASN.1 type.</summary>
    public class Xml
    {
        readonly List<Xml> children = new();
        readonly Dictionary<string, string> attributes = new();

        public string Tag { get; set; }
        public string Content { get; set; }

        /// <summary>Sets the content of the node at path ("a|b[1]|c": [i] is the i-th child of that tag from 0), creating missing nodes.</summary>
        public bool UpdateChildContent(string path, string content)
        {
            Child(path).Content = content;
            return true;
        }

        /// <summary>
        /// autoCreate is ignored here, and missing nodes on the path are always created; Chilkat's
        /// UpdateAttrAt creates them only when autoCreate is true.
        /// </summary>
        public bool UpdateAttrAt(string path, bool autoCreate, string attrName, string attrValue)
        {
            Child(path).attributes[attrName] = attrValue;
            return true;
        }

        Xml Child(string path)
        {
            Xml node = this;
            foreach (string part in path.Split('|'))
            {
                int bracket = part.IndexOf('[');
                string tag = bracket < 0 ? part : part[..bracket];
                int index = bracket < 0 ? 0 : int.Parse(part[(bracket + 1)..^1]);
                List<Xml> same = node.children.FindAll(c => c.Tag == tag);
                while (same.Count <= index)
                {
                    var created = new Xml { Tag = tag };
                    node.children.Add(created);
                    same.Add(created);
                }
                node = same[index];
            }
            return node;
        }

        internal void Write(AsnWriter writer)
        {
            switch (Tag)
            {
                case "oid": writer.WriteObjectIdentifier(Content); return;
                case "printable": writer.WriteCharacterString(UniversalTagNumber.PrintableString, Content); return;
                case "utf8": writer.WriteCharacterString(UniversalTagNumber.UTF8String, Content); return;
            }
            using AsnWriter.Scope scope = Tag switch
            {
                "asnOctets" => writer.PushOctetString(),
                "set" => writer.PushSetOf(),
                "contextSpecific" => writer.PushSequence(new Asn1Tag(TagClass.ContextSpecific, int.Parse(attributes["tag"]), true)),
                _ => writer.PushSequence()
            };
            foreach (Xml child in children) child.Write(writer);
        }

        internal void Read(AsnReader reader)
        {
            Asn1Tag tag = reader.PeekTag();
            if (tag.TagClass == TagClass.ContextSpecific)
            {
                Tag = "contextSpecific";
                attributes["tag"] = tag.TagValue.ToString();
                attributes["constructed"] = "1";
                ReadChildren(reader.ReadSequence(tag));
                return;
            }
            switch ((UniversalTagNumber)tag.TagValue)
            {
                case UniversalTagNumber.Sequence: Tag = "sequence"; ReadChildren(reader.ReadSequence()); break;
                case UniversalTagNumber.Set: Tag = "set"; ReadChildren(reader.ReadSetOf()); break;
                case UniversalTagNumber.OctetString: Tag = "asnOctets"; ReadChildren(new AsnReader(reader.ReadOctetString(), AsnEncodingRules.DER)); break;
                case UniversalTagNumber.ObjectIdentifier: Tag = "oid"; Content = reader.ReadObjectIdentifier(); break;
                case UniversalTagNumber.PrintableString: Tag = "printable"; Content = reader.ReadCharacterString(UniversalTagNumber.PrintableString); break;
                case UniversalTagNumber.UTF8String: Tag = "utf8"; Content = reader.ReadCharacterString(UniversalTagNumber.UTF8String); break;
                case UniversalTagNumber.Boolean: Tag = "bool"; Content = reader.ReadBoolean() ? "1" : "0"; break;
                default: reader.ReadEncodedValue(); break;
            }
        }

        void ReadChildren(AsnReader reader)
        {
            while (reader.HasData)
            {
                var child = new Xml();
                child.Read(reader);
                children.Add(child);
            }
        }
    }
}
