// Stand-in for the UblSharp library (UBL 2.1 types), which no registry here serves:
// the invoice and the aggregates that src/ sets, their elements in the UBL 2.1 schema's order.
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using UblSharp.CommonAggregateComponents;
using UblSharp.CommonBasicComponents;
using UblSharp.UnqualifiedDataTypes;

namespace UblSharp
{
    /// <summary>
    /// Only the elements listed here exist in this stub, while UblSharp's InvoiceType follows the
    /// full UBL 2.1 Invoice schema, with members such as DueDate that are absent here.
    /// </summary>
    [XmlRoot("Invoice", Namespace = Ns.Invoice)]
    public class InvoiceType
    {
        [XmlArray(Namespace = Ns.Ext), XmlArrayItem("UBLExtension", Namespace = Ns.Ext)]
        public List<UBLExtensionType> UBLExtensions { get; set; }
        [Cbc] public IdentifierType ProfileID { get; set; }
        [Cbc] public IdentifierType ID { get; set; }
        [Cbc] public IdentifierType UUID { get; set; }
        [Cbc] public DateType IssueDate { get; set; }
        [Cbc] public TimeType IssueTime { get; set; }
        [Cbc] public CodeType InvoiceTypeCode { get; set; }
        [Cbc] public List<TextType> Note { get; set; }
        [Cbc] public CodeType DocumentCurrencyCode { get; set; }
        [Cbc] public CodeType TaxCurrencyCode { get; set; }
        [Cac] public OrderReferenceType OrderReference { get; set; }
        [Cac] public List<BillingReferenceType> BillingReference { get; set; }
        [Cac] public List<DocumentReferenceType> ContractDocumentReference { get; set; }
        [Cac] public List<DocumentReferenceType> AdditionalDocumentReference { get; set; }
        [Cac] public List<SignatureType> Signature { get; set; }
        [Cac] public SupplierPartyType AccountingSupplierParty { get; set; }
        [Cac] public CustomerPartyType AccountingCustomerParty { get; set; }
        [Cac] public List<DeliveryType> Delivery { get; set; }
        [Cac] public List<PaymentMeansType> PaymentMeans { get; set; }
        [Cac] public List<AllowanceChargeType> AllowanceCharge { get; set; }
        [Cac] public List<TaxTotalType> TaxTotal { get; set; }
        [Cac] public MonetaryTotalType LegalMonetaryTotal { get; set; }
        [Cac] public List<InvoiceLineType> InvoiceLine { get; set; }
        [XmlNamespaceDeclarations] public XmlSerializerNamespaces Xmlns { get; set; }

        /// <summary>Writes the invoice as UBL 2.1 XML in UTF-8.</summary>
        public void Save(string path)
        {
            using var writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) });
            new XmlSerializer(typeof(InvoiceType)).Serialize(writer, this, Xmlns);
        }
    }

    public class UBLExtensionType
    {
        [Cbc] public TextType Name { get; set; }
        [Ext] public IdentifierType ExtensionURI { get; set; }
        [Ext] public XmlElement ExtensionContent { get; set; }
    }
}

namespace UblSharp.CommonAggregateComponents
{
    public class OrderReferenceType { [Cbc] public IdentifierType ID { get; set; } }

    public class BillingReferenceType { [Cac] public DocumentReferenceType InvoiceDocumentReference { get; set; } }

    public class DocumentReferenceType
    {
        [Cbc] public IdentifierType ID { get; set; }
        [Cbc] public IdentifierType UUID { get; set; }
        [Cac] public AttachmentType Attachment { get; set; }
    }

    public class AttachmentType { [Cbc] public BinaryObjectType EmbeddedDocumentBinaryObject { get; set; } }

    public class SignatureType
    {
        [Cbc] public IdentifierType ID { get; set; }
        [Cbc] public TextType SignatureMethod { get; set; }
    }

    public class SupplierPartyType { [Cac] public PartyType Party { get; set; } }

    public class CustomerPartyType { [Cac] public PartyType Party { get; set; } }

