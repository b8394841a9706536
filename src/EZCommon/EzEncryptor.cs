using System.Text;

namespace EZCommon
{
    public class EzEncryptor
    {
        /// <summary>
        /// Shifts every digit by the key, wrapping round 10, so that the result stays digits of the
        /// same length; other characters are kept. For example, "1234" with key 8 gives "9012".
        /// </summary>
        public string SoftlyEncryptDigits(string sDigits, int iKey)
        {
            StringBuilder sb = new StringBuilder(sDigits.Length);
            foreach (char c in sDigits)
                sb.Append(char.IsDigit(c) ? (char)('0' + (c - '0' + iKey % 10 + 10) % 10) : c);
            return sb.ToString();
        }
    }
}
