/*
 * Checks how LicenseSettings and SettingsForm keep settings in a per-user registry key named from
 * the string table. The dialog tests fill the form's text boxes by reflection and call its button2
 * handler. They then read the values back through a new LicenseSettings. The other tests delete
 * the key first, to show that missing values get defaults written back and that the licence check
 * refuses whatever the key holds.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace App.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Opens the key under HKEY_CURRENT_USER\Software, creating it when absent, so tests can
        /// read and write raw values; callers dispose it.
        /// </summary>
        private static RegistryKey Store()
        {
            return Registry.CurrentUser.CreateSubKey("Software\\" + Localization.StringTable.DecodedString48());
        }

        /// <summary>
        /// Sets text boxes by field name; the numbering does not follow the argument order, as
        /// textBox6 takes the name and textBox5 the code.
        /// </summary>
        private static void Type(SettingsForm form, string level, string port, string threads, string limit, string name, string code)
        {
            Fields.Set(form, "textBox1", level);
            Fields.Set(form, "textBox2", port);
            Fields.Set(form, "textBox3", threads);
            Fields.Set(form, "textBox4", limit);
            Fields.Set(form, "textBox6", name);
            Fields.Set(form, "textBox5", code);
        }

        [Fact]
        public void RegisterDialogSavesTheSettingsAndTheNextStartReadsThemBack()
        {
            using (Editor editor = new Editor())
            {
                // Runs on the SettingsForm that RegisterClick opens, filling it and pressing
                // button2 before the dialog returns.
                Dialogs.With<SettingsForm>(form =>
                {
                    Type(form, "3", "150", "0", "4000", "Tester", "0123456789ABCDEF");
                    Fields.Get<System.Windows.Forms.CheckBox>(form, "checkBox1").Checked = true;
                    Fields.Call(form, "button2_Click", null, EventArgs.Empty);
                });
                editor.Click("RegisterClick");
                // A fresh LicenseSettings reads the values back, so they must have reached the
                // store and not just the form.
                LicenseSettings settings = new LicenseSettings();
                Assert.Equal(3, settings.GetRepeat());
                Assert.Equal(150, settings.GetFrameDelay());
                // The third box held 0, yet pixel size reads back as 1.
                Assert.Equal(1, settings.GetPixelSize());
                Assert.Equal(4000, settings.GetUndoLimit());
                Assert.True(settings.IsLineJoining());
                Assert.Equal("Tester", settings.GetLicenseKey());
                Assert.Equal("0123456789ABCDEF", settings.GetLicenseCode());
                // A made-up code is stored as typed but does not make the licence valid.
                Assert.False(settings.IsLicenseValid());
            }
        }

        [Fact]
        public void ABadNumberShowsTheErrorAndChangesNothing()
        {
            using (Editor editor = new Editor())
            {
                SettingsForm form = new SettingsForm(editor.Form.imageSettings, "", "");
                int port = editor.Form.imageSettings.GetFrameDelay();
                // Empty, non-numeric, negative and past int range (3000000000 > 2147483647) values
                // for the second box, whose value GetFrameDelay reports.
                foreach (string bad in new[] { "", "x", "-1", "3000000000" })
                {
                    Type(form, "0", bad, "1", "100", "", "");
                    int shown = Dialogs.Shown;
                    // The error box gets its answer before the click; Dialogs.Shown must rise by
                    // exactly one per bad value, and neither the open settings nor the stored ones
                    // may change.
                    Dialogs.Press("Ok");
                    Fields.Call(form, "button2_Click", null, EventArgs.Empty);
                    Assert.Equal(shown + 1, Dialogs.Shown);
                    Assert.Equal(port, editor.Form.imageSettings.GetFrameDelay());
                    Assert.Equal(port, new LicenseSettings().GetFrameDelay());
                }
                form.Dispose();
            }
        }

        [Fact]
        public void MissingValuesGetDefaultsThatAreWrittenBack()
        {
            TestEnvironment.Touch();
            // With false as the second argument, DeleteSubKeyTree does not throw when the key is
            // already gone.
            Registry.CurrentUser.DeleteSubKeyTree("Software\\" + Localization.StringTable.DecodedString48(), false);
            LicenseSettings settings = new LicenseSettings();
            // Defaults: repeat 0, delay 80, pixel size 1, no joining, undo limit 250000 and an
            // empty key.
            Assert.Equal(0, settings.GetRepeat());
            Assert.Equal(80, settings.GetFrameDelay());
            Assert.Equal(1, settings.GetPixelSize());
            Assert.False(settings.IsLineJoining());
            Assert.Equal(250000, settings.GetUndoLimit());
            Assert.Equal("", settings.GetLicenseKey());
            // Reading the defaults also stored them: delay 80, limit 250000 and an empty string
            // sit under string table entries 314, 317 and 319.
            using (RegistryKey key = Store())
            {
                Assert.Equal(80, key.GetValue(Localization.StringTable.DecodedString314()));
                Assert.Equal(250000, key.GetValue(Localization.StringTable.DecodedString317()));
                Assert.Equal("", key.GetValue(Localization.StringTable.DecodedString319()));
            }
        }

        [Fact]
        public void LicenceCheckRefusesMissingEmptyMadeUpAndWronglyTypedValues()
        {
            TestEnvironment.Touch();
            LicenseSettings settings = new LicenseSettings();
            // The settings object is created before the key is deleted and is reused across every
            // change to the key below.
            Registry.CurrentUser.DeleteSubKeyTree("Software\\" + Localization.StringTable.DecodedString48(), false);
            Assert.False(settings.IsLicenseValid());
            string name = Localization.StringTable.DecodedString318();
            string code = Localization.StringTable.DecodedString319();
            // Store recreates the key empty, so this check sees no values at all.
            using (RegistryKey key = Store())
            {
                Assert.False(settings.IsLicenseValid());
                key.SetValue(name, "");
                key.SetValue(code, "");
                Assert.False(settings.IsLicenseValid());
                key.SetValue(name, "Tester");
                key.SetValue(code, "00112233445566778899AABBCCDDEEFF");
                Assert.False(settings.IsLicenseValid());
                // The name is stored as a number instead of a string, and the check still refuses
                // it.
                key.SetValue(name, 5);
                Assert.False(settings.IsLicenseValid());
            }
        }
    }
}
