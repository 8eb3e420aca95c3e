/*
 * Runs a modal dialog that edits a numeric range given as start and end text. The constructor
 * works on a copy made with the Range copy constructor, and blanks both values when the entry's Id
 * is below 1. OK and Save & New share ValidateRangeValues. It requires at least one value, rejects
 * both being "0" and requires every non-blank value to parse as a double. Both commands close with
 * DialogResult true, and SaveAddNew marks the second.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZENRERO.Revit.Views.Helpers;
using ZENRERO.Revit.Business;


namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// Interaction logic for EditRange.xaml
    /// </summary>
    public partial class EditRange : Window
    {
        /// <summary>
        /// An Id below 1 is the test used here: Id 0 clears the copied start and end values, while
        /// Id 4 keeps them for editing. The original Range object is never written to.
        /// </summary>
        public EditRange( ZENRERO.Revit.Business.Range _SelRange)
        {
            InitializeComponent();
            ErrorMessage = "";
            SaveAddNew = false;
            OriginalRange = _SelRange;
            ModifiedRange = new ZENRERO.Revit.Business.Range(_SelRange);
            if (OriginalRange.Id < 1)
            {
                ModifiedRange.StartValue = "";
                ModifiedRange.EndValue = "";
            }
            // Binding to itself lets the XAML reach ModifiedRange, ErrorMessage and the commands.
            this.DataContext = this;
        }

   
        #region ErrorMessage
        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register("ErrorMessage", typeof(string), typeof(EditRange));

        #endregion //ErrorMessage

        #region OriginalRange
        public ZENRERO.Revit.Business.Range OriginalRange
        {
            get { return (ZENRERO.Revit.Business.Range)GetValue(OriginalRangeProperty); }
            set { SetValue(OriginalRangeProperty, value); }
        }

        public static readonly DependencyProperty OriginalRangeProperty =
            DependencyProperty.Register("OriginalRange", typeof(ZENRERO.Revit.Business.Range), typeof(EditRange), new PropertyMetadata(null));

        #endregion //OriginalRange

        #region ModifiedRange
        public ZENRERO.Revit.Business.Range ModifiedRange
        {
            get { return (ZENRERO.Revit.Business.Range)GetValue(ModifiedRangeProperty); }
            set { SetValue(ModifiedRangeProperty, value); }
        }

        public static readonly DependencyProperty ModifiedRangeProperty =
            DependencyProperty.Register("ModifiedRange", typeof(ZENRERO.Revit.Business.Range), typeof(EditRange), new PropertyMetadata(null));

        #endregion //ModifiedRange

        #region SaveAddNew
        /// <summary>
        /// Only SaveAddNewCommand_Execute sets it, so OK and Cancel leave it false for the caller
        /// to read.
        /// </summary>
        public bool SaveAddNew
        {
            get { return (bool)GetValue(SaveAddNewProperty); }
            set { SetValue(SaveAddNewProperty, value); }
        }

        public static readonly DependencyProperty SaveAddNewProperty =
            DependencyProperty.Register("SaveAddNew", typeof(bool), typeof(EditRange));

        #endregion //SaveAddNew


        #region Commands
        public ICommand OkCommand
        {
            get
            {
                // Validation doubles as CanExecute, so OK stays disabled and ErrorMessage shows
                // the reason while any rule fails.
                return new RelayCommand(OkCommand_Execute, ValidateRangeValues);
            }
        }

        private void OkCommand_Execute(object obj)
        {
            this.DialogResult = true;
        }

     
   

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
            // When the window is shown with ShowDialog, this closes it and makes ShowDialog return
            // false.
            this.DialogResult = false;
        }

        public ICommand SaveAddNewCommand
        {
            get
            {
                return new RelayCommand(SaveAddNewCommand_Execute, ValidateRangeValues);
            }
        }

        /// <summary>
        /// One side may stay blank: a start of "" with an end of "10" passes. The zero rule
        /// compares text, so "0" with "0" fails, but "0.0" with "0" goes on to the number checks
        /// and passes. Parsing uses double.TryParse with the current culture, and the parsed number
        /// is discarded; only success matters, so a start of "abc" fails with the start message.
        /// </summary>
        private bool ValidateRangeValues(object obj)
        {
            double tempDouble = 0.0;
            if (string.IsNullOrWhiteSpace(this.ModifiedRange.StartValue) && string.IsNullOrWhiteSpace(this.ModifiedRange.EndValue))
            {
                ErrorMessage = "At least a start or end value must be provided.";
                return false;
            }
            if (string.Equals("0", this.ModifiedRange.StartValue) && string.Equals("0", this.ModifiedRange.EndValue))
            {
                ErrorMessage = "Start and End value cannot zero.";
                return false;
            }
            if (!string.IsNullOrWhiteSpace(this.ModifiedRange.StartValue) && !double.TryParse(this.ModifiedRange.StartValue, out tempDouble))
            {
                ErrorMessage = "Start value must be a number.";
                return false;
            }
            if (!string.IsNullOrWhiteSpace(this.ModifiedRange.EndValue) && !double.TryParse(this.ModifiedRange.EndValue, out tempDouble))
            {
                ErrorMessage = "End value must be a number.";
                return false;
            }
            ErrorMessage = "";
            return true;
        }

        private void SaveAddNewCommand_Execute(object obj)
        {
            this.SaveAddNew = true;
            this.DialogResult = true;
        }

        #endregion
    }
}
