/*
 * Shows a toggle drawn from three images: one for unchecked, one for checked and one while the
 * left mouse button is held. Each mouse release flips Checked, whose setter invalidates and raises
 * CheckedChanged, and then the control is redrawn unpressed. Drawing uses a 24-bit back buffer
 * sized to the client area. The buffer is cleared to black, the chosen image is stretched over it
 * with one color keyed out, and the result is copied to the screen in one call. While the mouse is
 * captured, the last pointer point decides in OnPaint whether the pressed image shows, and moves
 * repaint only when the pointer crosses the control's edge.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;

namespace ImageControls
{
    public class ImageCheckBox : UserControl
    {
        #region Components and Private Vars
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Backing state for Checked, which is false until it is set.
        /// </summary>
        private bool m_Checked;
        /// <summary>
        /// Handlers receive this control and the checked state that was just stored.
        /// </summary>
        public delegate void _CheckChanged(object sender, bool Checked);
        public event _CheckChanged CheckedChanged;
        private Image m_Image_Unchecked;
        private Image m_Image_Checked;
        private Image m_Image_Down;
        private System.Drawing.Bitmap myBackBuffer;
        private System.Drawing.Graphics myBackBufferGraphics;
        /// <summary>
        /// Pointer position recorded while captured, starting at (0,0). OnPaint reads it to decide
        /// on the pressed image.
        /// </summary>
        private Point lastCursorCoordinates;
        #endregion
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
            // ImageCheckBox
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ImageCheckBox";
            this.Size = new System.Drawing.Size(30, 30);
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Has the control been checked?  Can be set in designer in properties.
        /// </summary>
        public bool Checked
        {
            get
            {
                return m_Checked;
            }
            set
            {
                // Every assignment raises CheckedChanged, even when the value does not change.
                m_Checked = value;
                Invalidate(); // we need to paint
                // fire checked event
                if (CheckedChanged != null)
                {
                    // Raised synchronously inside the setter. On a mouse release, handlers
                    // therefore run before OnMouseUp redraws the control.
                    CheckedChanged(this, this.Checked);
                }
            }
        }
        /// <summary>
        /// The background graphic.  When the control has not been checked, this image is used.
        /// </summary>
        public Image ImageUnchecked
        {
            get
            {
                return m_Image_Unchecked;
            }
            set
            {
                m_Image_Unchecked = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Background graphic when this control is checked.
        /// </summary>
        public Image ImageChecked
        {
            get
            {
                return m_Image_Checked;
            }
            set
            {
                m_Image_Checked = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Background image in the event of a mouse down on the control.
        /// </summary>
        public Image ImageMouseDown
        {
            get
            {
                return m_Image_Down;
            }
            set
            {
                m_Image_Down = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Default constructor for CheckBox Control.
        /// </summary>
        public ImageCheckBox()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }
        protected override void OnResize(System.EventArgs e)
        {
            // Rebuilds the back buffer when the size has changed, so draws never reuse a bitmap of
            // the old size.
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
            // The pressed image shows only while capture is held and the last pointer point is
            // inside. Dragging outside shows the checked or unchecked image instead.
            if (Capture && ClientRectangle.Contains(lastCursorCoordinates))
            {
                DrawControl(e.Graphics, true);
            }
            else
                DrawControl(e.Graphics, false);
        }
        /// <summary>
        /// Background erase is skipped because every draw covers the whole client area with the
        /// back buffer.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Do nothing 
        }
        private void DrawControl(bool pressed)
        {
            // Draws outside a paint cycle, and the Graphics from CreateGraphics is disposed after
            // use.
            System.Drawing.Graphics g = this.CreateGraphics();
            DrawControl(g, pressed);
            g.Dispose();
        }
        private void DrawControl(System.Drawing.Graphics g, bool pressed)
        {

            PrepareBackBuffer();

            this.myBackBufferGraphics.Clear(Color.Black);

            System.Drawing.Image img = null;

            // A press uses ImageMouseDown. Otherwise Checked chooses between ImageChecked and
            // ImageUnchecked. If the image for the current state is null, img stays null and only
            // black is shown, for example when pressed with no ImageMouseDown set.
            if (m_Image_Unchecked != null && !pressed && !this.Checked)
            {
                img = m_Image_Unchecked;
            }
            if (m_Image_Checked != null && !pressed && this.Checked)
            {
                img = m_Image_Checked;
            }
            if (m_Image_Down != null)
            {
                if (pressed)
                {
                    img = m_Image_Down;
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

                // The whole source image is stretched to Width x Height, so a 15x15 image on the
                // default 30x30 control is drawn at twice its size.
                this.myBackBufferGraphics.DrawImage(img,
                    new Rectangle(0, 0, Width, Height),
                    0, 0, img.Width, img.Height, GraphicsUnit.Pixel, ia);
                ia.Dispose();
            }
            g.DrawImage(this.myBackBuffer, 0, 0);

        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (Capture)
            {
                Point pt = new Point(e.X, e.Y);
                // Repaints only when the pointer moves between inside and outside, for example
                // from (10,10) to (40,10) on a 30-wide control. Moves that stay on one side cause
                // no repaint.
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
                // Capture keeps mouse moves and the release coming to this control after the
                // pointer leaves it, and the crossing test in OnMouseMove depends on this.
                Capture = true;
                Focus();
                DrawControl(true);
            }
            base.OnMouseDown(e);
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            Capture = false;
            // Toggles on every release, whatever the button and wherever the pointer is. The
            // setter invalidates and raises CheckedChanged before the immediate redraw below.
            Checked = !Checked;
            DrawControl(false);
            base.OnMouseUp(e);
        }
    }
}
