/*
 * Shows the given ElementModel rows in a grid, sorted by element name, and reports the choice
 * through DialogResult. The rows live on in Elems, so any ticks or edits made in the grid stay on
 * the same objects the caller passed in. OK first commits a pending row edit and then sets
 * DialogResult true; Cancel only sets it false.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ZENRERO.Revit.Views.Helpers;
using ZENRERO.Revit.Business;

namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// Lists the materials found on the elements ticked in CreateBulkConditions; the caller reads
    /// Elems after OK and keeps the rows with IsMaterialChecked.
    /// </summary>
    public partial class BulkConditionMaterials : Window
    {
        #region Bindable Properties

        public static readonly DependencyProperty ElemsProperty = DependencyProperty.Register("Elems", typeof(ObservableCollection<ElementModel>), typeof(BulkConditionMaterials));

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
        private void OkCommand_Execute(object obj)
        {
            // Commits the row and leaves edit mode, so a checkbox or cell still being edited
            // writes its value into the bound ElementModel; without this, the last edit could be
            // lost when the window closes.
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

        public BulkConditionMaterials(List<ElementModel> _elems)
        {
            InitializeComponent();
            // OrderBy builds a new sequence, so the caller's list keeps its order; every row needs
            // a non-null Elem, or reading its Name throws.
            Elems = new ObservableCollection<ElementModel>(_elems.OrderBy(em => em.Elem.Name));
            // Set after Elems is filled, so the bindings resolve against this window's own
            // properties.
            DataContext = this;
        }
    }
}
