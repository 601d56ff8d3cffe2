/*
 * Builds a small demo window entirely in code that shows the three image controls together. Each
 * control gets solid-colour pictures made by Fill in place of image files. Every event the
 * controls raise writes into one shared label, so their behaviour can be watched by hand. Main
 * wires up all the controls before it starts the form's message loop, which runs until the window
 * is closed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ImageControlsExample
{
    /// <summary>
    /// One ImageButton, one ImageCheckBox and one ImageSlider, with pictures filled in code; the
    /// label shows what each event reports.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Makes a new bitmap of the given size in one colour. The Graphics used for painting is
        /// disposed before the bitmap is returned, so the bitmap can be handed straight to a
        /// control.
        /// </summary>
        static Bitmap Fill(Color color, int width, int height)
        {
            Bitmap picture = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(picture))
            {
                g.Clear(color);
            }
            return picture;
        }

        static void Main()
        {
            Form form = new Form() { Text = "ImageControls", ClientSize = new Size(220, 200) };
            Label label = new Label() { Location = new Point(10, 160), Size = new Size(200, 30), Text = "Click, check or drag" };

            ImageControls.ImageButton button = new ImageControls.ImageButton() { Location = new Point(10, 10), Size = new Size(100, 40) };
            button.UpImage = Fill(Color.SteelBlue, 100, 40);
            button.DownImage = Fill(Color.Navy, 100, 40);
            button.Click += delegate { label.Text = "ImageButton: Click"; };

            // The check box has three pictures: one for unchecked, one for checked, and
            // ImageMouseDown for while a button is held down on it.
            ImageControls.ImageCheckBox checkBox = new ImageControls.ImageCheckBox() { Location = new Point(10, 60), Size = new Size(40, 40) };
            checkBox.ImageUnchecked = Fill(Color.Gray, 40, 40);
            checkBox.ImageChecked = Fill(Color.ForestGreen, 40, 40);
            checkBox.ImageMouseDown = Fill(Color.Gold, 40, 40);
            checkBox.CheckedChanged += delegate(object sender, bool isChecked) { label.Text = "ImageCheckBox: Checked = " + isChecked; };

            // The slider type lives in the ImageButton namespace, while the other two controls are
            // in ImageControls. The background is the track, Slider is the thumb, and
            // SliderMouseDown is the thumb while it is held.
            ImageButton.ImageSlider slider = new ImageButton.ImageSlider() { Location = new Point(10, 115) };
            slider.Background = Fill(Color.DimGray, 180, 18);
            slider.Slider = Fill(Color.Orange, 18, 18);
            slider.SliderMouseDown = Fill(Color.Red, 18, 18);
            slider.ValueChanged += delegate(int value) { label.Text = "ImageSlider: value " + value; };

            form.Controls.AddRange(new Control[] { button, checkBox, slider, label });
            Application.Run(form);
        }
    }
}
