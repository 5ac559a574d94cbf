// Stands in for the mshtml interop assembly: the IE document interfaces that the pages cast
// WebBrowser.Document to (HTMLDocument, IHTMLDocument2, HTMLDocumentEvents_Event), with only the
// members they call. They are interfaces, as the document is a COM object that the browser hands out.
namespace mshtml
{
    public interface IHTMLStyle
    {
        string overflow { get; set; }
    }

    public interface IHTMLElement
    {
        IHTMLStyle style { get; }

        void setAttribute(string strAttributeName, object AttributeValue, int lFlags);
    }

    public interface IHTMLDocument2
    {
        IHTMLElement body { get; }
    }

    public interface HTMLDocument : IHTMLDocument2
    {
        IHTMLElement documentElement { get; }
    }

    public delegate bool HTMLDocumentEvents_oncontextmenuEventHandler();

    public interface HTMLDocumentEvents_Event
    {
        event HTMLDocumentEvents_oncontextmenuEventHandler oncontextmenu;
    }
}
