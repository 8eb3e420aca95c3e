

/*
 * Maps a stored version string to the version it upgrades to next, so repeated calls walk an
 * upgrade chain.
 */
namespace ZENRERO.Revit.Helpers
{
    internal static class UpgradeStructFilter
    {
        //Upgrade Functions

        public static string GetNextUpgrade(string currentVersion)
        {
            // For example, "2018.1" leads to "2019.3", then "2020.1", "2020.2", "2021.2" and
            // "2022.2". "2022.2" and any unlisted string give "unversioned", which ends the chain.
            switch (currentVersion)
            {
                case "2015.2": return "2015.3";
                case "2015.3": return "2015.4";
                case "2015.4": return "2017.1";
                case "2017.1": return "2019.3";
                case "2018": return "2019.3";
                case "2018.1": return "2019.3";
                case "2018.2": return "2019.3";
                case "2019.0": return "2019.3";
                case "2019.3": return "2020.1";
                case "2020.1": return "2020.2";
                case "2020.2": return "2021.2";
                case "2021.2": return "2022.2";
                default: return "unversioned";
            }
        }

        public static bool PerformUpgrade(string version)
        {
            return false;
        }
    }
}
