using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;

namespace ImageButton
{
    /// <summary>
    /// A simple slider control with two images.
    /// </summary>
    public class ImageSlider : System.Windows.Forms.Control
    {
        #region Components and Private Vars
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private int m_MaxValue = 10;
        /// <summary>
        /// Always kept equal to MaxValue + 1 by the MaxValue setter; it is the top of the span used
        /// to work out pointsPerChange.
        /// </summary>
        private int m_intMax = 11;
        private int m_MinValue = 1;
        private int m_CurrentValue = 1;
        Point lastCursorCoordinates = new Point(0, 0);
        private System.Drawing.Bitmap myBackBuffer;
        private System.Drawing.Graphics myBackBufferGraphics;

        /// <summary>
        /// The ValueChanged delegate.
        /// </summary>
        /// <param name="value">The current slider value</param>
        public delegate void _ValueChanged(int value);
        /// <summary>
        /// The ValueChanged event.  This is fired on a MouseMove event for the control.
        /// Actually what happens is that the currentValue for the control is tested each time the MouseMove
        /// event is called.  If the beginning value of current value is not the same, the CurrentValue is
        /// subscribed to and is fired with the new slider value.
        /// </summary>
        public event _ValueChanged ValueChanged;
        Image m_Image_BG;
        Image m_Image_Slider;
        Image m_Image_SliderDown;
        #endregion
        /// <summary>
        /// The Background image for the control.
        /// </summary>
        public System.Drawing.Image Background
        {
            get { return m_Image_BG; }
            set
            {
                m_Image_BG = value;
                doUpdate();
            }
        }
        /// <summary>
        /// The slider image used when the mouse is up.
        /// </summary>
        public System.Drawing.Image Slider
        {
            get { return m_Image_Slider; }
            set
            {
                m_Image_Slider = value;
                doUpdate();
            }
        }
        /// <summary>
        /// The slider image used when the mouse is down.
        /// </summary>
        public System.Drawing.Image SliderMouseDown
        {
            get { return m_Image_SliderDown; }
            set
            {
                m_Image_SliderDown = value;
                doUpdate();
            }
        }
        /// <summary>
        /// The maximum value for the slider.  Default 10.  Cannot be less than MinValue.
        /// </summary>
        public int MaxValue
        {
            get { return m_MaxValue; }
            set
            {
                // A maximum below MinValue is not rejected. It falls back to the default 10, with
                // m_intMax set to 11.
                if (value < MinValue)
                {
                    m_MaxValue = 10;
                    m_intMax = 11;
                }
                else
                {
                    m_MaxValue = value;
                    m_intMax = m_MaxValue + 1;
                }
                doUpdate();
            }
        }
        /// <summary>
        /// The minimum value for the slider.  Default 1.  Cannot be greater than MaxValue.
        /// </summary>
        public int MinValue
        {
            get { return m_MinValue; }
            set
            {
                // A minimum above MaxValue falls back to the default 1.
                if (value > MaxValue)
                {
                    m_MinValue = 1;
                }
                else
                {
                    m_MinValue = value;
                }
                // Offset used to turn pixel steps into values: the minimum itself, so MinValue 1
                // gives 1, and MinValue -5 gives -5.
                toZero = MinValue;
                // Every change of the minimum also moves the current value to the new minimum.
                CurrentValue = MinValue;
                doUpdate();
            }
        }
        int toZero;
        int pointsPerChange;
        /// <summary>
        /// The current value for the slider.  Returns an integer.
        /// </summary>
        public int CurrentValue
        {
            get
            {
                // Reads are clamped, because the mouse drag can store a value outside the range.
                return checkCurrentValue(m_CurrentValue);
            }
            set
            {
                if (value > MaxValue)
                {
                    m_CurrentValue = MaxValue;
                }
                else if (value < MinValue)
                {
                    m_CurrentValue = MinValue;
                }
                else
                    m_CurrentValue = value;
                doUpdate();
            }
        }
        /// <summary>
        /// An internal method to check the current value of the slider.
        /// </summary>
        /// <param name="somevalue">CurrentValue</param>
        /// <returns>The new m_CurrentValue</returns>
        private int checkCurrentValue(int somevalue)
        {
            if (somevalue >= MaxValue)
            {
                return MaxValue;
            }
            else if (somevalue <= MinValue)
            {
                return MinValue;
            }
            return somevalue;
        }
        private void doUpdate()
        {
            if (CurrentValue > MaxValue)
            {
                CurrentValue = MaxValue;
            }
            else if (CurrentValue < MinValue)
            {
                CurrentValue = MinValue;
            }
            if (m_Image_Slider != null)
            {
                // Width of one value step in pixels. The halving is integer division and the rest
                // is done in double before rounding up. Width 180, slider image 18 wide and range
                // 1..10 give (180 - 9) / (11 - 1) = 17.1, which rounds up to 18.
                pointsPerChange = (int)Math.Ceiling((double)(Width - m_Image_Slider.Width / 2) / (m_intMax - toZero));
                if (m_CurrentValue == MinValue)
                {
                    // The thumb is a square Height wide, so the minimum pins it to the left edge
                    // and the maximum to Width - Height.
                    lastCursorCoordinates.X = 0;
                }
                else if (m_CurrentValue == MaxValue)
                {
                    lastCursorCoordinates.X = Width - Height;
                }
                else
                {
                    // With 18 points per step, value 5 and offset 1, this gives 9 + 18 * 4 = 81.
                    lastCursorCoordinates.X = (pointsPerChange / 2) + (pointsPerChange * (m_CurrentValue - toZero));
                }            
            }
            Invalidate();
        }
        #region BackBuffer Stuffs
        /// <summary>
        /// Dispose of the back buffer graphic
        /// </summary>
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
        /// Create a new BackBuffer
        /// </summary>
        private void PrepareBackBuffer()
        {
            if (myBackBuffer == null || myBackBuffer.Width != ClientRectangle.Width || myBackBuffer.Height != ClientRectangle.Height)
            {
                DisposeBackBuffer();
                myBackBuffer = new Bitmap(ClientRectangle.Width, ClientRectangle.Height, PixelFormat.Format24bppRgb);
                myBackBufferGraphics = System.Drawing.Graphics.FromImage(myBackBuffer);
            }
        }
        #endregion
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            if (Capture && ClientRectangle.Contains(lastCursorCoordinates))
            {
                DrawControl(e.Graphics, true);
            }
            else
                DrawControl(e.Graphics, false);
        }
        /// <summary>
        /// The back buffer covers every pixel, so the background is never erased first.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Do nothing 
        }
        /// <summary>
        /// Slider Constructor
        /// </summary>
        public ImageSlider()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing) DisposeBackBuffer();
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ImageSlider
            // 
            this.Name = "ImageSlider";
            this.Size = new System.Drawing.Size(180, 18);
            this.ResumeLayout(false);
        }
        private void DrawControl(bool pressed)
        {
            System.Drawing.Graphics g = this.CreateGraphics();
            DrawControl(g, pressed);
            g.Dispose();
        }
        private void DrawControl(System.Drawing.Graphics g, bool pressed)
        {

            PrepareBackBuffer();

            // The buffer is 24-bit with no alpha, so magenta-keyed pixels end up showing this
            // black.
            myBackBufferGraphics.Clear(Color.Black);

            System.Drawing.Image img = null;
            System.Drawing.Image slider = null;
            if (m_Image_BG != null)
            {
                img = m_Image_BG;
            }
            if (m_Image_Slider != null && !pressed)
            {
                slider = m_Image_Slider;
            }
            if (m_Image_SliderDown != null)
            {
                if (pressed)
                {
                    slider = m_Image_SliderDown;
                }
            }

            System.Drawing.Imaging.ImageAttributes ia = new System.Drawing.Imaging.ImageAttributes();
            Color pinky = Color.FromArgb(255, 0, 255);
            // Low and high key are the same color, so only exact (255, 0, 255) pixels become
            // transparent.
            ia.SetColorKey(pinky, pinky);
            if (img != null)
            {
                myBackBufferGraphics.DrawImage(img,
                    new Rectangle(0, 0, Width, Height),
                    0, 0, img.Width, img.Height, GraphicsUnit.Pixel, ia);
            }
            if (slider != null)
            {
                int left = lastCursorCoordinates.X;
                // Keeps the square thumb inside the control. This matters because the drag stores
                // the raw mouse X, which may lie outside it.
                if (left >= Width - Height)
                {
                    left = Width - Height;
                }
                else if (left <= 0)
                {
                    left = 0;
                }
                // The thumb image is scaled to a Height by Height square, whatever its own size.
                myBackBufferGraphics.DrawImage(slider,
                    new Rectangle(left, 0, Height, Height),
                    0, 0, slider.Width, slider.Height, GraphicsUnit.Pixel, ia);
            }
            ia.Dispose();

            g.DrawImage(this.myBackBuffer, 0, 0);

        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (Capture)
            {
                Point pt = new Point(e.X, e.Y);

                // Drags are followed up to one slider-image width beyond either edge. Points
                // farther out are ignored.
                if (m_Image_Slider != null && e.X < Width + m_Image_Slider.Width && e.X > -m_Image_Slider.Width)
                {
                    lastCursorCoordinates = pt;
                    Invalidate();
                    // Value under the pointer. With 18 points per step and offset 1, X 40 gives
                    // floor(2.22) + 1 = 3. The stored value is not clamped here. The event receives
                    // the clamped CurrentValue.
                    int newValue = (int)Math.Floor((double)e.X / pointsPerChange) + toZero;
                    if (newValue != m_CurrentValue)
                    {
                        m_CurrentValue = newValue;
                        if (ValueChanged != null)
                        {
                            ValueChanged(CurrentValue);
                        }
                    }
                }                    
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Capture keeps mouse moves coming while the pointer is dragged outside the
                // control.
                Capture = true;
                Focus();
                // Draws the pressed thumb right away instead of waiting for the next paint.
                DrawControl(true);
            }
            base.OnMouseDown(e);
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Any button's release ends the drag.
            Capture = false;
            DrawControl(false);
            base.OnMouseUp(e);
        }
        protected override void OnResize(System.EventArgs e)
        {
            // The step width and thumb position depend on Width, so they are worked out again on
            // resize.
            doUpdate();
            base.OnResize(e);
        }
    }
}
