/*
 * Draws a button from two images and swaps them while the left mouse button is held. Every draw
 * goes through a private 24-bit back buffer sized to the client area. The buffer is cleared to
 * black, the chosen image is stretched over it with one color keyed out, and the result is copied
 * to the screen in one call. While the mouse is captured, the last cursor point decides whether a
 * paint shows the pressed image. Mouse moves repaint only when the pointer crosses the control's
 * edge, and mouse down and up draw at once instead of waiting for a paint.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;

namespace ImageControls
{
    public class ImageButton : UserControl
    {
        #region Components and vars
        private Image m_Up_Image;
        private Image m_Down_Image;
        private System.Drawing.Bitmap myBackBuffer;
        private System.Drawing.Graphics myBackBufferGraphics;
        /// <summary>
        /// Last pointer position seen while the mouse is captured. OnPaint shows the pressed image
        /// only when this point lies inside the client area. It starts at (0,0).
        /// </summary>
        private Point lastCursorCoordinates;
        private System.ComponentModel.IContainer components = null;
        #endregion
        /// <summary>
        /// The image displayed when the mouse is up.
        /// </summary>
        public System.Drawing.Image UpImage { get { return m_Up_Image; } set { m_Up_Image = value; Invalidate(); } }
        /// <summary>
        /// The image displayed when the mouse is down.
        /// </summary>
        public System.Drawing.Image DownImage { get { return m_Down_Image; } set { m_Down_Image = value; Invalidate(); } }
        /// <summary>
        /// Initialize the button control.
        /// </summary>
        public ImageButton()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }
        protected override void OnResize(System.EventArgs e)
        {
            // Rebuilds the back buffer when the size has changed, so the next draw does not reuse
            // a bitmap of the old size.
            PrepareBackBuffer();
            base.OnResize(e);
        }
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (Capture)
            {
                Point pt = new Point(e.X, e.Y);
                // Repaints only when the pointer moves from inside to outside or back. For
                // example, dragging from (10,10) to (200,10) on a 150-wide button switches to the
                // up image, while moves that stay on one side cause no repaint.
                if (ClientRectangle.Contains(pt) != ClientRectangle.Contains(lastCursorCoordinates))
                {
                    Invalidate();
                }
                lastCursorCoordinates = pt;
            }
            base.OnMouseMove(e);
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Capture keeps mouse moves and the mouse up coming to this control after the
                // pointer leaves it, and the inside/outside test in OnMouseMove depends on this.
                Capture = true;
                Focus();
                DrawButton(true);
            }
            base.OnMouseDown(e);
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Runs for any button's release, and the button is redrawn in the up state at once.
            Capture = false;
            DrawButton(false);
            base.OnMouseUp(e);
        }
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
            if (myBackBuffer == null ||
                myBackBuffer.Width != ClientRectangle.Width ||
                myBackBuffer.Height != ClientRectangle.Height)
            {
                DisposeBackBuffer();
                // Math.Max keeps each dimension at least 1 because a Bitmap cannot have a zero
                // width or height, for example while the control is sized 0x0.
                myBackBuffer = new Bitmap(Math.Max(1, ClientRectangle.Width), Math.Max(1, ClientRectangle.Height), PixelFormat.Format24bppRgb);
                myBackBufferGraphics = System.Drawing.Graphics.FromImage(myBackBuffer);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (Capture && ClientRectangle.Contains(lastCursorCoordinates))
            {
                DrawButton(e.Graphics, true);
            }
            else
                DrawButton(e.Graphics, false);
        }
        private void DrawButton(bool pressed)
        {
            // Draws straight to the screen outside a paint cycle, but only while the control is
            // not disposed. The Graphics it creates is disposed right after.
            if (!IsDisposed)
            {
                System.Drawing.Graphics g = this.CreateGraphics();
                DrawButton(g, pressed);
                g.Dispose();
            }
        }
        private void DrawButton(System.Drawing.Graphics g, bool pressed)
        {

            PrepareBackBuffer();

            this.myBackBufferGraphics.Clear(Color.Black);

            System.Drawing.Image img = null;

            // A press uses DownImage, otherwise UpImage is used. If the button is pressed and no
            // DownImage is set, img stays null and only the black-cleared buffer is shown.
            if (m_Up_Image != null && !pressed)
            {
                img = m_Up_Image;
            }
            
            if (m_Down_Image != null)
            {
                if (pressed)
                {
                    img = m_Down_Image;
                }
            }

            if (img != null)
            {
                // Prepare ImageAttributes
                System.Drawing.Imaging.ImageAttributes ia = new System.Drawing.Imaging.ImageAttributes();
                // Pixels of exactly RGB 255,0,255 are keyed out, so those areas show the black
                // fill beneath.
                Color pinky = Color.FromArgb(255, 0, 255);
                ia.SetColorKey(pinky, pinky);

                // The whole source image is stretched to Width x Height, so a 50x20 image on a
                // 150x50 button is scaled by 3 horizontally and 2.5 vertically.
                this.myBackBufferGraphics.DrawImage(img,
                    new Rectangle(0, 0, Width, Height),
                    0, 0, img.Width, img.Height, GraphicsUnit.Pixel, ia);
                ia.Dispose();
            }
            g.DrawImage(this.myBackBuffer, 0, 0);
            
        }
        /// <summary>
        /// Background erase is skipped because every draw covers the whole client area with the
        /// back buffer.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Do nothing 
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
            // The back buffer is freed only on the disposing path, after the component container.
            if (disposing) DisposeBackBuffer();
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ImageButton
            // 
            this.Size = new System.Drawing.Size(150, 50);
            this.Text = "ImageButton";
            this.ResumeLayout(false);

        }
    }
}
