using System;
using System.Collections.Generic;
using System.Drawing;
using Recorder.Plugins;
using UiPath;
using UiPath.Recorder.Contracts.LowLevel;

namespace Examples
{
    /// <summary>
    /// Plays the recorder: describes screen elements to the UI driver, loads the plug-in and feeds
    /// it events.
    /// </summary>
    internal static class RecorderExample
    {
        /// <summary>
        /// These are the Windows virtual-key codes for left Shift and left Ctrl.
        /// </summary>
        private const uint VK_LSHIFT = 0xA0, VK_LCONTROL = 0xA2;

        public static void Run()
        {
            // Elements added to this list describe the screen, and DescribeWindows later adds
            // handles 1 to 8 to the same list.
            var screen = UiFactory.Instance.Elements;
            // The rectangle covers x 10 to 110 and y 20 to 50, so the point (50,30) lies on this
            // button and (900,900) lies outside both elements.
            screen.Add(new UiElement
            {
                Hwnd = 100, TopHwnd = 100, Selector = "<html app='chrome.exe' title='Shop' /><webctrl tag='BUTTON' aaname='Buy' />",
                ScreenRect = new Rectangle(10, 20, 100, 30), SuggestedWindowType = (int)WindowType.Browser,
                Attributes = { ["url"] = "https://shop.example/cart", ["aaname"] = "Buy" }
            });
            // TopHwnd differs from Hwnd, as for a child of a top-level window. HasFocus marks this
            // element as the focused one.
            screen.Add(new UiElement
            {
                Hwnd = 200, TopHwnd = 201, Selector = "<wnd app='notepad.exe' /><ctrl role='editable text' />",
                ScreenRect = new Rectangle(300, 300, 200, 20), HasFocus = true, Attributes = { ["name"] = "Text Editor" }
            });

            var plugin = new DriverPlugin();
            // Prints every recorded event as JSON as it is raised.
            plugin.RecEvent += (sender, e) => Console.WriteLine("  event: " + e.RecData.AsJson());

            Console.WriteLine("1. Mouse");
            var click = Feed(plugin, new MouseEventArgs(MouseType.LeftClick, new Point(50, 30)), "left click on the Buy button");
            // Feed returns the same event args, so the store can be read after the plug-in ran.
            // The output shows "(none)" when the key was not set.
            Console.WriteLine($"  store {DriverSharedData.BrowserUrlStoreKey} = {(click.Store.Get(DriverSharedData.BrowserUrlStoreKey, out string url) ? url : "(none)")}");
            Feed(plugin, new MouseEventArgs(MouseType.LeftClick, new Point(900, 900)), "left click where no element is");
            Feed(plugin, new MouseEventArgs(MouseType.MouseMove, new Point(50, 30)), "mouse move");

            Console.WriteLine("2. Keyboard");
            // Three key downs in a row with no key up in between; only 'C' is released afterwards.
            foreach (char key in "ABC")
            {
                Feed(plugin, new KbEventArgs(KbType.KeyDown, key), $"key down '{key}'");
            }
            Feed(plugin, new KbEventArgs(KbType.KeyUp, 'C'), "key up 'C'");
            // Each modifier stays down for exactly one key event between its own down and up.
            Feed(plugin, new KbEventArgs(KbType.KeyDown, VK_LSHIFT), "key down LeftShift");
            Feed(plugin, new KbEventArgs(KbType.KeyDown, 'D'), "key down 'D' with Shift held");
            Feed(plugin, new KbEventArgs(KbType.KeyUp, VK_LSHIFT), "key up LeftShift");
            Feed(plugin, new KbEventArgs(KbType.KeyDown, VK_LCONTROL), "key down LeftCtrl");
            Feed(plugin, new KbEventArgs(KbType.KeyDown, 'C'), "key down 'C' with Ctrl held");
            Feed(plugin, new KbEventArgs(KbType.KeyUp, VK_LCONTROL), "key up LeftCtrl");
            Feed(plugin, new KbEventArgs(KbType.KeyDown, 0xFF), "key down 0xFF");

            Console.WriteLine("3. Requests through the store");
            // Store entries are set on the event before it reaches the plug-in.
            Feed(plugin, new MouseEventArgs(MouseType.MouseMove, new Point(0, 0)), "mouse move, GetInfoFromFocusOnNextEvent", ("GetInfoFromFocusOnNextEvent", true));
            Feed(plugin, new KbEventArgs(KbType.KeyUp, 'E'), "key up, GetInfoFromPointOnNextEvent (50,30)", ("GetInfoFromPointOnNextEvent", new Point(50, 30)));
            Feed(plugin, new MouseEventArgs(MouseType.LeftClick, new Point(50, 30)), "left click, SkipSelectorGeneration", ("SkipSelectorGeneration", true));
            // Enable_JavaExtension is sent as false next to the two flags that are true.
            Feed(plugin, new MouseEventArgs(MouseType.RightClick, new Point(50, 30)), "right click, Enable_ComputeIndex_BrowserExt and Enable_BrowserExtensions",
                ("Enable_ComputeIndex_BrowserExt", true), ("Enable_BrowserExtensions", true), ("Enable_JavaExtension", false));
            Console.WriteLine($"  flags the driver got: {UiFactory.Instance.LastTaskMiningFlags}");

            Console.WriteLine("4. Window validation");
            // The elements for handles 1 to 8 must be added before they are validated; 9999 gets
            // no element.
            DescribeWindows(screen);
            Validate(1, WindowType.Browser, "elevated window");
            Validate(2, WindowType.Browser, "Chrome without its extension");
            Validate(3, WindowType.Browser, "remote element of Chrome without its extension");
            Validate(4, WindowType.Browser, "Chrome with several profiles");
            Validate(5, WindowType.Java, "Java window without the bridge");
            Validate(6, WindowType.Remote, "Citrix session with a driver version mismatch");
            Validate(7, WindowType.SAP, "SAP, scripting disabled by the user");
            Validate(8, WindowType.SAP, "SAP, scripting enabled");
            Validate(9999, WindowType.Browser, "unknown handle");

            Console.WriteLine("5. Virtual keys");
            Console.WriteLine($"  0x0D -> {VirtualKeyTools.VkToString(0x0D)}");
            Console.WriteLine($"  'A' with Shift -> {VirtualKeyTools.VkWithModsToString('A', KeyModifiers.Shift)}");
            Console.WriteLine($"  0x7B (F12) -> {VirtualKeyTools.VkToString(0x7B)}");
        }

