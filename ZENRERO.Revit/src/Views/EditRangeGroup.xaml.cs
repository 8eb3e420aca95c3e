/*
 * Dialog window for creating or editing a range group. The constructor copies the passed group
 * into a separate ModifiedRangeGroup and makes the window its own DataContext, so bindings edit
 * the copy and not the caller's object. OK is enabled only while the copy has a non-blank name
 * that no other stored group uses and a non-blank target parameter. Each failed check writes its
 * message to ErrorMessage. OK and Cancel only set DialogResult.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;

using ZENRERO.Revit.Business;
using ZENRERO.Revit.DataAccess;
using ZENRERO.Revit.Views.Helpers;
using ZENRERO.Revit;

namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// Interaction logic for EditRangeGroup.xaml
    /// </summary>
    public partial class EditRangeGroup : Window
    {

        #region "ERROR MESSAGE DEPENDANCY PROPERTY"

        /// <summary>
        /// Bound error text, set as a side effect of OkCommand_CanExecute; it shows the first rule
        /// that currently fails, or an empty string when every rule passes.
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register("ErrorMessage", typeof(string), typeof(EditRangeGroup));
        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        #endregion

        #region "ORIGINAL ROOM RANGE GROUP DEPENDANCY PROPERTY"

        /// <summary>
        /// The group passed to the constructor; here it is only read, so that the group's own name
        /// does not count as a duplicate.
        /// </summary>
        public static readonly DependencyProperty OriginalRangeGroupProperty = DependencyProperty.Register("OriginalRangeGroup", typeof(RangeGroup), typeof(EditRangeGroup));
        public RangeGroup OriginalRangeGroup
        {
            get { return (RangeGroup)GetValue(OriginalRangeGroupProperty); }
            set { SetValue(OriginalRangeGroupProperty, value); }
        }
        #endregion

        #region "MODIFIED ROOM RANGE GROUP DEPENDANCY PROPERTY"

        public static readonly DependencyProperty ModifiedRangeGroupProperty = DependencyProperty.Register("ModifiedRangeGroup", typeof(RangeGroup), typeof(EditRangeGroup));
        public RangeGroup ModifiedRangeGroup
        {
            get { return (RangeGroup)GetValue(ModifiedRangeGroupProperty); }
            set { SetValue(ModifiedRangeGroupProperty, value); }
        }

        #endregion

        #region "GROUP NAME DEPENDANCY"
        public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register("GroupName", typeof(string), typeof(EditRangeGroup));
        public string GroupName
        {
            get { return (string)GetValue(GroupNameProperty); }
            set { SetValue(GroupNameProperty, value); }
        }
        #endregion

        #region OK COMMAND
        public ICommand OkCommand
        {
            get
            {
                // A new RelayCommand is built on every read of this property, pairing OK's action
                // with the validation below.
                return new ZENRERO.Revit.Views.Helpers.RelayCommand(OkCommand_Execute, OkCommand_CanExecute);
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure: name present, name unique,
        /// then target parameter.
        /// </summary>
        private bool OkCommand_CanExecute(object obj)
        {

            // validate that the name has been specified
            if (String.IsNullOrWhiteSpace(ModifiedRangeGroup.Name))
            {
                
                this.ErrorMessage = "Please specify a range group name.";
                return false;
            }

            // Every stored range group is loaded again each time this is evaluated. A match is an
            // error only when the name has changed. Editing "A" and keeping "A" passes, but
            // renaming it to "B" while a row named "B" exists fails. The comparison is
            // case-sensitive.
            foreach (DataRow dr in RangeGroupsManager.GetAll().Rows)
            {
                RangeGroup rg = new RangeGroup(dr);
                if (rg.Name == ModifiedRangeGroup.Name && OriginalRangeGroup.Name != ModifiedRangeGroup.Name)
                {
                    this.ErrorMessage = "Range Group Name in use.";
                    return false;
                }
            }

            // validate that the parameter has been specified
            if (String.IsNullOrWhiteSpace(ModifiedRangeGroup.TargetParam))
            {
                
                this.ErrorMessage = "Please specify a target parameter.";
                return false;
            }

            this.ErrorMessage = "";
            return true;

        }

        private void OkCommand_Execute(object obj)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns true to the
            // caller.
            this.DialogResult = true;
        }

        #endregion
        #region CANCEL COMMAND
        public ICommand CancelCommand
        {
            get
            {
                return new ZENRERO.Revit.Views.Helpers.RelayCommand(CancelCommand_Execute, CancelCommand_CanExecute);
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
        #endregion

        public EditRangeGroup(RangeGroup _selRangeGroup)
        {
            InitializeComponent();

            this.ErrorMessage = "";

            //define the original and modified room RangeGroup
            OriginalRangeGroup = _selRangeGroup;

            // A fresh object, so edits made in the dialog do not reach the passed-in group.
            ModifiedRangeGroup = new RangeGroup();

            // An Id above zero marks an existing group, whose values are copied. Otherwise the
            // copy stays blank for a new group.
            if (OriginalRangeGroup.Id > 0)
            {
                //copy data from original room RangeGroup to the modified room RangeGroup
                ModifiedRangeGroup.Name = OriginalRangeGroup.Name;
                ModifiedRangeGroup.TargetParam = OriginalRangeGroup.TargetParam;
                ModifiedRangeGroup.Id = OriginalRangeGroup.Id;
            }

            // bind the dialog to its own properties
            this.DataContext = this;

        }
    }
}
