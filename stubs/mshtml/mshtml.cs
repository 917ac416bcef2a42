// Stand-in for the MSHTML interop assembly (Microsoft.mshtml): the document and div element
// interfaces that the Yandex map page clean-up (CMapYandex.RemoveControls) and the program's own
// DispHTMLDivElement use. Plain interfaces without COM bindings: nothing implements them here, so
// a browser document never casts to HTMLDocument and no page is changed.
using System.Collections;

namespace mshtml
{
    public interface IHTMLDOMNode { }

    public interface HTMLDivElement
    {
        string className { get; set; }
        string id { get; set; }
        IHTMLDOMNode removeNode(bool fDeep = false);
    }

    public interface HTMLDocument
    {
        IEnumerable getElementsByTagName(string v);
    }
}
