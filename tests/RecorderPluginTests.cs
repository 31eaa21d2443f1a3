using System.Collections.Generic;
using System.Drawing;
using Recorder.Plugins;
using UiPath;
using UiPath.Recorder.Contracts.LowLevel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The UI driver stand-in is one per process, so every recorder test lives in this class and
    /// describes its own screen.
    /// </summary>
    public class RecorderPluginTests
    {
        /// <summary>
        /// Shift goes down on the left key and comes up on the right one, so the plugin must treat
        /// the two as one modifier.
        /// </summary>
        private const uint VK_LSHIFT = 0xA0, VK_RSHIFT = 0xA1;

        private readonly List<UiNodeRecData> _events = new List<UiNodeRecData>();
        private readonly DriverPlugin _plugin = new DriverPlugin();
        /// <summary>
        /// This covers x 10 to 109 and y 20 to 49, so (50,30) lands on the button and (900,900) on
        /// nothing.
        /// </summary>
        private readonly UiElement _button = new UiElement
        {
            Hwnd = 100, TopHwnd = 101, Selector = "<webctrl tag='BUTTON' />", ScreenRect = new Rectangle(10, 20, 100, 30),
            Attributes = { ["url"] = "https://shop.example/" }
        };
        /// <summary>
        /// This is the only focused element, so keyboard events report it.
        /// </summary>
        private readonly UiElement _textBox = new UiElement
        {
            Hwnd = 200, TopHwnd = 201, Selector = "<ctrl role='editable text' />", ScreenRect = new Rectangle(0, 100, 50, 20), HasFocus = true
        };

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from this two-element
        /// screen even though UiFactory.Instance is shared.
        /// </summary>
        public RecorderPluginTests()
        {
            UiFactory.Instance.Elements.Clear();
            UiFactory.Instance.Elements.AddRange(new[] { _button, _textBox });
            // The cast assumes the plugin reports only UiNodeRecData.
            _plugin.RecEvent += (sender, e) => _events.Add((UiNodeRecData)e.RecData);
        }

        private MouseEventArgs Mouse(MouseType type, int x, int y, string storeKey = null, object storeValue = null)
        {
            var e = new MouseEventArgs(type, new Point(x, y));
            if (storeKey != null) e.Store.Set(storeKey, storeValue);
            _plugin.OnMouseEvent(e);
            return e;
        }

        private void Key(KbType type, uint vk, string storeKey = null, object storeValue = null)
        {
            var e = new KbEventArgs(type, vk);
            if (storeKey != null) e.Store.Set(storeKey, storeValue);
            _plugin.OnKbEvent(e);
        }

        [Fact]
        public void LeftClick_OnElement_ReportsItAndStoresTheUrl()
        {
            var click = Mouse(MouseType.LeftClick, 50, 30);
            // The driver throws for a point with no element. The plugin must absorb that and
            // report nothing, or this call would fail the test.
            Mouse(MouseType.LeftClick, 900, 900);
            Mouse(MouseType.MouseMove, 50, 30);

            var data = Assert.Single(_events);
            Assert.Equal((100, 101, "<webctrl tag='BUTTON' />"), (data.WindowHandle, data.TopWindowHandle, data.Selector));
            Assert.Equal(new Rectangle(10, 20, 100, 30), data.ScreenRectangle);
            Assert.True(data.LatencyMs >= 0);
            // AsJson names the field "Selector", unlike the driver's lower-case "selector".
            Assert.Contains("\"Selector\":\"<webctrl tag='BUTTON' />\"", data.AsJson());
            Assert.True(click.Store.Get(DriverSharedData.BrowserUrlStoreKey, out string url));
            Assert.Equal("https://shop.example/", url);
        }

        [Fact]
        public void Typing_ReportsTheFocusedElementOnKeyDownWithHeldModifiers()
        {
            // Worked sequence: A down is reported with None, and A up is not. LSHIFT down is
            // reported with None, since shift is not yet held. B down carries Shift. RSHIFT up
            // clears it, so C carries None. 0xFF is not reported. That makes four events.
            Key(KbType.KeyDown, 'A');
            Key(KbType.KeyUp, 'A');
            Key(KbType.KeyDown, VK_LSHIFT);
            Key(KbType.KeyDown, 'B');
            Key(KbType.KeyUp, VK_RSHIFT);
            Key(KbType.KeyDown, 'C');
            Key(KbType.KeyDown, 0xFF);

            Assert.Equal(4, _events.Count);
            Assert.All(_events, e => Assert.Equal(200, e.WindowHandle));
            Assert.Equal(new List<KeyModifiers> { KeyModifiers.None, KeyModifiers.None, KeyModifiers.Shift, KeyModifiers.None },
                _events.ConvertAll(e => e.ModifierFlags));
            Assert.Equal(new List<uint> { 'A', VK_LSHIFT, 'B', 'C' }, _events.ConvertAll(e => e.KbEventInfo.VkCode));
        }

        [Fact]
        public void StoreRequests_ChooseTheElementAndTheDriverFlags()
        {
            // A move normally reports nothing, and a key up likewise. The store requests make
            // these report the focused element (200) and the element at the point (100).
            // SkipSelectorGeneration suppresses the click's report.
            Mouse(MouseType.MouseMove, 50, 30, "GetInfoFromFocusOnNextEvent", true);
            Key(KbType.KeyUp, 'E', "GetInfoFromPointOnNextEvent", new Point(50, 30));
            Mouse(MouseType.LeftClick, 50, 30, "SkipSelectorGeneration", true);
            var e = new MouseEventArgs(MouseType.RightClick, new Point(50, 30));
            e.Store.Set("Enable_ComputeIndex_Java", true);
            e.Store.Set("Enable_RemoteExtension", true);
            e.Store.Set("Enable_BrowserExtensions", false);
            _plugin.OnMouseEvent(e);

            Assert.Equal(new[] { 200, 100, 100 }, _events.ConvertAll(d => d.WindowHandle));
            // The flags come from the last lookup, the right click. The Java and remote requests
            // map to these two flags, and a false browser request adds none.
            Assert.Equal(UiTaskMiningFlags.Index_JavaAccessBridge | UiTaskMiningFlags.EnableExtension_Remote, UiFactory.Instance.LastTaskMiningFlags);
        }

        [Fact]
        public void FocusCache_AfterTwoMatchingLookups_ReportsTheCachedElementUntilAClick()
        {
            Key(KbType.KeyDown, 'A');
            Key(KbType.KeyDown, 'B');
            Key(KbType.KeyDown, 'C');
            _textBox.HasFocus = false;
            UiFactory.Instance.Elements.Add(new UiElement { Hwnd = 300, ScreenRect = new Rectangle(0, 200, 10, 10), HasFocus = true });
            Key(KbType.KeyDown, 'D');
            Mouse(MouseType.MouseMove, 0, 0);
            Key(KbType.KeyDown, 'E');

            // A, B and C report 200. D still reports the cached 200 after focus has moved to 300.
            // E, after the mouse event, reports 300.
            Assert.Equal(new[] { 200, 200, 200, 200, 300 }, _events.ConvertAll(e => e.WindowHandle));
        }

        [Fact]
        public void ValidateHwnd_ReportsWhatTheWindowLacks()
        {
            UiFactory.Instance.Elements.Add(new UiElement
            {
                Hwnd = 2,
                Attributes = { ["isbrowser"] = true, ["browserName"] = UiBrowserName.Firefox, ["isBrowserExtensionNeeded"] = true, ["isBrowserExtensionInstalled"] = false }
            });
            UiFactory.Instance.Elements.Add(new UiElement { Hwnd = 3, IsElevated = true, Attributes = { ["IsJavaWindow"] = true } });
            UiFactory.Instance.Elements.Add(new UiElement { Hwnd = 5, Attributes = { ["IsJavaWindow"] = true, ["IsUiPathJavaBridgeEnabled"] = false, ["jrepath"] = "/jre" } });

            // Element 2 is a Firefox window that needs an extension that is not installed. Element
            // 3 is elevated. Element 5 has the Java bridge disabled and hands back its jre path.
            var missing = DriverTools.ValidateHwnd(2, WindowType.Browser);
            Assert.Equal((ValidationErrorCode.GenericExtensionRequired, ExtensionType.Firefox), (missing.ValidationError, missing.ExtensionType));
            Assert.Equal(ValidationErrorCode.GenericAdminRequired, DriverTools.ValidateHwnd(3, WindowType.Java).ValidationError);
            Assert.True(DriverTools.ValidateHwnd(5, WindowType.Java).Is_JavaExtensionRequired_Error(out string jrePath));
            Assert.Equal("/jre", jrePath);
            // With no element for the handle, ValidateHwnd gives null rather than throwing.
            Assert.Null(DriverTools.ValidateHwnd(9999, WindowType.Browser));
        }

        [Theory]
        [InlineData("tag", "EMBED")]
        [InlineData("cls", "GeckoPluginWindow")]
        [InlineData("aaname", "Silverlight Control")]
        public void ValidateHwnd_FlashOrSilverlight_IsOnlySupportedInIE(string attribute, string value)
        {
            UiFactory.Instance.Elements.Add(new UiElement { Hwnd = 6, Attributes = { ["isbrowser"] = true, ["browserName"] = UiBrowserName.Chrome, [attribute] = value } });
            Assert.Equal(ValidationErrorCode.IEFlashAndSilverlightOnlySupport, DriverTools.ValidateHwnd(6, WindowType.Browser).ValidationError);
        }

        [Fact]
        public void ValidateHwnd_UnknownSapScriptingStatus_IsAnInternalError()
        {
            // 99 is no defined status, so it must map to the internal error.
            UiFactory.Instance.Elements.Add(new UiElement { Hwnd = 7, Strategy = UiSelectorStrategy.SAP, Attributes = { ["sapScriptingStatus"] = (UiSapScriptingStatus)99 } });
            Assert.Equal(ValidationErrorCode.SapGuiInternalError, DriverTools.ValidateHwnd(7, WindowType.SAP).ValidationError);
        }

        [Fact]
        public void VkToString_NamesKeysMapsCharactersAndFallsBackToHex()
        {
            Assert.Equal("Enter", VirtualKeyTools.VkToString(0x0D));
            Assert.Equal("'Q' mods=(Ctrl, Shift)", VirtualKeyTools.VkWithModsToString('Q', KeyModifiers.Ctrl | KeyModifiers.Shift));
            // A code with no name falls back to "vk=0x" and hex digits.
            Assert.Equal("vk=0x7B", VirtualKeyTools.VkToString(0x7B));
        }

        [Fact]
        public void Wrapper_DropsTheInstanceOnlyWhenNoReferenceIsLeft()
        {
            // The stub's Release takes the count from 1 to 0, so the wrapper drops its instance.
            // The lambda below always returns 1, so that one is kept.
            var released = new UiNodeWrapper(UiFactory.Instance.NewUiNode());
            released.Dispose();
            var stillReferenced = new ComObjectWrapper<string>("node", node => 1);
            stillReferenced.Dispose();

            Assert.Null(released.Instance);
            Assert.Equal("node", stillReferenced.Instance);
        }
    }
}
