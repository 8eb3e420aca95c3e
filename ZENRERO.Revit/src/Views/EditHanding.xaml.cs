/*
 * Dialog for creating or editing a handing alias: a category plus left and right alias strings and
 * a name. The constructor copies the selected SwingAlias into a working object, loads the allowed
 * categories from stored components, sorts them by name, and points the working category at the
 * matching list entry. The window binds to itself, and OK is allowed only while all four working
 * fields are non-empty. Unlike the condition dialogs, there is no comparison against stored
 * records. OK and Cancel close the window through DialogResult.
 */
using Autodesk.Revit.DB;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.DataAccess;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// Interaction logic for EditHanding.xaml
    /// </summary>
    public partial class EditHanding : Window
    {
        /// <summary>
        /// The argument and its Category must both be non-null, since Category.Id is read below
        /// even for a new handing. Only an Id above zero counts as existing and gets its L, R,
        /// Name, Category and Id copied. Otherwise the working object keeps its freshly constructed
        /// values.
        /// </summary>
        public EditHanding(SwingAlias _SelHanding)
        {
            InitializeComponent();
            ErrorMessage = "";
            OriginalHanding = _SelHanding;
            ModifiedHanding = new SwingAlias();
            if (OriginalHanding.Id > 0)
            {
                ModifiedHanding.L = OriginalHanding.L;
                ModifiedHanding.R = OriginalHanding.R;
                ModifiedHanding.Name = OriginalHanding.Name;
                ModifiedHanding.Category = OriginalHanding.Category;
                ModifiedHanding.Id = OriginalHanding.Id;
            }
            
            List<Component> cats = new List<Component>();
            // The text passed on holds both a filter on six component types and an ORDER BY
            // clause. The leading and trailing spaces keep it separate from whatever text it is
            // joined to.
            string where = " WHERE Components_Type = 'Doors' OR Components_Type = 'Windows'";
            where += " OR Components_Type = 'Plumbing Fixtures' OR Components_Type = 'Casework'";
            where += " OR Components_Type = 'Generic Models' OR Components_Type = 'Furniture' ORDER BY Components_Type ";
            foreach (DataRow dataRow in ComponentsManager.GetOnlyValidComponents(where).Rows)
            {
                Component cmp = new Component(dataRow);
                cats.Add(cmp);
            }

            // The SQL ordering by type is replaced here by an ordering on Name, so the list
            // appears alphabetical by name rather than grouped by type.
            var ResultSet1 = from cmp in cats
                             orderby cmp.Name
                             select cmp;
            Categories = new ObservableCollection<Component>(ResultSet1.ToList());

            // The original category is looked up by Id within the freshly loaded list, so that the
            // working Category becomes the very object held in Categories rather than a separate
            // instance with the same Id.
            var ResultSet2 = from cmp in Categories
                             where cmp.Id == OriginalHanding.Category.Id
                             select cmp;
            // With no match, for example when the original category is not one of the six types,
            // the working Category keeps whatever it held before.
            if (ResultSet2.Count() > 0)
                ModifiedHanding.Category = ResultSet2.ToList()[0];

            // Bindings then resolve against ModifiedHanding, Categories and ErrorMessage on this
            // window.
            DataContext = this;
        }
        #region WPF Properties
        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }
        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register("ErrorMessage", typeof(string), typeof(EditHanding));

        public SwingAlias OriginalHanding
        {
            get { return (SwingAlias)GetValue(OriginalHandingProperty); }
            set { SetValue(OriginalHandingProperty, value); }
        }
        public static readonly DependencyProperty OriginalHandingProperty = DependencyProperty.Register("OriginalHanding", typeof(SwingAlias), typeof(EditHanding));

        public SwingAlias ModifiedHanding
        {
            get { return (SwingAlias)GetValue(ModifiedHandingProperty); }
            set { SetValue(ModifiedHandingProperty, value); }
        }
        public static readonly DependencyProperty ModifiedHandingProperty = DependencyProperty.Register("ModifiedHanding", typeof(SwingAlias), typeof(EditHanding));
    
        public ObservableCollection<Component> Categories
        {
            get { return (ObservableCollection<Component>)GetValue(CategoriesProperty); }
            set { SetValue(CategoriesProperty, value); }
        }
        public static readonly DependencyProperty CategoriesProperty = DependencyProperty.Register("Categories", typeof(ObservableCollection<Component>), typeof(EditHanding));

        #endregion

        #region OK Command (logic)
        public ICommand OkCommand
        {
            get
            {
                return new Helpers.RelayCommand(this.OkCommand_Execute, this.OkCommand_CanExecute);
            }
        }

        /// <summary>
        /// Checks run in a fixed order: category, left, right, then name. Only the first failure's
        /// message is shown. IsNullOrEmpty lets a whitespace-only entry such as " " pass, unlike
        /// the blank checks in the condition dialogs. ModifiedHanding.Category must be non-null, or
        /// reading its Name throws.
        /// </summary>
        private bool OkCommand_CanExecute(Object obj)
        {
            if (string.IsNullOrEmpty(ModifiedHanding.Category.Name))
            {
                ErrorMessage = "Please select a Category.";
                return false;
            }
            if (string.IsNullOrEmpty(ModifiedHanding.L))
            {
                ErrorMessage = "Please specify a left alias.";
                return false;
            }
            if (string.IsNullOrEmpty(ModifiedHanding.R))
            {
                ErrorMessage = "Please specify a right alias.";
                return false;
            }
            if (string.IsNullOrEmpty(ModifiedHanding.Name))
            {
                ErrorMessage = "Please specify a parameter.";
                return false;
            }

            // Resetting the message clears text left by an earlier failing pass once all four
            // fields are filled.
            ErrorMessage = "";
            return true;
        }

        private void OkCommand_Execute(Object obj)
        {
            // For a window opened with ShowDialog, this closes it and returns true, signalling
            // that ModifiedHanding holds the accepted values.
            this.DialogResult = true;
        }
        #endregion

        #region Cancel (logic)
        public ICommand CancelCommand
        {
            get
            {
                return new Helpers.RelayCommand(this.CancelCommand_Execute, this.CancelCommand_CanExecute);
            }
        }

        private bool CancelCommand_CanExecute(Object obj)
        {
            return true;
        }

        private void CancelCommand_Execute(Object obj)
        {
            // False closes the dialog and tells the caller to discard ModifiedHanding.
            this.DialogResult = false;
        }
        #endregion
    }
}
