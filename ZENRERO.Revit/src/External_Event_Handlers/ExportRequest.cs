namespace ZENRERO.Revit.External_Event_Handlers
{
    /// <summary>
    /// The job the Export window asks ExportHandler to run on Revit's thread.
    /// </summary>
    public enum ExportRequest
    {
        RefreshAll,
        PreviewQtyReport,
        GenerateQtyReport,
        SendQtyReportToPipeline,
        LinkPipelineAsset
    }
}
