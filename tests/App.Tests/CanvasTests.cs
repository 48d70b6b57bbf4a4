using System.Windows.Forms;
using Xunit;

namespace App.Tests
{
    public class CanvasTests
    {
        [Fact]
        public void NewCanvasMenusMakeOneBlankFrameOfTheirSize()
        {
            using (Editor editor = new Editor())
            {
                editor.Click("New32Click");
                Assert.Equal(32, Editor.Frame.Width);
                editor.Click("New128x64Click");
                Assert.Equal(128, Editor.Frame.Width);
                Assert.Equal(64, Editor.Frame.Height);
                editor.Click("New64Click");
                Assert.Equal(64, Editor.Frame.Width);
                Assert.Single(Editor.Document.BitmapRows[0]);
                Assert.Single(Editor.Document.FrameData[0]);
            }
        }

        [Fact]
        public void CustomSizeTakesTheNumbersTypedIntoKeyEntryForm()
        {
            using (Editor editor = new Editor())
            {
                editor.Form.Show();
                Dialogs.With<KeyEntryForm>(form =>
                {
                    Fields.Set(form, "textBox1", "40");
                    Fields.Set(form, "textBox2", "24");
                    Fields.Call(form, "button1_Click", null, System.EventArgs.Empty);
                });
                editor.Click("NewCustomClick");
                Assert.Equal(40, Editor.Frame.Width);
                Assert.Equal(24, Editor.Frame.Height);
                Assert.True(editor.Form.Enabled);
            }
        }

        [Fact]
        public void CustomSizeRefusesEmptyAndNonNumericSizes()
        {
            using (Editor editor = new Editor())
            {
                KeyEntryForm form = new KeyEntryForm(editor.Form);
                foreach (string width in new[] { "", "abc", "-5" })
                {
                    Fields.Set(form, "textBox1", width);
                    Fields.Set(form, "textBox2", "16");
                    int shown = Dialogs.Shown;
                    Dialogs.Press("Ok");
                    Fields.Call(form, "button1_Click", null, System.EventArgs.Empty);
                    Assert.Equal(shown + 1, Dialogs.Shown);
                    Assert.Equal(64, Editor.Frame.Width);
                }
                form.Dispose();
            }
        }

        [Fact]
        public void CanvasAbove512By512AsksFirst()
        {
            using (Editor editor = new Editor())
            {
                Dialogs.Press("No");
                Assert.False(editor.Form.TryResizeCanvas(600, 600));
                Assert.Equal(64, Editor.Frame.Width);
                Dialogs.Press("Yes");
                Assert.True(editor.Form.TryResizeCanvas(513, 512));
                Assert.Equal(513, Editor.Frame.Width);
            }
        }

        [Fact]
        public void NewCanvasAsksToSaveUnsavedChangesFirst()
        {
            using (Editor editor = new Editor())
            {
                editor.Set("modified", true);
                Dialogs.Press("Cancel");
                editor.Click("New32Click");
                Assert.Equal(64, Editor.Frame.Width);
                Dialogs.Press("Cancel");
                editor.Click("New128x64Click");
                Assert.Equal(64, Editor.Frame.Width);
                Dialogs.Press("No");
                editor.Click("New32Click");
                Assert.Equal(32, Editor.Frame.Width);
            }
        }
    }
}
