namespace UiPath.Code.Shared
{
    /// <summary>
    /// What a request's CustomId holds (as JSON) when it targets an element of the page.
    /// </summary>
    public class HtmlElementIdData
    {
        public string ElementId { get; set; } = "";
    }
}
