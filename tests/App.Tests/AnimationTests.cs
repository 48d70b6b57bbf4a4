using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace App.Tests
{
    public class AnimationTests
    {
        private static Bitmap Shown(Editor editor)
        {
            AnimatedSprite animation = editor.Get<AnimatedSprite>("animation");
            return Fields.Get<LinkedList<Bitmap>>(animation, "bitmaps").First.Value;
        }

        [Fact]
        public void WindowPlaysTheFramesAtTheFrameTime()
        {
            using (Editor editor = new Editor())
            {
                editor.Key(Keys.N);
                OverlayForm overlay = editor.Overlay;
                Bitmap first = Shown(editor);
                overlay.SetFrameTime(200);
                for (int i = 0; i < 9; i++)
                {
                    overlay.Tick(50);
                }
                Assert.Same(first, Shown(editor));
                overlay.Tick(50);
                Assert.NotSame(first, Shown(editor));
                overlay.SetFrameTime(0);
                Assert.Equal(200, overlay.GetFrameTime());
            }
        }

        [Fact]
        public void ControlUpAndDownChangeTheFrameTimeByOneTick()
        {
            using (Editor editor = new Editor())
            {
                OverlayForm overlay = editor.Overlay;
                Assert.Equal(500, overlay.GetFrameTime());
                editor.Key(Keys.ControlKey);
                editor.Key(Keys.Up);
                Assert.Equal(480, overlay.GetFrameTime());
                editor.Key(Keys.Down);
                editor.Key(Keys.Down);
                editor.KeyUp(Keys.ControlKey);
                Assert.Equal(520, overlay.GetFrameTime());
                editor.Click("ShorterFrameTimeClick");
                editor.Click("LongerFrameTimeClick");
                Assert.Equal(520, overlay.GetFrameTime());
                overlay.SetFrameTime(980);
                overlay.LengthenFrameTime();
                Assert.Equal(980, overlay.GetFrameTime());
                overlay.SetFrameTime(20);
                overlay.ShortenFrameTime();
                Assert.Equal(20, overlay.GetFrameTime());
            }
        }

        [Fact]
        public void ControlPlusAndMinusZoomTheWindowAndAHidesIt()
        {
            using (Editor editor = new Editor())
            {
                AnimatedSprite animation = editor.Get<AnimatedSprite>("animation");
                editor.Key(Keys.ControlKey);
                editor.Key(Keys.Add);
                Assert.Equal(128, animation.ScaledWidth);
                editor.Click("AnimationZoomInClick");
                Assert.Equal(192, animation.ScaledWidth);
                editor.Key(Keys.Subtract);
                editor.KeyUp(Keys.ControlKey);
                editor.Click("AnimationZoomOutClick");
                Assert.Equal(64, animation.ScaledWidth);

                editor.Key(Keys.A);
                Assert.False(editor.Overlay.Visible);
                Assert.False(Fields.Get<bool>(animation, "playing"));
                editor.Click("ToggleToolsClick");
                Assert.True(editor.Overlay.Visible);
                Assert.True(Fields.Get<bool>(animation, "playing"));
            }
        }
    }
}
