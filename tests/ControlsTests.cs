/*
 * Unit tests for the image controls. They feed the controls Win32 mouse messages, then paint them
 * into bitmaps through Drive and read chosen pixels to learn which picture each control drew.
 * Every picture is a solid fill, so a single pixel is enough to identify it. Each control is
 * resized to empty and back before use, and the tests expect it to keep working after that. The
 * slider tests fix how a pointer X maps to a value, how CurrentValue is clamped, and what MinValue
 * and MaxValue fall back to on input they reject.
 */
using System.Collections.Generic;
using System.Drawing;
using ImageControls;
using Xunit;

namespace Tests
{
    public class ControlsTests
    {
        /// <summary>
        /// Painted over the right half of the button's up picture. After release, the test expects
        /// that half to show as opaque black, not magenta.
        /// </summary>
        static readonly Color Magenta = Color.FromArgb(255, 0, 255);

        [Fact]
        public void ImageButtonShowsDownPictureWhilePressedAndClicksOnRelease()
        {
            Bitmap up = Drive.Fill(Color.Red, 20, 10);
            using (Graphics g = Graphics.FromImage(up))
            {
                g.FillRectangle(new SolidBrush(Magenta), 10, 0, 10, 10);
            }
            ImageControls.ImageButton button = new ImageControls.ImageButton() { Size = new Size(20, 10), UpImage = up, DownImage = Drive.Fill(Color.Blue, 20, 10) };
            // Laid out to nothing, as in a minimized form, and back.
            button.Size = Size.Empty;
            button.Size = new Size(20, 10);
            int clicks = 0;
            button.Click += delegate { clicks++; };

            // A press followed by a one-pixel move with the button still held must show the down
            // picture without raising Click yet.
            Drive.Mouse(button, Drive.LeftDown, 5, 5);
            Drive.Mouse(button, Drive.Move, 6, 5);
            Drive.AssertColor(Color.Blue, Drive.Paint(button).GetPixel(5, 5));
            Assert.Equal(0, clicks);

            // Click comes only on release, and after it the up picture is shown again.
            Drive.Mouse(button, Drive.LeftUp, 6, 5);
            Assert.Equal(1, clicks);
            Bitmap shown = Drive.Paint(button);
            Drive.AssertColor(Color.Red, shown.GetPixel(5, 5));
            // This is where the magenta half of the up picture lies.
            Drive.AssertColor(Color.Black, shown.GetPixel(15, 5));
        }

        [Fact]
        public void ImageCheckBoxTogglesOnEveryMouseUp()
        {
            ImageCheckBox box = new ImageCheckBox()
            {
                ImageUnchecked = Drive.Fill(Color.Gray, 30, 30),
                ImageChecked = Drive.Fill(Color.Green, 30, 30),
                ImageMouseDown = Drive.Fill(Color.Gold, 30, 30)
            };
            List<bool> reported = new List<bool>();
            box.CheckedChanged += delegate(object sender, bool isChecked) { reported.Add(isChecked); };
            box.Size = Size.Empty;
            box.Size = new Size(30, 30);

            // Before any input the unchecked picture shows, and a held press switches to
            // ImageMouseDown.
            Drive.AssertColor(Color.Gray, Drive.Paint(box).GetPixel(15, 15));
            Drive.Mouse(box, Drive.LeftDown, 15, 15);
            Drive.AssertColor(Color.Gold, Drive.Paint(box).GetPixel(15, 15));
            // The release checks the box, and the checked picture then replaces the press picture.
            Drive.Mouse(box, Drive.LeftUp, 15, 15);
            Assert.True(box.Checked);
            Drive.AssertColor(Color.Green, Drive.Paint(box).GetPixel(15, 15));

            // Any button's release toggles, with no press before it.
            Drive.Mouse(box, Drive.RightUp, 15, 15);
            // Each toggle is reported once, with the new state, in the order it happened.
            Assert.False(box.Checked);
            Assert.Equal(new[] { true, false }, reported);
            Drive.AssertColor(Color.Gray, Drive.Paint(box).GetPixel(15, 15));
        }

