/*
 * Builds the WPF or WinForms helper for a window handle, or wraps a raw element as an IVisual,
 * using only the frameworks already loaded in the current AppDomain. CreateTools walks from the
 * given window up its parent chain, and at each level asks HwndSource and Control.FromChildHandle
 * for a helper. CreateVisualFromRaw tries WPF first and then WinForms. Both log and return null
 * when neither assembly is loaded or nothing fits.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Interop;
using UiPath.ManagedDotNetHook;

namespace UiPath.WebAppDotNetHook
{
    internal class FrameworkToolsFactory
    {
        internal const string WpfAssemblyName = "PresentationCore";
        private const string WinFormsAssemblyName = "System.Windows.Forms";
        /// <summary>
        /// Bounds the parent walk to 100 levels, so a very deep or circular parent chain still
        /// ends.
        /// </summary>
        private const int MaximumParentWindowHops = 100;

        [MethodImpl(MethodImplOptions.NoOptimization)]
        public static IFrameworkTools CreateTools(IntPtr hWnd)
        {
            using (new PerfCounter("FrameworkToolsFactory.CreateTools"))
            {
                var containsInfo = CSharpTools.CurrentDomainContainsAssemblies(new string[]{
                    WpfAssemblyName,
                    WinFormsAssemblyName
                });
                
                // The flags are read by position, index 0 for WPF and index 1 for WinForms, so any
                // result other than two entries is rejected.
                if (containsInfo == null || containsInfo.Length != 2)
                {
                    WebAppLogger.Info("CreateTools - invalid result from CurrentDomainContainsAssemblies.");
                    return null;
                }

                var containsWpf = containsInfo[0];
                var containsWinForms = containsInfo[1];

                if (!containsWpf && !containsWinForms)
                {
                    WebAppLogger.Warning("CreateTools failed - known frameworks are not loaded.");
                    return null;
                }
                var NULL = new IntPtr(0);

                IFrameworkTools wpfTools = null;
                IFrameworkTools winFormsTools = null;
                var hWndCurrent = hWnd;
            
                var index = 0;
                while (index < MaximumParentWindowHops && hWndCurrent != NULL)
                {
                    // Each helper is created only when its assembly is already loaded, so the
                    // framework types are reached only in that case.
                    var currentWpfTools = containsWpf ? CreateWpf(hWndCurrent) : null;
                    var currentWinFormsTools = containsWinForms ? CreateWinForms(hWndCurrent) : null;

                    // If we already got one of the two + found the other in the current window ⇒ exit
                    if ((winFormsTools != null && (currentWpfTools != null || currentWinFormsTools == null)) ||
                        (wpfTools != null && (currentWinFormsTools != null || currentWpfTools == null)))
                    {
                        // The walk keeps climbing while the same framework answers at each level.
                        // It stops at the first level where the other framework appears or the
                        // found one is missing, keeping the outermost helper of that first run.
                        // Example: window A is WinForms, its parent B is WinForms, and B's parent
                        // C has neither. A sets winFormsTools, B replaces it, and C breaks the
                        // loop, so B's tools are returned. Levels before the first hit store nulls
                        // and keep climbing.
                        break;
                    }

                    wpfTools = currentWpfTools;
                    winFormsTools = currentWinFormsTools;

                    hWndCurrent = Win32Native.GetParent(hWndCurrent);
                    ++index;
                }

                // A break happens before the increment, so reaching the limit means the walk ran
                // out of hops rather than stopping on a match.
                if (index >= MaximumParentWindowHops)
                {
                    WebAppLogger.Warning("CreateTools hit the iteration limit of " +
                                         MaximumParentWindowHops.ToString());
                }

                // If one level produced both helpers, the WPF one is returned.
                var result = wpfTools ?? winFormsTools;
                if (result == null)
                {
                    WebAppLogger.Warning("CreateTools failed - no compatible helper available.");
                }

                return result;
            }
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        public static IVisual CreateVisualFromRaw(object elem)
        {
            var containsInfo = CSharpTools.CurrentDomainContainsAssemblies(new string[] {
                WpfAssemblyName,
                WinFormsAssemblyName
            });

            if (containsInfo == null || containsInfo.Length != 2)
            {
                WebAppLogger.Info("CreateTools - invalid result from CurrentDomainContainsAssemblies.");
                return null;
            }

            var containsWpf = containsInfo[0];
            var containsWinForms = containsInfo[1];

            if (!containsWpf && !containsWinForms)
            {
                WebAppLogger.Warning("CreateTools failed - known frameworks are not loaded.");
                return null;
            }

            // WPF is tried first; WinForms is tried only when WPF is not loaded or returned null.
            IVisual result = null;
            if (containsWpf)
            {
                result = CreateWpfVisual(elem);
            }
            if (result != null)
            {
                return result;
            }

            if (containsWinForms)
            {
                result = CreateWinFormsVisual(elem);
            }

            return result;
        }

        private static IFrameworkTools CreateWpf(IntPtr hWnd)
        {
            var hwndSource = HwndSource.FromHwnd(hWnd);
            if (hwndSource == null)
            {
                return null;
            }
            
            WebAppLogger.Info("CreateTools - creating WPFTools.");
            return new WPFTools(hwndSource.RootVisual, hWnd);
        }

        private static IFrameworkTools CreateWinForms(IntPtr hWnd)
        {
            var control = System.Windows.Forms.Control.FromChildHandle(hWnd);
            if (control == null)
            {
                return null;
            }

            WebAppLogger.Info("CreateTools - creating WinFormsTools.");
            return new WinFormsTools(control, hWnd);
        }

        private static IVisual CreateWpfVisual(object elem)
        {
            return WPFTools.CreateVisualFromRaw(elem);
        }

        private static IVisual CreateWinFormsVisual(object elem)
        {
            return WinFormsTools.CreateVisualFromRaw(elem);
        }
    }
}
