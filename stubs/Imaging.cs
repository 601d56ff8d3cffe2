// Stand-in for the phone's imaging API (a COM factory that decodes pictures and draws them into a
// device context). It decodes with System.Drawing and draws through Graphics.FromHdc, which under
// Mono paints into the bitmap whose Graphics handed out the handle.
using System;
using System.Drawing;
using System.IO;

namespace Magic8Ball
{
    public enum BufferDisposalFlag
    {
        BufferDisposalFlagNone
    }

    public interface IImage
    {
        /// <summary>
        /// Draws the picture stretched into dst, whose X, Y, Width and Height hold the left, top,
        /// right and bottom edges.
        /// </summary>
        void Draw(IntPtr hdc, ref Rectangle dst, IntPtr src);
    }

    public interface IImagingFactory
    {
        void CreateImageFromBuffer(byte[] buffer, uint cb, BufferDisposalFlag disposalFlag, out IImage image);
    }

    public class ImagingFactory : IImagingFactory
    {
        /// <summary>
        /// Decodes the first cb bytes of buffer.
        /// </summary>
        public void CreateImageFromBuffer(byte[] buffer, uint cb, BufferDisposalFlag disposalFlag, out IImage image)
        {
            // The stream stays open: a bitmap reads its stream for as long as it lives.
            image = new DecodedImage(new Bitmap(new MemoryStream(buffer, 0, (int)cb)));
        }
    }

    class DecodedImage : IImage
    {
        private Bitmap picture;

        public DecodedImage(Bitmap picture)
        {
            this.picture = picture;
        }

        public void Draw(IntPtr hdc, ref Rectangle dst, IntPtr src)
        {
            using (Graphics g = Graphics.FromHdc(hdc))
            {
                g.DrawImage(picture, new Rectangle(dst.X, dst.Y, dst.Width - dst.X, dst.Height - dst.Y));
            }
        }
    }
}
