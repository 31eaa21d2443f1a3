/*
 * Declares the shared enums for extension kinds, validation error codes, window types and keyboard
 * modifier flags; ValidationResult stores the first two.
 */
using System;

namespace Recorder.Plugins
{
    public enum ExtensionType
    {
        None = 0,
        /// <summary>
        /// Values after None are implicit, so JavaBridge is 1 and VMwareHorizon is 8; inserting a
        /// member shifts every later number.
        /// </summary>
        JavaBridge,
        Chrome,
        Firefox,
        Edge,
        EdgeChromium,
        Citrix,
        WindowsRdp,
        VMwareHorizon,
    };

    public enum ValidationErrorCode
    {
        None = 0,
        GenericExtensionRequired,
        GenericAdminRequired,
        RemoteRuntimeNotRunning,
        RemoteIncompatibleRuntime,
        RemoteDriverVersionMismatch,
        RemoteGenericExtensionRequired,
        IEFlashAndSilverlightOnlySupport,
        IEModeTabBlockedInEdge,
        IEProtectedMode,
        BrowserIsNotSupported,
        BrowserMultipleProfiles,
        BrowserWindowExtensionNotWorking,
        BrowserExtensionFileUrlNotEnabled,
        BrowserTabContentInaccessible,
        SapGuiInternalError,
        SapGuiNotInstalled,
        SapGuiScriptingDisabledByAdministrator,
        SapGuiScriptingDisabledByUser,
        SapGuiScriptingWarnOnAttach,
        SapGuiScriptingWarnOnConnection,
    };

    public enum WindowType
    {
        None = 0,
        IE = 1,
        Browser = 2,
        SAP = 3,
        Java = 4,
        Remote = 5
    }

    [Flags]
    public enum KeyModifiers : uint
    {
        None = 0,
        Ctrl = 1,
        Alt = 2,
        Win = 4,
        /// <summary>
        /// Combines the first three flags into 7; Shift (8) is left out, so a Shift-only press does
        /// not match this mask.
        /// </summary>
        FocusChanging = (Ctrl | Alt | Win),
        Shift = 8,
    }
}
