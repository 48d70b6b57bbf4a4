/*
 * Covers windows beyond the canvas: Help opening the text viewer, the order in which ProgressForm
 * takes its range, the unsaved-changes prompt on closing, and the recovery save made by
 * HandleError and by an error inside a click. Each Dialogs call comes before the step that shows a
 * message box and names the button to answer it with.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace App.Tests
{
    public class WindowTests
    {
        [Fact]
        public void HelpOpensTheTextViewerWithTheHelpText()
        {
            using (Editor editor = new Editor())
            {
                editor.Click("HelpClick");
                // The last TextViewerForm in OpenForms is the one that Help has just opened.
                TextViewerForm viewer = Application.OpenForms.OfType<TextViewerForm>().Last();
                Assert.True(viewer.Visible);
                Assert.Equal(Localization.StringTable.DecodedString288(), Fields.Get<TextBox>(viewer, "textBox1").Text);
                // The viewer is disposed here so it does not stay open into later tests.
                viewer.Dispose();
            }
        }

        [Fact]
        public void ProgressFormTakesItsMaximumBeforeItsValue()
        {
            using (ProgressForm form = new ProgressForm())
            {
                form.Show();
                // The maximum is set first so that 7 falls within range; 11 exceeds the maximum,
                // and ProgressBar.Value rejects it with ArgumentOutOfRangeException.
                form.SetMaximum(10);
                form.SetValue(7);
                Assert.Equal(7, Fields.Get<ProgressBar>(form, "progressBar").Value);
                Assert.Throws<ArgumentOutOfRangeException>(() => form.SetValue(11));
            }
        }

        [Fact]
        public void ClosingWithUnsavedChangesAsksFirst()
        {
            using (Editor editor = new Editor())
            {
                editor.Set("modified", true);
                FormClosingEventArgs closing = new FormClosingEventArgs(CloseReason.UserClosing, false);
                Dialogs.Press("Cancel");
                editor.Call("MainForm_FormClosing", editor.Form, closing);
                // With the document marked modified, answering Cancel cancels the close and keeps
                // the editor running.
                Assert.True(closing.Cancel);
                Assert.True(editor.Form.running);

                closing = new FormClosingEventArgs(CloseReason.UserClosing, false);
                Dialogs.Press("No");
                editor.Call("MainForm_FormClosing", editor.Form, closing);
                // Answering No closes without saving: running turns false and the close goes
                // ahead.
                Assert.False(editor.Form.running);
                Assert.False(closing.Cancel);
            }
        }

        [Fact]
        public void AnUnexpectedErrorSavesTheDocumentToTheApplicationDataFolder()
        {
            using (Editor editor = new Editor())
            {
                editor.ExpectRecoverySave();
                editor.Key(Keys.N);
                string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Localization.StringTable.DecodedString43();
                // The file is deleted first, so the file read below can only come from this save.
                File.Delete(path);
                Dialogs.Press("Ok");
                editor.Call("HandleError", new InvalidOperationException());
                // HandleError ends with Application.Exit; its quit message is taken here, so it
                // does not end the next test's dialogs.
                Application.DoEvents();
                using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
                {
                    // Reads back the first two values of the saved file to show that a document
                    // was written there.
                    Assert.Equal(202374880u, reader.ReadUInt32());
                    Assert.Equal(64, reader.ReadInt32());
                }

                // An error inside a click takes the same way; the locked frame also fails the
                // save, and the message says so.
                editor.Set("fileName", "");
                // With fileName cleared and the frame locked read-only, the fill click fails and
                // the recovery save fails as well.
                editor.Click("FillToolClick");
                System.Drawing.Imaging.BitmapData locked = Editor.Frame.LockBits(new System.Drawing.Rectangle(0, 0, 64, 64), System.Drawing.Imaging.ImageLockMode.ReadOnly, Editor.Frame.PixelFormat);
                string last = null;
                Dialogs.When(form => Dialogs.PressOn(form, "Ok"));
                // The first handler answers the error box; the second records the box's text from
                // Mono's private msgbox_text field before pressing Ok, so last holds the final
                // message shown.
                Dialogs.When(form => (last = form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(form) as string) != null && Dialogs.PressOn(form, "Ok"));
                editor.Mouse("MainForm_MouseClick", MouseButtons.Left, 5, 5);
                Application.DoEvents();
                Editor.Frame.UnlockBits(locked);
                // Even when the save fails, fileName is set to the recovery path, and the final
                // message is the one for a failed save.
                Assert.Equal(path, editor.Get<string>("fileName"));
                Assert.Equal(Localization.StringTable.DecodedString45(), last);
            }
        }
    }
}
