/*
 * Runs JSON requests against an embedded browser through an injected driver script. `Handle` first
 * merges any requested metadata into the request: position data, redirect permissions, or both. It
 * then makes sure the driver is present. On first use that means running the arguments script from
 * `CodeGenScripts`, then the driver script, then checking again. Finally it hands the input JSON
 * to `RequestRepeater`. `HandleTyped` deserializes the raw string result into a typed response.
 * The two driver scripts are each loaded once per process. Runtime content scripts are inserted
 * into each one after its leading block comment, if it has one.
 */
using System;
using UiPath.ManagedDotNetHook;
using UiPath.Code.Shared.BrowserNative;
using UiPath.Code.Shared.BrowserRequests;
using System.Threading.Tasks;
using UiPath.SharedResources.Browser;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// Extension for embedded browser that handles running script on
    /// a per request (BaseRequest) basis.
    /// </summary>
    static class IBrowserScriptExtensions
    {
        private static string ConcatExtraPageWorldCode(string code, string extraPageCode)
        {
            int beginCodeExecIndex = 0;

            if(code.StartsWith("/*"))
            {
                // inject after initial comment
                int endCommentIdx = code.IndexOf("*/");
                if (endCommentIdx != -1)
                {
                    beginCodeExecIndex = endCommentIdx + "*/".Length;
                }
            }

           return code.Insert(beginCodeExecIndex, extraPageCode);
        }

        //script code
        private static readonly Lazy<string> _BrowserExtraPageWorldCode = new Lazy<string>(() =>
        {
            // When this is empty, neither driver script is changed. It is fetched once and shared
            // by both lazy scripts below.
            return BrowserDriverRuntime.GetRuntimeContentScripts();
        });

        private static readonly Lazy<string> _BrowserDriver_For_EmbeddedBrowser = new Lazy<string>(() =>
        {
            WebAppLogger.Info("Loading BrowserDriver_For_EmbeddedBrowser.");
            string originalScript = BrowserDriverScripts.GetScript("BrowserDriver_For_EmbeddedBrowser");
            return (_BrowserExtraPageWorldCode.Value.Length > 0) ? ConcatExtraPageWorldCode(originalScript, _BrowserExtraPageWorldCode.Value) : originalScript;
        });
        /// <summary>
        /// Run by `SetupBrowserDriver` after the arguments script.
        /// </summary>
        private static string BrowserDriver_For_EmbeddedBrowser { get { return _BrowserDriver_For_EmbeddedBrowser.Value; } }


        private static readonly Lazy<string> _BrowserDriver_Content_PageWorld = new Lazy<string>(() =>
        {
            WebAppLogger.Info("Loading BrowserDriver_Content_PageWorld.");
            string originalScript = BrowserDriverScripts.GetScript("BrowserDriver_Content_PageWorld");
            return (_BrowserExtraPageWorldCode.Value.Length > 0) ? ConcatExtraPageWorldCode(originalScript, _BrowserExtraPageWorldCode.Value) : originalScript;
        });
        /// <summary>
        /// Public because `CodeGenScripts` embeds it in the driver's init arguments as
        /// `scriptPagePrelude`.
        /// </summary>
        public static string BrowserDriver_Content_PageWorld { get { return _BrowserDriver_Content_PageWorld.Value; } }

        //handling
        public static async Task<RequestResult<ResponseType>> HandleTyped<ResponseType>(this IBrowser browser, IScriptInputs scriptInputs) where ResponseType : BaseResponse
        {
            RequestResultRaw rawResult = await browser.Handle(scriptInputs);
            // A failed status is passed on with no data.
            if (rawResult.Status != RequestResultCode.Success)
            {
                return new RequestResult<ResponseType>(rawResult.Status);
            }

            // The data must be a JSON string. Any other type, or null, is reported as
            // `InvalidScriptResultJson`.
            if (rawResult.Data is string jsonResponse)
            {
                if (!JsonTools.JsonTo<ResponseType>(jsonResponse, out ResponseType responseType))
                {
                    WebAppLogger.Error("Failed to parse to ResponseType: " + typeof(ResponseType).Name + " the jsonResponse: " + jsonResponse);
                    return new RequestResult<ResponseType>(RequestResultCode.InvalidScriptResultJson);
                }

                return new RequestResult<ResponseType>(responseType);
            }

            WebAppLogger.Error("Received invalid data for ResposeType: " + typeof(ResponseType).Name);
            return new RequestResult<ResponseType>(RequestResultCode.InvalidScriptResultJson);
        }

        public static async Task<RequestResultRaw> Handle(this IBrowser browser, IScriptInputs scriptInputs)
        {
            using (new PerfCounter(nameof(IBrowserScriptExtensions) + "." + nameof(Handle)))
            {
                // A null here means position data was requested but could not be obtained.
                if (ProcessRequestMetadata(scriptInputs, browser) == null)
                {
                    return Error(RequestResultCode.ScriptBrowserPositionDataFailed, "");
                }

                // Check if scripts needed for communicating with the browser are loaded and setup if this hasn't been done yet for the browser
                if (await SetupBrowserDriver(browser) != RequestResultCode.Success)
                {
                    return Error(RequestResultCode.UtilityScriptsSetupFailed, "BrowserDriver scripts setup failed.");
                }

                // Reached only after the driver check succeeds. The timeout from the inputs is
                // passed on unchanged.
                return await RequestRepeater.ExecuteScript(browser, scriptInputs.InputJson, scriptInputs.Timeout);
            }
        }
        /// <summary>
        /// Returns the topmost window's top-left corner as the origin, the browser's offset from
        /// it, and the browser's size. Each value is truncated to int, and null is returned if any
        /// step fails. For example, a window at (100,50) and a browser at (110.7,80.2) sized
        /// 800.9x600 give origin (100,50), offset (10,30) and size (800,600).
        /// </summary>
        public static BrowserPositionData GetBrowserPositionData(this IBrowser browser)
        {
            IFrameworkTools frameworkTools = FrameworkToolsFactory.CreateTools(browser.BrowserWindow);
            if (frameworkTools == null)
            {
                WebAppLogger.Error("GetBrowserPositionData failed - no position getter.");
                return null;
            }

            System.Windows.Rect? browserRect = frameworkTools.GetElementPosition(browser.VisualElement);
            if (browserRect == null)
            {
                WebAppLogger.Error("GetBrowserPositionData failed - could not get embedded browser position.");
                return null;
            }

            var rrBrowser = browserRect.Value;
            System.Windows.Rect? topmostRect = frameworkTools.GetTopmostWindowPosition(browser.VisualElement);
            if (topmostRect == null)
            {
                WebAppLogger.Error("GetBrowserPositionData failed - could not get topmost window position.");
                return null;
            }

            System.Windows.Rect windowRect = topmostRect.Value;
            int originX = (int)windowRect.Left;
            int originY = (int)windowRect.Top;

            // Each coordinate is truncated before subtracting, so the offsets are whole-pixel
            // differences.
            int offsetX = (int)rrBrowser.Left - originX;
            int offsetY = (int)rrBrowser.Top - originY;

            return new BrowserPositionData(originX, originY, offsetX, offsetY, (int)rrBrowser.Width, (int)rrBrowser.Height);
        }

        /// <summary>
        /// Merges metadata into `input.RequestRaw` according to `input.Flags`. Both flags may
        /// apply. Null is returned only when position data was needed and could not be retrieved.
        /// </summary>
        private static string ProcessRequestMetadata(IScriptInputs input, IBrowser browser)
        {
            // We handle append the metadata to the message to be sent to the WPF side
            if (input.Flags.HasFlag(MetadataFlags.NeedsPositionData))
            {
                WebAppLogger.Info("ScriptRequestHandler.Handle - needs position data");
                BrowserPositionData positionMetadata = browser.GetBrowserPositionData();
                if (positionMetadata == null)
                {
                    WebAppLogger.Error("GenerateScriptInputs - could not get browser position data");
                    return null;
                }

                JsonTools.Merge(input.RequestRaw, positionMetadata);
            }

            // We handle append the metadata to the message to be sent to the WPF side
            if (input.Flags.HasFlag(MetadataFlags.NeedsRedirectPermissions))
            {
                // these permissions only affect behavior for active recording
                var redirectPermissions = new RedirectPermissions(isPartSpec: browser.IsModeSingleFrame == false, requiresPressedMouseButton: true);
                // `isPartSpec` is true whenever the browser is not in single-frame mode, and a
                // pressed mouse button is always required.
                JsonTools.Merge(input.RequestRaw, redirectPermissions);
            }

            return input.InputJson;
        }

        /// <summary>
        /// If the driver is already present, nothing is loaded. Otherwise the arguments are set on
        /// `window` before the driver script executes.
        /// </summary>
        private static async Task<RequestResultCode> SetupBrowserDriver(this IBrowser browser)
        {
            using (new PerfCounter(nameof(IBrowserScriptExtensions) + "." + nameof(SetupBrowserDriver)))
            {
                if (await browser.IsBrowserDriverLoaded())
                {
                    return RequestResultCode.Success;
                }

                #region Load_BlockClick_Script
                WebAppLogger.Info("SetupBrowserDriver - loading BrowserDriver_For_EmbeddedBrowser.js for browser " + browser.Id);

                //first setup the script args
                string codeScript = CodeGenScripts.GetBrowserDriverArgsScript(browser.IsModeSingleFrame);
                // The results of both `ExecuteScript` calls are not inspected. Success is decided
                // only by the recheck at the end.
                await browser.ExecuteScript(codeScript);

                //Execute script
                await browser.ExecuteScript(BrowserDriver_For_EmbeddedBrowser);

                WebAppLogger.Info("SetupBrowserDriver - setup done for browser " + browser.Id);

                // A driver that still cannot be detected after loading gives
                // `ScriptBrowserDriverLoadFailed`.
                return await browser.IsBrowserDriverLoaded() ? RequestResultCode.Success : RequestResultCode.ScriptBrowserDriverLoadFailed;
                #endregion
            }
        }

        /// <summary>
        /// True only when the check script succeeds and returns boolean true. A failed check is
        /// logged and treated as not loaded, so `SetupBrowserDriver` goes on to load the driver.
        /// </summary>
        private static async Task<bool> IsBrowserDriverLoaded(this IBrowser browser)
        {
            RequestResultRaw loadedResult = await browser.ExecuteScript(CodeGenScripts.IsBrowserDriverLoaded);
            if (loadedResult.Status != RequestResultCode.Success)
            {
                WebAppLogger.Error("ScriptRequestHandler.IsBrowserDriverLoaded - scripts loaded check failed.");
                return false;
            }

            if (loadedResult.Data is bool isBrowserDriverLoaded && isBrowserDriverLoaded)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Logs the code and details, and returns a result with no data.
        /// </summary>
        private static RequestResultRaw Error(RequestResultCode code, string errorMsg)
        {
            WebAppLogger.Error($"IBrowserScriptExtensions.Handle error={code} details:{errorMsg}");
            return new RequestResultRaw(code);
        }
    }
}
