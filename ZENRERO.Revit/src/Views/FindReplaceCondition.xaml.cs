/*
 * Dialog window that collects a find/replace request for one chosen condition field: the user
 * picks an entry from SearchFields, enters FindValue and ReplaceValue, and DialogResult reports OK
 * or Cancel. All of its state lives in dependency properties on the window itself. The constructor
 * fills the field list, preselects an entry and makes the window its own DataContext, so XAML
 * bindings read and write these properties directly. Callers read SelSearchField, FindValue and
 * ReplaceValue after the dialog closes.
 */
using ZENRERO.Revit.Business.Model;
using ZENRERO.Revit.Views.Helpers;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// Interaction logic for FindReplaceCondition.xaml
    /// </summary>
    public partial class FindReplaceCondition : Window
    {
        /// <summary>
        /// Shown to the user through binding; this class only ever sets it to an empty string,
        /// because OK runs no validation here.
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register(nameof(ErrorMessage), typeof(string), typeof(FindReplaceCondition));
        public string ErrorMessage
        {
            get => (string)GetValue(ErrorMessageProperty); set => SetValue(ErrorMessageProperty, value);
        }

        // Search Method Fields
        public static readonly DependencyProperty SearchFieldsProperty = DependencyProperty.Register(nameof(SearchFields), typeof(ObservableCollection<SearchField>), typeof(FindReplaceCondition));
        public ObservableCollection<SearchField> SearchFields
        {
            get => (ObservableCollection<SearchField>)GetValue(SearchFieldsProperty); set => SetValue(SearchFieldsProperty, value);
        }
        public static readonly DependencyProperty SelSearchFieldProperty = DependencyProperty.Register(nameof(SelSearchField), typeof(SearchField), typeof(FindReplaceCondition));
        public SearchField SelSearchField
        {
            get => (SearchField)GetValue(SelSearchFieldProperty); set => SetValue(SelSearchFieldProperty, value);
        }
        /// <summary>
        /// FindValue and ReplaceValue get no initial value, so they stay null, not empty, if the
        /// user never edits them.
        /// </summary>
        public static readonly DependencyProperty FindValueProperty = DependencyProperty.Register(nameof(FindValue), typeof(string), typeof(FindReplaceCondition));
        public string FindValue
        {
            get => (string)GetValue(FindValueProperty); set => SetValue(FindValueProperty, value);
        }
        public static readonly DependencyProperty ReplaceValueProperty = DependencyProperty.Register(nameof(ReplaceValue), typeof(string), typeof(FindReplaceCondition));
        public string ReplaceValue
        {
            get => (string)GetValue(ReplaceValueProperty); set => SetValue(ReplaceValueProperty, value);
        }
        /// <summary>
        /// Each read of this property builds a new RelayCommand wired to the two private methods
        /// below.
        /// </summary>
        public ICommand OkCommand
        {
            get { return new RelayCommand(OkCommand_Execute, OkCommand_CanExecute); }
        }
        /// <summary>
        /// OK is never blocked: the check only resets ErrorMessage and returns true, unlike the
        /// range dialog, which validates its inputs.
        /// </summary>
        private bool OkCommand_CanExecute(object obj)
        {
            ErrorMessage = "";
            return true;
        }

        private void OkCommand_Execute(object obj)
        {
            // On a window opened with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return this value.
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
        public FindReplaceCondition()
        {
            InitializeComponent();

            ErrorMessage = "";
            SearchFields = new ObservableCollection<SearchField>();
            // Seven fields are offered in this fixed order, each SearchField built from two
            // strings.
            SearchFields.Add(new SearchField("Conditions_Value"         , "Condition"));
            SearchFields.Add(new SearchField("Conditions_Name"          , "Key Measure ID"));
            SearchFields.Add(new SearchField("Conditions_Desc"          , "Description"));
            SearchFields.Add(new SearchField("Conditions_Qty"           , "Quantity"));
            SearchFields.Add(new SearchField("Conditions_Unit"          , "Unit"));
            SearchFields.Add(new SearchField("Conditions_ParameterName" , "Param Name"));
            SearchFields.Add(new SearchField("Conditions_ParameterValue", "Param Value"));

            // Preselects the first entry so SelSearchField is not null when the dialog opens.
            SelSearchField = SearchFields[0];

            // Bindings without an explicit source resolve against the window itself, i.e. the
            // dependency properties above.
            DataContext = this;
        }
    }
}
