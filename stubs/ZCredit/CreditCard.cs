// Stand-in for the card gateway (ZCredit), a billing service that can't be had here. It declines
// every call unless a test sets CreditCard.Approve. When approving it checks the card (Luhn check
// of the number, MMYY expiry not past, CVV of 3 or 4 digits when given), issues a token for a card
// validated with its CVV and keeps the token with the card data in memory, resolves a token given
// in place of a card number, and reads a token's card data back.
using System;
using System.Collections.Concurrent;
using EzModel.Data.Types;

namespace EzCore.External.Services.Zcredit
{
    public class CreditCard
    {
        // Return codes, as numeric text.
        private const string sRcOk = "0";
        private const string sRcDeclined = "1";
        private const string sRcBadCard = "2";
        private const string sRcBadExpiry = "3";
        private const string sRcBadCvv = "4";

        // The library creates a new CreditCard for every call, so the switch and the tokens are
        // shared by all instances.
        private static volatile bool _Approve = false;
        private static readonly ConcurrentDictionary<string, CStoredCard> _Tokens = new ConcurrentDictionary<string, CStoredCard>();

        /// <summary>
        /// False (the default) declines every call; only a test sets it to approve.
        /// </summary>
        public static bool Approve
        {
            get { return _Approve; }
            set { _Approve = value; }
        }

        private class CStoredCard
        {
            public string CardNumber;
            public string ExpDate_MMYY;
            public string HolderID;
        }

        public CreditCard()
        {
        }

        /// <summary>
        /// Checks the card; a card given by number and verified with its CVV gets a new token, a
        /// token given in place of the number is returned as it is.
        /// </summary>
        public ZCreditCommitFullTransactionResponse ValidateCard(ZCreditCommitFullTransactionRequest Req)
        {
            return Check(Req, true);
        }

        /// <summary>
        /// Charges a card or a token after the same checks as ValidateCard; it issues no token.
        /// </summary>
        public ZCreditCommitFullTransactionResponse CommitFullTransaction(ZCreditCommitFullTransactionRequest Req)
        {
            return Check(Req, false);
        }

        public ZCreditTokenDataResponse RequestTokenData(ZCreditTokenDataRequest Req, TimeSpan Timeout)
        {
            // The store is in memory and answers at once, so the timeout is never reached.
            if (!Approve)
                return new ZCreditTokenDataResponse() { HasError = true, ReturnCode = sRcDeclined };

            CStoredCard Card;
            if (Req.Token == null || !_Tokens.TryGetValue(Req.Token, out Card))
                return new ZCreditTokenDataResponse() { HasError = true, ReturnCode = sRcBadCard };

            return new ZCreditTokenDataResponse() { HasError = false, ReturnCode = sRcOk, CardNumber = Card.CardNumber, ExpDate_MMYY = Card.ExpDate_MMYY, HolderID = Card.HolderID };
        }

        private static ZCreditCommitFullTransactionResponse Check(ZCreditCommitFullTransactionRequest Req, bool bIssueToken)
        {
            if (!Approve)
                return Fail(sRcDeclined);

            // A known token stands for its stored card; anything else is taken as a card number, so
            // an unknown token fails the number check.
            CStoredCard Card;
            string sToken = null;
            if (Req.CardNumber != null && _Tokens.TryGetValue(Req.CardNumber, out Card))
                sToken = Req.CardNumber;
            else
                Card = new CStoredCard() { CardNumber = Req.CardNumber, ExpDate_MMYY = Req.ExpDate_MMYY, HolderID = Req.HolderID };

            if (!IsLuhnValid(Card.CardNumber))
                return Fail(sRcBadCard);
            if (!IsExpiryValid(Card.ExpDate_MMYY))
                return Fail(sRcBadExpiry);
            if (!string.IsNullOrEmpty(Req.CVV) && !IsDigits(Req.CVV, 3, 4))
                return Fail(sRcBadCvv);

            if (bIssueToken && sToken == null && !string.IsNullOrEmpty(Req.CVV))
            {
                sToken = Guid.NewGuid().ToString("N");
                _Tokens[sToken] = Card;
            }

            return new ZCreditCommitFullTransactionResponse() { HasError = false, ReturnCode = sRcOk, Token = sToken };
        }

        private static ZCreditCommitFullTransactionResponse Fail(string sReturnCode)
        {
            return new ZCreditCommitFullTransactionResponse() { HasError = true, ReturnCode = sReturnCode };
        }

        private static bool IsDigits(string s, int iMinLen, int iMaxLen)
        {
            if (s == null || s.Length < iMinLen || s.Length > iMaxLen)
                return false;
            foreach (char c in s)
            {
                if (c < '0' || c > '9')
                    return false;
            }
            return true;
        }

        private static bool IsLuhnValid(string sNumber)
        {
            if (!IsDigits(sNumber, 12, 19))
                return false;

            // From the rightmost digit, every second digit is doubled and 9 taken off when over 9.
            int iSum = 0;
            for (int i = 0; i < sNumber.Length; i++)
            {
                int iDigit = sNumber[sNumber.Length - 1 - i] - '0';
                if (i % 2 == 1)
                {
                    iDigit *= 2;
                    if (iDigit > 9)
                        iDigit -= 9;
                }
                iSum += iDigit;
            }
            return iSum % 10 == 0;
        }

        private static bool IsExpiryValid(string sMMYY)
        {
            if (!IsDigits(sMMYY, 4, 4))
                return false;

            int iMonth = int.Parse(sMMYY.Substring(0, 2));
            int iYear = 2000 + int.Parse(sMMYY.Substring(2, 2));
            if (iMonth < 1 || iMonth > 12)
                return false;

            // A card is good through the last day of its expiry month.
            DateTime dtToday = DateTime.Today;
            return iYear * 12 + iMonth >= dtToday.Year * 12 + dtToday.Month;
        }
    }
}
