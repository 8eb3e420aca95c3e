/*
 * Runs the Condition Browser's requests inside Revit's API context. The browser sets request and
 * vConditionBrowser before raising the external event, and Execute dispatches on request to one
 * routine. The routines read the Revit selection and model and call the ScanningEngine collector
 * and the DataAccess managers. They write results back into the view's Products, Conditions,
 * SelConditions and grid selection. Category and condition edits open modal dialogs, save through
 * the managers, then refresh the view. Execute clears the view's WaitingForRevit flag once the
 * request has finished or its exception has been reported.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.UI;
using System.Windows.Documents;
using ZENRERO.Revit.Helpers;
using DataTable = System.Data.DataTable;
using System.Runtime.InteropServices;
using System.IO;
using DataRow = System.Data.DataRow;

namespace ZENRERO.Revit.External_Event_Handlers
{
    /// <summary>
    /// Handler for the Condition Browser's external event. request picks the action and
    /// vConditionBrowser is the view that every routine reads and updates, so both must be set
    /// before the event is raised.
    /// </summary>
    public class ConditionBrowserHandler : IExternalEventHandler
    {
        /// <summary>
        /// The routines read its SelProducts, SelConditions, Categories and Conditions, and replace
        /// its collections and grid selection.
        /// </summary>
        public Views.ConditionBrowser vConditionBrowser;
        /// <summary>
        /// Read only when Revit calls Execute, so assigning it again before a pending event runs
        /// changes which branch runs.
        /// </summary>
        public ConditionBrowserRequest request;


        /// <summary>
        /// Win32 imports for reading and setting the foreground window handle.
        /// </summary>
        [DllImport("User32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("User32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Called by Revit when the event is processed. uidoc.Document is read before dispatch, so
        /// with no active document the resulting exception lands in the catch like any branch
        /// failure.
        /// </summary>
        public void Execute(UIApplication app)
        {
            Logger.LogInfo("ConditionBrowserHandler." + request.ToString());

            try
            {
                UIDocument uidoc = app.ActiveUIDocument;
                Document doc = uidoc.Document;

                if (request == ConditionBrowserRequest.ViewObjectParameters)
                {
                    ViewObjectParameters(uidoc);
                }
                else if (request == ConditionBrowserRequest.FilterBySelection)
                {
                    FilterBySelection(uidoc, doc);
                }
                else if (request == ConditionBrowserRequest.RefreshConditionProducts)
                {
                    RefreshConditionProducts(doc);
                }
                else if (request == ConditionBrowserRequest.SelectElements)
                {
                    SelectElements(doc, uidoc);
                }
                else if (request == ConditionBrowserRequest.IsolateElements)
                {
                    IsolateElements(doc);
                }
                else if (request == ConditionBrowserRequest.ResetIsolate)
                {
                    // Changing the view needs an open transaction; committing it turns off
                    // temporary hide/isolate in the active view only.
                    using (Transaction t = new Transaction(doc, "Reset Temporary Isolate"))
                    {
                        t.Start();
                        doc.ActiveView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                        t.Commit();
                    }
                }
                else if (request == ConditionBrowserRequest.AddCategories)
                {
                    AddCategories(doc);
                }
                else if (request == ConditionBrowserRequest.DeleteCategories)
                {
                    DeleteCategories();
                }
                else if (request == ConditionBrowserRequest.ConditionsFromModel)
                {
                    Helpers.Utils.ConditionsFromModel(doc);
                }
                else if (request == ConditionBrowserRequest.ConditionFromElement)
                {
                    Helpers.Utils.ConditionFromElement(doc);
                }
                else if (request == ConditionBrowserRequest.GetObjectParameters)
                {
                    GetObjectParameters(uidoc);
                }
                else if (request == ConditionBrowserRequest.AddNewCondition)
                {
                    AddNewCondition(uidoc);
                }
                else if (request == ConditionBrowserRequest.EditExistingCondition)
                {
                    EditExistingCondition(uidoc);
                }
                else if (request == ConditionBrowserRequest.EditExistingConditionWithReference)
                {
                    EditExistingConditionWithReference(uidoc);
                }
            }
            catch (Exception ex)
            {
                // Every failure shows the same missing-information text whatever its cause, so the
                // log entry is the only record of the real exception.
                Logger.LogCritical("Error in ConditionBrowserHandler.Execute", ex);
                System.Windows.Forms.MessageBox.Show("A selected condition is missing required information and is unable to process.", "Attention", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
            // Placed after the try/catch so the view stops waiting both after success and after a
            // reported exception.
            vConditionBrowser.WaitingForRevit = false;
        }

        /// <summary>
        /// Lists every stored category, lets the user tick the ones to delete, backs up the SQLite
        /// file, runs the confirmed deletes, then refreshes the whole browser. Cancelling the
        /// dialog returns before the backup and the refresh.
        /// </summary>
        private void DeleteCategories()
        {
            Logger.LogDebug("ConditionBrowserHandler.DeleteCategories");

            // Each row becomes a Component marked unchecked, so the dialog opens with nothing
            // marked for deletion.
            List<Business.Component> catList = new List<Business.Component>();
            foreach (DataRow dr in DataAccess.ComponentsManager.GetComponents().Rows)
            {
                Business.Component cat = new Business.Component(dr);
                cat.IsChecked = false;
                catList.Add(cat);
            }

            Views.SelectCategories vSelCategories = new Views.SelectCategories(catList, "Delete Categories", "Warning: Deleting a Category will delete all Conditions assigned to that Category.");
            if (vSelCategories.ShowDialog() != true) return;

            // The setting is used as the path of the database file itself. The backup name appends
            // a label, a second-resolution timestamp and ".bak" to it.
            string dbPath = Properties.Settings.Default.SQLiteDbDirectory;
            try
            {
                string safeCopyPath = dbPath + "_Before Delete Categories_" + DateTime.Now.ToString("MM-dd-yyyy HH-mm-ss") + ".bak";
                // File.Exists keeps File.Copy from throwing when a backup with the same
                // timestamped name already exists; in that case no new copy is made.
                if (!File.Exists(safeCopyPath)) File.Copy(dbPath, safeCopyPath);
            }
            catch (Exception ex)
            {
                // A failed backup is only reported and logged; the deletes below still run.
                Logger.messageLogProvider.ShowErrorDialogWhenUnhandledExceptionWithErrorLevel("creating backup database.");
                Logger.LogError("DeleteCategories", ex);
            }

            // IsChecked is read from the dialog's Categories after it closes.
            DeleteCheckedCategoriesWithConfirmation(vSelCategories.Categories);

            // The refresh runs even when every confirmation was answered No.
            this.vConditionBrowser.RefreshAll();
        }

        /// <summary>
        /// Asks twice per checked category: first whether to delete it, then a warning that its
        /// conditions go too. A No at either prompt skips only that category. bApplyAll records
        /// whether the apply-to-all question has been asked, so it appears once, right after the
        /// first actual delete.
        /// </summary>
        private void DeleteCheckedCategoriesWithConfirmation(IEnumerable<Business.Component> categories)
        {
            Logger.LogDebug("ConditionBrowserHandler.DeleteCheckedCategoriesWithConfirmation");
            int bApplyAll = 0;
            foreach (Business.Component cat in categories)
            {
                if (cat.IsChecked)
                {
                    DialogResult result = System.Windows.Forms.MessageBox.Show("Delete '" + cat.Name + "' Category?", "Question", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
                    if (result == DialogResult.Yes)
                    {
                        result = System.Windows.Forms.MessageBox.Show("Warning: All Conditions associated with '" + cat.Name + "' Category will be deleted. Do you still want to delete?", "Warning", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning);
                        if (result == DialogResult.Yes)
                        {
                            DataAccess.ComponentsManager.DeleteComponent(cat.Id);
                            // Example with checked A, B, C: Yes and Yes on A deletes A and asks
                            // here. A No means B and C each get both prompts and this question
                            // never returns. A Yes deletes B and C silently through the loop
                            // below.
                            if (bApplyAll == 0)
                            {
                                bApplyAll++;
                                result = System.Windows.Forms.MessageBox.Show("Do this for all selected Categories?", "Question", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
                                if (result == DialogResult.Yes)
                                {
                                    // A Yes here deletes every checked category after the one just
                                    // deleted without further prompts, then ends the outer loop.
                                    foreach (Business.Component otherCat in categories.SkipWhile(c => c != cat).Skip(1))
                                    {
                                        if (otherCat.IsChecked) { DataAccess.ComponentsManager.DeleteComponent(otherCat.Id); }
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Offers every model category and subcategory that allows bound parameters and is not
        /// stored yet, all unchecked. Each one ticked in the dialog is created from its name and
        /// BuiltInCategory string. Nothing is created or refreshed unless the dialog returns true.
        /// </summary>
        private void AddCategories(Document doc)
        {
            Logger.LogDebug("ConditionBrowserHandler.AddCategories");

            List<Business.Component> existingCats = new List<Business.Component>();
            foreach (DataRow dr in DataAccess.ComponentsManager.GetComponents().Rows)
            {
                existingCats.Add(new Business.Component(dr));
            }

            List<Business.Component> missingCats = new List<Business.Component>();
            Categories cats = doc.Settings.Categories;
            foreach (Category category in cats)
            {
                AddMissingCategoryIfNeeded(category, existingCats, missingCats);

                // Subcategories one level below each top category pass through the same checks.
                foreach (Category c in category.SubCategories)
                {
                    AddMissingCategoryIfNeeded(c, existingCats, missingCats);
                }
            }

            Views.SelectCategories vSelCategories = new Views.SelectCategories(missingCats, "Add Categories", "Note: Not all Categories have been tested for Comptability with Condition logic. Feel free to experiment with Categories and request support if needed.");
            if (vSelCategories.ShowDialog() == true)
            {
                foreach (Business.Component cat in vSelCategories.Categories)
                {
                    if (cat.IsChecked) { DataAccess.ComponentsManager.CreateComponent(cat.Name, cat.BuiltInCategory); }
                }
                this.vConditionBrowser.RefreshAll();
            }
        }

        /// <summary>
        /// Appends cat to MissingCats unless it disallows bound parameters or its BuiltInCategory
        /// string is already in either list. Checking MissingCats too keeps a category met twice
        /// during the walk from being offered twice.
        /// </summary>
        private void AddMissingCategoryIfNeeded(Category cat, List<Business.Component> ExistingCats, List<Business.Component> MissingCats)
        {
            Logger.LogDebug("ConditionBrowserHandler.AddMissingCategoryIfNeeded");

            if (!cat.AllowsBoundParameters) { return; }

            // The id value is cast to the enum. For a value with no named member, ToString gives
            // the number as text, and that text is what gets compared and stored.
            BuiltInCategory bic = (BuiltInCategory)cat.Id.Value();

            IEnumerable<Business.Component> existingCatsMatched = ExistingCats.Where(cmp => cmp.BuiltInCategory == bic.ToString());
            IEnumerable<Business.Component> missingCatsMatched = MissingCats.Where(cmp => cmp.BuiltInCategory == bic.ToString());
            if (existingCatsMatched.Count() < 1 && missingCatsMatched.Count() < 1)
            {
                Business.Component missingCat = new Business.Component();
                missingCat.Name = cat.Name;
                missingCat.BuiltInCategory = bic.ToString();
                // New entries start with Rounding "0" and unchecked, so the dialog shows nothing
                // selected.
                missingCat.Rounding = "0";
                missingCat.IsChecked = false;
                MissingCats.Add(missingCat);
            }
        }

        /// <summary>
        /// Isolates the elements behind the browser's selected products in the active view. Each
        /// product's UniqueId is parsed as a 64-bit element id. One that doesn't parse, or whose id
        /// finds no element, ends in the catch, is logged as a warning and is skipped.
        /// </summary>
        private void IsolateElements(Document doc)
        {
            Logger.LogDebug("ConditionBrowserHandler.IsolateElements");
            List<ElementId> elemIds = new List<ElementId>();

            foreach (Business.Product prd in vConditionBrowser.SelProducts)
            {
                try
                {
                    ElementId eleId = new ElementId(Convert.ToInt64(prd.UniqueId));
                    Element elem = doc.GetElement(eleId);
                    if (elem.IsValidObject) elemIds.Add(elem.Id);
                }
                catch(Exception ex)
                {
                    Logger.LogWarning(ex);
                }
            }
            using (Transaction t = new Transaction(doc, "Isolate Condition Objects"))
            {
                t.Start();
                // Any existing temporary hide/isolate is cleared first, inside the same
                // transaction, so the isolate below starts from the unisolated view.
                doc.ActiveView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                doc.ActiveView.IsolateElementsTemporary(elemIds);
                t.Commit();
            }
        }

        /// <summary>
        /// Uses the same id lookup as IsolateElements. SetElementIds replaces Revit's current
        /// selection with the found ids, so an empty result clears the selection.
        /// </summary>
        private void SelectElements(Document doc, UIDocument uidoc)
        {
            Logger.LogDebug("ConditionBrowserHandler.SelectElements");

            List<ElementId> elemIds = new List<ElementId>();
            foreach (Business.Product prd in vConditionBrowser.SelProducts)
            {
                try
                {
                    ElementId eleId = new ElementId(Convert.ToInt64(prd.UniqueId));
                    Element elem = doc.GetElement(eleId);
                    if (elem.IsValidObject) elemIds.Add(elem.Id);
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(ex);
                }
            }
            uidoc.Selection.SetElementIds(elemIds);
        }

        /// <summary>
        /// Products is replaced with a new collection in every branch before collecting, because
        /// both Collect methods only append to vConditionBrowser.Products. The multi-condition and
        /// single-condition branches differ only in how they loop.
        /// </summary>
        private void RefreshConditionProducts(Document doc)
        {
            Logger.LogDebug("ConditionBrowserHandler.RefreshConditionProducts");

            if (vConditionBrowser.SelConditions.Count > 1) //If user selects more than 1 conditions show data separately per condition
            {
                this.vConditionBrowser.Products = new ObservableCollection<Business.Product>();

                foreach (Business.Condition cnd in this.vConditionBrowser.SelConditions)
                {
                    CollectProductsForCondition(cnd, doc);
                }
            }
            else if (vConditionBrowser.SelConditions.Count == 1) //A single condition is selected, show data for that condition
            {
                Business.Condition cnd = this.vConditionBrowser.SelConditions[0];
                this.vConditionBrowser.Products = new ObservableCollection<Business.Product>();
                CollectProductsForCondition(cnd, doc);
            }
            else //No conditions are selected, show data for all matching categories along with linked conditions
            {
                this.vConditionBrowser.Products = new ObservableCollection<Business.Product>();
                ObservableCollection<Business.Component> categories = FilterCategories(doc);
                foreach (Business.Component cmp in categories)
                {
                    // Builds a singly linked list of the category's conditions in reverse: each
                    // new node links to the previous head, so C1, C2, C3 give C3 → C2 → C1. llcds
                    // stays null for a category with no conditions and is passed on as null.
                    Business.LL_Conditions llcds = null;
                    // Matching uses Component equality, so only conditions whose Component
                    // compares equal to the cmp returned by FilterCategories are linked.
                    IEnumerable<Business.Condition> categoryCnds = this.vConditionBrowser.Conditions.Where(cnd => cnd.Component == cmp);
                    foreach (Business.Condition cd in categoryCnds.ToList())
                    {
                        if (llcds != null)
                        {
                            Business.LL_Conditions tmpLLCnds = new Business.LL_Conditions(cd);
                            tmpLLCnds.link = llcds;
                            llcds = tmpLLCnds;
                        }
                        else
                        {
                            llcds = new Business.LL_Conditions(cd);
                        }
                    }

                    CollectProductsForCategory(cmp, doc, llcds);
                }
            }
        }

        /// <summary>
        /// Runs a preview scan of one category with its linked conditions and appends the products
        /// to the view. The scan runs only when OptionsSupport equals "Revit" exactly. Otherwise
        /// CollectPreview is skipped and whatever ec.Products already holds is appended.
        /// </summary>
        private void CollectProductsForCategory(Business.Component component, Document doc, Business.LL_Conditions linkedConditions)
        {
            Logger.LogDebug("ConditionBrowserHandler.CollectProductsForCategory");

            ScanningEngine.ElementCollector ec = new ScanningEngine.ElementCollector();
            ec.CollectConditionedData = true;

            if (Properties.Settings.Default.OptionsSupport == "Revit") ec.CollectPreview(component, doc, linkedConditions);

            foreach (Business.Product prd in ec.Products)
            {
                vConditionBrowser.Products.Add(prd);
            }
        }

        /// <summary>
        /// Works like CollectProductsForCategory, but scans the condition's own Component with the
        /// collector's Condition set and no linked list.
        /// </summary>
        private void CollectProductsForCondition(Business.Condition condition, Document doc)
        {
            Logger.LogDebug("ConditionBrowserHandler.CollectProductsForCondition");

            ScanningEngine.ElementCollector ec = new ScanningEngine.ElementCollector();
            ec.CollectConditionedData = true;
            ec.Condition = condition;

            if (Properties.Settings.Default.OptionsSupport == "Revit") ec.CollectPreview(condition.Component, doc, null);

            foreach (Business.Product prd in ec.Products)
            {
                vConditionBrowser.Products.Add(prd);
            }
        }

        /// <summary>
        /// Replaces the browser's condition list with the distinct conditions found on the selected
        /// Revit elements, sorted, and selects the first one. An empty selection only shows a
        /// prompt and changes nothing.
        /// </summary>
        private void FilterBySelection(UIDocument uidoc, Document doc)
        {
            Logger.LogDebug("ConditionBrowserHandler.FilterBySelection");
            Selection sel = uidoc.Selection;
            ICollection<ElementId> selElemIds = sel.GetElementIds();

            if (!(selElemIds.Count > 0))
            {
                System.Windows.Forms.MessageBox.Show("Please select object(s) first.", "Filter by Selection", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                return;
            }

            List<Element> selElements = new List<Element>();
            // GetElement is called for each selected id.
            foreach (ElementId selId in selElemIds)
            {
                selElements.Add(doc.GetElement(selId));
            }

            ScanningEngine.ElementCollector ec = new ScanningEngine.ElementCollector();
            ec.CollectConditionedData = true;
            // The scan fills ec.Products; products without a ProductCondition are skipped below.
            ec.CollectTheConditionedData(selElements.ToArray(), doc);

            List<Business.Condition> conditions = new List<Business.Condition>();
            foreach (Business.Product prd in ec.Products)
            {
                if (prd.ProductCondition == null) { continue; }
                // Deduplicates by condition Id: the first product with a given condition adds it,
                // and later products with the same Id are ignored.
                List<Business.Condition> cnds = conditions.Where(tmpCnd => tmpCnd.Id == prd.ProductCondition.Id).ToList();
                if (cnds.Count < 1)
                {
                    // Sets the condition's Component from the first active-conditions row whose
                    // Conditions_Id equals its Id. With no such row the Component is left as it
                    // was.
                    foreach (DataRow dr in App.thisApp.dtActiveConditions.Rows)
                    {
                        if (Convert.ToInt32(dr["Conditions_Id"]) == prd.ProductCondition.Id)
                        {
                            prd.ProductCondition.Component = new Business.Component(dr);
                            break;
                        }
                    }
                    conditions.Add(prd.ProductCondition);
                }
            }
            // Sorts by Component name, then by Value. Example: (Walls, b), (Doors, a), (Walls, a)
            // order as Doors a, Walls a, Walls b.
            IOrderedEnumerable<Business.Condition> srtConditions = conditions.OrderBy(cnd => cnd.Component.Name).ThenBy(cnd => cnd.Value);

            this.vConditionBrowser.Conditions = new ObservableCollection<Business.Condition>(srtConditions.ToList());
            // Highlights the first sorted condition; an empty list leaves the grid selection as it
            // is.
            if (this.vConditionBrowser.Conditions.Count > 0) this.vConditionBrowser.dgConditions.SelectedItem = this.vConditionBrowser.Conditions[0];
            // Re-applies the original Revit selection ids at the end.
            uidoc.Selection.SetElementIds(selElemIds);
        }

        public string GetName()
        {
            return null;
        }

        private void ViewObjectParameters(UIDocument uidoc)
        {
            Logger.LogDebug("ConditionBrowserHandler.ViewObjectParameters");
            Helpers.Utils.ViewObjectParameters(uidoc);
        }

        /// <summary>
        /// Requires exactly one selected element. Zero or several show a message and leave
        /// SelElement unchanged; a single element is handed to the view through SelElement.
        /// </summary>
        private void GetObjectParameters(UIDocument uidoc)
        {
            Logger.LogDebug("ConditionBrowserHandler.GetObjectParameters");
            Document doc = uidoc.Document;
            Selection sel = uidoc.Selection;
            ICollection<ElementId> slctdElemIds = sel.GetElementIds();
            if (slctdElemIds.Count < 1)
            {
                System.Windows.Forms.MessageBox.Show("Please select an object first.", "View Object Parameters", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
            else if (slctdElemIds.Count > 1)
            {
                System.Windows.Forms.MessageBox.Show("Please select 1 object only.", "View Object Parameters", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
            else
            {
                Element slctdElem = doc.GetElement(slctdElemIds.ElementAt(0));
                this.vConditionBrowser.SelElement = slctdElem;
            }
        }

        /// <summary>
        /// Starts a new condition in the edit dialog. Yes picks a reference element first. No opens
        /// the dialog with no element and presets the Component only when exactly one browser
        /// category is checked. Cancel does nothing.
        /// </summary>
        private void AddNewCondition(UIDocument uidoc)
        {
            Logger.LogDebug("ConditionBrowserHandler.AddNewCondition");
            Document doc = uidoc.Document;
            // The same pane id is used in EditExistingConditionWithReference; the pane is looked
            // up so it can be hidden during the pick.
            DockablePaneId dpane_id = new DockablePaneId(Guid.Parse("{23170DBA-ED61-4192-81DD-37BF9F3B30CE}"));
            DockablePane dpane = uidoc.Application.GetDockablePane(dpane_id);

            DialogResult result = System.Windows.Forms.MessageBox.Show("Would you like to select a reference element?", "Question", System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                bool paneWasShown = dpane.IsShown();
                // The pane is hidden only if it is shown, but Show below runs after the pick
                // whether or not a reference was obtained.
                if (paneWasShown) dpane.Hide();
                Reference reference = null;
                try
                {
                    // Cancelling the pick makes the Revit API throw. The exception is logged as a
                    // warning and reference stays null, so no dialog opens.
                    reference = uidoc.Selection.PickObject(ObjectType.Element, new SelObjectOptionFilter(), "Select Sample Object");
                }
                catch(Exception ex)
                {
                    Logger.LogWarning(ex);
                }
                dpane.Show();
                if (reference != null)
                {
                    Element slctdElem = doc.GetElement(reference.ElementId);
                    Business.Condition cnd = new Business.Condition();
                    OpenEditCondition(doc, cnd, slctdElem);
                }
            }
            else if (result == DialogResult.No)
            {
                Element slctdElem = null;
                Business.Condition cnd = new Business.Condition();
                List<Business.Component> selCats = this.vConditionBrowser.Categories.Where(tmpCat => tmpCat.IsChecked).ToList();
                // With zero or several checked categories, Component is left unset.
                if (selCats.Count == 1) cnd.Component = selCats[0];
                OpenEditCondition(doc, cnd, slctdElem);
            }
        }

        /// <summary>
        /// Edits the first selected condition with no reference element, through
        /// OpenEditConditionWithoutReference.
        /// </summary>
        private void EditExistingCondition(UIDocument uidoc)
        {
            Logger.LogDebug("ConditionBrowserHandler.EditExistingCondition");
            Document doc = uidoc.Document;
            OpenEditConditionWithoutReference(doc);
        }

        /// <summary>
        /// Follows the same pick flow as the Yes branch of AddNewCondition. It then reloads the
        /// first selected condition from the database and opens it with the picked element.
        /// </summary>
        private void EditExistingConditionWithReference(UIDocument uidoc)
        {
            Logger.LogDebug("ConditionBrowserHandler.EditExistingConditionWithReference");
            Document doc = uidoc.Document;

            DockablePaneId dpane_id = new DockablePaneId(Guid.Parse("{23170DBA-ED61-4192-81DD-37BF9F3B30CE}"));
            DockablePane dpane = uidoc.Application.GetDockablePane(dpane_id);
            bool paneWasShown = dpane.IsShown();
            if (paneWasShown) dpane.Hide();

            Reference reference = null;
            try
            {
                reference = uidoc.Selection.PickObject(ObjectType.Element, new SelObjectOptionFilter(), "Select Sample Object");
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
            }

            dpane.Show();
            if (reference != null)
            {
                Element slctdElem = doc.GetElement(reference.ElementId);
                // SelConditions[0] needs at least one selected condition; with none the index
                // throws and Execute reports it.
                Business.Condition slctdCondition = this.vConditionBrowser.SelConditions[0];
                // The condition is reloaded so the dialog starts from stored values, and an empty
                // result shows it has been deleted.
                DataTable dtCond = DataAccess.ConditionsManager.GetCondition(slctdCondition.Id);
                if (dtCond.Rows.Count < 1)
                {
                    System.Windows.Forms.MessageBox.Show("Selected Condition has been deleted.", "Attention", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    this.vConditionBrowser.RefreshConditions();
                }
                else
                {
                    Business.Condition cnd = new Business.Condition(dtCond.Rows[0]);
                    // The same row supplies both the condition and its Component.
                    cnd.Component = new Business.Component(dtCond.Rows[0]);
                    OpenEditCondition(doc, cnd, slctdElem);
                }
            }
        }

        /// <summary>
        /// Reloads the first selected condition by Id and opens it without a reference element. An
        /// empty result means the record is gone, so the user is told and the condition list is
        /// refreshed instead.
        /// </summary>
        private void OpenEditConditionWithoutReference(Document doc)
        {
            Logger.LogDebug("ConditionBrowserHandler.OpenEditConditionWithoutReference");
            Element slctdElem = null;
            Business.Condition slctdCondition = this.vConditionBrowser.SelConditions[0];
            DataTable dtCond = DataAccess.ConditionsManager.GetCondition(slctdCondition.Id);
            if (dtCond.Rows.Count < 1)
            {
                System.Windows.Forms.MessageBox.Show("Selected Condition has been deleted.", "Attention", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                this.vConditionBrowser.RefreshConditions();
            }
            else
            {
                Business.Condition cnd = new Business.Condition(dtCond.Rows[0]);
                cnd.Component = new Business.Component(dtCond.Rows[0]);
                OpenEditCondition(doc, cnd, slctdElem);
            }
        }

        /// <summary>
        /// Opens the edit dialog for _cnd with the element's type and materials. On OK it always
        /// creates a new record, sets the scanning option, condition group and range group
        /// mappings, inserts the condition into the browser list and selects it.
        /// </summary>
        private void OpenAddCondition(Document doc, Business.Condition _cnd, Element elem)
        {
            Logger.LogDebug("ConditionBrowserHandler.OpenAddCondition");
            ElementType elemType = null;
            ObservableCollection<Material> elemMaterials = new ObservableCollection<Material>();
            if (elem != null)
            {
                ElementId elemTypeId = elem.GetTypeId();
                // The type is fetched only for a positive id value; an element without a type
                // yields an invalid id and elemType stays null.
                if (elemTypeId.Value() > 0)
                {
                    elemType = doc.GetElement(elemTypeId) as ElementType;
                }

                // Passing false asks for non-paint materials only.
                var elemMatIds = elem.GetMaterialIds(false);
                foreach (ElementId elemMatId in elemMatIds)
                {
                    Material _elemMaterial = doc.GetElement(elemMatId) as Material;
                    elemMaterials.Add(_elemMaterial);
                }
            }

            // The dialog gets the condition and element through its constructor; type, materials
            // and doc are set as properties before ShowDialog.
            Views.EditCondition vEditCondition = new Views.EditCondition(_cnd, elem);
            vEditCondition.SelElementType = elemType;
            vEditCondition.SelElementMaterials = elemMaterials;
            vEditCondition.doc = doc;
            // ShowDialog returns a nullable bool and only true counts, so closing or cancelling
            // the dialog saves nothing.
            if (vEditCondition.ShowDialog() == true)
            {
                Business.Condition editedCondition = vEditCondition.ModifiedCondition;

                editedCondition.Quantity = editedCondition.Quantity.Replace("\"", "'"); //Forge Invalid Units = error is thrown when trying to code size if Quantity = ".
                if (editedCondition.DescSrc == 1) editedCondition.Desc = "";

                // Create returns the new Id, and every mapping below depends on it.
                editedCondition.Id = editedCondition.Create();

                if (editedCondition.UseGrossArea)
                {
                    // With UseGrossArea the condition is mapped to scanning option 1, and a return
                    // of zero or less is reported as a failure. Without it the mapping is removed.
                    int rn = DataAccess.ScanningOptionsManager.MapConditionToScanningOption(1, editedCondition.Id);
                    if (rn <= 0) { System.Windows.Forms.MessageBox.Show("The scanning parameter could not be changed for this condition.", "Error"); }
                } 
                else
                {
                    DataAccess.ScanningOptionsManager.UnmapConditionToScanningOption(1, editedCondition.Id);
                }

                // Group links already stored for this Id are fetched, so only groups not yet
                // mapped are added; none are removed.
                var cgs = DataAccess.ConditionGroupsManager.GetAssignedConditionGroupsByConditionId(editedCondition.Id);
                foreach (Business.ConditionGroup cg in editedCondition.ConditionGroups)
                {
                    IEnumerable<Business.ConditionGroup> lCgs = cgs.Where(tmpcg => tmpcg.Id == cg.Id);
                    if (lCgs.Count() == 0)
                    {
                        DataAccess.ConditionGroupsManager.MapConditionToConditionGroup(editedCondition.Id, cg.Id);
                    }
                }

                if (editedCondition.UseRangeGroup)
                {
                    // SelRangeGroup must be set whenever UseRangeGroup is true, because its Id is
                    // read here.
                    DataAccess.RangeGroupsManager.MapConditionToRangeGroup(editedCondition.Id, vEditCondition.SelRangeGroup.Id);
                }

                // The condition goes in at the grid's selected row index, or at the top when no
                // row is selected.
                if (this.vConditionBrowser.dgConditions.SelectedIndex > -1)
                {
                    this.vConditionBrowser.Conditions.Insert(this.vConditionBrowser.dgConditions.SelectedIndex, editedCondition);
                }
                else
                {
                    this.vConditionBrowser.Conditions.Insert(0, editedCondition);
                }

                // SelConditions is replaced by a one-item collection holding the condition before
                // RefreshAll, so the next request acts on it.
                this.vConditionBrowser.SelConditions = new ObservableCollection<Business.Condition>();
                this.vConditionBrowser.SelConditions.Add(editedCondition);
                this.vConditionBrowser.dgConditions.SelectedItem = editedCondition;
                this.vConditionBrowser.RefreshAll();

                this.vConditionBrowser.dgConditions.Focus();
            }
        }

        /// <summary>
        /// Shows the edit dialog for _cnd, prefilled from elem's type and non-paint materials when
        /// elem is given. On OK it saves or creates the condition and updates its scanning option,
        /// group and range-group links. It then puts the condition back into the browser list as
        /// the only selection. The grid gets focus whether or not the dialog was confirmed.
        /// </summary>
        private void OpenEditCondition(Document doc, Business.Condition _cnd, Element elem)
        {
            Logger.LogDebug("ConditionBrowserHandler.OpenEditCondition");
            ElementType elemType = null;
            ObservableCollection<Material> elemMaterials = new ObservableCollection<Material>();
            if (elem != null)
            {
                ElementId elemTypeId = elem.GetTypeId();
                if (elemTypeId.Value() > 0)
                {
                    elemType = doc.GetElement(elemTypeId) as ElementType;
                }

                var elemMatIds = elem.GetMaterialIds(false);
                foreach (ElementId elemMatId in elemMatIds)
                {
                    Material _elemMaterial = doc.GetElement(elemMatId) as Material;
                    elemMaterials.Add(_elemMaterial);
                }
            }

            Views.EditCondition vEditCondition = new Views.EditCondition(_cnd, elem);
            vEditCondition.SelElementType = elemType;
            vEditCondition.SelElementMaterials = elemMaterials;
            vEditCondition.doc = doc;
            if (vEditCondition.ShowDialog() == true)
            {
                // ModifiedCondition, not _cnd, is what gets stored.
                Business.Condition editedCondition = vEditCondition.ModifiedCondition;

                editedCondition.Quantity = editedCondition.Quantity.Replace("\"", "'"); //Forge Invalid Units = error is thrown when trying to code size if Quantity = ".
                if (editedCondition.DescSrc == 1) editedCondition.Desc = "";

                // An Id above -1 marks a stored condition. It is saved, and its old list entry,
                // taken as SelConditions[0], is removed so the edited copy can be inserted below.
                // Otherwise Create stores the condition and returns its Id.
                if (editedCondition.Id > -1)
                {
                    editedCondition.Save();
                    Business.Condition editedConditionInList = this.vConditionBrowser.SelConditions[0];
                    this.vConditionBrowser.Conditions.Remove(editedConditionInList);
                }
                else
                {
                    editedCondition.Id = editedCondition.Create();
                }

                // Uses the same scanning option 1 mapping and failure message as OpenAddCondition.
                if (editedCondition.UseGrossArea) 
                {
                    int rn = DataAccess.ScanningOptionsManager.MapConditionToScanningOption(1, editedCondition.Id);
                    if (rn <= 0) { System.Windows.Forms.MessageBox.Show("The scanning parameter could not be changed for this condition.", "Error"); }
                }
                else
                {
                    DataAccess.ScanningOptionsManager.UnmapConditionToScanningOption(1, editedCondition.Id);
                }

                if (editedCondition.Id > -1) //Edit only adds new links, will not remove previous ones.
                {
                    // Id is read after Save or Create, so a condition just created also comes here
                    // whenever Create returned an Id above -1. Stored links are fetched so that
                    // only missing groups are mapped.
                    var cgs = DataAccess.ConditionGroupsManager.GetAssignedConditionGroupsByConditionId(editedCondition.Id);
                    foreach (Business.ConditionGroup cg in editedCondition.ConditionGroups)
                    {
                        IEnumerable<Business.ConditionGroup> lCgs = cgs.Where(tmpcg => tmpcg.Id == cg.Id);
                        if (lCgs.Count() == 0)
                        {
                            DataAccess.ConditionGroupsManager.MapConditionToConditionGroup(editedCondition.Id, cg.Id);
                        }
                    }
                }
                else
                {
                    // This branch maps every group without checking for existing links.
                    foreach (Business.ConditionGroup cg in editedCondition.ConditionGroups)
                    {
                        DataAccess.ConditionGroupsManager.MapConditionToConditionGroup(editedCondition.Id, cg.Id);
                    }
                }

                // Any existing range-group link is removed first. Clearing UseRangeGroup then
                // leaves no link, and choosing another group replaces the old one.
                if (editedCondition.Id > -1) DataAccess.RangeGroupsManager.UnmapConditionToRangeGroup(editedCondition.Id);
                if (editedCondition.UseRangeGroup)
                {
                    DataAccess.RangeGroupsManager.MapConditionToRangeGroup(editedCondition.Id, vEditCondition.SelRangeGroup.Id);
                }

                // The insertion index is read after the old entry has been removed from
                // Conditions.
                if (this.vConditionBrowser.dgConditions.SelectedIndex > -1)
                {
                    this.vConditionBrowser.Conditions.Insert(this.vConditionBrowser.dgConditions.SelectedIndex, editedCondition);
                }
                else
                {
                    this.vConditionBrowser.Conditions.Insert(0, editedCondition);
                }

                this.vConditionBrowser.SelConditions = new ObservableCollection<Business.Condition>();
                this.vConditionBrowser.SelConditions.Add(editedCondition);
                this.vConditionBrowser.dgConditions.SelectedItem = editedCondition;
                this.vConditionBrowser.RefreshAll();
            }
            // Outside the if, so focus returns to the grid even when the dialog was cancelled.
            this.vConditionBrowser.dgConditions.Focus();
        }

        /// <summary>
        /// Returns the selected conditions whose Component name equals the category name of at
        /// least one non-type element in the document. The dictionary serves as a set of category
        /// names, and an empty set gives an empty result.
        /// </summary>
        private ObservableCollection<Business.Condition> FilterConditions(Document doc)
        {
            Logger.LogDebug("ConditionBrowserHandler.FilterConditions");
            ObservableCollection<Business.Condition> conditions = new ObservableCollection<Business.Condition>();
            FilteredElementCollector el = new FilteredElementCollector(doc).WhereElementIsNotElementType();
            Dictionary<string,string> cats = new Dictionary<string, string>();
            foreach (Element e in el)
            {
                // The first Where tests e.Category, not the component, so it passes all components
                // or none. For an element with a null Category nothing passes, and e.Category.Name
                // is never read.
                IEnumerable<Business.Component> filteredCats = this.vConditionBrowser.Categories.Where(component => e.Category != null).Where(component => e.Category.Name == component.Name);
                if (filteredCats.Count() > 0 && !(cats.ContainsKey(filteredCats.ToList()[0].Name)))
                {
                    cats.Add(filteredCats.ToList()[0].Name, filteredCats.ToList()[0].Name);
                }
            }

            if (cats.Count > 0)
            {
                foreach (Business.Condition cnd in this.vConditionBrowser.SelConditions)
                {
                    if (cats.ContainsKey(cnd.Component.Name))
                    {
                        conditions.Add(cnd);
                    }
                }
            }
            return conditions;
        }

        /// <summary>
        /// Returns the browser categories that have at least one non-type element in the document,
        /// matched by category name, in the order the collector first meets them. Contains keeps
        /// each component once. Every element in the document is visited, so cost grows with model
        /// size.
        /// </summary>
        private ObservableCollection<Business.Component> FilterCategories(Document doc)
        {
            Logger.LogDebug("ConditionBrowserHandler.FilterCategories");
            ObservableCollection<Business.Component> categories = new ObservableCollection<Business.Component>();
            FilteredElementCollector el = new FilteredElementCollector(doc).WhereElementIsNotElementType();
            foreach (Element e in el)
            {
                IEnumerable<Business.Component> filteredCats = this.vConditionBrowser.Categories.Where(component => e.Category != null).Where(component => e.Category.Name == component.Name);
                if (filteredCats.Count() > 0 && !(categories.Contains(filteredCats.ToList()[0])))
                {
                    categories.Add(filteredCats.ToList()[0]);
                }
            }
            return categories;
        }
    }
}
