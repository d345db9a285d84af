// Stand-in for the host's (Revit's) API: the attributes an external command carries.
using System;

namespace Autodesk.Revit.Attributes
{
    /// <summary>
    /// Each enum has a single member here, while Revit's TransactionMode also has ReadOnly and its
    /// JournalingMode also has NoCommandData.
    /// </summary>
    public enum TransactionMode { Manual }
    public enum RegenerationOption { Manual }
    public enum JournalingMode { UsingCommandData }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class JournalingAttribute : Attribute
    {
        public JournalingAttribute(JournalingMode mode) { }
    }
}
