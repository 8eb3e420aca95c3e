/*
 * Runs a modal dialog that edits one pipeline alias entry: an element type paired with a
 * key-measure value and a description value. The constructor copies the given entry into
 * ModifiedPipelineAlias, leaving OriginalPipelineAlias untouched. It also makes the window its own
 * DataContext for the XAML bindings. OK and Save & New share one validation routine and both close
 * with DialogResult true, while SaveAndNew tells the caller which of the two was used.
 */
using System;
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
    /// Interaction logic for EditPipelineAlias.xaml
    /// </summary>
    public partial class EditPipelineAlias : Window
    {
        /// <summary>
        /// Copying happens only when the incoming entry has a Type. A blank entry therefore starts
        /// from a fresh PipelineParameterAlias with its constructor's defaults and Id.
        /// </summary>
        public EditPipelineAlias(PipelineParameterAlias _SelPipelineAlias, ObservableCollection<PipelineParameterAlias> _PipelineAliases)
        {
            InitializeComponent();
            ErrorMessage = "";
            SaveAndNew = false;
            OriginalPipelineAlias = _SelPipelineAlias;
            ModifiedPipelineAlias = new PipelineParameterAlias();
            // The full list, read only by the duplicate Type check.
            PipelineAliases = _PipelineAliases;
            if (!String.IsNullOrEmpty(OriginalPipelineAlias.Type))
            {
                ModifiedPipelineAlias.Type = OriginalPipelineAlias.Type;
                ModifiedPipelineAlias.Alias = OriginalPipelineAlias.Alias;
                ModifiedPipelineAlias.DescriptionAlias = OriginalPipelineAlias.DescriptionAlias;
                ModifiedPipelineAlias.Component = OriginalPipelineAlias.Component;
                ModifiedPipelineAlias.Id = OriginalPipelineAlias.Id;
            }
            this.DataContext = this;
        }

        #region ErrorMessage
        /// <summary>
        /// Written by OkCommand_CanExecute each time it runs; it holds the first failing rule's
        /// message, or is empty when all rules pass.
        /// </summary>
        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register("ErrorMessage", typeof(string), typeof(EditPipelineAlias));

        #endregion //ErrorMessage

        #region OriginalPipelineAlias
        public ZENRERO.Revit.Business.PipelineParameterAlias OriginalPipelineAlias
        {
            get { return (ZENRERO.Revit.Business.PipelineParameterAlias)GetValue(OriginalPipelineAliasProperty); }
            set { SetValue(OriginalPipelineAliasProperty, value); }
        }

        public static readonly DependencyProperty OriginalPipelineAliasProperty =
            DependencyProperty.Register("OriginalPipelineAlias", typeof(ZENRERO.Revit.Business.PipelineParameterAlias), typeof(EditPipelineAlias), new PropertyMetadata(null));

        #endregion //OriginalPipelineAlias

        #region ModifiedPipelineAlias
        public ZENRERO.Revit.Business.PipelineParameterAlias ModifiedPipelineAlias
        {
            get { return (ZENRERO.Revit.Business.PipelineParameterAlias)GetValue(ModifiedPipelineAliasProperty); }
            set { SetValue(ModifiedPipelineAliasProperty, value); }
        }

        public static readonly DependencyProperty ModifiedPipelineAliasProperty =
            DependencyProperty.Register("ModifiedPipelineAlias", typeof(ZENRERO.Revit.Business.PipelineParameterAlias), typeof(EditPipelineAlias), new PropertyMetadata(null));

        #endregion //ModifiedPipelineAlias

        #region SaveAndNew
        /// <summary>
        /// Stays false for OK and Cancel; only the Save &amp; New command sets it.
        /// </summary>
        public bool SaveAndNew
        {
            get { return (bool)GetValue(SaveAndNewProperty); }
            set { SetValue(SaveAndNewProperty, value); }
        }

        public static readonly DependencyProperty SaveAndNewProperty =
            DependencyProperty.Register("SaveAndNew", typeof(bool), typeof(EditPipelineAlias));

        #endregion //SaveAndNew

        #region PipelineAliases
        public ObservableCollection<PipelineParameterAlias> PipelineAliases
        {
            get { return (ObservableCollection<PipelineParameterAlias>)GetValue(PipelineAliasesProperty); }
            set { SetValue(PipelineAliasesProperty, value); }
        }

        public static readonly DependencyProperty PipelineAliasesProperty =
            DependencyProperty.Register("PipelineAliases", typeof(ObservableCollection<PipelineParameterAlias>), typeof(EditPipelineAlias));

        #endregion //PipelineAliases

        #region Commands
        public ICommand OkCommand
        {
            get
            {
                return new RelayCommand(OkCommand_Execute, OkCommand_CanExecute);
            }
        }

        /// <summary>
        /// Checks run in order: Type present, Type not used by another entry, key-measure value
        /// present, description value present. The first failure sets the message and disables OK
        /// and Save &amp; New. The Type comparison lowercases both sides and skips the entry with
        /// the same Id. So editing entry Id 5 from "Pipe" to "PIPE" passes, but a different entry
        /// typed "pipe" fails while "Pipe" exists.
        /// </summary>
        private bool OkCommand_CanExecute(object obj)
        {
            if (string.IsNullOrEmpty(this.ModifiedPipelineAlias.Type))
            {
                ErrorMessage = "Please specify an element type.";
                return false;
            }
            else
            {
                if (!String.IsNullOrEmpty(this.ModifiedPipelineAlias.Type))
                {
                    var qModel = from ppa in PipelineAliases
                                 where ppa.Type.ToLower() == ModifiedPipelineAlias.Type.ToLower() && ppa.Id != ModifiedPipelineAlias.Id
                                 select ppa;
                    if (qModel.Count() > 0)
                    {
                        ErrorMessage = "Element Type already in use.";
                        return false;
                    }
                }
                if (string.IsNullOrEmpty(this.ModifiedPipelineAlias.Alias))
                {
                    ErrorMessage = "Please specify a Pipeline Key Measure value.";
                    return false;
                }
                if (string.IsNullOrEmpty(this.ModifiedPipelineAlias.DescriptionAlias))
                {
                    ErrorMessage = "Please specify a Pipeline Descrioption value.";
                    return false;
                }
            }
            ErrorMessage = "";
            return true;
        }

        private void OkCommand_Execute(object obj)
        {
            this.DialogResult = true;
        }


        /// <summary>
        /// Bound to the same CanExecute as OK, so both buttons enable and disable together.
        /// </summary>
        public ICommand SaveAndNewCommand
        {
            get
            {
                return new RelayCommand(SaveAndNewCommand_Execute, OkCommand_CanExecute);
            }
        }

        private void SaveAndNewCommand_Execute(object obj)
        {
            this.SaveAndNew = true;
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
            // When the window is shown with ShowDialog, setting DialogResult to false closes it
            // and makes ShowDialog return false.
            this.DialogResult = false;
        }

        #endregion
    }
}
