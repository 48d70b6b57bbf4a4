using System;
using System.Reflection;
using System.Windows.Forms;

namespace App.Tests
{
    /// <summary>
    /// Answers the next modal dialog that a handler opens: a timer ticks inside the dialog's own
    /// message loop, finds the dialog and answers it as a user would.
    /// </summary>
    internal static class Dialogs
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public static int Shown;

        public static void When(Func<Form, bool> answer)
        {
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Visible && form.Modal && answer(form))
                    {
                        timer.Stop();
                        timer.Dispose();
                        Shown++;
                        return;
                    }
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Presses a message box's button: "Ok", "Yes", "No" or "Cancel".
        /// </summary>
        public static void Press(string button)
        {
            When(form => PressOn(form, button));
        }

        /// <summary>
        /// Presses the button if the form is a message box; false when it is not.
        /// </summary>
        public static bool PressOn(Form form, string button)
        {
            MethodInfo click = form.GetType().GetMethod(button + "Click", Members);
            if (click == null || !form.GetType().Name.Contains("MessageBox"))
            {
                return false;
            }
            click.Invoke(form, new object[] { null, EventArgs.Empty });
            return true;
        }

        /// <summary>
        /// Types a path into the next open or save dialog and presses its open or save button.
        /// </summary>
        public static void ChooseFile(string path)
        {
            When(form =>
            {
                FieldInfo owner = form.GetType().GetField("owner", Members);
                FileDialog dialog = owner == null ? null : owner.GetValue(form) as FileDialog;
                if (dialog == null)
                {
                    return false;
                }
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Members).GetValue(dialog)).Text = path;
                typeof(FileDialog).GetMethod("OnClickOpenSaveButton", Members).Invoke(dialog, new object[] { null, EventArgs.Empty });
                return true;
            });
        }

        /// <summary>
        /// Runs an action on the next modal form of type T and leaves closing it to the action.
        /// </summary>
        public static void With<T>(Action<T> act) where T : Form
        {
            When(form =>
            {
                T found = form as T;
                if (found == null)
                {
                    return false;
                }
                act(found);
                return true;
            });
        }
    }
}
