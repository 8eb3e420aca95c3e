/*
 * Dialog window that lets the user tick which comparison groups to process, editing the caller's
 * LocalComparisonGroupModel collection in place. The list is presented through a
 * CollectionViewSource resource named cvsComparisonGroups. ComparisonGroups_Filter accepts or
 * rejects items by the last applied search text, and RefreshComparisonGroupsFilter refreshes that
 * resource's view. The check-all and uncheck-all commands walk the filtered view, while the
 * selected-item commands use the list box's selection. OK stays disabled until at least one group
 * is ticked, and DialogResult carries the outcome back to the caller.
 */
using ZENRERO.Revit.DeltaComparison.Models;
using ZENRERO.Revit.Views.Helpers;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// Interaction logic for InitiateComparisons.xaml
    /// </summary>
    public partial class InitiateComparisons : Window
    {
        /// <summary>
        /// Search text actually in force. Only SearchComparisonGroupsCommand copies SearchValue
        /// into it, so typing in the search box filters nothing until that command runs.
        /// </summary>
        private string _appliedSearchText = "";
        public static readonly DependencyProperty ComparisonGroupsProperty = DependencyProperty.Register(nameof(ComparisonGroups), typeof(ObservableCollection<LocalComparisonGroupModel>), typeof(InitiateComparisons));
        public ObservableCollection<LocalComparisonGroupModel> ComparisonGroups
        {
            get => (ObservableCollection<LocalComparisonGroupModel>)GetValue(ComparisonGroupsProperty); set => SetValue(ComparisonGroupsProperty, value);
        }

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(nameof(Message), typeof(string), typeof(InitiateComparisons));
        public string Message
        {
            get => (string)GetValue(MessageProperty); set => SetValue(MessageProperty, value);
        }

        public static readonly DependencyProperty SelOptSetProperty = DependencyProperty.Register(nameof(SelOptSet), typeof(LocalComparisonGroupModel), typeof(InitiateComparisons));
        public LocalComparisonGroupModel SelOptSet
        {
            get => (LocalComparisonGroupModel)GetValue(SelOptSetProperty); set => SetValue(SelOptSetProperty, value);
        }

        public static readonly DependencyProperty SearchValueProperty = DependencyProperty.Register(nameof(SearchValue), typeof(string), typeof(InitiateComparisons));
        public string SearchValue
        {
            get => (string)GetValue(SearchValueProperty); set => SetValue(SearchValueProperty, value);
        }

        /// <summary>
        /// With no applied search text every item is accepted, including ones without an OptSet.
        /// Otherwise an item passes when OptSet.Name or OptSet.Code contains the text, ignoring
        /// case; a null Name or Code yields a null index, and the lifted comparison with zero is
        /// then false. Example: text "wall" accepts an OptSet named "Ext Wall" or coded "WALL-01",
        /// while an item whose OptSet is null is rejected.
        /// </summary>
        private void ComparisonGroups_Filter(object sender, FilterEventArgs e)
        {
            if (string.IsNullOrEmpty(_appliedSearchText))
            {
                e.Accepted = true;
            }
            else
            {
                if (e.Item is not LocalComparisonGroupModel item || item.OptSet is null)
                {
                    e.Accepted = false;
                }
                else
                {
                    e.Accepted = item.OptSet.Name?.IndexOf(_appliedSearchText, System.StringComparison.InvariantCultureIgnoreCase) >= 0
                              || item.OptSet.Code?.IndexOf(_appliedSearchText, System.StringComparison.InvariantCultureIgnoreCase) >= 0;
                }
            }
        }

        /// <summary>
        /// Refreshing the view makes the CollectionViewSource filter its items again against the
        /// current _appliedSearchText. FindResource throws when the key is missing; a resource of
        /// another type or a null View is simply skipped.
        /// </summary>
        private void RefreshComparisonGroupsFilter()
        {
            if (FindResource("cvsComparisonGroups") is CollectionViewSource cvs)
            {
                cvs.View?.Refresh();
            }
        }

        public ICommand OkCommand
        {
            get { return new RelayCommand(OkCommand_Execute, OkCommand_CanExecute); }
        }
        /// <summary>
        /// Counts ticks over the whole collection, not just the filtered view, so groups hidden by
        /// a search still enable OK. An empty collection or one with nothing ticked returns false;
        /// ComparisonGroups must not be null.
        /// </summary>
        private bool OkCommand_CanExecute(object obj)
        {
            int checkCount = 0;
            foreach (LocalComparisonGroupModel item in ComparisonGroups)
            {
                if (item.IsChecked) checkCount ++;
            }
            if (checkCount > 0) { return true; }
            else                { return false; }
        }
        private void OkCommand_Execute(object obj)
        {
            // On a window opened with ShowDialog, this closes it and makes ShowDialog return true.
            DialogResult = true;
        }


        public ICommand CancelCommand
        {
            get { return new RelayCommand(CancelCommand_Execute, CancelCommand_CanExecute); }
        }
        private bool CancelCommand_CanExecute(object obj)
        {
            return true;
        }
        private void CancelCommand_Execute(object obj)
        {
            DialogResult = false;
        }

        /// <summary>
        /// The caller's collection is used directly rather than copied, so ticks made here are seen
        /// by the caller after the dialog closes. Every item's IsNeeded flag is reset to false on
        /// open.
        /// </summary>
        public InitiateComparisons(ObservableCollection<LocalComparisonGroupModel> _comparisons)
        {
            InitializeComponent();

            ComparisonGroups = _comparisons;
            foreach (LocalComparisonGroupModel item in ComparisonGroups)
            {
                item.IsNeeded = false;
            }
            Message = "Please select comparison groups to process.";
            
            // Bindings without an explicit source resolve against the window's own dependency
            // properties.
            DataContext = this;
        }

        public ICommand CheckAllComparisonGroupsCommand
        {
            get { return new RelayCommand(CheckAllComparisonGroupsCommand_Execute, CheckAllComparisonGroupsCommand_CanExecute); }
        }
        private bool CheckAllComparisonGroupsCommand_CanExecute(object obj) 
        { 
            return true; 
        }
        /// <summary>
        /// Walks cvs.View, which holds only the items passing the current filter, so after a search
        /// only the matching groups are ticked and hidden ones keep their state.
        /// </summary>
        private void CheckAllComparisonGroupsCommand_Execute(object obj)
        {
            Logger.LogDebug("InitiateComparisons.CheckAllComparisonGroupsCommand_Execute");
            if (FindResource("cvsComparisonGroups") is CollectionViewSource cvs)
            {
                foreach (LocalComparisonGroupModel item in cvs.View)
                {
                    item.IsChecked = true;
                }
            }
        }

        public ICommand UncheckAllComparisonGroupsCommand
        {
            get { return new RelayCommand(UncheckAllComparisonGroupsCommand_Execute, UncheckAllComparisonGroupsCommand_CanExecute); }
        }
        private bool UncheckAllComparisonGroupsCommand_CanExecute(object obj) 
        { 
            return true; 
        }
        private void UncheckAllComparisonGroupsCommand_Execute(object obj)
        {
            Logger.LogDebug("InitiateComparisons.UncheckAllComparisonGroupsCommand_Execute");
            // Same filtered walk as check all: groups hidden by the search keep their ticks.
            if (FindResource("cvsComparisonGroups") is CollectionViewSource cvs)
            {
                foreach (LocalComparisonGroupModel item in cvs.View)
                {
                    item.IsChecked = false;
                }
            }
        }

        public ICommand CheckSelectedComparisonGroupsCommand
        {
            get { return new RelayCommand(CheckSelectedComparisonGroupsCommand_Execute, CheckSelectedComparisonGroupsCommand_CanExecute); }
        }
        /// <summary>
        /// Enabled only while the list box has at least one selected row.
        /// </summary>
        private bool CheckSelectedComparisonGroupsCommand_CanExecute(object obj) 
        { 
            return lbComparisonGroups.SelectedItems.Count > 0; 
        }
        private void CheckSelectedComparisonGroupsCommand_Execute(object obj)
        {
            Logger.LogDebug("InitiateComparisons.CheckSelectedComparisonGroupsCommand_Execute");
            // Each selected item is cast to LocalComparisonGroupModel, so the list box must hold
            // only items of that type.
            foreach (LocalComparisonGroupModel item in lbComparisonGroups.SelectedItems)
            {
                item.IsChecked = true;
            }
        }

        public ICommand UncheckSelectedComparisonGroupsCommand
        {
            get { return new RelayCommand(UncheckSelectedComparisonGroupsCommand_Execute, UncheckSelectedComparisonGroupsCommand_CanExecute); }
        }
        private bool UncheckSelectedComparisonGroupsCommand_CanExecute(object obj) 
        { 
            // Enabled only while at least one row is selected; the execute method clears the tick
            // on exactly those rows.
            return lbComparisonGroups.SelectedItems.Count > 0; 
        }
        private void UncheckSelectedComparisonGroupsCommand_Execute(object obj)
        {
            Logger.LogDebug("InitiateComparisons.UncheckSelectedComparisonGroupsCommand_Execute");
            foreach (LocalComparisonGroupModel item in lbComparisonGroups.SelectedItems)
            {
                item.IsChecked = false;
            }
        }

        public ICommand SearchComparisonGroupsCommand
        {
            get { return new RelayCommand(SearchComparisonGroupsCommand_Execute, SearchComparisonGroupsCommand_CanExecute); }
        }
        private bool SearchComparisonGroupsCommand_CanExecute(object obj) 
        { 
            return true; 
        }
        private void SearchComparisonGroupsCommand_Execute(object obj)
        {
            // A null search value becomes an empty string, which makes the filter accept every
            // item again.
            _appliedSearchText = SearchValue ?? "";
            RefreshComparisonGroupsFilter();
        }
    }
    
}
