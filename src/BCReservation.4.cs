/*
 * Builds the header section of a reservation form as XML. ResHeader appends child elements under
 * RootNode for the order, its clients and contacts, guests, dates, remarks, card, custom fields,
 * terms, attachments, payments and links. Values come from the BCReservation passed as Res, from
 * CClient records filled through _DBInterface, and from item parameters read by name, and each one
 * becomes a text node created on xmlDoc. Node and RootNode are the same element, so the consumer
 * reads the top-level elements in the order they are appended. Most optional lookups sit in their
 * own empty catch, so a missing row only drops or blanks one element. Any exception that reaches
 * the outer try makes the method return false, and the elements already appended stay in the
 * document.
 */
using EZCommon;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace GalvaRix
{
    #region BCReservation
    public abstract partial class BCReservation
    {
        #region ResHeader
        /// <summary>
        /// Order Header
        /// </summary>
        bool ResHeader(ref XmlDocument xmlDoc, ref XmlElement RootNode, CWhoAmI Item, short iItemBranchId, short iLang, BCReservation Res, int iReservationLineId, ResConfirmationParams Params, eResFormType_t eResFormType)
        {
            // Result flag for the caller. It stays true unless the outer catch runs. A false
            // result does not undo the XML already added to xmlDoc, so a caller that sees false
            // still holds a partly built header.
            bool ret = true;

            // This try is the only guard for several database reads further down that have no try
            // of their own: the agent client id, the sales segment description, the policies text
            // and the ImageLnk terms pass. An exception in any of them skips every element after
            // that point.
            try
            {
                //Lets keep details
                CClient client;
                // Shared cursor for the MyClient blocks. Before each block writes its name and
                // details, it is pointed at the agent, the agent contact, the booking client or
                // the reservation contact, and every detail line in that block reads from it.
                CClient ContactAsClient = null;
                // Holds the reservation contact. Only the default form-type branch fills it.
                // Whether it is null later decides which layout the booking-client MyClient block
                // uses: full details when it is null, or address only followed by a separate
                // contact element.
                CClient ContactAsClient_1 = null;
                // Becomes non-null only when the agent row reports iAgentType 1. It is the only
                // trigger for the agent MyClient block, so agents of other types never get that
                // block.
                CClient MyClient = null;
                // Created whenever the default branch sees an agent id above 0, whatever the agent
                // type. It feeds the agent remark lines and sAgentName near the end, even when no
                // agent MyClient block is printed.
                CClient _FinalAgentUsed = null;
                // Filled only for type 1 agents that have an iAgentContact above 0. Whether it is
                // null decides whether the agent block keeps its phones and email or hands them to
                // a separate type 3 contact element.
                CClient _FinalAgentContact = null;


                // Node is another reference to RootNode, so appending to either puts the element
                // on the same parent. node, node2 and node3 are reused scratch references for the
                // current element and its first and second levels of children.
                XmlElement Node = RootNode, node, node2, node3;
                XmlText xmltxt;
                DataSet ds;
                // Nothing clears this list. Each of the four ResTerms passes below appends the
                // group-by sub-item ids again, so the later GetValues calls receive the same ids
                // repeated two, three and four times.
                List<int> _lstSelectedSubItems = new List<int>();
                //Get clientId
                int iClientId;
                // Stays 0 unless the default branch reads the agent row. The sAgentName step near
                // the end reads the agent row itself when no agent client was loaded here.
                int _iAgnetClientId = 0;

                // Chooses whose client record is the booking client. A line-level call
                // (iReservationLineId above 0) prefers the first sub-item's client when that is
                // set. Every other case uses Res.iClientId. The check only indexes lstSubItems[0]
                // for line-level calls, and an empty list then throws, which the outer catch turns
                // into a false return.
                if (iReservationLineId > 0 && Res.lstSubItems[0].iClientId > 0)
                    iClientId = Res.lstSubItems[0].iClientId;

                else
                    if (eResFormType == eResFormType_t.eResVoucher ||
                            eResFormType == eResFormType_t.eResHotelBoard)
                    iClientId = Res.iClientId;
                else
                    if (eResFormType == eResFormType_t.eResInvoice)
                {
                    // Invoices, like vouchers and hotel boards, take the order's client and load
                    // no contact or agent. MyClient therefore stays null, and the booking-client
                    // block uses its layout without a contact.
                    iClientId = Res.iClientId;
                }
                else
                {
                    // Default form types: this branch alone loads the reservation contact and the
                    // agent, so only these forms can print an agent block or a contact element.
                    iClientId = Res.iClientId;

                    // A contact id above 0 loads the contact from the clients item. Its presence
                    // later switches the booking-client block to the address-only layout, followed
                    // by a separate type 3 contact element.
                    if (Res.iContactId > 0)
                    {
                        ContactAsClient_1 = new CClient();
                        ContactAsClient_1.Fill(_DBInterface, Item.iClientsItemId, Res.iContactId);
                    }



                    {
                        if (Res.iAgentId > 0)
                        {
                            int iAgentType = 0;
                            // The first agent row supplies the agent type and the id of the client
                            // record that represents the agent. A missing row or an unconvertible
                            // value leaves either or both at 0 through the empty catch, and
                            // execution continues.
                            ds = _DBInterface.dsAgents(Item.iClientsItemId, Res.iAgentId);
                            try
                            {
                                iAgentType = Convert.ToInt32(ds.Tables[0].Rows[0]["iAgentType"]);
                                _iAgnetClientId = Convert.ToInt32(ds.Tables[0].Rows[0]["iClientId"]);
                            }
                            catch { }
                            // The agent client is filled even when its id stayed 0. What Fill does
                            // with 0 is decided inside CClient.
                            _FinalAgentUsed = new CClient();
                            _FinalAgentUsed.Fill(_DBInterface, Item.iClientsItemId, _iAgnetClientId);

                            // Only type 1 agents become MyClient. For other types, _FinalAgentUsed
                            // is still kept for the agent remark and the agent name.
                            if (iAgentType == 1)
                            {
                                if (Res.iAgentContact > 0)
                                {
                                    _FinalAgentContact = new CClient();
                                    _FinalAgentContact.Fill(_DBInterface, Item.iClientsItemId, Res.iAgentContact);
                                }
                                MyClient = _FinalAgentUsed;
                            }
                        }
                    }


                }

                //Second client
                if (Res.iSecondClientId > 0)
                {
                    CClient SecondClient = new CClient();
                    SecondClient.Fill(_DBInterface, Item.iClientsItemId, Res.iSecondClientId);
                }

                // The booking client. It supplies the ID flag, the fallback email and address, the
                // client remark, and the type 2 MyClient block, and it doubles as the guest when
                // no other guest client is chosen.
                client = new CClient();
                client.Fill(_DBInterface, Item.iClientsItemId, iClientId);




                // Status 0 is the case that reads the order's eResLine_Canceled remark here and,
                // further down, the cancelling clerk's name.
                if (Res.iStatus == 0)
                {
                    string sCancelReason = "";
                    ds = this._DBInterface.dstblRemarks(Item.iItemId, etblTextRefType_t.eResLine_Canceled, Res.iOrderId);

                    try
                    {
                        // A missing remark row leaves the reason empty, and bCancelReason is then
                        // written as 0. Both cancel elements are written only for status 0.
                        sCancelReason = ds.Tables[0].Rows[0]["sRemark"].ToString();
                    }
                    catch { }

                    if (sCancelReason == null) sCancelReason = "";


                    node = xmlDoc.CreateElement("bCancelReason");
                    xmltxt = xmlDoc.CreateTextNode(sCancelReason.Length > 0 ? "1" : "0");
                    node.AppendChild(xmltxt);
                    RootNode.AppendChild(node);


                    node = xmlDoc.CreateElement("sCancelReason");
                    xmltxt = xmlDoc.CreateTextNode(sCancelReason);
                    node.AppendChild(xmltxt);
                    RootNode.AppendChild(node);
                }



                //Get clerk signature
                bool bClerkSignature = false;
                string ClerkName = "";
                if (Res.iClerkId > 0)
                {
                    // Two item parameters keyed by clerk id are read: one for the main signature
                    // and one for the bottom part. Null counts as empty. The bottom part is joined
                    // directly after the main part with no separator, so the two must carry their
                    // own line breaks.
                    string ClerkSignature = this._DBInterface.GetParamLong(Item.iRealParentItemId, "ClerkSignature_" + Res.iClerkId.ToString());
                    string ClerkSignature_ForBottom = this._DBInterface.GetParamLong(Item.iRealParentItemId, "ClerkSignatureB_" + Res.iClerkId.ToString());
                    if (ClerkSignature_ForBottom == null)
                        ClerkSignature_ForBottom = "";
                    if (ClerkSignature == null)
                        ClerkSignature = "";

                    ClerkSignature += ClerkSignature_ForBottom;

                    // A non-empty signature produces ClerkSignature elements. With an empty one,
                    // the else branch only looks up the clerk's full name, so sClerkName can be
                    // filled while bUseClerkSignature stays 0.
                    if (ClerkSignature.Length > 0)
                    {
                        string sClerkEmail = "";

                        try
                        {
                            // The user row supplies the clerk's email and full name. If the row is
                            // missing, the catch leaves the email empty and ClerkName unchanged.
                            DataSet dsClpCLK = this._DBInterface.dsUsers(Item.iRealParentItemId, Res.iClerkId);
                            sClerkEmail = dsClpCLK.Tables[0].Rows[0]["sEMailAdd"].ToString().Trim();
                            ClerkName = dsClpCLK.Tables[0].Rows[0]["sFullName"].ToString().Trim();
                            if (sClerkEmail == null) sClerkEmail = "";

                        }
                        catch { }


                        if (sClerkEmail.Length > 0)
                        {
                            // The email is added as one more signature line, because "~" is the
                            // separator the split below uses.
                            ClerkSignature += "~" + sClerkEmail;
                        }

                        // Newlines are turned into "~" first, so both separators end a line. A
                        // signature of two lines plus an email gives three parts and so three
                        // ClerkSignature elements, each holding the text and its length in
                        // iLine_Len.
                        string[] lines = ClerkSignature.Replace("\n", "~").Split(Convert.ToChar("~"));

                        for (int iRow = 0; lines != null && iRow < lines.Length; iRow++)
                        {

                            // Each line gets its own ClerkSignature element directly under
                            // RootNode, instead of one container holding several lines.
                            node = xmlDoc.CreateElement("ClerkSignature");
                            RootNode.AppendChild(node);

                            node2 = xmlDoc.CreateElement("Line");
                            xmltxt = xmlDoc.CreateTextNode(lines[iRow]);
                            node2.AppendChild(xmltxt);
                            node.AppendChild(node2);


                            node2 = xmlDoc.CreateElement("iLine_Len");
                            xmltxt = xmlDoc.CreateTextNode(lines[iRow].Length.ToString());
                            node2.AppendChild(xmltxt);
                            node.AppendChild(node2);

                            // Split always returns at least one part, so any non-empty signature
                            // reaching this loop sets the flag.
                            bClerkSignature = true;
                        }
                    }
                    else
                    {
                        try
                        {
                            // This fallback reads the user from Item.iParentItemId, while the
                            // signature branch reads from Item.iRealParentItemId.
                            ClerkName = this._DBInterface.dsUsers(Item.iParentItemId, Res.iClerkId).Tables[0].Rows[0]["sFullName"].ToString();
                        }
                        catch { }
                    }

                }

                // bUseClerkSignature and sClerkName are written for every order. Without a clerk
                // they hold 0 and an empty name.
                node = xmlDoc.CreateElement("bUseClerkSignature");
                xmltxt = xmlDoc.CreateTextNode(bClerkSignature ? "1" : "0");
                node.AppendChild(xmltxt);
                RootNode.AppendChild(node);

                node = xmlDoc.CreateElement("sClerkName");
                xmltxt = xmlDoc.CreateTextNode(ClerkName);
                node.AppendChild(xmltxt);
                RootNode.AppendChild(node);

                // The plain identity fields of the order follow, each written as the numeric or
                // date text of the matching Res member.
                node = xmlDoc.CreateElement("iItemId");
                xmltxt = xmlDoc.CreateTextNode(Res.iItemId.ToString());
                node.AppendChild(xmltxt);
                RootNode.AppendChild(node);

                node = xmlDoc.CreateElement("iOrderId");
                xmltxt = xmlDoc.CreateTextNode(Res.iOrderId.ToString());
                node.AppendChild(xmltxt);
                RootNode.AppendChild(node);

                node = xmlDoc.CreateElement("iStatus");
                xmltxt = xmlDoc.CreateTextNode(Res.iStatus.ToString());
                node.AppendChild(xmltxt);
                RootNode.AppendChild(node);

                node = xmlDoc.CreateElement("iResType");
                // iResType carries the numeric value of Res.eResMode.
                xmltxt = xmlDoc.CreateTextNode(((int)Res.eResMode).ToString());
                node.AppendChild(xmltxt);
                RootNode.AppendChild(node);

                node = xmlDoc.CreateElement("iOrderId");
                xmltxt = xmlDoc.CreateTextNode(Res.iOrderId.ToString());
                node.AppendChild(xmltxt);
                RootNode.AppendChild(node);

                node = xmlDoc.CreateElement("iLineType");
                xmltxt = xmlDoc.CreateTextNode(((int)Res.eLineType).ToString());
                node.AppendChild(xmltxt);
                RootNode.AppendChild(node);

                node = xmlDoc.CreateElement("iClerkId");
                xmltxt = xmlDoc.CreateTextNode(Res.iClerkId.ToString());
                node.AppendChild(xmltxt);
                RootNode.AppendChild(node);

                node = xmlDoc.CreateElement("sdtCreated");
                // ToShortDateString and ToShortTimeString follow the current culture, unlike the
                // fixed en-US formats used for check-in, check-out and the received times.
                xmltxt = xmlDoc.CreateTextNode(Res.dtCreated.ToShortDateString());
                node.AppendChild(xmltxt);
                RootNode.AppendChild(node);

                node = xmlDoc.CreateElement("dtUpdate");
                xmltxt = xmlDoc.CreateTextNode(Res.dtUpdate.ToShortDateString() + " " + Res.dtUpdate.ToShortTimeString());
                node.AppendChild(xmltxt);
                RootNode.AppendChild(node);


                //Set Visit Date
                try
                {
                    // Res.sDate is parsed by CDateTime. If parsing or formatting throws, dtDate,
                    // dtCheckin and dtCheckout are all left out, while sNights is still written.
                    CDateTime Date = new CDateTime();
                    Date.SetDate(Res.sDate);

                    node = xmlDoc.CreateElement("dtDate");
                    xmltxt = xmlDoc.CreateTextNode(Date.dtDate.ToShortDateString());
                    node.AppendChild(xmltxt);
                    RootNode.AppendChild(node);

                    node = xmlDoc.CreateElement("dtCheckin");
                    xmltxt = xmlDoc.CreateTextNode(Date.dtDate.ToString("ddd dd MMM yyyy", new CultureInfo("en-US")));
                    node.AppendChild(xmltxt);
                    RootNode.AppendChild(node);

                    node = xmlDoc.CreateElement("dtCheckout");
                    // Check-out is the visit date plus Res.iNights. For example, 3 nights from day
                    // 1 gives day 4. It uses the en-US pattern of weekday, two-digit day, month
                    // abbreviation and year.
                    xmltxt = xmlDoc.CreateTextNode(Date.dtDate.AddDays(Res.iNights).ToString("ddd dd MMM yyyy", new CultureInfo("en-US")));
                    node.AppendChild(xmltxt);
                    RootNode.AppendChild(node);
                }
                catch { }

                node = xmlDoc.CreateElement("sNights");
                // The singular form is used only for exactly 1, so 0 gives "0 nights".
                xmltxt = xmlDoc.CreateTextNode(Res.iNights == 1 ? string.Format("{0} night", Res.iNights) : string.Format("{0} nights", Res.iNights));
                node.AppendChild(xmltxt);
                RootNode.AppendChild(node);




                // Guest totals add up every sub-item. If lstSubItems is null, the foreach throws
                // inside the try and all three totals stay 0.
                int iAdults = 0, iChilds = 0, iInfants = 0;
                try
                {
                    foreach (CSubItem x in Res.lstSubItems)
                    {
                        iAdults += x.iAdults;
                        iChilds += x.iChilds;
                        iInfants += x.iInfants;
                    }
                }
                catch { }
                // sGuests starts as null, so the first non-zero group gets no leading space. For
                // example, 2 adults, 1 child and 0 infants give "2 adults 1 child". With no guests
                // at all, the value stays null.
                string sGuests = null;
                if (iAdults > 0)
                {
                    sGuests = iAdults == 1 ? string.Format("{0} adult", iAdults) : string.Format("{0} adults", iAdults);
                }

                if (iChilds > 0)
                {
                    if (sGuests != null)
                        sGuests += " ";
                    sGuests += iChilds == 1 ? string.Format("{0} child", iChilds) : string.Format("{0} children", iChilds);
                }

                if (iInfants > 0)
                {
                    if (sGuests != null)
                        sGuests += " ";
                    sGuests += iInfants == 1 ? string.Format("{0} infant", iInfants) : string.Format("{0} infants", iInfants);
                }


                node = xmlDoc.CreateElement("sGuests");
                xmltxt = xmlDoc.CreateTextNode(sGuests);
                node.AppendChild(xmltxt);
                RootNode.AppendChild(node);


                node = xmlDoc.CreateElement("sRooms");
                // sRooms is the sub-item count, or 0 when the list is null.
                xmltxt = xmlDoc.CreateTextNode(Res.lstSubItems != null ? Res.lstSubItems.Count.ToString() : "0");
                node.AppendChild(xmltxt);
                RootNode.AppendChild(node);

                node = xmlDoc.CreateElement("sBooking");
                // sBooking is the agent's own order reference, written as stored.
                xmltxt = xmlDoc.CreateTextNode(Res.sAgentOrderId);
                node.AppendChild(xmltxt);
                RootNode.AppendChild(node);

                node = xmlDoc.CreateElement("sReceived");
                xmltxt = xmlDoc.CreateTextNode(Res.dtReceived.ToString("ddd dd MMM yyyy HH:mm:ss", new CultureInfo("en-US")));
                node.AppendChild(xmltxt);
                RootNode.AppendChild(node);


                node = xmlDoc.CreateElement("sLastUpdate");
                // When dtLastUpdate was never set (DateTime.MinValue), the received time is used
                // instead, so sLastUpdate never shows the minimum date.
                xmltxt = xmlDoc.CreateTextNode(Res.dtLastUpdate == DateTime.MinValue ? Res.dtReceived.ToString("ddd dd MMM yyyy HH:mm:ss", new CultureInfo("en-US")) :
                        Res.dtLastUpdate.ToString("ddd dd MMM yyyy HH:mm:ss", new CultureInfo("en-US")));
                node.AppendChild(xmltxt);
                RootNode.AppendChild(node);


                node = xmlDoc.CreateElement("sRemark");
                xmltxt = xmlDoc.CreateTextNode(Res.sChnlRemark);
                node.AppendChild(xmltxt);
                RootNode.AppendChild(node);


                //get bigest group
                int iClientToPrint = 0;
                int iClientAmnts = 0;
                int ilClientAmnts = 0;
                // Picks the guest to print. For each sub-item with a client, the people on all
                // sub-items with that client are summed, and a client replaces the current pick
                // only with a strictly larger total. Example: A (client 7, 2 people), B (client 9,
                // 3) and C (client 7, 1) give 3 and 3. Client 7 came first and the tie keeps it.
                try
                {
                    foreach (CSubItem x in Res.lstSubItems)
                    {
                        if (x.iClientId != 0)
                        {
                            iClientAmnts = 0;
                            foreach (CSubItem tt in Res.lstSubItems)
                            {
                                if (tt.iClientId == x.iClientId)
                                {
                                    iClientAmnts += tt.iAdults + tt.iChilds + tt.iInfants;
                                }
                            }
                            if (iClientAmnts > ilClientAmnts)
                            {
                                ilClientAmnts = iClientAmnts;
                                iClientToPrint = x.iClientId;

                            }
                        }
                    }
                }
                catch { }
                // With no sub-item client, or on an error in the scan, the booking client is the
                // guest and no second Fill is done.
                if (iClientToPrint == 0)
                {
                    iClientToPrint = iClientId;
                }

                CClient GuestClient;

                GuestClient = client;

                // A different client is loaded only when the pick differs from the booking client.
                // Otherwise GuestClient and client are the same object.
                if (iClientToPrint != iClientId)
                {
                    GuestClient = new CClient();
                    GuestClient.Fill(_DBInterface, Item.iClientsItemId, iClientToPrint);
                }




                node = xmlDoc.CreateElement("sGuestName");
                xmltxt = xmlDoc.CreateTextNode(GuestClient.sFullName);
                node.AppendChild(xmltxt);
                RootNode.AppendChild(node);






                // sCountry is written only when the guest's country id returns a row, so the
                // element can be absent.
                ds = this._DBInterface.dsCountries(1, GuestClient.iCountryId);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    node = xmlDoc.CreateElement("sCountry");
                    xmltxt = xmlDoc.CreateTextNode(ds.Tables[0].Rows[0]["sDesc"].ToString());
                    node.AppendChild(xmltxt);
                    RootNode.AppendChild(node);
                }

                // Email and address fall back to the booking client separately, so sEmail can come
                // from the guest while sAddress comes from the booking client.
                if (!string.IsNullOrEmpty(GuestClient.sEmailAdd))
                {
                    node = xmlDoc.CreateElement("sEmail");
                    xmltxt = xmlDoc.CreateTextNode(GuestClient.sEmailAdd);
                    node.AppendChild(xmltxt);
                    RootNode.AppendChild(node);
                }
                else
                {
                    node = xmlDoc.CreateElement("sEmail");
                    xmltxt = xmlDoc.CreateTextNode(client.sEmailAdd);
                    node.AppendChild(xmltxt);
                    RootNode.AppendChild(node);
                }

                if (!string.IsNullOrEmpty(GuestClient.sAddress))
                {
                    node = xmlDoc.CreateElement("sAddress");
                    xmltxt = xmlDoc.CreateTextNode(GuestClient.sAddress);
                    node.AppendChild(xmltxt);
                    RootNode.AppendChild(node);
                }
                else
                {
                    node = xmlDoc.CreateElement("sAddress");
                    xmltxt = xmlDoc.CreateTextNode(client.sAddress);
                    node.AppendChild(xmltxt);
                    RootNode.AppendChild(node);
                }

                //Get Client Id


                node = xmlDoc.CreateElement("sID_Len");
                // This element holds a 1 or 0 flag for a non-empty booking-client ID, not a
                // length. A null sID would throw here and end the method through the outer catch.
                xmltxt = xmlDoc.CreateTextNode(client.sID.Length > 0 ? "1" : "0");
                node.AppendChild(xmltxt);
                RootNode.AppendChild(node);

                node = xmlDoc.CreateElement("sID");
                xmltxt = xmlDoc.CreateTextNode(client.sID);
                node.AppendChild(xmltxt);
                RootNode.AppendChild(node);


                string sFooterPath = "";

                // The footer path is an item parameter. Null counts as empty, and bShowFooter is 1
                // only when a path is set.
                sFooterPath = this._DBInterface.GetParamLong(Item.iItemId, "sFooterPath");
                if (sFooterPath == null) sFooterPath = "";

                node = xmlDoc.CreateElement("bShowFooter");
                xmltxt = xmlDoc.CreateTextNode(sFooterPath.Length > 0 ? "1" : "0");
                node.AppendChild(xmltxt);
                RootNode.AppendChild(node);

                node = xmlDoc.CreateElement("sFooterPath");
                xmltxt = xmlDoc.CreateTextNode(sFooterPath);
                node.AppendChild(xmltxt);
                RootNode.AppendChild(node);




                // For status 0 with a cancelling clerk, the clerk's name is read from
                // Item.iRealParentItemId, and a second dtUpdate element with the same value as the
                // first is appended.
                if (Res.iStatus == 0)
                {
                    if (Res.iCancelClerkId > 0)
                    {
                        string sCanceledClerkName = "";
                        try
                        {
                            sCanceledClerkName = this._DBInterface.dsUsers(Item.iRealParentItemId, Res.iCancelClerkId).Tables[0].Rows[0]["sFullName"].ToString();
                        }
                        catch { }

                        if (sCanceledClerkName == null) sCanceledClerkName = "";

                        node = xmlDoc.CreateElement("sCanceledClerkName");
                        xmltxt = xmlDoc.CreateTextNode(sCanceledClerkName);
                        node.AppendChild(xmltxt);
                        RootNode.AppendChild(node);




                        node = xmlDoc.CreateElement("dtUpdate");
                        xmltxt = xmlDoc.CreateTextNode(Res.dtUpdate.ToShortDateString() + " " + Res.dtUpdate.ToShortTimeString());
                        node.AppendChild(xmltxt);
                        RootNode.AppendChild(node);

                    }
                }

                // Extended signature is on when the flag is set, or when bit number iSalesSegment
                // is set in the mask. Example: segment 3 gives 2^3 = 8, and a mask of 10 (binary
                // 1010) gives 8 AND 10 = 8, which is above 0, so it is on.
                bool bSignatureExtended = Params.bExtendedSignature || ((Convert.ToInt32(Math.Pow(2, Res.iSalesSegment)) & Params.iExtendedSignature_BySalesSegment) > 0);

                string sToPrintClient = "";

                // Agent block, printed only for type 1 agents. It comes before the booking-client
                // block, so agents appear first among the MyClient elements.
                if (MyClient != null)
                {
                    node = xmlDoc.CreateElement("MyClient");
                    RootNode.AppendChild(node);

                    // The cursor is pointed at the agent record, which is the same object as
                    // MyClient.
                    ContactAsClient = _FinalAgentUsed;

                    // The element name lists the type codes. This method writes 1 for the agent, 2
                    // for the booking client and 3 for a contact.
                    node2 = xmlDoc.CreateElement("eType_1-To_2-Client_3-Contact_4-GroupName");
                    xmltxt = xmlDoc.CreateTextNode("1");//MyClient
                    node2.AppendChild(xmltxt);
                    node.AppendChild(node2);


                    node2 = xmlDoc.CreateElement("sName");
                    xmltxt = xmlDoc.CreateTextNode(ContactAsClient.sFullName);
                    node2.AppendChild(xmltxt);
                    node.AppendChild(node2);

                    // Without an agent contact, the agent block carries phones, email, address and
                    // a translated ID line. With one, the agent block keeps only the address and,
                    // when extended, the bare ID, and a separate type 3 element carries the
                    // contact's details.
                    if (_FinalAgentContact == null)
                    {
                        sToPrintClient = "";
                        // Phones are joined with ", ". For example, tel1 "111" and tel2 "222" give
                        // "111, 222". The separator is added whenever sTel2 is set.
                        if (ContactAsClient.sTel1.Length > 0)
                        {
                            sToPrintClient += ContactAsClient.sTel1;
                        }
                        if (ContactAsClient.sTel2.Length > 0)
                        {
                            sToPrintClient += ", " + ContactAsClient.sTel2;
                        }

                        // Each non-empty group of details becomes its own sDetails element holding
                        // one sLine, so the number of sDetails children differs from client to
                        // client.
                        if (sToPrintClient.Length > 0)
                        {
                            node2 = xmlDoc.CreateElement("sDetails");
                            node.AppendChild(node2);

                            node3 = xmlDoc.CreateElement("sLine");
                            xmltxt = xmlDoc.CreateTextNode(sToPrintClient);
                            node3.AppendChild(xmltxt);
                            node2.AppendChild(node3);
                        }




                        sToPrintClient = "";
                        if (ContactAsClient.sEmailAdd.Length > 0)
                        {
                            sToPrintClient += ContactAsClient.sEmailAdd;
                        }
                        if (sToPrintClient.Length > 0)
                        {
                            node2 = xmlDoc.CreateElement("sDetails");
                            node.AppendChild(node2);

                            node3 = xmlDoc.CreateElement("sLine");
                            xmltxt = xmlDoc.CreateTextNode(sToPrintClient);
                            node3.AppendChild(xmltxt);
                            node2.AppendChild(node3);
                        }

                        sToPrintClient = "";
                        // The address parts are joined in the order address, address2, zip, and
                        // each part after the first is prefixed with ", ".
                        if (ContactAsClient.sAddress.Length > 0)
                        {
                            sToPrintClient += ContactAsClient.sAddress;
                        }
                        if (ContactAsClient.sAddress2.Length > 0)
                        {
                            sToPrintClient += ", " + ContactAsClient.sAddress2;
                        }
                        if (ContactAsClient.sZipCode.Length > 0)
                        {
                            sToPrintClient += ", " + ContactAsClient.sZipCode;
                        }

                        if (sToPrintClient.Length > 0)
                        {
                            node2 = xmlDoc.CreateElement("sDetails");
                            node.AppendChild(node2);

                            node3 = xmlDoc.CreateElement("sLine");
                            xmltxt = xmlDoc.CreateTextNode(sToPrintClient);
                            node3.AppendChild(xmltxt);
                            node2.AppendChild(node3);
                        }


                        //Get Client Id
                        try
                        {
                            sToPrintClient = "";
                            if (!string.IsNullOrEmpty(ContactAsClient.sID))
                            {
                                // The label comes from Translate in the form's language, giving
                                // "label: id". The try means a failure here drops only the ID
                                // line.
                                sToPrintClient = string.Format("{0}: {1}", _DBInterface.Translate("ID", iLang), ContactAsClient.sID);
                            }
                            if (sToPrintClient.Length > 0)
                            {
                                node2 = xmlDoc.CreateElement("sDetails");
                                node.AppendChild(node2);

                                node3 = xmlDoc.CreateElement("sLine");
                                xmltxt = xmlDoc.CreateTextNode(sToPrintClient);
                                node3.AppendChild(xmltxt);
                                node2.AppendChild(node3);
                            }
                        }
                        catch { }



                    }
                    else
                    {
                        sToPrintClient = "";
                        if (ContactAsClient.sAddress.Length > 0)
                        {
                            sToPrintClient += ContactAsClient.sAddress;
                        }
                        if (ContactAsClient.sAddress2.Length > 0)
                        {
                            sToPrintClient += ", " + ContactAsClient.sAddress2;
                        }
                        if (ContactAsClient.sZipCode.Length > 0)
                        {
                            sToPrintClient += ", " + ContactAsClient.sZipCode;
                        }

                        if (sToPrintClient.Length > 0)
                        {
                            node2 = xmlDoc.CreateElement("sDetails");
                            node.AppendChild(node2);

                            node3 = xmlDoc.CreateElement("sLine");
                            xmltxt = xmlDoc.CreateTextNode(sToPrintClient);
                            node3.AppendChild(xmltxt);
                            node2.AppendChild(node3);
                        }

                        // The bare ID, without a label, is added only when extended signature
                        // applies.
                        if (bSignatureExtended)
                        {
                            if (ContactAsClient.sID.Length > 0)
                            {
                                sToPrintClient = ContactAsClient.sID;
                                if (sToPrintClient.Length > 0)
                                {
                                    node2 = xmlDoc.CreateElement("sDetails");
                                    node.AppendChild(node2);

                                    node3 = xmlDoc.CreateElement("sLine");
                                    xmltxt = xmlDoc.CreateTextNode(sToPrintClient);
                                    node3.AppendChild(xmltxt);
                                    node2.AppendChild(node3);
                                }
                            }
                        }

                        // A second MyClient element is started for the agent contact. node now
                        // points at it, so the following sDetails lines attach to the contact and
                        // not to the agent.
                        node = xmlDoc.CreateElement("MyClient");
                        RootNode.AppendChild(node);

                        ContactAsClient = _FinalAgentContact;

                        node2 = xmlDoc.CreateElement("eType_1-To_2-Client_3-Contact_4-GroupName");
                        xmltxt = xmlDoc.CreateTextNode("3");
                        node2.AppendChild(xmltxt);
                        node.AppendChild(node2);



                        node2 = xmlDoc.CreateElement("sName");
                        xmltxt = xmlDoc.CreateTextNode(ContactAsClient.sFullName);
                        node2.AppendChild(xmltxt);
                        node.AppendChild(node2);


                        sToPrintClient = "";
                        if (ContactAsClient.sTel1.Length > 0)
                        {
                            sToPrintClient += ContactAsClient.sTel1;
                        }
                        if (ContactAsClient.sTel2.Length > 0)
                        {
                            sToPrintClient += ", " + ContactAsClient.sTel2;
                        }

                        if (sToPrintClient.Length > 0)
                        {
                            node2 = xmlDoc.CreateElement("sDetails");
                            node.AppendChild(node2);

                            node3 = xmlDoc.CreateElement("sLine");
                            xmltxt = xmlDoc.CreateTextNode(sToPrintClient);
                            node3.AppendChild(xmltxt);
                            node2.AppendChild(node3);
                        }




                        sToPrintClient = "";
                        if (ContactAsClient.sEmailAdd.Length > 0)
                        {
                            sToPrintClient += ContactAsClient.sEmailAdd;
                        }
                        if (sToPrintClient.Length > 0)
                        {
                            node2 = xmlDoc.CreateElement("sDetails");
                            node.AppendChild(node2);

                            node3 = xmlDoc.CreateElement("sLine");
                            xmltxt = xmlDoc.CreateTextNode(sToPrintClient);
                            node3.AppendChild(xmltxt);
                            node2.AppendChild(node3);
                        }

                        sToPrintClient = "";
                        if (ContactAsClient.sAddress.Length > 0)
                        {
                            sToPrintClient += ContactAsClient.sAddress;
                        }
                        if (ContactAsClient.sAddress2.Length > 0)
                        {
                            sToPrintClient += ", " + ContactAsClient.sAddress2;
                        }
                        if (ContactAsClient.sZipCode.Length > 0)
                        {
                            sToPrintClient += ", " + ContactAsClient.sZipCode;
                        }

                        if (sToPrintClient.Length > 0)
                        {
                            node2 = xmlDoc.CreateElement("sDetails");
                            node.AppendChild(node2);

                            node3 = xmlDoc.CreateElement("sLine");
                            xmltxt = xmlDoc.CreateTextNode(sToPrintClient);
                            node3.AppendChild(xmltxt);
                            node2.AppendChild(node3);
                        }




                        //Get Client Id
                        try
                        {
                            sToPrintClient = "";
                            if (!string.IsNullOrEmpty(ContactAsClient.sID))
                            {
                                sToPrintClient = string.Format("{0}: {1}", _DBInterface.Translate("ID", iLang), ContactAsClient.sID);
                            }
                            if (sToPrintClient.Length > 0)
                            {
                                node2 = xmlDoc.CreateElement("sDetails");
                                node.AppendChild(node2);

                                node3 = xmlDoc.CreateElement("sLine");
                                xmltxt = xmlDoc.CreateTextNode(sToPrintClient);
                                node3.AppendChild(xmltxt);
                                node2.AppendChild(node3);
                            }
                        }
                        catch { }
                    }








                }





                // The booking-client block is always written, after any agent blocks, and always
                // uses type code 2.
                node = xmlDoc.CreateElement("MyClient");
                RootNode.AppendChild(node);

                ContactAsClient = client;

                node2 = xmlDoc.CreateElement("eType_1-To_2-Client_3-Contact_4-GroupName");
                xmltxt = xmlDoc.CreateTextNode("2");
                node2.AppendChild(xmltxt);
                node.AppendChild(node2);

                //Get Client FullName
                string ClientName = ContactAsClient.sFullName.ToString();
                // In group mode a non-empty group name is appended after " - ", so the name reads
                // as the client name followed by the group.
                if (Res.eResMode == FormResMode_t.eResModeGroup && Res.sGroupName.Length > 0)
                {
                    ClientName += " - " + Res.sGroupName;
                }



                node2 = xmlDoc.CreateElement("sName");
                xmltxt = xmlDoc.CreateTextNode(ClientName);
                node2.AppendChild(xmltxt);
                node.AppendChild(node2);



                // Without a reservation contact, the booking client carries phones, a translated
                // fax line, email, address and ID. With one, it keeps the address and the optional
                // bare ID, and a type 3 element for the contact follows.
                if (ContactAsClient_1 == null)
                {
                    sToPrintClient = "";
                    if (ContactAsClient.sTel1.Length > 0)
                    {
                        sToPrintClient += ContactAsClient.sTel1;
                    }
                    if (ContactAsClient.sTel2.Length > 0)
                    {
                        sToPrintClient += ", " + ContactAsClient.sTel2;
                    }

                    if (sToPrintClient.Length > 0)
                    {
                        node2 = xmlDoc.CreateElement("sDetails");
                        node.AppendChild(node2);

                        node3 = xmlDoc.CreateElement("sLine");
                        xmltxt = xmlDoc.CreateTextNode(sToPrintClient);
                        node3.AppendChild(xmltxt);
                        node2.AppendChild(node3);
                    }


                    sToPrintClient = "";
                    if (ContactAsClient.sFax.Length > 0)
                    {
                        // Fax is the only detail with a translated label on the booking-client
                        // side, besides the ID.
                        sToPrintClient = string.Format("{0}: {1}", _DBInterface.Translate("Fax", iLang), ContactAsClient.sFax);
                    }

                    if (sToPrintClient.Length > 0)
                    {
                        node2 = xmlDoc.CreateElement("sDetails");
                        node.AppendChild(node2);

                        node3 = xmlDoc.CreateElement("sLine");
                        xmltxt = xmlDoc.CreateTextNode(sToPrintClient);
                        node3.AppendChild(xmltxt);
                        node2.AppendChild(node3);
                    }



                    sToPrintClient = "";
                    if (ContactAsClient.sEmailAdd.Length > 0)
                    {
                        sToPrintClient += ContactAsClient.sEmailAdd;
                    }
                    if (sToPrintClient.Length > 0)
                    {
                        node2 = xmlDoc.CreateElement("sDetails");
                        node.AppendChild(node2);

                        node3 = xmlDoc.CreateElement("sLine");
                        xmltxt = xmlDoc.CreateTextNode(sToPrintClient);
                        node3.AppendChild(xmltxt);
                        node2.AppendChild(node3);
                    }

                    sToPrintClient = "";
                    if (ContactAsClient.sAddress.Length > 0)
                    {
                        sToPrintClient += ContactAsClient.sAddress;
                    }
                    if (ContactAsClient.sAddress2.Length > 0)
                    {
                        // Here the separator before sAddress2 is added only when sAddress is
                        // non-empty, so a missing first line gives no leading comma. The zip
                        // separator is added whenever a zip is set.
                        sToPrintClient += (ContactAsClient.sAddress.Length > 0 ? ", " : "") + ContactAsClient.sAddress2;
                    }
                    if (ContactAsClient.sZipCode.Length > 0)
                    {
                        sToPrintClient += ", " + ContactAsClient.sZipCode;
                    }

                    if (sToPrintClient.Length > 0)
                    {
                        node2 = xmlDoc.CreateElement("sDetails");
                        node.AppendChild(node2);

                        node3 = xmlDoc.CreateElement("sLine");
                        xmltxt = xmlDoc.CreateTextNode(sToPrintClient);
                        node3.AppendChild(xmltxt);
                        node2.AppendChild(node3);
                    }





                    //Get Client Id
                    try
                    {
                        sToPrintClient = "";
                        if (!string.IsNullOrEmpty(ContactAsClient.sID))
                        {
                            sToPrintClient = string.Format("{0}: {1}", _DBInterface.Translate("ID", iLang), ContactAsClient.sID);
                        }
                        if (sToPrintClient.Length > 0)
                        {
                            node2 = xmlDoc.CreateElement("sDetails");
                            node.AppendChild(node2);

                            node3 = xmlDoc.CreateElement("sLine");
                            xmltxt = xmlDoc.CreateTextNode(sToPrintClient);
                            node3.AppendChild(xmltxt);
                            node2.AppendChild(node3);
                        }
                    }
                    catch { }




                }
                else
                {
                    sToPrintClient = "";
                    if (ContactAsClient.sAddress.Length > 0)
                    {
                        sToPrintClient += ContactAsClient.sAddress;
                    }
                    if (ContactAsClient.sAddress2.Length > 0)
                    {
                        sToPrintClient += ", " + ContactAsClient.sAddress2;
                    }
                    if (ContactAsClient.sZipCode.Length > 0)
                    {
                        sToPrintClient += ", " + ContactAsClient.sZipCode;
                    }

                    if (sToPrintClient.Length > 0)
                    {
                        node2 = xmlDoc.CreateElement("sDetails");
                        node.AppendChild(node2);

                        node3 = xmlDoc.CreateElement("sLine");
                        xmltxt = xmlDoc.CreateTextNode(sToPrintClient);
                        node3.AppendChild(xmltxt);
                        node2.AppendChild(node3);
                    }

                    if (bSignatureExtended)
                    {
                        if (ContactAsClient.sID.Length > 0)
                        {
                            sToPrintClient = ContactAsClient.sID;
                            if (sToPrintClient.Length > 0)
                            {
                                node2 = xmlDoc.CreateElement("sDetails");
                                node.AppendChild(node2);

                                node3 = xmlDoc.CreateElement("sLine");
                                xmltxt = xmlDoc.CreateTextNode(sToPrintClient);
                                node3.AppendChild(xmltxt);
                                node2.AppendChild(node3);
                            }
                        }
                    }

                    node = xmlDoc.CreateElement("MyClient");
                    RootNode.AppendChild(node);

                    // The branch condition guarantees the contact is non-null here.
                    ContactAsClient = ContactAsClient_1;

                    node2 = xmlDoc.CreateElement("eType_1-To_2-Client_3-Contact_4-GroupName");
                    xmltxt = xmlDoc.CreateTextNode("3");
                    node2.AppendChild(xmltxt);
                    node.AppendChild(node2);



                    node2 = xmlDoc.CreateElement("sName");
                    xmltxt = xmlDoc.CreateTextNode(ContactAsClient.sFullName);
                    node2.AppendChild(xmltxt);
                    node.AppendChild(node2);


                    sToPrintClient = "";
                    if (ContactAsClient.sTel1.Length > 0)
                    {
                        sToPrintClient += ContactAsClient.sTel1;
                    }
                    if (ContactAsClient.sTel2.Length > 0)
                    {
                        sToPrintClient += ", " + ContactAsClient.sTel2;
                    }

                    if (sToPrintClient.Length > 0)
                    {
                        node2 = xmlDoc.CreateElement("sDetails");
                        node.AppendChild(node2);

                        node3 = xmlDoc.CreateElement("sLine");
                        xmltxt = xmlDoc.CreateTextNode(sToPrintClient);
                        node3.AppendChild(xmltxt);
                        node2.AppendChild(node3);
                    }




                    sToPrintClient = "";
                    if (ContactAsClient.sEmailAdd.Length > 0)
                    {
                        sToPrintClient += ContactAsClient.sEmailAdd;
                    }
                    if (sToPrintClient.Length > 0)
                    {
                        node2 = xmlDoc.CreateElement("sDetails");
                        node.AppendChild(node2);

                        node3 = xmlDoc.CreateElement("sLine");
                        xmltxt = xmlDoc.CreateTextNode(sToPrintClient);
                        node3.AppendChild(xmltxt);
                        node2.AppendChild(node3);
                    }

                    sToPrintClient = "";
                    if (ContactAsClient.sAddress.Length > 0)
                    {
                        sToPrintClient += ContactAsClient.sAddress;
                    }
                    if (ContactAsClient.sAddress2.Length > 0)
                    {
                        sToPrintClient += ", " + ContactAsClient.sAddress2;
                    }
                    if (ContactAsClient.sZipCode.Length > 0)
                    {
                        sToPrintClient += ", " + ContactAsClient.sZipCode;
                    }

                    if (sToPrintClient.Length > 0)
                    {
                        node2 = xmlDoc.CreateElement("sDetails");
                        node.AppendChild(node2);

                        node3 = xmlDoc.CreateElement("sLine");
                        xmltxt = xmlDoc.CreateTextNode(sToPrintClient);
                        node3.AppendChild(xmltxt);
                        node2.AppendChild(node3);
                    }

                    //Get Client Id
                    try
                    {
                        sToPrintClient = "";
                        if (!string.IsNullOrEmpty(ContactAsClient.sID))
                        {
                            sToPrintClient = string.Format("{0}: {1}", _DBInterface.Translate("ID", iLang), ContactAsClient.sID);
                        }
                        if (sToPrintClient.Length > 0)
                        {
                            node2 = xmlDoc.CreateElement("sDetails");
                            node.AppendChild(node2);

                            node3 = xmlDoc.CreateElement("sLine");
                            xmltxt = xmlDoc.CreateTextNode(sToPrintClient);
                            node3.AppendChild(xmltxt);
                            node2.AppendChild(node3);
                        }
                    }
                    catch { }

                }

                //Credit Card
                node = xmlDoc.CreateElement("CreditCard");
                // A CreditCard element is appended even when the order has no card, so the
                // consumer always finds it, possibly empty.
                RootNode.AppendChild(node);

                // The stored card string is parsed by CCard.FromString. A failure while writing
                // the children is swallowed, and the children already added stay in place.
                if (Res.sCCard.Length > 0)
                {
                    CCard CreditCard = new CCard();
                    CreditCard.FromString(Res.sCCard);

                    try
                    {
                        //Card type
                        node2 = xmlDoc.CreateElement("CCType");
                        xmltxt = xmlDoc.CreateTextNode(CreditCard.iCardType.ToString());
                        node2.AppendChild(xmltxt);
                        node.AppendChild(node2);

                        //Card No
                        if (CStr.DeCode_CreditCardNo(CreditCard.sCardNo).Length > 4)
                        {
                            // When the decoded number is longer than 4 characters, "**" plus the
                            // last 4 characters of sCardNo as stored is written. Shorter numbers
                            // are written as stored.
                            node2 = xmlDoc.CreateElement("CCNo");
                            xmltxt = xmlDoc.CreateTextNode("**" + CreditCard.sCardNo.Substring(CreditCard.sCardNo.Length - 4));
                            node2.AppendChild(xmltxt);
                            node.AppendChild(node2);
                        }
                        else
                        {
                            node2 = xmlDoc.CreateElement("CCNo");
                            xmltxt = xmlDoc.CreateTextNode(CreditCard.sCardNo);
                            node2.AppendChild(xmltxt);
                            node.AppendChild(node2);
                        }


                        //Expired
                        node2 = xmlDoc.CreateElement("CCExp");
                        xmltxt = xmlDoc.CreateTextNode(CreditCard.sExp);
                        node2.AppendChild(xmltxt);
                        node.AppendChild(node2);

                        //CC Card holder's Id
                        node2 = xmlDoc.CreateElement("CCHolderId");
                        xmltxt = xmlDoc.CreateTextNode(CreditCard.sID);
                        node2.AppendChild(xmltxt);
                        node.AppendChild(node2);

                        //CC CVV
                        node2 = xmlDoc.CreateElement("CCCvv");
                        // The CVV itself is not written. A non-empty CVV shows as "***" and an
                        // empty one as empty text.
                        xmltxt = xmlDoc.CreateTextNode(CreditCard.sCVV.Length > 0 ? "***" : "");
                        node2.AppendChild(xmltxt);
                        node.AppendChild(node2);
                    }
                    catch (Exception)
                    {

                    }
                }



                // ClientLines is reused by every remark block below, and each block overwrites it
                // before use.
                string[] ClientLines = null;



                // Each line of the order remark becomes a Remark element with its trimmed Line.
                // Blank lines still produce elements, with empty text.
                if (Res.sRemark.Length > 0)
                {
                    ClientLines = Res.sRemark.Replace("\n", "~").Split(Convert.ToChar("~"));
                    for (int iRow = 0; ClientLines != null && iRow < ClientLines.Length; iRow++)
                    {

                        node = xmlDoc.CreateElement("Remark");
                        Node.AppendChild(node);

                        node2 = xmlDoc.CreateElement("Line");
                        xmltxt = xmlDoc.CreateTextNode((ClientLines[iRow]).Trim());
                        node2.AppendChild(xmltxt);
                        node.AppendChild(node2);
                    }
                }



                node = xmlDoc.CreateElement("iRemark_Len");
                // iRemark_Len is the length of the whole untrimmed remark, newline characters
                // included, and it is written even when 0.
                xmltxt = xmlDoc.CreateTextNode(Res.sRemark.Length.ToString());
                node.AppendChild(xmltxt);
                Node.AppendChild(node);



                // The private remark uses the same line splitting, and each line goes into its own
                // sPrivateRemark element.
                if (Res.sPrivateRemark.Length > 0)
                {
                    ClientLines = Res.sPrivateRemark.Replace("\n", "~").Split(Convert.ToChar("~"));
                    for (int iRow = 0; ClientLines != null && iRow < ClientLines.Length; iRow++)
                    {

                        node = xmlDoc.CreateElement("sPrivateRemark");
                        RootNode.AppendChild(node);

                        node2 = xmlDoc.CreateElement("Line");
                        xmltxt = xmlDoc.CreateTextNode((ClientLines[iRow]).Trim());
                        node2.AppendChild(xmltxt);
                        node.AppendChild(node2);
                    }
                }



                //Client Remark
                if (client.sRemark.Length > 0)
                {
                    // This is the booking client's own remark, not the printed guest's.
                    ClientLines = client.sRemark.Replace("\n", "~").Split(Convert.ToChar("~"));
                    for (int iRow = 0; ClientLines != null && iRow < ClientLines.Length; iRow++)
                    {

                        node = xmlDoc.CreateElement("sClientRemark");
                        RootNode.AppendChild(node);

                        node2 = xmlDoc.CreateElement("Line");
                        xmltxt = xmlDoc.CreateTextNode((ClientLines[iRow]).Trim());
                        node2.AppendChild(xmltxt);
                        node.AppendChild(node2);
                    }
                }

                //Agent Client Remark
                if (_FinalAgentUsed != null && _FinalAgentUsed.sRemark != null && _FinalAgentUsed.sRemark.Length > 0)
                {

                    // Unlike iRemark_Len, this length element is written only when the agent
                    // client has a remark.
                    node = xmlDoc.CreateElement("iAgentClientRemark_Len");
                    xmltxt = xmlDoc.CreateTextNode(_FinalAgentUsed.sRemark.Length.ToString());
                    node.AppendChild(xmltxt);
                    Node.AppendChild(node);


                    ClientLines = _FinalAgentUsed.sRemark.Replace("\n", "~").Split(Convert.ToChar("~"));
                    for (int iRow = 0; ClientLines != null && iRow < ClientLines.Length; iRow++)
                    {

                        node = xmlDoc.CreateElement("sAgentClientRemark");
                        RootNode.AppendChild(node);

                        node2 = xmlDoc.CreateElement("Line");
                        xmltxt = xmlDoc.CreateTextNode((ClientLines[iRow]).Trim());
                        node2.AppendChild(xmltxt);
                        node.AppendChild(node2);
                    }
                }

                //Checkin Remark
                if (Res.sCheckinTime.Length > 0)
                {
                    // The check-in text is treated as free text and split into lines in the same
                    // way.
                    ClientLines = Res.sCheckinTime.Replace("\n", "~").Split(Convert.ToChar("~"));
                    for (int iRow = 0; ClientLines != null && iRow < ClientLines.Length; iRow++)
                    {

                        node = xmlDoc.CreateElement("sCheckinRemark");
                        RootNode.AppendChild(node);

                        node2 = xmlDoc.CreateElement("Line");
                        xmltxt = xmlDoc.CreateTextNode(ClientLines[iRow].Trim());
                        node2.AppendChild(xmltxt);
                        node.AppendChild(node2);
                    }
                }



                //CustomFields
                int iSelfCustomField_0 = 0;
                // Custom fields 0, 1 and 2 repeat the same steps. A value id above 0 produces a
                // CustField element whose label is an item parameter and whose value is the
                // sLongDesc of the matching status row. An error skips that one field.
                try
                {
                    iSelfCustomField_0 = Res.iSelfCustFld_0;
                    if (iSelfCustomField_0 > 0)
                    {

                        string CustomField_Name_0;
                        CustomField_Name_0 = "";
                        // For language 1, the language-specific label parameter is tried first,
                        // and the plain one is used when it is null or empty.
                        if (iLang == 1)
                        {
                            CustomField_Name_0 = _DBInterface.GetParam(Item.iItemId, "CustField_Name_1_0");
                        }
                        if (CustomField_Name_0 == null || CustomField_Name_0 == "")
                        {
                            CustomField_Name_0 = _DBInterface.GetParam(Item.iItemId, "CustField_Name_0");
                        }

                        node = xmlDoc.CreateElement("CustField");
                        Node.AppendChild(node);

                        node2 = xmlDoc.CreateElement("sFieldName");
                        xmltxt = xmlDoc.CreateTextNode(CustomField_Name_0);
                        node2.AppendChild(xmltxt);
                        node.AppendChild(node2);

                        // The status row is looked up under the class member iItemId, not
                        // Item.iItemId, in the list named after the field. A missing row leaves
                        // sValue empty.
                        ds = _DBInterface.dstblStatus(iItemId, "CustField0", iSelfCustomField_0);

                        string CustomField_NameOptions_0 = "";

                        try
                        {
                            CustomField_NameOptions_0 = ds.Tables[0].Rows[0]["sLongDesc"].ToString();
                        }
                        catch { }


                        node2 = xmlDoc.CreateElement("sValue");
                        xmltxt = xmlDoc.CreateTextNode(CustomField_NameOptions_0);
                        node2.AppendChild(xmltxt);
                        node.AppendChild(node2);
                    }
                }
                catch { }




                int iSelfCustomField_1 = 0;
                try
                {
                    // Field 1 follows the steps of field 0, with its own parameter names and the
                    // CustField1 list.
                    iSelfCustomField_1 = Res.iSelfCustFld_1;
                    if (iSelfCustomField_1 > 0)
                    {

                        string CustomField_Name_1;
                        CustomField_Name_1 = "";
                        if (iLang == 1)
                        {
                            CustomField_Name_1 = _DBInterface.GetParam(Item.iItemId, "CustField_Name_1_1");
                        }
                        if (CustomField_Name_1 == null || CustomField_Name_1 == "")
                        {
                            CustomField_Name_1 = _DBInterface.GetParam(Item.iItemId, "CustField_Name_1");
                        }

                        node = xmlDoc.CreateElement("CustField");
                        Node.AppendChild(node);

                        node2 = xmlDoc.CreateElement("sFieldName");
                        xmltxt = xmlDoc.CreateTextNode(CustomField_Name_1);
                        node2.AppendChild(xmltxt);
                        node.AppendChild(node2);

                        ds = _DBInterface.dstblStatus(iItemId, "CustField1", iSelfCustomField_1);

                        string CustomField_NameOptions_0 = "";

                        try
                        {
                            CustomField_NameOptions_0 = ds.Tables[0].Rows[0]["sLongDesc"].ToString();
                        }
                        catch { }


                        node2 = xmlDoc.CreateElement("sValue");
                        xmltxt = xmlDoc.CreateTextNode(CustomField_NameOptions_0);
                        node2.AppendChild(xmltxt);
                        node.AppendChild(node2);
                    }
                }
                catch { }

                int iSelfCustomField_2 = 0;
                try
                {
                    // Field 2 follows the same steps with the CustField2 list.
                    iSelfCustomField_2 = Res.iSelfCustFld_2;
                    if (iSelfCustomField_2 > 0)
                    {

                        string CustomField_Name_2;
                        CustomField_Name_2 = "";
                        if (iLang == 1)
                        {
                            CustomField_Name_2 = _DBInterface.GetParam(Item.iItemId, "CustField_Name_1_2");
                        }
                        if (CustomField_Name_2 == null || CustomField_Name_2 == "")
                        {
                            CustomField_Name_2 = _DBInterface.GetParam(Item.iItemId, "CustField_Name_2");
                        }

                        node = xmlDoc.CreateElement("CustField");
                        Node.AppendChild(node);

                        node2 = xmlDoc.CreateElement("sFieldName");
                        xmltxt = xmlDoc.CreateTextNode(CustomField_Name_2);
                        node2.AppendChild(xmltxt);
                        node.AppendChild(node2);

                        ds = _DBInterface.dstblStatus(iItemId, "CustField2", iSelfCustomField_2);

                        string CustomField_NameOptions_2 = "";

                        try
                        {
                            CustomField_NameOptions_2 = ds.Tables[0].Rows[0]["sLongDesc"].ToString();
                        }
                        catch { }


                        node2 = xmlDoc.CreateElement("sValue");
                        xmltxt = xmlDoc.CreateTextNode(CustomField_NameOptions_2);
                        node2.AppendChild(xmltxt);
                        node.AppendChild(node2);
                    }
                }
                catch { }



                // Board lines can carry a quotation price list, stored as text against the order.
                if (Res.eLineType == eOrderLineType_t.eResLineBoard)
                {
                    string sEventsNConferences = this._DBInterface.GetParam(Res.iItemId, "bEventsNConferences");
                    // The parameter must be exactly true.ToString(), that is "True". Any other
                    // value, including null, skips the whole block.
                    if (sEventsNConferences == true.ToString())
                    {
                        CtblTextLine tbl = new CtblTextLine(_DBInterface);
                        tbl.etblTextRefType = etblTextRefType_t.eResAdditional_QuotationPriceList;
                        tbl.iItemId = Res.iItemId;
                        tbl.iRefId = Res.iOrderId;
                        tbl.LoadFromDB();

                        // Text made only of "~" counts as empty, so neither price elements nor the
                        // flag are written.
                        if (tbl.sText != null && tbl.sText.Replace("~", "").Length > 0)
                        {
                            CManualResPrice_List lst = new CManualResPrice_List();
                            lst.lst = new ArrayList();
                            lst.FromString(tbl.sText);

                            // bQutationPriceList is 1 when there is at least one price line, 0
                            // when the text parses to none, and absent when there is no text.
                            if (lst.lst.Count > 0)
                            {
                                node = xmlDoc.CreateElement("bQutationPriceList");
                                xmltxt = xmlDoc.CreateTextNode("1");
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);

                                for (int iRow = 0; iRow < lst.lst.Count; iRow++)
                                {
                                    CManualResPrice_Line rw = (CManualResPrice_Line)lst.lst[iRow];

                                    // Each line's iDesc is looked up in the QutationResPriceList
                                    // status list. A missing row gives an empty description.
                                    DataSet dsQL = this._DBInterface.dstblStatus(iItemId, "QutationResPriceList", rw.iDesc);

                                    string sQutation = "";

                                    try
                                    {
                                        sQutation = dsQL.Tables[0].Rows[0]["sLongDesc"].ToString();
                                    }
                                    catch { }

                                    if (sQutation == null) sQutation = "";

                                    // Each price line becomes a QutationPriceList element with
                                    // cPrice and the trimmed description. node is reused for the
                                    // children, so after the loop it no longer refers to the flag
                                    // element.
                                    node2 = xmlDoc.CreateElement("QutationPriceList");
                                    Node.AppendChild(node2);

                                    node = xmlDoc.CreateElement("cPrice");
                                    xmltxt = xmlDoc.CreateTextNode(rw.cPrice.ToString());
                                    node.AppendChild(xmltxt);
                                    node2.AppendChild(node);

                                    node = xmlDoc.CreateElement("sDesc");
                                    xmltxt = xmlDoc.CreateTextNode(sQutation.Trim());
                                    node.AppendChild(xmltxt);
                                    node2.AppendChild(node);
                                }


                                // Each free-text part of the list is written together with its
                                // length element, so the form can hide an empty part.
                                node = xmlDoc.CreateElement("sGroupName");
                                xmltxt = xmlDoc.CreateTextNode(lst.sGroupName);
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);

                                node = xmlDoc.CreateElement("iGroupName_Len");
                                xmltxt = xmlDoc.CreateTextNode(lst.sGroupName.Length.ToString());
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);



                                node = xmlDoc.CreateElement("sBoardRemark");
                                xmltxt = xmlDoc.CreateTextNode(lst.sBoardRemark);
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);

                                node = xmlDoc.CreateElement("iBoardRemark_Len");
                                xmltxt = xmlDoc.CreateTextNode(lst.sBoardRemark.Length.ToString());
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);



                                node = xmlDoc.CreateElement("iBoardBase");
                                xmltxt = xmlDoc.CreateTextNode(Res.iBoardBase.ToString());
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);

                                node = xmlDoc.CreateElement("iResMode");
                                xmltxt = xmlDoc.CreateTextNode(((int)Res.eResMode).ToString());
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);



                                node = xmlDoc.CreateElement("sLinaRemark");
                                xmltxt = xmlDoc.CreateTextNode(lst.sLinaRemark);
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);

                                node = xmlDoc.CreateElement("iLinaRemark_Len");
                                xmltxt = xmlDoc.CreateTextNode(lst.sLinaRemark.Length.ToString());
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);




                                node = xmlDoc.CreateElement("sRoomsCountRemark");
                                xmltxt = xmlDoc.CreateTextNode(lst.sRoomsCountRemark);
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);

                                node = xmlDoc.CreateElement("iRoomsCountRemark_Len");
                                xmltxt = xmlDoc.CreateTextNode(lst.sRoomsCountRemark.Length.ToString());
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);


                                node = xmlDoc.CreateElement("sGuestCountRemark");
                                xmltxt = xmlDoc.CreateTextNode(lst.sGuestCountRemark);
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);

                                node = xmlDoc.CreateElement("iGuestCountRemark_Len");
                                xmltxt = xmlDoc.CreateTextNode(lst.sGuestCountRemark.Length.ToString());
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);




                                node = xmlDoc.CreateElement("iRooms");
                                xmltxt = xmlDoc.CreateTextNode(Res.lstSubItems.Count.ToString());
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);



                                node = xmlDoc.CreateElement("iTariffType");
                                xmltxt = xmlDoc.CreateTextNode(((int)Res.eTariffType).ToString());
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);



                                DateTime dts = DateTime.Now;
                                DateTime dte = DateTime.Now;
                                int iNights = 0;


                                int iA = 0, iC = 0, iI = 0;
                                // The stay range covers the earliest start and the latest end
                                // across the sub-items, and the guest counts are summed again
                                // here. With no sub-items, both ends stay at the current time.
                                for (int iRow = 0; iRow < Res.lstSubItems.Count; iRow++)
                                {
                                    CSubItem s = (CSubItem)Res.lstSubItems[iRow];
                                    if (iRow == 0)
                                    {
                                        dts = s.dtStart;
                                        dte = s.dtEnd;
                                    }

                                    iA += s.iAdults;
                                    iC += s.iChilds;
                                    iI += s.iInfants;

                                    if (s.dtStart < dts)
                                        dts = s.dtStart;
                                    if (dte < s.dtEnd)
                                        dte = s.dtEnd;
                                }
                                TimeSpan ts = dte - dts;
                                // The count includes both end days. A start on day 1 and an end on
                                // day 3 give 2 + 1 = 3 nights.
                                iNights = ts.Days + 1;


                                node = xmlDoc.CreateElement("sCheckInTime");
                                xmltxt = xmlDoc.CreateTextNode(dts.ToShortDateString());
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);

                                node = xmlDoc.CreateElement("sdtEnd");
                                // sdtEnd is the day after the latest end, so the example above
                                // gives day 4.
                                xmltxt = xmlDoc.CreateTextNode(dte.AddDays(1).ToShortDateString());
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);


                                node = xmlDoc.CreateElement("iNights");
                                xmltxt = xmlDoc.CreateTextNode(iNights.ToString());
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);

                                node = xmlDoc.CreateElement("iAdults");
                                xmltxt = xmlDoc.CreateTextNode(iA.ToString());
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);

                                node = xmlDoc.CreateElement("iChilds");
                                xmltxt = xmlDoc.CreateTextNode(iC.ToString());
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);


                                node = xmlDoc.CreateElement("iInfants");
                                xmltxt = xmlDoc.CreateTextNode(iI.ToString());
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);
                            }
                            else
                            {

                                node = xmlDoc.CreateElement("bQutationPriceList");
                                xmltxt = xmlDoc.CreateTextNode("0");
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);

                            }
                        }

                    }
                }




                if (Res.eLineType == eOrderLineType_t.eResLineReservation)
                {
                    int iQuotationOrderId = 0;
                    // Reservation lines look up the quotation joined to them. The first join row's
                    // iLeftId is the quotation order, and 0 is used when there is none.
                    DataView dvtbj = this._DBInterface.dvTblJoin_ByRightId(iItemId, eJoinType_t.eJoinType_QuotationNOrder, Res.iOrderId);

                    try
                    {
                        iQuotationOrderId = Convert.ToInt32(dvtbj[0]["iLeftId"]);
                    }
                    catch { }


                    node = xmlDoc.CreateElement("iQuotationOrderId");
                    xmltxt = xmlDoc.CreateTextNode(iQuotationOrderId.ToString());
                    node.AppendChild(xmltxt);
                    Node.AppendChild(node);
                }





                //Marketing
                short iMarketingLineId = 0;
                // The marketing description is written only when a marketing line id is set, and
                // is empty when its row is missing.
                string sMarketingDesc = "";

                try
                {
                    iMarketingLineId = Res.iMarketingLineId;
                }
                catch { }

                if (iMarketingLineId > 0)
                {


                    DataView dvMar = this._DBInterface.MarketingHeader(Item.iParentItemId, iMarketingLineId);

                    try
                    {
                        sMarketingDesc = dvMar[0]["sDesc"].ToString();
                    }
                    catch { }

                    node = xmlDoc.CreateElement("sMarketingDesc");
                    xmltxt = xmlDoc.CreateTextNode(sMarketingDesc);
                    node.AppendChild(xmltxt);
                    Node.AppendChild(node);


                }














                // If construction or Fill throws, _ResTerms stays null. The GetValues calls
                // wrapped in a try then fail quietly, while the ImageLnk call below, which has no
                // try, ends the method with false.
                CResTerms _ResTerms = null;

                try
                {
                    _ResTerms = new CResTerms(_DBInterface);
                    _ResTerms.Fill(Item.iItemId);
                }
                catch
                { }




                // Reschedule orders pass bForceAllSelected to every terms query.
                bool bForceAllSelected = Res.eResMode == FormResMode_t.eResModeRescheduleOrder;


                bool bHasSmartResources = false;
                bool bCoupon_or_Addintional = false;
                bool bCoupon_or_Addintional_or_Collective = false;

                // The scan stops at the first coupon found among the sub-items, their adds, or the
                // order-level adds. bHasSmartResources is true when any of them has bCoupon.
                for (int iIndex_1 = 0;
                    !bHasSmartResources
                    &&
                    (Res.lstSubItems != null && iIndex_1 < Res.lstSubItems.Count);
                    iIndex_1++)
                {
                    CSubItem sbi = Res.lstSubItems[iIndex_1];

                    if (!bHasSmartResources)
                        bHasSmartResources = sbi.bCoupon;

                    for (int iIndex_3 = 0;
                        !bHasSmartResources
                        &&
                        iIndex_3 < Res.lstSubItems[iIndex_1].lstAdds.Count;
                        iIndex_3++)
                    {
                        CAdd s2 = sbi.lstAdds[iIndex_3];
                        if (!bHasSmartResources)
                            bHasSmartResources = s2.bCoupon;
                    }
                }



                for (int iIndex_2 = 0;
                    !bHasSmartResources
                    &&
                    (Res.lstAdds != null && iIndex_2 < Res.lstAdds.Count); iIndex_2++)
                {
                    CAdd s5 = (CAdd)Res.lstAdds[iIndex_2];
                    if (!bHasSmartResources)
                        bHasSmartResources = s5.bCoupon;
                }

                // Both flags come straight from the agent id: any agent sets the first, and only
                // agent id 254 sets the second.
                bCoupon_or_Addintional = Res.iAgentId > 0;
                bCoupon_or_Addintional_or_Collective = Res.iAgentId == 254;

                bool _bHasResTerms = false;

                {
                    int iEnumFlag = 0;

                    // iEnumFlag is the branch's iFlag when a branch is given, or 0 otherwise. It
                    // is passed to all four GetValues calls.
                    if (iItemBranchId > 0)
                    {
                        try
                        {
                            iEnumFlag = Convert.ToInt32(this._DBInterface.dvItemBranches(iItemId, iItemBranchId)[0]["iFlag"]);
                        }
                        catch { }

                    }

                    try
                    {
                        string sHeader;
                        string sBody;


                        //Create a SelectedSubItems list
                        for (int iRow = 0; Res.lstSubItems_GroupBy != null && iRow < Res.lstSubItems_GroupBy.Count; iRow++)
                        {
                            _lstSelectedSubItems.Add(Res.lstSubItems_GroupBy[iRow].iSubItemId);
                        }

                        List<BCResTermsSetting> vv;
                        // All four terms passes use the same filters and differ only in the line
                        // type. The line type also decides which setting class each result is cast
                        // to: text, bottom text, image link or file.
                        vv = _ResTerms.GetValues(Item.iItemId, iItemBranchId,Item.iClientsItemId, iLang,
                           eResTermsSettings_LineType_t.TextAndImage,
                           iEnumFlag,
                           Res.eLineType,
                           bForceAllSelected,
                           bHasSmartResources,
                           bCoupon_or_Addintional,
                           bCoupon_or_Addintional_or_Collective,
                           Res.iSalesSegment,
                           Res.iSelfCustFld_0,
                           _lstSelectedSubItems,
                           Res.lstDistinctExtras);





                        for (int Row = 0; Row < vv.Count; Row++)
                        {
                            BCResTermsSetting ClsResTermsSetting = vv[Row];



                            // Null header or body count as empty, and both are trimmed before the
                            // emptiness check.
                            sHeader = ((CResTermsSetting_ResTermText)ClsResTermsSetting).sHeader;
                            if (sHeader == null) sHeader = "";
                            sHeader = sHeader.Trim();


                            sBody = ((CResTermsSetting_ResTermText)ClsResTermsSetting).sBody;
                            if (sBody == null) sBody = "";
                            sBody = sBody.Trim();


                            // A term with neither header nor body is skipped, and _bHasResTerms is
                            // set only by terms that produce an element.
                            if (sHeader.Length > 0 || sBody.Length > 0)
                            {
                                _bHasResTerms = true;
                                node = xmlDoc.CreateElement("ResTerms");
                                Node.AppendChild(node);

                                node2 = xmlDoc.CreateElement("iTermId");
                                // iTermId is the position in the returned list, so skipped empty
                                // terms leave gaps in the numbering.
                                xmltxt = xmlDoc.CreateTextNode(Row.ToString());
                                node2.AppendChild(xmltxt);
                                node.AppendChild(node2);

                                node2 = xmlDoc.CreateElement("bTermHeaderIsEmpty");
                                xmltxt = xmlDoc.CreateTextNode((sHeader.Length == 0 ? "1" : "0"));
                                node2.AppendChild(xmltxt);
                                node.AppendChild(node2);

                                node2 = xmlDoc.CreateElement("sTermHeader");
                                xmltxt = xmlDoc.CreateTextNode((sHeader));
                                node2.AppendChild(xmltxt);
                                node.AppendChild(node2);






                                // The body is split on newlines and "~" like the remarks. Each
                                // line becomes an sTermLines element typed Lnk or txt, with its
                                // index.
                                sBody = sBody.Replace("\n", "~");
                                string[] lines = sBody.Split(Convert.ToChar("~"));
                                for (int iRow = 0; iRow < lines.Length; iRow++)
                                {
                                    try
                                    {
                                        node2 = xmlDoc.CreateElement("sTermLines");
                                        node.AppendChild(node2);


                                        // A line containing the *Lnk* marker is a link. The marker
                                        // is removed wherever it occurs, and the rest is split at
                                        // the last ";".
                                        if (lines[iRow].IndexOf("*Lnk*") > -1)
                                        {
                                            string s = lines[iRow].Replace("*Lnk*", "");

                                            int iLastIndex = s.LastIndexOf(";");
                                            string sAddress;
                                            string sDesc;

                                            if (iLastIndex == -1)
                                            {
                                                sDesc = sAddress = s;
                                            }
                                            else
                                            {
                                                // Text before the last ";" goes to Href and the text
                                                // after it to sLine. For example, "Terms;page" gives
                                                // Href "Terms" and sLine "page". With no ";", both
                                                // get the whole line.
                                                sDesc = s.Substring(0, iLastIndex);
                                                sAddress = s.Substring(iLastIndex + 1);
                                            }



                                            node3 = xmlDoc.CreateElement("sLineType");
                                            xmltxt = xmlDoc.CreateTextNode("Lnk");
                                            node3.AppendChild(xmltxt);
                                            node2.AppendChild(node3);


                                            node3 = xmlDoc.CreateElement("iLineIndex");
                                            xmltxt = xmlDoc.CreateTextNode(iRow.ToString());
                                            node3.AppendChild(xmltxt);
                                            node2.AppendChild(node3);


                                            node3 = xmlDoc.CreateElement("Href");
                                            xmltxt = xmlDoc.CreateTextNode(sDesc);
                                            node3.AppendChild(xmltxt);
                                            node2.AppendChild(node3);


                                            node3 = xmlDoc.CreateElement("sLine");
                                            xmltxt = xmlDoc.CreateTextNode(sAddress);
                                            node3.AppendChild(xmltxt);
                                            node2.AppendChild(node3);
                                        }
                                        else
                                        {
                                            node3 = xmlDoc.CreateElement("sLineType");
                                            xmltxt = xmlDoc.CreateTextNode("txt");
                                            node3.AppendChild(xmltxt);
                                            node2.AppendChild(node3);


                                            node3 = xmlDoc.CreateElement("iLineIndex");
                                            xmltxt = xmlDoc.CreateTextNode(iRow.ToString());
                                            node3.AppendChild(xmltxt);
                                            node2.AppendChild(node3);



                                            node3 = xmlDoc.CreateElement("sLine");
                                            xmltxt = xmlDoc.CreateTextNode(lines[iRow]);
                                            node3.AppendChild(xmltxt);
                                            node2.AppendChild(node3);
                                        }


                                    }
                                    catch { }
                                }


                            }

                        }





                    }
                    catch (Exception)
                    {

                    }

                    // Extra terms stored against the order are added only when this item parameter
                    // equals "True".
                    string sbResAdditional_ReservationTerms = this._DBInterface.GetParam(Res.iItemId, "bResAdditional_ReservationTerms");
                    if (sbResAdditional_ReservationTerms == true.ToString())
                    {
                        string sHeaderText = "", sBottomText = "";
                        sHeaderText = sBottomText = "";


                        CtblRemarkLine tbl = new CtblRemarkLine(_DBInterface);
                        // The top part comes from the remark table and is chosen by line type:
                        // reservation, hotel board, or any other line type.
                        if (Res.eLineType == eOrderLineType_t.eResLineReservation)
                        {
                            tbl.etblTextRefType = etblTextRefType_t.eResAdditional_ReservationTerms_Top;
                        }
                        else if (Res.eLineType == eOrderLineType_t.eResLineBoard)
                        {
                            tbl.etblTextRefType = etblTextRefType_t.eResAdditional_HotelBoardTerms_Top;
                        }
                        else
                        {
                            tbl.etblTextRefType = etblTextRefType_t.eResAdditional_OutSourserTerms_Top;
                        }


                        tbl.iItemId = Res.iItemId;
                        tbl.iRefId = Res.iOrderId;
                        tbl.LoadFromDB();
                        if (tbl.sRemark != null && tbl.sRemark.Length > 0)
                        {
                            sHeaderText = tbl.sRemark;
                        }

                        // The bottom part comes from the text table, with the matching bottom
                        // reference type.
                        CtblTextLine tbl_1 = new CtblTextLine(_DBInterface);
                        if (Res.eLineType == eOrderLineType_t.eResLineReservation)
                        {
                            tbl_1.etblTextRefType = etblTextRefType_t.eResAdditional_ReservationTerms_Bottom;
                        }
                        else if (Res.eLineType == eOrderLineType_t.eResLineBoard)
                        {
                            tbl_1.etblTextRefType = etblTextRefType_t.eResAdditional_HotelBoardTerms_Bottom;
                        }
                        else
                        {
                            tbl_1.etblTextRefType = etblTextRefType_t.eResAdditional_OutSourserTerms_Bottom;
                        }

                        tbl_1.iItemId = Res.iItemId;
                        tbl_1.iRefId = Res.iOrderId;
                        tbl_1.LoadFromDB();
                        if (tbl_1.sText != null && tbl_1.sText.Length > 0)
                        {
                            sBottomText = tbl_1.sText;
                        }

                        // The extra terms form one ResTerms element with the fixed iTermId 18.
                        // Unlike the list above, its sTermLines holds the whole bottom text as one
                        // text node, not typed line children.
                        if (sHeaderText.Length > 0 || sBottomText.Length > 0)
                        {
                            _bHasResTerms = true;
                            node = xmlDoc.CreateElement("ResTerms");
                            RootNode.AppendChild(node);


                            node2 = xmlDoc.CreateElement("iTermId");
                            xmltxt = xmlDoc.CreateTextNode("18");
                            node2.AppendChild(xmltxt);
                            node.AppendChild(node2);



                            node2 = xmlDoc.CreateElement("bTermHeaderIsEmpty");
                            xmltxt = xmlDoc.CreateTextNode((sHeaderText.Length == 0 ? "1" : "0"));
                            node2.AppendChild(xmltxt);
                            node.AppendChild(node2);

                            node2 = xmlDoc.CreateElement("sTermHeader");
                            xmltxt = xmlDoc.CreateTextNode(sHeaderText);
                            node2.AppendChild(xmltxt);
                            node.AppendChild(node2);

                            node2 = xmlDoc.CreateElement("sTermLines");
                            xmltxt = xmlDoc.CreateTextNode(sBottomText);
                            node2.AppendChild(xmltxt);
                            node.AppendChild(node2);
                        }



                    }



                    // bHasResTerms is 1 when either the settings list or the extra terms produced
                    // a ResTerms element.
                    node = xmlDoc.CreateElement("bHasResTerms");
                    xmltxt = xmlDoc.CreateTextNode((_bHasResTerms ? "1" : "0"));
                    node.AppendChild(xmltxt);
                    Node.AppendChild(node);


                    try
                    {

                        //Create a SelectedSubItems list
                        for (int iRow = 0; Res.lstSubItems_GroupBy != null && iRow < Res.lstSubItems_GroupBy.Count; iRow++)
                        {
                            _lstSelectedSubItems.Add(Res.lstSubItems_GroupBy[iRow].iSubItemId);
                        }

                        List<BCResTermsSetting> vv;
                        vv = _ResTerms.GetValues(Item.iItemId, iItemBranchId, Item.iClientsItemId, iLang,
                           eResTermsSettings_LineType_t.BottomTextLine,
                           iEnumFlag,
                           Res.eLineType,
                           bForceAllSelected,
                           bHasSmartResources,
                           bCoupon_or_Addintional,
                           bCoupon_or_Addintional_or_Collective,
                           Res.iSalesSegment,
                           Res.iSelfCustFld_0,
                           _lstSelectedSubItems,
                           Res.lstDistinctExtras);

                        for (int iRow = 0; iRow < vv.Count; iRow++)
                        {
                            // Each non-empty bottom text setting becomes a BottomLine element
                            // holding sBottomLine, in list order.
                            string sTxt = ((CResTermsSetting_BottomText)vv[iRow]).sValue;
                            if (sTxt == null) sTxt = "";

                            if (sTxt.Length > 0)
                            {
                                node = xmlDoc.CreateElement("BottomLine");
                                RootNode.AppendChild(node);

                                node2 = xmlDoc.CreateElement("sBottomLine");
                                xmltxt = xmlDoc.CreateTextNode(sTxt);
                                node2.AppendChild(xmltxt);
                                node.AppendChild(node2);
                            }
                        }

                    }
                    catch (Exception)
                    {

                    }



                    //Create a SelectedSubItems list
                    for (int iRow = 0; Res.lstSubItems_GroupBy != null && iRow < Res.lstSubItems_GroupBy.Count; iRow++)
                    {
                        _lstSelectedSubItems.Add(Res.lstSubItems_GroupBy[iRow].iSubItemId);
                    }

                    List<BCResTermsSetting> vv1;
                    vv1 = _ResTerms.GetValues(Item.iItemId, iItemBranchId, Item.iClientsItemId, iLang,
                       eResTermsSettings_LineType_t.ImageLnk,
                       iEnumFlag,
                       Res.eLineType,
                       bForceAllSelected,
                       bHasSmartResources,
                       bCoupon_or_Addintional,
                       bCoupon_or_Addintional_or_Collective,
                       Res.iSalesSegment,
                       Res.iSelfCustFld_0,
                       _lstSelectedSubItems,
                        Res.lstDistinctExtras);
                    // The ImageLinks container is created only when the query returns settings.
                    // The loop then appends to node, which refers to that container.
                    if (vv1.Count > 0)
                    {
                        node = xmlDoc.CreateElement("ImageLinks");
                        RootNode.AppendChild(node);
                    }
                    for (int iRow = 0; iRow < vv1.Count; iRow++)
                    {
                        BCResTermsSetting ClData = vv1[iRow];
                        string sLnkUrl = ((CResTermsSetting_ImgLink)ClData).LnkUrl;
                        string sImageUrl = ((CResTermsSetting_ImgLink)ClData).ImageUrl;
                        if (sLnkUrl == null) sLnkUrl = "";
                        if (sImageUrl == null) sImageUrl = "";

                        // Both URLs are required. A setting with either one missing is skipped, so
                        // the container can end up empty.
                        if (sLnkUrl.Length > 0 && sImageUrl.Length > 0)
                        {
                            node2 = xmlDoc.CreateElement("ImgLnk");
                            node.AppendChild(node2);

                            node3 = xmlDoc.CreateElement("sLnkUrl");
                            xmltxt = xmlDoc.CreateTextNode(sLnkUrl);
                            node3.AppendChild(xmltxt);
                            node2.AppendChild(node3);


                            node3 = xmlDoc.CreateElement("sImageUrl");
                            xmltxt = xmlDoc.CreateTextNode(sImageUrl);
                            node3.AppendChild(xmltxt);
                            node2.AppendChild(node3);
                        }
                    }



                    {



                        // iCounter numbers only the attachments actually written, starting at 0.
                        string sFilePath = "";
                        int iCounter = 0;

                        //Create a SelectedSubItems list
                        for (int iRow = 0; Res.lstSubItems_GroupBy != null && iRow < Res.lstSubItems_GroupBy.Count; iRow++)
                        {
                            _lstSelectedSubItems.Add(Res.lstSubItems_GroupBy[iRow].iSubItemId);
                        }

                        List<BCResTermsSetting> vv_FilePath;
                        vv_FilePath = _ResTerms.GetValues(Item.iItemId, iItemBranchId, Item.iClientsItemId, iLang,
                           eResTermsSettings_LineType_t.FileLink,
                           iEnumFlag,
                           Res.eLineType,
                           bForceAllSelected,
                           bHasSmartResources,
                           bCoupon_or_Addintional,
                           bCoupon_or_Addintional_or_Collective,
                           Res.iSalesSegment,
                           Res.iSelfCustFld_0,
                           _lstSelectedSubItems,
                           Res.lstDistinctExtras);
                        for (int iRow = 0; iRow < vv_FilePath.Count; iRow++)
                        {
                            sFilePath = ((CResTermsSetting_AttachFile)vv_FilePath[iRow]).sPath;
                            if (!string.IsNullOrEmpty(sFilePath))
                            {
                                node = xmlDoc.CreateElement("AttachFile");
                                RootNode.AppendChild(node);


                                bool bExists = false;
                                try
                                {
                                    // File.Exists is checked on the path as stored. Any exception
                                    // leaves bFileExists as 0, and the element is still written.
                                    bExists = File.Exists(sFilePath);
                                }
                                catch { }

                                node2 = xmlDoc.CreateElement("sPath");
                                xmltxt = xmlDoc.CreateTextNode(sFilePath);
                                node2.AppendChild(xmltxt);
                                node.AppendChild(node2);



                                node2 = xmlDoc.CreateElement("bFileExists");
                                xmltxt = xmlDoc.CreateTextNode((bExists ? "1" : "0"));
                                node2.AppendChild(xmltxt);
                                node.AppendChild(node2);


                                // The file name is the last segment after a backslash, for example
                                // "folder\file.pdf" gives "file.pdf". A path without backslashes
                                // is used whole.
                                string[] s = sFilePath.Split(Convert.ToChar("\\"));
                                string f = s[s.Length - 1];

                                node2 = xmlDoc.CreateElement("sFileName");
                                xmltxt = xmlDoc.CreateTextNode(f);
                                node2.AppendChild(xmltxt);
                                node.AppendChild(node2);

                                node2 = xmlDoc.CreateElement("iIndex");
                                xmltxt = xmlDoc.CreateTextNode((iCounter++).ToString());
                                node2.AppendChild(xmltxt);
                                node.AppendChild(node2);
                            }
                        }



                        // Payment rows are written only for manual tariffs.
                        if (Res.eTariffType == eTariffType_t.eResTariffManual)
                        {

                            try
                            {
                                ds = this._DBInterface.dsResLinesLines(Res.iItemId, Res.iOrderId, Res.eLineType, (short)eItemLinesTypes.eResQuotation);
                                // With no quotation lines, the payment list is computed from the
                                // order header and its lines. Otherwise xmlPaymentList writes the
                                // quotation lines with the coordination flag from Params.
                                if (ds.Tables[0].Rows.Count == 0)
                                {
                                    ds = this._DBInterface.dsResHeader(Res.iItemId, Res.iOrderId, (short)Res.eLineType);

                                    decimal cPrice = 0;
                                    try
                                    {
                                        cPrice = Convert.ToDecimal(ds.Tables[0].Rows[0]["cPrice"]);
                                    }
                                    catch { }



                                    //Pay Rows
                                    DataTable dtPayRws = this._DBInterface.dsResLines(Res.iItemId, Res.iOrderId, (short)Res.eLineType).Tables[0];
                                    DataView dvPayRws = dtPayRws.DefaultView;

                                    // The view keeps only rows whose iStatus is 1.
                                    dvPayRws.RowFilter = "iStatus=1";

                                    DateTime dtFrom;
                                    TimeSpan tp;
                                    short iLen;
                                    decimal cUnitPrice;
                                    decimal cLinePrice_AgentCommission;
                                    decimal cPriceNeto;
                                    decimal cPriceStay;

                                    decimal cDiscountRate = 0;
                                    try
                                    {
                                        cDiscountRate = Convert.ToDecimal(ds.Tables[0].Rows[0]["cDiscount"]);
                                    }
                                    catch { }

                                    for (int iRow = 0; iRow < dvPayRws.Count; iRow++)
                                    {
                                        dtFrom = Convert.ToDateTime(dvPayRws[iRow]["dtStart"]);
                                        tp = Convert.ToDateTime(dvPayRws[iRow]["dtEnd"]) - dtFrom;
                                        // The length includes both end days, so a start and an end
                                        // on the same day give 1.
                                        iLen = Convert.ToInt16(tp.Days + 1);

                                        decimal cStayPrice = (decimal)Convert.ToDecimal(dvPayRws[iRow]["cPrice"]);
                                        cUnitPrice = (decimal)Convert.ToDecimal(dvPayRws[iRow]["cUnitPrice"]);
                                        cLinePrice_AgentCommission = (decimal)Convert.ToDecimal(dvPayRws[iRow]["cDiscount"]);

                                        // The net unit price is the unit price minus the agent
                                        // commission, less the header discount percent. Example:
                                        // unit 100, commission 10, rate 5 give 90 - 4.5 = 85.5.
                                        cPriceNeto = Convert.ToDecimal((Convert.ToDecimal(cUnitPrice) - cLinePrice_AgentCommission) - ((cUnitPrice - cLinePrice_AgentCommission) * cDiscountRate) / Convert.ToDecimal(100));
                                        // The stay price is reduced by the same percent. Example:
                                        // 200 at 5 percent gives 190.
                                        cPriceStay = Convert.ToDecimal(cStayPrice - cStayPrice * cDiscountRate / new decimal(100));

                                        // Rows are written only when the header price is above 0,
                                        // and a bPaymentList element is appended once for each
                                        // written row.
                                        if (cPrice > decimal.Zero)
                                        {
                                            node = xmlDoc.CreateElement("bPaymentList");
                                            xmltxt = xmlDoc.CreateTextNode("1");
                                            node.AppendChild(xmltxt);
                                            Node.AppendChild(node);

                                            xmlPaymentList_NoRLL(dtFrom, iLen, cPriceNeto, cPriceStay
                                                , ref xmlDoc, ref Node);
                                        }
                                    }
                                }
                                else
                                {
                                    node = xmlDoc.CreateElement("bPaymentList");
                                    xmltxt = xmlDoc.CreateTextNode("1");
                                    node.AppendChild(xmltxt);
                                    Node.AppendChild(node);


                                    xmlPaymentList(ds, ref xmlDoc, ref Node, Params.bMnthlyPay_CoordinatePayments);
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }



                        // NeedSendConfirmLink is nullable, and only an explicit true writes the
                        // confirm elements.
                        if (Res.Flags.NeedSendConfirmLink != null)
                        {
                            if (Res.Flags.NeedSendConfirmLink == true)
                            {
                                node = xmlDoc.CreateElement("bConfirmLnk");
                                xmltxt = xmlDoc.CreateTextNode("1");
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);


                                // The token is iItemId + 77 * iOrderId. Example: item 5 and order
                                // 10 give 5 + 770 = 775.
                                string sToken = Convert.ToString(Res.iItemId + 77 * Res.iOrderId).ToString();

                                node = xmlDoc.CreateElement("sToken");
                                xmltxt = xmlDoc.CreateTextNode(sToken);
                                node.AppendChild(xmltxt);
                                Node.AppendChild(node);
                            }
                        }

                    }

                }

                //Self checkin
                string sbSelfCheckin = this._DBInterface.GetParam(iItemId, "bSelfCheckIn");
                // Self check-in is on only when the parameter equals "True". A missing parameter
                // or any other value writes bSelfCheckin 0.
                if (!string.IsNullOrEmpty(sbSelfCheckin))
                {
                    bool bSelfCheckin = sbSelfCheckin == true.ToString();

                    if (bSelfCheckin)
                    {
                        node = xmlDoc.CreateElement("bSelfCheckin");
                        xmltxt = xmlDoc.CreateTextNode("1");
                        node.AppendChild(xmltxt);
                        Node.AppendChild(node);




                        // The item and order ids are encrypted with a fixed key, then URL-encoded
                        // and HTML-encoded. The result is appended as the query string of a fixed
                        // self-check-in address.
                        string sEnctyptParms = CMyEncryptString.HtmlEncode(CMyEncryptString.UrlEncode(CMyEncryptString.Encrypt("SELF_CHECKIN_KEY_PLACEHOLDER", string.Format("ItemId={0}&OrderId={1}", Res.iItemId, Res.iOrderId))));
                        string sSelfCheckinLink = string.Format("https://secure.booking.example/Main/SelfCheck?{0}", sEnctyptParms);

                        node = xmlDoc.CreateElement("SelfCheckinLink");
                        xmltxt = xmlDoc.CreateTextNode(sSelfCheckinLink);
                        node.AppendChild(xmltxt);
                        Node.AppendChild(node);
                    }
                    else
                    {
                        node = xmlDoc.CreateElement("bSelfCheckin");
                        xmltxt = xmlDoc.CreateTextNode("0");
                        node.AppendChild(xmltxt);
                        Node.AppendChild(node);
                    }

                }
                else
                {
                    node = xmlDoc.CreateElement("bSelfCheckin");
                    xmltxt = xmlDoc.CreateTextNode("0");
                    node.AppendChild(xmltxt);
                    Node.AppendChild(node);
                }







                node = xmlDoc.CreateElement("iAgentId");
                xmltxt = xmlDoc.CreateTextNode(Res.iAgentId.ToString());
                node.AppendChild(xmltxt);
                Node.AppendChild(node);

                string sAgentName = "";


                if (Res.iAgentId > 0)
                {
                    // _FinalAgentUsed is null when the default branch did not run. The agent's
                    // client id is then read here without a try, so a missing agent row ends the
                    // method with false.
                    if (_FinalAgentUsed == null)
                    {
                        if (_iAgnetClientId == 0)
                        {
                            _iAgnetClientId = Convert.ToInt32(_DBInterface.dsAgents(Item.iClientsItemId, Res.iAgentId).Tables[0].Rows[0]["iClientId"]);
                        }

                        if (_iAgnetClientId > 0)
                        {
                            sAgentName = _DBInterface.dsClientDetails(Item.iClientsItemId, _iAgnetClientId).Tables[0].Rows[0]["sFullName"].ToString();
                        }
                    }
                    else
                    {
                        sAgentName = _FinalAgentUsed.sFullName;
                    }


                }

                node = xmlDoc.CreateElement("sAgentName");
                xmltxt = xmlDoc.CreateTextNode(sAgentName);
                node.AppendChild(xmltxt);
                Node.AppendChild(node);



                string sAdvertiser = "";
                node = xmlDoc.CreateElement("iAdvertiserId");
                xmltxt = xmlDoc.CreateTextNode(Res.iAdvertiserId.ToString());
                node.AppendChild(xmltxt);
                Node.AppendChild(node);

                if (Res.iAdvertiserId > 0)
                {

                    try
                    {
                        // The advertiser description is read from Item.iParentItemId. A missing
                        // row leaves it empty, and both advertiser elements are always written.
                        sAdvertiser = this._DBInterface.dsAdvertisers(Item.iParentItemId, Res.iAdvertiserId).Tables[0].Rows[0]["sDesc"].ToString();
                    }
                    catch { }
                }

                node = xmlDoc.CreateElement("sAdvertiserDesc");
                xmltxt = xmlDoc.CreateTextNode(sAdvertiser);
                node.AppendChild(xmltxt);
                Node.AppendChild(node);


                node = xmlDoc.CreateElement("iSalesSegment");
                xmltxt = xmlDoc.CreateTextNode(Res.iSalesSegment.ToString());
                node.AppendChild(xmltxt);
                Node.AppendChild(node);



                // With no sales segment, the element holds the literal text sSalesSegment. A
                // segment id reads its description without a try.
                string sSalesSegment = "sSalesSegment";
                if (Res.iSalesSegment > 0)
                {
                    sSalesSegment = this._DBInterface.dstblStatus(Item.iParentItemId, "SalesSegment", (int)Res.iSalesSegment).Tables[0].Rows[0]["sDesc"].ToString();
                }

                node = xmlDoc.CreateElement("sSalesSegment");
                xmltxt = xmlDoc.CreateTextNode(sSalesSegment);
                node.AppendChild(xmltxt);
                Node.AppendChild(node);


                // Policies are read only for agent 251 when the agent order id is longer than 4
                // characters.
                if (!string.IsNullOrEmpty(Res.sAgentOrderId) && Res.sAgentOrderId.Length > 4 && Res.iAgentId == 251)
                {
                    string sFliEasePolicies = this._DBInterface.dstblTexts(Res.iItemId, etblTextRefType_t.eResLine_FliEasePolicies, 0).Tables[0].Rows[0]["sText"].ToString();
                    if (!string.IsNullOrEmpty(sFliEasePolicies))
                    {
                        // The text is split on "|" into policies, for example "A:1|B:2" gives two
                        // Policy elements directly under RootNode.
                        string[] sPolicies = sFliEasePolicies.Split('|');
                        foreach (string policy in sPolicies)
                        {
                            XmlElement policyNode = xmlDoc.CreateElement("Policy");
                            RootNode.AppendChild(policyNode);
                            // Each policy is split on ":" into Name and Value. A policy without
                            // ":" has no second part, so the index throws into the outer catch.
                            string[] sPoliciy = policy.Split(':');
                            node = xmlDoc.CreateElement("Name");
                            xmltxt = xmlDoc.CreateTextNode(sPoliciy[0]);
                            node.AppendChild(xmltxt);
                            policyNode.AppendChild(node);

                            node = xmlDoc.CreateElement("Value");
                            xmltxt = xmlDoc.CreateTextNode(sPoliciy[1]);
                            node.AppendChild(xmltxt);
                            policyNode.AppendChild(node);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception that reaches this catch marks the whole header as failed, while
                // the elements already appended stay in the document.
                ret = false;
            }

            return ret;
        }
        #endregion

    }
    #endregion
}
