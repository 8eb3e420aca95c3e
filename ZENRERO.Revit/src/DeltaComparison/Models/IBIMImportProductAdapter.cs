using System.Collections.Generic;
using ZENRERO.Pipeline.SharedLib;
using ZENRERO.Revit.PipelineAPI.DataAccess;

namespace ZENRERO.Revit.DeltaComparison.Models
{
    /// <summary>
    /// One imported product as the delta comparison shows it: the product fields plus the review
    /// data (id, status, notes, classification) kept beside it.
    /// </summary>
    public interface IBIMImportProductAdapter
    {
        string? Name { get; set; }

        string? Description { get; set; }

        string? Level { get; set; }

        string? SKU { get; set; }

        string? Unit { get; set; }

        decimal Quantity { get; set; }

        string? Use { get; set; }

        string? Phase { get; set; }

        string? Style { get; set; }

        string? Manufacturer { get; set; }

        SharedBIMImportConfig Config { get; set; }

        SharedBIMImportOption Option { get; set; }

        List<SharedBIMImportParameter> Parameters { get; set; }

        List<SharedBIMImportProductElementIds> ElementIds { get; set; }

        string? Id { get; }

        ReviewStatus Status { get; set; }

        string? Notes { get; set; }

        ReportClassification Classification { get; set; }
    }
}
