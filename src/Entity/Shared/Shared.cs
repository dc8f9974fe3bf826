/*
 * Plain records for the seller, the invoice lines and the invoice header. ZATCA.DBL.InvTool reads
 * them and changes some of their fields in place when it computes totals. They have no defaults,
 * so strings stay null and numbers stay zero until set.
 */
using System;

namespace ZATCA.Entity.Shared
{
    public class CompanyInfo
    {
        public string Compony_Name { get; set; }
        public string VATNO { get; set; }
        public string RegisterNo { get; set; }
        public string StreetName { get; set; }
        public string BuildingNumber { get; set; }
        public string PlotIdentification { get; set; }
        public string CitySubdivisionName { get; set; }
        public string CityName { get; set; }
        public string PostalZone { get; set; }
    }

    public class TrDT
    {
        /// <summary>
        /// InvTool rounds PRIC in place. Fill_Items_Discount sets DISAMT to zero, and method 2 of
        /// Fill_Invoice_Totals reads DISAMT as a per-unit discount.
        /// </summary>
        public Int32 INVLN { get; set; }
        public string ITMCODE { get; set; }
        public String BARCODE { get; set; }
        public decimal ITMQTY { get; set; }
        public decimal PRIC { get; set; }
        public decimal SPRIC { get; set; }
        public decimal DISAMT { get; set; }
        public string ITMNAME { get; set; }
        /// <summary>
        /// A percentage: method 2 divides it by 100, and any value above zero marks the line as
        /// taxed in both InvTool methods.
        /// </summary>
        public decimal VAT { get; set; }
        public decimal VATAMT { get; set; }
    }

    /// <summary>
    /// invhd
    /// </summary>
    public class TrHD
    {
        /// <summary>
        /// TOTAL, DISAMT and VATLIN feed Fill_Invoice_Totals method 1, and Fill_Items_Discount
        /// writes VATAMT. With ISystem 'F', TOTAL must be nonzero because each line's discount
        /// share is divided by it.
        /// </summary>
        public Int32 INVNO { get; set; }
        public Int32 ISSDAT { get; set; }
        public string REMARK { get; set; }
        public decimal TOTAL { get; set; }
        public decimal DISAMT { get; set; }
        public decimal VATLIN { get; set; }
        public decimal VATAMT { get; set; }
        public String TIM { get; set; }
        public Int32 MOVMNT { get; set; }
        public String UUID { get; set; }
        public decimal CARDAMT { get; set; }
        public decimal CASHAMT { get; set; }
        public string ourref { get; set; }
        /// <summary>
        /// A char, so an unset InvType is '\0' rather than null.
        /// </summary>
        public char InvType { get; set; }
        public string Customer_Name { get; set; }
        public string Customer_VATNO { get; set; }
        public string IdentificationCode { get; set; }
        public string BuildingNumber { get; set; }
        public string StreetName { get; set; }
        public string AdditionalStreetName { get; set; }
        public string PlotIdentification { get; set; }
        public string CitySubdivisionName { get; set; }
        public string CityName { get; set; }
        public string PostalZone { get; set; }
    }
}
