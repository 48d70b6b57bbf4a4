/*
 * Checks frame handling through buttons, keys and the frame strip. The current frame is the head
 * of BitmapRows[0], so Editor.Frame changing identity shows which frame is selected. The bitmap,
 * texture and frame-data lists must grow and shrink together.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace App.Tests
{
    public class FrameTests
    {
        [Fact]
        public void AddRemoveAndStepThroughFrames()
        {
            using (Editor editor = new Editor())
            {
                Bitmap first = Editor.Frame;
                // N and AddFrameClick each add a frame while the current one stays selected.
                editor.Key(Keys.N);
                editor.Click("AddFrameClick");
                Assert.Equal(3, Editor.Document.BitmapRows[0].Count);
                Assert.Equal(3, Editor.Document.FrameData[0].Count);
                Assert.Same(first, Editor.Frame);

                editor.Click("NextFrameClick");
                Assert.NotSame(first, Editor.Frame);
                editor.Click("PreviousFrameClick");
                Assert.Same(first, Editor.Frame);
                // Ctrl with Left or Right steps through frames; the key-up releases Ctrl again.
                editor.Key(Keys.ControlKey);
                editor.Key(Keys.Left);
                Assert.NotSame(first, Editor.Frame);
                editor.Key(Keys.Right);
                editor.KeyUp(Keys.ControlKey);
                Assert.Same(first, Editor.Frame);

                // Removing drops the current frame from every list at once.
                editor.Click("RemoveFrameClick");
                Assert.Equal(2, Editor.Document.BitmapRows[0].Count);
                Assert.Equal(2, Editor.Document.TextureRows[0].Count);
                Assert.Equal(2, Editor.Document.FrameData[0].Count);
                Assert.DoesNotContain(first, Editor.Document.BitmapRows[0]);
                // The third removal, with one frame left, keeps that frame.
                editor.Click("RemoveFrameClick");
                editor.Click("RemoveFrameClick");
                Assert.Single(Editor.Document.BitmapRows[0]);
            }
        }

        [Fact]
        public void ClickingAFrameInTheStripBringsItFirst()
        {
            using (Editor editor = new Editor())
            {
                editor.Key(Keys.N);
                editor.Key(Keys.N);
                Bitmap third = Editor.Document.BitmapRows[0].Last.Value;
                // 2 * 64 + 5 past the 60 offset points into the third 64-wide slot of the strip.
                editor.MouseAt("MainForm_MouseClick", MouseButtons.Left, 60 + 2 * 64 + 5, 75 + 10);
                Assert.Same(third, Editor.Frame);
            }
        }

        [Fact]
        public void SHidesTheStrip()
        {
            using (Editor editor = new Editor())
            {
                editor.Key(Keys.S);
                Assert.False(editor.Get<bool>("showStrip"));
                // Hiding the strip sets stripHeight to 0, which Editor.Screen adds to every cell's
                // y.
                Assert.Equal(0, editor.Get<int>("stripHeight"));
                editor.Click("ToggleStripClick");
                Assert.True(editor.Get<bool>("showStrip"));
                Assert.Equal(64, editor.Get<int>("stripHeight"));
            }
        }
    }
}
