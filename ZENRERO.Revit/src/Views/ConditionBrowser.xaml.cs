/*
 * Backs a dockable Revit page that lists conditions read from the database, filtered by ticked
 * categories and ticked condition groups. The refresh methods reload each list as new objects and
 * carry the user's ticks and selection across by Id. Reloading categories before conditions
 * matters, because each condition is linked to a category object taken from the fresh Categories
 * list. Work that needs the model goes through RaiseRequest, which stores a request on the handler
 * and raises the external event. WaitingForRevit stays true until the handler clears it, and while
 * it is true the commands report that they cannot run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.DataAccess;
using ZENRERO.Revit.External_Event_Handlers;
using ZENRERO.Revit.Views.Helpers;
using Condition = ZENRERO.Revit.Business.Condition;

namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// The dockable condition browser. Conditions, categories and groups come from the database;
    /// everything that needs the model is sent to ConditionBrowserHandler through m_ExEvent, the
    /// same way Export talks to ExportHandler.
    /// </summary>
    public partial class ConditionBrowser : Page, Autodesk.Revit.UI.IDockablePaneProvider
    {
        /// <summary>
        /// RaiseRequest writes the request into this handler before raising m_ExEvent.
        /// </summary>
        public ConditionBrowserHandler m_Handler;
        /// <summary>
        /// Stays null until assigned from outside; while it is null, RaiseRequest returns at once
        /// and the page can only filter database rows.
        /// </summary>
        public Autodesk.Revit.UI.ExternalEvent m_ExEvent;
        /// <summary>
        /// Set while RefreshConditions rebuilds the grid selection, so the SelectionChanged events
        /// caused by that rebuild send no request to Revit.
        /// </summary>
        bool refreshing;

        #region DependencyProperties
        /// <summary>
        /// Read by NotWaiting, HasSelConditions and HasSelProducts, so every command reports that
        /// it cannot run while a request is pending.
        /// </summary>
        public static readonly DependencyProperty WaitingForRevitProperty = DependencyProperty.Register("WaitingForRevit", typeof(bool), typeof(ConditionBrowser));
        public bool WaitingForRevit {
            get => (bool)GetValue(WaitingForRevitProperty);
            set => SetValue(WaitingForRevitProperty, value);
        }
        /// <summary>
        /// Replaced with a new collection on each refresh instead of being changed in place.
        /// </summary>
        public static readonly DependencyProperty ConditionsProperty = DependencyProperty.Register("Conditions", typeof(ObservableCollection<Condition>), typeof(ConditionBrowser));
        public ObservableCollection<Condition> Conditions {
            get => (ObservableCollection<Condition>)GetValue(ConditionsProperty);
            set => SetValue(ConditionsProperty, value);
        }
        /// <summary>
        /// A copy of the grid's selected items, replaced as a whole each time the selection
        /// changes.
        /// </summary>
        public static readonly DependencyProperty SelConditionsProperty = DependencyProperty.Register("SelConditions", typeof(ObservableCollection<Condition>), typeof(ConditionBrowser));
        public ObservableCollection<Condition> SelConditions {
            get => (ObservableCollection<Condition>)GetValue(SelConditionsProperty);
            set => SetValue(SelConditionsProperty, value);
        }
        public static readonly DependencyProperty ProductsProperty = DependencyProperty.Register("Products", typeof(ObservableCollection<Product>), typeof(ConditionBrowser));
        public ObservableCollection<Product> Products {
            get => (ObservableCollection<Product>)GetValue(ProductsProperty);
            set => SetValue(ProductsProperty, value);
        }
        public static readonly DependencyProperty SelProductsProperty = DependencyProperty.Register("SelProducts", typeof(ObservableCollection<Product>), typeof(ConditionBrowser));
        public ObservableCollection<Product> SelProducts {
            get => (ObservableCollection<Product>)GetValue(SelProductsProperty);
            set => SetValue(SelProductsProperty, value);
        }
        public static readonly DependencyProperty SelElementProperty = DependencyProperty.Register("SelElement", typeof(Autodesk.Revit.DB.Element), typeof(ConditionBrowser));
        public Autodesk.Revit.DB.Element SelElement {
            get => (Autodesk.Revit.DB.Element)GetValue(SelElementProperty);
            set => SetValue(SelElementProperty, value);
        }
        public static readonly DependencyProperty CategoriesProperty = DependencyProperty.Register("Categories", typeof(ObservableCollection<Component>), typeof(ConditionBrowser));
        public ObservableCollection<Component> Categories {
            get => (ObservableCollection<Component>)GetValue(CategoriesProperty);
            set => SetValue(CategoriesProperty, value);
        }
        public static readonly DependencyProperty ConditionGroupsProperty = DependencyProperty.Register("ConditionGroups", typeof(ObservableCollection<ConditionGroup>), typeof(ConditionBrowser));
        public ObservableCollection<ConditionGroup> ConditionGroups {
            get => (ObservableCollection<ConditionGroup>)GetValue(ConditionGroupsProperty);
            set => SetValue(ConditionGroupsProperty, value);
        }
        #endregion

        #region Functions
        /// <summary>
        /// Revit uses this page as the content of the dockable pane.
        /// </summary>
        public void SetupDockablePane(Autodesk.Revit.UI.DockablePaneProviderData data) {
            data.FrameworkElement = this;
        }

        /// <summary>
        /// Reloads categories, then groups, then conditions; conditions point at the reloaded
        /// category objects, which the handler compares by reference.
        /// </summary>
        public void RefreshAll() {
            Logger.LogDebug("ConditionBrowser.RefreshAll");
            RefreshCategories();
            RefreshConditionGroups();
            RefreshConditions();
        }

        /// <summary>
        /// Ticks survive the reload, matched by Id.
        /// </summary>
        public void RefreshCategories() {
            Logger.LogDebug("ConditionBrowser.RefreshCategories");
            // Ticks are read from the old list before it is replaced; on the first call, made from
            // the constructor, Categories is empty, so nothing starts ticked.
            List<int> checkedIds = Categories.Where(c => c.IsChecked).Select(c => c.Id).ToList();
            List<Component> cats = new List<Component>();
            foreach (DataRow dr in ComponentsManager.GetComponents().Rows) {
                Component cmp = new Component(dr);
                // A ticked Id that is no longer in the database simply drops out of the ticks.
                cmp.IsChecked = checkedIds.Contains(cmp.Id);
                cats.Add(cmp);
            }
            Categories = new ObservableCollection<Component>(cats.OrderBy(c => c.Name));
        }

        public void RefreshConditionGroups() {
            Logger.LogDebug("ConditionBrowser.RefreshConditionGroups");
            // Same pattern as RefreshCategories: ticked Ids are kept and applied to the reloaded
            // groups.
            List<int> checkedIds = ConditionGroups.Where(g => g.IsChecked).Select(g => g.Id).ToList();
            List<ConditionGroup> groups = new List<ConditionGroup>();
            foreach (DataRow dr in ConditionGroupsManager.GetAll().Rows) {
                ConditionGroup cg = new ConditionGroup(dr);
                cg.IsChecked = checkedIds.Contains(cg.Id);
                groups.Add(cg);
            }
            ConditionGroups = new ObservableCollection<ConditionGroup>(groups.OrderBy(g => g.Name));
        }

        /// <summary>
        /// Lists the conditions of the ticked categories and ticked groups (nothing ticked means no
        /// filter). Conditions selected before the reload are selected again, matched by Id,
        /// without asking Revit for their products again.
        /// </summary>
        public void RefreshConditions() {
            Logger.LogDebug("ConditionBrowser.RefreshConditions");
            // Ids are taken before Conditions is replaced, because the reload creates new
            // Condition objects that old references would not match.
            List<int> selectedIds = SelConditions.Select(c => c.Id).ToList();
            // When no category is ticked, the category test further down is skipped and every
            // category passes.
            bool anyCategory = Categories.Any(c => c.IsChecked);
            List<int> groupIds = ConditionGroups.Where(g => g.IsChecked).Select(g => g.Id).ToList();

            List<Condition> conditions = new List<Condition>();
            foreach (DataRow dr in ConditionsManager.GetConditions().Rows) {
                Condition cnd = new Condition(dr);
                int componentId = Convert.ToInt32(dr["Components_Id"]);
                // Looks the category up in the just-reloaded Categories, so its IsChecked reflects
                // the current ticks; when no category has that Id, a Component is built from the
                // condition row itself.
                cnd.Component = Categories.FirstOrDefault(c => c.Id == componentId) ?? new Component(dr);
                if (anyCategory && !cnd.Component.IsChecked) continue;
                // One scanning-options query per condition that passed the category filter;
                // UseGrossArea is true when any option row is named exactly "Report Gross Area".
                cnd.UseGrossArea = ScanningOptionsManager.GetAllScanningOptionsForCondition(cnd.Id).AsEnumerable().Any(row => row["ScanningOptions_Name"].ToString() == "Report Gross Area");

                cnd.ConditionGroups = ConditionGroupsManager.GetAssignedConditionGroupsByConditionId(cnd.Id);
                // A condition is kept when any of its assigned groups is ticked; for example, with
                // groups 3 and 5 ticked, a condition in groups 5 and 8 stays and a condition with
                // no groups is dropped. With no group ticked, every condition stays.
                if (groupIds.Count > 0 && !cnd.ConditionGroups.Any(g => groupIds.Contains(g.Id))) continue;
                cnd.UpdateConditionGroupAssignment();
                conditions.Add(cnd);
            }

            // From here until refreshing is cleared, DgConditions_SelectionChanged returns early.
            refreshing = true;
            // Sorted by category name, then by condition value.
            Conditions = new ObservableCollection<Condition>(conditions.OrderBy(c => c.Component.Name).ThenBy(c => c.Value));
            dgConditions.SelectedItems.Clear();
            // Selects the reloaded conditions whose Ids were selected before, so the selection
            // survives the reload even though the objects are new.
            foreach (Condition cnd in Conditions.Where(c => selectedIds.Contains(c.Id))) {
                dgConditions.SelectedItems.Add(cnd);
            }
            refreshing = false;
            // Rebuilt from the grid after the flag is cleared, so SelConditions matches what is
            // shown; Products is not reloaded here.
            SelConditions = new ObservableCollection<Condition>(dgConditions.SelectedItems.Cast<Condition>());
        }

        /// <summary>
        /// Same pattern as Export: show the busy bar, hand this page to the handler, set the
        /// request, raise. The handler clears WaitingForRevit when it is done.
        /// </summary>
        void RaiseRequest(ConditionBrowserRequest request) {
            Logger.LogDebug("ConditionBrowser.RaiseRequest " + request.ToString());
            // With no external event, WaitingForRevit is not set, so the commands stay enabled.
            if (m_ExEvent == null) return;
            // The busy flag is set first, so the commands disable before Revit picks up the
            // request.
            WaitingForRevit = true;
            m_Handler.vConditionBrowser = this;
            m_Handler.request = request;
            // Raise only asks Revit to run the handler later, so vConditionBrowser and request
            // must already be set; a second raise before the handler runs overwrites the pending
            // request.
            m_ExEvent.Raise();
        }

        void Filter_Click(object sender, RoutedEventArgs e) {
            // Reloads only the conditions, using the current category and group ticks; the
            // category and group lists are not read again from the database.
            RefreshConditions();
        }

        /// <summary>
        /// Every user change of the selection asks Revit for the products of the selected conditions
        /// (all categories when none is selected).
        /// </summary>
        void DgConditions_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Ignores selection changes made by RefreshConditions itself.
            if (refreshing) return;
            SelConditions = new ObservableCollection<Condition>(dgConditions.SelectedItems.Cast<Condition>());
            // Each user change of the selection raises a request, including a change that leaves
            // nothing selected.
            RaiseRequest(ConditionBrowserRequest.RefreshConditionProducts);
        }

        void DgConditions_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            // Relies on SelConditions having been updated by the SelectionChanged event that the
            // click already caused.
            if (SelConditions.Count > 0) RaiseRequest(ConditionBrowserRequest.EditExistingCondition);
        }

        /// <summary>
        /// Only stores the selection; nothing is sent to Revit until a product command runs.
        /// </summary>
        void DgProducts_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            SelProducts = new ObservableCollection<Product>(dgProducts.SelectedItems.Cast<Product>());
        }
        #endregion

        #region Commands
        /// <summary>
        /// CanExecute predicates shared by the commands below; each one also requires that no
        /// request is pending.
        /// </summary>
        bool NotWaiting(object obj) => !WaitingForRevit;
        bool HasSelConditions(object obj) => !WaitingForRevit && SelConditions.Count > 0;
        bool HasSelProducts(object obj) => !WaitingForRevit && SelProducts.Count > 0;

        /// <summary>
        /// Every read of one of these properties creates a new RelayCommand; each command only
        /// raises its request, and the handler does the work.
        /// </summary>
        public ICommand ViewObjectParametersCommand => new RelayCommand(o => RaiseRequest(ConditionBrowserRequest.ViewObjectParameters), NotWaiting);
        public ICommand FilterBySelectionCommand => new RelayCommand(o => RaiseRequest(ConditionBrowserRequest.FilterBySelection), NotWaiting);
        public ICommand RefreshConditionProductsCommand => new RelayCommand(o => RaiseRequest(ConditionBrowserRequest.RefreshConditionProducts), NotWaiting);
        /// <summary>
        /// Selecting and isolating act on the selected products, so these two need at least one
        /// product selected.
        /// </summary>
        public ICommand SelectElementsCommand => new RelayCommand(o => RaiseRequest(ConditionBrowserRequest.SelectElements), HasSelProducts);
        public ICommand IsolateElementsCommand => new RelayCommand(o => RaiseRequest(ConditionBrowserRequest.IsolateElements), HasSelProducts);
        public ICommand ResetIsolateCommand => new RelayCommand(o => RaiseRequest(ConditionBrowserRequest.ResetIsolate), NotWaiting);
        public ICommand AddCategoriesCommand => new RelayCommand(o => RaiseRequest(ConditionBrowserRequest.AddCategories), NotWaiting);
        public ICommand DeleteCategoriesCommand => new RelayCommand(o => RaiseRequest(ConditionBrowserRequest.DeleteCategories), NotWaiting);
        public ICommand ConditionsFromModelCommand => new RelayCommand(o => RaiseRequest(ConditionBrowserRequest.ConditionsFromModel), NotWaiting);
        public ICommand ConditionFromElementCommand => new RelayCommand(o => RaiseRequest(ConditionBrowserRequest.ConditionFromElement), NotWaiting);
        public ICommand GetObjectParametersCommand => new RelayCommand(o => RaiseRequest(ConditionBrowserRequest.GetObjectParameters), NotWaiting);
        public ICommand AddNewConditionCommand => new RelayCommand(o => RaiseRequest(ConditionBrowserRequest.AddNewCondition), NotWaiting);
        /// <summary>
        /// Editing needs at least one selected condition.
        /// </summary>
        public ICommand EditExistingConditionCommand => new RelayCommand(o => RaiseRequest(ConditionBrowserRequest.EditExistingCondition), HasSelConditions);
        public ICommand EditExistingConditionWithReferenceCommand => new RelayCommand(o => RaiseRequest(ConditionBrowserRequest.EditExistingConditionWithReference), HasSelConditions);
        #endregion

        /// <summary>
        /// The collections are created before RefreshAll because the refresh methods read
        /// Categories, ConditionGroups and SelConditions and would throw on null;
        /// InitializeComponent must come first because RefreshConditions uses dgConditions.
        /// </summary>
        public ConditionBrowser() {
            InitializeComponent();
            WaitingForRevit = false;
            Conditions = new ObservableCollection<Condition>();
            SelConditions = new ObservableCollection<Condition>();
            Products = new ObservableCollection<Product>();
            SelProducts = new ObservableCollection<Product>();
            Categories = new ObservableCollection<Component>();
            ConditionGroups = new ObservableCollection<ConditionGroup>();
            RefreshAll();
            // Set after the first load, so the first binding pass already sees the filled lists.
            DataContext = this;
        }
    }
}
