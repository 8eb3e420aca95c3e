namespace ZENRERO.Revit
{
    /// <summary>
    /// Field names of the Pipeline entities on Project Information (MySchemas), for use in
    /// nameof(...) and as the names themselves.
    /// </summary>
    public static class ProjectInfoSchema
    {
        public const string PipelineMultiHouses = "PipelineMultiHouses";
        public const string PipelineAssetType = "PipelineAssetType";
        public const string PipelineAssetID = "PipelineAssetID";
        public const string PipelineAssetCode = "PipelineAssetCode";
        public const string PipelineAssetName = "PipelineAssetName";
        public const string LotSpecOptSetCode = "LotSpecOptSetCode";
    }
}
