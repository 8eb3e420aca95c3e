/*
 * A modal WPF dialog that lists the given comparisons and lets the user pick a spreadsheet export,
 * a pipeline export or both, plus a delete-on-export flag. The constructor fills the dependency
 * properties and makes the window its own DataContext, so the XAML bindings read and write these
 * properties directly. OK is allowed only when at least one export flag is set. OK or Cancel sets
 * DialogResult, and the caller then reads the chosen flags from the window.
 */
using ZENRERO.Revit.PipelineAPI;
using ZENRERO.Revit.Views.Helpers;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// Interaction logic for DeltaComparisonExport.xaml
    /// </summary>
    public partial class DeltaComparisonExport : Window
    {
        public ObservableCollection<BIMImportFileModel> Comparisons
        {
            get { return (ObservableCollection<BIMImportFileModel>)GetValue(ComparisonsProperty); }
            set { SetValue(ComparisonsProperty, value); }
        }
        /// <summary>
        /// Registered without metadata, so the value stays null until the constructor assigns the
        /// caller's collection.
        /// </summary>
        public static readonly DependencyProperty ComparisonsProperty =
            DependencyProperty.Register("Comparisons", typeof(ObservableCollection<BIMImportFileModel>), typeof(DeltaComparisonExport));


        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(DeltaComparisonExport));



        public bool XLSExport
        {
            get { return (bool)GetValue(XLSExportProperty); }
            set { SetValue(XLSExportProperty, value); }
        }
        public static readonly DependencyProperty XLSExportProperty =
            DependencyProperty.Register("XLSExport", typeof(bool), typeof(DeltaComparisonExport));



        public bool PipelineExport
        {
            get { return (bool)GetValue(PipelineExportProperty); }
            set { SetValue(PipelineExportProperty, value); }
        }
        public static readonly DependencyProperty PipelineExportProperty =
            DependencyProperty.Register("PipelineExport", typeof(bool), typeof(DeltaComparisonExport));



        /// <summary>
        /// The constructor never sets this, so it starts at the bool default of false; this class
        /// never reads it.
        /// </summary>
        public bool DeleteOnExport
        {
            get { return (bool)GetValue(DeleteOnExportProperty); }
            set { SetValue(DeleteOnExportProperty, value); }
        }

        public static readonly DependencyProperty DeleteOnExportProperty =
            DependencyProperty.Register("DeleteOnExport", typeof(bool), typeof(DeltaComparisonExport));




        /// <summary>
        /// Taken from the constructor argument; this class stores it but makes no decision on it.
        /// </summary>
        public bool IsPipelineEnabled
        {
            get { return (bool)GetValue(IsPipelineEnabledProperty); }
            set { SetValue(IsPipelineEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsPipelineEnabledProperty =
            DependencyProperty.Register("IsPipelineEnabled", typeof(bool), typeof(DeltaComparisonExport));



        public ICommand OkCommand
        {
            // Each read of the property builds a new RelayCommand around the same two methods.
            get { return new RelayCommand(OkCommand_Execute, OkCommand_CanExecute); }
        }
        bool OkCommand_CanExecute(object obj)
        {
            // Example: both flags false gives false and OK is disabled; either one true, or both,
            // gives true.
            if (!XLSExport && !PipelineExport)
                return false;
            else
                return true;
        }
        void OkCommand_Execute(object obj)
        {
            // When the window was opened with ShowDialog, setting DialogResult closes it and
            // ShowDialog returns this value.
            DialogResult = true;
        }

        public ICommand CancelCommand
        {
            get { return new RelayCommand(CancelCommand_Execute, CancelCommand_CanExecute); }
        }
        bool CancelCommand_CanExecute(object obj)
        {
            return true;
        }
        void CancelCommand_Execute(object obj)
        {
            DialogResult = false;
        }
        public DeltaComparisonExport(ObservableCollection<BIMImportFileModel> _comparisons, bool _isPipelineEnabled)
        {
            InitializeComponent();

            Comparisons = _comparisons;
            IsPipelineEnabled = _isPipelineEnabled;

            // Both flags start cleared, so OK stays disabled until the user ticks an export
            // method.
            XLSExport = false;
            PipelineExport = false;

            
            Message = "Please select the export method for the comparisons listed below.";

            // This is set last, after every property has its starting value.
            DataContext = this;
        }
    }
}
