using ZENRERO.Revit.PipelineAPI.DataAccess;

namespace ZENRERO.Revit.DeltaComparison.Models
{
    /// <summary>
    /// The review row of one product of one import: the ids it is stored under, its status and
    /// notes.
    /// </summary>
    public interface IBIMImportReview
    {
        string? BIMImport_Id { get; }

        string? BIMImportProduct_Id { get; }

        ReviewStatus Status { get; set; }

        string? Notes { get; set; }
    }
}
