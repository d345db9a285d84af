// Stand-in for the host's (Revit's) API, cloud storage part: the application events beyond the
// core ones (changes, synchronizing, failures, family loading, views, dialog boxes, idling) and the
// postable commands with the add-in's command bindings. A posted command is only queued: this host
// is never idle, so it raises no Idling and runs none.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

[assembly: InternalsVisibleTo("RevitPlugin.Tests")]

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        internal readonly List<RevitCommandId> postedCommands = new List<RevitCommandId>();
        internal readonly Dictionary<string, AddInCommandBinding> commandBindings = new Dictionary<string, AddInCommandBinding>();
        internal EventHandler<IdlingEventArgs> idling;
        internal EventHandler<DialogBoxShowingEventArgs> dialogBoxShowing;
        internal EventHandler<ViewActivatingEventArgs> viewActivating;
        internal EventHandler<ViewActivatedEventArgs> viewActivated;
        internal EventHandler<ApplicationClosingEventArgs> applicationClosing;
        internal EventHandler<ApplicationInitializedEventArgs> applicationInitialized;
        internal EventHandler<FamilyLoadingIntoDocumentEventArgs> familyLoadingIntoDocument;
        internal EventHandler<FamilyLoadedIntoDocumentEventArgs> familyLoadedIntoDocument;

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<DocumentSynchronizingWithCentralEventArgs> DocumentSynchronizingWithCentral;
        public event EventHandler<DocumentSynchronizedWithCentralEventArgs> DocumentSynchronizedWithCentral;
        public event EventHandler<FailuresProcessingEventArgs> FailuresProcessing;

        internal void RaiseDocumentChanged(DocumentChangedEventArgs args) => DocumentChanged?.Invoke(this, args);

        /// <summary>Lets the add-ins look at a transaction's failures; false when one asks for a rollback.</summary>
        internal bool RaiseFailuresProcessing(Document document, IList<FailureMessage> failures, string transactionName)
        {
            var args = new FailuresProcessingEventArgs(new FailuresAccessor(failures, transactionName));
            FailuresProcessing?.Invoke(this, args);
            return args.GetProcessingResult() != FailureProcessingResult.ProceedWithRollBack;
        }

        internal bool RaiseSynchronizing(Document document)
        {
            var args = new DocumentSynchronizingWithCentralEventArgs(document);
            DocumentSynchronizingWithCentral?.Invoke(this, args);
            return !args.IsCancelled();
        }

        internal void RaiseSynchronized(Document document, RevitAPIEventStatus status)
            => DocumentSynchronizedWithCentral?.Invoke(this, new DocumentSynchronizedWithCentralEventArgs(document, status));
    }

    public partial class ControlledApplication
    {
        public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized { add => Application.applicationInitialized += value; remove => Application.applicationInitialized -= value; }
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged { add => Application.DocumentChanged += value; remove => Application.DocumentChanged -= value; }
        public event EventHandler<DocumentSynchronizingWithCentralEventArgs> DocumentSynchronizingWithCentral { add => Application.DocumentSynchronizingWithCentral += value; remove => Application.DocumentSynchronizingWithCentral -= value; }
        public event EventHandler<DocumentSynchronizedWithCentralEventArgs> DocumentSynchronizedWithCentral { add => Application.DocumentSynchronizedWithCentral += value; remove => Application.DocumentSynchronizedWithCentral -= value; }
        public event EventHandler<FailuresProcessingEventArgs> FailuresProcessing { add => Application.FailuresProcessing += value; remove => Application.FailuresProcessing -= value; }
        public event EventHandler<FamilyLoadingIntoDocumentEventArgs> FamilyLoadingIntoDocument { add => Application.familyLoadingIntoDocument += value; remove => Application.familyLoadingIntoDocument -= value; }
        public event EventHandler<FamilyLoadedIntoDocumentEventArgs> FamilyLoadedIntoDocument { add => Application.familyLoadedIntoDocument += value; remove => Application.familyLoadedIntoDocument -= value; }
    }
}

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// Only these members are declared; Revit's PostableCommand has many more.
    /// </summary>
    public enum PostableCommand
    {
        Relinquish, RelinquishAll, LoadLastSaved, ReloadLatest, SynchronizeNow, RestoreDeletedElements,
        Workset, OpenWorksets, EditingRequests, Undo, Redo, RestoreBackup,
    }

    public partial class RevitCommandId
    {
        private RevitCommandId(string name) { Name = name; }
        public string Name { get; }

        public static RevitCommandId LookupPostableCommandId(PostableCommand postableCommand) => new RevitCommandId("ID_" + postableCommand);

        /// <summary>A host command by its name ("ID_SynchronizeNow"), or an add-in's button.</summary>
        public static RevitCommandId LookupCommandId(string name) => new RevitCommandId(name);
    }

    /// <summary>An add-in's handler in place of a host command.</summary>
    public partial class AddInCommandBinding
    {
        private EventHandler<ExecutedEventArgs> executed;
        public event EventHandler<ExecutedEventArgs> Executed { add => executed += value; remove => executed -= value; }
    }

    public partial class UIApplication
    {
        public event EventHandler<IdlingEventArgs> Idling { add => Application.idling += value; remove => Application.idling -= value; }

        public void PostCommand(RevitCommandId commandId) => Application.postedCommands.Add(commandId);

        public AddInCommandBinding CreateAddInCommandBinding(RevitCommandId revitCommandId) => Bind(Application, revitCommandId);

        public void RemoveAddInCommandBinding(RevitCommandId revitCommandId) => Application.commandBindings.Remove(revitCommandId.Name);

        internal static AddInCommandBinding Bind(ApplicationServices.Application application, RevitCommandId id)
        {
            if (application.commandBindings.ContainsKey(id.Name))
                throw new InvalidOperationException("The command " + id.Name + " is already bound.");
            return application.commandBindings[id.Name] = new AddInCommandBinding();
        }
    }

    public partial class UIControlledApplication
    {
        public event EventHandler<ViewActivatingEventArgs> ViewActivating { add => App.viewActivating += value; remove => App.viewActivating -= value; }
        public event EventHandler<ViewActivatedEventArgs> ViewActivated { add => App.viewActivated += value; remove => App.viewActivated -= value; }
        public event EventHandler<DialogBoxShowingEventArgs> DialogBoxShowing { add => App.dialogBoxShowing += value; remove => App.dialogBoxShowing -= value; }
        public event EventHandler<ApplicationClosingEventArgs> ApplicationClosing { add => App.applicationClosing += value; remove => App.applicationClosing -= value; }

        public AddInCommandBinding CreateAddInCommandBinding(RevitCommandId revitCommandId) => UIApplication.Bind(App, revitCommandId);
    }
}

