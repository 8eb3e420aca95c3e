/*
 * A modal WPF dialog in which the user ticks range groups and confirms or cancels. The constructor
 * sorts the given groups by Name into an observable collection and sets the window as its own
 * DataContext, so the XAML binds to RangeGroups, SelRangeGroup, Message and the commands defined
 * here. The two check commands set IsChecked on every group in place, and OK or Cancel close the
 * dialog by setting DialogResult. Unlike SelectCategories, the constructor sets neither Title nor
 * Message.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using ZENRERO.Revit.Views.Helpers;
using ZENRERO.Revit.Business;


namespace ZENRERO.Revit.Views
{

    /// <summary>
    /// Interaction logic for SelectRangeGroups.xaml
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public partial class SelectRangeGroups : Window
    {

        #region Bindable Properties

        /// <summary>
		/// Bindable Dependency Property for RangeGroups
		/// </summary>
		public static readonly DependencyProperty RangeGroupsProperty = DependencyProperty.Register("RangeGroups", typeof(ObservableCollection<RangeGroup>), typeof(SelectRangeGroups));

        /// <summary>
        /// CLR Property Wrapper for RangeGroups
        /// </summary>
        public ObservableCollection<RangeGroup> RangeGroups
        {
            get { return (ObservableCollection<RangeGroup>)GetValue(RangeGroupsProperty); }
            set { SetValue(RangeGroupsProperty, value); }
        }
        #endregion

        #region Bindable Properties

        /// <summary>
        /// Bindable Dependency Property for SelRangeGroup
        /// </summary>
        public static readonly DependencyProperty SelRangeGroupProperty = DependencyProperty.Register("SelRangeGroup", typeof(RangeGroup), typeof(SelectRangeGroups));


        /// <summary>
        /// The code here does not touch SelRangeGroup; only the XAML binding sets it, and it is
        /// null until then.
        /// </summary>
        public RangeGroup SelRangeGroup
        {
            get { return (RangeGroup)GetValue(SelRangeGroupProperty); }
            set { SetValue(SelRangeGroupProperty, value); }
        }
        #endregion

        #region Bindable Properties
        /// <summary>
		/// Bindable Dependency Property for Message
		/// </summary>
		public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(SelectRangeGroups));

        /// <summary>
        /// CLR Property Wrapper for Message
        /// </summary>
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        #endregion


        #region Commands

        /// <summary>
        /// OkCommand Actions
        /// </summary>
        public ICommand OkCommand
        {
            get
            {
                // Each read of OkCommand returns a fresh RelayCommand over the same handlers, so
                // repeated reads by a binding behave identically.
                return new RelayCommand(OkCommand_Execute, OkCommand_CanExecute);
            }
        }
        private bool OkCommand_CanExecute(object obj)
        {
            return true;
        }
        private void OkCommand_Execute(object obj)
        {
            // This closes a dialog shown with ShowDialog and makes it return true; if the window
            // was opened with Show, WPF throws InvalidOperationException.
            DialogResult = true;
        }


        /// <summary>
        /// CancelCommand Actions
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(CancelCommand_Execute, CancelCommand_CanExecute);
            }
        }
        private bool CancelCommand_CanExecute(object obj)
        {
            return true;
        }
        private void CancelCommand_Execute(object obj)
        {
            // This sets false, so ShowDialog returns false; closing the window by other means
            // gives the same result.
            DialogResult = false;
        }


        /// <summary>
        /// CheckAllCommand Actions
        /// </summary>
        public ICommand CheckAllCategoriesCommand
        {
            get
            {
                return new RelayCommand(CheckAllCategoriesCommand_Execute, CheckAllCategoriesCommand_CanExecute);
            }
        }
        private bool CheckAllCategoriesCommand_CanExecute(object obj)
        {
            return true;
        }
        private void CheckAllCategoriesCommand_Execute(object obj)
        {
            Logger.LogDebug("SelectRangeGroups.CheckAllCategoriesCommand_Execute");
            // Despite the command's name, this loop acts on RangeGroups. It needs RangeGroup to be
            // a reference type to compile, so the flag lands on the same objects the caller passed
            // in.
            foreach (RangeGroup rg in RangeGroups)
            {
                rg.IsChecked = true;
            }
        }


        /// <summary>
        /// CheckNoneCommand Actions
        /// </summary>
        public ICommand CheckNoneCategoriesCommand
        {
            get
            {
                return new RelayCommand(CheckNoneCategoriesCommand_Execute, CheckNoneCategoriesCommand_CanExecute);
            }
        }
        private bool CheckNoneCategoriesCommand_CanExecute(object obj)
        {
            return true;
        }
        private void CheckNoneCategoriesCommand_Execute(object obj)
        {
            Logger.LogDebug("SelectRangeGroups.CheckNoneCategoriesCommand_Execute");
            foreach (RangeGroup rg in RangeGroups)
            {
                rg.IsChecked = false;
            }
        }

        #endregion
        
        /// <summary>
        /// Message is never assigned here, so it keeps its default of null.
        /// </summary>
        public SelectRangeGroups(List<RangeGroup> _rgs)
        {
            InitializeComponent();
            // A null _rgs throws ArgumentNullException, and an empty list gives an empty
            // collection. Groups with the same Name stay in their input order because OrderBy is
            // stable.
            RangeGroups = new ObservableCollection<RangeGroup>(_rgs.Cast<RangeGroup>().OrderBy(rg => rg.Name));
            // DataContext is set after RangeGroups so the bindings find the filled collection as
            // soon as they resolve.
            DataContext = this;
        }
    }
}
