using System.Windows.Forms;

namespace Magic8Ball
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            Application.Run(new GameForm());
        }
    }
}
