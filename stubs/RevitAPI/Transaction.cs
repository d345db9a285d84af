// Stand-in for the host's (Revit's) API: transactions. A document changes only inside a started
// transaction; a rollback brings its elements back to what they were at Start.
using System;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Transaction : IDisposable
    {
        private readonly Document document;
        private string name;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private JArray snapshot;

        public Transaction(Document document) : this(document, null) { }

        public Transaction(Document document, string name)
        {
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.name = name;
        }

        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;

        public TransactionStatus Start(string name)
        {
            this.name = name;
            return Start();
        }

        public TransactionStatus Start()
        {
            if (status != TransactionStatus.Uninitialized) throw new InvalidOperationException("The transaction has already been started.");
            if (string.IsNullOrEmpty(name)) throw new InvalidOperationException("A transaction needs a name.");
            if (document.openTransaction != null) throw new InvalidOperationException("Another transaction is already open in the document.");
            snapshot = document.Snapshot();
            document.openTransaction = this;
            return status = TransactionStatus.Started;
        }

        /// <summary>
        /// No failure processing runs here, so a started transaction always ends Committed; in
        /// Revit, Commit can return RolledBack or Pending when failures are raised.
        /// </summary>
        public TransactionStatus Commit()
        {
            End();
            status = TransactionStatus.Committed;
            OnCommitted(snapshot);
            return status;
        }

        public TransactionStatus RollBack()
        {
            End();
            document.Restore(snapshot);
            return status = TransactionStatus.RolledBack;
        }

        /// <summary>Lets another part react to a commit (before = the elements at Start).</summary>
        partial void OnCommitted(JArray before);

        private void End()
        {
            if (status != TransactionStatus.Started) throw new InvalidOperationException("The transaction is not started.");
            document.openTransaction = null;
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started) RollBack();
        }
    }

    /// <summary>Groups transactions: a rollback undoes all of them.</summary>
    public partial class TransactionGroup : IDisposable
    {
        private readonly Document document;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private JArray snapshot;

        /// <summary>
        /// The group's name is not kept here; in Revit a group holds its name.
        /// </summary>
        public TransactionGroup(Document document, string name)
        {
            this.document = document ?? throw new ArgumentNullException(nameof(document));
        }

        public TransactionStatus Start()
        {
            if (status != TransactionStatus.Uninitialized) throw new InvalidOperationException("The group has already been started.");
            if (document.openTransaction != null) throw new InvalidOperationException("A transaction is open in the document.");
            snapshot = document.Snapshot();
            return status = TransactionStatus.Started;
        }

        public TransactionStatus RollBack()
        {
            End(TransactionStatus.RolledBack);
            document.Restore(snapshot);
            return status;
        }

        private TransactionStatus End(TransactionStatus end)
        {
            if (status != TransactionStatus.Started) throw new InvalidOperationException("The group is not started.");
            if (document.openTransaction != null) throw new InvalidOperationException("A transaction of the group is still open.");
            return status = end;
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started && document.openTransaction == null) RollBack();
        }
    }
}
