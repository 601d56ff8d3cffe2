using System.Drawing;
using System.Drawing.Imaging;

namespace Magic8Ball
{
    public static class GraphicsAPI
    {
        /// <summary>
        /// Draws bitmap at (x, y) at its own size, with every pixel at opacity alpha/255.
        /// </summary>
        public static void DrawAlpha(Graphics g, Bitmap bitmap, byte alpha, int x, int y)
        {
            ColorMatrix matrix = new ColorMatrix();
            matrix.Matrix33 = alpha / 255f;
            using (ImageAttributes attributes = new ImageAttributes())
            {
                attributes.SetColorMatrix(matrix);
                g.DrawImage(bitmap, new Rectangle(x, y, bitmap.Width, bitmap.Height),
                    0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel, attributes);
            }
        }
    }
}
