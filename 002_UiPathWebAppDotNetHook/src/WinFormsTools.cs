using System;
using System.Windows.Forms;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// Positions of Windows Forms controls, read on the thread of the window's control.
    /// </summary>
    internal class WinFormsTools : IFrameworkTools
    {
        private readonly Control _control;
        private readonly IntPtr _hWnd;

        public WinFormsTools(Control control, IntPtr hWnd)
        {
            _control = control;
            _hWnd = hWnd;
        }

        public static IVisual CreateVisualFromRaw(object elem)
        {
            return (elem is Control control) ? new RawVisual(control) : null;
        }

        public System.Windows.Rect? GetElementPosition(IVisual element)
        {
            if (!(element?.Raw is Control control))
            {
                return null;
            }
            return OnUiThread(() => ToRect(control.RectangleToScreen(control.ClientRectangle)));
        }

        public System.Windows.Rect? GetTopmostWindowPosition(IVisual element)
        {
            if (!(element?.Raw is Control control))
            {
                return null;
            }
            return OnUiThread(() => ToRect((control.TopLevelControl ?? control).Bounds));
        }

        private System.Windows.Rect? OnUiThread(Func<System.Windows.Rect?> get)
        {
            return _control.InvokeRequired ? (System.Windows.Rect?)_control.Invoke(get) : get();
        }

        private static System.Windows.Rect? ToRect(System.Drawing.Rectangle r)
        {
            return new System.Windows.Rect(r.Left, r.Top, r.Width, r.Height);
        }
    }
}
