/*
 * Holds the read-only snapshot of products from one chosen BIM import file and compares a list of
 * current products against it. InitializeHistoricalData fills both the full historical list and
 * the bound DisplayProducts collection. CategorizeKeyMeasures then sets a Classification on each
 * current product, and on historical products that no longer appear, by matching on name, unit and
 * level. The search command filters DisplayProducts from the full list. DisplayProducts is rebuilt
 * from the historical list here, not from the current products.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System;
using ZENRERO.Revit.DeltaComparison.Models;
using ZENRERO.Revit.Views.Helpers;
using ZENRERO.Revit.PipelineAPI;
using ZENRERO.Revit.PipelineAPI.DataAccess;

namespace ZENRERO.Revit.DeltaComparison.ViewModels
{
    /// <summary>
    /// ObjectBase supplies the RaisePropertyChanged method that every property setter uses.
    /// </summary>
    public class HistoricalDataSetViewModel : ObjectBase
    {
        private string expanderTitle;
        private bool isShowData;
        private bool isExpanded;
        /// <summary>
        /// This is the bound, possibly filtered view of the historical list. Methods here clear and
        /// refill it in place rather than replacing it.
        /// </summary>
        private ObservableCollection<IBIMImportProductAdapter> displayProducts;
        /// <summary>
        /// Holds a label such as "Number of Products : 12". It counts the full historical list and
        /// searches do not change it.
        /// </summary>
        private string displayProductCount;
        private string searchValue;

        // full list of IBIMImportProductAdapter for the selected import file
        private List<IBIMImportProductAdapter> productsOfSelBIMImportFile = new List<IBIMImportProductAdapter>();

        public string ExpanderTitle
        {
            get => expanderTitle;
            set
            {
                expanderTitle = value;
                this.RaisePropertyChanged("ExpanderTitle");
            }
        }
        public bool IsShowData
        {
            get => isShowData;
            set
            {
                // Setting IsShowData first forces IsExpanded to the same value through
                // ToggleIsExpanded, and only then stores the field.
                ToggleIsExpanded(value);
                isShowData = value;
                this.RaisePropertyChanged("IsShowData");
            }
        }
        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                isExpanded = value;
                this.RaisePropertyChanged("IsExpanded");
            }
        }
        public ObservableCollection<IBIMImportProductAdapter> DisplayProducts
        {
            get => displayProducts;
            set
            {
                displayProducts = value;
                this.RaisePropertyChanged("DisplayProducts");
            }
        }

        public string DisplayProductCount
        {
            get => displayProductCount;
            private set
            {
                displayProductCount = value;
                this.RaisePropertyChanged("DisplayProductCount");
            }
        }

        public string SearchValue
        {
            get => searchValue;
            set
            {
                searchValue = value;
                this.RaisePropertyChanged("SearchValue");
            }
        }

        public HistoricalDataSetViewModel()
        {
            DisplayProducts = new ObservableCollection<IBIMImportProductAdapter>();
        }

        /// <summary>
        /// Prefer deep inspection of IBIMImportProductAdapter attributes with matching comparison
        /// </summary>
        /// <param name="productA"></param>
        /// <param name="productB"></param>
        /// <returns></returns>
        private bool AreProductsEquivalentWithMatchingDetails(IBIMImportProductAdapter productA, IBIMImportProductAdapter productB)
        {
            // Returns true only when the name, unit and level match and Description and Quantity
            // are equal. For any one pair, this check and the differing-details check never both
            // return true.
            Logger.LogDebug("HistoricalDataSetViewModel.AreProductsEquivalentWithMatchingDetails");
            if (IsProductDifferent(productA, productB)) { return false; };
            if (productA.Description != productB.Description || productA.Quantity != productB.Quantity) { return false; };

            return true;
        }

        /// <summary>
        /// Prefer deep inspection of IBIMImportProductAdapter attributes with difference comparison
        /// </summary>
        /// <param name="productA"></param>
        /// <param name="productB"></param>
        /// <returns></returns>
        private bool AreProductsEquivalentWithDifferingDetails(IBIMImportProductAdapter productA, IBIMImportProductAdapter productB)
        {
            Logger.LogDebug("HistoricalDataSetViewModel.AreProductsEquivalentWithDifferingDetails");
            if (IsProductDifferent(productA, productB)) { return false; };
            // Returns true only when the name, unit and level match and either Description or
            // Quantity differs. Identical details give false.
            if (productA.Description == productB.Description && productA.Quantity == productB.Quantity) { return false; };

            return true;
        }

        private void ResetSearch()
        {
            Logger.LogDebug("HistoricalDataSetViewModel.ResetSearch");
            // Only an exact empty string restores the full list. A null SearchValue leaves
            // DisplayProducts unchanged.
            if (SearchValue != string.Empty) return;
            DisplayProducts.Clear();
            this.productsOfSelBIMImportFile.ForEach(p => DisplayProducts.Add(p));
        }

        private void ToggleIsExpanded(bool isShowData)
        {
            Logger.LogDebug("HistoricalDataSetViewModel.ToggleIsExpanded");
            // Flipping IsExpanded to the opposite value and back makes bound controls see a change
            // and re-apply the state, even when IsExpanded already had the requested value.
            this.IsExpanded = !isShowData;
            RaisePropertyChanged("IsExpanded");
            this.IsExpanded = isShowData;
            RaisePropertyChanged("IsExpanded");
        }

        public void InitializeHistoricalData(BIMImportFileModel fileModel)
        {
            Logger.LogDebug("HistoricalDataSetViewModel.InitializeHistoricalData");
            this.IsShowData = true;
            this.productsOfSelBIMImportFile.Clear();
            // Both lists are cleared, so loading another file replaces the earlier products
            // instead of appending to them.
            this.displayProducts.Clear();

            foreach (IBIMImportProductAdapter product in fileModel.WrappedProducts)
            {
                displayProducts.Add(product);
            }
            // The full list is copied from DisplayProducts, so both hold the same product objects
            // and a classification set on one is visible through the other.
            productsOfSelBIMImportFile.AddRange(displayProducts);
            this.DisplayProductCount = "Number of Products : " + productsOfSelBIMImportFile.Count;
            // DateTime.Parse uses the current culture and throws a FormatException when ImportDate
            // cannot be parsed. The title shows month/day/year and 12-hour time with AM or PM.
            this.ExpanderTitle = "Historical Data Set " + DateTime.Parse(fileModel.ImportFile.BIMImport.ImportDate).ToString("MM/dd/yyyy h:mm tt") + " - Read Only";
        }

        /// <summary>
        /// Example: a Verified historical product Wall, unit m2, level L1, quantity 10, and a
        /// current product with the same name, unit and level but quantity 12, gives
        /// ChangedComparedToOriginalReport. With quantity 10 it gives
        /// UnchangedComparedToOriginalReport and the product becomes Verified. The evaluations run
        /// in order and later ones overwrite earlier classifications, so a recheck result replaces
        /// an unchanged or changed one. Only current products are reset to NotCategorized first.
        /// </summary>
        public void CategorizeKeyMeasures(List<IBIMImportProductAdapter> currentProducts)
        {
            Logger.LogDebug("HistoricalDataSetViewModel.CategorizeKeyMeasures");
            // Exit early if there are no current products to evaluate
            if (currentProducts == null || currentProducts.Count == 0)
            {
                // Returning here also skips the sort, so DisplayProducts keeps its previous
                // contents and order.
                return;
            }

            // Set all current products to NotCategorized to reset their classification
            currentProducts.ForEach(p => p.Classification = ReportClassification.NotCategorized);

            // Evaluate Unchanged Measures
            EvaluateUnchangedMeasures(currentProducts);

            // Evaluate Measures Missing from the New File
            EvaluateMissingMeasures(currentProducts);

            // Evaluate Recheck Measures
            EvaluateRecheckMeasures(currentProducts);

            // Sort products and update displayProduct after categorization
            SortAndUpdateDisplayProducts();
        }

        /// <summary>
        /// Sorts the key measures by category and priority, and updates the DisplayProducts collection.
        /// </summary>
        public void SortAndUpdateDisplayProducts()
        {
            // The sort is in place, so productsOfSelBIMImportFile keeps the new order for later
            // searches and resets.
            Logger.LogDebug("HistoricalDataSetViewModel.SortAndUpdateDisplayProducts");
            // Sort the products using the comparer
            productsOfSelBIMImportFile.Sort(new BIMImportProductAdapterComparer());

            // Clear and update the DisplayProducts collection
            DisplayProducts.Clear();
            // Any active search filter is dropped, and the whole historical list is shown.
            productsOfSelBIMImportFile.ForEach(p => DisplayProducts.Add(p));
        }

        private void EvaluateRecheckMeasures(List<IBIMImportProductAdapter> currentProducts)
        {
            Logger.LogDebug("HistoricalDataSetViewModel.EvaluateRecheckMeasures");
            // Historical products still marked RecheckRequired are the reference set for this
            // step.
            List<IBIMImportProductAdapter> recheckedProducts = productsOfSelBIMImportFile
                .Where(p => p.Status == ReviewStatus.RecheckRequired).ToList();

            // A current product matched by several recheck entries, one with the same details and
            // one with different details, lands in both lists. The changed assignment below then
            // wins.
            var currentRecheckedUnchanged = currentProducts
                .Where(p => recheckedProducts.Any(vp => AreProductsEquivalentWithMatchingDetails(vp, p))).ToList();
            currentRecheckedUnchanged.ForEach(p => p.Classification = ReportClassification.UnchangedOriginallyMarkedAsRecheckedRequired);

            var currentRecheckedChanged = currentProducts
                .Where(p => recheckedProducts.Any(vp => AreProductsEquivalentWithDifferingDetails(vp, p))).ToList();
            currentRecheckedChanged.ForEach(p => p.Classification = ReportClassification.ChangedOriginallyMarkedAsRecheckedRequired);
        }

        private void EvaluateMissingMeasures(List<IBIMImportProductAdapter> currentProducts)
        {
            Logger.LogDebug("HistoricalDataSetViewModel.EvaluateMissingMeasures");
            // A current product is new when it differs in name, unit or level from every
            // historical product. All returns true on an empty list, so with no historical
            // products every current product counts as new.
            var currentAdded = currentProducts
                .Where(p => productsOfSelBIMImportFile.All(vp => { if (IsProductDifferent(vp, p)) return true; else return false; })).ToList();
            currentAdded.ForEach(p => p.Classification = ReportClassification.NewKeyMeasures);

            // The mirror check marks historical products with no current counterpart as missing.
            // These are the objects shown in DisplayProducts.
            var currentMissing = productsOfSelBIMImportFile
                .Where(p => currentProducts.All(vp => { if (IsProductDifferent(vp, p)) return true; else return false; })).ToList();
            currentMissing.ForEach(p => p.Classification = ReportClassification.MissingKeyMeasures);
        }

        /// <summary>
        /// Prefer checking for unchanged products and mark them as Verified to discount these products
        /// </summary>
        /// <param name="currentProducts"></param>
        private void EvaluateUnchangedMeasures(List<IBIMImportProductAdapter> currentProducts)
        {
            Logger.LogDebug("HistoricalDataSetViewModel.EvaluateUnchangedMeasures");
            // Only historical products that are already Verified are compared in this step.
            List<IBIMImportProductAdapter> verifiedProducts = productsOfSelBIMImportFile
                .Where(p => p.Status == ReviewStatus.Verified).ToList();

            var currentUnchanged = currentProducts
                .Where(p => verifiedProducts.Any(vp => AreProductsEquivalentWithMatchingDetails(vp, p))).ToList();
            currentUnchanged.ForEach(p => p.Classification = ReportClassification.UnchangedComparedToOriginalReport);
            // Carries the Verified status over to each matching current product. Changed products
            // keep their own status.
            currentUnchanged.ForEach(p => p.Status = ReviewStatus.Verified);

            var currentChanged = currentProducts
                .Where(p => verifiedProducts.Any(vp => AreProductsEquivalentWithDifferingDetails(vp, p))).ToList();
            currentChanged.ForEach(p => p.Classification = ReportClassification.ChangedComparedToOriginalReport);
        }

        /// <returns>
        /// true if products A and B are different by name, unit or level
        /// </returns>
        private bool IsProductDifferent(IBIMImportProductAdapter productA, IBIMImportProductAdapter productB)
        {
            // Name, unit and level form the identity key. String inequality here is ordinal and
            // case-sensitive, so "Wall" and "wall" count as different products.
            Logger.LogDebug("HistoricalDataSetViewModel.IsProductDifferent");
            if (productA.Name != productB.Name) { return true; }
            if (productA.Unit != productB.Unit) { return true; }
            if (productA.Level != productB.Level) { return true; }
            return false;
        }

        #region Search Key Measures

        /// <summary>
        /// The expression-bodied getter builds a new RelayCommand on every read, and CanExecute
        /// always returns true.
        /// </summary>
        public ICommand SearchBIMImportProductsCommand => new RelayCommand(
                     param => SearchBIMImportProductsCommand_Execute(param),
                     param => SearchBIMImportProductsCommand_CanExecute(param)
                 );

        private bool SearchBIMImportProductsCommand_CanExecute(object obj)
        {
            return true;
        }

        private void SearchBIMImportProductsCommand_Execute(object obj)
        {
            Logger.LogDebug("HistoricalDataSetViewModel.SearchBIMImportProductsCommand_Execute");
            // Null or empty input goes to ResetSearch, which restores the list only for an empty
            // string.
            if (string.IsNullOrEmpty(this.SearchValue))
            {
                ResetSearch();
                return;
            }

            // Filtering always starts again from the full historical list, so a new search does
            // not narrow the previous result.
            DisplayProducts.Clear();
            productsOfSelBIMImportFile.ForEach(p => DisplayProducts.Add(p));

            if (DisplayProducts.Count > 0)
            {
                // Matching is a case-insensitive substring test using culture-sensitive ToLower.
                // For example, "wall" matches a product named "Exterior Wall" or one whose level
                // or unit contains "wall". A null Notes value is skipped.
                var searchValueLower = this.SearchValue.ToLower();
                var filteredProducts = DisplayProducts
                    .Where(p => p.Name.ToLower().Contains(searchValueLower) ||
                                p.Description.ToLower().Contains(searchValueLower) ||
                                p.Unit.ToLower().Contains(searchValueLower) ||
                                p.Level.ToLower().Contains(searchValueLower) ||
                                (p.Notes != null && p.Notes.ToLower().Contains(searchValueLower))).ToList();

                // The same bound collection is refilled rather than replaced with a new one.
                DisplayProducts.Clear();
                filteredProducts.ForEach(p => DisplayProducts.Add(p));
            }
        }

        #endregion
    }
}
