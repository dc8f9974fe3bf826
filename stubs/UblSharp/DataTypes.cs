// Stand-in for the UblSharp library (UBL 2.1 types), which no registry here serves:
// the data types that src/ sets, with the conversions its initialisers need.
using System.Xml.Serialization;

namespace UblSharp
{
    public static class Ns
    {
        public const string Invoice = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
        public const string Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        public const string Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        public const string Ext = "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2";
    }

    /// <summary>An element of the aggregate components (cac:).</summary>
    public class CacAttribute : XmlElementAttribute { public CacAttribute() { Namespace = Ns.Cac; } }

    /// <summary>An element of the basic components (cbc:).</summary>
    public class CbcAttribute : XmlElementAttribute { public CbcAttribute() { Namespace = Ns.Cbc; } }

    /// <summary>An element of the extension components (ext:).</summary>
    public class ExtAttribute : XmlElementAttribute { public ExtAttribute() { Namespace = Ns.Ext; } }
}

namespace UblSharp.UnqualifiedDataTypes
{
    public class TextType
    {
        [XmlText] public string Value { get; set; }
        public static implicit operator TextType(string value) => new() { Value = value };
    }

    public class IdentifierType
    {
        [XmlAttribute] public string schemeID { get; set; }
        [XmlText] public string Value { get; set; }
        public static implicit operator IdentifierType(string value) => new() { Value = value };
    }

    public class CodeType
    {
        [XmlAttribute] public string name { get; set; }
        [XmlText] public string Value { get; set; }
        public static implicit operator CodeType(string value) => new() { Value = value };
    }

    public class DateType
    {
        [XmlText] public string ValueString { get; set; }
        public static implicit operator DateType(string value) => new() { ValueString = value };
    }

    public class TimeType
    {
        [XmlText] public string ValueString { get; set; }
    }

    public class AmountType
    {
        [XmlAttribute] public string currencyID { get; set; }
        [XmlText] public decimal Value { get; set; }
    }

    public class QuantityType
    {
        [XmlAttribute] public string unitCode { get; set; }
        [XmlText] public decimal Value { get; set; }
    }

    public class IndicatorType
    {
        [XmlText] public bool Value { get; set; }
        public static implicit operator IndicatorType(bool value) => new() { Value = value };
    }

    public class BinaryObjectType
    {
        [XmlAttribute] public string mimeCode { get; set; }
        [XmlText] public byte[] Value { get; set; }
    }
}

namespace UblSharp.CommonBasicComponents
{
    public class PercentType
    {
        [XmlText] public decimal Value { get; set; }
        public static implicit operator PercentType(decimal value) => new() { Value = value };
    }
}
