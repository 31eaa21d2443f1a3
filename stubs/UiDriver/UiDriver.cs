// Stand-in for the desktop UI automation driver that the recorder plug-in calls. The real driver
// reads the screen; here the host (example, test) describes the screen elements in
// UiFactory.Instance.Elements and the driver answers from them, throwing like the real driver
// where nothing fits.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace UiPath
{
    [Flags]
    public enum UiTaskMiningFlags
    {
        None = 0,
        Index_WindowsSAX = 0x1,
        Index_BrowserExtension = 0x2,
        Index_JavaAccessBridge = 0x4,
        Index_SapScripting = 0x8,
        Index_Remote = 0x10,
        Index_Uia = 0x20,
        EnableExtension_Browser = 0x100,
        EnableExtension_Java = 0x200,
        EnableExtension_Remote = 0x400
    }

    public enum UiBrowserName
    {
        Unknown = 0,
        Any = 1,
        Chrome = 2,
        Firefox = 3,
        Edge = 4,
        EdgeChromium = 5,
        CefBrowser = 6
    }

    public enum UiSelectorStrategy
    {
        eNone = 0,
        SAP = 1,
        SAPCli = 2
    }

    public enum UiSapScriptingStatus
    {
        Enabled = 0,
        SapGuiNotInstalled = 1,
        DisabledByAdministrator = 2,
        DisabledByUser = 3,
        WarnOnAttach = 4,
        WarnOnOpenConnection = 5
    }

    public enum UiRemoteExtension
    {
        eNone = 0,
        Citrix = 1,
        RDP = 2,
        VMware_Horizon = 3
    }

    /// <summary>
    /// A screen element as the host describes it to the driver.
    /// </summary>
    public class UiElement
    {
        public int Hwnd { get; set; }
        public int TopHwnd { get; set; }
        public string Selector { get; set; }
        public Rectangle ScreenRect { get; set; }
        public Dictionary<string, object> Attributes { get; set; } = new Dictionary<string, object>();
        public bool HasFocus { get; set; }
        public UiSelectorStrategy Strategy { get; set; }
        public UiRemoteExtension RemoteExtension { get; set; }
        public bool IsElevated { get; set; }
        public int SuggestedWindowType { get; set; }
    }

    public class UiWindow
    {
        public int hWnd { get; set; }
    }

    public class UiNode
    {
        private readonly UiFactory _factory;
        private readonly UiElement _element;

        internal UiNode(UiFactory factory, UiElement element)
        {
            _factory = factory;
            _element = element;
        }

        internal int RefCount { get; set; } = 1;

        public UiSelectorStrategy strategy => Element.Strategy;

        public string TaskMiningInfoFromPoint(int x, int y, UiTaskMiningFlags flags)
        {
            _factory.LastTaskMiningFlags = flags;
            UiElement found = _factory.Elements.LastOrDefault(e => e.ScreenRect.Contains(x, y));
            return ToTaskMiningJson(found ?? throw Failure($"no element at ({x},{y})"));
        }

        public string TaskMiningInfoFromFocus(UiTaskMiningFlags flags)
        {
            _factory.LastTaskMiningFlags = flags;
            UiElement found = _factory.Elements.LastOrDefault(e => e.HasFocus);
            return ToTaskMiningJson(found ?? throw Failure("no focused element"));
        }

        public UiNode FromWindow(UiWindow window)
        {
            UiElement found = _factory.Elements.FirstOrDefault(e => e.Hwnd == window.hWnd);
            return new UiNode(_factory, found ?? throw Failure($"no window with handle {window.hWnd}"));
        }

        public UiRemoteExtension GetRemoteExtensionType() => Element.RemoteExtension;

        public bool IsElevated() => Element.IsElevated;

        public object Get(string attrName)
        {
            if (!Element.Attributes.TryGetValue(attrName, out object value))
            {
                throw Failure($"attribute '{attrName}' not found");
            }
            return value;
        }

        private UiElement Element => _element ?? throw Failure("the node is not bound to an element");

        internal static COMException Failure(string message) => new COMException(message, unchecked((int)0x80004005));

        private static string ToTaskMiningJson(UiElement e)
        {
            var data = new TaskMiningJson
            {
                Hwnd = e.Hwnd,
                TopHwnd = e.TopHwnd,
                Selector = e.Selector,
                ScreenRect = new[] { e.ScreenRect.Left, e.ScreenRect.Top, e.ScreenRect.Right, e.ScreenRect.Bottom },
                Attributes = e.Attributes.ToDictionary(a => a.Key, a => Convert.ToString(a.Value, CultureInfo.InvariantCulture)),
                SuggestedWindowType = e.SuggestedWindowType
            };
            var serializer = new DataContractJsonSerializer(typeof(TaskMiningJson),
                new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, data);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        [DataContract]
        private class TaskMiningJson
        {
            [DataMember(Name = "hwnd")] public int Hwnd;
            [DataMember(Name = "topHwnd")] public int TopHwnd;
            [DataMember(Name = "selector")] public string Selector;
            [DataMember(Name = "screenRect")] public int[] ScreenRect;
            [DataMember(Name = "attributes")] public Dictionary<string, string> Attributes;
            [DataMember(Name = "suggestedWindowType")] public int SuggestedWindowType;
        }
    }

    public class UiFactory
    {
        public static UiFactory Instance { get; } = new UiFactory();

        /// <summary>
        /// The screen as the host describes it; later elements lie above earlier ones.
        /// </summary>
        public List<UiElement> Elements { get; } = new List<UiElement>();

        /// <summary>
        /// The flags of the last element lookup.
        /// </summary>
        public UiTaskMiningFlags LastTaskMiningFlags { get; internal set; }

        public UiNode NewUiNode() => new UiNode(this, null);

        public UiWindow NewUiWindow() => new UiWindow();

        /// <summary>
        /// Drops one reference and returns how many are left.
        /// </summary>
        public int Release(UiNode node)
        {
            if (node.RefCount <= 0)
            {
                throw UiNode.Failure("node already released");
            }
            return --node.RefCount;
        }
    }
}
