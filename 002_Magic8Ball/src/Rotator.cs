using System.Drawing;

namespace Magic8Ball
{
    public static class Rotator
    {
        /// <summary>
        /// A new picture turned clockwise by angle (0, 90, 180 or 270); the source is left as it is.
        /// </summary>
        public static Image RotateImage(int angle, Image image)
        {
            Bitmap rotated = new Bitmap(image);
            switch (angle)
            {
                case 90:
                    rotated.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    break;
                case 180:
                    rotated.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    break;
                case 270:
                    rotated.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    break;
            }
            return rotated;
        }
    }
}
