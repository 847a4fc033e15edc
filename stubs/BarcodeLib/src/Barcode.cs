// Stand-in for the BarcodeLib library: only what Selvania.Common ImageHelper.CreateBarcodePicture calls
// (new Barcode(), Encode(TYPE.CODE128, text), Dispose). The symbol is drawn by ZXing.Net.
using System;
using System.Drawing;
using ZXing;
using ZXing.Common;

namespace BarcodeLib
{
    /// <summary>Barcode symbologies the callers ask for.</summary>
    public enum TYPE
    {
        CODE128
    }

    /// <summary>Draws a barcode image for a text.</summary>
    public class Barcode : IDisposable
    {
        public int Width { get; set; } = 300;

        public int Height { get; set; } = 150;

        public Image Encode(TYPE type, string text)
        {
            var writer = new BarcodeWriter
            {
                Format = BarcodeFormat.CODE_128,
                Options = new EncodingOptions { Width = this.Width, Height = this.Height, PureBarcode = true }
            };
            return writer.Write(text);
        }

        public void Dispose()
        {
        }
    }
}