    public class PartyType
    {
        [Cac] public List<PartyIdentificationType> PartyIdentification { get; set; }
        [Cac] public AddressType PostalAddress { get; set; }
        [Cac] public List<PartyTaxSchemeType> PartyTaxScheme { get; set; }
        [Cac] public List<PartyLegalEntityType> PartyLegalEntity { get; set; }
    }

    public class PartyIdentificationType { [Cbc] public IdentifierType ID { get; set; } }

    public class AddressType
    {
        [Cbc] public TextType StreetName { get; set; }
        [Cbc] public TextType AdditionalStreetName { get; set; }
        [Cbc] public TextType BuildingNumber { get; set; }
        [Cbc] public TextType PlotIdentification { get; set; }
        [Cbc] public TextType CitySubdivisionName { get; set; }
        [Cbc] public TextType CityName { get; set; }
        [Cbc] public TextType PostalZone { get; set; }
        [Cbc] public TextType CountrySubentity { get; set; }
        [Cac] public CountryType Country { get; set; }
    }

    public class CountryType { [Cbc] public CodeType IdentificationCode { get; set; } }

    public class PartyTaxSchemeType
    {
        [Cbc] public IdentifierType CompanyID { get; set; }
        [Cac] public TaxSchemeType TaxScheme { get; set; }
    }

    public class TaxSchemeType { [Cbc] public IdentifierType ID { get; set; } }

    public class PartyLegalEntityType { [Cbc] public TextType RegistrationName { get; set; } }

    public class DeliveryType { [Cbc] public DateType ActualDeliveryDate { get; set; } }

    public class PaymentMeansType
    {
        [Cbc] public CodeType PaymentMeansCode { get; set; }
        [Cbc] public List<TextType> InstructionNote { get; set; }
    }

    public class AllowanceChargeType
    {
        [Cbc] public IndicatorType ChargeIndicator { get; set; }
        [Cbc] public List<TextType> AllowanceChargeReason { get; set; }
        [Cbc] public AmountType Amount { get; set; }
        [Cac] public List<TaxCategoryType> TaxCategory { get; set; }
    }

    public class TaxTotalType
    {
        [Cbc] public AmountType TaxAmount { get; set; }
        [Cbc] public AmountType RoundingAmount { get; set; }
        [Cac] public List<TaxSubtotalType> TaxSubtotal { get; set; }
    }

    public class TaxSubtotalType
    {
        [Cbc] public AmountType TaxableAmount { get; set; }
        [Cbc] public AmountType TaxAmount { get; set; }
        [Cac] public TaxCategoryType TaxCategory { get; set; }
    }

    public class TaxCategoryType
    {
        [Cbc] public IdentifierType ID { get; set; }
        [Cbc] public PercentType Percent { get; set; }
        [Cbc] public CodeType TaxExemptionReasonCode { get; set; }
        [Cbc] public List<TextType> TaxExemptionReason { get; set; }
        [Cac] public TaxSchemeType TaxScheme { get; set; }
    }

    public class MonetaryTotalType
    {
        [Cbc] public AmountType LineExtensionAmount { get; set; }
        [Cbc] public AmountType TaxExclusiveAmount { get; set; }
        [Cbc] public AmountType TaxInclusiveAmount { get; set; }
        [Cbc] public AmountType AllowanceTotalAmount { get; set; }
        [Cbc] public AmountType PayableAmount { get; set; }
    }

    public class InvoiceLineType
    {
        [Cbc] public IdentifierType ID { get; set; }
        [Cbc] public QuantityType InvoicedQuantity { get; set; }
        [Cbc] public AmountType LineExtensionAmount { get; set; }
        [Cac] public List<TaxTotalType> TaxTotal { get; set; }
        [Cac] public ItemType Item { get; set; }
        [Cac] public PriceType Price { get; set; }
    }

    public class ItemType
    {
        [Cbc] public TextType Name { get; set; }
        [Cac] public List<TaxCategoryType> ClassifiedTaxCategory { get; set; }
    }

    public class PriceType { [Cbc] public AmountType PriceAmount { get; set; } }
}
