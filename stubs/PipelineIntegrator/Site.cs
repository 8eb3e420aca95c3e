// Stands in for the Pipeline server's data: the content of one site file (see SITE-FORMAT.md).
using System.Collections.Generic;
using ZENRERO.Pipeline.SharedLib;

namespace PipelineIntegrator
{
    public class Site
    {
        public string Version = "";

        public int MaximumLevelComparison;

        public List<SiteUser> Users = new List<SiteUser>();

        public List<SharedHouse> Houses = new List<SharedHouse>();

        public List<SharedJob> Jobs = new List<SharedJob>();

        // Keyed by house id.
        public Dictionary<string, List<SharedStructuralHouseOption>> StructuralHouseOptions = new Dictionary<string, List<SharedStructuralHouseOption>>();

        // Linked to a house by Houses_Id; ImportComparisonGroups_CompareTo is the parent id, "0" at the top.
        public List<SharedComparisonGroup> ComparisonGroups = new List<SharedComparisonGroup>();

        // Product names the site knows; an import preview lists the others as missing.
        public List<string> Products = new List<string>();

        // Linked to an asset by BIMImport.AssetId (a house id or a job id, after AssetType).
        public List<SharedBIMImportFile> Imports = new List<SharedBIMImportFile>();

        public List<SiteComparison> Comparisons = new List<SiteComparison>();
    }

    public class SiteUser
    {
        public string Name;

        public string Password;

        // Handed out at sign-in; every later call carries it.
        public string Signature;
    }

    public class SiteComparison
    {
        public int Id;

        public string Date;

        public SharedBIMImportCalculateComparisonData Data;
    }
}
