/*
 * Dialog for creating or editing a condition formula. The constructor copies the selected Formula
 * into a separate working object and binds the window to itself. The OK command is allowed only
 * while the working value is non-blank and unlike every other stored formula, and each failed
 * check writes its reason into ErrorMessage. OK and Cancel close the window through DialogResult,
 * after which the caller can read ModifiedConditionFormula.
 */
using Autodesk.Revit.DB;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.DataAccess;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;


namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// Interaction logic for EditConditionFormula.xaml
    /// </summary>
    public partial class EditConditionFormula : Window
    {
        /// <summary>
        /// The argument must not be null, because its Value is read at once. A blank Value counts
        /// as a new formula, so Value and Id are copied into the working object only when Value is
        /// non-blank.
        /// </summary>
        public EditConditionFormula(Formula _selConditionFormula)
        {
            InitializeComponent();
            ErrorMessage = "";

            OriginalConditionFormula = _selConditionFormula;
            // Edits go to this separate object, so OriginalConditionFormula keeps its value for
            // the changed-or-not test in OkCommand_CanExecute.
            ModifiedConditionFormula = new Formula();
            if (!string.IsNullOrWhiteSpace(OriginalConditionFormula.Value))
            {
                ModifiedConditionFormula.Value = OriginalConditionFormula.Value;
                ModifiedConditionFormula.Id = OriginalConditionFormula.Id;
            }

            // Bindings resolve against this window's own dependency properties, such as
            // ModifiedConditionFormula and ErrorMessage.
            this.DataContext = this;
        }

        #region WPF Properties
        public string ErrorMessage {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }
        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register("ErrorMessage", typeof(string), typeof(EditConditionFormula));

        public Formula OriginalConditionFormula
        {
            get { return (Formula)GetValue(OriginalConditionFormulaProperty); }
            set { SetValue(OriginalConditionFormulaProperty, value); }
        }
        public static readonly DependencyProperty OriginalConditionFormulaProperty = DependencyProperty.Register("OriginalConditionFormula", typeof(Formula), typeof(EditConditionFormula));

        public Formula ModifiedConditionFormula
        {
            get { return (Formula)GetValue(ModifiedConditionFormulaProperty); }
            set { SetValue(ModifiedConditionFormulaProperty, value); }
        }
        public static readonly DependencyProperty ModifiedConditionFormulaProperty = DependencyProperty.Register("ModifiedConditionFormula", typeof(Formula), typeof(EditConditionFormula));
        #endregion

        #region OK Command (logic)
        public ICommand OkCommand
        {
            get
            {
                // Each read of this property builds a new command object that wraps the execute
                // and can-execute methods below.
                return new Helpers.RelayCommand(this.OkCommand_Execute, this.OkCommand_CanExecute);
            }
        }

        private bool OkCommand_CanExecute(Object obj)
        {
            if (string.IsNullOrWhiteSpace(ModifiedConditionFormula.Value))
            {
                ErrorMessage = "Please specify a condition formula value.";
                return false;
            }
            
            // A stored match blocks OK only if the user changed the value, so re-saving an
            // unchanged formula passes. With original "A>1" and stored "A>1" and "B<2", typing
            // "B<2" is rejected and keeping "A>1" is accepted. The == test is case-sensitive, so
            // "a>1" matches neither.
            foreach (System.Data.DataRow dataRow in ConditionFormulasManager.GetAll().Rows)
            {
                Formula conditionFormula = new Formula(dataRow);
                if (conditionFormula.Value == ModifiedConditionFormula.Value  
                    && OriginalConditionFormula.Value != ModifiedConditionFormula.Value)
                {
                    ErrorMessage = "Condition Formula already created.";
                    return false;
                }
            }

            ErrorMessage = "";
            return true;
        }

        private void OkCommand_Execute(Object obj)
        {
            // On a window opened with ShowDialog, setting DialogResult closes it and hands true
            // back to the caller.
            this.DialogResult = true;
        }
        #endregion

        #region Cancel (logic)
        public ICommand CancelCommand
        {
            get
            {
                return new Helpers.RelayCommand(this.CancelCommand_Execute, this.CancelCommand_CanExecute);
            }
        }

        private bool CancelCommand_CanExecute(Object obj)
        {
            return true;
        }

        private void CancelCommand_Execute(Object obj)
        {
            this.DialogResult = false;
        }
        #endregion
    }
}
