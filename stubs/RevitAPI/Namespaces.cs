// Stand-in for the host's (Revit's) API: the add-in's files name these namespaces in `using`
// directives; each holds a type so that the namespace exists even before (or without) the part
// that fills it.
namespace Autodesk.Revit.DB.Electrical { internal static class NamespacePlaceholder { } }
namespace Autodesk.Revit.DB.Structure { internal static class NamespacePlaceholder { } }
namespace Autodesk.Revit.DB.Structure.StructuralSections { internal static class NamespacePlaceholder { } }
namespace Autodesk.Revit.DB.Visual { internal static class NamespacePlaceholder { } }
namespace Autodesk.Revit.DB.ExtensibleStorage { internal static class NamespacePlaceholder { } }
