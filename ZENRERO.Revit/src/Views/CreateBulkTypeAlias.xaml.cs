/*
 * Fills a bulk type-alias dialog with one row per distinct element name, sorted. For each name,
 * the first alias with that Type is copied; a name without one gets a blank alias. The window is
 * its own DataContext, which lets bindings reach Aliases and both commands. OK commits the pending
 * grid edit before closing with DialogResult true, Cancel closes with false, and the caller then
 * reads Aliases.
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
    /// One row per element name. A name that already has an alias starts from a copy of it (same
    /// Id, so the caller saves it); the others are new aliases with an empty Alias. The caller
    /// keeps the rows whose Alias is not blank.
    /// </summary>
    public partial class CreateBulkTypeAlias : Window
    {
        #region Bindable Properties

        public static readonly DependencyProperty AliasesProperty = DependencyProperty.Register("Aliases", typeof(ObservableCollection<TypeAlias>), typeof(CreateBulkTypeAlias));

        public ObservableCollection<TypeAlias> Aliases
        {
            get { return (ObservableCollection<TypeAlias>)GetValue(AliasesProperty); }
            set { SetValue(AliasesProperty, value); }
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
            // Without this commit, a cell edited but not yet left would not reach its alias before
            // the dialog closes.
            dgAliases.CommitEdit(DataGridEditingUnit.Row, true);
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

        public CreateBulkTypeAlias(List<Element> _elems, ObservableCollection<TypeAlias> _aliases)
        {
            InitializeComponent();
            Aliases = new ObservableCollection<TypeAlias>();
            // Distinct then OrderBy: names C, A, C yield rows A, C.
            foreach (string name in _elems.Select(e => e.Name).Distinct().OrderBy(n => n))
            {
                // Only Type is compared, so the first match from any Component is used.
                TypeAlias existing = _aliases.FirstOrDefault(ta => ta.Type == name);
                if (existing != null)
                {
                    // Copying keeps the caller's aliases untouched if the user cancels.
                    Aliases.Add(new TypeAlias { Id = existing.Id, Component = existing.Component, Type = existing.Type, Alias = existing.Alias });
                }
                else
                {
                    // Id and Component keep their defaults here.
                    Aliases.Add(new TypeAlias { Type = name, Alias = "" });
                }
            }
            DataContext = this;
        }
    }
}
