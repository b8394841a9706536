using System;
using QRCoder;

namespace EZCommon
{
    /// <summary>
    /// A barcode (a QR code) of a text, as a PNG image.
    /// </summary>
    public class EzBarcode
    {
        private byte[] _Png;

        public void Generate(string sText)
        {
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(sText, QRCodeGenerator.ECCLevel.M))
            {
                _Png = new PngByteQRCode(data).GetGraphic(4);
            }
        }

        /// <summary>The PNG image as Base64 text.</summary>
        public string ImageAsString()
        {
            return Convert.ToBase64String(_Png);
        }
    }
}
