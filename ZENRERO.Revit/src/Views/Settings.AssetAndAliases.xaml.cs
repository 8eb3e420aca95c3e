/*
 * Links the open project to a pipeline house or job and manages three kinds of alias records:
 * pipeline, type and parameter. The link is stored as an extensible-storage entity on the Project
 * Information element. It is written and deleted inside transactions, and the asset-type toggle
 * reads it back. The window's asset properties mirror what is stored. Each alias section loads
 * every row from its data manager, filters the rows by the Component chosen in its combo box, and
 * reloads after each create or save done through an edit dialog. Grid selection handlers fill the
 * collections that the edit methods read, and only the first selected item is edited.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using ZENRERO.Revit.Business;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        /// <summary>
        /// Opens the link dialog modally. On a true result, it copies the chosen house or job into
        /// the window's asset properties and type flags, then stores all of them as one entity on
        /// Project Information.
        /// </summary>
        private void BtnLinkPipelineAsset_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("Settings.BtnLinkPipelineAsset_Click");
            LinkPipelineAsset lpa = new LinkPipelineAsset(doc, false);
            bool result = (bool)lpa.ShowDialog();
            if (result)
            {
                string PipelineAssetTypeText = "";
                // Any type other than "House" is handled as a job, so in that case the dialog's
                // SelPipelineJob has to be set.
                if (lpa.PipelineAssetType == "House")
                {
                    IsHouseType = true;
                    IsJobType = false;
                    PipelineAssetTypeText = "House";
                    // For a house, the stored ID is HouseId and the code is the plan number.
                    this.PipelineAssetID = lpa.SelPipelineHouse.HouseId;
                    this.PipelineAssetCode = lpa.SelPipelineHouse.PipelineHouse.PlanNo;
                    this.PipelineAssetName = lpa.SelPipelineHouse.Name;
                }
                else
                {
                    IsHouseType = false;
                    IsJobType = true;
                    PipelineAssetTypeText = "Job";
                    // For a job, the ID and code come from the job itself, but the name is taken
                    // from the job's house.
                    this.PipelineAssetID = lpa.SelPipelineJob.Id;
                    this.PipelineAssetCode = lpa.SelPipelineJob.Number;
                    this.PipelineAssetName = lpa.SelPipelineJob.House.Name;
                }
                // All four fields are written into one entity built from the schema. A later link
                // replaces the whole entity on Project Information, so house and job values never mix.
                Entity pae = new Entity(MySchemas.PipelineAssetSchema());
                pae.Set<String>("PipelineAssetType", PipelineAssetTypeText);
                pae.Set<Int32>("PipelineAssetID", PipelineAssetID);
                pae.Set<String>("PipelineAssetCode", PipelineAssetCode);
                pae.Set<String>("PipelineAssetName", PipelineAssetName);
                // This is the same text written into the entity, so AssetType_Click can later
                // compare the chosen flag against the stored type.
                this.PipelineAssetType = PipelineAssetTypeText;
                // Project Information is found by category, and only the first element returned is
                // used; if the collector finds none, indexing the list throws.
                FilteredElementCollector fec = new FilteredElementCollector(doc);
                fec.OfCategory(BuiltInCategory.OST_ProjectInformation);
                // The link is stored on the Project Information element, where its readers look.
                var eleBP = fec.ToList()[0];
                // SetEntity changes the document, so it has to run inside a started transaction.
                // Committing keeps the change in memory, and the file still needs saving, which is
                // why the message asks for it.
                using (Transaction t = new Transaction(doc, "Link Pipeline Asset"))
                {
                    t.Start();
                    eleBP.SetEntity(pae);
                    t.Commit();
                    MessageBox.Show("Pipeline asset linked to project. Please save the project.", "Attention");
                }
            }
        }
        /// <summary>
        /// Asks for a Yes/No confirmation, then deletes the link entity and resets the window's
        /// asset state. Any exception from the lookup, delete or commit is caught, shown as a
        /// warning and logged.
        /// </summary>
        private void BtnUnlinkPipelineAsset_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("Settings.BtnUnlinkPipelineAsset_Click");
            MessageBoxResult result = MessageBox.Show("Unlink Pipeline asset from project?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                FilteredElementCollector fec = new FilteredElementCollector(doc);
                fec.OfCategory(BuiltInCategory.OST_ProjectInformation);
                // This lookup sits outside the try, so a document with no Project Information
                // element throws from the handler instead of showing the warning.
                var eleBP = fec.ToList()[0];
                try
                {
                    using (Transaction t = new Transaction(doc, "Unlink Pipeline Asset"))
                    {
                        t.Start();
                        // Deleting by schema GUID removes the whole link entity in one step; the
                        // GUID has to name the same schema that MySchemas.PipelineAssetSchema()
                        // writes, or the link is left on Project Information and only the window's
                        // fields get cleared.
                        Schema schema = Schema.Lookup(new System.Guid("B3DD2B71-7E09-4D08-A118-552ADB3BDC16"));
                        eleBP.DeleteEntity(schema);
                        t.Commit();
                        // The window fields are reset only after Commit returns, so a failure
                        // inside the try leaves them showing the old link.
                        IsHouseType = false;
                        IsJobType = false;
                        this.PipelineAssetType = "";
                        // The ID goes back to -1, and the other fields go to empty strings.
                        this.PipelineAssetID = -1;
                        this.PipelineAssetCode = "";
                        this.PipelineAssetName = "";
                        MessageBox.Show("Pipeline asset unlinked from project. Please save the project.", "Attention");
                    }
                }
                catch (Exception e1)
                {
                    MessageBox.Show("Unable to unlink Pipeline asset from project.", "Attention", MessageBoxButton.OK, MessageBoxImage.Warning);
                    Logger.LogWarning(e1);
                }
            }
        }
        /// <summary>
        /// Keeps the two type flags from both being true. It then shows the stored code and name
        /// only when the chosen type matches the linked type, and otherwise shows "Not Set".
        /// </summary>
        private void AssetType_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("Settings.AssetType_Click");
            // Example: with house and job both true, job is cleared. With house false, house stays
            // false and job keeps its value, so both flags can be false.
            if (IsHouseType)
                IsJobType = false;
            else
                IsHouseType = false;
            // Example: the linked type is "Job" and the user picks house, so IsHouseType is true,
            // the type is not "House", and both fields become "Not Set". With both flags false,
            // the condition fails and the stored entity is read.
            if ((IsHouseType && this.PipelineAssetType != "House") || (IsJobType && this.PipelineAssetType != "Job"))
            {
                PipelineAssetCode = "Not Set";
                PipelineAssetName = "Not Set";
            }
            else
            {
                FilteredElementCollector fec = new FilteredElementCollector(doc);
                fec.OfCategory(BuiltInCategory.OST_ProjectInformation);
                var eleBP = fec.ToList()[0];
                try
                {
                    // If Project Information has no entity, or the schema or a field is missing, the
                    // reads throw. The catch shows "Not Set" and logs a warning instead of failing
                    // the click.
                    Entity pae = eleBP.GetEntity(MySchemas.PipelineAssetSchema());
                    // Only the name and code are read back. PipelineAssetID and PipelineAssetType
                    // keep the values the window already holds.
                    PipelineAssetName = pae.Get<String>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetName"));
                    PipelineAssetCode = pae.Get<String>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetCode"));
                }
                catch (Exception e1)
                {
                    PipelineAssetName = "Not Set";
                    PipelineAssetCode = "Not Set";
                    Logger.LogWarning(e1);
                }
            }
        }

        #region Pipeline Aliases
        /// <summary>
        /// Sets PipelineAliasTableExists from a table check, but GetAll runs either way. Each row
        /// is mapped to an alias, then the rows are filtered by the selected category and sorted by
        /// Type. A new collection replaces PipelineAliases on every call instead of changing the
        /// old one in place.
        /// </summary>
        public void RefreshPipelineAliases()
        {
            Logger.LogDebug("Settings.RefreshPipelineAliases");
            PipelineAliasTableExists = DataAccess.Tools.EasyData.TableExists("PipelineAlias");
            List<PipelineParameterAlias> ppa = new List<PipelineParameterAlias>();
            foreach (System.Data.DataRow dr in DataAccess.PipelineAliasManager.GetAll().Rows)
            {
                var single_ppa = new PipelineParameterAlias();
                single_ppa.Type = Convert.ToString(dr["PipelineAlias_Type"]);
                single_ppa.Alias = Convert.ToString(dr["PipelineAlias_Alias"]);
                single_ppa.DescriptionAlias = Convert.ToString(dr["PipelineAlias_DescriptionAlias"]);
                // Convert.ToString turns DBNull into an empty string, but Convert.ToInt32 throws
                // on DBNull, so the component and id columns must hold values.
                single_ppa.Component = Convert.ToInt32(dr["Components_Id"]);
                single_ppa.Id = Convert.ToInt32(dr["PipelineAlias_Id"]);
                ppa.Add(single_ppa);
            }
            // A null category, or one whose Id is zero or negative, shows aliases from every
            // category.
            if (SelPipelineCategory != null && SelPipelineCategory.Id > 0)
            {
                PipelineAliases = new ObservableCollection<PipelineParameterAlias>(ppa.Cast<PipelineParameterAlias>().Where(ppa => ppa.Component == SelPipelineCategory.Id).OrderBy(ppa => ppa.Type).ToList());
            }
            else
            {
                PipelineAliases = new ObservableCollection<PipelineParameterAlias>(ppa.Cast<PipelineParameterAlias>().OrderBy(ppa => ppa.Type).ToList());
            }
        }

        /// <summary>
        /// Shows the edit dialog with the current list. On a true result, it ties the alias to the
        /// selected category, creates it and reloads. With SaveAndNew set, it calls itself with a
        /// copy of the saved values, so every further alias adds one level of recursion until the
        /// user cancels or saves without SaveAndNew.
        /// </summary>
        private void AddNewPipelineAlias(PipelineParameterAlias ppaAdd)
        {
            Logger.LogDebug("Settings.AddNewPipelineAlias");
            EditPipelineAlias epa = new EditPipelineAlias(ppaAdd, PipelineAliases);
            bool result = (bool)epa.ShowDialog();
            if (result)
            {
                PipelineParameterAlias ppa = epa.ModifiedPipelineAlias;
                // SelPipelineCategory has to be non-null here, or this line throws.
                ppa.Component = SelPipelineCategory.Id;
                ppa.Create();
                RefreshPipelineAliases();
                if (epa.SaveAndNew)
                {
                    // Id is not copied, so the copy stays a new record and goes through Create.
                    PipelineParameterAlias newPPA = new PipelineParameterAlias
                    {
                        Alias = ppa.Alias,
                        Component = ppa.Component,
                        DescriptionAlias = ppa.DescriptionAlias,
                        Type = ppa.Type
                    };
                    AddNewPipelineAlias(newPPA);
                }
            }
        }
        /// <summary>
        /// Edits the first selected alias and updates its stored record with Save, not Create. A
        /// Save and New then goes through AddNewPipelineAlias, which assigns the currently selected
        /// category.
        /// </summary>
        private void EditSelectedPipelineAlias()
        {
            Logger.LogDebug("Settings.EditSelectedPipelineAlias");
            // SelPipelineAliases is filled by the grid's selection handler, so it must have been
            // set before a double-click arrives.
            if (SelPipelineAliases.Count() > 0)
            {
                EditPipelineAlias epa = new EditPipelineAlias(SelPipelineAliases[0], PipelineAliases);
                bool result = (bool)epa.ShowDialog();
                if (result)
                {
                    PipelineParameterAlias ppa = epa.ModifiedPipelineAlias;
                    ppa.Save();
                    RefreshPipelineAliases();
                    if (epa.SaveAndNew)
                    {
                        PipelineParameterAlias newPPA = new PipelineParameterAlias
                        {
                            Alias = ppa.Alias,
                            Component = ppa.Component,
                            DescriptionAlias = ppa.DescriptionAlias,
                            Type = ppa.Type
                        };
                        AddNewPipelineAlias(newPPA);
                    }
                }
            }
        }

        /// <summary>
        /// A fresh collection is built on each change, so the edit methods see the grid's current
        /// multi-selection and never a stale one.
        /// </summary>
        private void DgPipelineAliases_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.LogDebug("Settings.DgPipelineAliases_SelectionChanged");
            SelPipelineAliases = new ObservableCollection<PipelineParameterAlias>();
            foreach (PipelineParameterAlias sppa in dgPipelineAliases.SelectedItems)
            {
                SelPipelineAliases.Add(sppa);
            }
        }
        private void DgPipelineAliases_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Logger.LogDebug("Settings.DgPipelineAliases_MouseDoubleClick");
            EditSelectedPipelineAlias();
        }
        /// <summary>
        /// When no Component is selected, the as-cast gives null. Unlike the type and parameter
        /// handlers, this one still refreshes, and the grid then lists aliases from every category.
        /// </summary>
        private void CbSelPipelineCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.LogDebug("Settings.CbSelPipelineCategory_SelectionChanged");
            SelPipelineCategory = new Component();
            SelPipelineCategory = cbSelPipelineCategory.SelectedItem as Component;
            RefreshPipelineAliases();
        }
        /// <summary>
        /// Gathers every non-type element whose category name matches the selected category, keeps
        /// one element per name, and hands them to the bulk dialog. On a true result, it saves or
        /// creates each alias that is not blank, then reloads once.
        /// </summary>
        private void GetAllTypesForPipelineAlias()
        {
            Logger.LogDebug("Settings.GetAllTypesForPipelineAlias");
            List<Element> ale = new List<Element>();
            FilteredElementCollector fec = new FilteredElementCollector(doc).WhereElementIsNotElementType();
            foreach (var fe in fec)
            {
                // The match ignores case, so a category named "Pipes" also matches "pipes".
                // Elements with no category are skipped, and SelPipelineCategory must be non-null.
                if (fe.Category != null && fe.Category.Name.ToLower() == SelPipelineCategory.Name.ToLower())
                    ale.Add(fe);
            }
            // Example: three elements named "DN100" and one named "DN150" reduce to two, keeping
            // the first "DN100" the collector returned.
            var adjusted = ale
                .Select(e => e)
                .GroupBy(n => n.Name)
                .Select(g => g.FirstOrDefault())
                .ToList();
            CreateBulkPipelineAlias cbpa = new CreateBulkPipelineAlias(adjusted, PipelineAliases);
            bool result = (bool)cbpa.ShowDialog();
            if (result)
            {
                // Aliases that are null, empty or only whitespace are skipped. A stored record
                // whose alias was cleared in the dialog is left as it was.
                IEnumerable<PipelineParameterAlias> ceppa = cbpa.Aliases.Where(ppa => !string.IsNullOrWhiteSpace(ppa.Alias));
                foreach (PipelineParameterAlias ppa in ceppa.ToList())
                {
                    // An Id above zero marks a stored record that needs updating. Zero or below
                    // marks a new one that takes the selected category.
                    if (ppa.Id > 0)
                    {
                        ppa.Save();
                    }
                    else
                    {
                        ppa.Component = SelPipelineCategory.Id;
                        ppa.Create();
                    }
                }
                RefreshPipelineAliases();
            }
        }
        /// <summary>
        /// Appends " (Duplicate)" and checks again for as long as any listed alias has the same
        /// Type. For example, if "Pipe" and "Pipe (Duplicate)" are both listed, "Pipe" becomes
        /// "Pipe (Duplicate) (Duplicate)". The comparison is case-sensitive and covers only the
        /// list currently filtered by category.
        /// </summary>
        private void CheckForDuplicatePipelineAlias(PipelineParameterAlias ppa)
        {
            Logger.LogDebug("Settings.CheckForDuplicatePipelineAlias");
            IEnumerable<PipelineParameterAlias> dupcheck = PipelineAliases.Cast<PipelineParameterAlias>().Where(eppa => eppa.Type == ppa.Type);
            if (dupcheck.Count() > 0)
            {
                ppa.Type += " (Duplicate)";
                CheckForDuplicatePipelineAlias(ppa);
            }
        }
        #endregion
        #region Type Aliases
        /// <summary>
        /// Works like the pipeline refresh: Type comes from TypeAlias_SourceType and rows are
        /// sorted by it. No table-existence check is made.
        /// </summary>
        public void RefreshTypeAliases()
        {
            Logger.LogDebug("Settings.RefreshTypeAliases");
            List<TypeAlias> ta = new List<TypeAlias>();
            foreach (System.Data.DataRow dr in DataAccess.TypeAliasManager.GetAll().Rows)
            {
                var single_ta = new TypeAlias();
                single_ta.Type = Convert.ToString(dr["TypeAlias_SourceType"]);
                single_ta.Alias = Convert.ToString(dr["TypeAlias_Alias"]);
                single_ta.Component = Convert.ToInt32(dr["Components_Id"]);
                single_ta.Id = Convert.ToInt32(dr["TypeAlias_Id"]);
                ta.Add(single_ta);
            }
            if (SelTypeCategory != null && SelTypeCategory.Id > 0)
            {
                TypeAliases = new ObservableCollection<TypeAlias>(ta.Where(pa => pa.Component == SelTypeCategory.Id).OrderBy(ta => ta.Type).ToList());
            }
            else
            {
                TypeAliases = new ObservableCollection<TypeAlias>(ta.OrderBy(pa => pa.Type).ToList());
            }
        }
        /// <summary>
        /// Follows the same create, reload and Save and New recursion as the pipeline version, with
        /// no description to carry into the copy. SelTypeCategory must be non-null.
        /// </summary>
        private void AddNewTypeAlias(TypeAlias taAdd)
        {
            Logger.LogDebug("Settings.AddNewTypeAlias");
            EditTypeAlias ebpa = new EditTypeAlias(taAdd, TypeAliases);
            bool result = (bool)ebpa.ShowDialog();
            if (result)
            {
                TypeAlias ta = ebpa.ModifiedTypeAlias;
                ta.Component = SelTypeCategory.Id;
                ta.Create();
                RefreshTypeAliases();
                if (ebpa.SaveAndNew)
                {
                    TypeAlias newTA = new TypeAlias
                    {
                        Alias = ta.Alias,
                        Component = ta.Component,
                        Type = ta.Type
                    };
                    AddNewTypeAlias(newTA);
                }
            }
        }
        /// <summary>
        /// Edits only the first selected type alias with Save. A Save and New continues through
        /// AddNewTypeAlias.
        /// </summary>
        private void EditSelectedTypeAlias()
        {
            Logger.LogDebug("Settings.EditSelectedTypeAlias");
            if (SelTypeAliases.Count() > 0)
            {
                EditTypeAlias eta = new EditTypeAlias(SelTypeAliases[0], TypeAliases);
                bool result = (bool)eta.ShowDialog();

                if (result)
                {
                    TypeAlias ta = eta.ModifiedTypeAlias;
                    ta.Save();
                    RefreshTypeAliases();
                    if (eta.SaveAndNew)
                    {
                        TypeAlias newTA = new TypeAlias
                        {
                            Alias = ta.Alias,
                            Component = ta.Component,
                            Type = ta.Type
                        };
                        AddNewTypeAlias(newTA);
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilt on each selection change so EditSelectedTypeAlias reads the grid's current
        /// selection.
        /// </summary>
        private void DgTypeAliases_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.LogDebug("Settings.DgTypeAliases_SelectionChanged");
            SelTypeAliases = new ObservableCollection<TypeAlias>();
            foreach (TypeAlias sta in dgTypeAliases.SelectedItems)
            {
                SelTypeAliases.Add(sta);
            }
        }
        private void DgTypeAliases_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Logger.LogDebug("Settings.DgTypeAliases_MouseDoubleClick");
            EditSelectedTypeAlias();
        }
        /// <summary>
        /// Refreshes only when a Component is selected, so clearing the combo keeps the last
        /// filtered list on screen.
        /// </summary>
        private void CbSelTypeCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.LogDebug("Settings.CbSelTypeCategory_SelectionChanged");
            SelTypeCategory = new Component();
            SelTypeCategory = cbSelTypeCategory.SelectedItem as Component;
            if (SelTypeCategory != null)
            {
                RefreshTypeAliases();
            }
        }
        /// <summary>
        /// Uses the same element gathering, name grouping and save-or-create rules as the pipeline
        /// bulk method, but keyed on SelTypeCategory.
        /// </summary>
        private void GetAllTypesForTypeAlias()
        {
            Logger.LogDebug("Settings.GetAllTypesForTypeAlias");
            List<Element> ale = new List<Element>();
            FilteredElementCollector fec = new FilteredElementCollector(doc).WhereElementIsNotElementType();
            foreach (var fe in fec)
            {
                if (fe.Category != null && fe.Category.Name.ToLower() == SelTypeCategory.Name.ToLower())
                    ale.Add(fe);
            }
            var adjusted = ale
                .Select(e => e)
                .GroupBy(n => n.Name)
                .Select(g => g.FirstOrDefault())
                .ToList();
            CreateBulkTypeAlias cbta = new CreateBulkTypeAlias(adjusted, TypeAliases);
            bool result = (bool)cbta.ShowDialog();
            if (result)
            {
                // Blank aliases are skipped, and the remaining ones are saved when their Id is
                // above zero and created otherwise.
                IEnumerable<TypeAlias> ceta = cbta.Aliases.Where(ppa => !string.IsNullOrWhiteSpace(ppa.Alias));
                foreach (TypeAlias ta in ceta.ToList())
                {
                    if (ta.Id > 0)
                    {
                        ta.Save();
                    }
                    else
                    {
                        ta.Component = SelTypeCategory.Id;
                        ta.Create();
                    }
                }
                RefreshTypeAliases();
            }
        }
        /// <summary>
        /// Uses the same repeated " (Duplicate)" suffix rule as the pipeline check, tested against
        /// TypeAliases.
        /// </summary>
        private void CheckForDuplicateTypeAlias(TypeAlias ta)
        {
            Logger.LogDebug("Settings.CheckForDuplicateTypeAlias");
            IEnumerable<TypeAlias> dupcheck = TypeAliases.Cast<TypeAlias>().Where(eta => eta.Type == ta.Type);
            if (dupcheck.Count() > 0)
            {
                ta.Type += " (Duplicate)";
                CheckForDuplicateTypeAlias(ta);
            }
        }
        #endregion
        #region Parameter Aliases
        /// <summary>
        /// Uses the same load and category filter as the other refreshes, but maps
        /// ParameterAlias_Parameter and sorts by Parameter.
        /// </summary>
        public void RefreshParameterAliases()
        {
            Logger.LogDebug("Settings.RefreshParameterAliases");
            List<ParameterAlias> pa = new List<ParameterAlias>();
            foreach (System.Data.DataRow dr in DataAccess.ParameterAliasManager.GetAll().Rows)
            {
                var single_pa = new ParameterAlias();
                single_pa.Parameter = Convert.ToString(dr["ParameterAlias_Parameter"]);
                single_pa.Alias = Convert.ToString(dr["ParameterAlias_Alias"]);
                single_pa.Component = Convert.ToInt32(dr["Components_Id"]);
                single_pa.Id = Convert.ToInt32(dr["ParameterAlias_Id"]);
                pa.Add(single_pa);
            }
            if (SelParameterCategory != null && SelParameterCategory.Id > 0)
            {
                ParameterAliases = new ObservableCollection<ParameterAlias>(pa.Where(pa => pa.Component == SelParameterCategory.Id).OrderBy(pa => pa.Parameter).ToList());
            }
            else
            {
                ParameterAliases = new ObservableCollection<ParameterAlias>(pa.OrderBy(pa => pa.Parameter).ToList());
            }
        }
        /// <summary>
        /// Passes the UIDocument by reference and this window to the dialog. After the dialog
        /// closes, on both the true and false paths, a collapsed Settings window is shown modally
        /// again. With SaveAndNew set, the recursive call runs before that check, so the innermost
        /// call is the one that reshows the window first.
        /// </summary>
        private void AddNewParameterAlias(ParameterAlias paAdd)
        {
            Logger.LogDebug("Settings.AddNewParameterAlias");
            EditParameterAlias epa = new EditParameterAlias(paAdd, ref uidoc, this, ParameterAliases);
            bool result = (bool)epa.ShowDialog();
            if (result)
            {
                ParameterAlias pa = epa.ModifiedParameterAlias;
                pa.Component = SelParameterCategory.Id;
                pa.Create();
                RefreshParameterAliases();
                if (epa.SaveAndNew)
                {
                    ParameterAlias newPA = new ParameterAlias
                    {
                        Alias = pa.Alias,
                        Component = pa.Component,
                        Parameter = pa.Parameter
                    };
                    AddNewParameterAlias(newPA);
                }
                if (this.Visibility == System.Windows.Visibility.Collapsed)
                {
                    this.ShowDialog();
                }
            }
            else
            {
                if (this.Visibility == System.Windows.Visibility.Collapsed)
                {
                    this.ShowDialog();
                }
            }
        }
        /// <summary>
        /// Edits the first selected parameter alias with Save. The reshow-if-collapsed check runs
        /// only when a selection exists, because the dialog opens only then.
        /// </summary>
        private void EditSelectedParameterAlias()
        {
            Logger.LogDebug("Settings.EditSelectedParameterAlias");
            if (SelParameterAliases.Count() > 0)
            {
                EditParameterAlias epa = new EditParameterAlias(SelParameterAliases[0], ref uidoc, this, ParameterAliases);
                bool result = (bool)epa.ShowDialog();

                if (result)
                {
                    ParameterAlias pa = epa.ModifiedParameterAlias;
                    pa.Save();
                    RefreshParameterAliases();
                    if (epa.SaveAndNew)
                    {
                        ParameterAlias newPA = new ParameterAlias
                        {
                            Alias = pa.Alias,
                            Component = pa.Component,
                            Parameter = pa.Parameter
                        };
                        AddNewParameterAlias(newPA);
                    }
                    if (this.Visibility == System.Windows.Visibility.Collapsed)
                    {
                        this.ShowDialog();
                    }
                }
                else
                {
                    if (this.Visibility == System.Windows.Visibility.Collapsed)
                    {
                        this.ShowDialog();
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilt on each change so EditSelectedParameterAlias reads the current grid selection.
        /// </summary>
        private void DgParameterAliases_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.LogDebug("Settings.DgParameterAliases_SelectionChanged");
            SelParameterAliases = new ObservableCollection<ParameterAlias>();
            foreach (ParameterAlias spa in dgParameterAliases.SelectedItems)
            {
                SelParameterAliases.Add(spa);
            }
        }
        private void DgParameterAliases_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Logger.LogDebug("Settings.DgParameterAliases_MouseDoubleClick");
            EditSelectedParameterAlias();
        }
        /// <summary>
        /// As with type aliases, a null selection skips the refresh and leaves the previous list in
        /// place.
        /// </summary>
        private void CbSelParameterCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.LogDebug("Settings.CbSelParameterCategory_SelectionChanged");
            SelParameterCategory = new Component();
            SelParameterCategory = cbSelParameterCategory.SelectedItem as Component;
            if (SelParameterCategory != null)
            {
                RefreshParameterAliases();
            }
        }
        #endregion
    }
}
