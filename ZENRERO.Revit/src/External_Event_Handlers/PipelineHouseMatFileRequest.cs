namespace ZENRERO.Revit.External_Event_Handlers
{
    /// <summary>
    /// The job the house material file window asks PipelineHouseMatFileHandler to run on Revit's thread.
    /// </summary>
    public enum PipelineHouseMatFileRequest
    {
        SelectElements,
        IsolateElements,
        ResetIsolate
    }
}
