// Stand-in replacement of Gma.System.MouseKeyHook (not served), written for MitaRex.
// The application-wide key hook: the Rhino stand-in's command line hands every typed
// character that is not part of a click to Hook.Press, which raises KeyPress on the
// application's hook before the command line sees the character.
using System;
using System.Windows.Forms;

namespace Gma.System.MouseKeyHook
{
    /// <summary>
    /// Keyboard events of the hook.
    /// </summary>
    public interface IKeyboardMouseEvents : IDisposable
    {
        /// <summary>
        /// Occurs when a character key is pressed.
        /// </summary>
        event KeyPressEventHandler KeyPress;
    }

    /// <summary>
    /// Entry point of the hooks.
    /// </summary>
    public static class Hook
    {
        private static readonly AppHook Application = new AppHook();

        /// <summary>
        /// Returns the hook of the key events of this application.
        /// </summary>
        public static IKeyboardMouseEvents AppEvents()
        {
            return Application;
        }

        /// <summary>
        /// Delivers a typed character to the application's hook; returns true when a handler marked it handled.
        /// </summary>
        public static bool Press(char keyChar)
        {
            return Application.Raise(keyChar);
        }

        private class AppHook : IKeyboardMouseEvents
        {
            public event KeyPressEventHandler KeyPress;

            public bool Raise(char keyChar)
            {
                var e = new KeyPressEventArgs(keyChar);
                KeyPress?.Invoke(this, e);
                return e.Handled;
            }

            public void Dispose()
            {
            }
        }
    }
}
