/*
 * Builds an XML breakdown of a sub-item's stay and totals its price. ByNightRooms walks the
 * nightly price list from the start date, one day per entry. For each night it appends a "Night"
 * element, then a priced row for each OB, HB or FB add-on whose meal timing falls on that date.
 * NewChildNode supplies the element-with-text children. The caller gets the same sub-item element
 * back, now filled, with the summed price.
 */
using System;
using System.Globalization;
using System.Xml;
using EZCommon;

namespace GalvaRix
{
    public abstract partial class BCReservation
    {
        private Tuple<XmlElement, decimal> ByNightRooms(XmlDocument Doc, XmlElement XmlSubItem, CSubItem SubItem, string Symbol)
        {
            // Starts at zero, so a missing price list yields a total of 0.
            decimal cSubPrice = new decimal();

            // With no price list, the element is returned untouched and no Night rows are written.
            if (SubItem.ResNightPriceList == null || SubItem.ResNightPriceList.lst == null)
                return new Tuple<XmlElement, decimal>(XmlSubItem, cSubPrice);

            DateTime dt = SubItem.dtStart;

            foreach (CResNightPrice NightPrice in SubItem.ResNightPriceList.lst)
            {
                // The night's price counts toward the total even if meal rows follow.
                cSubPrice += NightPrice.cPrice;
                XmlElement XmlNight = Doc.CreateElement("Night");
                XmlSubItem.AppendChild(XmlNight);

                DateTime dtplus1 = dt.AddDays(1);

                // Omits the month from the first date when both days share a month: 5 March gives
                // "05 - 06 March", 31 January gives "31 January - 01 February".
                XmlNight.AppendChild(NewChildNode(Doc, "Date", string.Format("{0} - {1}",
                                                            dt.Month == dtplus1.Month ? dt.ToString("dd") : dt.ToString("dd MMMM", new CultureInfo("en-US")),
                                                            dtplus1.ToString("dd MMMM", new CultureInfo("en-US")))));
                XmlNight.AppendChild(NewChildNode(Doc, "Price", string.Format("{0} {1}", NightPrice.cPrice.ToString("0.00"), Symbol)));
                XmlNight.AppendChild(NewChildNode(Doc, "Adults", NightPrice.iAdults.ToString()));
                XmlNight.AppendChild(NewChildNode(Doc, "Children", NightPrice.iChilds.ToString()));
                XmlNight.AppendChild(NewChildNode(Doc, "Infants", NightPrice.iInfants.ToString()));
                // Writes the board basis as its numeric enum value, not its name.
                XmlNight.AppendChild(NewChildNode(Doc, "Board", Convert.ToInt16(NightPrice.eBoardBase).ToString()));
                XmlNight.AppendChild(NewChildNode(Doc, "Rate", NightPrice.sChnlRate == null ? "" : NightPrice.sChnlRate));

                foreach (CAdd cAdd in SubItem.lstAdds)
                {
                    switch (cAdd.eExtraType)
                    {
                        case eExtraType_t.OB:
                        case eExtraType_t.HB:
                        case eExtraType_t.FB:
                            {
                                foreach(var meal in cAdd.lstMealsTiming)
                                {
                                    // Compares calendar dates only; the break below keeps just the
                                    // first matching meal per add-on per night.
                                    if (dt.Date == meal.dtDate.Date)
                                    {
                                        // Charges adults and children: with 2 adults and 1 child
                                        // the amount is 2 × the adult unit price plus the child
                                        // unit price.
                                        var cAmount = cAdd.cUnitPrice_Adult * meal.iAdults + cAdd.cUnitPrice_Child * meal.iChilds;
                                        cSubPrice += cAmount;
                                        // Each meal row is a sibling Night after the night's own
                                        // row, with only Price and Rate filled.
                                        XmlNight = Doc.CreateElement("Night");
                                        XmlSubItem.AppendChild(XmlNight);
                                        XmlNight.AppendChild(NewChildNode(Doc, "Date", string.Empty));
                                        XmlNight.AppendChild(NewChildNode(Doc, "Price", string.Format("{0} {1}", cAmount.ToString("0.00"), Symbol)));
                                        XmlNight.AppendChild(NewChildNode(Doc, "Adults", string.Empty));
                                        XmlNight.AppendChild(NewChildNode(Doc, "Children", string.Empty));
                                        XmlNight.AppendChild(NewChildNode(Doc, "Infants", string.Empty));
                                        XmlNight.AppendChild(NewChildNode(Doc, "Board", string.Empty));
                                        // Adults and children are summed for the label, so 2
                                        // adults and 1 child give "3 x " plus the description.
                                        XmlNight.AppendChild(NewChildNode(Doc, "Rate", string.Format("{0} x {1}", meal.iAdults + meal.iChilds, cAdd.sDesc)));
                                        break;
                                    }
                                }
                                break;
                            }
                        default:
                            // Other add-on types add nothing here.
                            continue;
                    }
                }

                // Advances one day per price entry, so the nth price is dated dtStart plus n days.
                dt = dt.AddDays(1);
            }
            return new Tuple<XmlElement, decimal>(XmlSubItem, cSubPrice);
        }

        /// <summary>
        /// Wraps Value as the single text child of a new element named Name.
        /// </summary>
        private XmlElement NewChildNode(XmlDocument Doc, string Name, string Value)
        {
            XmlText xNode = Doc.CreateTextNode(Value);
            XmlElement xml = Doc.CreateElement(Name);
            xml.AppendChild(xNode);
            return xml;
        }
    }
}
