/*
 * Shows one ElementModel row per element passed in, sorted by name, in a modal grid; the caller
 * reads Elems after OK and acts on the ticked rows. Each row wraps its Element in
 * ElementModel.Elem, so the caller can map a ticked row back to its element. OK commits a pending
 * edit and then sets DialogResult true; Cancel sets it false.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.DB;

using ZENRERO.Revit.Views.Helpers;
using ZENRERO.Revit.Business;

namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// Lists one row per element type; the caller reads Elems after OK and keeps the ticked rows.
    /// </summary>
    public partial class CreateBulkConditions : Window
    {
        #region Bindable Properties

        /// <summary>
        /// The ElementModel objects are created here, and the caller reads their final state
        /// through this property.
        /// </summary>
        public static readonly DependencyProperty ElemsProperty = DependencyProperty.Register("Elems", typeof(ObservableCollection<ElementModel>), typeof(CreateBulkConditions));

        public ObservableCollection<ElementModel> Elems
        {
            get { return (ObservableCollection<ElementModel>)GetValue(ElemsProperty); }
            set { SetValue(ElemsProperty, value); }
        }

        #endregion

        #region Commands

        public ICommand OkCommand
        {
            get
            {
                return new RelayCommand(OkCommand_Execute, OkCommand_CanExecute);
            }
        }
        private bool OkCommand_CanExecute(object obj)
        {
            return true;
        }
        /// <summary>
        /// Commits a cell still being edited, so its text reaches the row before the dialog closes.
        /// </summary>
        private void OkCommand_Execute(object obj)
        {
            dgElems.CommitEdit(DataGridEditingUnit.Row, true);
            DialogResult = true;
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
            DialogResult = false;
        }

        #endregion

        /// <summary>
        /// The rows follow the elements passed in, so the caller decides which elements are listed.
        /// </summary>
        public CreateBulkConditions(List<Element> _elems)
        {
            InitializeComponent();
            // Sorted by Element.Name before wrapping; only Elem is set on each new model, and the
            // grid supplies the rest, such as the tick.
            Elems = new ObservableCollection<ElementModel>(_elems.OrderBy(e => e.Name).Select(e => new ElementModel { Elem = e }));
            // Set after Elems is filled, so the grid binds to the finished collection.
            DataContext = this;
        }
    }
}
