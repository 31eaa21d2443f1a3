namespace UiPath.Code.Shared.BrowserNative
{
    /// <summary>
    /// Request ids; they go on the wire as numbers.
    /// </summary>
    public enum ENativeMessage
    {
        Handshake = 1,
        SupportsReverseCommunication = 2,
        GetHtmlAttribute = 10,
        GetHtmlRectangle = 11,
        SetFocusedHtmlElement = 12,
        IsBrowserTabActive = 13,
        IsTabContentAccessible = 14,
        InjectAndRunJs = 15,
        BrowserMatchesWithAttributes = 20,
        FindFirstEmbeddedBrowser = 21,
        FindAllEmbeddedBrowsers = 22,
        GetAllFrames_Embedded = 23
    }

    /// <summary>
    /// The envelope of every answer: the result code and the response as JSON text.
    /// </summary>
    public class EmbeddedBrowserResponse
    {
        public EmbeddedBrowserResponse(int resultCode, string data)
        {
            ResultCode = resultCode;
            Data = data;
        }

        public int ResultCode { get; set; }
        public string Data { get; set; }
    }

    public class RedirectPermissions
    {
        public RedirectPermissions(bool isPartSpec, bool requiresPressedMouseButton)
        {
            IsPartSpec = isPartSpec;
            RequiresPressedMouseButton = requiresPressedMouseButton;
        }

        public bool IsPartSpec { get; set; }
        public bool RequiresPressedMouseButton { get; set; }
    }
}
