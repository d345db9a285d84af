// Stand-in for the host's (Revit's) API: the user interface side an add-in sees (the application,
// the active document, the startup object, the command data and the add-in interfaces).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public partial class UIApplication
    {
        public UIApplication(Application application) { Application = application ?? throw new ArgumentNullException(nameof(application)); }

        public Application Application { get; }

        /// <summary>The document the user works in, or null when none is open.</summary>
        public UIDocument ActiveUIDocument => Application.activeDocument == null ? null : new UIDocument(Application.activeDocument);

        /// <summary>Opens the model file (unless it is open already) and makes it the active document.</summary>
        public UIDocument OpenAndActivateDocument(string fileName)
        {
            string path = Path.GetFullPath(fileName);
            Document document = Application.documents.FirstOrDefault(d => !d.IsLinked && string.Equals(d.PathName, path, StringComparison.OrdinalIgnoreCase))
                ?? Application.OpenDocumentFile(path);
            Application.activeDocument = document;
            return new UIDocument(document);
        }
    }

    public partial class UIDocument
    {
        public UIDocument(Document document) { Document = document ?? throw new ArgumentNullException(nameof(document)); }

        public Document Document { get; }
        public UIApplication Application => new UIApplication(Document.Application);
        public Selection.Selection Selection => new Selection.Selection(Document);
    }

    public partial class AddInId
    {
        public AddInId(Guid val) { }
    }

    /// <summary>What an add-in's OnStartup gets: the application, its ribbon, the add-in's id.</summary>
    public partial class UIControlledApplication
    {
        public UIControlledApplication(ControlledApplication application, AddInId activeAddInId)
        {
            ControlledApplication = application;
            ActiveAddInId = activeAddInId;
        }

        public ControlledApplication ControlledApplication { get; }
        public AddInId ActiveAddInId { get; }

        private Application App => ControlledApplication.Application;

        /// <summary>The ribbon's panels, of every add-in.</summary>
        public IEnumerable<RibbonPanel> AllRibbonPanels => App.ribbonPanels;

        public void CreateRibbonTab(string tabName)
        {
            if (App.ribbonTabs.Contains(tabName)) throw new ArgumentException("A tab named " + tabName + " already exists.", nameof(tabName));
            App.ribbonTabs.Add(tabName);
        }

        public RibbonPanel CreateRibbonPanel(string panelName) => CreateRibbonPanel(RibbonPanel.AddInsTab, panelName);

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (tabName != RibbonPanel.AddInsTab && !App.ribbonTabs.Contains(tabName)) throw new ArgumentException("No tab named " + tabName + ".", nameof(tabName));
            if (App.ribbonPanels.Any(p => p.Tab == tabName && p.Name == panelName)) throw new ArgumentException("A panel named " + panelName + " already exists.", nameof(panelName));
            var panel = new RibbonPanel(tabName, panelName);
            App.ribbonPanels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName)
        {
            if (tabName != RibbonPanel.AddInsTab && !App.ribbonTabs.Contains(tabName)) throw new ArgumentException("No tab named " + tabName + ".", nameof(tabName));
            return App.ribbonPanels.Where(p => p.Tab == tabName).ToList();
        }
    }

    /// <summary>What a command gets when its button is clicked.</summary>
    public partial class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }

        public UIApplication Application { get; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    /// <summary>The user's selection in a document (the model file's "selection").</summary>
    public partial class Selection
    {
        private readonly Document document;
        internal Selection(Document document) { this.document = document; }

        public ICollection<ElementId> GetElementIds() => (document.selection ?? new List<ElementId>()).Where(id => document.GetElement(id) != null).ToList();
    }
}
