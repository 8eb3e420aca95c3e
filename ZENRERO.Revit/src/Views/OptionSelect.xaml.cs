/*
 * Modal dialog that lets the user pick one comparison-group option and hands the pick back in
 * SelOptSel. The constructor builds Options from copies of the input items that have a non-blank
 * Code. The checkbox Checked handler records the checked item as the selection after matching its
 * Code against Options. OK and Cancel commands set DialogResult to true or false, and the caller
 * reads SelOptSel afterwards.
 */
using ZENRERO.Revit.DeltaComparison.Models;
using ZENRERO.Revit.Views.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Windows;
using System.Windows.Input;

namespace ZENRERO.Revit.Views
{
    public partial class OptionSelect : Window
    {
        public static readonly DependencyProperty OptionsProperty = DependencyProperty.Register(
            "Options",
            typeof(ObservableCollection<LocalComparisonGroupOptionModel>),
            typeof(OptionSelect));
        public ObservableCollection<LocalComparisonGroupOptionModel> Options
        {
            get => (ObservableCollection<LocalComparisonGroupOptionModel>)GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        /// <summary>
        /// Starts as a blank model rather than null, so a caller reading it after OK with nothing
        /// checked gets that blank instance.
        /// </summary>
        public static readonly DependencyProperty SelOptSelProperty = DependencyProperty.Register(
            "SelOptSel",
            typeof(LocalComparisonGroupOptionModel),
            typeof(OptionSelect));
        public LocalComparisonGroupOptionModel SelOptSel
        {
            get => (LocalComparisonGroupOptionModel)GetValue(SelOptSelProperty);
            set => SetValue(SelOptSelProperty, value);
        }

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            "Message",
            typeof(string),
            typeof(OptionSelect));
        public String Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("OptionSelect.CheckBox_Checked");

            // The checked box's DataContext is the option item it is bound to. The loop accepts it
            // only if an entry in Options has the same Code, and each later check replaces the
            // earlier selection.
            LocalComparisonGroupOptionModel? selCb = (sender as FrameworkElement)?.DataContext as LocalComparisonGroupOptionModel;
            foreach (LocalComparisonGroupOptionModel optSel in this.Options)
            {
                if (selCb.Code == optSel.Code)
                {
                    this.SelOptSel = selCb;
                    break;
                }
            }
        }

        public ICommand OkCommand
        {
            get
            {
                // Each read returns a new RelayCommand whose CanExecute is always true.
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


        public OptionSelect(ObservableCollection<LocalComparisonGroupOptionModel> _options, String _message)
        {
            InitializeComponent();

            // Only Code and Name are copied into new instances, so the dialog leaves the caller's
            // objects untouched.
            this.Options = new ObservableCollection<LocalComparisonGroupOptionModel>();
            this.SelOptSel = new LocalComparisonGroupOptionModel();
            foreach (LocalComparisonGroupOptionModel optSel in _options)
            {
                // Entries with a null, empty or whitespace Code are dropped. For input codes "A",
                // " " and "B", Options ends with two items.
                if (!String.IsNullOrWhiteSpace(optSel.Code))
                {
                    LocalComparisonGroupOptionModel opt = new LocalComparisonGroupOptionModel()
                    {
                        Code = optSel.Code,
                        Name = optSel.Name
                    };
                    this.Options.Add(opt);
                }
            }
            this.Message = _message;
            // Set last so that bindings find Options, SelOptSel and Message already filled.
            this.DataContext = this;
        }//New
    }
}//namespace
