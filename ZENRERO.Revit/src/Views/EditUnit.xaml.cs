/*
 * Dialog window for adding or editing a unit whose format is the string "imperial" or "metric".
 * The constructor first sets the Imperial and Metric flags and ModifiedUnit.Format from the saved
 * UnitFormat setting. An existing unit's own format then overrides those values. Edits go to a
 * separate ModifiedUnit, with the window as its own DataContext. UnitSystem_Click keeps the format
 * string in step with the Imperial flag. OK requires only a non-empty unit name, and OK and Cancel
 * just set DialogResult.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ZENRERO.Revit.Business;
using ZENRERO.Revit.DataAccess;
using ZENRERO.Revit.Views.Helpers;

using System.Xml.Serialization;

namespace ZENRERO.Revit.Views
{
    using Unit = ZENRERO.Revit.Business.Unit;
    /// <summary>
    /// Interaction logic for EditUnit.xaml
    /// </summary>
    public partial class EditUnit : Window
    {
        #region "ERROR MESSAGE DEPENDANCY PROPERTY"
        /// <summary>
        /// Bound error text, set by OkCommand_CanExecute: a message when the name is empty,
        /// otherwise an empty string.
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register("ErrorMessage", typeof(string), typeof(EditUnit));
        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }
        #endregion

        /// <summary>
        /// Full path of a units.xml file in the folder of the running assembly, worked out once
        /// when the dialog is created.
        /// </summary>
        internal string xmlpath = System.IO.Path.Combine(
                            System.IO.Path.GetDirectoryName(
                            System.Reflection.Assembly.GetExecutingAssembly().Location), "units.xml");

        #region "ORIGINAL UNIT DEPENDANCY PROPERTY"
        public static readonly DependencyProperty OriginalUnitProperty = DependencyProperty.Register("OriginalUnit", typeof(Unit), typeof(EditUnit));
        public Unit OriginalUnit
        {
            get { return (Unit)GetValue(OriginalUnitProperty); }
            set { SetValue(OriginalUnitProperty, value); }
        }
        #endregion

        #region "MODIFIED UNIT DEPENDANCY PROPERTY"
        public static readonly DependencyProperty ModifiedUnitProperty = DependencyProperty.Register("ModifiedUnit", typeof(Unit), typeof(EditUnit));
        public Unit ModifiedUnit
        {
            get { return (Unit)GetValue(ModifiedUnitProperty); }
            set { SetValue(ModifiedUnitProperty, value); }
        }
        #endregion

        #region "UNIT TYPE DEPENDANCY PROPERTY"
        public static readonly DependencyProperty UnitTypeProperty = DependencyProperty.Register("UnitType", typeof(ObservableCollection<Unit>), typeof(EditUnit));
        public ObservableCollection<Unit> UnitType
        {
            get { return (ObservableCollection<Unit>)GetValue(UnitTypeProperty); }
            set { SetValue(UnitTypeProperty, value); }
        }
        #endregion

        #region "METRIC/IMPERIAL"
        public static readonly DependencyProperty MetricProperty = DependencyProperty.Register("Metric", typeof(bool), typeof(Settings));
        /// <summary>
        /// Metric and Imperial are separate flags set together by the constructor and
        /// UnitSystem_Click. ModifiedUnit.Format is the value that records the choice.
        /// </summary>
        public bool Metric
        {
            get { return (bool)GetValue(MetricProperty); }
            set { SetValue(MetricProperty, value); }
        }

        public static readonly DependencyProperty ImperialProperty = DependencyProperty.Register("Imperial", typeof(bool), typeof(Settings));
        //get and set values
        public bool Imperial
        {
            get { return (bool)GetValue(ImperialProperty); }
            set { SetValue(ImperialProperty, value); }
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
        /// Only the name is checked, because the constructor has already given the format a value.
        /// </summary>
        private bool OkCommand_CanExecute(object obj)
        {

            // validate that the unit name has been specified
            if (String.IsNullOrEmpty(ModifiedUnit.Name))
            {
                
                this.ErrorMessage = "Please specify a unit name.";
                return false;
            }

            this.ErrorMessage = "";
            return true;

        }

        private void OkCommand_Execute(object obj)
        {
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

        /// <summary>
        /// When Imperial is true, Metric is cleared and the format becomes "imperial". Otherwise
        /// the format becomes "metric".
        /// </summary>
        private void UnitSystem_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("EditUnit.UnitSystem_Click", null);

            if (Imperial)
            {
                Metric = false;
                ModifiedUnit.Format = "imperial";
            }
            else
            {
                Imperial = false;
                ModifiedUnit.Format = "metric";
            }
        }
        #endregion

        public EditUnit(Unit _SelUnit)
        {
            InitializeComponent();

            this.ErrorMessage = "";

            //define the original and modified room units
            OriginalUnit = _SelUnit;
            // A fresh object, so edits made in the dialog leave the passed-in unit unchanged.
            ModifiedUnit = new Unit();

            // get the unit system
            string unitFormat = ZENRERO.Revit.Properties.Settings.Default.UnitFormat;

            // Both tests lower-case the setting, and the second test decides the final format.
            // "Imperial" gives Imperial true, Metric false and format "imperial". "METRIC" gives
            // Imperial false, Metric true and format "metric". Any other value leaves both flags
            // false and the format "imperial".
            if (unitFormat.ToLower() == "imperial")
            {
                Imperial = true;
                ModifiedUnit.Format = "imperial";
            }
            else
            {
                Imperial = false;
                ModifiedUnit.Format = "metric";
            }

            if (unitFormat.ToLower() == "metric")
            {
                Metric = true;
                ModifiedUnit.Format = "metric";
            }
            else
            {
                Metric = false;
                ModifiedUnit.Format = "imperial";
            }


            // A non-empty Format marks an existing unit. Its format and name replace the values
            // taken from the setting, and both flags are then set again from that format.
            if (!String.IsNullOrEmpty(OriginalUnit.Format))
            {
                //copy data from original unit to the modified unit
                ModifiedUnit.Format = OriginalUnit.Format;
                ModifiedUnit.Name = OriginalUnit.Name;

                if (ModifiedUnit.Format == "imperial")
                {
                    Imperial = true;
                }
                else
                {
                    Imperial = false;
                }

                if (ModifiedUnit.Format == "metric")
                {
                    Metric = true;
                }
                else
                {
                    Metric = false;
                }

            }

            // bind the dialog to its own properties
            this.DataContext = this;

        }
    }
}
