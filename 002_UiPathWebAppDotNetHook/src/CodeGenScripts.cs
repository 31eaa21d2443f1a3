/*
 * Builds the JavaScript snippets the embedded browser runs: one stores the driver's initialization
 * arguments on `window`, one forwards a JSON request to the driver object on `window`, and one
 * checks whether that driver object exists. Every snippet is wrapped as an immediately invoked
 * function, so it can use `return` and keeps its locals out of page scope. Both `window` keys
 * include `Product.Version`, so they change with the product version; a null version leaves that
 * part empty.
 */
using System;
using UiPath.ManagedDotNetHook;
using UiPath.Code.Shared.BrowserRequests;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// Code generation helper
    /// </summary>
    static class CodeGenScripts
    {
        private static readonly string HookType = "sharp";

        /// <summary>
        /// Window property that `WrapRequestInput` calls into and `IsBrowserDriverLoaded` tests
        /// for.
        /// </summary>
        private static readonly string BrowserDriverGlobalKey = $"g_uipath_embedded_{HookType}_{Product.Version}";
        private static readonly string ArgsGlobalKey = $"g_uipath_embedded_args_{Product.Version}";

        static readonly string HTMLUseNativeProxyOption = "UIPATH_USE_HTML_NATIVE_PROXY";
        #region generation
        public static string GetBrowserDriverArgsScript(bool isSingleFrameMode)
        {
            var optionUseNativeProxyStr = CSharpTools.GetEnvironmentVariable(HTMLUseNativeProxyOption);
            // An unset or empty environment variable becomes the literal "DEFAULT", which is
            // passed on unchanged in the arguments.
            if (String.IsNullOrEmpty(optionUseNativeProxyStr)) optionUseNativeProxyStr = "DEFAULT";

            string sJsonArgs;
            // Reading `BrowserDriver_Content_PageWorld` here loads and caches that script on the
            // first call.
            JsonTools.ObjectToJson(new BrowserDriver_Embedded_InitArgs(
                    hookType: HookType,
                    modeSingleFrame:isSingleFrameMode,
                    enableScriptTracing : DebugVars.s_EnableScriptTracing,
                    enableBrowserDriverLoggingForFileOutput: DebugVars.s_EnableBrowserDriverLoggingForFileOutput.Value,
                    optionUseNativeProxy: optionUseNativeProxyStr,
                    scriptLoadTime: 0.0,
                    scriptPagePrelude: IBrowserScriptExtensions.BrowserDriver_Content_PageWorld), 
                out sJsonArgs);

            // The `typeof window` guard makes the snippet do nothing where no window object
            // exists.
            return AsImmediatelyInvokedJsFunction(
                $"if (typeof window !== 'undefined') {{ window['{CodeGenScripts.ArgsGlobalKey}'] = {sJsonArgs}; }}"
                );
        }
        /// <summary>
        /// `inputJson` is inserted as a JavaScript expression, so it must be valid JSON text. The
        /// script returns whatever `ProcessRequest_JsonResponse` returns.
        /// </summary>
        public static string WrapRequestInput(string inputJson, int requestIdx)
        {
            // Function returns json as result
            return AsImmediatelyInvokedJsFunction(
                $"return window['{CodeGenScripts.BrowserDriverGlobalKey}'].ProcessRequest_JsonResponse({inputJson}, {requestIdx});");
        }

        private static string AsImmediatelyInvokedJsFunction(string code)
        {
            // For example, "return 1;" becomes "(function() { return 1; })();".
            return $"(function() {{ {code} }})();";
        }
        #endregion

        #region generated script lazy readers

        /// <summary>
        /// Built once on first read. The script yields true only when `window` exists and the
        /// driver key holds a non-null value.
        /// </summary>
        private static readonly Lazy<string> _isBrowserDriverLoaded = new Lazy<string>(() =>
        {
            return AsImmediatelyInvokedJsFunction($"return (typeof window !== 'undefined') && (window['{CodeGenScripts.BrowserDriverGlobalKey}'] != null);");
        });

        public static string IsBrowserDriverLoaded { get { return _isBrowserDriverLoaded.Value; } }

        #endregion
    }
}
