/*
 * Edits a condition as plain text by appending option names and operator tokens to the Condition
 * string, then closes with a true or false dialog result. The constructor takes the caller's
 * option collection as is, sets the starting condition and fills Operations with a fixed list of
 * tokens. The two click handlers only ever append to Condition, and nothing here removes or checks
 * text. OK and Cancel are always enabled.
 */
#region

using ZENRERO.Revit.Views.Helpers;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using ZENRERO.Pipeline.SharedLib;

#endregion

namespace ZENRERO.Revit.Views
{
    public partial class PipelineCompGroupCondEdit
    {
        public static readonly DependencyProperty OptionsProperty =
            DependencyProperty.Register(nameof(Options), typeof(ObservableCollection<SharedStructuralOption>),
                typeof(PipelineCompGroupCondEdit));

        public static readonly DependencyProperty SelOptionProperty =
            DependencyProperty.Register(nameof(SelOption), typeof(SharedStructuralOption),
                typeof(PipelineCompGroupCondEdit));

        public static readonly DependencyProperty OperationsProperty =
            DependencyProperty.Register(nameof(Operations), typeof(ObservableCollection<string>),
                typeof(PipelineCompGroupCondEdit));

        public static readonly DependencyProperty SelOperationProperty =
            DependencyProperty.Register(nameof(SelOperation), typeof(string), typeof(PipelineCompGroupCondEdit));

        public static readonly DependencyProperty ConditionProperty =
            DependencyProperty.Register(nameof(Condition), typeof(string), typeof(PipelineCompGroupCondEdit));

        public ObservableCollection<SharedStructuralOption> Options
        {
            get => (ObservableCollection<SharedStructuralOption>)GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        public SharedStructuralOption SelOption
        {
            get => (SharedStructuralOption)GetValue(SelOptionProperty);
            set => SetValue(SelOptionProperty, value);
        }

        public ObservableCollection<string> Operations
        {
            get => (ObservableCollection<string>)GetValue(OperationsProperty);
            set => SetValue(OperationsProperty, value);
        }

        public string SelOperation
        {
            get => (string)GetValue(SelOperationProperty);
            set => SetValue(SelOperationProperty, value);
        }

        public string Condition
        {
            get => (string)GetValue(ConditionProperty);
            set => SetValue(ConditionProperty, value);
        }

        /// <summary>
        /// Appends to Operations, so it needs a non-null collection and adds duplicates if it is
        /// called twice. Each token is padded with spaces so that appended pieces stay apart: "A"
        /// followed by " and " and then "B" gives "A and B".
        /// </summary>
        public void BuildOperationsList()
        {
            Logger.LogDebug("PipelineCompGroupCondEdit.BuildOperationsList");

            Operations.Add(" and ");
            Operations.Add(" or ");
            Operations.Add(" not ");
            Operations.Add(" and not ");
            Operations.Add(" ( ");
            Operations.Add(" ) ");
        }

        /// <summary>
        /// With no option selected, SelOption?.Name is null, and appending null to a string leaves
        /// Condition unchanged; a null Condition plus "A" gives "A".
        /// </summary>
        private void AddOption_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("PipelineCompGroupCondEdit.AddOption_Click");

            Condition += SelOption?.Name;
        }

        /// <summary>
        /// Appends the chosen token exactly as stored, spaces included; a null SelOperation changes
        /// nothing.
        /// </summary>
        private void AddOperation_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("PipelineCompGroupCondEdit.AddOperation_Click");

            Condition += SelOperation;
        }

        #region Command Buttons

        #region Ok Command

        public ICommand OkCommand => new RelayCommand(OkCommand_Execute, OkCommand_CanExecute);

        /// <summary>
        /// Always true, so any text can be accepted, including an unbalanced or empty condition.
        /// </summary>
        private bool OkCommand_CanExecute(object obj)
        {
            return true;
        }

        private void OkCommand_Execute(object? obj)
        {
            DialogResult = true;
        }

        #endregion

        #region Cancel Command

        public ICommand CancelCommand => new RelayCommand(CancelCommand_Execute, CancelCommand_CanExecute);

        private bool CancelCommand_CanExecute(object obj)
        {
            return true;
        }

        private void CancelCommand_Execute(object? obj)
        {
            DialogResult = false;
        }

        #endregion

        #endregion


        /// <summary>
        /// Operations must be created before BuildOperationsList runs, because that method only
        /// adds to it. Options keeps the reference to _options, so changes to that collection show
        /// up in both places.
        /// </summary>
        public PipelineCompGroupCondEdit(ObservableCollection<SharedStructuralOption> _options, string _condition)
        {
            InitializeComponent();

            Options = _options;
            Condition = _condition;
            Operations = new ObservableCollection<string>();
            BuildOperationsList();

            DataContext = this;
        }
    }
}
