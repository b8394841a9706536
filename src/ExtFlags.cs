namespace GalvaRix
{
    /// <summary>
    /// The reservation header's iFlag bits. A reservation that was never read from the database
    /// has no flags, so its answers are null.
    /// </summary>
    public class ExtFlags
    {
        private const int NeedSendConfirmLinkBit = 1;

        private readonly int? _iFlag;

        public ExtFlags()
        {
        }

        public ExtFlags(int iFlag)
        {
            _iFlag = iFlag;
        }

        public bool? NeedSendConfirmLink
        {
            get { return _iFlag.HasValue ? (_iFlag.Value & NeedSendConfirmLinkBit) != 0 : (bool?)null; }
        }
    }
}
