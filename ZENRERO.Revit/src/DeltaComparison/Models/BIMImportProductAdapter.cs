/*
 * Wraps a SharedBIMImportProduct so its product fields can be read and written through
 * IBIMImportProductAdapter, and adds review data of its own: ids, status, notes and
 * classification. Product properties pass straight through to the wrapped object and raise no
 * notifications. Review properties store their values locally and raise PropertyChanged through
 * ObjectBase. SetBIMImportProductProperties records the import and product ids, then loads the id,
 * status and notes of a stored review row when BIMImportReviewManager finds one.
 */
using System.Collections.Generic;
using ZENRERO.Pipeline.SharedLib;
using ZENRERO.Revit.PipelineAPI.DataAccess;
using System;
using System.Data;

namespace ZENRERO.Revit.DeltaComparison.Models
{
    public class BIMImportProductAdapter : ObjectBase, IBIMImportProductAdapter, IBIMImportReview
    {
        /// <summary>
        /// Every pass-through property reads and writes this object, so edits made through the
        /// adapter land on the wrapped product itself.
        /// </summary>
        private readonly SharedBIMImportProduct _product;

        // Existing BIMImportReview-specific fields
        private string? id = null;
        private string? bIMImportProduct_Id = null;
        private string? bIMImport_Id = null;
        /// <summary>
        /// A new adapter reports NeedReviews until a stored review row supplies a status.
        /// </summary>
        private ReviewStatus _status = ReviewStatus.NeedReviews;
        private string? _notes;

        /// <summary>
        /// No code here reads Classification from the stored row, so it stays NotCategorized until
        /// a caller sets it.
        /// </summary>
        private ReportClassification _reportClassification = ReportClassification.NotCategorized;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="product">The original SharedBIMImportProduct object to wrap</param>
        public BIMImportProductAdapter(SharedBIMImportProduct product)
        {
            // The product is not checked; a null product makes every pass-through property throw
            // NullReferenceException when it is accessed.
            _product = product;
        }

        // Implementation of IBIMImportProductAdapter properties - delegating to the wrapped object
        public string? Name
        {
            // These pass-through setters raise no PropertyChanged, so bound views do not refresh
            // when product fields change.
            get => _product.Name;
            set => _product.Name = value;
        }

        public string? Description
        {
            get => _product.Description;
            set => _product.Description = value;
        }

        public string? Level
        {
            get => _product.Level;
            set => _product.Level = value;
        }

        public string? SKU
        {
            get => _product.SKU;
            set => _product.SKU = value;
        }

        public string? Unit
        {
            get => _product.Unit;
            set => _product.Unit = value;
        }

        public decimal Quantity
        {
            get => _product.Quantity;
            set => _product.Quantity = value;
        }

        public string? Use
        {
            get => _product.Use;
            set => _product.Use = value;
        }

        public string? Phase
        {
            get => _product.Phase;
            set => _product.Phase = value;
        }

        public string? Style
        {
            get => _product.Style;
            set => _product.Style = value;
        }

        public string? Manufacturer
        {
            get => _product.Manufacturer;
            set => _product.Manufacturer = value;
        }

        public SharedBIMImportConfig Config
        {
            get => _product.Config;
            set => _product.Config = value;
        }

        public SharedBIMImportOption Option
        {
            get => _product.Option;
            set => _product.Option = value;
        }

        public List<SharedBIMImportParameter> Parameters
        {
            get => _product.Parameters;
            set => _product.Parameters = value;
        }

        public List<SharedBIMImportProductElementIds> ElementIds
        {
            get => _product.ElementIds;
            set => _product.ElementIds = value;
        }

        // BIMImportReview-specific properties
        public string? Id
        {
            get => id;
            // Private setter: only SetBIMImportProductProperties assigns Id, from the stored
            // review row.
            private set
            {
                id = value;
                RaisePropertyChanged("Id");
            }
        }

        public string? BIMImportProduct_Id
        {
            // Holds the string form of the int passed to SetBIMImportProductProperties, for
            // example "42" for 42.
            get => bIMImportProduct_Id;
            private set
            {
                bIMImportProduct_Id = value;
                RaisePropertyChanged("BIMImportProduct_Id");
            }
        }

        public string? BIMImport_Id
        {
            get => bIMImport_Id;
            private set
            {
                bIMImport_Id = value;
                RaisePropertyChanged("BIMImport_Id");
            }
        }

        public ReviewStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        public string? Notes
        {
            get { return _notes; }
            set
            {
                _notes = value;
                RaisePropertyChanged("Notes");
            }
        }

        public ReportClassification Classification
        {
            get => _reportClassification;
            set
            {
                _reportClassification = value;
                RaisePropertyChanged("Classification");
            }
        }
        /// <summary>
        /// Sets product_id and bimimport_id for this taskreview
        /// </summary>
        /// <param name="BIMImport_Id"></param>
        /// <param name="BIMImportProduct_Id"></param>
        public void SetBIMImportProductProperties(int BIMImport_Id, int BIMImportProduct_Id)
        {
            // The parameter names shadow the properties, so this. is needed to reach the
            // properties. Both ids are stored even when no review row is found.
            this.BIMImport_Id = BIMImport_Id.ToString();
            this.BIMImportProduct_Id = BIMImportProduct_Id.ToString();

            // The lookup uses the int parameters, not the string properties just set.
            DataRow taskReview = BIMImportReviewManager.GetByImportIdAndProductId(BIMImport_Id, BIMImportProduct_Id);

            // With no row, Id, Notes and Status keep their current values; on a fresh adapter
            // Status stays NeedReviews.
            if (taskReview != null)
            {
                // Convert.ToString turns a DBNull column into an empty string, while
                // Convert.ToInt32 on a DBNull status throws InvalidCastException.
                string _Id = Convert.ToString(taskReview["BIMImportReview_Id"]);
                int _Status = Convert.ToInt32(taskReview["BIMImportReview_Status"]);
                string _Notes = Convert.ToString(taskReview["BIMImportReview_Notes"]);
                this.Id = _Id;
                // The enum cast does not validate. A stored integer with no ReviewStatus member is
                // kept as is, and BIMImportProductAdapterComparer then sorts it after all known
                // statuses.
                this.Status = (ReviewStatus)_Status;
                this.Notes = _Notes;
            }
        }
    }
}
