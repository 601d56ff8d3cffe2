// Stand-in for the phone's Microsoft.WindowsCE.Forms assembly: only the screen orientation that
// the game reads. Nothing turns a desktop screen, so the orientation stays Angle0 until it is set.
namespace Microsoft.WindowsCE.Forms
{
    /// <summary>
    /// Clockwise turn of the screen from its natural portrait position.
    /// </summary>
    public enum ScreenOrientation
    {
        Angle0,
        Angle90,
        Angle180,
        Angle270
    }

    /// <summary>
    /// Device settings; here only the screen orientation.
    /// </summary>
    public static class SystemSettings
    {
        public static ScreenOrientation ScreenOrientation { get; set; }
    }
}
