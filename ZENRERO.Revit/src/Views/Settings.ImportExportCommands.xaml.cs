/*
 * Backs the settings window's import/export commands, database selection and upgrade, and the
 * category, handing and unit lists. Each import command is always enabled, and each export command
 * is enabled only while its collection has rows; both kinds hand a single key string to
 * ImportJSONFile or ExportJSONFile. Picking a database saves its path to user settings, points
 * EasyData at it and reloads the window through RefreshAll. An upgrade copies a backup, runs one
 * SQL script, recomputes NeedUpgrade, and then refreshes both this window and the Condition
 * Browser. Grid selection handlers copy the selected rows into SelHandings and SelUnits, and the
 * double-click edit dialogs read from those lists.
 */
using ZENRERO.Revit.Business;
using ZENRERO.Revit.Business.Model;
using ZENRERO.Revit.DataAccess;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using System.Xml.Serialization;
using ZENRERO.Revit.Helpers;
using ZENRERO.Revit.DataAccess.Tools;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using ZENRERO.Revit.Properties;

namespace ZENRERO.Revit.Views
{
    public partial class Settings : Window
    {
        /// <summary>
        /// Every read of the property builds a new RelayCommand around the two private methods
        /// below; the other command properties follow the same pattern.
        /// </summary>
        public ICommand ExportHandingCommand
        {
            get { return new Helpers.RelayCommand(ExportHandingCommand_Execute, ExportHandingCommand_CanExecute); }
        }

        /// <summary>
        /// Handing export is offered only while SwingAlias holds at least one row, so the bound
        /// control reports it cannot run on an empty list.
        /// </summary>
        private bool ExportHandingCommand_CanExecute(object obj)
        {
            if (SwingAlias.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void ExportHandingCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.ExportHandingCommand_Execute");
            // The key string is the only argument, so it alone tells ExportJSONFile which data to
            // write.
            ExportJSONFile("Handing");
        }

        public ICommand ImportLevelAliasCommand
        {
            get { return new Helpers.RelayCommand(ImportLevelAliasCommand_Execute, ImportLevelAliasCommand_CanExecute); }
        }

        /// <summary>
        /// Import needs no existing rows, so it is always enabled; only the export side checks its
        /// collection.
        /// </summary>
        private bool ImportLevelAliasCommand_CanExecute(object obj)
        {
            return true;
        }

        private void ImportLevelAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.ImportLevelAliasCommand_Execute");
            // Import and export of level aliases both pass "LevelAlias", and the two strings must
            // stay identical for the pair to handle the same data.
            ImportJSONFile("LevelAlias");
        }

        public ICommand ExportLevelAliasCommand
        {
            get { return new Helpers.RelayCommand(ExportLevelAliasCommand_Execute, ExportLevelAliasCommand_CanExecute); }
        }

        private bool ExportLevelAliasCommand_CanExecute(object obj)
        {
            // Level alias export is disabled while LevelAliases is empty.
            if (LevelAliases.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void ExportLevelAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.ExportLevelAliasCommand_Execute");
            ExportJSONFile("LevelAlias");
        }

        public ICommand ImportConditionGroupsCommand
        {
            get { return new Helpers.RelayCommand(ImportConditionGroupsCommand_Execute, ImportConditionGroupsCommand_CanExecute); }
        }

        private bool ImportConditionGroupsCommand_CanExecute(object obj)
        {
            return true;
        }

        private void ImportConditionGroupsCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.ImportConditionGroupsCommand_Execute");
            ImportJSONFile("ConditionGroups");
        }

        public ICommand ExportConditionGroupsCommand
        {
            get { return new Helpers.RelayCommand(ExportConditionGroupsCommand_Execute, ExportConditionGroupsCommand_CanExecute); }
        }

        private bool ExportConditionGroupsCommand_CanExecute(object obj)
        {
            // Condition group export depends on ConditionGroups having at least one entry.
            if (ConditionGroups.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void ExportConditionGroupsCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.ExportConditionGroupsCommand_Execute");
            ExportJSONFile("ConditionGroups");
        }

        public ICommand ImportRangeGroupsCommand
        {
            get { return new Helpers.RelayCommand(ImportRangeGroupsCommand_Execute, ImportRangeGroupsCommand_CanExecute); }
        }

        private bool ImportRangeGroupsCommand_CanExecute(object obj)
        {
            return true;
        }

        private void ImportRangeGroupsCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.ImportRangeGroupsCommand_Execute");
            ImportJSONFile("RangeGroups");
        }

