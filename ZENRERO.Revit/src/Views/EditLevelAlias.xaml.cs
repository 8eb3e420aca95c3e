/*
 * Lets the user create or edit a level alias for a Revit document through a modal window bound to
 * itself. The constructor copies the passed alias into a working copy, gathers and sorts the
 * document's levels, and builds the list of level names that the caller's aliases do not yet use.
 * The OK command is enabled only while the copy has a level name and an alias and the name is not
 * taken by another alias; running it sets DialogResult to true, while Cancel sets it to false.
 * When the level combo box loses focus, its selected name is added back into the bound name list.
 */
using Autodesk.Revit.DB;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.DataAccess;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// Interaction logic for EditLevelAlias.xaml
    /// </summary>
    public partial class EditLevelAlias : Window
    {
        /// <summary>
        /// Aliases is the list already defined by the caller; levels named there are left out of
        /// the choices so one level gets only one alias.
        /// </summary>
        public EditLevelAlias(LevelAlias _SelLevelAlias, Document doc, ObservableCollection<LevelAlias> Aliases)
        {
            InitializeComponent();
            ErrorMessage = "";
            OriginalLevelAlias = _SelLevelAlias;
            ModifiedLevelAlias = new LevelAlias();
            // The caller's collection is kept as given, not copied, so the duplicate checks here
            // see that collection's current contents.
            ExistingAliases = Aliases;
            // A blank name marks a new alias; the copy then keeps default Name, Alias and Id.
            if (!string.IsNullOrEmpty(OriginalLevelAlias.Name))
            {
                // Edits made through bindings land on ModifiedLevelAlias, so the passed alias is
                // not changed by this window.
                ModifiedLevelAlias.Name = OriginalLevelAlias.Name;
                ModifiedLevelAlias.Alias = OriginalLevelAlias.Alias;
                ModifiedLevelAlias.Id = OriginalLevelAlias.Id;
            }

            List<Level> levels = new List<Level>();
            // OfClass applies its filter to this same collector, so the loop below enumerates only
            // Level elements.
            var Collector = new FilteredElementCollector(doc);
            var Elements = Collector.OfClass(typeof(Level)).ToElements();
            foreach (var Element in Collector)
            {
                var Level = Element as Level;
                levels.Add(Level);
            }

            // Sorted by name so the combo box lists levels alphabetically.
            var results = from level in levels
                          orderby level.Name
                          select level;
            // LevelAliases holds the Level objects themselves, while Levels below holds only the
            // names offered for choice.
            LevelAliases = new ObservableCollection<Level>(results);


            Levels = new ObservableCollection<string>();
            // Each level is compared with every existing alias, so the cost grows with levels
            // times aliases.
            foreach (Level lvl in LevelAliases)
            {
                // Example: levels "L1", "L2", "L3" with one existing alias named "L2" leave Levels
                // as "L1", "L3".
                bool addLvlName = true;
                foreach (LevelAlias alias in ExistingAliases)
                {
                    if (lvl.Name == alias.Name)
                    {
                        addLvlName = false;
                    }
                }
                if (addLvlName)
                {
                    Levels.Add(lvl.Name);
                }
            }

            // Set after every property is filled, so the XAML bindings resolve against this
            // window's properties.
            DataContext = this;
        }

        #region WPF Properties
        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }
        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register("ErrorMessage", typeof(string), typeof(EditLevelAlias));

        public LevelAlias OriginalLevelAlias
        {
            get { return (LevelAlias)GetValue(OriginalLevelAliasProperty); }
            set { SetValue(OriginalLevelAliasProperty, value); }
        }
        public static readonly DependencyProperty OriginalLevelAliasProperty = DependencyProperty.Register("OriginalLevelAlias", typeof(LevelAlias), typeof(EditLevelAlias));

        public LevelAlias ModifiedLevelAlias
        {
            get { return (LevelAlias)GetValue(ModifiedLevelAliasProperty); }
            set { SetValue(ModifiedLevelAliasProperty, value); }
        }
        public static readonly DependencyProperty ModifiedLevelAliasProperty = DependencyProperty.Register("ModifiedLevelAlias", typeof(LevelAlias), typeof(EditLevelAlias));

        public ObservableCollection<Level> LevelAliases
        {
            get { return (ObservableCollection<Level>)GetValue(LevelAliasesProperty); }
            set { SetValue(LevelAliasesProperty, value); }
        }
        public static readonly DependencyProperty LevelAliasesProperty = DependencyProperty.Register("LevelAliases", typeof(ObservableCollection<Level>), typeof(EditLevelAlias));

        public ObservableCollection<string> Levels
        {
            get { return (ObservableCollection<string>)GetValue(LevelsProperty); }
            set { SetValue(LevelsProperty, value); }
        }
        public static readonly DependencyProperty LevelsProperty = DependencyProperty.Register("Levels", typeof(ObservableCollection<string>), typeof(EditLevelAlias));

        public ObservableCollection<LevelAlias> ExistingAliases
        {
            get { return (ObservableCollection<LevelAlias>)GetValue(ExistingAliasesProperty); }
            set { SetValue(ExistingAliasesProperty, value); }
        }
        public static readonly DependencyProperty ExistingAliasesProperty = DependencyProperty.Register("ExistingAliases", typeof(ObservableCollection<LevelAlias>), typeof(EditLevelAlias));
        #endregion

        #region OK Command (logic)
        public ICommand OkCommand
        {
            get
            {
                // Each read of the property returns a new RelayCommand wrapping the same two
                // handlers.
                return new Helpers.RelayCommand(this.OkCommand_Execute, this.OkCommand_CanExecute);
            }
        }

        /// <summary>
        /// The duplicate check runs against the caller's list, not storage; keeping the original
        /// level name is allowed even though it appears in that list.
        /// </summary>
        private bool OkCommand_CanExecute(Object obj)
        {
            // Checks run in order and stop at the first failure, so only one message shows at a
            // time.
            if (string.IsNullOrEmpty(ModifiedLevelAlias.Name))
            {
                ErrorMessage = "Please specify a level name.";
                return false;
            }
            if (string.IsNullOrEmpty(ModifiedLevelAlias.Alias))
            {
                ErrorMessage = "Please specify a level alias.";
                return false;
            }
            foreach(LevelAlias alias in ExistingAliases)
            {
                // Level names are compared exactly and case-sensitively.
                if (alias.Name == ModifiedLevelAlias.Name && OriginalLevelAlias.Name != ModifiedLevelAlias.Name)
                {
                    ErrorMessage = "Level already in use.";
                    return false;
                }
            }

            ErrorMessage = "";
            return true;
        }

        private void OkCommand_Execute(Object obj)
        {
            // Setting DialogResult closes a window shown with ShowDialog, and ShowDialog then
            // returns this value to the caller.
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
            // Cancel is always available, even while the form fails validation.
            return true;
        }

        private void CancelCommand_Execute(Object obj)
        {
            // A false result tells the caller that the user left without confirming.
            this.DialogResult = false;
        }
        #endregion

        /// <summary>
        /// The selected level is appended to Levels and reselected so the chosen name stays present
        /// in the list the combo box binds to.
        /// </summary>
        private void CbLevel_LostFocus(object sender, RoutedEventArgs e)
        {
            // Logs entry into the handler at debug level with no extra data.
            Logger.LogDebug("EditLevelAlias.CbLevel_LostFocus", null);
            if (cbLevel.SelectedItem != null)
            {
                if (cbLevel.SelectedItem.ToString() != null)
                {
                    // The selected item's text becomes the name that is appended and reselected.
                    string addedLevel = cbLevel.SelectedItem.ToString();
                    Levels.Add(addedLevel);
                    cbLevel.SelectedItem = addedLevel;
                }
            }
        }
    
    }
}
