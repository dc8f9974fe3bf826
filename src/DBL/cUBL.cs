/*
 * Builds a UBL 2.1 invoice from a header record (TrHD), its detail lines (TrDT) and the seller's
 * CompanyInfo, using the UblSharp object model, then saves, signs and submits it. CreateXML and
 * CreateEInvoice share the same pipeline: Create fills totals and the document, the result is
 * saved to a file named from year, movement, book and invoice number, XDgSn signs that file in
 * place, QR adds a QR code, and XInvoiceTool reads the UUID, hash, Base64 body and QR back.
 * CreateXML then sends the result through WebAPI, while CreateEInvoice only returns it. Create
 * reads the hd, dt and CompInfo properties through its helper methods even though it also takes hd
 * and dt as arguments, so those properties must be set before any call.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using ZATCA.BL.General;
using ZATCA.API;
using System.IO;
using UblSharp;
using UblSharp.CommonAggregateComponents;
using UblSharp.CommonBasicComponents;
using UblSharp.UnqualifiedDataTypes;
using ZATCA.Entity;
using ZATCA.Entity.Shared;
namespace ZATCA.DBL
{
    public class cUBL
    {
        /// <summary>
        /// Passed to InvTool.Fill_Invoice_Totals as the totals calculation method; defaults to 1.
        /// </summary>
        public int TotalCalMethod { get; set; } = 1;
        public validationModel Msg;

        /// <summary>
        /// Header record read by getCustomerParty and getTaxCategoryType, independent of the hd
        /// argument given to Create.
        /// </summary>
        public TrHD hd { get; set; }

        /// <summary>
        /// Detail lines read by getTaxCategoryType; getInvDt rounds each line's PRIC in place when
        /// an invoice is built.
        /// </summary>
        public List<TrDT> dt { get; set; }
        /// <summary>
        /// Seller data for the supplier party and for the QR code; it must be set before Create
        /// runs or the supplier block cannot be filled.
        /// </summary>
        public CompanyInfo CompInfo { get; set; }

        public string XMLPATH { get; set; }
       
        /// <summary>
        /// Runs the full pipeline and submits the invoice, returning the message that WebAPI holds
        /// after the call. OnBoarding picks the output folder and routes the request to the check
        /// endpoint; otherwise INVTYPE 'S' is reported and any other type goes to clearance.
        /// </summary>
        public validationModel CreateXML(int ISSYEAR, int MOVMNT, int BOOKNO, int INVNO, char INVTYPE, string PIH, int  ICV,bool Check, bool  OnBoarding,Entity.CSR CerData)
        {
            string ReportPath = "";
            // Both folders share one file name, so invoice 7 in book 3, movement 1, year 2023
            // becomes "2023-1-3-7.xml" under EINV or ONBOARDING; writing the same invoice twice
            // overwrites the earlier file.
            if (!OnBoarding)
                ReportPath = cCookies.AppPath + "/EINV/" + string.Format("{0}-{1}-{2}-{3}.xml", ISSYEAR, MOVMNT, BOOKNO, INVNO);
            else
                ReportPath = cCookies.AppPath + "/ONBOARDING/" + string.Format("{0}-{1}-{2}-{3}.xml", ISSYEAR, MOVMNT, BOOKNO, INVNO);
            var invoice = Create(hd, dt, PIH, ICV, INVTYPE, TotalCalMethod);
            // The file is written before signing because XDgSn works on the saved path rather than
            // on the in-memory object.
            invoice.Save(ReportPath);
            XDgSn xDgSn = new XDgSn();
            xDgSn.OnBoarding = OnBoarding;
            xDgSn.XMLFILE = ReportPath;
            // Signing has to come before the QR step and before XInvoiceTool reads the hash, since
            // both work on the signed file.
            xDgSn.SignXML(ReportPath, CerData);
            // Only type 'S' gets a QR code added here; other types are read back without one being
            // created in this method.
            if (INVTYPE == 'S')
            {
                QR.Create(CompInfo, hd, ReportPath);
            }
            Invoice invoice1 = new Invoice();
            // Every submitted value is read back from the signed file on disk rather than from the
            // in-memory object, so it matches exactly what was signed.
            XInvoiceTool T = new XInvoiceTool(ReportPath);
            invoice1.uuid = T.getUUID();
            invoice1.invoiceHash = T.getInvoiceHash();
            invoice1.invoice = T.getBase64();
            invoice1.QR = T.getQR();
            // Each WebAPI call is blocked on with Wait, so this method returns only after the
            // request finishes, and any exception surfaces wrapped in an AggregateException.
            if (OnBoarding)
                WebAPI.CheckAsync(invoice1).Wait();
            else
            {
                if (INVTYPE == 'S')
                    WebAPI.ReportAsync(invoice1).Wait();
                else
                    WebAPI.ClearanceAsync2(invoice1).Wait();
                
            }
            // The result is whatever WebAPI.Msg holds after the call, not a value built in this
            // method.
            return WebAPI.Msg;
        }


        /// <summary>
        /// Builds and signs the invoice like CreateXML but always adds the QR code, always writes
        /// under EINV, and sends nothing; the caller receives the filled Invoice with the QR
        /// returned by QR.Create.
        /// </summary>
        public Invoice CreateEInvoice(int ISSYEAR, int MOVMNT, int BOOKNO, int INVNO, string PIH, int ICV, char INVTYPE, Entity.CSR CerData)
        {
            string ReportPath = cCookies.AppPath + "/EINV/" + string.Format("{0}-{1}-{2}-{3}.xml", ISSYEAR, MOVMNT, BOOKNO, INVNO);
            var invoice = Create(hd, dt, PIH, ICV, INVTYPE, TotalCalMethod);
            invoice.Save(ReportPath);
            Invoice Output = new Invoice();
            XDgSn xDgSn = new XDgSn();
            xDgSn.XMLFILE = ReportPath;
            xDgSn.SignXML(ReportPath, CerData);
            Output.QR=QR.Create(CompInfo, hd, ReportPath);
            XInvoiceTool T= new XInvoiceTool(ReportPath);
            Output.uuid = T.getUUID();
            Output.invoiceHash = T.getInvoiceHash();
            Output.invoice = T.getBase64();
            return Output;
        }

        

        /// <summary>
        /// Maps hd and dt onto an InvoiceType in two stages: totals first, then the document.
        /// BillingReference, PaymentMeans and AllowanceCharge are attached after the initializer
        /// because they depend on the type code or on the return flag.
        /// </summary>
        public UblSharp.InvoiceType Create(TrHD hd, List<TrDT> dt, string PIH, int ICV, char INVTYPE,int TotalsCalMethod)
        {
            #region 1 Calc Totals

            // This runs before any InvTool amount is read below, so those reads see the totals
            // computed from these hd and dt values with the chosen method.
            InvTool.Fill_Invoice_Totals(TotalsCalMethod, hd, dt);

            #endregion


            #region 2 Fill Document

            // Header amounts come from the static InvTool values rather than from hd. PIH must be
            // a Base64 string: a null value throws ArgumentNullException and a malformed one
            // throws FormatException before any file is written.
            var zatcaInvoice = new UblSharp.InvoiceType
            {
                UBLExtensions = new()
                {
                    new()
                    {
                        // The extension holds the signature placeholder from CreateExt, which the
                        // signing step in CreateXML and CreateEInvoice works on after the file is
                        // saved.
                        ExtensionURI = "urn:oasis:names:specification:ubl:dsig:enveloped:xades",
                        ExtensionContent =CreateExt(),
                        Name =""
                    },
                },
                ProfileID = "reporting:1.0",
                ID = hd.INVNO.ToString(),
                UUID = hd.UUID,
                IssueDate = new UblSharp.UnqualifiedDataTypes.DateType
                {
                    ValueString = hd.ISSDAT.ToString("####-##-##")
                },
                IssueTime = new UblSharp.UnqualifiedDataTypes.TimeType
                {
                    ValueString = hd.TIM.Trim() + "Z"
                },
                InvoiceTypeCode = UBLTool.getCODE(hd.MOVMNT, INVTYPE),
                Note = new()
                {
                    new() { Value = hd.REMARK },
                },
                DocumentCurrencyCode = "SAR",
                TaxCurrencyCode = "SAR",
                OrderReference = new()
                {
                    ID = ""
                },
                ContractDocumentReference = new()
                {
                    new() { ID = "" }
                },
                AdditionalDocumentReference = new()
                {
                    new (){ ID="ICV",UUID=ICV.ToString()},
                    new()
                    {
                        ID="PIH",
                        Attachment= new()
                        {
                            EmbeddedDocumentBinaryObject = new ()
                            {
                                mimeCode = "text/plain",
                                Value = System.Convert.FromBase64String(PIH)
                            }
                        }
                    }
                },
                Signature = new()
                {
                    new()
                    {
                        // This ID has to match the ReferencedSignatureID text written in CreateExt
                        // so the two parts of the signature refer to each other.
                        ID="urn:oasis:names:specification:ubl:signature:Invoice",
                        SignatureMethod="urn:oasis:names:specification:ubl:dsig:enveloped:xades"
                    }
                },
                AccountingSupplierParty = new()
                {
                    Party = new()
                    {
                        PartyIdentification= new()
                        {
                            new()
                            {
                                // The seller is identified by its commercial registration number
                                // under scheme "CRN".
                                ID=new()
                                {
                                    schemeID="CRN",
                                    Value=CompInfo.RegisterNo
                                }

                            }
                        },
                        PostalAddress = new()
                        {
                            StreetName = CompInfo.StreetName,
                            AdditionalStreetName="",
                            BuildingNumber = CompInfo.BuildingNumber,
                            PlotIdentification = CompInfo.PlotIdentification,
                            CitySubdivisionName = CompInfo.CitySubdivisionName,
                            CityName = CompInfo.CityName,
                            PostalZone = CompInfo.PostalZone,
                            CountrySubentity="",
                            Country = new ()
                            {
                               IdentificationCode="SA"

                            }
                        },
                        PartyTaxScheme = new()
                        {
                            new()
                            {

                                // The seller's VAT number goes here under the VAT tax scheme.
                                CompanyID = CompInfo.VATNO,
                                TaxScheme = new()
                                {
                                    ID = "VAT"
                                },
                            }

                        },

                        PartyLegalEntity = new()
                        {
                            new()
                            {
                                RegistrationName = CompInfo.Compony_Name
                            }

                        }
                    },
                },
                AccountingCustomerParty = getCustomerParty(),
                Delivery = new ()
                {
                    new ()
                    {

                        // The same numeric mask is used for IssueDate above; it inserts dashes
                        // into the number, so 12345678 becomes "1234-56-78".
                        ActualDeliveryDate = hd.ISSDAT.ToString("####-##-##")
                    }
                },
                // Vat
                TaxTotal = new()
                {
                    new()
                    {
                        // Two TaxTotal entries carry the same amount; only the second holds the
                        // per-category breakdown from getVATBreak.
                        TaxAmount = new()
                        {
                            Value = InvTool.TaxAmount,
                            currencyID = "SAR"
                        }

                    },
                    new()
                    {
                        TaxAmount = new()
                        {
                            Value = InvTool.TaxAmount,
                            currencyID = "SAR"
                        },
                        TaxSubtotal= getVATBreak(hd,dt)
                    }
                },
                LegalMonetaryTotal = new ()
                {
                    LineExtensionAmount = new()
                    {
                        Value = InvTool.LineExtensionAmount,
                        currencyID = "SAR"
                    },
                    TaxExclusiveAmount = new()
                    {
                        Value = InvTool.TaxExclusiveAmount,
                        currencyID = "SAR"
                    },
                    TaxInclusiveAmount = new()
                    {
                        Value = InvTool.TaxInclusiveAmount,
                        currencyID = "SAR"
                    },
                    AllowanceTotalAmount = new()
                    {
                        Value = Math.Round(hd.DISAMT,cCookies.rounding),
                        currencyID = "SAR"
                    },
                    PayableAmount=new()
                    {
                        Value = InvTool.TaxInclusiveAmount,
                        currencyID = "SAR"
                    },
                },
                // invoice lines
                InvoiceLine = getInvDt(dt),
                Xmlns = new XmlSerializerNamespaces(new XmlQualifiedName[]
                {
                    new XmlQualifiedName("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2"),
                    new XmlQualifiedName("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2"),
                    new XmlQualifiedName("ext", "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2")
                }),
            };

            // Any type code other than 388 gets a billing reference that points to the document
            // number in hd.ourref.
            if (zatcaInvoice.InvoiceTypeCode.Value != "388")
            {
                zatcaInvoice.BillingReference = new()
                {
                    new()
                    {
                        InvoiceDocumentReference = new()
                        {
                            ID = hd.ourref
                        }
                    }
                };
            }

            #endregion


            // The instruction note stays empty unless UBLTool.IS_Return reports a return movement.
            string ret = "";
            // The else belongs to the inner if, so within return movements 99 gives "Return" and
            // every other value gives "Cancelation".
            if (UBLTool.IS_Return(hd.MOVMNT))
                if (hd.MOVMNT == 99)
                    ret = "Return";
                else
                    ret = "Cancelation";
            zatcaInvoice.PaymentMeans = new()
                {
                    new()
                    {
                        // The payment means code comes from UBLTool.getPayment for the whole
                        // header.
                        PaymentMeansCode =UBLTool.getPayment(hd),
                        InstructionNote = new ()
                        {
                           new ()
                           {
                                Value = ret
                           }
                        }
                    }
                };
            // The header discount is written as a single document-level allowance; the same
            // rounded DISAMT also appears as AllowanceTotalAmount.
            zatcaInvoice.AllowanceCharge = new()
                {
                    new()
                    {
                        // ChargeIndicator false marks this entry as an allowance, not a charge.
                        ChargeIndicator = false,
                        AllowanceChargeReason = new ()
                        {
                            new()
                            {
                                Value = "discount"

                            }

                        },
                        Amount = new()
                        {
                            Value = Math.Round(hd.DISAMT,cCookies.rounding),
                            currencyID = "SAR"
                        },
                        TaxCategory = getTaxCategoryType()
                    }
                };
            return zatcaInvoice;
        }



        #region Private Method

        /// <summary>
        /// Builds the UBLDocumentSignatures element in its own XmlDocument and returns it
        /// unattached, with namespace prefixes declared on the root so the children keep their sig,
        /// sac, sbc and cbc prefixes when serialized.
        /// </summary>
        private XmlElement CreateExt()
        {
            // Create a UBLDocumentSignatures element for the extension content
            XmlDocument doc = new XmlDocument();
            XmlElement UBLDocumentSignatures = doc.CreateElement(
                "sig",
                "UBLDocumentSignatures",
                "urn:oasis:names:specification:ubl:schema:xsd:CommonSignatureComponents-2"
            );
            UBLDocumentSignatures.SetAttribute("xmlns:sig", "urn:oasis:names:specification:ubl:schema:xsd:CommonSignatureComponents-2");
            UBLDocumentSignatures.SetAttribute("xmlns:sac", "urn:oasis:names:specification:ubl:schema:xsd:SignatureAggregateComponents-2");
            UBLDocumentSignatures.SetAttribute("xmlns:sbc", "urn:oasis:names:specification:ubl:schema:xsd:SignatureBasicComponents-2");
            UBLDocumentSignatures.SetAttribute("xmlns:cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
            // The element becomes the document root, so the children added below are built under
            // it.
            doc.AppendChild(UBLDocumentSignatures);
            // Create the SignatureInformation element as a child of UBLDocumentSignatures
            XmlElement SignatureInformation = doc.CreateElement(
                "sac",
                "SignatureInformation",
                "urn:oasis:names:specification:ubl:schema:xsd:SignatureAggregateComponents-2"
            );
            UBLDocumentSignatures.AppendChild(SignatureInformation);
            // Create the ID element as a child of SignatureInformation
            XmlElement ID = doc.CreateElement(
                "cbc",
                "ID",
                "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2"
            );
            // This ID names the signature information block.
            ID.InnerText = "urn:oasis:names:specification:ubl:signature:1";
            SignatureInformation.AppendChild(ID);
            // Create the ReferencedSignatureID element as a child of SignatureInformation
            XmlElement ReferencedSignatureID = doc.CreateElement(
                "sbc",
                "ReferencedSignatureID",
                "urn:oasis:names:specification:ubl:schema:xsd:SignatureBasicComponents-2"
            );
            // Ties the block to the Signature element with the same ID in Create.
            ReferencedSignatureID.InnerText = "urn:oasis:names:specification:ubl:signature:Invoice";
            SignatureInformation.AppendChild(ReferencedSignatureID);
            return UBLDocumentSignatures;
        }
        /// <summary>
        /// Turns each detail line into an InvoiceLineType, reading the rounding settings from
        /// cCookies. DISAMT acts as a per-unit discount because it is taken off the price before
        /// multiplying by quantity. For PRIC 10, DISAMT 1, ITMQTY 3 and VAT 15, LinExt is 27,
        /// LinVat is 4.05, and RoundingAmount is 31.05.
        /// </summary>
        public List<InvoiceLineType> getInvDt(List<TrDT> dt)
        {
            var ret = new List<InvoiceLineType>();
            foreach (var item in dt)
            {
                // This writes the rounded price back into the caller's TrDT, so the list changes
                // after each call, and the line amounts below use the rounded price.
                item.PRIC = Math.Round(item.PRIC, cCookies.l_rounding);
                decimal LinExt;
                decimal LinVat;
                // LinVat uses the same net amount, so it always equals LinExt times VAT percent
                // over 100.
                LinExt = (item.PRIC-item.DISAMT) * item.ITMQTY;
                LinVat = ((item.PRIC - item.DISAMT) * item.ITMQTY) * item.VAT / 100;
                var vat = UBLTool.getLineVATCat(item);
                // The category code and percentage for the line come from UBLTool.getLineVATCat.
                var inv = new InvoiceLineType
                {
                    ID = item.INVLN.ToString(),
                    InvoicedQuantity = new UblSharp.UnqualifiedDataTypes.QuantityType
                    {
                        Value = item.ITMQTY,
                        unitCode = "pc"
                    },
                    LineExtensionAmount = new()
                    {
                        Value = Math.Round(LinExt, cCookies.l_rounding),
                        currencyID = "SAR"
                    },
                    TaxTotal = new()
                    {
                        new()
                        {
                            // The tax amount uses line rounding, while RoundingAmount, the line
                            // total with tax, uses the header rounding setting.
                            TaxAmount = new()
                            {
                                Value = Math.Round(LinVat, cCookies.l_rounding),
                                currencyID = "SAR"
                            },
                            RoundingAmount= new()
                            {
                                Value=Math.Round(LinExt+LinVat, cCookies.rounding),
                                currencyID = "SAR"
                            }
                        }
                    },
                    Item = new ItemType
                    {
                        Name = item.ITMNAME,
                        ClassifiedTaxCategory = new()
                        {
                            new()
                            {
                                // The code and percent are copied from the UBLTool result, so a
                                // line can carry a category that is not among the header
                                // subtotals.
                                ID =vat.TypeCode, 
                                Percent = vat.Percentage,
                                TaxScheme = new TaxSchemeType
                                {
                                  ID="VAT"
                                }
                                
                            }
                        }
                    },
                    Price = new()
                    {
                        PriceAmount = new()
                        {
                            Value = Math.Round(item.PRIC - item.DISAMT, cCookies.l_rounding),
                            currencyID = "SAR",
                        }
                    }
                };
                // Lines are kept in input order with INVLN as their ID; an empty dt gives an empty
                // list.
                ret.Add(inv);
            }
            return ret;
        }
        /// <summary>
        /// Returns the VAT subtotals: a standard-rate entry when InvTool.VATAMT is positive, a
        /// zero-rated entry when UBLTool.getZeroVAT is positive, both, or an empty list.
        /// </summary>
        public List<TaxSubtotalType> getVATBreak(TrHD hd,List<TrDT> dt)
        {
            decimal TaxBase;
            TaxBase = 0.0m;
            // With ISystem 'M' the header discount is taken out of the base, so a VATAMT of 200
            // and a DISAMT of 20 give a taxable amount of 180; with 'F' it stays 200, and any
            // other system leaves it at 0.
            if (cCookies.ISystem == 'M')
                TaxBase = InvTool.VATAMT - hd.DISAMT;
            else
            if (cCookies.ISystem == 'F')
                TaxBase = InvTool.VATAMT;
            var ret = new List<TaxSubtotalType>();

                // The standard entry uses the fixed 15 percent and the header tax amount from
                // InvTool rather than recomputing tax from TaxBase.
                var vatsale = new TaxSubtotalType()
                {
                    TaxableAmount = new()
                    {
                        Value =Math.Round(TaxBase,cCookies.rounding),
                        currencyID = "SAR"

                    },
                    TaxAmount = new()
                    {
                        Value = InvTool.TaxAmount,
                        currencyID = "SAR"
                    },
                    TaxCategory = new()
                    {
 
                        ID="S",
                        Percent=15,
                        TaxScheme=new()
                        {
                            ID="VAT"
                        }
                    }
                };
                // The zero-rated entry carries exemption code VATEX-SA-35 and the reason text
                // written here.
                var vatzero = new TaxSubtotalType()
                {
                    TaxableAmount = new()
                    {
                        Value = Math.Round(UBLTool.getZeroVAT(dt,hd), cCookies.rounding),
                        currencyID = "SAR",

                    },
                    TaxAmount = new()
                    {
                        Value = 0,
                        currencyID = "SAR"
                    },
                    TaxCategory = new()
                    {
                       ID="Z",
                        Percent=0,
                        TaxExemptionReasonCode= "VATEX-SA-35",
                        TaxExemptionReason = new(){"Medicines and medical equipment"},
                        TaxScheme=new()
                        {
                            ID="VAT"
                        }
                    }
                };
                // Both objects are built every time; these checks decide which ones enter the
                // result.
                if (InvTool.VATAMT > 0)
                    ret.Add(vatsale);
                if (UBLTool.getZeroVAT(dt,hd) > 0)
                    ret.Add(vatzero);
            return ret;
        }
        /// <summary>
        /// Returns the tax categories for the document-level discount using the same two checks as
        /// getVATBreak, but reads the hd and dt properties instead of taking parameters.
        /// </summary>
        public List<TaxCategoryType> getTaxCategoryType()
        {
            var ret = new List<TaxCategoryType>();
            // Standard category at a fixed 15 percent.
            var tax = new TaxCategoryType()
            {

                ID = "S",
                Percent = 15,
                TaxScheme = new()
                {
                    ID = "VAT"
                }
            };
            // Zero-rated category at 0 percent, without the exemption code used in getVATBreak.
            var taxZero = new TaxCategoryType()
            {

                ID = "Z",
                Percent = 0,
                TaxScheme = new()
                {
                    ID = "VAT"
                }
            };
            // Either category, both or neither may be returned, matching the subtotals listed in
            // getVATBreak.
            if (InvTool.VATAMT > 0)
                ret.Add(tax);
            if (UBLTool.getZeroVAT(dt,hd) > 0)
                ret.Add(taxZero);
            return ret;
        }
        /// <summary>
        /// Builds the buyer party from the hd property. The trimmed IdentificationCode decides
        /// where Customer_VATNO goes: "TIN" puts it in the tax scheme, and any other code uses it
        /// as a party identification under that scheme. IdentificationCode must not be null, since
        /// Trim is called on it.
        /// </summary>
        public CustomerPartyType getCustomerParty()
        {
            PartyType CUSTParty = new PartyType();
            // The comparison is exact after trimming, so "tin" in lower case goes down the
            // identification path.
            if (hd.IdentificationCode.Trim() != "TIN")
            {
                // An empty or null number leaves PartyIdentification unset instead of writing an
                // empty identifier.
                if (!string.IsNullOrEmpty(hd.Customer_VATNO))
                {
                    // schemeID takes the untrimmed IdentificationCode, so surrounding spaces end
                    // up in the output.
                    CUSTParty.PartyIdentification = new()
                    {
                        new()
                        {
                            ID=new()
                            {
                                schemeID=hd.IdentificationCode,
                                Value=hd.Customer_VATNO
                            }

                        }

                    };
                }
            }
            // The postal address is always written from hd, with the country fixed to "SA".
            CUSTParty.PostalAddress = new()
            {
                StreetName = hd.StreetName,
                BuildingNumber = hd.BuildingNumber,
                PlotIdentification = hd.PlotIdentification,
                CitySubdivisionName = hd.CitySubdivisionName,
                CityName = hd.CityName,
                PostalZone = hd.PostalZone,
                Country = new()
                {
                    IdentificationCode = "SA"

                }
            };
            // For "TIN" the number is written as the customer's VAT registration, even when
            // Customer_VATNO is empty.
            if (hd.IdentificationCode.Trim() == "TIN")
            {
                    CUSTParty.PartyTaxScheme= new()
                    {
                        new()
                        {
                            CompanyID=new()
                            {
                                Value=hd.Customer_VATNO
                            },
                            TaxScheme=new()
                            {
                                ID="VAT"
                            }
                        }

                    };
            }
            // The legal entity name is always set, so every invoice carries a customer name field
            // even when Customer_Name is empty.
            CUSTParty.PartyLegalEntity = new()
            {
                new()
                {
                    RegistrationName = hd.Customer_Name

                }
            };
            // The party is wrapped in a CustomerPartyType for AccountingCustomerParty in Create.
            return new CustomerPartyType()
            {
                Party = CUSTParty
            };
        }
        #endregion
    }
}
