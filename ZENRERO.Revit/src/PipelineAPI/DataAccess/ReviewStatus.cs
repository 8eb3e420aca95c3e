using System.ComponentModel;

namespace ZENRERO.Revit.PipelineAPI.DataAccess
{
    /// <summary>
    /// Review state of one imported product. The number is what BIMImportReview_Status stores, so
    /// the values are fixed and must never be reordered. The descriptions are the texts of the
    /// status filter check boxes in the DeltaComparison window.
    /// </summary>
    public enum ReviewStatus
    {
        [Description("Needs Review")]
        NeedReviews = 0,

        [Description("Verified")]
        Verified = 1,

        [Description("Recheck Required")]
        RecheckRequired = 2
    }
}
