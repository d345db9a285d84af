// Stand-in for the host's (Revit's) API, cloud storage part: what a committed transaction sets
// off. The registered updaters whose triggers match the changed elements run (inside the
// transaction); failures they post go to the FailuresProcessing handlers, and an error left (or a
// handler asking for it) rolls the transaction back; then DocumentChanged reports the commit or
// the rollback. Also the external event handler interface.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Transaction
    {
        partial void OnCommitted(JArray before)
        {
            Dictionary<long, JToken> old = before.ToDictionary(t => (long)t["id"]);
            Dictionary<long, JToken> now = document.Snapshot().ToDictionary(t => (long)t["id"]);
            var added = now.Keys.Where(id => !old.ContainsKey(id)).Select(id => new ElementId(id)).ToList();
            var deleted = old.Keys.Where(id => !now.ContainsKey(id)).Select(id => new ElementId(id)).ToList();
            var modified = now.Keys.Where(id => old.ContainsKey(id) && !JToken.DeepEquals(old[id], now[id])).Select(id => new ElementId(id)).ToList();

            document.pendingFailures.Clear();
            document.openTransaction = this;
            try
            {
                UpdaterRegistry.Run(document, added, modified, deleted);
            }
            finally
            {
                document.openTransaction = null;
            }
            List<FailureMessage> failures = document.pendingFailures.ToList();
            document.pendingFailures.Clear();
            bool keep = failures.Count == 0 || document.Application == null || document.Application.RaiseFailuresProcessing(document, failures, name);
            UndoOperation operation = UndoOperation.TransactionCommitted;
            if (!keep || failures.Any(f => f.GetSeverity() == FailureSeverity.Error))
            {
                document.Restore(before);
                status = TransactionStatus.RolledBack;
                operation = UndoOperation.TransactionRolledBack;
            }
            document.Application?.RaiseDocumentChanged(new DocumentChangedEventArgs(document, operation, new List<string> { name }));
        }
    }

    public partial class Document
    {
        internal readonly List<FailureMessage> pendingFailures = new List<FailureMessage>();

        public FailureMessageKey PostFailure(FailureMessage failure)
        {
            if (openTransaction == null) throw new InvalidOperationException("A failure can be posted only inside a transaction.");
            pendingFailures.Add(failure);
            return new FailureMessageKey();
        }
    }

    public partial class Element
    {
        public static ChangeType GetChangeTypeAny() => new ChangeType(ChangeType.Kind.Any);
        public static ChangeType GetChangeTypeElementAddition() => new ChangeType(ChangeType.Kind.Addition);
        public static ChangeType GetChangeTypeElementDeletion() => new ChangeType(ChangeType.Kind.Deletion);
        public static ChangeType GetChangeTypeGeometry() => new ChangeType(ChangeType.Kind.Geometry);
        /// <summary>
        /// The parameter id is ignored in this stub, so the trigger fires on any change to a
        /// matching element. In Revit, it fires only when that parameter changes.
        /// </summary>
        public static ChangeType GetChangeTypeParameter(ElementId paramId) => new ChangeType(ChangeType.Kind.Parameter);
    }

    public partial class ChangeType
    {
        internal enum Kind { Any, Addition, Deletion, Geometry, Parameter }
        internal ChangeType(Kind kind) { Of = kind; }
        internal Kind Of { get; }
    }

    public partial class Wall : Element { }

    public partial class ElementIsElementTypeFilter : ElementFilter
    {
        public ElementIsElementTypeFilter(bool inverted) : base(inverted) { }
        protected internal override bool Matches(Element element) => element is ElementType;
    }

    public partial class LogicalOrFilter : ElementFilter
    {
        private readonly ElementFilter[] filters;
        public LogicalOrFilter(ElementFilter filter1, ElementFilter filter2) : base(false) { filters = new[] { filter1, filter2 }; }
        protected internal override bool Matches(Element element) => filters.Any(f => f.PassesFilter(element));
    }

    public enum ChangePriority { GridsLevelsReferencePlanes }

    public partial class UpdaterId : IEquatable<UpdaterId>
    {
        /// <summary>
        /// The AddInId is dropped in this stub, and ids are equal when their Guids match. In Revit,
        /// an UpdaterId holds both the AddInId and the Guid.
        /// </summary>
        public UpdaterId(UI.AddInId addInId, Guid guid) { Guid = guid; }
        public Guid Guid { get; }
        public bool Equals(UpdaterId other) => !(other is null) && other.Guid == Guid;
    }

    public interface IUpdater
    {
        void Execute(UpdaterData data);
        string GetAdditionalInformation();
        ChangePriority GetChangePriority();
        UpdaterId GetUpdaterId();
        string GetUpdaterName();
    }

    /// <summary>The changes that set an updater off.</summary>
    public partial class UpdaterData
    {
        private readonly Document document;
        private readonly ICollection<ElementId> added, modified, deleted;

        internal UpdaterData(Document document, ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted)
        {
            this.document = document;
            this.added = added;
            this.modified = modified;
            this.deleted = deleted;
        }

        public Document GetDocument() => document;
        public ICollection<ElementId> GetAddedElementIds() => added.ToList();
        public ICollection<ElementId> GetModifiedElementIds() => modified.ToList();
        public ICollection<ElementId> GetDeletedElementIds() => deleted.ToList();
    }

    public static partial class UpdaterRegistry
    {
        private class Trigger
        {
            internal Document Document;
            internal ElementFilter Filter;
            internal HashSet<ElementId> Ids;
            internal ChangeType Change;

            internal bool Covers(Document document, Element element, ElementId id)
                => (Document == null || Document == document)
                   && (Ids != null ? Ids.Contains(id) : element == null || Filter.PassesFilter(element));
        }

        private static readonly List<IUpdater> updaters = new List<IUpdater>();
        private static readonly List<(UpdaterId id, Trigger trigger)> triggers = new List<(UpdaterId, Trigger)>();

        /// <summary>Registers the updater (in place of one registered before under its id).</summary>
        public static void RegisterUpdater(IUpdater updater)
        {
            UpdaterId id = updater.GetUpdaterId();
            // In this stub, registering again under an id silently replaces the earlier updater
            // and drops its triggers. Revit instead throws when an updater with that id is already
            // registered.
            updaters.RemoveAll(u => u.GetUpdaterId().Equals(id));
            triggers.RemoveAll(t => t.id.Equals(id));
            updaters.Add(updater);
        }

        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change)
            => triggers.Add((id, new Trigger { Filter = filter, Change = change }));

        public static void AddTrigger(UpdaterId id, Document document, ICollection<ElementId> elements, ChangeType change)
            => triggers.Add((id, new Trigger { Document = document, Ids = new HashSet<ElementId>(elements), Change = change }));

        /// <summary>Runs each updater whose triggers match the changes, with the matching ids.</summary>
        internal static void Run(Document document, IList<ElementId> added, IList<ElementId> modified, IList<ElementId> deleted)
        {
            foreach (IUpdater updater in updaters.OrderBy(u => u.GetChangePriority()).ToList())
            {
                var mine = triggers.Where(t => t.id.Equals(updater.GetUpdaterId())).Select(t => t.trigger).ToList();
                bool Matches(ElementId id, Element element, params ChangeType.Kind[] kinds)
                    => mine.Any(t => kinds.Contains(t.Change.Of) && t.Covers(document, element, id));
                var a = added.Where(id => Matches(id, document.GetElement(id), ChangeType.Kind.Any, ChangeType.Kind.Addition)).ToList();
                // In this stub, a Geometry or Parameter trigger matches every modified element,
                // whatever changed. Revit runs such a trigger only for geometry changes or for
                // changes to the given parameter.
                var m = modified.Where(id => Matches(id, document.GetElement(id), ChangeType.Kind.Any, ChangeType.Kind.Geometry, ChangeType.Kind.Parameter)).ToList();
                var d = deleted.Where(id => Matches(id, null, ChangeType.Kind.Any, ChangeType.Kind.Deletion)).ToList();
                if (a.Count + m.Count + d.Count > 0) updater.Execute(new UpdaterData(document, a, m, d));
            }
        }
    }

    public partial class FailureDefinitionId : IEquatable<FailureDefinitionId>
    {
        public FailureDefinitionId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
        public bool Equals(FailureDefinitionId other) => !(other is null) && other.Guid == Guid;
        public override bool Equals(object obj) => Equals(obj as FailureDefinitionId);
        public override int GetHashCode() => Guid.GetHashCode();
        public static bool operator ==(FailureDefinitionId a, FailureDefinitionId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(FailureDefinitionId a, FailureDefinitionId b) => !(a == b);
    }

    public enum FailureSeverity { Warning, Error }

    public enum FailureProcessingResult { Continue, ProceedWithRollBack }

    public partial class FailureDefinition
    {
        private static readonly Dictionary<FailureDefinitionId, FailureDefinition> all = new Dictionary<FailureDefinitionId, FailureDefinition>();

        private FailureDefinition(FailureSeverity severity, string message) { Severity = severity; Message = message; }
        internal FailureSeverity Severity { get; }
        internal string Message { get; }

        public static FailureDefinition CreateFailureDefinition(FailureDefinitionId id, FailureSeverity severity, string messageString)
            => all[id] = new FailureDefinition(severity, messageString);

        internal static FailureDefinition Get(FailureDefinitionId id)
            => all.TryGetValue(id, out FailureDefinition definition) ? definition : new FailureDefinition(FailureSeverity.Warning, "");
    }

    public static partial class BuiltInFailures
    {
        public static partial class EditingFailures
        {
            public static FailureDefinitionId OwnedByOther { get; } = new FailureDefinitionId(new Guid("4a6b2f0e-3c1d-4f2a-9e8b-5d7c6b1a0f32"));
        }
    }

    public partial class FailureMessage
    {
        public FailureMessage(FailureDefinitionId id) { Id = id; }
        internal FailureDefinitionId Id { get; }
        /// <summary>
        /// The element id is ignored in this stub, and the message records no failing element. In
        /// Revit, the id is stored on the message.
        /// </summary>
        public FailureMessage SetFailingElement(ElementId id) => this;
        public FailureDefinitionId GetFailureDefinitionId() => Id;
        public FailureSeverity GetSeverity() => FailureDefinition.Get(Id).Severity;
        public string GetDescriptionText() => FailureDefinition.Get(Id).Message;
    }

    public partial class FailureMessageKey { }

    public partial class FailureMessageAccessor
    {
        private readonly FailureMessage message;
        internal FailureMessageAccessor(FailureMessage message) { this.message = message; }
        public FailureDefinitionId GetFailureDefinitionId() => message.GetFailureDefinitionId();
        public string GetDescriptionText() => message.GetDescriptionText();
    }

    /// <summary>The failures of the transaction being ended.</summary>
    public partial class FailuresAccessor
    {
        private readonly IList<FailureMessage> failures;
        private readonly string transactionName;

        internal FailuresAccessor(IList<FailureMessage> failures, string transactionName)
        {
            this.failures = failures;
            this.transactionName = transactionName;
        }

        public IList<FailureMessageAccessor> GetFailureMessages() => failures.Select(f => new FailureMessageAccessor(f)).ToList();
        public bool CanCommitPendingTransaction() => !failures.Any(f => f.GetSeverity() == FailureSeverity.Error);
        public bool CanRollBackPendingTransaction() => true;
        public string GetTransactionName() => transactionName;
    }
}

namespace Autodesk.Revit.UI
{
    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }
}

namespace Autodesk.Revit.Exceptions
{
    public partial class ArgumentOutOfRangeException : System.ArgumentOutOfRangeException
    {
    }
}
