/*
 * Looks up one configuration value by key from the ConfigSettings table and returns the string
 * that the data helper reads back.
 */
using ZENRERO.Revit.DataAccess.Tools;


namespace ZENRERO.Revit.Helpers
{
    internal static class MyApplication
    {
        internal static string getSetting(string setting)
        {
            Logger.LogDebug("MyApplication.getSetting");

            // Single quotes are doubled so an apostrophe in the key stays inside the SQL literal,
            // and a null key is queried as an empty key.
            string strConfigSettingQuery = "SELECT ConfigSettings_Value FROM ConfigSettings WHERE ConfigSettings_Key = '" + (setting ?? string.Empty).Replace("'", "''") + "'";

            return EasyData.FillString(strConfigSettingQuery).Item1;
        }
    }
}
