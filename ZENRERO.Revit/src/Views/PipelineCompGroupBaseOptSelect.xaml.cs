/*
 * Presents the options of one option set and lets the user pick exactly one as the base option,
 * ending with a true or false dialog result. The constructor keeps the set in BaseOptSet, clears
 * IsSelected on each of its OptSels and copies them into Options. Checking a box reruns a
 * single-selection pass by name, and OK is only enabled while some option is selected. The chosen
 * option is recovered from the IsSelected flags on the set's own OptSel objects.
 */
#region

using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LotSpec.Common.Models;
using ZENRERO.Revit.Views.Helpers;

#endregion

namespace ZENRERO.Revit.Views
{
    public partial class PipelineCompGroupBaseOptSelect
    {
        public static readonly DependencyProperty OptionsProperty =
            DependencyProperty.Register(nameof(Options), typeof(ObservableCollection<OptSel>),
                typeof(PipelineCompGroupBaseOptSelect));

        public static readonly DependencyProperty SelOptSelProperty =
            DependencyProperty.Register(nameof(SelOptSel), typeof(OptSel), typeof(PipelineCompGroupBaseOptSelect));

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(nameof(Message), typeof(string), typeof(PipelineCompGroupBaseOptSelect));

        /// <summary>
        /// Holds the set passed to the constructor; the listed options are its OptSels.
        /// </summary>
        public static readonly DependencyProperty BaseOptSetProperty =
            DependencyProperty.Register(nameof(BaseOptSet), typeof(OptSet), typeof(PipelineCompGroupBaseOptSelect));

        public ObservableCollection<OptSel> Options
        {
            get => (ObservableCollection<OptSel>)GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        public OptSel SelOptSel
        {
            get => (OptSel)GetValue(SelOptSelProperty);
            set => SetValue(SelOptSelProperty, value);
        }

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public OptSet BaseOptSet
        {
            get => (OptSet)GetValue(BaseOptSetProperty);
            set => SetValue(BaseOptSetProperty, value);
        }

        /// <summary>
        /// Enforces a single selection by comparing Name: for options X, Y and Z, checking Z leaves
        /// only Z true. Options that share a name are selected together.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("PipelineCompGroupBaseOptSelect.CheckBox_Checked");

            var cb = (CheckBox)sender;
            var checkedOpt = (OptSel)cb.DataContext;
            foreach (var os in Options)
            {
                if (checkedOpt.Name != os.Name)
                {
                    os.IsSelected = false;
                }
                else
                {
                    os.IsSelected = true;
                }
            }
        }

        #region Command Buttons

        #region Ok Command

        public ICommand OkCommand => new RelayCommand(OkCommand_Execute, OkCommand_CanExecute);

        /// <summary>
        /// Returns true as soon as one selected option is found; with no options, or none selected,
        /// OK is disabled.
        /// </summary>
        private bool OkCommand_CanExecute(object obj)
        {
            var anySelected = false;

            foreach (var os in Options)
            {
                if (os.IsSelected)
                {
                    anySelected = true;
                    break;
                }
            }

            if (anySelected)
            {
                return true;
            }

            return false;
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
        /// The OptSel objects belong to _os, so clearing IsSelected here also changes them on the
        /// set, and any earlier choice is wiped before the dialog opens. _os must not be null,
        /// because its OptSels are read at once.
        /// </summary>
        public PipelineCompGroupBaseOptSelect(OptSet _os)
        {
            InitializeComponent();

            Options = new ObservableCollection<OptSel>();
            BaseOptSet = _os;

            foreach (var os in _os.OptSels)
            {
                os.IsSelected = false;
                Options.Add(os);
            }

            Message = "Unable to automatically determine a base option. Please select one to use as base.";

            DataContext = this;
        }
    }
}
