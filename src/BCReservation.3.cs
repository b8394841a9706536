/*
 * Reorders add-on lines so each package header is followed by its package lines, and builds the
 * XML document for a reservation form. xmlReservationForm reloads the reservation with Fill only
 * when the item, order or line type differ from those already loaded. It then overlays extras,
 * loads the card and resolves a branch and a client account. Next it appends flag elements under a
 * root node and hands an "Order" element to ResHeader and ResLines_ByRoom. HasDiscount supplies
 * the bHasDiscount flag. Exceptions are swallowed throughout, so failure in xmlReservationForm
 * yields an empty string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Data.SqlClient;

using EZCommon;

namespace GalvaRix
{
    public abstract partial class BCReservation
    {
        /// <summary>
        /// Builds a list of indexes into lstAdds, then replaces the caller's list through ref with
        /// a new list in that order. Example: [A plain, L1 line of parent 5, H5 header id 5, B
        /// plain] gives indexes 0, 2, 1, 3, so the result is A, H5, L1, B.
        /// </summary>
        public void SortAddsList(ref List<CAdd> lstAdds)
        {
            Boolean bPackageExists = false;
            List<int> lstPackageHeaders = new List<int>();
            // Any exception is swallowed; lstAdds then keeps its old reference, though orphan
            // lines already visited may have had their package ids zeroed.
            try
            {
                if (lstAdds != null && lstAdds.Count > 0)
                {
                    CAdd oAdd;
                    // The scan stops at the first header; with no header the list is left exactly
                    // as given, orphan lines included.
                    for (int iPtr1 = 0; (!bPackageExists) && (iPtr1 < lstAdds.Count); iPtr1++)
                    {
                        oAdd = lstAdds[iPtr1];
                        if (oAdd.bIsPackageHeader)
                        {
                            bPackageExists = true;
                        }
                    }
                    if (bPackageExists)
                    {
                        ArrayList arlNewOrder = new ArrayList();
                        for (int iPtr1 = 0; iPtr1 < lstAdds.Count; iPtr1++)
                        {
                            oAdd = lstAdds[iPtr1];
                            // Package lines are skipped here; they are emitted only right after
                            // their header or in the orphan pass below.
                            if ((!oAdd.bIsPackageHeader) && (!oAdd.bIsPackageLine))
                            {
                                arlNewOrder.Add(iPtr1);
                            }
                            else if (oAdd.bIsPackageHeader)
                            {
                                arlNewOrder.Add(iPtr1);
                                lstPackageHeaders.Add(oAdd.iLineId);
                                // Every line whose parent id equals this header's iLineId is
                                // appended, so headers sharing one iLineId would each repeat those
                                // lines.
                                for (int iPtr3 = 0; iPtr3 < lstAdds.Count; iPtr3++)
                                {
                                    CAdd oAdd2 = lstAdds[iPtr3];
                                    if (oAdd2.bIsPackageLine && oAdd2.iPackageParentLineId == oAdd.iLineId)
                                    {
                                        arlNewOrder.Add(iPtr3);
                                    }
                                }
                            }
                        }
                        // Lines whose parent id matches no header are appended at the end and
                        // detached by zeroing their package fields, which changes the CAdd objects
                        // themselves.
                        for (int iPtr1 = 0; iPtr1 < lstAdds.Count; iPtr1++)
                        {
                            oAdd = lstAdds[iPtr1];
                            if (oAdd.bIsPackageLine && (!lstPackageHeaders.Contains(oAdd.iPackageParentLineId)))
                            {
                                oAdd.iPackageId = 0;
                                oAdd.iPackageParentLineId = 0;
                                arlNewOrder.Add(iPtr1);
                            }
                        }
                        List<CAdd> lstNewAdds = new List<CAdd>();
                        for (int iPtr1 = 0; iPtr1 < arlNewOrder.Count; iPtr1++)
                        {
                            // ArrayList holds boxed ints, hence the conversion back to an index.
                            int iPtr2Temp = Convert.ToInt32(arlNewOrder[iPtr1]);
                            oAdd = lstAdds[iPtr2Temp];
                            lstNewAdds.Add(oAdd);
                        }
                        lstAdds = lstNewAdds;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        public String xmlReservationForm(Int16 iItemId, Int32 iOrderId, eOrderLineType_t eLineType, Int32 iReservationLineId, Boolean bShowPaid, eResFormType_t eResFormType)
        {
            Boolean bRet = true;
            try
            {
                CWhoAmI whoAmI = _DBInterface.WhoAmI(iItemId);

                Int16 iLang = 0;
                DataSet dsOW = null;
                Boolean bCoordinate = true;
                // Coordinated payments stay on unless the parameter is exactly "0".
                if (_DBInterface.GetParam(iItemId, "MnthlyPay_CoordinatePayments") == "0")
                {
                    bCoordinate = false;
                }

                // Reuses the already loaded reservation when item, order and line type all match;
                // otherwise it refills everything with language 0.
                if (iItemId != this.iItemId || iOrderId != this.iOrderId || eLineType != this.eLineType)
                {
                    bRet = Fill(whoAmI.iClientsItemId, iItemId, eLineType, iOrderId, iLang, ref dsOW, bCoordinate, iReservationLineId, eResFill_t.eResFill_All);
                }
                if (bRet)
                {
                    bRet = OverLoad_Extras_On_Rooms();
                }
                // GetCCard's result overwrites bRet, and bRet is not checked again, so the XML is
                // built even after a failed load.
                if (String.IsNullOrEmpty(sCCard))
                {
                    bRet = GetCCard();
                }


                // Branch stays 0 when there are no sub-items or the lookup throws.
                Int16 iBranchId = 0;
                try
                {
                    CSubItem aaaSubItem = lstSubItems[0];
                    iBranchId = Convert.ToInt16(_DBInterface.dsSubItems(iItemId, aaaSubItem.iSubItemId).Tables[0].Rows[0]["iItemBranchId"]);
                }
                catch { }

                ResConfirmationParams resConfirmationParams = new ResConfirmationParams();
                resConfirmationParams.Fill(_DBInterface, iItemId, iBranchId);

                // Defaults to the reservation's client; a single-room form uses the first
                // sub-item's client when that id is positive.
                int iClientId2 = iClientId; // customer or guest
                try
                {
                    if (iReservationLineId > 0 && lstSubItems != null && lstSubItems.Count > 0)
                    {
                        if (lstSubItems[0].iClientId > 0)
                        {
                            iClientId2 = lstSubItems[0].iClientId;
                        }
                    }
                }
                catch { }
                CClient oClientAccount = new CClient();
                // The client's iLang chooses the language for the confirmation parameters and the
                // alternate form text below.
                oClientAccount.Fill(_DBInterface, whoAmI.iClientsItemId, iClientId2);

                /******************************
                 START XML GENERATION
                 ******************************/

                XmlDocument oXmlDoc = new XmlDocument();
                oXmlDoc.AppendChild(oXmlDoc.CreateXmlDeclaration("1.0", "utf-8", null));

                XmlElement oParentElm;
                XmlText oForText;
                XmlElement rootNode = oXmlDoc.CreateElement("root");
                oXmlDoc.AppendChild(rootNode);

                String sResFormFontSize = _DBInterface.GetParam(iItemId, "ResFormFontSize");

                oParentElm = oXmlDoc.CreateElement("ResFormFontSize");
                oForText = oXmlDoc.CreateTextNode(sResFormFontSize);
                oParentElm.AppendChild(oForText);
                rootNode.AppendChild(oParentElm);

                resConfirmationParams.Xml(ref oXmlDoc, ref rootNode, oClientAccount.iLang, iBranchId);

                oParentElm = oXmlDoc.CreateElement("bOneRoomOnly");
                oForText = oXmlDoc.CreateTextNode((iReservationLineId > 0) ? "1" : "0");
                oParentElm.AppendChild(oForText);
                rootNode.AppendChild(oParentElm);

                oParentElm = oXmlDoc.CreateElement("iLineType");
                oForText = oXmlDoc.CreateTextNode(((int)eLineType).ToString());
                oParentElm.AppendChild(oForText);
                rootNode.AppendChild(oParentElm);

                // Signature mode is on if the global flag is set or the sales segment's bit is set
                // in the mask. Example: segment 3 gives 2^3 = 8; mask 10 (binary 1010) & 8 = 8, so
                // on; mask 5 & 8 = 0, so off.
                Boolean bExtendedSignatureMode = resConfirmationParams.bExtendedSignature || ((Convert.ToInt32(Math.Pow(2, iSalesSegment)) & resConfirmationParams.iExtendedSignature_BySalesSegment) > 0);
                oParentElm = oXmlDoc.CreateElement("bExtendedSignature");
                oForText = oXmlDoc.CreateTextNode(bExtendedSignatureMode ? "1" : "0");
                oParentElm.AppendChild(oForText);
                rootNode.AppendChild(oParentElm);

                // Language 0 selects the _0 form and any other value selects _1; the length is
                // emitted alongside the text itself.
                oParentElm = oXmlDoc.CreateElement("isAltReservationForm_Len");
                oForText = oXmlDoc.CreateTextNode((oClientAccount.iLang == 0) ? resConfirmationParams.sAltReservationForm_0.Length.ToString() : resConfirmationParams.sAltReservationForm_1.Length.ToString());
                oParentElm.AppendChild(oForText);
                rootNode.AppendChild(oParentElm);

                oParentElm = oXmlDoc.CreateElement("sAltReservationForm");
                oForText = oXmlDoc.CreateTextNode((oClientAccount.iLang == 0) ? resConfirmationParams.sAltReservationForm_0 : resConfirmationParams.sAltReservationForm_1);
                oParentElm.AppendChild(oForText);
                rootNode.AppendChild(oParentElm);

                oParentElm = oXmlDoc.CreateElement("bIsAgent");
                oForText = oXmlDoc.CreateTextNode((iAgentId > 0) ? "1" : "0");
                oParentElm.AppendChild(oForText);
                rootNode.AppendChild(oParentElm);

                oParentElm = oXmlDoc.CreateElement("bHasHeaderClr");
                // "1" only when a header background value is configured, that is, a non-empty
                // string.
                oForText = oXmlDoc.CreateTextNode((resConfirmationParams.sHeader_BK.Length > 0) ? "1" : "0");
                oParentElm.AppendChild(oForText);
                rootNode.AppendChild(oParentElm);

                oParentElm = oXmlDoc.CreateElement("HBK");
                oForText = oXmlDoc.CreateTextNode(resConfirmationParams.sHeader_BK);
                oParentElm.AppendChild(oForText);
                rootNode.AppendChild(oParentElm);

                oParentElm = oXmlDoc.CreateElement("HFC");
                oForText = oXmlDoc.CreateTextNode(resConfirmationParams.sHeader_FC);
                oParentElm.AppendChild(oForText);
                rootNode.AppendChild(oParentElm);

                oParentElm = oXmlDoc.CreateElement("bHasDiscount");
                oForText = oXmlDoc.CreateTextNode(HasDiscount() ? "1" : "0");
                oParentElm.AppendChild(oForText);
                rootNode.AppendChild(oParentElm);

                // bForGuest appears only for the two invoice form types and is absent otherwise.
                if (eResFormType == eResFormType_t.eResFormType_VAT_Invoice || eResFormType == eResFormType_t.eResFormType_Simple_Invoice)
                {
                    oParentElm = oXmlDoc.CreateElement("bForGuest");
                    oForText = oXmlDoc.CreateTextNode("1");
                    oParentElm.AppendChild(oForText);
                    rootNode.AppendChild(oParentElm);
                }

                XmlElement oLineElm;
                // ResHeader and ResLines_ByRoom append their content under this element, which is
                // attached to the root before they run.
                oLineElm = oXmlDoc.CreateElement("Order");
                rootNode.AppendChild(oLineElm);
                // Each section has its own try, so a failure in the header still lets the room
                // lines be written.
                try
                {
                    bRet = ResHeader(ref oXmlDoc, ref oLineElm, whoAmI, iBranchId, oClientAccount.iLang, this, iReservationLineId, resConfirmationParams, eResFormType);
                }
                catch { }

                try
                {
                    bRet = ResLines_ByRoom(ref oXmlDoc, ref oLineElm, whoAmI, (eLang_t)oClientAccount.iLang, this, iReservationLineId, resConfirmationParams, bShowPaid, eResFormType);
                }
                catch (Exception)
                {
                }

                // Returned regardless of bRet, with whatever the sections managed to append.
                return oXmlDoc.OuterXml;


            }
            catch (Exception)
            {
                bRet = false;
            }


            // Reached only when the outer try throws.
            return "";
        }

        /// <summary>
        /// True if any sub-item, any add-on of a sub-item, or any order-level add-on has a positive
        /// discount. The loops do not stop early, and an exception returns whatever was found
        /// before it.
        /// </summary>
        private Boolean HasDiscount()
        {
            Boolean bRet = false;
            try
            {
                if (lstSubItems != null)
                {
                    foreach (CSubItem oSubItem in lstSubItems)
                    {
                        if (oSubItem.cDiscount > 0)
                        {
                            bRet = true;
                        }
                        foreach (CAdd oAdd in oSubItem.lstAdds)
                        {
                            if (oAdd.cDiscount > 0)
                            {
                                bRet = true;
                            }
                        }
                    }
                }
                if (lstAdds != null)
                {
                    foreach (CAdd oAdd in lstAdds)
                    {
                        if (oAdd.cDiscount > 0)
                        {
                            bRet = true;
                        }
                    }
                }
            }
            catch { }
            return bRet;
        }
    }
}
