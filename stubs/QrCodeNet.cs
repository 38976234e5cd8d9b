// Stand-in for Gma.QrCodeNet (not served): the members that Dal.bi.Login.GetQrImage calls. The
// encoding is handed on to the QRCoder package; the modules are drawn with System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using QRCoder;

namespace Gma.QrCodeNet.Encoding
{
    public enum ErrorCorrectionLevel
    {
        H
    }

    public class QrCode
    {
        /// <summary>
        /// The dark (true) and light modules, without a quiet zone.
        /// </summary>
        public bool[,] Matrix { get; internal set; }
    }

    public class QrEncoder
    {
        private readonly ErrorCorrectionLevel level;

        public QrEncoder(ErrorCorrectionLevel level)
        {
            this.level = level;
        }

        public bool TryEncode(string content, out QrCode qrCode)
        {
            qrCode = new QrCode();
            try
            {
                // The constructor's level is never read and H is always used, unlike
                // Gma.QrCodeNet, which encodes at the level given; H is this enum's only value.
                QRCodeData data = new QRCodeGenerator().CreateQrCode(content, QRCodeGenerator.ECCLevel.H);
                // QRCoder's matrix carries a quiet zone of four modules on each side.
                int size = data.ModuleMatrix.Count - 8;
                bool[,] matrix = new bool[size, size];
                for (int row = 0; row < size; row++)
                {
                    for (int column = 0; column < size; column++)
                    {
                        matrix[row, column] = data.ModuleMatrix[row + 4][column + 4];
                    }
                }
                qrCode.Matrix = matrix;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

namespace Gma.QrCodeNet.Encoding.Windows.Render
{
    public enum QuietZoneModules
    {
        Two = 2
    }

    public class FixedCodeSize
    {
        public FixedCodeSize(int codeSize, QuietZoneModules quietZone)
        {
            CodeSize = codeSize;
            QuietZone = quietZone;
        }

        public int CodeSize { get; }

        public QuietZoneModules QuietZone { get; }
    }

    public class GraphicsRenderer
    {
        private readonly FixedCodeSize size;
        private readonly Brush darkBrush;
        private readonly Brush lightBrush;

        public GraphicsRenderer(FixedCodeSize size, Brush darkBrush, Brush lightBrush)
        {
            this.size = size;
            this.darkBrush = darkBrush;
            this.lightBrush = lightBrush;
        }

        public void WriteToStream(bool[,] matrix, ImageFormat format, Stream stream)
        {
            int modules = matrix.GetLength(0) + 2 * (int)size.QuietZone;
            int moduleSize = Math.Max(1, size.CodeSize / modules);
            int offset = (size.CodeSize - moduleSize * matrix.GetLength(0)) / 2;
            using (Bitmap bitmap = new Bitmap(size.CodeSize, size.CodeSize))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.FillRectangle(lightBrush, 0, 0, size.CodeSize, size.CodeSize);
                for (int row = 0; row < matrix.GetLength(0); row++)
                {
                    for (int column = 0; column < matrix.GetLength(1); column++)
                    {
                        if (matrix[row, column])
                        {
                            graphics.FillRectangle(darkBrush, offset + column * moduleSize, offset + row * moduleSize, moduleSize, moduleSize);
                        }
                    }
                }
                bitmap.Save(stream, format);
            }
        }
    }
}
