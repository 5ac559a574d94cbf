// Stands in for the mshtml interop assembly: the IE document interfaces that the pages cast
// WebBrowser.Document to (HTMLDocument, IHTMLDocument2, HTMLDocumentEvents_Event), with only the
// members they call. The document is a COM object that the browser hands out, so they are COM
// interfaces with the documented interface ids, reached through IDispatch by the members' dispatch ids;
// the context-menu event is joined through the document's connection point for HTMLDocumentEvents.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace mshtml
{
    [ComImport, Guid("3050F25E-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLStyle
    {
        [DispId(-2147413102)]
        string overflow { get; set; }
    }

    [ComImport, Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElement
    {
        [DispId(-2147418038)]
        IHTMLStyle style { get; }

        [DispId(-2147417611)]
        void setAttribute(string strAttributeName, object AttributeValue, int lFlags);
    }

    [ComImport, Guid("332C4425-26CB-11D0-B483-00C04FD90119"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument2
    {
        [DispId(1004)]
        IHTMLElement body { get; }
    }

    // the document's default dispatch interface (DispHTMLDocument)
    [ComImport, Guid("3050F55F-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HTMLDocument : IHTMLDocument2
    {
        [DispId(1075)]
        IHTMLElement documentElement { get; }
    }

    public delegate bool HTMLDocumentEvents_oncontextmenuEventHandler();

    // the document's source interface, as the sink sees it
    [ComImport, Guid("3050F260-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HTMLDocumentEvents
    {
        [DispId(1023)]
        bool oncontextmenu();
    }

    [ComEventInterface(typeof(HTMLDocumentEvents), typeof(HTMLDocumentEvents_EventProvider))]
    public interface HTMLDocumentEvents_Event
    {
        event HTMLDocumentEvents_oncontextmenuEventHandler oncontextmenu;
    }

    [ClassInterface(ClassInterfaceType.None)]
    public sealed class HTMLDocumentEvents_SinkHelper : HTMLDocumentEvents
    {
        public HTMLDocumentEvents_oncontextmenuEventHandler m_oncontextmenuDelegate;
        public int m_dwCookie;

        internal HTMLDocumentEvents_SinkHelper(HTMLDocumentEvents_oncontextmenuEventHandler handler)
        {
            m_oncontextmenuDelegate = handler;
        }

        public bool oncontextmenu()
        {
            return m_oncontextmenuDelegate == null || m_oncontextmenuDelegate();
        }
    }

    // made by the runtime for a document cast to HTMLDocumentEvents_Event: each handler is a sink advised on the
    // document's HTMLDocumentEvents connection point
    public sealed class HTMLDocumentEvents_EventProvider : HTMLDocumentEvents_Event, IDisposable
    {
        private readonly IConnectionPointContainer m_container;
        private IConnectionPoint m_point;
        private readonly List<HTMLDocumentEvents_SinkHelper> m_sinks = new List<HTMLDocumentEvents_SinkHelper>();

        public HTMLDocumentEvents_EventProvider(object source)
        {
            m_container = (IConnectionPointContainer)source;
        }

        public event HTMLDocumentEvents_oncontextmenuEventHandler oncontextmenu
        {
            add
            {
                lock (m_sinks)
                {
                    if (m_point == null)
                    {
                        Guid iid = typeof(HTMLDocumentEvents).GUID;
                        m_container.FindConnectionPoint(ref iid, out m_point);
                    }
                    HTMLDocumentEvents_SinkHelper sink = new HTMLDocumentEvents_SinkHelper(value);
                    m_point.Advise(sink, out sink.m_dwCookie);
                    m_sinks.Add(sink);
                }
            }
            remove
            {
                lock (m_sinks)
                {
                    HTMLDocumentEvents_SinkHelper sink = m_sinks.Find(s => s.m_oncontextmenuDelegate == value);
                    if (sink != null)
                    {
                        m_point.Unadvise(sink.m_dwCookie);
                        m_sinks.Remove(sink);
                    }
                }
            }
        }

        public void Dispose()
        {
            lock (m_sinks)
            {
                foreach (HTMLDocumentEvents_SinkHelper sink in m_sinks)
                {
                    m_point.Unadvise(sink.m_dwCookie);
                }
                m_sinks.Clear();
            }
        }
    }
}
