// Stand-in for Revit's UI API (RevitAPIUI.dll): start-up surface (ribbon items, dockable panes); what is registered stays readable.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    public class UIControlledApplication
    {
        private readonly List<string> tabs = new List<string>();
        private readonly List<RibbonPanel> panels = new List<RibbonPanel>();

        public IList<string> GetRibbonTabs() => new List<string>(tabs);

        public List<RibbonPanel> GetRibbonPanels() => new List<RibbonPanel>(panels);

        public void CreateRibbonTab(string tabName)
        {
            if (tabs.Contains(tabName))
            {
                throw new ArgumentException("A tab named '" + tabName + "' already exists.");
            }
            tabs.Add(tabName);
        }

        /// <summary>
        /// With no tab name the panel is kept under an empty TabName here, whereas Revit puts a
        /// panel made this way on its Add-Ins tab.
        /// </summary>
        public RibbonPanel CreateRibbonPanel(string panelName) => CreateRibbonPanel("", panelName);

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (tabName.Length > 0 && !tabs.Contains(tabName))
            {
                throw new ArgumentException("No tab named '" + tabName + "'.");
            }
            RibbonPanel panel = new RibbonPanel(tabName, panelName);
            panels.Add(panel);
            return panel;
        }

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            DockablePaneProviderData data = new DockablePaneProviderData();
            provider.SetupDockablePane(data);
            DockablePane.Register(new DockablePane(id, title, data));
        }

        public DockablePane GetDockablePane(DockablePaneId id) => DockablePane.Get(id);
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> items = new List<RibbonItem>();

        internal RibbonPanel(string tabName, string name)
        {
            TabName = tabName;
            Name = name;
            Title = name;
        }

        public string TabName { get; }
        public string Name { get; }
        public string Title { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;

        public IList<RibbonItem> GetItems() => new List<RibbonItem>(items);

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (items.Any(i => i.Name == itemData.Name))
            {
                throw new ArgumentException("The panel already has an item named '" + itemData.Name + "'.");
            }
            // Only push-button data gets its own item class here; any other item data yields a
            // plain RibbonItem, where Revit returns the matching button class.
            RibbonItem item = itemData is PushButtonData button ? new PushButton(button) : new RibbonItem(itemData);
            items.Add(item);
            return item;
        }

        /// <summary>
        /// The separator is not recorded, so GetItems never shows it; Revit adds a separator to the
        /// panel.
        /// </summary>
        public void AddSeparator()
        {
        }
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
    }

    public abstract class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text) : base(name)
        {
            Text = text;
        }

        // Images are held as object so the buttons load without WPF (as on Linux).
        internal object LargeImageValue;
        internal object ImageValue;

        public string Text { get; set; }
        public ImageSource LargeImage { get => (ImageSource)LargeImageValue; set => LargeImageValue = value; }
        public ImageSource Image { get => (ImageSource)ImageValue; set => ImageValue = value; }
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public string AvailabilityClassName { get; set; }
    }

    public class RibbonItem
    {
        internal RibbonItem(RibbonItemData data)
        {
            Name = data.Name;
            ToolTip = data.ToolTip;
            ItemText = (data as ButtonData)?.Text ?? data.Name;
        }

        public string Name { get; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
    }

    public class RibbonButton : RibbonItem
    {
        private object largeImage;
        private object image;

        internal RibbonButton(ButtonData data) : base(data)
        {
            largeImage = data.LargeImageValue;
            image = data.ImageValue;
        }

        public ImageSource LargeImage { get => (ImageSource)largeImage; set => largeImage = value; }
        public ImageSource Image { get => (ImageSource)image; set => image = value; }
    }

    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data) : base(data)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
            AvailabilityClassName = data.AvailabilityClassName;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
        public string AvailabilityClassName { get; set; }
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public class DockablePaneProviderData
    {
        // Held as object so panes load without WPF (as on Linux).
        internal object FrameworkElementValue;

        public FrameworkElement FrameworkElement { get => (FrameworkElement)FrameworkElementValue; set => FrameworkElementValue = value; }
        public bool VisibleByDefault { get; set; } = true;
    }

    public class DockablePaneId
    {
        public DockablePaneId(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }
    }

    // Panes are registered once per process, as in Revit.
    public class DockablePane : IDisposable
    {
        private static readonly Dictionary<Guid, DockablePane> registry = new Dictionary<Guid, DockablePane>();
        private readonly string title;
        private readonly object frameworkElement;
        private bool shown;

        internal DockablePane(DockablePaneId id, string title, DockablePaneProviderData data)
        {
            Id = id;
            this.title = title;
            frameworkElement = data.FrameworkElementValue;
            shown = data.VisibleByDefault;
        }

        public DockablePaneId Id { get; }

        // The element the provider set up (not in Revit's API; kept so a test can read it).
        public FrameworkElement FrameworkElement => (FrameworkElement)frameworkElement;

        public static bool PaneExists(DockablePaneId id) => registry.ContainsKey(id.Guid);

        // A second registration of the same id replaces the first, so each test can start the add-in anew.
        internal static void Register(DockablePane pane)
        {
            registry[pane.Id.Guid] = pane;
        }

        internal static DockablePane Get(DockablePaneId id)
        {
            if (!registry.TryGetValue(id.Guid, out DockablePane pane))
            {
                throw new InvalidOperationException("No dockable pane is registered with id " + id.Guid + ".");
            }
            return pane;
        }

        public string GetTitle() => title;

        public bool IsShown() => shown;

        /// <summary>
        /// Show and Hide only flip the flag that IsShown reads; no pane opens or closes as it would
        /// in Revit.
        /// </summary>
        public void Show() => shown = true;

        public void Hide() => shown = false;

        public void Dispose()
        {
        }
    }
}
