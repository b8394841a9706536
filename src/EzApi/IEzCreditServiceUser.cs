namespace EzApi.Iface
{
    /// <summary>
    /// The caller's side of EzCreditService; the caller implements it and sets it as
    /// EzCreditService.User.
    /// </summary>
    public interface IEzCreditServiceUser
    {
        /// <summary>
        /// Whether a token has worked in place of a card number for this user; EzCreditService sets
        /// it after probing token support.
        /// </summary>
        bool CreditTokeSupport { get; set; }

        /// <summary>
        /// Whether a charge made without a token should get one for the charged card.
        /// </summary>
        bool NeedToken { get; }
    }
}
