/*
 * Loads LotSpec option sets and options from a given path and shows them in a window closed by OK
 * or Cancel commands. The constructor reads both lists through LotSpecCommon into dependency
 * properties, then makes the window its own DataContext so the XAML binds to OptSets, OptSels,
 * ErrorMessage and the two commands. The commands only set DialogResult, which the caller reads
 * after ShowDialog returns.
 */
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using ZENRERO.Revit.Views.Helpers;
using Autodesk.Revit.DB;
using ZENRERO.Revit.LotSpecCommon;


namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// Interaction logic for TEMPLotSpecViewer.xaml
    /// </summary>
    public partial class TEMPLotSpecViewer : Window
    {
        #region DependencyProperties ///////////////////////////////////////////////////////////////////////////////////

        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register("ErrorMessage", typeof(string), typeof(TEMPLotSpecViewer));
        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }
        /// <summary>
        /// path is a plain field, not a dependency property, so changing it later neither notifies
        /// bindings nor reloads the lists.
        /// </summary>
        public string path;
        public static readonly DependencyProperty OptSetsProperty =
      DependencyProperty.Register("OptSets", typeof(ObservableCollection<LotSpec.Common.Models.OptSet>), typeof(TEMPLotSpecViewer));
        public ObservableCollection<LotSpec.Common.Models.OptSet> OptSets
        {
            get { return (ObservableCollection<LotSpec.Common.Models.OptSet>)GetValue(OptSetsProperty); }
            set { SetValue(OptSetsProperty, value); }
        }
        public static readonly DependencyProperty OptSelsProperty =
      DependencyProperty.Register("OptSels", typeof(ObservableCollection<LotSpec.Common.Models.OptSel>), typeof(TEMPLotSpecViewer));
        public ObservableCollection<LotSpec.Common.Models.OptSel> OptSels
        {
            get { return (ObservableCollection<LotSpec.Common.Models.OptSel>)GetValue(OptSelsProperty); }
            set { SetValue(OptSelsProperty, value); }
        }
        /// <summary>
        /// The expression body builds a new RelayCommand on every read of the property, so each
        /// binding or caller gets its own instance.
        /// </summary>
        public ICommand OkCommand => new RelayCommand(OkCommand_Execute, OkCommand_CanExecute);

        private bool OkCommand_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Setting DialogResult closes the window and becomes the return value of ShowDialog; WPF
        /// throws InvalidOperationException if the window was opened with Show instead.
        /// </summary>
        private void OkCommand_Execute(object obj)
        {
            DialogResult = true;
        }

        public ICommand CancelCommand => new RelayCommand(CancelCommand_Execute, CancelCommand_CanExecute);

        private bool CancelCommand_CanExecute(object obj)
        {
            return true;
        }

        private void CancelCommand_Execute(object obj)
        {
            DialogResult = false;
        }
        #endregion /////////////////////////////////////////////////////////////////////////////////////////////////////
        #region constructors ///////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Both lists load synchronously here, so the window is not ready until the two
        /// LotSpecCommon calls return, and DataContext is set last so bindings see the loaded
        /// collections.
        /// </summary>
        public TEMPLotSpecViewer(string _path)
        {
            InitializeComponent();
            path = _path;
            OptSets = LotSpecCommon.LotSpecCommon.GetLotSpecOptionSets(path);
            OptSels = LotSpecCommon.LotSpecCommon.GetLotSpecOptions(path);
            DataContext = this;
        }
        #endregion /////////////////////////////////////////////////////////////////////////////////////////////////////
    }
}