        public ICommand ExportRangeGroupsCommand
        {
            get { return new Helpers.RelayCommand(ExportRangeGroupsCommand_Execute, ExportRangeGroupsCommand_CanExecute); }
        }

        private bool ExportRangeGroupsCommand_CanExecute(object obj)
        {
            // RangeGroups must be non-empty before range groups can be exported.
            if (RangeGroups.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void ExportRangeGroupsCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.ExportRangeGroupsCommand_Execute");
            ExportJSONFile("RangeGroups");
        }

        public ICommand ImportQuantityFormulasCommand
        {
            get { return new Helpers.RelayCommand(ImportQuantityFormulasCommand_Execute, ImportQuantityFormulasCommand_CanExecute); }
        }

        private bool ImportQuantityFormulasCommand_CanExecute(object obj)
        {
            return true;
        }

        private void ImportQuantityFormulasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.ImportQuantityFormulasCommand_Execute");
            ImportJSONFile("QuantityFormulas");
        }

        public ICommand ExportQuantityFormulasCommand
        {
            get { return new Helpers.RelayCommand(ExportQuantityFormulasCommand_Execute, ExportQuantityFormulasCommand_CanExecute); }
        }

        private bool ExportQuantityFormulasCommand_CanExecute(object obj)
        {
            // Quantity formula export is gated on Formulas, not on a collection with a matching
            // name.
            if (Formulas.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void ExportQuantityFormulasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.ExportQuantityFormulasCommand_Execute");
            ExportJSONFile("QuantityFormulas");
        }

        public ICommand ImportPipelineAliasCommand
        {
            get { return new Helpers.RelayCommand(ImportPipelineAliasCommand_Execute, ImportPipelineAliasCommand_CanExecute); }
        }

        private bool ImportPipelineAliasCommand_CanExecute(object obj)
        {
            return true;
        }

        private void ImportPipelineAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.ImportPipelineAliasCommand_Execute");
            ImportJSONFile("PipelineAlias");
        }

        public ICommand ExportPipelineAliasCommand
        {
            get { return new Helpers.RelayCommand(ExportPipelineAliasCommand_Execute, ExportPipelineAliasCommand_CanExecute); }
        }

        private bool ExportPipelineAliasCommand_CanExecute(object obj)
        {
            // PipelineAliases must contain at least one alias for export to be enabled.
            if (PipelineAliases.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void ExportPipelineAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.ExportPipelineAliasCommand_Execute");
            ExportJSONFile("PipelineAlias");
        }

        public ICommand ImportTypeAliasCommand
        {
            get { return new Helpers.RelayCommand(ImportTypeAliasCommand_Execute, ImportTypeAliasCommand_CanExecute); }
        }

        private bool ImportTypeAliasCommand_CanExecute(object obj)
        {
            return true;
        }

        private void ImportTypeAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.ImportTypeAliasCommand_Execute");
            ImportJSONFile("TypeAlias");
        }

        public ICommand ExportTypeAliasCommand
        {
            get { return new Helpers.RelayCommand(ExportTypeAliasCommand_Execute, ExportTypeAliasCommand_CanExecute); }
        }

        private bool ExportTypeAliasCommand_CanExecute(object obj)
        {
            // Type alias export is gated on TypeAliases.
            if (TypeAliases.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void ExportTypeAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.ExportTypeAliasCommand_Execute");
            ExportJSONFile("TypeAlias");
        }

        public ICommand ImportParameterAliasCommand
        {
            get { return new Helpers.RelayCommand(ImportParameterAliasCommand_Execute, ImportParameterAliasCommand_CanExecute); }
        }

        private bool ImportParameterAliasCommand_CanExecute(object obj)
        {
            return true;
        }

        private void ImportParameterAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.ImportParameterAliasCommand_Execute");
            ImportJSONFile("ParameterAlias");
        }

