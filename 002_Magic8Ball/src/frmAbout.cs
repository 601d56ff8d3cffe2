/*
 * Shows a full-screen about page on a Windows CE device. The constructor scales the About resource
 * into a bitmap and adds an image close button. OnResize reads the screen orientation, picks a
 * rotation angle and re-lays out the button, and OnPaint draws the bitmap turned by that angle.
 * OnResize sets RotateAngle before the paint that reads it, and its closing Invalidate triggers
 * that paint. Clicking the button closes the form, and Dispose releases the bitmap and the
 * button's current pictures.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using ImageControls;

namespace Magic8Ball
{
	/// <summary>
	/// Summary description for frmAbout.
	/// </summary>
	public class frmAbout : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private ImageButton mCloseBtn = new ImageButton();

		public frmAbout()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			mCloseBtn.UpImage =  Magic8Ball.Properties.Resources.btnAboutClose;
			mCloseBtn.DownImage = Magic8Ball.Properties.Resources.btnAboutClose_Down;
			mCloseBtn.Click += new EventHandler(mCloseBtn_Click);

			// Sizes shrink by GameForm.VGAMultiplier with integer division; with a multiplier of 2
			// the button is 62 by 29 and sits centered on the bottom edge.
			mCloseBtn.Size = new Size(125/GameForm.VGAMultiplier,58/GameForm.VGAMultiplier);
			mCloseBtn.Location = new Point((Width - mCloseBtn.Width)/2, Height - mCloseBtn.Height);
			this.Controls.Add(mCloseBtn);

			// About is the resource picture scaled once onto a black 480 by 640 canvas divided by
			// the same multiplier, so OnPaint draws it without rescaling on each paint.
			About = new Bitmap(480/GameForm.VGAMultiplier, 640/GameForm.VGAMultiplier);
			Graphics g = Graphics.FromImage(About);
			g.Clear(Color.Black);
			g.DrawImage
				( Magic8Ball.Properties.Resources.About
				, new Rectangle(0, 0, About.Width, About.Height)
				, new Rectangle(0, 0
				, Magic8Ball.Properties.Resources.About.Width
				, Magic8Ball.Properties.Resources.About.Height)
				, GraphicsUnit.Pixel);
			g.Dispose();

			WindowState = FormWindowState.Maximized;
		}

		private void mCloseBtn_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// Releases the scaled bitmap and whatever pictures the button holds now, which
				// after a rotation are the copies made in OnResize.
				About.Dispose();
				mCloseBtn.UpImage.Dispose();
				mCloseBtn.DownImage.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// frmAbout
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = false;
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(480, 640);
			this.Location = new System.Drawing.Point(0, 0);
			this.Name = "frmAbout";
			this.Text = "frmAbout";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmAbout_Closing);
			this.ResumeLayout(false);

		}
		#endregion

		private System.Drawing.Bitmap About;
		private int RotateAngle;

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(Color.Black);

			switch (RotateAngle)
			{
				case 0:
					// The upright case centers horizontally against GameForm.GameArea's width
					// rather than the form's, at the top edge.
					e.Graphics.DrawImage(About, (GameForm.GameArea.Width - About.Width)/2, 0);
					break;
				case 90:
					// Each rotated case builds a new image on every paint and disposes it when the
					// using block ends. The offsets treat it as having About's width and height
					// swapped for 90 and 270, so here it hugs the right edge, centered vertically.
					using (Image rotated = Rotator.RotateImage(RotateAngle, About))
					{
						e.Graphics.DrawImage(rotated
							, Width - About.Height
							, (Height - About.Width)/2);
					}
					break;
				case 180:
					using (Image rotated = Rotator.RotateImage(RotateAngle, About))
					{
						e.Graphics.DrawImage(rotated
							, (Width - About.Width)/2
							, Height - About.Height);
					}
					break;
				case 270:
					using (Image rotated = Rotator.RotateImage(RotateAngle, About))
					{
						e.Graphics.DrawImage(rotated
							, 0
							, (Height - About.Width)/2);
					}
					break;
				// Any other angle leaves only the black fill.
				default:
					break;
			}
		}

		/// <summary>
		/// Left empty so no default background erase happens; OnPaint clears to black itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnResize(System.EventArgs e)
		{
			// The previous pictures are kept so they can be released once replaced.
			Image oldUp = mCloseBtn.UpImage;
			Image oldDown = mCloseBtn.DownImage;
			switch(Microsoft.WindowsCE.Forms.SystemSettings.ScreenOrientation)
			{
				case Microsoft.WindowsCE.Forms.ScreenOrientation.Angle0:
					RotateAngle = 0;
					mCloseBtn.UpImage =  Magic8Ball.Properties.Resources.btnAboutClose;
					mCloseBtn.DownImage = Magic8Ball.Properties.Resources.btnAboutClose_Down;
					mCloseBtn.Size = new Size(125/GameForm.VGAMultiplier,58/GameForm.VGAMultiplier);
					mCloseBtn.Location = new Point((Width - mCloseBtn.Width)/2, Height - mCloseBtn.Height);
					break;
				// Each rotated case puts the button at the edge where the rotated picture's bottom
				// lands, swapping width and height for 90 and 270. That is the left middle here,
				// top center for 180 and right middle for 270.
				case Microsoft.WindowsCE.Forms.ScreenOrientation.Angle90:
					RotateAngle = 90;
					mCloseBtn.UpImage =  Rotator.RotateImage(RotateAngle, Magic8Ball.Properties.Resources.btnAboutClose);
					mCloseBtn.DownImage = Rotator.RotateImage(RotateAngle, Magic8Ball.Properties.Resources.btnAboutClose_Down);
					mCloseBtn.Size = new Size(58/GameForm.VGAMultiplier,125/GameForm.VGAMultiplier);
					mCloseBtn.Location = new Point(0, (Height - mCloseBtn.Height)/2);
					break;
				case Microsoft.WindowsCE.Forms.ScreenOrientation.Angle180:
					RotateAngle = 180;
					mCloseBtn.UpImage =  Rotator.RotateImage(RotateAngle, Magic8Ball.Properties.Resources.btnAboutClose);
					mCloseBtn.DownImage = Rotator.RotateImage(RotateAngle, Magic8Ball.Properties.Resources.btnAboutClose_Down);
					mCloseBtn.Size = new Size(125/GameForm.VGAMultiplier,58/GameForm.VGAMultiplier);
					mCloseBtn.Location = new Point((Width - mCloseBtn.Width)/2, 0);
					break;
				case Microsoft.WindowsCE.Forms.ScreenOrientation.Angle270:
					RotateAngle = 270;
					mCloseBtn.UpImage =  Rotator.RotateImage(RotateAngle, Magic8Ball.Properties.Resources.btnAboutClose);
					mCloseBtn.DownImage = Rotator.RotateImage(RotateAngle, Magic8Ball.Properties.Resources.btnAboutClose_Down);
					mCloseBtn.Size = new Size(58/GameForm.VGAMultiplier,125/GameForm.VGAMultiplier);
					mCloseBtn.Location = new Point(Width - mCloseBtn.Width, (Height - mCloseBtn.Height)/2);
					break;
			}
			// Pictures that were replaced are released; they are never shared.
			if ((oldUp != null) && (oldUp != mCloseBtn.UpImage)) oldUp.Dispose();
			if ((oldDown != null) && (oldDown != mCloseBtn.DownImage)) oldDown.Dispose();

			// Forces a repaint so OnPaint uses the new RotateAngle.
			Invalidate();
		}

		private void frmAbout_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Requests a full garbage collection as the form closes.
			System.GC.Collect();
		}
	}
}
