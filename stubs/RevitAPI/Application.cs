// Stand-in for the host's (Revit's) API: the application (one a session), its open documents and
// the document events it raises (sender: the Application).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        internal readonly List<Document> documents = new List<Document>();
        internal Document activeDocument;
        internal readonly List<UI.RibbonPanel> ribbonPanels = new List<UI.RibbonPanel>();
        internal readonly List<string> ribbonTabs = new List<string>();

        public Application() { }

        /// <summary>
        /// Fixed at "2024" in this stub, whereas Revit reports the version actually running.
        /// </summary>
        public string VersionNumber => "2024";
        public string VersionName => "Autodesk Revit " + VersionNumber;
        public string Username => Environment.UserName;

        public DocumentSet Documents => new DocumentSet(documents);

        public event EventHandler<DocumentOpeningEventArgs> DocumentOpening;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;

        /// <summary>Reads a model file (raising DocumentOpening and DocumentOpened).</summary>
        public Document OpenDocumentFile(string fileName)
        {
            string path = Path.GetFullPath(fileName);
            // Unlike Revit's, these args carry no PathName or DocumentType, so a DocumentOpening
            // handler cannot tell which file is being opened.
            var opening = new DocumentOpeningEventArgs();
            DocumentOpening?.Invoke(this, opening);
            if (opening.IsCancelled())
            {
                DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(null, RevitAPIEventStatus.Cancelled));
                throw new OperationCanceledException("Opening " + path + " was cancelled.");
            }
            Document document;
            try
            {
                document = Document.Read(path, this);
            }
            catch
            {
                DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(null, RevitAPIEventStatus.Failed));
                throw;
            }
            documents.Add(document);
            DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document, RevitAPIEventStatus.Succeeded));
            return document;
        }

        internal bool RaiseDocumentClosing(Document document)
        {
            var closing = new DocumentClosingEventArgs(document);
            DocumentClosing?.Invoke(this, closing);
            return !closing.IsCancelled();
        }

        internal void Remove(Document document)
        {
            documents.Remove(document);
            if (activeDocument == document) activeDocument = documents.LastOrDefault(d => !d.IsLinked);
            DocumentClosed?.Invoke(this, new DocumentClosedEventArgs());
        }
    }

    /// <summary>The application as an add-in sees it at startup: its events are the application's.</summary>
    public partial class ControlledApplication
    {
        public ControlledApplication(Application application) { Application = application; }

        internal Application Application { get; }

        public string VersionName => Application.VersionName;

        public event EventHandler<DocumentOpeningEventArgs> DocumentOpening { add => Application.DocumentOpening += value; remove => Application.DocumentOpening -= value; }
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened { add => Application.DocumentOpened += value; remove => Application.DocumentOpened -= value; }
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing { add => Application.DocumentClosing += value; remove => Application.DocumentClosing -= value; }
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed { add => Application.DocumentClosed += value; remove => Application.DocumentClosed -= value; }
    }
}

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        /// <summary>A document opened as another one's link (not shown to the user).</summary>
        public bool IsLinked { get; internal set; }
    }

    public partial class DocumentSet : IEnumerable
    {
        private readonly List<Document> items;
        /// <summary>
        /// Only enumeration is offered here, over a copy taken when Documents is read; Revit's
        /// DocumentSet also has Size, IsEmpty, Contains and Insert.
        /// </summary>
        internal DocumentSet(IEnumerable<Document> documents) { items = documents.ToList(); }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}

namespace Autodesk.Revit.DB.Events
{
    public partial class RevitAPIEventArgs : EventArgs
    {
        private bool cancelled;
        public bool Cancellable { get; protected set; }
        public bool IsCancelled() => cancelled;

        public void Cancel()
        {
            if (!Cancellable) throw new InvalidOperationException("The event cannot be cancelled.");
            cancelled = true;
        }
    }

    public partial class RevitAPIPreDocEventArgs : RevitAPIEventArgs
    {
        internal RevitAPIPreDocEventArgs(Document document) { Document = document; Cancellable = true; }
        public Document Document { get; }
    }

    public partial class RevitAPIPostDocEventArgs : RevitAPIEventArgs
    {
        internal RevitAPIPostDocEventArgs(Document document, RevitAPIEventStatus status) { Document = document; Status = status; }
        public Document Document { get; }
        public RevitAPIEventStatus Status { get; }
    }

    public partial class DocumentOpeningEventArgs : RevitAPIEventArgs
    {
        internal DocumentOpeningEventArgs() { Cancellable = true; }
    }

    public partial class DocumentOpenedEventArgs : RevitAPIPostDocEventArgs
    {
        internal DocumentOpenedEventArgs(Document document, RevitAPIEventStatus status) : base(document, status) { }
    }

    public partial class DocumentClosingEventArgs : RevitAPIPreDocEventArgs
    {
        internal DocumentClosingEventArgs(Document document) : base(document) { }
    }

    public partial class DocumentClosedEventArgs : RevitAPIEventArgs
    {
        /// <summary>
        /// Revit's closed args carry the closed document's DocumentId and a Status; this stub's
        /// carry neither.
        /// </summary>
        internal DocumentClosedEventArgs() { }
    }
}
