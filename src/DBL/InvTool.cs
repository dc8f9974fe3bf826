/*
 * Computes invoice totals from a header and its lines and stores the results in static properties,
 * which callers read after the call. Fill_Items_Discount spreads the header discount over the
 * lines and sums the net line amounts. Fill_Invoice_Totals fills four totals either from header
 * fields or by summing the lines. Both read the rounding digits and system flag from cCookies, and
 * both round item prices in place, so the passed list is changed.
 */
using System;
using System.Collections.Generic;

namespace ZATCA.DBL
{
    public static class InvTool
    {
        /// <summary>
        /// These are static, so each holds the last call's result until the next call overwrites
        /// it.
        /// </summary>
        public static decimal VATAMT { get; set; }
        public static decimal LINESTOTAL { get; set; }
        public static decimal LineExtensionAmount { get; set; }
        public static decimal TaxExclusiveAmount { get; set; }
        public static decimal TaxInclusiveAmount { get; set; }
        public static decimal TaxAmount { get; set; }

        /// <summary>
        /// Example with ISystem 'F': PRIC 10, ITMQTY 3, hd.TOTAL 100 and hd.DISAMT 5 give
        /// 10*3/100*5 = 1.5, which is 0.5 per unit, so 28.5 is added. On that path a zero hd.TOTAL
        /// or ITMQTY throws DivideByZeroException.
        /// </summary>
        public static void Fill_Items_Discount(ZATCA.Entity.Shared.TrHD hd, List<ZATCA.Entity.Shared.TrDT> dt)
        {
            VATAMT = 0;
            LINESTOTAL = 0;

            foreach (ZATCA.Entity.Shared.TrDT item in dt)
            {
                item.PRIC=Math.Round(item.PRIC, cCookies.rounding);

                // The computed share is kept only in a local, so the line's DISAMT stays 0 and a
                // later method 2 total sees no line discount.
                item.DISAMT = 0;
                decimal lDISAMT = 0;
                if (cCookies.ISystem == 'F')
                {
                    lDISAMT = item.PRIC * item.ITMQTY / hd.TOTAL * hd.DISAMT;
                    lDISAMT /= item.ITMQTY;
                }

                // VATAMT adds net amounts of lines with a positive rate and applies no rate to
                // them.
                if (item.VAT > 0)
                    VATAMT += (item.PRIC - lDISAMT) * item.ITMQTY;

                LINESTOTAL += (item.PRIC - lDISAMT) * item.ITMQTY;
            }
            // LINESTOTAL is left unrounded. Only the copy stored in hd.VATAMT is rounded.
            hd.VATAMT = Math.Round(VATAMT, cCookies.rounding);

        }

        /// <summary>
        /// MethodNo 1 takes the header totals as given and MethodNo 2 rebuilds them from the lines.
        /// Any other number leaves all four properties at their earlier values.
        /// </summary>
        public static void Fill_Invoice_Totals(int MethodNo,ZATCA.Entity.Shared.TrHD hd, List<ZATCA.Entity.Shared.TrDT> dt)
        {
            if (MethodNo == 1)
            {
                TaxAmount = Math.Round(hd.VATLIN, cCookies.rounding);
                LineExtensionAmount = Math.Round(hd.TOTAL, cCookies.rounding);

                TaxExclusiveAmount = Math.Round(hd.TOTAL - hd.DISAMT, cCookies.rounding);

                TaxInclusiveAmount = Math.Round((hd.TOTAL - hd.DISAMT + hd.VATLIN), cCookies.rounding);
                return;
            }

            if (MethodNo == 2)
            {
                LineExtensionAmount = 0;
                decimal lTaxAmount = 0;
                foreach (ZATCA.Entity.Shared.TrDT item in dt)
                {
                    item.PRIC = Math.Round(item.PRIC, cCookies.rounding);
                    LineExtensionAmount+= item.PRIC * item.ITMQTY;
                    if (item.VAT > 0)
                        lTaxAmount += Math.Round((item.PRIC - item.DISAMT) * item.ITMQTY * item.VAT / 100, cCookies.rounding);
                }

                TaxAmount = Math.Round(lTaxAmount, cCookies.rounding);
                LineExtensionAmount = Math.Round(LineExtensionAmount, cCookies.rounding);
                // The header discount comes off the line sum here, while a line's DISAMT affects
                // only that line's tax.
                TaxExclusiveAmount = Math.Round(LineExtensionAmount - hd.DISAMT, cCookies.rounding);


                TaxInclusiveAmount = Math.Round(TaxExclusiveAmount + lTaxAmount, cCookies.rounding);
            }


        }

    }

}
