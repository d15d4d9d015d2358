using System.Drawing;
using System.IO;

namespace Brarovo.CashServer.ServiceControl.Properties
{
    /// <summary>
    /// Значки и картинки программы. Пока нет настоящих рисунков, это одноцветные заглушки 16x16.
    /// </summary>
    internal static class Resources
    {
        private const int Size = 16;

        /// <summary>
        /// Connected state. BrarovoDisabled marks a disconnected service.
        /// </summary>
        internal static Icon Brarovo
        {
            get { return CreateIcon(Color.SeaGreen); }
        }

        internal static Icon BrarovoDisabled
        {
            get { return CreateIcon(Color.Gray); }
        }

        internal static Bitmap Register
        {
            get { return CreateBitmap(Color.RoyalBlue); }
        }

        internal static Bitmap Start
        {
            get { return CreateBitmap(Color.ForestGreen); }
        }

        internal static Bitmap Stop
        {
            get { return CreateBitmap(Color.Firebrick); }
        }

        private static Bitmap CreateBitmap(Color color)
        {
            var bitmap = new Bitmap(Size, Size);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(color);
            }
            return bitmap;
        }

        // ICO из одного 32-битного образа: заголовок, BITMAPINFOHEADER, пиксели BGRA снизу вверх, маска AND.
        private static Icon CreateIcon(Color color)
        {
            // For 16x16: 16*16*4 = 1024 pixel bytes. The mask has one bit per pixel, with each
            // 16-bit row padded to 32 bits, so 16*4 = 64 bytes.
            const int pixelBytes = Size * Size * 4, maskBytes = Size * 4;
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // ICONDIR: reserved 0, type 1 (icon), one image.
            writer.Write((short)0); writer.Write((short)1); writer.Write((short)1);
            writer.Write((byte)Size); writer.Write((byte)Size); writer.Write((short)0);
            // The image size is 40 + 1024 + 64 = 1128 bytes. It starts at offset 22, which is the
            // 6-byte ICONDIR plus one 16-byte directory entry.
            writer.Write((short)1); writer.Write((short)32); writer.Write(40 + pixelBytes + maskBytes); writer.Write(22);
            // The ICO format counts the height of colour plus mask, hence Size * 2.
            writer.Write(40); writer.Write(Size); writer.Write(Size * 2); writer.Write((short)1); writer.Write((short)32);
            writer.Write(0); writer.Write(pixelBytes + maskBytes); writer.Write(0); writer.Write(0); writer.Write(0); writer.Write(0);
            for (int i = 0; i < Size * Size; i++)
            {
                // Alpha 255 makes every pixel opaque. With 32-bit pixels, the all-zero AND mask
                // adds no transparency.
                writer.Write(color.B); writer.Write(color.G); writer.Write(color.R); writer.Write((byte)255);
            }
            writer.Write(new byte[maskBytes]);
            // The stream is rewound so Icon reads it from its start.
            stream.Position = 0;
            return new Icon(stream);
        }
    }
}
