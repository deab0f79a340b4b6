// Stand-in for Internet Explorer's document type library (mshtml), which is only on Windows.
// It holds the two types that ClientIdBrowser uses: the document interface that
// NativeMethods.documentFromDOM returns, and the document class whose address is read.
namespace mshtml
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The document of an Internet Explorer window.
    /// </summary>
    [ComImport]
    [Guid("3050F485-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument3
    {
    }

    /// <summary>
    /// A document and the address it was loaded from.
    /// </summary>
    public class HTMLDocumentClass : IHTMLDocument3
    {
        public string url { get; set; }
    }
}
