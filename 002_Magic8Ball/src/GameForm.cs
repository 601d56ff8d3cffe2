/*
 * Runs a shake-to-answer game on a Windows CE device. The form builds its portrait scene once from
 * embedded pictures, polls an accelerometer every 100 ms, and after a shake fades in a randomly
 * chosen answer and then the bottom message. LoadImages composes every picture in portrait.
 * GameForm_Resize moves the buttons and the answer position for the current screen orientation,
 * and swaps in copies turned by Rotator. OnPaint draws into a back buffer and drives the fades as
 * a small state machine over alpha, answerInProgress and messageInProgress. Activation starts the
 * timers and creates the sensor, deactivation stops and releases them, and a language menu swaps
 * the answer strip.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Resources;
using ImageControls;
using Microsoft.WindowsCE.Forms;
using ScreenOrientation = Microsoft.WindowsCE.Forms.ScreenOrientation;

using Magic8Ball.Properties;

namespace Magic8Ball
{
	public class GameForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Off-screen bitmap and its Graphics, recreated by PrepareBackBuffer whenever the client
        /// size changes, so each frame is composed whole before one blit.
        /// </summary>
        private Bitmap myBackBuffer = null;
        private Graphics myBackBufferGraphics = null;

        /// <summary>
        /// Each orig_ field holds the upright picture built in portrait. background, message and
        /// answer point at those originals when upright, or at turned copies made by
        /// GameForm_Resize and getAnswer.
        /// </summary>
        private Bitmap background = null;
        private Bitmap orig_background = null;
        private Bitmap answerStrip = null;
        private Bitmap answer = null;
        private Bitmap orig_answer = null;
        private Bitmap answerTriangle = null;
        private Bitmap message = null;
        private Bitmap orig_message = null;
        /// <summary>
        /// Button faces built in LoadImages from the background patch under each button plus its
        /// icon, all in portrait layout.
        /// </summary>
        private Bitmap btnAbout = null;
        private Bitmap btnAboutDown = null;
        private Bitmap btnExit = null;
        private Bitmap btnExitDown = null;
        private Bitmap btnConfig = null;

        private Bitmap btnConfigDown = null;
        /// <summary>
        /// Language choice buttons, added to the form hidden by CreateLanguageOptions and shown
        /// only by ShowLanguageMenu.
        /// </summary>
        private ImageButton btnEnglish = new ImageButton();
        private ImageButton btnFrench = new ImageButton();

        /// <summary>
        /// Top-left corner where the answer picture is drawn; GameForm_Resize sets it from the
        /// portrait values or from their swap.
        /// </summary>
        private Point answerArea;
        /// <summary>
        /// Fade level from 0 to 255, shared by the answer fade and the message fade in OnPaint;
        /// setting it to 255 ends any fade in progress on the next paint.
        /// </summary>
        private byte alpha = 0;
        /// <summary>
        /// answerInProgress is true while the answer fades in. messageInProgress is true while the
        /// message fades in, and it also stops mTimer_Tick from reading the sensor.
        /// </summary>
        private bool answerInProgress = false;
        private bool frmAboutShowing = false;
        private bool messageInProgress = true;
        private string Language = "English";
        /// <summary>
        /// mTimer polls the sensor; mResetTimer sends the same key code as the constructor every 5
        /// seconds while the form is active.
        /// </summary>
        private System.Windows.Forms.Timer mTimer = new System.Windows.Forms.Timer() { Interval = 100 };
        private System.Windows.Forms.Timer mResetTimer = new System.Windows.Forms.Timer() { Interval = 5000 };

        private Sensors.IGSensor myGSensor = null;
        private Sensors.GVector lastAcceleration;
        /// <summary>
        /// Starts 5 seconds in the past so the 300 ms quiet-time checks in mTimer_Tick already pass
        /// on the first tick.
        /// </summary>
        private DateTime lastShake = DateTime.Now.AddSeconds(-5);
        /// <summary>
        /// Portrait-shaped rectangle, with the shorter side always as Width. Its X and Y are reused
        /// as the place where OnPaint draws the message.
        /// </summary>
        public static Rectangle GameArea;
        private int portraitAnswerX, portraitAnswerY;
        /// <summary>
        /// Divisor for every size and offset taken from the larger artwork: 2 by default, 1 when
        /// the portrait width is 480. With 2, a 72 pixel button becomes 36.
        /// </summary>
        public static int VGAMultiplier = 2;
        /// <summary>
        /// Number of sensor ticks in a row group that counted as shaking; an answer needs at least
        /// 5.
        /// </summary>
        private int ShakeCount = 0;
        private bool isShaking = false;
        private bool wasShaken = false;
        private ImageButton mExitBtn;
        private ImageButton mAboutBtn;
        private ImageButton mConfigBtn;
        /// <summary>
        /// Compared against RotateAngle in GameForm_Resize to decide whether turned copies must be
        /// made; starting at 0 means any turned orientation takes that branch.
        /// </summary>
        private int prevAngle = 0;
        /// <summary>
        /// Angle in degrees (0, 90, 180 or 270) handed to Rotator for the pictures; getAnswer also
        /// reads it to turn each new answer.
        /// </summary>
        public static int RotateAngle = 0;

        public GameForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // The form may open in landscape, so the longer side is put in Height. For example,
            // 320x240 gives a GameArea of 240x320.
            if (Width > Height)
            {
                GameArea = new Rectangle(0, 0, Height, Width);
            }
            else
            {
                GameArea = new Rectangle(0, 0, Width, Height);
            }
            if (GameArea.Width == 480) VGAMultiplier = 1;
            
            mExitBtn = new ImageButton();
            mExitBtn.Click += new EventHandler(mExitBtn_Click);
            // Buttons are square at 72 / VGAMultiplier, so 36 pixels on a 240 wide portrait screen
            // and 72 on a 480 wide one.
            mExitBtn.Size = new Size(72 / VGAMultiplier , 72 / VGAMultiplier);
            mExitBtn.Location = new Point(GameArea.Width - 72 / VGAMultiplier, 0);
            
            mAboutBtn = new ImageButton();
            mAboutBtn.Click += new EventHandler(mAboutBtn_Click);
            mAboutBtn.Size = new Size(72 / VGAMultiplier, 72 / VGAMultiplier);
            mAboutBtn.Location = new Point(0, 0);

            mConfigBtn = new ImageButton();
            mConfigBtn.Click += new EventHandler(mConfigBtn_Click);
            mConfigBtn.Size = new Size(72 / VGAMultiplier, 72 / VGAMultiplier);
            // Config sits at x = 80 / VGAMultiplier, just right of About; at a multiplier of 2
            // that is x 40, leaving a 4 pixel gap after the 36 pixel About button.
            mConfigBtn.Location = new Point( 80 / VGAMultiplier, 0);

            this.Controls.Add(mExitBtn);
            this.Controls.Add(mAboutBtn);
            this.Controls.Add(mConfigBtn);

            this.WindowState = FormWindowState.Maximized;
            // Language must be read before LoadImages, because LoadImages picks the answer strip
            // from it.
            Language = Settings.GetSetting("Language", "English");
            // LoadImages crops the background under each button's current Left, Top, Width and
            // Height, so the buttons must be sized and placed in portrait before this call.
            LoadImages();
            CreateLanguageOptions();

            // If the sensor cannot be created, myGSensor stays null, mTimer_Tick does nothing, and
            // the game runs without shake detection.
            try
            {
                myGSensor = Sensors.GSensorFactory.CreateGSensor();
            }
            catch (Exception)
            {
            }
            // Both timers start here. GameForm_Deactivate stops them and GameForm_Activated starts
            // them again.
            mTimer.Tick += new EventHandler(mTimer_Tick);
            mTimer.Enabled = true;
            mResetTimer.Tick += new EventHandler(mResetTimer_Tick);
            mResetTimer.Enabled = true;
            // Sends key code 252 through SystemCalls. The same call is repeated by mResetTimer and
            // on every activation.
            SystemCalls.SendKey(252);
            // Resize events raised during InitializeComponent return early because no pictures
            // exist yet, so this call lays everything out for the current orientation.
            GameForm_Resize(this, EventArgs.Empty);
		}

        /// <summary>
        /// Copies an embedded resource into a MemoryStream, whose GetBuffer LoadImages reads.
        /// </summary>
        private static MemoryStream ReadResource(string name)
        {
            // GetBuffer can return an array longer than the data, so callers pass stream.Length as
            // the byte count rather than the buffer length.
            MemoryStream stream = new MemoryStream();
            Assembly.GetExecutingAssembly().GetManifestResourceStream(name).CopyTo(stream);
            return stream;
        }
        /// <summary>
        /// Repeats the key send every 5 seconds while mResetTimer runs.
        /// </summary>
        void mResetTimer_Tick(object sender, EventArgs e)
        {
            SystemCalls.SendKey(252);
        }

        /// <summary>
        /// Opens the language menu; the config button itself stays enabled while the menu shows.
        /// </summary>
        void mConfigBtn_Click(object sender, EventArgs e)
        {
            ShowLanguageMenu();
        }

        /// <summary>
        /// Builds every portrait picture from embedded resources. It draws a full scene into one
        /// temporary bitmap, then cuts the background, the message band and the six button faces
        /// from it.
        /// </summary>
        private void LoadImages()
        {
            // Flush out existing ones
            if (background != null) background.Dispose();
            // Releases any pictures from an earlier call before new ones are made.
            if (orig_background != null) orig_background.Dispose();
            if (answerStrip != null) answerStrip.Dispose();
            if (answer != null) answer.Dispose();
            if (orig_answer != null) orig_answer.Dispose();
            if (answerTriangle != null) answerTriangle.Dispose();
            if (message != null) message.Dispose();
            if (orig_message != null) orig_message.Dispose();
            if (btnAbout != null) btnAbout.Dispose();
            if (btnAboutDown != null) btnAboutDown.Dispose();
            if (btnExit != null) btnExit.Dispose();
            if (btnExitDown != null) btnExitDown.Dispose();
            if (btnConfig != null) btnConfig.Dispose();
            if (btnConfigDown != null) btnConfigDown.Dispose();
            
            
            Bitmap actual = new Bitmap(GameArea.Width, GameArea.Height);

            // Only the values English and French select an answer strip here.
            if (Language == "English")
            {
                answerStrip = new Bitmap(Magic8Ball.Properties.Resources.Answers_English);
            }
            else if (Language == "French")
            {
                answerStrip = new Bitmap(Magic8Ball.Properties.Resources.Answers_French);
            }

            // The triangle is drawn under every answer in getAnswer.
            answerTriangle = new Bitmap(Magic8Ball.Properties.Resources.AnswerTriangle);
            // Load drawing images

            IImage bkgImage = null;
            IImage msgImage = null;
            IImage shadowImage = null;
            IImage btnAboutImage = null;
            IImage btnAboutDownImage = null;
            IImage btnCloseImage = null;
            IImage btnCloseDownImage = null;
            IImage btnConfigImage = null;
            IImage btnConfigDownImage = null;
            // The PNG resources are decoded through the imaging factory into IImage objects and
            // drawn onto device contexts below; answerStrip, answerTriangle and the swirl come
            // from the Properties resources instead.
            IImagingFactory factory = new ImagingFactory();
            

            // The nine PNG loads follow the same steps: copy the resource to memory, then hand the
            // buffer and its real length to CreateImageFromBuffer.
            MemoryStream stream = ReadResource("Magic8Ball.Images.Ball.png");
            byte[] buffer = stream.GetBuffer();
            uint cb = (uint)stream.Length;
            factory.CreateImageFromBuffer(buffer, cb, BufferDisposalFlag.BufferDisposalFlagNone, out bkgImage);

            stream = ReadResource("Magic8Ball.Images.Message.png");
            buffer = stream.GetBuffer();
            cb = (uint)stream.Length;
            factory.CreateImageFromBuffer(buffer, cb, BufferDisposalFlag.BufferDisposalFlagNone, out msgImage);

            stream = ReadResource("Magic8Ball.Images.BallShadow.png");
            buffer = stream.GetBuffer();
            cb = (uint)stream.Length;
            factory.CreateImageFromBuffer(buffer, cb, BufferDisposalFlag.BufferDisposalFlagNone, out shadowImage);

            stream = ReadResource("Magic8Ball.Images.btnAbout.png");
            buffer = stream.GetBuffer();
            cb = (uint)stream.Length;
            factory.CreateImageFromBuffer(buffer, cb, BufferDisposalFlag.BufferDisposalFlagNone, out btnAboutImage);

            stream = ReadResource("Magic8Ball.Images.btnAbout_Down.png");
            buffer = stream.GetBuffer();
            cb = (uint)stream.Length;
            factory.CreateImageFromBuffer(buffer, cb, BufferDisposalFlag.BufferDisposalFlagNone, out btnAboutDownImage);

            stream = ReadResource("Magic8Ball.Images.btnClose.png");
            buffer = stream.GetBuffer();
            cb = (uint)stream.Length;
            factory.CreateImageFromBuffer(buffer, cb, BufferDisposalFlag.BufferDisposalFlagNone, out btnCloseImage);

            stream = ReadResource("Magic8Ball.Images.btnClose_Down.png");
            buffer = stream.GetBuffer();
            cb = (uint)stream.Length;
            factory.CreateImageFromBuffer(buffer, cb, BufferDisposalFlag.BufferDisposalFlagNone, out btnCloseDownImage);

            stream = ReadResource("Magic8Ball.Images.btnConfig.png");
            buffer = stream.GetBuffer();
            cb = (uint)stream.Length;
            factory.CreateImageFromBuffer(buffer, cb, BufferDisposalFlag.BufferDisposalFlagNone, out btnConfigImage);

            stream = ReadResource("Magic8Ball.Images.btnConfigDown.png");
            buffer = stream.GetBuffer();
            cb = (uint)stream.Length;
            factory.CreateImageFromBuffer(buffer, cb, BufferDisposalFlag.BufferDisposalFlagNone, out btnConfigDownImage);

            factory = null;
            using (Graphics canvas = Graphics.FromImage(actual))
            {
                // Black fill first, so any area the later drawings leave uncovered stays black.
                canvas.Clear(Color.Black);

                // Create background bitmap
                Bitmap swirl = Magic8Ball.Properties.Resources.Swirl;
                // The swirl is stretched from its own size onto the whole portrait game area.
                canvas.DrawImage(swirl, new Rectangle(0, 0, GameArea.Width, GameArea.Height),
                    new Rectangle(0, 0, swirl.Width, swirl.Height), GraphicsUnit.Pixel);

                // GetHdc locks the Graphics for device-context drawing. Each Draw is wrapped in
                // GetHdc and ReleaseHdc before the Graphics is used again.
                IntPtr hdc = canvas.GetHdc();
                // The fields are passed to Draw as left, top, right and bottom, giving a centred
                // square. For 240x320: top (320 - 240) / 2 = 40, right 240, bottom 240 + 40 = 280.
                Rectangle dimensions = new Rectangle(0, (GameArea.Height - GameArea.Width) / 2, GameArea.Width, GameArea.Width + (GameArea.Height-GameArea.Width)/2);
                bkgImage.Draw(hdc, ref dimensions, IntPtr.Zero);
                canvas.ReleaseHdc(hdc);

                hdc = canvas.GetHdc();
                // The shadow uses the same square as the ball, so it lines up exactly over it.
                shadowImage.Draw(hdc, ref dimensions, IntPtr.Zero);
                canvas.ReleaseHdc(hdc);

                // calculate answer area with respect to new background picture (capture center     
                answerArea = new Point((dimensions.Width/2)- 122 / VGAMultiplier/2, (dimensions.Height + dimensions.Y)/2 - 122 / VGAMultiplier/2);
                // answerArea centres the answer on that square. X = W/2 - 122/VGAMultiplier/2 and
                // Y = (bottom + top)/2 - the same half size. For 240x320 with a multiplier of 2
                // that is (120 - 30, 160 - 30) = (90, 130). portraitAnswerX and portraitAnswerY keep
                // this portrait position for GameForm_Resize.
                portraitAnswerX = answerArea.X;
                portraitAnswerY = answerArea.Y;
                // The background is copied before the message is drawn, so it never contains the
                // message band.
                orig_background = new Bitmap(actual);
                background = orig_background;

                // Create message bitmap
                hdc = canvas.GetHdc();
                // Same left, top, right, bottom form: a band from 150 / VGAMultiplier above the
                // bottom edge down to the bottom. For 240x320 at a multiplier of 2, that is y 245
                // to 320.
                dimensions = new Rectangle(0, GameArea.Height - 150/VGAMultiplier, GameArea.Width, GameArea.Height);
                msgImage.Draw(hdc, ref dimensions, IntPtr.Zero);
                canvas.ReleaseHdc(hdc);

                // The message bitmap is only the bottom band, 75 pixels high at a multiplier of 2.
                // It includes the background beneath the message, so OnPaint can draw it opaque at
                // alpha 255.
                orig_message = new Bitmap(GameArea.Width,150/VGAMultiplier);
                using (Graphics messageCanvas = Graphics.FromImage(orig_message))
                {
                    // Copies the band starting at y 245 (for 240x320) from the composed scene into
                    // the message bitmap at 0,0.
                    messageCanvas.DrawImage(actual, 0, 0, new Rectangle(0, GameArea.Height - 150/VGAMultiplier, GameArea.Width, 150/VGAMultiplier), GraphicsUnit.Pixel);
                }
                message = orig_background;
            }

            // Each button face is a 24-bit copy of the background at the button's spot with the
            // icon drawn on top, so the button looks transparent in portrait. The five that follow
            // work the same way.
            btnAbout = new Bitmap(mAboutBtn.Width, mAboutBtn.Height, PixelFormat.Format24bppRgb);
            using (Graphics canvas = Graphics.FromImage(btnAbout))
            {
                canvas.DrawImage(background, 0, 0, new Rectangle(mAboutBtn.Left, mAboutBtn.Top, mAboutBtn.Width, mAboutBtn.Height), GraphicsUnit.Pixel);
                IntPtr hdc = canvas.GetHdc();
                Rectangle dim = new Rectangle(0, 0, btnAbout.Width, btnAbout.Height);
                btnAboutImage.Draw(hdc, ref dim, IntPtr.Zero);
                canvas.ReleaseHdc(hdc);
                canvas.Dispose();
            }

            btnAboutDown = new Bitmap(mAboutBtn.Width, mAboutBtn.Height, PixelFormat.Format24bppRgb);
            using (Graphics canvas = Graphics.FromImage(btnAboutDown))
            {
                canvas.DrawImage(background, 0, 0, new Rectangle(mAboutBtn.Left, mAboutBtn.Top, mAboutBtn.Width, mAboutBtn.Height), GraphicsUnit.Pixel);
                IntPtr hdc = canvas.GetHdc();
                Rectangle dim = new Rectangle(0, 0, btnAbout.Width, btnAbout.Height);
                btnAboutDownImage.Draw(hdc, ref dim, IntPtr.Zero);
                canvas.ReleaseHdc(hdc);
                canvas.Dispose();
            }

            btnExit = new Bitmap(mExitBtn.Width, mExitBtn.Height, PixelFormat.Format24bppRgb);
            using (Graphics canvas = Graphics.FromImage(btnExit))
            {
                canvas.DrawImage(background, 0, 0, new Rectangle(mExitBtn.Left, mExitBtn.Top, mExitBtn.Width, mExitBtn.Height), GraphicsUnit.Pixel);
                IntPtr hdc = canvas.GetHdc();
                Rectangle dim = new Rectangle(0, 0, mExitBtn.Width, mExitBtn.Height);
                btnCloseImage.Draw(hdc, ref dim, IntPtr.Zero);
                canvas.ReleaseHdc(hdc);
                canvas.Dispose();
            }

            btnExitDown = new Bitmap(mExitBtn.Width, mExitBtn.Height, PixelFormat.Format24bppRgb);
            using (Graphics canvas = Graphics.FromImage(btnExitDown))
            {
                canvas.DrawImage(background, 0, 0, new Rectangle(mExitBtn.Left, mExitBtn.Top, mExitBtn.Width, mExitBtn.Height), GraphicsUnit.Pixel);
                IntPtr hdc = canvas.GetHdc();
                Rectangle dim = new Rectangle(0, 0, mExitBtn.Width, mExitBtn.Height);
                btnCloseDownImage.Draw(hdc, ref dim, IntPtr.Zero);
                canvas.ReleaseHdc(hdc);
                canvas.Dispose();
            }

            btnConfig = new Bitmap(mConfigBtn.Width, mConfigBtn.Height, PixelFormat.Format24bppRgb);
            using (Graphics canvas = Graphics.FromImage(btnConfig))
            {
                canvas.DrawImage(background, 0, 0, new Rectangle(mConfigBtn.Left, mConfigBtn.Top, mConfigBtn.Width, mConfigBtn.Height), GraphicsUnit.Pixel);
                IntPtr hdc = canvas.GetHdc();
                Rectangle dim = new Rectangle(0, 0, mConfigBtn.Width, mConfigBtn.Height);
                btnConfigImage.Draw(hdc, ref dim, IntPtr.Zero);
                canvas.ReleaseHdc(hdc);
                canvas.Dispose();
            }

            btnConfigDown = new Bitmap(mConfigBtn.Width, mConfigBtn.Height, PixelFormat.Format24bppRgb);
            using (Graphics canvas = Graphics.FromImage(btnConfigDown))
            {
                canvas.DrawImage(background, 0, 0, new Rectangle(mConfigBtn.Left, mConfigBtn.Top, mConfigBtn.Width, mConfigBtn.Height), GraphicsUnit.Pixel);
                IntPtr hdc = canvas.GetHdc();
                Rectangle dim = new Rectangle(0, 0, mConfigBtn.Width, mConfigBtn.Height);
                btnConfigDownImage.Draw(hdc, ref dim, IntPtr.Zero);
                canvas.ReleaseHdc(hdc);
                canvas.Dispose();
            }
            // The current pictures start as the portrait originals; GameForm_Resize replaces them
            // with turned copies when needed. orig_answer is still null until the first getAnswer.
            background = orig_background;
            message = orig_message;
            answer = orig_answer;

            // The ImageButtons switch between these up and down faces.
            mExitBtn.UpImage = btnExit;
            mExitBtn.DownImage = btnExitDown;
            mAboutBtn.UpImage = btnAbout;
            mAboutBtn.DownImage = btnAboutDown;

            mConfigBtn.UpImage = btnConfig;
            mConfigBtn.DownImage = btnConfigDown;
            GC.Collect();
        }

        /// <summary>
        /// Stops the sensor polling and clears the answer, with its unturned original, while the
        /// dialog is open. frmAboutShowing makes OnPaint skip drawing until it closes.
        /// </summary>
        private void mAboutBtn_Click(object sender, EventArgs e)
        {
            // Polling stops first so no shake can start an answer while the dialog is open.
            mTimer.Enabled = false;
            frmAboutShowing = true;
            answerInProgress = false;
            messageInProgress = false;
            // With alpha at 255, the repaint after the dialog shows the message at full strength
            // at once: OnPaint clamps alpha to 255, clears messageInProgress and resets alpha to
            // 0.
            alpha = 255;
            if (answer != null)
            {
                answer.Dispose();
                answer = null;
            }
            if (orig_answer != null)
            {
                orig_answer.Dispose();
                orig_answer = null;
            }
            // Lets pending messages run before the modal dialog takes over.
            Application.DoEvents();
            frmAbout frm = new frmAbout();
            frm.ShowDialog();
            frm.Dispose();
            frm = null;
            frmAboutShowing = false;
            messageInProgress = true;
            Invalidate();
            mTimer.Enabled = true;
        }

        /// <summary>
        /// Runs every 100 ms. It reads one acceleration sample, counts the ticks that look like
        /// shaking, and once the shaking has stopped for 300 ms after enough of it, starts an
        /// answer.
        /// </summary>
        private void mTimer_Tick(object sender, EventArgs e)
        {
            // No sensor reading while the message fades in, including the first fade at startup,
            // since messageInProgress starts true.
            if (messageInProgress) return;
            if (myGSensor != null)
            {
                try
                {
                    Sensors.GVector current = myGSensor.GetGVector();
                    isShaking = checkShake(lastAcceleration, current, 5);
                    if (isShaking) ShakeCount++;
                    // Over 100 shaking ticks (about 10 seconds), the count drops back to 5, so it
                    // stays bounded and still meets the threshold.
                    if (ShakeCount > 100) ShakeCount = 5;
                    // An answer starts only when all of these hold: this sample is calm, the last
                    // shake was over 300 ms ago, a shake was seen, at least 5 shaking ticks were
                    // counted, and no answer is fading. For example, 6 shaking ticks followed by 4
                    // calm ticks (400 ms) start one.
                    if (!isShaking && lastShake.AddMilliseconds(300) < DateTime.Now && wasShaken && ShakeCount >= 5 && !answerInProgress)
                    {
                        alpha = 0;
                        getAnswer();
                        ShakeCount = 0;
                        wasShaken = false;
                        isShaking = false;
                    }
                    else if (lastShake.AddMilliseconds(300) < DateTime.Now)
                    {
                        wasShaken = false;
                        ShakeCount = 0;
                    }
                    // Each tick compares against the sample from the tick before, so checkShake
                    // measures change over about 100 ms.
                    lastAcceleration = current;
                }
                catch { } // Problems with Device Manager on certain platforms
            }
        }

        /// <summary>
        /// A sample counts as a shake when at least two of the three axes change by more than the
        /// threshold between samples. For example, with a threshold of 5, changes of (6, 7, 1)
        /// count, while (9, 1, 1) does not. A match also sets wasShaken and stamps lastShake.
        /// </summary>
        bool checkShake(Sensors.GVector last, Sensors.GVector current, double threshold)
        {
            double x, y, z;

            x = Math.Abs(last.X - current.X);
            y = Math.Abs(last.Y - current.Y);
            z = Math.Abs(last.Z - current.Z);
            if ((x > threshold && y > threshold) || (x > threshold && z > threshold) || (y > threshold && z > threshold))
            {
                wasShaken = true;
                lastShake = DateTime.Now;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Each language button is centred within its half of the screen. For 240x320 with 72x36
        /// buttons: English x = (120 - 72) / 2 = 24, French x = 120 + 24 = 144, and both y = (320 -
        /// 36) / 2 = 142.
        /// </summary>
        public void CreateLanguageOptions()
        {
            btnEnglish.Size = new Size(144 / VGAMultiplier, 72 / VGAMultiplier);
            btnFrench.Size = new Size(144 / VGAMultiplier, 72 / VGAMultiplier);

            btnEnglish.Click += new EventHandler(btnEnglish_Click);
            btnFrench.Click += new EventHandler(btnFrench_Click);
            btnEnglish.Location = new Point((this.Width / 2 - btnEnglish.Width) / 2,
                                            (this.Height - btnEnglish.Height) / 2);
            btnFrench.Location = new Point(this.Width / 2 + (this.Width / 2 - btnFrench.Width) / 2,
                                            (this.Height - btnFrench.Height) / 2);
            // The same picture serves as both up and down face.
            btnEnglish.UpImage = Magic8Ball.Properties.Resources.English;
            btnEnglish.DownImage = Magic8Ball.Properties.Resources.English;
            btnFrench.UpImage = Magic8Ball.Properties.Resources.French;
            btnFrench.DownImage = Magic8Ball.Properties.Resources.French;
            this.Controls.Add(btnEnglish);
            this.Controls.Add(btnFrench);
            btnEnglish.Visible = false;
            btnFrench.Visible = false;
        }

        /// <summary>
        /// Disables Exit, About and sensor polling, and clears any partial shake, so no answer
        /// starts while a language is being picked.
        /// </summary>
        private void ShowLanguageMenu()
        {
            mExitBtn.Enabled = false;
            mAboutBtn.Enabled = false;
            mTimer.Enabled = false;
            wasShaken = false;
            ShakeCount = 0;
            btnEnglish.Visible = true;
            btnFrench.Visible = true;
        }

        /// <summary>
        /// Hides the menu, restores the buttons and polling, and saves the choice. The new strip is
        /// used from the next getAnswer on; the answer already shown is not redrawn.
        /// </summary>
        void btnFrench_Click(object sender, EventArgs e)
        {
            btnEnglish.Visible = false;
            btnFrench.Visible = false;
            mExitBtn.Enabled = true;
            mAboutBtn.Enabled = true;
            mTimer.Enabled = true;
            Settings.PutSetting("Language", "French");
            if (answerStrip != null) answerStrip.Dispose();
            // The old strip is disposed first, because only one strip is kept at a time.
            answerStrip = new Bitmap(Magic8Ball.Properties.Resources.Answers_French);
            alpha = 255;
        }

        /// <summary>
        /// Same steps as btnFrench_Click, with the English strip and setting.
        /// </summary>
        void btnEnglish_Click(object sender, EventArgs e)
        {
            btnEnglish.Visible = false;
            btnFrench.Visible = false;
            mExitBtn.Enabled = true;
            mAboutBtn.Enabled = true;
            mTimer.Enabled = true;
            Settings.PutSetting("Language", "English");
            if (answerStrip != null) answerStrip.Dispose();
            answerStrip = new Bitmap(Magic8Ball.Properties.Resources.Answers_English);
            alpha = 255;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets a 240x320 client size and hooks the activation and resize handlers. Any Resize
        /// raised here returns early, because no pictures exist yet.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = false;
            this.ClientSize = new Size(240, 320);
            this.Location = new Point(0, 0);
            this.Name = "GameForm";
            this.Text = "Magic8Ball";
            this.WindowState = FormWindowState.Maximized;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Deactivate += new EventHandler(GameForm_Deactivate);
            this.Activated += new EventHandler(GameForm_Activated);
            this.Resize += new EventHandler(GameForm_Resize);
            this.ResumeLayout(false);
        }

        private void mExitBtn_Click(object sender, System.EventArgs e)
        {
            // Setting alpha to 255 stops OnPaint from asking for further repaints while the form
            // closes.
            alpha = 255;
            this.Dispose();
            Application.Exit();
        }

        private void DisposeBackBuffer()
        {
            if (myBackBuffer != null)
            {
                myBackBuffer.Dispose();
                myBackBuffer = null;
            }
            if (myBackBufferGraphics != null)
            {
                myBackBufferGraphics.Dispose();
                myBackBufferGraphics = null;
            }
        }

        /// <summary>
        /// Makes a new back buffer only when there is none or the client size differs from it, for
        /// example after turning from 240x320 to 320x240.
        /// </summary>
        private void PrepareBackBuffer()
        {
            if ((myBackBuffer == null) || (myBackBuffer.Width != this.ClientRectangle.Width) || (myBackBuffer.Height != this.ClientRectangle.Height))
            {
                DisposeBackBuffer();


                myBackBuffer = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height, PixelFormat.Format24bppRgb);
                myBackBufferGraphics = Graphics.FromImage(myBackBuffer);
            }
        }
        /// <summary>
        /// Draws the background, the answer and the message into the back buffer, blits it to the
        /// screen, then advances the fade state. While alpha is below 255, it calls Invalidate
        /// again, so the paints themselves drive the animation.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Nothing is drawn while the About dialog is open; mAboutBtn_Click invalidates once it
            // closes.
            if (frmAboutShowing) return;
            PrepareBackBuffer();

            myBackBufferGraphics.Clear(this.BackColor);

            try
            {
                // draw the entire scene here
                myBackBufferGraphics.DrawImage(background, 0, 0);

                // Draw the ball
                if (answer != null)
                {
                    if (answerInProgress)
                    {
                        GraphicsAPI.DrawAlpha(myBackBufferGraphics, answer, alpha, answerArea.X, answerArea.Y);
                    }
                    else
                    {
                        GraphicsAPI.DrawAlpha(myBackBufferGraphics, answer, 255, answerArea.X, answerArea.Y);
                    }
                    // Each answer fade step adds 5, so starting from 0 it reaches 255 after 51
                    // paints.
                    alpha += 5;
                }
                // The message is drawn only when no answer is fading. When it is fading, it gains
                // 5 from the answer step and 20 here, so about 25 per paint, and is clamped to
                // 255.
                if ((message != null) && !answerInProgress)
                {
                    if (messageInProgress)
                    {
                        GraphicsAPI.DrawAlpha(myBackBufferGraphics, message, alpha, GameArea.X, GameArea.Y);
                    }
                    else
                    {
                        GraphicsAPI.DrawAlpha(myBackBufferGraphics, message, 255, GameArea.X, GameArea.Y);
                    }
                    // The sum is computed as an int before the comparison, so for example 240 + 20
                    // selects the clamp instead of wrapping the byte.
                    if (alpha + 20 < 255)
                    {
                        alpha += 20;
                    }
                    else
                    {
                        alpha = 255;
                    }
                }
                // blit to visible surface
                e.Graphics.DrawImage(myBackBuffer, 0, 0);

                // Now do state logic
                if (alpha < 255)
                {
                    Application.DoEvents();
                    Invalidate();
                }
                else
                {
                    // A finished answer fade starts the message fade from 0. A finished message
                    // fade clears messageInProgress, which lets mTimer_Tick read the sensor again.
                    if (answerInProgress)
                    {
                        alpha = 0;
                        answerInProgress = false;
                        messageInProgress = true;
                        Invalidate();
                    }
                    else if (messageInProgress)
                    {

                        messageInProgress = false;
                        alpha = 0;
                    }
                }
            }
            catch
            {
                // A failed draw just asks for another paint.
                Invalidate();
            }
        }

        /// <summary>
        /// Left empty because the back buffer covers the whole client area, so erasing first would
        /// only add a flash.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// Picks one of 20 square cells from the answer strip and draws it over the triangle into a
        /// new picture of strip height / VGAMultiplier on each side. It turns that picture for the
        /// current orientation, then starts the answer fade by invalidating.
        /// </summary>
        private void getAnswer()
        {
            messageInProgress = false;
            answerInProgress = true;
            // Seeded from the clock's ticks cast to int, so each answer uses a fresh seed.
            Random randomizer = new Random((int)DateTime.Now.Ticks);
            // Cells are square and laid side by side, so cell n starts at x = n * height. Next(0,
            // 20) gives 0 to 19; with a strip 122 pixels high, cell 3 starts at x 366.
            int leftcoord = answerStrip.Height * randomizer.Next(0, 20); // Random answer

            // A turned answer is a copy of its own, so it is released with the original.
            if ((answer != null) && (answer != orig_answer)) answer.Dispose();
            if (orig_answer != null)
            {
                orig_answer.Dispose();
                orig_answer = null;
            }
            ImageAttributes ImageAttr = new ImageAttributes();
            // Pixels of the key colour (255, 0, 255) in the strip are left out, so the triangle
            // shows through around the text.
            ImageAttr.SetColorKey(Color.FromArgb(255, 0, 255), Color.FromArgb(255, 0, 255));

            orig_answer = new Bitmap(answerStrip.Height / VGAMultiplier, answerStrip.Height / VGAMultiplier);
            Graphics graph = Graphics.FromImage(orig_answer);
            try
            {
                graph.DrawImage(answerTriangle, new Rectangle(0, 0, orig_answer.Width, orig_answer.Height),
                    new Rectangle(0, 0, answerTriangle.Width, answerTriangle.Height), GraphicsUnit.Pixel);
                // The chosen height-by-height cell is scaled down onto the same square as the
                // triangle.
                graph.DrawImage(answerStrip, new Rectangle(0, 0, orig_answer.Width, orig_answer.Height), leftcoord, 0, answerStrip.Height, answerStrip.Height, GraphicsUnit.Pixel, ImageAttr);
            }
            finally
            {
                if (graph != null)
                {
                    graph.Dispose();
                }
            }
            // The upright picture is used as is; otherwise a turned copy is kept in answer while
            // orig_answer holds the upright one.
            if (RotateAngle == 0)
            {
                answer = orig_answer;
            }
            else
            {
                answer = (Bitmap)Rotator.RotateImage(RotateAngle, orig_answer);
            }
            Application.DoEvents();
            this.Invalidate();
        }

        /// <summary>
        /// Runs on every resize and once from the constructor. It releases turned copies from the
        /// last call, recomputes the portrait GameArea, sets the angle and layout for
        /// SystemSettings.ScreenOrientation, then makes new turned copies unless the screen is
        /// upright.
        /// </summary>
        void GameForm_Resize(object sender, EventArgs e)
        {
            // This is called after a rotation, so things need to be moved/re-arranged
            if ((orig_background == null) || (orig_message == null)) return;

            // Every picture is set again below, so the turned copies of the last call are released.
            // The language buttons' pictures are never shared.
            if (background != orig_background) background.Dispose();
            if (message != orig_message) message.Dispose();
            if ((answer != null) && (answer != orig_answer)) answer.Dispose();
            if (mAboutBtn.UpImage != btnAbout) mAboutBtn.UpImage.Dispose();
            if (mAboutBtn.DownImage != btnAboutDown) mAboutBtn.DownImage.Dispose();
            if (mExitBtn.UpImage != btnExit) mExitBtn.UpImage.Dispose();
            if (mExitBtn.DownImage != btnExitDown) mExitBtn.DownImage.Dispose();
            if (mConfigBtn.UpImage != btnConfig) mConfigBtn.UpImage.Dispose();
            if (mConfigBtn.DownImage != btnConfigDown) mConfigBtn.DownImage.Dispose();
            btnEnglish.UpImage.Dispose();
            btnEnglish.DownImage.Dispose();
            btnFrench.UpImage.Dispose();
            btnFrench.DownImage.Dispose();

            // GameArea is always portrait-shaped, whatever the current form shape.
            if (this.Width > this.Height)
            {
                GameArea = new Rectangle(0, 0, Height, Width);
            }
            else
            {
                GameArea = new Rectangle(0, 0, Width, Height);
            }

            // Each case places the buttons along the edge that reads as the top for that angle.
            // Each also sets where the message and answer are drawn.
            switch (SystemSettings.ScreenOrientation)
            {
                case ScreenOrientation.Angle0:
                    RotateAngle = 0;
                    background = orig_background;
                    message = orig_message;
                    answer = orig_answer;

                    mExitBtn.UpImage = btnExit;
                    mExitBtn.DownImage = btnExitDown;
                    mAboutBtn.UpImage = btnAbout;
                    mAboutBtn.DownImage = btnAboutDown;
                    mConfigBtn.UpImage = btnConfig;
                    mConfigBtn.DownImage = btnConfigDown;
                    btnEnglish.UpImage = Magic8Ball.Properties.Resources.English;
                    btnEnglish.DownImage = Magic8Ball.Properties.Resources.English;
                    btnFrench.UpImage = Magic8Ball.Properties.Resources.French;
                    btnFrench.DownImage = Magic8Ball.Properties.Resources.French;

                    // Puts the message at the bottom edge. For 240x320 at a multiplier of 2, that
                    // is 320 - 75 = 245.
                    GameArea.Y = this.Height - orig_message.Height;
                    mAboutBtn.Location = new Point(0, 0);
                    mExitBtn.Location = new Point(this.Width - mExitBtn.Width, 0);
                    mConfigBtn.Location = new Point(80/VGAMultiplier, 0);
                    btnEnglish.Size = new Size(144/VGAMultiplier, 72/VGAMultiplier);
                    btnEnglish.Location = new Point((this.Width / 2 - btnEnglish.Width) / 2, 
                                                    (this.Height - btnEnglish.Height) / 2);
                    btnFrench.Size = new Size(144/VGAMultiplier, 72/VGAMultiplier);
                    btnFrench.Location = new Point(this.Width / 2 + (this.Width / 2 - btnFrench.Width) / 2, 
                                                    (this.Height - btnFrench.Height) / 2);
                    answerArea.X = portraitAnswerX;
                    answerArea.Y = portraitAnswerY;
                    break;
                case ScreenOrientation.Angle90:
                    RotateAngle = 90;
                    // At 90 degrees the buttons run down the right edge, and the language buttons
                    // stack vertically, one in each half of the height.
                    mAboutBtn.Location = new Point(this.Width - mAboutBtn.Width, 0);
                    mExitBtn.Location = new Point(this.Width - mExitBtn.Width, this.Height - mExitBtn.Width);
                    mConfigBtn.Location = new Point(this.Width - mConfigBtn.Width, 80/VGAMultiplier);
                    btnEnglish.Size = new Size(72/VGAMultiplier, 144/VGAMultiplier);
                    btnFrench.Size = new Size(72/VGAMultiplier, 144/VGAMultiplier);
                    btnEnglish.Location = new Point((this.Width - btnEnglish.Width) / 2,
                                                    (this.Height / 2 - btnEnglish.Height) / 2);
                    btnFrench.Location = new Point((this.Width - btnFrench.Width) / 2, 
                                                    this.Height/2 + (this.Height/2 - btnFrench.Height) / 2);
                    // Swapping the portrait coordinates moves the answer to match the turned
                    // background; for example (90, 130) becomes (130, 90). The Angle90 and
                    // Angle180 cases keep GameArea's X and Y at 0 for the message.
                    answerArea.X = portraitAnswerY;
                    answerArea.Y = portraitAnswerX;
                    break;
                case ScreenOrientation.Angle180:
                    RotateAngle = 180;
                    mAboutBtn.Location = new Point(this.Width - mAboutBtn.Width, this.Height - mAboutBtn.Height);
                    mExitBtn.Location = new Point(0, this.Height - mExitBtn.Width);
                    // At 180 degrees the top-row layout is mirrored to the bottom right, with
                    // Config 80 / VGAMultiplier further in from About. English and French also
                    // trade sides.
                    mConfigBtn.Location = new Point(this.Width - (mConfigBtn.Width+80 / VGAMultiplier), this.Height - mConfigBtn.Width);
                    btnFrench.Size = new Size(144/VGAMultiplier, 72/VGAMultiplier);
                    btnEnglish.Size = new Size(144/VGAMultiplier, 72/VGAMultiplier);
                    btnFrench.Location = new Point((this.Width / 2 - btnFrench.Width) / 2,
                                                    (this.Height - btnFrench.Height) / 2);
                    btnEnglish.Location = new Point(this.Width / 2 + (this.Width / 2 - btnEnglish.Width) / 2,
                                                    (this.Height - btnEnglish.Height) / 2);
                    answerArea.X = portraitAnswerX;
                    answerArea.Y = portraitAnswerY;
                    break;
                case ScreenOrientation.Angle270:
                    RotateAngle = 270;
                    // At 270 degrees the turned message band sits on the right edge, so its x is
                    // the form width minus the band height.
                    GameArea.X = this.Width - orig_message.Height;
                    mAboutBtn.Location = new Point(0, this.Height - mAboutBtn.Height);
                    mExitBtn.Location = new Point(0, 0);
                    mConfigBtn.Location = new Point(0, this.Height - (mAboutBtn.Height + 80/VGAMultiplier));
                    btnEnglish.Size = new Size(72/VGAMultiplier, 144/VGAMultiplier);
                    btnFrench.Size = new Size(72/VGAMultiplier, 144/VGAMultiplier);
                    btnFrench.Location = new Point((this.Width - btnFrench.Width) / 2,
                                                    (this.Height / 2 - btnFrench.Height) / 2);
                    btnEnglish.Location = new Point((this.Width - btnEnglish.Width) / 2,
                                                    this.Height / 2 + (this.Height / 2 - btnEnglish.Height) / 2);
                    answerArea.X = portraitAnswerY;
                    answerArea.Y = portraitAnswerX;
                    break;
            }

            // Only rotate pictures when it has truly rotated
            if (prevAngle != RotateAngle)
            {
                mAboutBtn.DownImage = (Bitmap)Rotator.RotateImage(RotateAngle, btnAboutDown);
                mAboutBtn.UpImage = (Bitmap)Rotator.RotateImage(RotateAngle, btnAbout);
                mExitBtn.DownImage = (Bitmap)Rotator.RotateImage(RotateAngle, btnExitDown);
                mExitBtn.UpImage = (Bitmap)Rotator.RotateImage(RotateAngle, btnExit);
                mConfigBtn.UpImage = (Bitmap)Rotator.RotateImage(RotateAngle, btnConfig);
                mConfigBtn.DownImage = (Bitmap)Rotator.RotateImage(RotateAngle, btnConfigDown);
                
                btnEnglish.UpImage = (Bitmap)Rotator.RotateImage(RotateAngle, Magic8Ball.Properties.Resources.English);
                btnEnglish.DownImage = (Bitmap)Rotator.RotateImage(RotateAngle, Magic8Ball.Properties.Resources.English);
                btnFrench.UpImage = (Bitmap)Rotator.RotateImage(RotateAngle, Magic8Ball.Properties.Resources.French);
                btnFrench.DownImage = (Bitmap)Rotator.RotateImage(RotateAngle, Magic8Ball.Properties.Resources.French);

                background = (Bitmap)Rotator.RotateImage(RotateAngle, orig_background);
                message = (Bitmap)Rotator.RotateImage(RotateAngle, orig_message);
                if (orig_answer != null)
                {
                    answer = (Bitmap)Rotator.RotateImage(RotateAngle, orig_answer);
                }
            }
        }

        /// <summary>
        /// Stops both timers, ends any fade, and releases the sensor while the form is inactive.
        /// </summary>
        void GameForm_Deactivate(object sender, EventArgs e)
        {
            mTimer.Enabled = false;
            mResetTimer.Enabled = false;
            alpha = 255;
            // Dereference 
            if (myGSensor != null) myGSensor.Dispose();
            myGSensor = null;
        }

        /// <summary>
        /// Repeats the key send, recreates the sensor if it was released (a failure leaves it null
        /// as in the constructor), and restarts both timers.
        /// </summary>
        void GameForm_Activated(object sender, EventArgs e)
        {
            SystemCalls.SendKey(252);
            // Create sensor object here
            if (myGSensor == null)
            {
                try
                {
                    myGSensor = Sensors.GSensorFactory.CreateGSensor();
                }
                catch (Exception)
                {
                }
            }
            mTimer.Enabled = true;
            mResetTimer.Enabled = true;
        }
	}
}
