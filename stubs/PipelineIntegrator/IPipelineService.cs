// Stands in for the Pipeline client library (PipelineIntegrator): the calls the add-in makes to a Pipeline site.
using System.Collections.ObjectModel;
using ZENRERO.Pipeline.SharedLib;

namespace PipelineIntegrator
{
    public interface IPipelineService
    {
        string GetResourceClientManagerSignature(string sitePath, string user, string pass);

        ObservableCollection<SharedComparisonGroup> GetHouseComparisonGroupsFromPipeline(string sitePath, string signature, string houseId);

        ObservableCollection<SharedBIMImportFile> GetBIMImportFiles(string sitePath, string signature, string houseId);

        SharedBIMImportPreview GetBIMImportPreview(string sitePath, string signature, string importId);

        string GetDeltaAsBuiltMaximumLevelComparison(string sitePath, string signature);

        void DeleteComparisonGroup(string sitePath, string signature, string houseId, string compGroupId);

        bool DeleteBIMImportById(string sitePath, string signature, string BIMImportId);

        bool SendProductsToPipeline(string sitePath, string signature, SharedBIMImport import);

        string SetHouseComparisonGroupToPipeline(string sitePath, string signature, string houseId, SharedComparisonGroup group);

        string InitiateComparisonInPipeline(string sitePath, string signature, SharedBIMImportCalculateComparisonData data);

        ObservableCollection<SharedHouse> GetAllHousesFromPipeline(string sitePath, string signature);

        ObservableCollection<SharedStructuralHouseOption> GetStructuralHouseOptions(string sitePath, string signature, string houseId);

        ObservableCollection<SharedJob> GetAllActiveJobsFromPipeline(string sitePath, string signature, string user);

        string GetVersion(string sitePath, string signature);
    }
}
