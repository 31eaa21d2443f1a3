using System;
using System.Collections.Generic;
using UiPath;

namespace Recorder.Plugins
{
    public static class DriverTools
    {
        /// <summary>
        /// The node is disposed when validation returns, so the result must not hold it.
        /// </summary>
        public static ValidationResult ValidateHwnd(int hwnd, WindowType windowType)
        {
            using (var node = UiNodeWrapper.FromHwnd(hwnd))
            {
                return ValidateNode(node, windowType);
            }
        }

        /// <summary>
        /// Null means no problem found or nothing to validate. Elevation is checked before any
        /// window-type check, so an elevated window always reports admin required.
        /// </summary>
        private static ValidationResult ValidateNode(UiNodeWrapper node, WindowType windowType)
        {
            if (node == null)
            {
                return null;
            }
            if (node.IsElevated())
            {
                return new ValidationResult(ValidationErrorCode.GenericAdminRequired, ExtensionType.None);
            }

            switch (windowType)
            {
                case WindowType.IE:
                case WindowType.Browser:
                    return ValidateBrowser(node);

                case WindowType.Remote:
                    return ValidateRemote(node);

                case WindowType.Java:
                    return ValidateJava(node);

                case WindowType.SAP:
                    return ValidateSap(node);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure wins; non-browser nodes and
        /// unsupported names return before the extension checks.
        /// </summary>
        private static ValidationResult ValidateBrowser(UiNodeWrapper node)
        {
            if (!node.GetValueOrDefault<bool>("isbrowser"))
            {
                return null;
            }

            if (!node.TryGetValue("browserName", out UiBrowserName browserName) || !IsBrowserSupported(browserName))
            {
                return new ValidationResult(ValidationErrorCode.BrowserIsNotSupported, ExtensionType.None);
            }

            // The IE-mode and protected-mode checks apply only when the browser name is Any.
            if (browserName == UiBrowserName.Any)
            {
                if (node.GetValueOrDefault<bool>("isBlockedIEModeTabInEdge"))
                {
                    return new ValidationResult(ValidationErrorCode.IEModeTabBlockedInEdge, ExtensionType.Edge);
                }
                else if (node.GetValueOrDefault<bool>("isIEWithProtectedMode"))
                {
                    return new ValidationResult(ValidationErrorCode.IEProtectedMode, ExtensionType.None);
                }
            }

            if (IsFlashOrSilverlight(node))
            {
                return new ValidationResult(ValidationErrorCode.IEFlashAndSilverlightOnlySupport, ExtensionType.None);
            }

            // Browsers that need no extension are valid here, even if it is not installed.
            if (!node.GetValueOrDefault<bool>("isBrowserExtensionNeeded"))
            {
                return null;
            }

            if (!node.GetValueOrDefault<bool>("isBrowserExtensionInstalled"))
            {
                // Remote elements are signalled by the integer 1, not by a bool.
                if (node.GetValueOrDefault<int>("isRemoteElement") == 1)
                {
                    return new ValidationResult(ValidationErrorCode.RemoteGenericExtensionRequired, GetBrowserExtensionType(browserName));
                }

                return new ValidationResult(ValidationErrorCode.GenericExtensionRequired, GetBrowserExtensionType(browserName));
            }

            if (node.GetValueOrDefault<bool>("isBrowserRunningWithMultipleProfiles"))
            {
                return new ValidationResult(ValidationErrorCode.BrowserMultipleProfiles, GetBrowserExtensionType(browserName));
            }

            if (node.GetValueOrDefault<bool>("isBrowserFileUrlError"))
            {
                return new ValidationResult(ValidationErrorCode.BrowserExtensionFileUrlNotEnabled, GetBrowserExtensionType(browserName));
            }

            if (!node.GetValueOrDefault<bool>("isExtensionWorkingForBrowserWindow"))
            {
                return new ValidationResult(ValidationErrorCode.BrowserWindowExtensionNotWorking, GetBrowserExtensionType(browserName));
            }

            if (node.GetValueOrDefault<bool>("isBrowserTabContentInaccessible"))
            {
                return new ValidationResult(ValidationErrorCode.BrowserTabContentInaccessible, GetBrowserExtensionType(browserName));
            }

            return null;
        }

        private static ValidationResult ValidateRemote(UiNodeWrapper node)
        {
            if (node == null)
            {
                return null;
            }

            if (!node.GetValueOrDefault<bool>("isRemotePluginInstalled"))
            {
                return new ValidationResult(ValidationErrorCode.GenericExtensionRequired, GetRemoteExtensionType(node.RemoteExtensionType));
            }

            if (!node.GetValueOrDefault<bool>("isRemoteRuntimeRunning"))
            {
                return new ValidationResult(ValidationErrorCode.RemoteRuntimeNotRunning, GetRemoteExtensionType(node.RemoteExtensionType));
            }

            if (!node.GetValueOrDefault<bool>("isValidRemoteRuntimeVersion"))
            {
                return new ValidationResult(ValidationErrorCode.RemoteIncompatibleRuntime, GetRemoteExtensionType(node.RemoteExtensionType));
            }

            // The mismatch result carries both versions so the message can list them; either may
            // be null if missing.
            if (!node.GetValueOrDefault<bool>("isValidRemoteDriverVersion"))
            {
                var marketplaceDriverVersion = node.GetValueOrDefault<string>("driverVersion");
                var supportedHostDriverVersions = node.GetValueOrDefault<string[]>("remoteDriverVersions");
                return new ValidationResult_RemoteVersionMismatch(GetRemoteExtensionType(node.RemoteExtensionType), marketplaceDriverVersion, supportedHostDriverVersions);
            }

            return null;
        }

        private static ValidationResult ValidateJava(UiNodeWrapper node)
        {
            if (node.GetValueOrDefault<bool>("IsJavaWindow") && !node.GetValueOrDefault<bool>("IsUiPathJavaBridgeEnabled"))
            {
                string jrePath = node.GetValueOrDefault<string>("jrepath");
                return new ValidationResult_JavaExtensionRequired(jrePath);
            }

            return null;
        }

        /// <summary>
        /// Only SAP and SAPCli selector strategies are checked; an unrecognized scripting status is
        /// treated as an internal error.
        /// </summary>
        private static ValidationResult ValidateSap(UiNodeWrapper node)
        {
            UiSelectorStrategy strat = node.SelectorStrategy;
            if (strat != UiSelectorStrategy.SAP && strat != UiSelectorStrategy.SAPCli)
            {
                // no SAP validation required
                return null;
            }

            var sapScriptingStatus = node.GetValueOrDefault<UiSapScriptingStatus>("sapScriptingStatus");

            if (sapScriptingStatus == UiSapScriptingStatus.Enabled)
            {
                return null;
            }

            switch (sapScriptingStatus)
            {
                case UiSapScriptingStatus.SapGuiNotInstalled:
                    return new ValidationResult(ValidationErrorCode.SapGuiNotInstalled, ExtensionType.None);
                case UiSapScriptingStatus.DisabledByAdministrator:
                    return new ValidationResult(ValidationErrorCode.SapGuiScriptingDisabledByAdministrator, ExtensionType.None);
                case UiSapScriptingStatus.DisabledByUser:
                    return new ValidationResult(ValidationErrorCode.SapGuiScriptingDisabledByUser, ExtensionType.None);
                case UiSapScriptingStatus.WarnOnAttach:
                    return new ValidationResult(ValidationErrorCode.SapGuiScriptingWarnOnAttach, ExtensionType.None);
                case UiSapScriptingStatus.WarnOnOpenConnection:
                    return new ValidationResult(ValidationErrorCode.SapGuiScriptingWarnOnConnection, ExtensionType.None);
                default:
                    return new ValidationResult(ValidationErrorCode.SapGuiInternalError, ExtensionType.None);
            }
        }

        private static bool IsBrowserSupported(UiBrowserName browserName)
        {
            // Unknown and CefBrowser count as supported, but GetBrowserExtensionType maps them to
            // no extension.
            return browserName == UiBrowserName.Any || browserName == UiBrowserName.Firefox || browserName == UiBrowserName.Chrome
                || browserName == UiBrowserName.Edge || browserName == UiBrowserName.EdgeChromium || browserName == UiBrowserName.CefBrowser
                || browserName == UiBrowserName.Unknown;
        }

        private static bool IsFlashOrSilverlight(UiNodeWrapper node)
        {
            // detect flash or silverlight controls - we just don't care about those

            string tag = node.GetValueOrDefault<string>("tag")?.ToLowerInvariant();
            // Comparisons are case-insensitive through lowercasing; a missing value gives null,
            // which matches nothing.
            if (tag == "object" || tag == "embed")
            {
                // flash
                return true;
            }

            string cls = node.GetValueOrDefault<string>("cls")?.ToLowerInvariant();
            if (cls == "geckofpsandboxchildwindow" || cls == "geckopluginwindow")
            {
                // flash
                return true;
            }

            string aaName = node.GetValueOrDefault<string>("aaname")?.ToLowerInvariant();
            if (aaName == "silverlight control")
            {
                // silverlight
                return true;
            }

            return false;
        }

        private static ExtensionType GetBrowserExtensionType(UiBrowserName browserName)
        {
            switch (browserName)
            {
                case UiBrowserName.Chrome:
                    return ExtensionType.Chrome;
                case UiBrowserName.Firefox:
                    return ExtensionType.Firefox;
                case UiBrowserName.Edge:
                case UiBrowserName.EdgeChromium:
                    return ExtensionType.EdgeChromium;
                default:
                    return ExtensionType.None;
            }
        }

        private static ExtensionType GetRemoteExtensionType(UiRemoteExtension remoteExtension)
        {
            switch (remoteExtension)
            {
                case UiRemoteExtension.Citrix:
                    return ExtensionType.Citrix;
                case UiRemoteExtension.RDP:
                    return ExtensionType.WindowsRdp;
                case UiRemoteExtension.VMware_Horizon:
                    return ExtensionType.VMwareHorizon;
                default:
                    return ExtensionType.None;
            }
        }
    }
}
