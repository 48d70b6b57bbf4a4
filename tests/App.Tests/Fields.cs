/*
 * The same reflection helpers as Editor, but for any object. Each one looks the member up on the
 * owner's runtime type. Set writes a control's Text as typing would, and Call unwraps a handler's
 * exception so the real one reaches the test.
 */
using System.Reflection;
using System.Windows.Forms;

namespace App.Tests
{
    /// <summary>
    /// Reaches a form's private controls and handlers, as a user's typing and clicks would.
    /// </summary>
    internal static class Fields
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public static T Get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, Members).GetValue(owner);
        }

        public static void Set(object owner, string textBox, string text)
        {
            // The field must hold a Control; its Text is replaced whole.
            Get<Control>(owner, textBox).Text = text;
        }

        public static object Call(object owner, string method, params object[] args)
        {
            try
            {
                return owner.GetType().GetMethod(method, Members).Invoke(owner, args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
