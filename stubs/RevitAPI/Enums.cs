// Stand-in for the host's (Revit's) API: the enumerations shared by the parts, with the members
// the add-in names. Numbers are this stand-in's own; a model file names members by name.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_DuctFitting = -3000001,
        OST_DuctTerminal = -3000002,
    }

    public enum BuiltInParameter
    {
        CONNECTOR_DIAMETER = -2000001,
        CONNECTOR_HEIGHT = -2000002,
        CONNECTOR_WIDTH = -2000003,
        RBS_COEFFICIENT_DUCT_FLOW_CONDITION = -2000004,
        RBS_DUCT_SYSTEM_TYPE_PARAM = -2000005,
        RBS_PIPING_SYSTEM_TYPE_PARAM = -2000006,
    }

    public enum BuiltInParameterGroup { INVALID = -1 }

    public enum StorageType { Integer, Double, String, ElementId }

    public enum ParameterType { Text }

    public enum ViewType { Undefined, FloorPlan }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }
}

namespace Autodesk.Revit.DB.Events
{
    public enum RevitAPIEventStatus { Succeeded, Failed, Cancelled }
}
