/*
 * Modal dialog that shows a caller-supplied set of OptSel items with a message and reports OK or
 * Cancel through DialogResult. The constructor stores both values in dependency properties and
 * makes the window its own DataContext, so bindings read Options and Message directly. Both
 * commands only set DialogResult, which closes a window opened with ShowDialog.
 */
using LotSpec.Common.Models;
using ZENRERO.Revit.Views.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace ZENRERO.Revit.Views
{
    public partial class LotSpecOptionSelect : Window
    {
        /// <summary>
        /// Registered as a dependency property so bindings are notified when the collection
        /// reference is replaced.
        /// </summary>
        public static readonly DependencyProperty OptionsProperty = DependencyProperty.Register(
            "Options",
            typeof(ObservableCollection<OptSel>),
            typeof(LotSpecOptionSelect));
        public ObservableCollection<OptSel> Options
        {
            get => (ObservableCollection<OptSel>)GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            "Message",
            typeof(string),
            typeof(LotSpecOptionSelect));
        public String Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public ICommand OkCommand
        {
            get
            {
                // Each read returns a new RelayCommand, and CanExecute always returns true, so the
                // OK action is never disabled.
                return new RelayCommand(OkCommand_Execute, OkCommand_CanExecute);
            }
        }
        private bool OkCommand_CanExecute(object obj)
        {
            return true;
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
            this.DialogResult = false;
        }


        public LotSpecOptionSelect(ObservableCollection<OptSel> _options, String _message)
        {
            InitializeComponent();

            // The caller's collection is kept by reference, so any change to its items during the
            // dialog is visible to the caller afterwards.
            this.Options = _options;
            this.Message = _message;
            this.DataContext = this;
        }//New
    }
}
