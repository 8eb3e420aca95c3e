/*
 * A modal WPF dialog that lets the user tick categories from a list of components and then confirm
 * or cancel. The constructor copies the given list, sorted by Name, into an observable collection
 * and makes the window its own DataContext, so the XAML binds straight to Categories, SelCategory,
 * Message and the command properties. The check-all and check-none commands change IsChecked on
 * each item in place. OK and Cancel end the dialog only through DialogResult.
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
    /// Interaction logic for SelectCategories.xaml
    /// </summary>
    public partial class SelectCategories : Window
    {

        #region Bindable Properties

        /// <summary>
		/// Bindable Dependency Property for Categories
		/// </summary>
		public static readonly DependencyProperty CategoriesProperty = DependencyProperty.Register("Categories", typeof(ObservableCollection<Business.Component>), typeof(SelectCategories));
        /// <summary>
        /// CLR Property Wrapper for Categories
        /// </summary>
        public ObservableCollection<Component> Categories
        {
            get { return (ObservableCollection<Component>)GetValue(CategoriesProperty); }
            set { SetValue(CategoriesProperty, value); }
        }
        #endregion

        #region Bindable Properties

        /// <summary>
        /// Bindable Dependency Property for SelCategory
        /// </summary>
        public static readonly DependencyProperty SelCategoryProperty = DependencyProperty.Register("SelCategory", typeof(Component), typeof(SelectCategories));

        /// <summary>
        /// The code here never reads or writes SelCategory, so its value is whatever the XAML
        /// binding stores; it starts as null because the property is registered without metadata.
        /// </summary>
        public Component SelCategory
        {
            get { return (Component)GetValue(SelCategoryProperty); }
            set { SetValue(SelCategoryProperty, value); }
        }
        #endregion

        #region Bindable Properties
        /// <summary>
		/// Bindable Dependency Property for Message
		/// </summary>
		public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(SelectCategories));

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
                // A new RelayCommand is built on each read of the property, but every instance
                // wraps the same two methods, so they all behave alike.
                return new RelayCommand(OkCommand_Execute, OkCommand_CanExecute);
            }
        }
        /// <summary>
        /// OK is always enabled, even when no category is ticked.
        /// </summary>
        private bool OkCommand_CanExecute(object obj)
        {
            return true;
        }
        private void OkCommand_Execute(object obj)
        {
            // On a window opened with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true. On a window opened with Show, WPF throws
            // InvalidOperationException instead.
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
            Logger.LogDebug("SelectCategories.CheckAllCategoriesCommand_Execute");
            // The assignment inside foreach only compiles because Component is a reference type,
            // so the collection holds the caller's own objects and the new flag is also visible
            // through the list passed to the constructor.
            foreach (Component cat in Categories)
            {
                cat.IsChecked = true;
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
            Logger.LogDebug("SelectCategories.CheckNoneCategoriesCommand_Execute");
            // This is the same in-place loop as check-all, with false; the result does not depend
            // on item order.
            foreach (Component cat in Categories)
            {
                cat.IsChecked = false;
            }
        }

        #endregion


        /// <summary>
        /// The two-argument form passes an empty string, so Message is empty rather than null.
        /// </summary>
        public SelectCategories(List<Component> _cats, string title) : this(_cats, title, "")
        {
        }

        public SelectCategories(List<Component> _cats, string _title, string _message)
        {
            InitializeComponent();
            Title = _title;
            Message = _message;
            // OrderBy is a stable sort, so items with equal names keep their input order; Cast is
            // an identity conversion because the list is already typed Component. A null _cats
            // throws ArgumentNullException here, and an empty list gives an empty collection.
            Categories = new ObservableCollection<Component>(_cats.Cast<Component>().OrderBy(cmp => cmp.Name));
            // With DataContext set to the window itself, every binding in the XAML resolves
            // against the properties of this class.
            DataContext = this;
        }
    }
}
