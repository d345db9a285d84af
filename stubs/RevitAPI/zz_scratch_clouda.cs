namespace Autodesk.Revit.DB { public class SimpleWorksetConfigurationX{} public enum SimpleWorksetConfiguration { AllWorksets } public class FailureDefinitionId{} public class UpdaterId{} public class ModelPath{} public class UpdaterData{} public interface IUpdater{} public enum ChangePriority{A} public class Color{} }
namespace Autodesk.Revit.DB.ExtensibleStorage { public class Schema{} }
namespace Autodesk.Revit.DB.Structure { public class X{} }
namespace Autodesk.Revit.DB.Structure.StructuralSections { public class X{} }
namespace Autodesk.Revit.DB.Visual { public class X{} }
namespace Autodesk.Revit.UI.Events { public class IdlingEventArgs{} public class ExecutedEventArgs{} }
namespace Autodesk.Revit.UI { public interface IExternalEventHandler{} }
namespace Autodesk.Revit.DB.Events { public class FailuresProcessingEventArgs{} public class FamilyLoadingIntoDocumentEventArgs{} public class FamilyLoadedIntoDocumentEventArgs{} public class ApplicationInitializedEventArgs{} public class DocumentSynchronizingWithCentralEventArgs{} public class DocumentSynchronizedWithCentralEventArgs{} public class DocumentChangedEventArgs{} }
namespace RevitPlugin.Revit.Helpers.ExtensibleStorage { class X{} }
namespace Autodesk.Revit.UI.Events { public class ApplicationClosingEventArgs{} public class ViewActivatingEventArgs{} public class ViewActivatedEventArgs{} public class DialogBoxShowingEventArgs{} }