        public ICommand ExportParameterAliasCommand
        {
            get { return new Helpers.RelayCommand(ExportParameterAliasCommand_Execute, ExportParameterAliasCommand_CanExecute); }
        }

        private bool ExportParameterAliasCommand_CanExecute(object obj)
        {
            // Parameter alias export is gated on ParameterAliases.
            if (ParameterAliases.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void ExportParameterAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.ExportParameterAliasCommand_Execute");
            ExportJSONFile("ParameterAlias");
        }

        public ICommand ImportRoomAbbreviationsCommand
        {
            get { return new Helpers.RelayCommand(ImportRoomAbbreviationsCommand_Execute, ImportRoomAbbreviationsCommand_CanExecute); }
        }

        private bool ImportRoomAbbreviationsCommand_CanExecute(object obj)
        {
            return true;
        }

        private void ImportRoomAbbreviationsCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.ImportRoomAbbreviationsCommand_Execute");
            // The key here is the singular "RoomAbbreviation", even though the command names are
            // plural; the export below uses the same string.
            ImportJSONFile("RoomAbbreviation");
        }

        public ICommand ExportRoomAbbreviationsCommand
        {
            get { return new Helpers.RelayCommand(ExportRoomAbbreviationsCommand_Execute, ExportRoomAbbreviationsCommand_CanExecute); }
        }

        private bool ExportRoomAbbreviationsCommand_CanExecute(object obj)
        {
            // Room abbreviation export is gated on RoomAbbreviations.
            if (RoomAbbreviations.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void ExportRoomAbbreviationsCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.ExportRoomAbbreviationsCommand_Execute");
            ExportJSONFile("RoomAbbreviation");
        }

        /// <summary>
        /// Lets the user pick an .s3db file as the database, and switches the connection and the
        /// stored setting to it only when the dialog is confirmed.
        /// </summary>
        private void BtnBrowseDB_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("Settings.BtnBrowseDB_Click");
            // Create OpenFileDialog
            OpenFileDialog dlg = new OpenFileDialog();

            // Set title and file extension filter

            dlg.Title = "Browse for Connect Database";
            dlg.Filter = "S3DB files (*.s3db)|*.s3db";

            // When a database is already set, the dialog starts in that file's folder; otherwise
            // the dialog's default folder is used.
            if (!String.IsNullOrEmpty(DatabasePath))
            {
                FileInfo fInfo = new FileInfo(DatabasePath);
                dlg.InitialDirectory = fInfo.Directory.FullName;
            }

            // Display OpenFileDialog by calling ShowDialog method
            bool? result = dlg.ShowDialog();

            // ShowDialog returns a nullable bool, and only an explicit true counts, so cancel or
            // close leaves the path, settings and connection unchanged.
            if (result == true)
            {
                DatabasePath = dlg.FileName;
                // The path is saved to user settings before the connection string is built from
                // it, so the next session opens the same file.
                Properties.Settings.Default.SQLiteDbDirectory = DatabasePath;
                Properties.Settings.Default.Save();
                // The connection string is rebuilt from the saved setting, so a chosen path P
                // gives "Data Source=P".
                EasyData.StrConnection = "Data Source=" + Properties.Settings.Default.SQLiteDbDirectory;
                // NeedDatabase is cleared before RefreshAll, so the reload runs against the newly
                // chosen file.
                NeedDatabase = false;
                RefreshAll();
            }
        }

