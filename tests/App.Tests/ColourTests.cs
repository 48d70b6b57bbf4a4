using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace App.Tests
{
    public class ColourTests
    {
        /// <summary>
        /// The palette sits at the window's left edge from y = 75, two 17-pixel swatches a row,
        /// 20 pixels high; the page arrows are the row after the sixteenth.
        /// </summary>
        private static void ClickSlot(Editor editor, int slot, MouseButtons button = MouseButtons.Left)
        {
            editor.MouseAt("MainForm_MouseClick", button, 5 + (slot % 2) * 17, 80 + (slot / 2) * 20);
        }

        [Fact]
        public void SwatchesPagesAndStampingAColourIntoASlot()
        {
            using (Editor editor = new Editor())
            {
                ClickSlot(editor, 3);
                Assert.Equal(3, editor.Palette.SelectedSwatch);
                Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), editor.Palette.GetSelectedColor().ToArgb());

                editor.Key(Keys.ControlKey);
                ClickSlot(editor, 20);
                editor.KeyUp(Keys.ControlKey);
                Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), editor.Palette.GetColor(20).ToArgb());
                Assert.Equal(3, editor.Palette.SelectedSwatch);

                ClickSlot(editor, 33);
                Assert.Equal(1, editor.Palette.CurrentPalette);
                Assert.Equal(Color.Magenta.ToArgb(), editor.Palette.GetColor(0).ToArgb());
                ClickSlot(editor, 32);
                Assert.Equal(0, editor.Palette.CurrentPalette);
                ClickSlot(editor, 33);
                Assert.Equal(1, editor.Palette.CurrentPalette);
                Assert.True(editor.Palette.IsEmptyColumn(1));
            }
        }

        [Fact]
        public void ColourDialogSetsTheSwatchFromItsBoxesSliderAndStrip()
        {
            using (Editor editor = new Editor())
            {
                editor.Form.Show();
                ClickSlot(editor, 5);
                Dialogs.With<ColorPickerForm>(form =>
                {
                    Type(form, "redTextBox", "10");
                    Type(form, "greenTextBox", "20");
                    Type(form, "blueTextBox", "300");
                    Type(form, "alphaTextBox", "200");
                    Fields.Call(form, "okButton_Click", null, System.EventArgs.Empty);
                });
                editor.Key(Keys.C);
                // libgdiplus keeps translucent pixels premultiplied, so a channel may come back one off.
                Color typed = editor.Palette.GetColor(5);
                Assert.Equal(200, typed.A);
                Assert.InRange(typed.R, 9, 11);
                Assert.InRange(typed.G, 19, 21);
                Assert.InRange(typed.B, 254, 255);
                Assert.True(editor.Form.Enabled);

                Dialogs.With<ColorPickerForm>(form =>
                {
                    Type(form, "hueTextBox", "120");
                    Type(form, "saturationTextBox", "100");
                    Type(form, "lightnessTextBox", "25");
                    Fields.Call(form, "okButton_Click", null, System.EventArgs.Empty);
                });
                editor.Click("PickColorClick");
                Assert.Equal(Color.FromArgb(0, 127, 0).ToArgb(), editor.Palette.GetColor(5).ToArgb());

                ColorPickerForm shown = null;
                Dialogs.With<ColorPickerForm>(form =>
                {
                    shown = form;
                    Fields.Call(form, "hueSatPicture_MouseUp", null, new MouseEventArgs(MouseButtons.Left, 1, -4, 300, 0));
                    Fields.Call(form, "paletteStrip_MouseUp", null, new MouseEventArgs(MouseButtons.Left, 1, 2 * 469 / 32 + 3, 30, 0));
                    Fields.Get<TrackBar>(form, "lightnessTrackBar").Value = 75;
                    Fields.Call(form, "lightnessTrackBar_Scroll", null, System.EventArgs.Empty);
                    Type(form, "redTextBox", "x");
                    Assert.Equal(Color.Red, Fields.Get<TextBox>(form, "redTextBox").BackColor);
                    Fields.Call(form, "okButton_Click", null, System.EventArgs.Empty);
                });
                editor.Get<ToolStripStatusLabel>("colorLabel").Text = "";
                ClickSlot(editor, 5, MouseButtons.Right);
                Assert.True(editor.Form.Enabled);
                Assert.True(shown.IsDisposed);
                Assert.NotEqual("", editor.Get<ToolStripStatusLabel>("colorLabel").Text);
                Assert.Equal(Color.FromArgb(255, 127, 127).ToArgb(), editor.Palette.GetColor(2).ToArgb());
                Assert.Equal(Color.FromArgb(0, 127, 0).ToArgb(), editor.Palette.GetColor(5).ToArgb());
            }
        }

        [Fact]
        public void BrighterDarkerAndAlphaStepsMakeACustomColour()
        {
            using (Editor editor = new Editor())
            {
                editor.Palette.SelectedSwatch = 2;
                editor.Key(Keys.Oemcomma);
                Assert.Equal(-1, editor.Palette.SelectedSwatch);
                Assert.Equal(Color.FromArgb(244, 0, 0).ToArgb(), editor.Palette.GetSelectedColor().ToArgb());
                editor.Click("BrighterClick");
                editor.Key(Keys.OemPeriod);
                Assert.True(editor.Palette.GetSelectedColor().G > 0);
                editor.Key(Keys.O);
                editor.Click("LessOpaqueClick");
                Assert.Equal(241, editor.Palette.GetSelectedColor().A);
                editor.Key(Keys.P);
                editor.Click("MoreOpaqueClick");
                editor.Click("MoreOpaqueClick");
                Assert.Equal(255, editor.Palette.GetSelectedColor().A);
                editor.Click("DarkerClick");
                Assert.Equal(255, editor.Palette.GetSelectedColor().A);
            }
        }

        private static void Type(Form form, string box, string text)
        {
            Fields.Set(form, box, text);
            Fields.Call(form, box + "_KeyUp", null, new KeyEventArgs(Keys.D0));
        }
    }
}
