/*
 * Dialog window for adding or editing a room name and its abbreviation. Edits go to
 * ModifiedRoomAbbreviation, a separate copy of the passed entry, and the window is its own
 * DataContext. OK and Save-and-New share one validation. It requires a name that is unique within
 * the passed list, ignoring case, and a non-empty abbreviation, and it writes any failure to
 * ErrorMessage. Save-and-New differs from OK only in raising the public SaveAndNew flag before
 * closing with a true result.
 */
using ZENRERO.Revit.Business;
using ZENRERO.Revit.Views.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// Interaction logic for EditRoomAbbreviation.xaml
    /// </summary>
    public partial class EditRoomAbbreviation : Window
    {
        #region "ERROR MESSAGE DEPENDANCY PROPERTY"
        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register("ErrorMessage", typeof(string), typeof(EditRoomAbbreviation));
        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }
        #endregion

        #region "ORIGINAL ROOM ABBREVIATION DEPENDANCY PROPERTY"
        public static readonly DependencyProperty OriginalRoomAbbreviationProperty = DependencyProperty.Register("OriginalRoomAbbreviation", typeof(RoomAbbreviation), typeof(EditRoomAbbreviation));
        public RoomAbbreviation OriginalRoomAbbreviation
        {
            get { return (RoomAbbreviation)GetValue(OriginalRoomAbbreviationProperty); }
            set { SetValue(OriginalRoomAbbreviationProperty, value); }
        }
        #endregion

        #region "MODIFIED ROOM ABBREVIATION DEPENDANCY PROPERTY"
        public static readonly DependencyProperty ModifiedRoomAbbreviationProperty = DependencyProperty.Register("ModifiedRoomAbbreviation", typeof(RoomAbbreviation), typeof(EditRoomAbbreviation));
        public RoomAbbreviation ModifiedRoomAbbreviation
        {
            get { return (RoomAbbreviation)GetValue(ModifiedRoomAbbreviationProperty); }
            set { SetValue(ModifiedRoomAbbreviationProperty, value); }
        }
        #endregion

        #region "SAVE AND NEW"
        /// <summary>
        /// Stays false after OK. Only SaveAndNewCommand sets it to true, so a true DialogResult
        /// alone does not tell the two buttons apart.
        /// </summary>
        public static readonly DependencyProperty SaveAndNewProperty = DependencyProperty.Register("SaveAndNew", typeof(bool), typeof(EditRoomAbbreviation));
        public bool SaveAndNew
        {
            get { return (bool)GetValue(SaveAndNewProperty); }
            set { SetValue(SaveAndNewProperty, value); }
        }
        #endregion

        #region "ROOM ABBREVIATIONS"
        /// <summary>
        /// The caller's collection, held by reference and used only for the duplicate-name check.
        /// </summary>
        public static readonly DependencyProperty RoomAbbreviationsProperty = DependencyProperty.Register("RoomAbbreviations", typeof(ObservableCollection<RoomAbbreviation>), typeof(EditRoomAbbreviation));
        public ObservableCollection<RoomAbbreviation> RoomAbbreviations
        {
            get { return (ObservableCollection<RoomAbbreviation>)GetValue(RoomAbbreviationsProperty); }
            set { SetValue(RoomAbbreviationsProperty, value); }
        }
        #endregion

        #region OK COMMAND
        public ICommand OkCommand
        {
            get
            {
                return new ZENRERO.Revit.Views.Helpers.RelayCommand(OkCommand_Execute, OkCommand_CanExecute);
            }
        }

        /// <summary>
        /// Rules run in order and stop at the first failure, so ErrorMessage names a single
        /// problem. IsNullOrEmpty is used, so a name made only of spaces passes this first check.
        /// </summary>
        private bool OkCommand_CanExecute(object obj)
        {

            // validate that the room name has been specified
            if (String.IsNullOrEmpty(ModifiedRoomAbbreviation.Name))
            {
                
                this.ErrorMessage = "Please specify a room name.";
                return false;
            }
            else
            {
                if (!String.IsNullOrEmpty(ModifiedRoomAbbreviation.Name))
                {
                    // Names are compared lower-cased, and the entry with the same Id is skipped.
                    // Renaming "Kitchen" to "KITCHEN" on that same entry passes, while another
                    // entry already named "kitchen" blocks it.
                    var abv = from RoomAbbreviation ra in RoomAbbreviations
                              where ra.Name.ToLower() == ModifiedRoomAbbreviation.Name.ToLower() && ra.Id != ModifiedRoomAbbreviation.Id
                              select ra;

                    if (abv.Count() > 0)
                    {
                        this.ErrorMessage = "Room name already in use.";
                        return false;
                    }
                }
                // validate that the abbreviation has been specified
                if (String.IsNullOrEmpty(ModifiedRoomAbbreviation.Abbreviation))
                {
                    
                    this.ErrorMessage = "Please specify a room abbreviation.";
                    return false;
                }
            }

            this.ErrorMessage = "";
            return true;

        }

        private void OkCommand_Execute(object obj)
        {
            this.DialogResult = true;
        }
        #endregion
        #region SAVE AND NEW COMMAND
        public ICommand SaveAndNewCommand
        {
            get
            {
                // Reuses OK's validation, so Save-and-New is enabled under exactly the same rules
                // as OK.
                return new ZENRERO.Revit.Views.Helpers.RelayCommand(SaveAndNewCommand_Execute, OkCommand_CanExecute);
            }
        }

        private void SaveAndNewCommand_Execute(object obj)
        {
            // Set before DialogResult, which closes the window, so the flag is already in place
            // when control returns to the caller.
            this.SaveAndNew = true;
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


        public EditRoomAbbreviation(RoomAbbreviation _SelRoomAbbreviation, ObservableCollection<RoomAbbreviation> _RoomAbbreviations)
        {
            InitializeComponent();

            this.ErrorMessage = "";
            this.SaveAndNew = false;
            //define the original and modified room abbreviations
            OriginalRoomAbbreviation = _SelRoomAbbreviation;
            // A fresh object, so edits made in the dialog leave the passed-in entry unchanged.
            ModifiedRoomAbbreviation = new RoomAbbreviation();
            this.RoomAbbreviations = _RoomAbbreviations;

            // A non-empty Name marks an existing entry. Its Id is copied as well, which lets the
            // duplicate check skip the entry itself.
            if (!String.IsNullOrEmpty(OriginalRoomAbbreviation.Name))
            {
                //copy data from original room abbreviation to the modified abbreviation
                ModifiedRoomAbbreviation.Id = OriginalRoomAbbreviation.Id;
                ModifiedRoomAbbreviation.Name = OriginalRoomAbbreviation.Name;
                ModifiedRoomAbbreviation.Abbreviation = OriginalRoomAbbreviation.Abbreviation;
            }

            // bind the dialog to its own properties
            this.DataContext = this;

        }
    }
}