        /// <summary>
        /// Applies the next SQL upgrade script to the current database. It makes a backup first,
        /// reports failure through message boxes, and refreshes the Condition Browser only after a
        /// successful run.
        /// </summary>
        private void BtnUpgradeDB_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("Settings.BtnUpgradeDB_Click");
            bool OkToRefresh = false;
            try
            {
                // Upgrade scripts are looked up in a "data" folder next to the running assembly.
                DirectoryInfo dDir = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory;
                OpenFileDialog dlgBrowse = new OpenFileDialog();
                dlgBrowse.InitialDirectory = dDir.FullName + "\\data";
                // The filter shows only the one file named upgrade_<next>.sql, where <next> comes
                // from the database's current addin_version setting, so the user can pick just the
                // next step.
                dlgBrowse.Filter = "SQL files (*.sql)|upgrade_" + UpgradeStructFilter.GetNextUpgrade(MyApplication.getSetting("addin_version")) + ".sql";
                dlgBrowse.FilterIndex = 2;
                dlgBrowse.RestoreDirectory = false;

                if (dlgBrowse.ShowDialog() == true)
                {
                    int success;
                    try
                    {
                        // The backup name appends to the full database path; for example, a
                        // database file db.s3db with next step N is copied to
                        // db.s3db_before_N.bak.
                        string bakFile = this.DatabasePath + "_before_" + UpgradeStructFilter.GetNextUpgrade(MyApplication.getSetting("addin_version")) + ".bak";
                        // An existing backup is left in place, so repeated attempts keep the first
                        // copy taken before this step.
                        if (!File.Exists(bakFile))
                            File.Copy(this.DatabasePath, bakFile);
                    }
                    catch (Exception bException)
                    {
                        // A failed backup is only logged, and the upgrade still goes ahead.
                        Logger.LogWarning(bException);
                    }
                    using (StreamReader srUpgrade = new StreamReader(dlgBrowse.FileName.ToString()))
                    {
                        // The whole script is read into one string and passed to EasyData.Update
                        // in a single call.
                        string scriptUpgrade = srUpgrade.ReadToEnd();
                        srUpgrade.Close();

                        success = EasyData.Update(scriptUpgrade);
                    }
                    // A result below 1 counts as failure; the user is warned, OkToRefresh stays
                    // false and nothing is refreshed.
                    if (success < 1)
                        MessageBox.Show("The database experienced an error while upgrading to version " + MyApplication.getSetting("addin_version") + ". If this problem continues, please contact Pipeline Support.", "Warning");
                    else
                    {
                        // The shown version is the database's addin_version row, and NeedUpgrade
                        // stays true while it differs from the version the add-in works with.
                        VersionNumber = MyApplication.getSetting("addin_version");
                        if (VersionNumber != Properties.Settings.Default.CurrentDatabaseVersion)
                        {
                            NeedUpgrade = true;
                        }
                        else
                        {
                            NeedUpgrade = false;
                        }
                        // RefreshAll reloads this window, and OkToRefresh then triggers the
                        // Condition Browser refresh after the try block.
                        MessageBox.Show("Your database has been upgraded. The Condition Browser will now be refreshed.", "Upgrade successful");
                        RefreshAll();
                        OkToRefresh = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from reading the script or from Update lands here, and the user
                // sees its message.
                MessageBox.Show("Your database could not be upgraded" + Environment.NewLine + Environment.NewLine + ex.Message, "Attention");
                OkToRefresh = false;
                Logger.LogWarning(ex);
            }

            // This refresh runs outside the try, so an exception thrown by the Condition Browser's
            // RefreshAll is not caught by this method.
            if (OkToRefresh)
            {
                App.dpConditionBrowser.RefreshAll();
                MessageBox.Show("Condition Browser refreshed.", "Attention");
            }
        }

        /// <summary>
        /// Rebuilds Categories from the component rows, each with its rounding choices, sorted by
        /// name. It also builds AliasCategories, which is the same list with an "All Categories"
        /// entry first.
        /// </summary>
        public void RefreshCategories()
        {
            Logger.LogDebug("Settings.RefreshCategories");
            List<Component> aCategories = new List<Component>();

            foreach (DataRow dr in ComponentsManager.GetComponents().Rows)
            {
                Component cmp = new Component(dr);
                // Five rounding choices are attached to every component; the stored Rounding is
                // matched against their Value, so a Rounding of 3 selects ".01" and 0 selects "No
                // Category Rounding".
                cmp.RoundingValues.Add(new EnumModel("No Category Rounding", 0));
                cmp.RoundingValues.Add(new EnumModel("1", 1));
                cmp.RoundingValues.Add(new EnumModel(".1", 2));
                cmp.RoundingValues.Add(new EnumModel(".01", 3));
                cmp.RoundingValues.Add(new EnumModel(".001", 4));
                var x = from EnumModel em in cmp.RoundingValues where em.Value == Convert.ToInt32(cmp.Rounding) select em;
                // If Rounding matches none of the values 0 to 4, SelRoundingValue is not set here.
                if (x.Count() > 0)
                    cmp.SelRoundingValue = x.ToList()[0];
                aCategories.Add(cmp);
            }

            var cats = from Component cmp in aCategories orderby cmp.Name select cmp;

            Categories = new ObservableCollection<Component>(cats.ToList());
            List<Component> aliasCats = new List<Component>(cats.ToList());
            // The placeholder has only a Name and is inserted into AliasCategories alone;
            // Categories never contains it.
            Component ComponentAllCategories = new Component()
            {
                Name = "All Categories"
            };
            aliasCats.Insert(0, ComponentAllCategories);
            AliasCategories = new ObservableCollection<Component>(aliasCats.ToList());
        }

        /// <summary>
        /// Reloads every handing alias from the database, sorted by name, then selects the first
        /// one and focuses the grid.
        /// </summary>
        public void RefreshHandingCategories()
        {
            Logger.LogDebug("Settings.RefreshHandingCategories");
            List<SwingAlias> aSwingAliass = new List<SwingAlias>();

            foreach (DataRow dr in SwingAliasManager.GetAll().Rows)
            {
                SwingAlias cmp = new SwingAlias();
                cmp.Id = Convert.ToInt32(dr["SwingAlias_Id"]);
                cmp.L = Convert.ToString(dr["L"]);
                cmp.R = Convert.ToString(dr["R"]);
                cmp.Name = Convert.ToString(dr["Name"]);
                // The category is built from the same row that holds the alias columns.
                cmp.Category = new Component(dr);
                aSwingAliass.Add(cmp);
            }

            var cats = from SwingAlias cmp in aSwingAliass orderby cmp.Name select cmp;
            SwingAlias = new ObservableCollection<SwingAlias>(cats.ToList());
            // Selecting the first handing by name gives an edit a target right away; an empty list
            // leaves the selection untouched.
            if (SwingAlias.Count > 0)
                dgHandings.SelectedItem = SwingAlias[0];
            dgHandings.Focus();
        }

        /// <summary>
        /// Copies the chosen rounding unit into GlobalRoundingUnit and saves it to user settings.
        /// </summary>
        public void RoundingUnitUpdate()
        {
            Logger.LogDebug("Settings.RoundingUnitUpdate");
            // If SelRoundingUnit is null, the exception is thrown before either assignment, so the
            // catch only logs it and both values keep their previous state.
            try
            {
                this.GlobalRoundingUnit = SelRoundingUnit.Value;
                // The export rounds with this value (ElementCollector.SumProducts, room support).
                Properties.Settings.Default.GlobalRoundingValue = this.GlobalRoundingUnit;
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
            }
        }

        /// <summary>
        /// Reads the unit definitions from the XML file at xmlpath with XmlSerializer, converts
        /// them to Business.Unit, and publishes them as UnitsList ordered by name.
        /// </summary>
        public void LoadUnits()
        {
            Logger.LogDebug("Settings.LoadUnits");
            List<Business.Unit> aUnits = new List<Business.Unit>();
            try
            {
                // Load into a document
                XDocument xmldoc = XDocument.Load(xmlpath);

                //deserialize the xml file into a unit collection object by using XMLSerializer
                XmlSerializer formatter = new XmlSerializer(typeof(Unitcollection));
                // The serializer reads the file through its own stream, separately from the
                // XDocument loaded above.
                FileStream fs = new FileStream(xmlpath, FileMode.Open);
                Unitcollection funitcol = formatter.Deserialize(fs) as Unitcollection;
                fs.Close();

                //sort the units by format, then by value
                funitcol.units.Sort(delegate (Unit x, Unit y)
                {
                    // Units are ordered by Format, then by Value within the same format; for
                    // example, (metric, m), (imperial, in) and (imperial, ft) become imperial ft,
                    // imperial in, metric m.
                    if (x.Format == y.Format)
                    { return string.Compare(x.Value, y.Value); }
                    else
                    { return string.Compare(x.Format, y.Format); }
                });

                foreach (Unit unit in funitcol.units)
                {
                    Business.Unit u = new Business.Unit();
                    u.Format = Convert.ToString(unit.Format);
                    u.Name = Convert.ToString(unit.Value);
                    aUnits.Add(u);
                }
            }
            catch (Exception ex)
            {
                // On failure the user sees an error dialog and the exception is logged, but
                // UnitsList is still replaced below, possibly with an empty list.
                Logger.messageLogProvider.ShowErrorDialogWhenUnhandledExceptionWithErrorLevel("loading units");
                Logger.LogError("LoadUnits", ex);
            }
            // This ordering by Name replaces the earlier sort, but LINQ orderby is stable, so
            // units with equal names keep their format order.
            var units = from Business.Unit un in aUnits orderby un.Name select un;
            UnitsList = new ObservableCollection<Business.Unit>(units.ToList());
        }

        /// <summary>
        /// Edits only the first selected handing; on OK the dialog's ModifiedHanding is saved and
        /// the list is reloaded from the database.
        /// </summary>
        private void EditSelectedHanding()
        {
            Logger.LogDebug("Settings.EditSelectedHanding");
            // With nothing selected SelHandings is empty and nothing happens.
            if (SelHandings.Count() > 0)
            {
                EditHanding dlg = new EditHanding(SelHandings[0]);
                if (dlg.ShowDialog() == true)
                {

                    SwingAlias NewHanding = dlg.ModifiedHanding;
                    NewHanding.Save();

                    RefreshHandingCategories();
                }
            }
        }

        /// <summary>
        /// SelHandings is rebuilt from scratch on each change, so it always matches the grid's
        /// current selection and is empty when nothing is selected.
        /// </summary>
        private void dgHandings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.LogDebug("Settings.dgHandings_SelectionChanged");
            SelHandings = new ObservableCollection<SwingAlias>();
            foreach (SwingAlias rm in dgHandings.SelectedItems)
            {
                SelHandings.Add(rm);
            }
        }

