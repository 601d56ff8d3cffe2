/*
 * End-to-end tests that run the game form on the desktop. The sensor reads the pointer position,
 * so setting Cursor.Position and calling the poll handler directly simulates shaking. The static
 * ScreenOrientation setting is switched by hand to test rotation. Private state such as the fade
 * flags, timers, pictures and buttons is read through Drive by reflection. The expected colours
 * are sampled from the embedded pictures, and every test closes its forms through Close so that no
 * timer keeps firing afterwards.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Magic8Ball;
using Magic8Ball.Properties;
using Microsoft.WindowsCE.Forms;
using Xunit;
using ScreenOrientation = Microsoft.WindowsCE.Forms.ScreenOrientation;

namespace Tests
{
    public class GameTests
    {
        /// <summary>
        /// Colours of the embedded pictures at the points where the tests sample them.
        /// </summary>
        static readonly Color Swirl = Color.FromArgb(0x10, 0x20, 0x40), Message = Color.FromArgb(0x80, 0x60, 0x20),
            About = Color.FromArgb(0x40, 0x40, 0x80), French = Color.FromArgb(0xd0, 0xc0, 0xa0);

        /// <summary>
        /// Pumps the message loop so the form's timers keep firing and the fades move on. It checks
        /// every 5 ms and fails the test after 10 seconds.
        /// </summary>
        static void WaitFor(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Waits until neither the answer fade nor the message fade is running.
        /// </summary>
        static void WaitForFades(GameForm game)
        {
            WaitFor(() => !Drive.Get<bool>(game, "answerInProgress") && !Drive.Get<bool>(game, "messageInProgress"));
            // The last fade frame is drawn at 240; a repaint draws the scene fully opaque.
            game.Refresh();
        }

        /// <summary>
        /// The game as Program.Main builds it, shown, with its first message fade over.
        /// </summary>
        static GameForm Start()
        {
            GameForm game = new GameForm();
            game.Show();
            WaitForFades(game);
            return game;
        }

        /// <summary>
        /// Stops both timers before disposing, so neither can tick into the form once it is gone.
        /// </summary>
        static void Close(GameForm game)
        {
            Drive.Get<System.Windows.Forms.Timer>(game, "mTimer").Enabled = false;
            Drive.Get<System.Windows.Forms.Timer>(game, "mResetTimer").Enabled = false;
            game.Dispose();
        }

        [Fact]
        public void StartBuildsThePicturesAndFadesTheMessageIn()
        {
            // Clears the last key first, so the assertion proves the constructor itself sends key
            // 252.
            SystemCalls.SendKey(0);
            GameForm game = new GameForm();
            Assert.Equal(252, SystemCalls.LastKey);
            game.Show();
            // Once shown in portrait, the background matches the 240 × 320 screen and the message
            // strip is 75 px tall.
            Assert.Equal(new Size(240, 320), Drive.Get<Bitmap>(game, "background").Size);
            Assert.Equal(new Size(240, 75), Drive.Get<Bitmap>(game, "message").Size);
            ImageControls.ImageButton exit = Drive.Get<ImageControls.ImageButton>(game, "mExitBtn");
            // The exit button sits in the top-right corner: 240 - 36 = 204.
            Assert.Equal(new Rectangle(204, 0, 36, 36), exit.Bounds);
            Drive.AssertColor(Color.FromArgb(0xc0, 0x30, 0x30), ((Bitmap)exit.UpImage).GetPixel(18, 18));

            WaitForFades(game);
            // The test checks the back buffer rather than the screen. The swirl shows near the top
            // and the message near the bottom.
            Bitmap shown = Drive.Get<Bitmap>(game, "myBackBuffer");
            Drive.AssertColor(Swirl, shown.GetPixel(120, 10));
            Drive.AssertColor(Message, shown.GetPixel(120, 300));
            Close(game);
        }

        /// <summary>
        /// Moves the pointer to each (x, y) pair and runs one sensor poll at each point. It then
        /// holds still and polls once more, so every call ends with a still poll.
        /// </summary>
        static void Shake(GameForm game, params int[] points)
        {
            for (int i = 0; i < points.Length; i += 2)
            {
                Cursor.Position = new Point(points[i], points[i + 1]);
                Drive.Call(game, "mTimer_Tick", game, EventArgs.Empty);
            }
            // Still for longer than 300 ms.
            Thread.Sleep(350);
            Drive.Call(game, "mTimer_Tick", game, EventArgs.Empty);
        }

        [Fact]
        public void ShakeFadesInAnAnswerOnlyAfterFivePollsOnTwoAxes()
        {
            GameForm game = Start();
            // None of these start an answer. The first is a single move. The second changes only X
            // across six polls. The third changes both X and Y but over only four polls.
            Shake(game, 20, 60);
            Shake(game, 200, 60, 20, 60, 200, 60, 20, 60, 200, 60, 20, 60);
            Shake(game, 200, 250, 20, 60, 200, 250, 20, 60);
            Assert.Null(Drive.Get<Bitmap>(game, "answer"));

            // Five polls that change both X and Y start the answer.
            Shake(game, 200, 250, 20, 60, 200, 250, 20, 60, 200, 250);
            Assert.NotNull(Drive.Get<Bitmap>(game, "answer"));
            WaitForFades(game);
            Bitmap shown = Drive.Get<Bitmap>(game, "myBackBuffer");
            // The centre of the ball must show the answer strip currently in use, compared through
            // its first pixel.
            Drive.AssertColor(Drive.Get<Bitmap>(game, "answerStrip").GetPixel(0, 0), shown.GetPixel(120, 160));
            Drive.AssertColor(Message, shown.GetPixel(120, 300));
            Close(game);
        }

        [Fact]
        public void LanguageChoiceIsSavedAndSwitchesTheAnswers()
        {
            // The saved language is read first and restored in finally, because the setting lives
            // in the registry and outlasts the test.
            string saved = Settings.GetSetting("Language", "English");
            GameForm game = Start();
            try
            {
                ImageControls.ImageButton french = Drive.Get<ImageControls.ImageButton>(game, "btnFrench");
                // Opening the language choice shows the language buttons. While the choice is up,
                // exit, about and sensor polling are all turned off.
                Drive.Click(Drive.Get<ImageControls.ImageButton>(game, "mConfigBtn"));
                Assert.True(french.Visible);
                Assert.False(Drive.Get<ImageControls.ImageButton>(game, "mExitBtn").Enabled);
                Assert.False(Drive.Get<ImageControls.ImageButton>(game, "mAboutBtn").Enabled);
                Assert.False(Drive.Get<System.Windows.Forms.Timer>(game, "mTimer").Enabled);

                // Picking French hides the choice and turns the buttons back on. It also saves the
                // setting and loads the French answer strip at once.
                Drive.Click(french);
                Assert.False(french.Visible);
                Assert.True(Drive.Get<ImageControls.ImageButton>(game, "mExitBtn").Enabled);
                Assert.Equal("French", Settings.GetSetting("Language", "English"));
                Drive.AssertColor(French, Drive.Get<Bitmap>(game, "answerStrip").GetPixel(0, 0));

                // A new form reads the saved setting, so it starts with French answers as well.
                GameForm next = new GameForm();
                Drive.AssertColor(French, Drive.Get<Bitmap>(next, "answerStrip").GetPixel(0, 0));
                Close(next);
            }
            finally
            {
                Settings.PutSetting("Language", saved);
                Close(game);
            }
        }

        [Fact]
        public void AboutStopsPollingAndCloseReturnsToTheGame()
        {
            GameForm game = Start();
            // Forces an answer onto the screen so the about dialog has one to clear.
            Drive.Call(game, "getAnswer");
            WaitForFades(game);
            frmAbout about = null;
            bool polling = true;
            Color picture = Color.Empty;
            // The test relies on the about click not returning while the dialog is open. This
            // timer fires inside the dialog's message loop, records the state while the dialog is
            // up, then clicks its close button.
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer() { Interval = 100 };
            closer.Tick += delegate
            {
                closer.Stop();
                about = Application.OpenForms.OfType<frmAbout>().Single();
                polling = Drive.Get<System.Windows.Forms.Timer>(game, "mTimer").Enabled;
                picture = Drive.Paint(about).GetPixel(120, 100);
                Drive.Click(Drive.Get<ImageControls.ImageButton>(about, "mCloseBtn"));
            };
            closer.Start();
            Drive.Click(Drive.Get<ImageControls.ImageButton>(game, "mAboutBtn"));

            // Polling was off while the dialog was open. After closing, the dialog is disposed,
            // the message fades in again and polling is back on.
            Assert.False(polling);
            Drive.AssertColor(About, picture);
            Assert.True(about.IsDisposed);
            Assert.True(Drive.Get<bool>(game, "messageInProgress"));
            Assert.True(Drive.Get<System.Windows.Forms.Timer>(game, "mTimer").Enabled);
            WaitForFades(game);

            // The answer cleared for the dialog stays cleared when the screen turns.
            SystemSettings.ScreenOrientation = ScreenOrientation.Angle90;
            // The orientation is reset in finally because it is static and shared with every later
            // test.
            try
            {
                game.Size = new Size(320, 240);
            }
            finally
            {
                SystemSettings.ScreenOrientation = ScreenOrientation.Angle0;
            }
            // Only the resize back to portrait is checked; the answer must still be absent.
            game.Size = new Size(240, 320);
            Assert.Null(Drive.Get<Bitmap>(game, "answer"));
            Close(game);
        }

        [Fact]
        public void ExitEndsTheProgram()
        {
            // Runs the game on its own thread with its own message loop, as Program.Main does, so
            // the exit click can end Application.Run. Join returns false if the loop does not end
            // within 20 seconds.
            GameForm game = null;
            Thread program = new Thread(() =>
            {
                game = new GameForm();
                game.Shown += delegate { Drive.Click(Drive.Get<ImageControls.ImageButton>(game, "mExitBtn")); };
                Application.Run(game);
            });
            program.Start();
            Assert.True(program.Join(20000));
            Assert.True(game.IsDisposed);
        }

        [Fact]
        public void RotationLaysOutAndTurnsThePictures()
        {
            GameForm game = Start();
            // An about form is opened as well, so its layout for the turned screen can be checked.
            frmAbout about = new frmAbout();
            about.Show();
            try
            {
                // Each form is resized to the landscape screen by hand after the orientation
                // changes, and the asserts below read the layout that follows.
                SystemSettings.ScreenOrientation = ScreenOrientation.Angle90;
                game.Size = new Size(320, 240);
                about.Size = new Size(320, 240);
                // The about form's close button moves to the left edge, turned on its side.
                Assert.Equal(new Rectangle(0, 89, 29, 62), Drive.Get<ImageControls.ImageButton>(about, "mCloseBtn").Bounds);
                Drive.AssertColor(About, Drive.Paint(about).GetPixel(300, 120));
                // In landscape, the about and exit buttons move to the right edge at X 320 - 36 =
                // 284. About sits at the top, and exit at the bottom, Y 240 - 36 = 204.
                Assert.Equal(new Point(284, 0), Drive.Get<ImageControls.ImageButton>(game, "mAboutBtn").Location);
                Assert.Equal(new Point(284, 204), Drive.Get<ImageControls.ImageButton>(game, "mExitBtn").Location);
                // The background is rebuilt at 320 × 240, and the answer is drawn from (130, 90).
                Assert.Equal(new Size(36, 72), Drive.Get<ImageControls.ImageButton>(game, "btnEnglish").Size);
                Assert.Equal(new Size(320, 240), Drive.Get<Bitmap>(game, "background").Size);
                Assert.Equal(new Point(130, 90), Drive.Get<Point>(game, "answerArea"));

                // The size is moved to 321 and back, so that setting 320 × 240 again counts as a
                // change and the form lays out for 270.
                SystemSettings.ScreenOrientation = ScreenOrientation.Angle270;
                game.Size = new Size(321, 240);
                game.Size = new Size(320, 240);
                // At 270 the game area starts at X 245, and the message strip becomes a column 75
                // px wide.
                Assert.Equal(245, GameForm.GameArea.X);
                Assert.Equal(new Size(75, 240), Drive.Get<Bitmap>(game, "message").Size);


                // Turning back to portrait restores the very same original background bitmap
                // rather than a rotated copy, and puts exit back at X 204.
                SystemSettings.ScreenOrientation = ScreenOrientation.Angle0;
                game.Size = new Size(240, 320);
                Assert.Same(Drive.Get<Bitmap>(game, "orig_background"), Drive.Get<Bitmap>(game, "background"));
                Assert.Equal(new Point(204, 0), Drive.Get<ImageControls.ImageButton>(game, "mExitBtn").Location);
            }
            finally
            {
                SystemSettings.ScreenOrientation = ScreenOrientation.Angle0;
                about.Dispose();
                Close(game);
            }
        }

        [Fact]
        public void LeavingStopsPollingAndComingBackRestartsIt()
        {
            GameForm game = Start();
            // Deactivating the form stops both timers and releases the sensor, setting its field
            // to null.
            Drive.Call(game, "OnDeactivate", EventArgs.Empty);
            Assert.False(Drive.Get<System.Windows.Forms.Timer>(game, "mTimer").Enabled);
            Assert.False(Drive.Get<System.Windows.Forms.Timer>(game, "mResetTimer").Enabled);
            Assert.Null(Drive.Get<Sensors.IGSensor>(game, "myGSensor"));

            // Activating it again sends key 252, creates a new sensor and restarts both timers.
            SystemCalls.SendKey(0);
            Drive.Call(game, "OnActivated", EventArgs.Empty);
            Assert.Equal(252, SystemCalls.LastKey);
            Assert.NotNull(Drive.Get<Sensors.IGSensor>(game, "myGSensor"));
            Assert.True(Drive.Get<System.Windows.Forms.Timer>(game, "mTimer").Enabled);
            Assert.True(Drive.Get<System.Windows.Forms.Timer>(game, "mResetTimer").Enabled);
            Close(game);
        }

        [Fact]
        public void RotatorTurnsClockwiseAndKeepsTheSource()
        {
            // A 2 × 1 strip, red then blue. Turned 90° clockwise, red ends up on top. At 270° and
            // at 180°, blue comes first. The source keeps its size and pixels throughout.
            Bitmap source = Drive.Fill(Color.Red, 2, 1);
            source.SetPixel(1, 0, Color.Blue);
            Bitmap turned = (Bitmap)Rotator.RotateImage(90, source);
            Assert.Equal(new Size(1, 2), turned.Size);
            Drive.AssertColor(Color.Red, turned.GetPixel(0, 0));
            turned = (Bitmap)Rotator.RotateImage(270, source);
            Drive.AssertColor(Color.Blue, turned.GetPixel(0, 0));
            turned = (Bitmap)Rotator.RotateImage(180, source);
            Drive.AssertColor(Color.Blue, turned.GetPixel(0, 0));
            Assert.Equal(new Size(2, 1), source.Size);
            Drive.AssertColor(Color.Red, source.GetPixel(0, 0));
        }

        [Fact]
        public void DrawAlphaDrawsAtItsOpacity()
        {
            // White drawn over black at alpha 51 gives about 51 in each channel, so the checks
            // allow one step of rounding either way. The 4 × 4 picture placed at (2, 3) covers (2,
            // 3) to (5, 6), so (6, 6) and (1, 3) stay black.
            Bitmap canvas = Drive.Fill(Color.Black, 10, 10);
            using (Graphics g = Graphics.FromImage(canvas))
            {
                GraphicsAPI.DrawAlpha(g, Drive.Fill(Color.White, 4, 4), 51, 2, 3);
            }
            Assert.InRange(canvas.GetPixel(2, 3).R, 50, 52);
            Assert.InRange(canvas.GetPixel(5, 6).G, 50, 52);
            Drive.AssertColor(Color.Black, canvas.GetPixel(6, 6));
            Drive.AssertColor(Color.Black, canvas.GetPixel(1, 3));
        }
    }
}
