/*
 * Shows a list of option sets and lets the user mark exactly one as the base set, closing with a
 * true or false dialog result. The constructor clears every incoming set's IsSelected flag and
 * copies the sets into OptionSets. Each checkbox check then reruns a pass that leaves only the
 * sets with the checked name selected, and OK stays unavailable until at least one set is
 * selected. The caller reads the choice back from the IsSelected flags on the objects it passed
 * in.
 */
#region

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LotSpec.Common.Models;
using ZENRERO.Revit.Views.Helpers;

#endregion

namespace ZENRERO.Revit.Views
{
    public partial class PipelineCompGroupBaseGroupSelect
    {
        public static readonly DependencyProperty OptionSetsProperty =
            DependencyProperty.Register(nameof(OptionSets), typeof(ObservableCollection<OptSet>),
                typeof(PipelineCompGroupBaseGroupSelect));

        public static readonly DependencyProperty SelOptSetProperty =
            DependencyProperty.Register(nameof(SelOptSet), typeof(OptSet), typeof(PipelineCompGroupBaseGroupSelect));

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(nameof(Message), typeof(string), typeof(PipelineCompGroupBaseGroupSelect));

        public ObservableCollection<OptSet> OptionSets
        {
            get => (ObservableCollection<OptSet>)GetValue(OptionSetsProperty);
            set => SetValue(OptionSetsProperty, value);
        }

        public OptSet SelOptSet
        {
            get => (OptSet)GetValue(SelOptSetProperty);
            set => SetValue(SelOptSetProperty, value);
        }

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        /// <summary>
        /// Makes the checkboxes behave like radio buttons by matching on Name, not on reference:
        /// with sets A, B and C, checking B sets A and C to false and B to true. Sets that share
        /// the checked name all end up selected.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("PipelineCompGroupBaseGroupSelect.CheckBox_Checked");

            var cb = (CheckBox)sender;
            var checkedSet = (OptSet)cb.DataContext;
            foreach (var os in OptionSets)
            {
                if (checkedSet.Name != os.Name)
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
        /// Scans for any selected set and stops at the first one found; an empty OptionSets gives
        /// false, so OK cannot run.
        /// </summary>
        private bool OkCommand_CanExecute(object obj)
        {
            var anySelected = false;

            foreach (var os in OptionSets)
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
        /// IsSelected is reset before each set is added, so a flag left over from an earlier use of
        /// the same objects cannot enable OK before the user chooses. DataContext is assigned last,
        /// after OptionSets and Message hold their values.
        /// </summary>
        public PipelineCompGroupBaseGroupSelect(List<OptSet> _oss)
        {
            InitializeComponent();

            OptionSets = new ObservableCollection<OptSet>();

            foreach (var os in _oss)
            {
                os.IsSelected = false;
                OptionSets.Add(os);
            }

            Message = "Unable to automatically determine a base option set. Please select one to use as base.";

            DataContext = this;
        }
    }
}