        private void dgHandings_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Logger.LogDebug("Settings.dgHandings_MouseDoubleClick");
            this.EditSelectedHanding();
        }

        /// <summary>
        /// IsImperial alone decides the result: when it is true, IsMetric is cleared and the format
        /// is "imperial"; otherwise IsImperial is cleared and the format is "metric".
        /// </summary>
        private void UnitFormat_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("Settings.UnitFormat_Click");
            if (IsImperial)
            {
                IsMetric = false;
                this.UnitFormat = "imperial";
            }
            else
            {
                IsImperial = false;
                this.UnitFormat = "metric";
            }
            // Read back by this window and by the unit editor for a new unit's format.
            Properties.Settings.Default.UnitFormat = this.UnitFormat;
            Properties.Settings.Default.Save();
            // The unit list is reloaded after the format is saved.
            LoadUnits();
        }

        /// <summary>
        /// Edits only the first selected unit; on OK the edited and original copies are both handed
        /// to Save, and LoadUnits then rereads the XML file.
        /// </summary>
        private void EditSelectedUnit()
        {
            Logger.LogDebug("Settings.EditSelectedUnit");
            if (SelUnits.Count() > 0)
            {
                EditUnit dlg = new EditUnit(SelUnits[0]);
                if (dlg.ShowDialog() == true)
                {

                    Business.Unit NewUnit = dlg.ModifiedUnit;
                    Business.Unit OldUnit = dlg.OriginalUnit;

                    NewUnit.Save(NewUnit, OldUnit);

                    LoadUnits();
                }
            }
        }

        /// <summary>
        /// SelUnits is replaced on every change, so it holds exactly the grid's selected units and
        /// is empty when none are selected.
        /// </summary>
        private void dgUnits_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.LogDebug("Settings.dgUnits_SelectionChanged");
            SelUnits = new ObservableCollection<Business.Unit>();
            foreach (Business.Unit rm in dgUnits.SelectedItems)
            {
                SelUnits.Add(rm);
            }
        }

        /// <summary>
        /// A double-click edits the first unit in SelUnits, which is not necessarily the row that
        /// was clicked.
        /// </summary>
        private void dgUnits_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Logger.LogDebug("Settings.dgUnits_MouseDoubleClick");
            EditSelectedUnit();
        }
    }
}
