/*
 * Dialog window for adding or editing a type alias, which maps an element type to an alias. Edits
 * go to ModifiedTypeAlias, a separate copy of the passed entry, and the window is its own
 * DataContext. OK and Save-and-New share one validation. It requires an element type that is
 * unique within the passed list, ignoring case, and a non-empty alias, and it writes any failure
 * to ErrorMessage. Save-and-New also raises the public SaveAndNew flag before closing with a true
 * result.
 */
using ZENRERO.Revit.Business;
using ZENRERO.Revit.Views.Helpers;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// Interaction logic for EditTypeAlias.xaml
    /// </summary>
    public partial class EditTypeAlias : Window
    {
        #region "ERROR MESSAGE DEPENDANCY PROPERTY"
        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register("ErrorMessage", typeof(string), typeof(EditTypeAlias));
        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }
        #endregion

        #region "ORIGINAL TYPE ALIAS DEPENDANCY PROPERTY"
        public static readonly DependencyProperty OriginalTypeAliasProperty = DependencyProperty.Register("OriginalTypeAlias", typeof(TypeAlias), typeof(EditTypeAlias));
        public TypeAlias OriginalTypeAlias
        {
            get { return (TypeAlias)GetValue(OriginalTypeAliasProperty); }
            set { SetValue(OriginalTypeAliasProperty, value); }
        }
        #endregion

        #region "MODIFIED TYPE ALIAS DEPENDANCY PROPERTY"
        public static readonly DependencyProperty ModifiedTypeAliasProperty = DependencyProperty.Register("ModifiedTypeAlias", typeof(TypeAlias), typeof(EditTypeAlias));
        public TypeAlias ModifiedTypeAlias
        {
            get { return (TypeAlias)GetValue(ModifiedTypeAliasProperty); }
            set { SetValue(ModifiedTypeAliasProperty, value); }
        }
        #endregion

        #region "SAVE AND NEW"
        /// <summary>
        /// Stays false after OK. Only SaveAndNewCommand sets it to true, so the caller can tell
        /// which button closed the dialog.
        /// </summary>
        public static readonly DependencyProperty SaveAndNewProperty = DependencyProperty.Register("SaveAndNew", typeof(bool), typeof(EditTypeAlias));
        public bool SaveAndNew
        {
            get { return (bool)GetValue(SaveAndNewProperty); }
            set { SetValue(SaveAndNewProperty, value); }
        }
        #endregion

        #region "TYPE ALIASES"
        /// <summary>
        /// The caller's collection, held by reference and used only to detect a type that is
        /// already in use.
        /// </summary>
        public static readonly DependencyProperty TypeAliasesProperty = DependencyProperty.Register("TypeAliases", typeof(ObservableCollection<TypeAlias>), typeof(EditTypeAlias));
        public ObservableCollection<TypeAlias> TypeAliases
        {
            get { return (ObservableCollection<TypeAlias>)GetValue(TypeAliasesProperty); }
            set { SetValue(TypeAliasesProperty, value); }
        }
        #endregion

        #region OK COMMAND
        public ICommand OkCommand
        {
            get
            {
                return new ZENRERO.Revit.Views.Helpers.RelayCommand(OkCommand_Execute, OkCommand_CanExecute);
            }
        }

        /// <summary>
        /// Rules run in order and stop at the first failure: type present, type unique, then alias
        /// present. A type of only spaces passes the first check, because IsNullOrEmpty is used.
        /// </summary>
        private bool OkCommand_CanExecute(object obj)
        {

            // validate that the element type has been specified
            if (String.IsNullOrEmpty(ModifiedTypeAlias.Type))
            {
                
                this.ErrorMessage = "Please specify an element type.";
                return false;
            }
            else
            {
                if (!String.IsNullOrEmpty(ModifiedTypeAlias.Type))
                {
                    // Types are compared lower-cased, and the entry with the same Id is skipped.
                    // Changing "Walls" to "walls" on that same entry passes, but another entry
                    // with "WALLS" blocks it.
                    var duplicates = from TypeAlias ta in TypeAliases
                                     where ta.Type.ToLower() == ModifiedTypeAlias.Type.ToLower() && ta.Id != ModifiedTypeAlias.Id
                                     select ta;

                    if (duplicates.Count() > 0)
                    {
                        this.ErrorMessage = "Element Type already in use.";
                        return false;
                    }
                }
                // validate that the alias has been specified
                if (String.IsNullOrEmpty(ModifiedTypeAlias.Alias))
                {
                    
                    this.ErrorMessage = "Please specify a type alias.";
                    return false;
                }
            }

            this.ErrorMessage = "";
            return true;

        }

        private void OkCommand_Execute(object obj)
        {
            this.DialogResult = true;
        }
        #endregion
        #region SAVE AND NEW COMMAND
        public ICommand SaveAndNewCommand
        {
            get
            {
                // Shares OK's validation, so both buttons are enabled or disabled together.
                return new ZENRERO.Revit.Views.Helpers.RelayCommand(SaveAndNewCommand_Execute, OkCommand_CanExecute);
            }
        }

        private void SaveAndNewCommand_Execute(object obj)
        {
            // Set before DialogResult closes the window, so the flag is ready when the caller
            // resumes.
            this.SaveAndNew = true;
            this.DialogResult = true;
        }
        #endregion
        #region CANCEL COMMAND
        public ICommand CancelCommand
        {
            get
            {
                return new ZENRERO.Revit.Views.Helpers.RelayCommand(CancelCommand_Execute, CancelCommand_CanExecute);
            }
        }

        private bool CancelCommand_CanExecute(object obj)
        {
            return true;
        }

        private void CancelCommand_Execute(object obj)
        {
            this.DialogResult = false;
        }
        #endregion


        public EditTypeAlias(TypeAlias _SelTypeAlias, ObservableCollection<TypeAlias> _TypeAliases)
        {
            InitializeComponent();

            this.ErrorMessage = "";
            this.SaveAndNew = false;
            //define the original and modified type aliases
            OriginalTypeAlias = _SelTypeAlias;
            // A fresh object, so edits made in the dialog leave the passed-in alias unchanged.
            ModifiedTypeAlias = new TypeAlias();
            this.TypeAliases = _TypeAliases;

            // A non-empty Type marks an existing entry. Component is carried over with the other
            // values, although validation never checks it.
            if (!String.IsNullOrEmpty(OriginalTypeAlias.Type))
            {
                //copy data from original type alias to the modified type alias
                ModifiedTypeAlias.Type = OriginalTypeAlias.Type;
                ModifiedTypeAlias.Alias = OriginalTypeAlias.Alias;
                ModifiedTypeAlias.Component = OriginalTypeAlias.Component;
                ModifiedTypeAlias.Id = OriginalTypeAlias.Id;
            }

            // bind the dialog to its own properties
            this.DataContext = this;

        }
    }
}