namespace Autodesk.Revit.UI.Events
{
    public partial class IdlingEventArgs : EventArgs { }

    public partial class ExecutedEventArgs : EventArgs { }

    public partial class ApplicationClosingEventArgs : RevitAPIEventArgs
    {
    }

    public partial class ViewActivatingEventArgs : RevitAPIEventArgs
    {
        /// <summary>
        /// Never assigned, so always null here; Revit fills in the document, and its args also give
        /// CurrentActiveView and NewActiveView.
        /// </summary>
        public Document Document { get; }
    }

    public partial class ViewActivatedEventArgs : RevitAPIEventArgs
    {
        /// <summary>
        /// Both properties are never assigned and stay null here, whereas Revit gives the document
        /// and the view that was active before.
        /// </summary>
        public Document Document { get; }
        public View PreviousActiveView { get; }
    }

    /// <summary>A host dialog about to show, identified by its DialogId.</summary>
    public partial class DialogBoxShowingEventArgs : RevitAPIEventArgs
    {
        /// <summary>
        /// Never assigned, so always null in this stub, while Revit gives the id of the dialog
        /// about to show.
        /// </summary>
        public string DialogId { get; }
        /// <summary>
        /// Always returns true and records nothing here, while in Revit it dismisses the dialog
        /// with the given result code.
        /// </summary>
        public bool OverrideResult(int resultCode) => true;
    }

    public partial class TaskDialogShowingEventArgs : DialogBoxShowingEventArgs
    {
        /// <summary>
        /// Never assigned, so null here, while Revit gives the task dialog's message text.
        /// </summary>
        public string Message { get; }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public partial class ApplicationInitializedEventArgs : RevitAPIEventArgs
    {
    }

    public enum UndoOperation { TransactionCommitted, TransactionRolledBack, TransactionUndone, TransactionRedone }

    public partial class DocumentChangedEventArgs : RevitAPIEventArgs
    {
        private readonly Document document;
        private readonly IList<string> transactionNames;

        /// <summary>
        /// Only the operation and transaction names are kept; Revit's args also give
        /// GetAddedElementIds, GetModifiedElementIds and GetDeletedElementIds.
        /// </summary>
        internal DocumentChangedEventArgs(Document document, UndoOperation operation, IList<string> transactionNames)
        {
            this.document = document;
            Operation = operation;
            this.transactionNames = transactionNames;
        }

        public UndoOperation Operation { get; }
        public Document GetDocument() => document;
        public IList<string> GetTransactionNames() => transactionNames.ToList();
    }

    public partial class DocumentSynchronizingWithCentralEventArgs : RevitAPIPreDocEventArgs
    {
        internal DocumentSynchronizingWithCentralEventArgs(Document document) : base(document) { }
    }

    public partial class DocumentSynchronizedWithCentralEventArgs : RevitAPIPostDocEventArgs
    {
        internal DocumentSynchronizedWithCentralEventArgs(Document document, RevitAPIEventStatus status) : base(document, status) { }
    }

    public partial class FailuresProcessingEventArgs : RevitAPIEventArgs
    {
        private readonly FailuresAccessor accessor;
        private FailureProcessingResult result = FailureProcessingResult.Continue;
        internal FailuresProcessingEventArgs(FailuresAccessor accessor) { this.accessor = accessor; }
        public FailuresAccessor GetFailuresAccessor() => accessor;
        public FailureProcessingResult GetProcessingResult() => result;
        public void SetProcessingResult(FailureProcessingResult result) => this.result = result;
    }

    public partial class FamilyLoadingIntoDocumentEventArgs : RevitAPIPreDocEventArgs
    {
        /// <summary>
        /// Revit's loading args also give FamilyName and FamilyPath; this stub's give only the
        /// document.
        /// </summary>
        internal FamilyLoadingIntoDocumentEventArgs(Document document) : base(document) { }
    }

    public partial class FamilyLoadedIntoDocumentEventArgs : RevitAPIPostDocEventArgs
    {
        internal FamilyLoadedIntoDocumentEventArgs(Document document, RevitAPIEventStatus status) : base(document, status) { }
    }
}
