/*
 * Builds the rows of a bulk pipeline-alias dialog, one per distinct element name. The constructor
 * pairs each sorted name with the first alias whose Type equals it, copying that alias, or adds a
 * blank one. It then sets the window as its own DataContext so bindings reach Aliases and both
 * commands. OK commits any pending grid edit and closes with DialogResult true, Cancel closes with
 * false, and the caller reads Aliases afterwards.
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
    public partial class CreateBulkPipelineAlias : Window
    {
        #region Bindable Properties

        public static readonly DependencyProperty AliasesProperty = DependencyProperty.Register("Aliases", typeof(ObservableCollection<PipelineParameterAlias>), typeof(CreateBulkPipelineAlias));

        public ObservableCollection<PipelineParameterAlias> Aliases
        {
            get { return (ObservableCollection<PipelineParameterAlias>)GetValue(AliasesProperty); }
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
            // Pushes the row still in edit mode into its alias, so a value typed in the last cell
            // is not lost when the dialog closes.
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

        public CreateBulkPipelineAlias(List<Element> _elems, ObservableCollection<PipelineParameterAlias> _aliases)
        {
            InitializeComponent();
            Aliases = new ObservableCollection<PipelineParameterAlias>();
            // Repeated names collapse into one row and rows are sorted by name: elements named B,
            // A, B give rows A, B.
            foreach (string name in _elems.Select(e => e.Name).Distinct().OrderBy(n => n))
            {
                // Matches on Type alone, so an alias of any Component with that name is taken.
                PipelineParameterAlias existing = _aliases.FirstOrDefault(ppa => ppa.Type == name);
                if (existing != null)
                {
                    // A new object is built, so edits in the grid leave the caller's aliases
                    // unchanged when the dialog is cancelled.
                    Aliases.Add(new PipelineParameterAlias { Id = existing.Id, Component = existing.Component, Type = existing.Type, Alias = existing.Alias, DescriptionAlias = existing.DescriptionAlias });
                }
                else
                {
                    // Id and Component stay at their defaults; only the name, a blank Alias and a
                    // blank DescriptionAlias are set.
                    Aliases.Add(new PipelineParameterAlias { Type = name, Alias = "", DescriptionAlias = "" });
                }
            }
            DataContext = this;
        }
    }
}
