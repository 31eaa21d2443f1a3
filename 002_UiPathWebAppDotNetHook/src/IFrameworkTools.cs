namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// An element of a UI framework, as the position tools receive it.
    /// </summary>
    internal interface IVisual
    {
        object Raw { get; }
    }

    internal class RawVisual : IVisual
    {
        public RawVisual(object raw)
        {
            Raw = raw;
        }

        public object Raw { get; }
    }

    /// <summary>
    /// Screen positions from the UI framework that owns a window.
    /// </summary>
    internal interface IFrameworkTools
    {
        System.Windows.Rect? GetElementPosition(IVisual element);

        /// <summary>
        /// The position of the topmost window that holds the element.
        /// </summary>
        System.Windows.Rect? GetTopmostWindowPosition(IVisual element);
    }
}
