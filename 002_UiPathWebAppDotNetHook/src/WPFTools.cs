using System;
using System.Windows;
using System.Windows.Media;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// Positions of WPF visuals, read on the dispatcher of the window's root visual.
    /// </summary>
    internal class WPFTools : IFrameworkTools
    {
        private readonly Visual _rootVisual;

        public WPFTools(Visual rootVisual, IntPtr hWnd)
        {
            _rootVisual = rootVisual;
        }

        public static IVisual CreateVisualFromRaw(object elem)
        {
            return (elem is Visual visual) ? new RawVisual(visual) : null;
        }

        public Rect? GetElementPosition(IVisual element)
        {
            if (!(element?.Raw is Visual visual))
            {
                return null;
            }
            return _rootVisual.Dispatcher.Invoke(() => ScreenRect(visual));
        }

        public Rect? GetTopmostWindowPosition(IVisual element)
        {
            if (!(element?.Raw is Visual visual))
            {
                return null;
            }
            return _rootVisual.Dispatcher.Invoke(() =>
            {
                var source = PresentationSource.FromVisual(visual);
                return source?.RootVisual == null ? null : ScreenRect(source.RootVisual);
            });
        }

        private static Rect? ScreenRect(Visual visual)
        {
            if (!(visual is UIElement element) || PresentationSource.FromVisual(visual) == null)
            {
                return null;
            }
            Point topLeft = visual.PointToScreen(new Point(0, 0));
            Point bottomRight = visual.PointToScreen(new Point(element.RenderSize.Width, element.RenderSize.Height));
            return new Rect(topLeft, bottomRight);
        }
    }
}
