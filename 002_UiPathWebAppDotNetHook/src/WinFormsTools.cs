using System;
using System.Windows.Forms;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// Positions of Windows Forms controls, read on the thread of the window's control.
    /// </summary>
    internal class WinFormsTools : IFrameworkTools
    {
        /// <summary>
        /// Every read below is marshalled to this control's thread, not to the thread of the
        /// element passed in.
        /// </summary>
        private readonly Control _control;

        public WinFormsTools(Control control, IntPtr hWnd)
        {
            _control = control;
        }

        /// <summary>
        /// Runs get on the thread that owns the control.
        /// </summary>
        public static T OnUiThread<T>(Control control, Func<T> get)
        {
            // InvokeRequired is also false when neither the control nor a parent has a window yet,
            // and then get runs on the caller's thread.
            return control.InvokeRequired ? (T)control.Invoke(get) : get();
        }

        public static IVisual CreateVisualFromRaw(object elem)
        {
            // Only a Control is wrapped; any other object, or null, gives null.
            return (elem is Control control) ? new RawVisual(control) : null;
        }

        public System.Windows.Rect? GetElementPosition(IVisual element)
        {
            if (!(element?.Raw is Control control))
            {
                return null;
            }
            // This is the client area in screen coordinates, without borders or title. For
            // example, client (0,0,80,24) at screen point (110,130) gives (110,130,80,24).
            return OnUiThread(_control, () => ToRect(control.RectangleToScreen(control.ClientRectangle)));
        }

        public System.Windows.Rect? GetTopmostWindowPosition(IVisual element)
        {
            if (!(element?.Raw is Control control))
            {
                return null;
            }
            // Without a top-level control the element's own Bounds are used, which are screen
            // coordinates only for a top-level window.
            return OnUiThread(_control, () => ToRect((control.TopLevelControl ?? control).Bounds));
        }

        private static System.Windows.Rect? ToRect(System.Drawing.Rectangle r)
        {
            return new System.Windows.Rect(r.Left, r.Top, r.Width, r.Height);
        }
    }
}
