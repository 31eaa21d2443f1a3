/*
 * Wraps a UiNode in ComObjectWrapper, giving the base a release callback that passes the node to
 * UiFactory.Instance.Release, and adds helpers that call into the node and turn any exception into
 * a fallback value. The two static TaskMiningInfo helpers create a short-lived node inside a using
 * block, ask it for a JSON description of the element at a screen point or under the input focus,
 * and parse that with TaskMiningInfo.FromUiNodeResult. FromHwnd builds a wrapper the caller keeps,
 * and the instance members read the selector strategy, remote extension, elevation and attribute
 * values from the wrapped node.
 */
using System;

using UiPath;

namespace Recorder.Plugins
{
    public class UiNodeWrapper : ComObjectWrapper<UiNode>
    {
        public UiNodeWrapper(UiNode node)
            : base(node, (UiNode nodeArg) => { return UiFactory.Instance.Release(nodeArg); })
        {
        }

        // static methods for simplifying UiNode creation:
        public static TaskMiningInfo TaskMiningInfoFromScreenPoint(int x, int y, UiTaskMiningFlags flags)
        {
            using (UiNodeWrapper cNode = new UiNodeWrapper(UiFactory.Instance.NewUiNode()))
            {
                try
                {
                    // Both the native call and the JSON parse sit inside the try, so a failure in
                    // either one ends in a null result rather than an exception.
                    return TaskMiningInfo.FromUiNodeResult(cNode.Instance.TaskMiningInfoFromPoint(x, y, flags));
                }
                catch (Exception e)
                {
                    if (e.InnerException != null)
                        e.InnerException.ToString();
                    else
                        e.ToString();
                }
                // Reached only after an exception; the wrapper is still disposed, because this
                // return sits inside the using block.
                return null;
            }
        }

        public static TaskMiningInfo TaskMiningInfoFromInputFocus(UiTaskMiningFlags flags)
        {
            using (UiNodeWrapper cNode = new UiNodeWrapper(UiFactory.Instance.NewUiNode()))
            {
                try
                {
                    return TaskMiningInfo.FromUiNodeResult(cNode.Instance.TaskMiningInfoFromFocus(flags));
                }
                catch (Exception e)
                {
                    if (e.InnerException != null)
                        e.InnerException.ToString();
                    else
                        e.ToString();
                }
                return null;
            }
        }

        public static UiNodeWrapper FromHwnd(int hwnd)
        {
            var window = UiFactory.Instance.NewUiWindow();
            try
            {
                window.hWnd = hwnd;
                // The window object only carries the handle; the node built from it is what gets
                // wrapped and returned, and any exception, such as a rejected handle, makes the
                // method return null instead.
                return new UiNodeWrapper(UiFactory.Instance.NewUiNode().FromWindow(window));
            }
            catch (Exception e)
            {
                if (e.InnerException != null)
                    e.InnerException.ToString();
                else
                    e.ToString();
            }
            return null;
        }

        public UiSelectorStrategy SelectorStrategy
        {
            get
            {
                try
                {
                    return Instance.strategy;
                }
                catch (Exception e)
                {
                    if (e.InnerException != null)
                        e.InnerException.ToString();
                    else
                        e.ToString();
                }
                // eNone is both a real strategy value and the answer when the node cannot be
                // queried, so callers cannot tell the two apart.
                return UiSelectorStrategy.eNone;
            }
        }

        public UiRemoteExtension RemoteExtensionType
        {
            get
            {
                try
                {
                    return Instance.GetRemoteExtensionType();
                }
                catch (Exception e)
                {
                    if (e.InnerException != null)
                        e.InnerException.ToString();
                    else
                        e.ToString();
                }
                return UiRemoteExtension.eNone;
            }
        }

        public bool IsElevated()
        {
            try
            {
                return Instance.IsElevated();
            }
            catch (Exception e)
            {
                if (e.InnerException != null)
                    e.InnerException.ToString();
                else
                    e.ToString();
            }
            return false;
        }

        public bool TryGetValue<T>(string attrName, out T out_value)
        {
            out_value = default(T);

            try
            {
                object val = Instance.Get(attrName);
                // For a reference type T, a null attribute passes this check and the cast below
                // yields null, so the method returns true with a null value.
                if (val == null && typeof(T).IsValueType)   // cannot assign null to value type
                    return false;
                // Unboxing needs the exact type: an attribute held as a boxed long and read with T
                // = int throws InvalidCastException, which the catch turns into false with
                // out_value still 0 from the default assigned above.
                out_value = (T)val;
                return true;
            }
            catch (Exception e)
            {
                if (e.InnerException != null)
                    e.InnerException.ToString();
                else
                    e.ToString();
            }
            return false;
        }

        public T GetValueOrDefault<T>(string attrName)
        {
            T value;
            // The bool result is ignored; on any failure, value already holds default(T) because
            // TryGetValue assigns it before trying.
            TryGetValue(attrName, out value);
            return value;
        }
    }
}