        /// <summary>
        /// Keyboard args go to OnKbEvent and everything else goes to OnMouseEvent, so an args type
        /// that is neither would pass null. The same args are returned so the caller can read their
        /// store.
        /// </summary>
        private static T Feed<T>(DriverPlugin plugin, T e, string what, params (string key, object value)[] store) where T : LowLevelEventArgs
        {
            Console.WriteLine(what);
            foreach (var (key, value) in store)
            {
                e.Store.Set(key, value);
            }
            if (e is KbEventArgs kb)
            {
                plugin.OnKbEvent(kb);
            }
            else
            {
                plugin.OnMouseEvent(e as MouseEventArgs);
            }
            return e;
        }

        private static void DescribeWindows(List<UiElement> screen)
        {
            // Baseline Chrome: the extension is needed but not installed, and the element is
            // local. Each copy below changes only the keys it names.
            var chrome = new Dictionary<string, object>
            {
                ["isbrowser"] = true, ["browserName"] = UiBrowserName.Chrome, ["isBrowserExtensionNeeded"] = true,
                ["isBrowserExtensionInstalled"] = false, ["isRemoteElement"] = 0
            };
            screen.Add(new UiElement { Hwnd = 1, IsElevated = true });
            // A new dictionary for each element, so a change to one never reaches chrome or the
            // others.
            screen.Add(new UiElement { Hwnd = 2, Attributes = new Dictionary<string, object>(chrome) });
            // Same as handle 2, but with a remote element.
            screen.Add(new UiElement { Hwnd = 3, Attributes = new Dictionary<string, object>(chrome) { ["isRemoteElement"] = 1 } });
            // The extension is installed here, and the browser runs with several profiles.
            screen.Add(new UiElement
            {
                Hwnd = 4,
                Attributes = new Dictionary<string, object>(chrome) { ["isBrowserExtensionInstalled"] = true, ["isBrowserRunningWithMultipleProfiles"] = true }
            });
            // A Java window with the bridge disabled.
            screen.Add(new UiElement { Hwnd = 5, Attributes = { ["IsJavaWindow"] = true, ["IsUiPathJavaBridgeEnabled"] = false, ["jrepath"] = "/opt/jre" } });
            // Every Citrix check passes except the driver version: 23.10 is not among 22.4 and
            // 22.10.
            screen.Add(new UiElement
            {
                Hwnd = 6, RemoteExtension = UiRemoteExtension.Citrix,
                Attributes =
                {
                    ["isRemotePluginInstalled"] = true, ["isRemoteRuntimeRunning"] = true, ["isValidRemoteRuntimeVersion"] = true,
                    ["isValidRemoteDriverVersion"] = false, ["driverVersion"] = "23.10", ["remoteDriverVersions"] = new[] { "22.4", "22.10" }
                }
            });
            // SAP with scripting disabled by the user, against handle 8: SAPCli with scripting
            // enabled.
            screen.Add(new UiElement { Hwnd = 7, Strategy = UiSelectorStrategy.SAP, Attributes = { ["sapScriptingStatus"] = UiSapScriptingStatus.DisabledByUser } });
            screen.Add(new UiElement { Hwnd = 8, Strategy = UiSelectorStrategy.SAPCli, Attributes = { ["sapScriptingStatus"] = UiSapScriptingStatus.Enabled } });
        }

        private static void Validate(int hwnd, WindowType type, string what)
        {
            ValidationResult result = DriverTools.ValidateHwnd(hwnd, type);
            // A null result is printed as "null".
            Console.WriteLine($"  {what} ({type}, hwnd {hwnd}): {result?.ToJsonString() ?? "null"}");
        }
    }
}
