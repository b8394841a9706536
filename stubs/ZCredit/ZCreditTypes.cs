// Stand-in for the request and response types of the card gateway (ZCredit), a billing service
// that can't be had here. They carry the card and terminal data to the gateway stand-in
// (CreditCard.cs) and its answers back; only the members the library, the stand-in and the
// tests use.
namespace EzModel.Data.Types
{
    public class ZCreditCommitFullTransactionRequest
    {
        /// <summary>
        /// The card number, or a token issued by the gateway in its place.
        /// </summary>
        public string CardNumber { get; set; }
        public string TerminalNumber { get; set; }
        public string Password { get; set; }
        public string Track2 { get; set; }
        public string ExpDate_MMYY { get; set; }
        public string HolderID { get; set; }
        public string CVV { get; set; }
    }

    public class ZCreditCommitFullTransactionResponse
    {
        public bool HasError { get; set; }

        /// <summary>
        /// The token of the card, when the gateway issued or was given one.
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Numeric text: "0" on success, any other number names the error.
        /// </summary>
        public string ReturnCode { get; set; }
    }

    public class ZCreditTokenDataRequest
    {
        public string Token { get; set; }
    }

    public class ZCreditTokenDataResponse
    {
        public bool HasError { get; set; }

        /// <summary>
        /// Numeric text: "0" on success, any other number names the error.
        /// </summary>
        public string ReturnCode { get; set; }

        public string CardNumber { get; set; }
        public string ExpDate_MMYY { get; set; }
        public string HolderID { get; set; }
    }
}
