/*
 * Wraps an external card service's validate, commit and token-data calls, and keeps a per-user
 * flag, User.CreditTokeSupport, that records whether the user's own terminal accepts tokens.
 * ValidateCreditCard sets the flag by a probe: it validates the card, then validates again with
 * the returned token in place of the card number. With the flag off, CommitFullTransaction charges
 * with the card number and can fetch a token by validating on a built-in terminal.
 * EzCreditServiceResponse wraps a service response for success checks.
 */
using System;
using EzApi.Iface;
using EzModel.Data.Types;

namespace GalvaRix.CreditCard
{
    public class EzCreditService
    {
        /// <summary>
        /// Must be set before validating or committing; both read its flags, and ValidateCreditCard
        /// also writes CreditTokeSupport.
        /// </summary>
        public IEzCreditServiceUser User { get; set; }
        public static string PciTokenParamName = "sEZCredit_TokenSupport";
        /// <summary>
        /// Built-in terminal credentials, used only by ValidateOnBuiltInTerminal.
        /// </summary>
        private static string _EzTerminalNumber = "YOUR_TERMINAL_NUMBER";

        public static string EzTerminalNumber
        {
            get { return _EzTerminalNumber; }
        }

        private static string _EzTerminalPass = "YOUR_TERMINAL_PASSWORD";

        public static string EzTerminalPass
        {
            get { return _EzTerminalPass; }
        }

        public ZCreditCommitFullTransactionResponse ValidateCreditCard(ZCreditCommitFullTransactionRequest Req)
        {
            // Once the flag is set, Req goes to the service unchanged, with no probe.
            if (User.CreditTokeSupport)
            {
                return new EzCore.External.Services.Zcredit.CreditCard().ValidateCard(Req);
            }

            EzCreditServiceResponse Res = new EzCreditServiceResponse(new EzCore.External.Services.Zcredit.CreditCard().ValidateCard(Req));

            // Kept because the request's card number is replaced by the token below and must be
            // restored if the probe fails.
            string p = string.Copy(Req.CardNumber);

            if (Res.Ok)
            {
                // A second success with the token in place of the card number shows the user's
                // terminal accepts tokens.
                Req.CardNumber = Res.Res.Token;

                Res = new EzCreditServiceResponse(new EzCore.External.Services.Zcredit.CreditCard().ValidateCard(Req));
                if (Res.Ok)
                {
                    User.CreditTokeSupport = true;
                    return Res.Res;
                }
            }
            else
                return Res.Res; // a declined card is not validated again on the built-in terminal

            // Restore the card number and validate it once more on the built-in terminal, so a
            // failed probe ends in an ordinary validation; the caller's request keeps its own
            // terminal, which a later charge needs.
            Req.CardNumber = p;

            // Cleared so later calls probe again rather than passing straight through.
            User.CreditTokeSupport = false;

            return ValidateOnBuiltInTerminal(Req, p);
        }
        public ZCreditCommitFullTransactionResponse CommitFullTransaction(ZCreditCommitFullTransactionRequest Req, string Token)
        {
            // The built-in terminal serves validation only; charges on it are refused before any
            // service call.
            if (Req.TerminalNumber == EzTerminalNumber)
                throw new Exception("Forbidden terminal");

            if (User.CreditTokeSupport)
            {
                return new EzCore.External.Services.Zcredit.CreditCard().CommitFullTransaction(Req);
            }


            // The original number is saved for the token lookup on the built-in terminal after the
            // charge.
            string p = string.Copy(Req.CardNumber);
            ZCreditCommitFullTransactionResponse Res = new EzCore.External.Services.Zcredit.CreditCard().CommitFullTransaction(Req);

            // A token is attached only to a successful charge.
            if (!Res.HasError)
            {
                // For example, with NeedToken true and Token null, the token comes from validating
                // on the built-in terminal; if that validation fails, Res.Token keeps what the
                // charge returned. Otherwise Res.Token is overwritten by Token, even an empty one.
                if (this.User.NeedToken && string.IsNullOrEmpty(Token))
                {
                    ZCreditCommitFullTransactionResponse ResToken = ValidateOnBuiltInTerminal(Req, p);
                    if (!ResToken.HasError)
                        Res.Token = ResToken.Token;
                }
                else
                    Res.Token = Token;
            }

            return Res;
        }

        // Validates card number p with the rest of Req's card data on the built-in terminal,
        // leaving Req as it is.
        private static ZCreditCommitFullTransactionResponse ValidateOnBuiltInTerminal(ZCreditCommitFullTransactionRequest Req, string p)
        {
            return new EzCore.External.Services.Zcredit.CreditCard().ValidateCard(new ZCreditCommitFullTransactionRequest() { TerminalNumber = EzTerminalNumber, Password = EzTerminalPass, CardNumber = p, Track2 = Req.Track2, ExpDate_MMYY = Req.ExpDate_MMYY, HolderID = Req.HolderID, CVV = Req.CVV });
        }

        public ZCreditTokenDataResponse RequestTokenData(ZCreditTokenDataRequest Req, TimeSpan Timeout)
        {
            return new EzCore.External.Services.Zcredit.CreditCard().RequestTokenData(Req, Timeout);
        }
    }

    public class EzCreditServiceResponse
    {
        private readonly ZCreditCommitFullTransactionResponse _Res;

        public EzCreditServiceResponse(ZCreditCommitFullTransactionResponse Res)
        {
            _Res = Res;
        }

        public int Error
        {
            get
            {
                return Convert.ToInt32(_Res.ReturnCode);
            }
        }

        public Boolean Ok
        {
            get
            {
                // Ok is simply the inverse of the wrapped response's HasError.
                return !_Res.HasError;
            }
        }

        public ZCreditCommitFullTransactionResponse Res
        {
            get
            {
                return _Res;
            }
        }
    }
}
