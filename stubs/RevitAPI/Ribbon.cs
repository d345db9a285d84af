// Stand-in for the host's (Revit's) API: the ribbon (panels and their buttons). Images are kept
// in fields of type object so that the classes load where WPF does not run; only the image
// properties name the WPF type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    public partial class RibbonPanel
    {
        /// <summary>The tab of panels created without a tab name.</summary>
        public const string AddInsTab = "Add-Ins";

        private readonly List<RibbonItem> items = new List<RibbonItem>();

        internal RibbonPanel(string tab, string name) { Tab = tab; Name = name; }

        public string Tab { get; }
        public string Name { get; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            RibbonItem item = itemData.CreateItem();
            items.Add(item);
            return item;
        }

        /// <summary>
        /// Nothing is recorded here, so no separator ever shows up among the panel's items; in
        /// Revit it adds a separator to the panel.
        /// </summary>
        public void AddSeparator() { }

        /// <summary>Every push button of the panel, those in pulldowns included.</summary>
        public IEnumerable<PushButton> PushButtons
            => items.OfType<PushButton>().Concat(items.OfType<PulldownButton>().SelectMany(p => p.GetItems()));
    }

    public abstract partial class RibbonItemData
    {
        public string ToolTip { get; set; }
        internal abstract RibbonItem CreateItem();
    }

    public abstract partial class ButtonData : RibbonItemData
    {
        private object largeImage;

        /// <summary>
        /// The name argument is dropped here; in Revit it is kept as the item's internal name.
        /// </summary>
        protected ButtonData(string name, string text) { Text = text; }

        public string Text { get; set; }
        public ImageSource LargeImage { get => (ImageSource)largeImage; set => largeImage = value; }

        internal void CopyTo(RibbonButton button)
        {
            button.ItemText = Text;
            button.ToolTip = ToolTip;
            button.largeImage = largeImage;
        }
    }

    /// <summary>A button that runs the command class ClassName of the assembly AssemblyName.</summary>
    public partial class PushButtonData : ButtonData
    {
        /// <summary>
        /// The assembly name is not stored here; in Revit it is kept as the button's AssemblyName.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            ClassName = className;
        }

        public string ClassName { get; set; }
        public string AvailabilityClassName { get; set; }

        internal override RibbonItem CreateItem()
        {
            var button = new PushButton { ClassName = ClassName, AvailabilityClassName = AvailabilityClassName };
            CopyTo(button);
            return button;
        }
    }

    public partial class PulldownButtonData : ButtonData
    {
        public PulldownButtonData(string name, string text) : base(name, text) { }

        internal override RibbonItem CreateItem()
        {
            var button = new PulldownButton();
            CopyTo(button);
            return button;
        }
    }

    public abstract partial class RibbonItem
    {
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
    }

    public abstract partial class RibbonButton : RibbonItem
    {
        internal object image, largeImage, toolTipImage;

        public ImageSource Image { get => (ImageSource)image; set => image = value; }
        public ImageSource LargeImage { get => (ImageSource)largeImage; set => largeImage = value; }
        public ImageSource ToolTipImage { get => (ImageSource)toolTipImage; set => toolTipImage = value; }
    }

    public partial class PushButton : RibbonButton
    {
        internal PushButton() { }
        public string ClassName { get; internal set; }
        public string AvailabilityClassName { get; set; }
    }

    public partial class PulldownButton : RibbonButton
    {
        private readonly List<PushButton> items = new List<PushButton>();

        internal PulldownButton() { }

        public IList<PushButton> GetItems() => items.ToList();

        public PushButton AddPushButton(PushButtonData buttonData)
        {
            var button = (PushButton)buttonData.CreateItem();
            items.Add(button);
            return button;
        }
    }
}
