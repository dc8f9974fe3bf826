/*
 * Maps movement codes and values from transaction headers and lines to the codes an invoice needs:
 * document type and subtype flag, payment means, return flag, VAT category, and the total of
 * zero-rated line amounts. Most mappings branch first on cCookies.ISystem ('M' or 'F') and then on
 * MOVMNT, so one movement number can map differently per system. Other ISystem values fall through
 * to defaults. getCODE and getNoteValute both take their value from getInvoiceTypeValue.
 */
using System;
using System.Collections.Generic;

namespace ZATCA.DBL
{
    public static class UBLTool
    {
        public static UblSharp.UnqualifiedDataTypes.CodeType getCODE(int MOVMNT,char INVTYPE)
        {
            string strFlag = "";

            // 'T' gives "0100000" and 'S' gives "0200000"; any other character leaves name empty.
            switch (INVTYPE)
            {
                case 'T':
                    strFlag = "0100000";
                    break;
                case 'S':
                    strFlag = "0200000";
                    break;
            }

            return new UblSharp.UnqualifiedDataTypes.CodeType()
            {
                name= strFlag,
                Value= getInvoiceTypeValue(MOVMNT)
            };
        }

        public static String getPayment(ZATCA.Entity.Shared.TrHD hd)
        {
            // "10" stays for unlisted movements, for F movements 5 and 6, and for ISystem values
            // other than 'M' or 'F'. For example, M movement 31 with CARDAMT 50 gives "48", and
            // with CARDAMT 0 gives "10".
            string paymentCode = "10";
            if (cCookies.ISystem == 'M')
            {
                switch (hd.MOVMNT)
                {
                    case 31:
                        {
                            if (hd.CARDAMT > 0)
                                paymentCode = "48";
                            else
                                paymentCode = "10";
                            break;
                        }
                    case 21:
                        {
                            paymentCode = "10"; break;
                        }
                    case 34:
                        {
                            paymentCode = "30"; break;
                        }
                    case 24:
                        {
                            paymentCode = "30"; break;
                        }
                }
            }
            else
            {
                if (cCookies.ISystem == 'F')
                {
                    switch (hd.MOVMNT)
                    {
                        case 3:
                            {
                                if (hd.CARDAMT > 0)
                                    paymentCode = "48";
                                else
                                    paymentCode = "10";
                                break;
                            }

                        case 4: { paymentCode = "10"; break; }
                        case 7: { paymentCode = "30"; break; }
                        case 20: { paymentCode = "30"; break; }
                        case 5: { break; }
                        case 6: { break; }

                    }
                }
                
            }

            return paymentCode;

        }

        private static String getInvoiceTypeValue(int MOVMNT)
        {
            string returnValue = "";

            if (cCookies.ISystem == 'M')
            {
                // Movement 31 is set by its own if statement and left unchanged by the chain
                // below, because no branch there matches 31. Movement 34 gives "388", 21 and 24
                // give "381", and 99 gives "383".
                if (MOVMNT == 31)                
                    returnValue = "388";


                if (MOVMNT == 34)
                    returnValue= "388";
                
                else
                if (MOVMNT == 21)
                     returnValue = "381";
                else
                if (MOVMNT == 24)
                     returnValue = "381";
                else
                if (MOVMNT == 99)
                     returnValue = "383";
            }
            else
            {
                if (cCookies.ISystem == 'F')
                {
                    // Unlisted movements, or an ISystem other than 'M' or 'F', return an empty
                    // string.
                    if (MOVMNT == 3 || MOVMNT == 7)      
                      returnValue = "388";
                    else
                    if (MOVMNT == 4 || MOVMNT == 20 || MOVMNT == 21)
                      returnValue = "381";
                    else
                    if (MOVMNT == 35)
                      returnValue = "383";

                }

            }
            

        


            return returnValue;

        }

        public static bool IS_Return(int MOVMNT)
        {
            // The movements flagged as returns are exactly those that getInvoiceTypeValue maps to
            // "381" or "383", so a change to one list needs the matching change in the other.
            bool result = false;
            if (cCookies.ISystem == 'M')
            {
                if (MOVMNT == 21 ||  MOVMNT == 99|| MOVMNT == 24)
                    result = true;
            }
            else
            {
                if (cCookies.ISystem == 'F')
                {
                    if (MOVMNT == 4 || MOVMNT == 20 || MOVMNT == 21 ||  MOVMNT == 35)
                        result = true;
                }

            }

            return result;

        }

        public static ZATCA.Entity.VAT getLineVATCat(ZATCA.Entity.Shared.TrDT dt)
        {
            Entity.VAT code = new Entity.VAT();

            // Only a rate of exactly 0 gives "Z"; every other rate, including a negative one,
            // gives "S".
            code.Percentage = dt.VAT;
            //Standard rate
            if (code.Percentage == 0)
                code.TypeCode = "Z";
            else
                code.TypeCode = "S";
            return code;
        }

        public static decimal getZeroVAT(List<ZATCA.Entity.Shared.TrDT> lst,ZATCA.Entity.Shared.TrHD hd)
        {
            decimal vatAmt = 0;
            decimal lDISAMT = 0;
            foreach (ZATCA.Entity.Shared.TrDT item in lst)
            {
                lDISAMT = 0;
                // Each line with VAT 0 adds (PRIC - lDISAMT) * ITMQTY, with lDISAMT held at 0. For
                // example, lines (PRIC 10, QTY 3, VAT 0) and (PRIC 5, QTY 2, VAT 15) give 30, and
                // an empty list gives 0.
                if (item.VAT == 0)
                  vatAmt += (item.PRIC- lDISAMT) * item.ITMQTY;
                
            }

            return vatAmt;
        }

        public static String getNoteValute(int MOVMNT)
        {
            return getInvoiceTypeValue(MOVMNT);
        }



    }
}
