/*
 * Dialog window that collects two optional find/replace pairs, one for a key measure value and one
 * for a description value, and returns the outcome through DialogResult. The constructor starts
 * all four text properties as empty strings and makes the window its own DataContext, so XAML
 * bindings edit these dependency properties. OkCommand_CanExecute validates the pairs whenever the
 * command's availability is checked. It fills ErrorMessage and refuses OK while a replace value
 * lacks a matching find value.
 */
using ZENRERO.Revit.Business.Model;
using ZENRERO.Revit.Views.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// Interaction logic for FindReplaceRange.xaml
    /// </summary>
    public partial class FindReplaceRange : Window
    {
        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register(nameof(ErrorMessage), typeof(string), typeof(FindReplaceRange));
        public string ErrorMessage
        {
            get => (string)GetValue(ErrorMessageProperty); set => SetValue(ErrorMessageProperty, value);
        }

        // Search Method Fields
        public static readonly DependencyProperty FindKMValueProperty = DependencyProperty.Register(nameof(FindKMValue), typeof(string), typeof(FindReplaceRange));
        public string FindKMValue
        {
            get => (string)GetValue(FindKMValueProperty); set => SetValue(FindKMValueProperty, value);
        }
        public static readonly DependencyProperty ReplaceKMValueProperty = DependencyProperty.Register(nameof(ReplaceKMValue), typeof(string), typeof(FindReplaceRange));
        public string ReplaceKMValue
        {
            get => (string)GetValue(ReplaceKMValueProperty); set => SetValue(ReplaceKMValueProperty, value);
        }
        public static readonly DependencyProperty FindDescValueProperty = DependencyProperty.Register(nameof(FindDescValue), typeof(string), typeof(FindReplaceRange));
        public string FindDescValue
        {
            get => (string)GetValue(FindDescValueProperty); set => SetValue(FindDescValueProperty, value);
        }
        public static readonly DependencyProperty ReplaceDescValueProperty = DependencyProperty.Register(nameof(ReplaceDescValue), typeof(string), typeof(FindReplaceCondition));
        public string ReplaceDescValue
        {
            get => (string)GetValue(ReplaceDescValueProperty); set => SetValue(ReplaceDescValueProperty, value);
        }
        public ICommand OkCommand
        {
            get { return new RelayCommand(OkCommand_Execute, OkCommand_CanExecute); }
        }
        /// <summary>
        /// A pair is rejected only when its replace text is filled but its find text is null, empty
        /// or whitespace; both blank, or find without replace, passes. The key measure pair is
        /// checked first, so when both pairs are invalid only its message shows. Example:
        /// FindKMValue "  " with ReplaceKMValue "A1" returns false with the key measure message,
        /// while FindKMValue "A1" with an empty ReplaceKMValue returns true.
        /// </summary>
        private bool OkCommand_CanExecute(object obj)
        {
            if (string.IsNullOrWhiteSpace(FindKMValue) && !string.IsNullOrWhiteSpace(ReplaceKMValue))
            {
                ErrorMessage = "Find value needed for Key Measure Value.";
                return false;
            }
            else if (string.IsNullOrWhiteSpace(FindDescValue) && !string.IsNullOrWhiteSpace(ReplaceDescValue))
            {
                ErrorMessage = "Find value needed for Description Value.";
                return false;
            }
            // Clears an earlier message once both pairs pass.
            ErrorMessage = "";
            return true;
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
        public FindReplaceRange()
        {
            InitializeComponent();

            // Starting from empty strings keeps every property holding text rather than null until
            // the user edits it.
            ErrorMessage       = "";
            FindKMValue        = "";
            ReplaceKMValue     = "";
            FindDescValue      = "";
            ReplaceDescValue   = "";

            // Bindings without an explicit source resolve against the window's own dependency
            // properties.
            DataContext = this;
        }
    }
}
