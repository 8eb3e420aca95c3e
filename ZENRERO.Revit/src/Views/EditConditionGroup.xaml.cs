/*
 * Dialog for creating or editing a condition group, chiefly its name. The constructor copies the
 * selected ConditionGroup into a working object that the window edits through bindings to its own
 * dependency properties. OK is allowed only while the working name is non-blank and not taken by
 * another stored group, and each failure leaves a message in ErrorMessage. OK and Cancel finish by
 * setting DialogResult, and the caller then reads ModifiedConditionGroup.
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
    /// Interaction logic for EditConditionGroup.xaml
    /// </summary>
    public partial class EditConditionGroup : Window
    {
        /// <summary>
        /// The argument must not be null, since its Name is read immediately. A blank Name marks a
        /// new group, and the working copy then stays a fresh ConditionGroup with nothing copied.
        /// </summary>
        public EditConditionGroup(ConditionGroup _selConditionGroup)
        {
            InitializeComponent();
            ErrorMessage = "";

            OriginalConditionGroup = _selConditionGroup;
            // The working object is kept apart from OriginalConditionGroup so the duplicate check
            // can tell whether the name was actually changed.
            ModifiedConditionGroup = new ConditionGroup();
            if (!string.IsNullOrWhiteSpace(OriginalConditionGroup.Name))
            {
                ModifiedConditionGroup.Name = OriginalConditionGroup.Name;
                ModifiedConditionGroup.Id = OriginalConditionGroup.Id;
            }

            // Pointing DataContext at the window lets the view bind directly to
            // ModifiedConditionGroup and ErrorMessage.
            this.DataContext = this;
        }

        #region WPF Properties
        public string ErrorMessage {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }
        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register("ErrorMessage", typeof(string), typeof(EditConditionGroup));

        public ConditionGroup OriginalConditionGroup
        {
            get { return (ConditionGroup)GetValue(OriginalConditionGroupProperty); }
            set { SetValue(OriginalConditionGroupProperty, value); }
        }
        public static readonly DependencyProperty OriginalConditionGroupProperty = DependencyProperty.Register("OriginalConditionGroup", typeof(ConditionGroup), typeof(EditConditionGroup));

        public ConditionGroup ModifiedConditionGroup
        {
            get { return (ConditionGroup)GetValue(ModifiedConditionGroupProperty); }
            set { SetValue(ModifiedConditionGroupProperty, value); }
        }
        public static readonly DependencyProperty ModifiedConditionGroupProperty = DependencyProperty.Register("ModifiedConditionGroup", typeof(ConditionGroup), typeof(EditConditionGroup));

            public string GroupName
        {
            get { return (string)GetValue(GroupNameProperty); }
            set { SetValue(GroupNameProperty, value); }
        }
        public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register("GroupName", typeof(string), typeof(EditConditionGroup));
        #endregion

        #region OK Command (logic)
        public ICommand OkCommand
        {
            get
            {
                // A fresh command is created on every read, pairing OkCommand_Execute with
                // OkCommand_CanExecute.
                return new Helpers.RelayCommand(this.OkCommand_Execute, this.OkCommand_CanExecute);
            }
        }

        private bool OkCommand_CanExecute(Object obj)
        {
            // IsNullOrWhiteSpace rejects a name such as "   " as well as an empty or null one.
            if (string.IsNullOrWhiteSpace(ModifiedConditionGroup.Name))
            {
                ErrorMessage = "Please specify a condition group name.";
                return false;
            }
            
            // Every stored group is loaded and compared by exact, case-sensitive name. A hit fails
            // only when the name differs from the original. Renaming "Walls" to "Doors" fails if
            // "Doors" exists, while leaving "Walls" as it is passes even though "Walls" is stored.
            foreach (System.Data.DataRow dataRow in ConditionGroupsManager.GetAll().Rows)
            {
                ConditionGroup conditionGroup = new ConditionGroup(dataRow);
                if (conditionGroup.Name == ModifiedConditionGroup.Name  
                    && OriginalConditionGroup.Name != ModifiedConditionGroup.Name)
                {
                    ErrorMessage = "Condition Group Name in use.";
                    return false;
                }
            }

            // Clearing the message on success removes any error text left by an earlier failed
            // check.
            ErrorMessage = "";
            return true;
        }

        private void OkCommand_Execute(Object obj)
        {
            // DialogResult true closes a dialog shown with ShowDialog and is returned to the
            // caller.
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

        /// <summary>
        /// False tells the caller the edit was abandoned, so ModifiedConditionGroup should be
        /// ignored.
        /// </summary>
        private void CancelCommand_Execute(Object obj)
        {
            this.DialogResult = false;
        }
        #endregion
    }
}
