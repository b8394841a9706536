// The library's example: loads the booking in data.xml into the database stand-in, fills it,
// prints what was loaded and its confirmation form, then validates a card on the card-gateway
// stand-in (which declines unless a test switches it to approve).
using System;
using System.Data;
using System.IO;

using EzApi.Iface;
using EzModel.Data.Types;
using EZCommon;
using GalvaRix;
using GalvaRix.CreditCard;
using GalvaRix.Stubs;

namespace GalvaRix.Example
{
    /// <summary>
    /// Adds no members: every reservation member used below is inherited from BCReservation.
    /// </summary>
    class Reservation : BCReservation { }

    class User : IEzCreditServiceUser
    {
        public bool CreditTokeSupport { get; set; }
        /// <summary>
        /// Always false, whatever CreditTokeSupport is set to.
        /// </summary>
        public bool NeedToken { get { return false; } }
    }

    class Program
    {
        static void Main()
        {
            const short iItemId = 1;
            const int iOrderId = 100;
            Reservation oRes = new Reservation();
            // The path is built from the application's base directory, not the working directory,
            // so data.xml has to sit next to the built program.
            oRes.DBInterface = new DataSetDBInterface(Path.Combine(AppContext.BaseDirectory, "data.xml"));

            DataSet dsLines = null;
            // dsLines starts null and goes in by ref, so Fill can hand a data set back. Nothing
            // below reads it, and the returned flag is only printed.
            bool bFilled = oRes.Fill(iItemId, iItemId, eOrderLineType_t.Booking, iOrderId, 0, ref dsLines, true, eResFill_t.Full);
            Console.WriteLine("Filled: {0}, order {1}, from {2}, {3} nights", bFilled, oRes.iOrderId, oRes.sDate, oRes.iNights);
            foreach (CSubItem oRoom in oRes.lstSubItems)
            {
                Console.WriteLine("Room line {0}: {1}, {2} adults, {3} children, price {4}", oRoom.iLineId, oRoom.sName, oRoom.iAdults, oRoom.iChilds, oRoom.cPrice);
                foreach (CAdd oAdd in oRoom.lstAdds)
                    Console.WriteLine("  extra {0}: {1}, price {2}", oAdd.iExtraId, oAdd.sDesc, oAdd.cPrice);
            }
            foreach (CAdd oAdd in oRes.lstAdds)
                Console.WriteLine("Reservation extra {0}: {1}{2}, price {3}", oAdd.iExtraId, oAdd.bIsPackageLine ? "  " : "", oAdd.sDesc, oAdd.cPrice);
            Console.WriteLine("Distinct extras: {0}", string.Join(", ", oRes.lstDistinctExtras));

            Console.WriteLine();
            // Asks for the voucher form type of the same item and order, and prints whatever comes
            // back.
            Console.WriteLine(oRes.xmlReservationForm(iItemId, iOrderId, eOrderLineType_t.Booking, 0, false, eResFormType_t.eResVoucher));

            Console.WriteLine();
            EzCreditService oService = new EzCreditService();
            oService.User = new User();
            ZCreditCommitFullTransactionResponse oAnswer = oService.ValidateCreditCard(new ZCreditCommitFullTransactionRequest()
            {
                CardNumber = "4580123456789012", ExpDate_MMYY = "0729", CVV = "123", HolderID = "000000018", TerminalNumber = "1001", Password = "example"
            });
            // HasError alone decides the printed word; the return code is printed either way.
            Console.WriteLine("Card validation: {0}, return code {1}", oAnswer.HasError ? "declined" : "approved", oAnswer.ReturnCode);
        }
    }
}
