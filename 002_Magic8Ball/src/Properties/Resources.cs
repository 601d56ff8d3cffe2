/*
 * Loads the game's PNG pictures from resources embedded in the running assembly. Each property
 * passes one picture name to Load, which builds the manifest resource name and decodes the stream
 * into a Bitmap.
 */
using System.Drawing;
using System.Reflection;

namespace Magic8Ball.Properties
{
    /// <summary>
    /// Pictures embedded in Magic8Ball.exe under Magic8Ball.Resources. Each read returns a new
    /// Bitmap.
    /// </summary>
    internal static class Resources
    {
        private static Bitmap Load(string name)
        {
            // The manifest name is built from the root namespace, the folder and the file name:
            // Load("Swirl") opens "Magic8Ball.Resources.Swirl.png". A property therefore works
            // only if a PNG was embedded under exactly that name.
            return new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("Magic8Ball.Resources." + name + ".png"));
        }

        internal static Bitmap About { get { return Load("About"); } }
        internal static Bitmap AnswerTriangle { get { return Load("AnswerTriangle"); } }
        internal static Bitmap Answers_English { get { return Load("Answers_English"); } }
        internal static Bitmap Answers_French { get { return Load("Answers_French"); } }
        internal static Bitmap btnAboutClose { get { return Load("btnAboutClose"); } }
        internal static Bitmap btnAboutClose_Down { get { return Load("btnAboutClose_Down"); } }
        internal static Bitmap English { get { return Load("English"); } }
        internal static Bitmap French { get { return Load("French"); } }
        internal static Bitmap Swirl { get { return Load("Swirl"); } }
    }
}
