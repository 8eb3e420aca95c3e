/*
 * Presents a list of houses as a single-choice selection dialog and reports which one was picked.
 * The constructor builds the list from the given houses, leaving out unnamed ones and the base
 * house, and binds the window to itself. Checking a box clears every other house and records the
 * checked one in SelHouse. OK becomes available only once a house is checked, and OK or Cancel
 * sets DialogResult for the caller.
 */
using ZENRERO.Revit.PipelineAPI;
using ZENRERO.Revit.Views.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// Interaction logic for PipelineHouseSelect.xaml
    /// </summary>
    public partial class PipelineHouseSelect : Window
    {
        public static readonly DependencyProperty HousesProperty = DependencyProperty.Register("Houses", typeof(ObservableCollection<HouseModel>), typeof(PipelineHouseSelect));
        public ObservableCollection<HouseModel> Houses
        {
            get { return (ObservableCollection<HouseModel>)GetValue(HousesProperty); }
            set { SetValue(HousesProperty, value); }
        }

        public static readonly DependencyProperty SelHouseProperty = DependencyProperty.Register("SelHouse", typeof(HouseModel), typeof(PipelineHouseSelect));
        public HouseModel SelHouse
        {
            get { return (HouseModel)GetValue(SelHouseProperty); }
            set { SetValue(SelHouseProperty, value); }
        }

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(PipelineHouseSelect));
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("PipelineHouseSelect.CheckBox_Checked");

            // The checked house comes from the checkbox's DataContext, so each checkbox must be
            // bound to a HouseModel item from Houses.
            HouseModel thisHouse = (sender as FrameworkElement).DataContext as HouseModel;


            // Houses are matched by Name, not by reference: checking one unchecks all others, but
            // any houses sharing that name would all end up checked.
            foreach (HouseModel house in Houses)
            {
                if (thisHouse.Name != house.Name)
                {
                    house.IsChecked = false;
                }
                else
                {
                    house.IsChecked = true;
                    SelHouse = thisHouse;
                }
            }
        }

        #region OkCommand

        public ICommand OkCommand
        {
            // Each read builds a new RelayCommand around the two handlers below.
            get { return new RelayCommand(OkCommand_Execute, OkCommand_CanExecute); }
        }
        /// <summary>
        /// OK is enabled only while at least one house in Houses has IsChecked set; the loop stops
        /// at the first one found.
        /// </summary>
        private bool OkCommand_CanExecute(object obj)
        {
            bool IsChecked = false;
            foreach (HouseModel house in this.Houses)
            {
                if (house.IsChecked)
                {

                    IsChecked = true;
                    break;
                }
            }

            if (IsChecked)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void OkCommand_Execute(object obj)
        {
            // When the window was opened with ShowDialog, setting DialogResult closes it and hands
            // true back to the caller, which can then read SelHouse.
            this.DialogResult = true;
        }

        #endregion // OkCommand

        #region CancelCommand

        public ICommand CancelCommand
        {
            get { return new RelayCommand(CancelCommand_Execute, CancelCommand_CanExecute); }
        }
        private bool CancelCommand_CanExecute(object obj)
        {
            return true;
        }
        private void CancelCommand_Execute(object obj)
        {
            this.DialogResult = false;
        }

        #endregion // CancelCommand

        public PipelineHouseSelect(ObservableCollection<HouseModel> _houses, HouseModel _baseHouse, string _message)
        {
            InitializeComponent();

            this.Houses = new ObservableCollection<HouseModel>();
            // SelHouse holds an empty HouseModel rather than null until a box is checked.
            this.SelHouse = new HouseModel();

            // Houses whose Name is empty or whitespace are skipped, as is any house whose Name
            // equals the base house's name, so _baseHouse must not be null. Each kept house is
            // added as a new HouseModel built from the original, so checkbox changes act on those
            // new objects, not on the items passed in.
            foreach (HouseModel house in _houses)
            {
                if (!String.IsNullOrWhiteSpace(house.Name))
                {
                    if (house.Name != _baseHouse.Name)
                    {
                        HouseModel tempHouse = new HouseModel(house);
                        this.Houses.Add(tempHouse);
                    }
                }
            }

            this.Message = _message;

            DataContext = this;
        }
    }
}
