namespace ZENRERO.Revit.External_Event_Handlers
{
    /// <summary>
    /// The job the DeltaComparison window asks DeltaComparisonHandler to run on Revit's thread.
    /// </summary>
    public enum DeltaComparisonRequest
    {
        SelectElements,
        IsolateElements,
        ResetIsolate,
        InitiateComparison,
        RefreshBIMImportFiles,
        RefreshComparisonGroups,
        DeleteImportFiles,
        RefreshAll,
        GetComparisonFile,
        ExportFiles
    }
}