        /// <summary>
        /// Builds a slider with a 180 × 18 track and an 18 px thumb, and adds every value raised by
        /// ValueChanged to reported.
        /// </summary>
        static ImageButton.ImageSlider Slider(int min, int max, List<int> reported)
        {
            ImageButton.ImageSlider slider = new ImageButton.ImageSlider()
            {
                Background = Drive.Fill(Color.Gray, 180, 18),
                Slider = Drive.Fill(Color.Orange, 18, 18),
                SliderMouseDown = Drive.Fill(Color.Red, 18, 18),
                MaxValue = max,
                MinValue = min
            };
            slider.ValueChanged += reported.Add;
            return slider;
        }

        [Fact]
        public void ImageSliderDragSetsTheValueUnderThePointer()
        {
            List<int> reported = new List<int>();
            ImageButton.ImageSlider slider = Slider(1, 10, reported);
            slider.CurrentValue = 5;
            // 18 px a step: value 5 is drawn at X 9 + 18 * 4 = 81.
            Drive.AssertColor(Color.Orange, Drive.Paint(slider).GetPixel(85, 9));

            // The press lands on the thumb, and a one-pixel move keeps the value at 5. Nothing is
            // reported, because the test expects ValueChanged only when the value actually
            // changes.
            Drive.Mouse(slider, Drive.LeftDown, 81, 9);
            Drive.Mouse(slider, Drive.Move, 82, 9);
            Assert.Empty(reported);
            // X 120 is nearest to value 7, whose position is 9 + 18 × 6 = 117, so a single 7 is
            // reported.
            Drive.Mouse(slider, Drive.Move, 120, 9);
            Assert.Equal(new[] { 7 }, reported);
            Assert.Equal(7, slider.CurrentValue);
            Bitmap shown = Drive.Paint(slider);
            // While the button is held, the thumb is drawn with SliderMouseDown at its new place,
            // and its old place shows the track again.
            Drive.AssertColor(Color.Red, shown.GetPixel(125, 9));
            Drive.AssertColor(Color.Gray, shown.GetPixel(85, 9));
            Drive.Mouse(slider, Drive.LeftUp, 120, 9);
        }

        [Fact]
        public void ImageSliderDragMapsANegativeMinimumAndClampsPastTheEnd()
        {
            List<int> reported = new List<int>();
            ImageButton.ImageSlider slider = Slider(-5, 10, reported);
            slider.CurrentValue = 3;
            // 16 values share 171 px: 11 px a step.
            Drive.Mouse(slider, Drive.LeftDown, 40, 9);
            // X 0 lies left of the track and clamps to the minimum, -5.
            Drive.Mouse(slider, Drive.Move, 0, 9);
            // X 60 is (60 - 9) / 11 ≈ 4.6 steps from -5, which rounds to 5 steps and gives value
            // 0. The press at X 40 reported nothing; only the moves did.
            Drive.Mouse(slider, Drive.Move, 60, 9);
            // X 190 lies past the end of the track and clamps to the maximum, 10.
            Drive.Mouse(slider, Drive.Move, 190, 9);
            Assert.Equal(new[] { -5, 0, 10 }, reported);
            Drive.Mouse(slider, Drive.LeftUp, 190, 9);
        }

        [Fact]
        public void ImageSliderFallsBackAndClamps()
        {
            ImageButton.ImageSlider slider = Slider(1, 10, new List<int>());
            // Values outside the range are clamped to the nearest bound.
            slider.CurrentValue = 12;
            Assert.Equal(10, slider.CurrentValue);
            slider.CurrentValue = -3;
            Assert.Equal(1, slider.CurrentValue);

            // A maximum of 0 is rejected, and the old maximum of 10 is kept.
            slider.MaxValue = 0;
            Assert.Equal(10, slider.MaxValue);
            slider.CurrentValue = 8;
            // A minimum above the maximum is rejected, keeping 1. The test then expects
            // CurrentValue reset to that minimum rather than left at 8.
            slider.MinValue = 11;
            Assert.Equal(1, slider.MinValue);
            Assert.Equal(1, slider.CurrentValue);
        }
    }
}
