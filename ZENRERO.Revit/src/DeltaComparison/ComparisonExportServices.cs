using ZENRERO.Revit.DeltaComparison.Models;
using ZENRERO.Revit.External_Event_Handlers;
using ZENRERO.Revit.PipelineAPI;
using ZENRERO.Revit.PipelineAPI.DataAccess;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZENRERO.Revit.DeltaComparison;

public class ComparisonExportServices
{
    /// <summary>
    /// Groups pending imports by the code of their first config and keeps the newest by ImportDate.
    /// Throws if an import has no configs.
    /// </summary>
    public static IList<BIMImportFileModel> GetRecheckRequiredBIMImports()
    {
        Logger.LogDebug("ComparisonExportServices.GetRecheckRequiredBIMImports");
        int limit = 0;
        var pendingImports = DeltaComparisonHandler.GetPendingBimImports(limit, "Not Set", "Not Set", -1);

        // Group by the option set code of the import
        var modelsGroupedByCode = pendingImports.GroupBy(model => model.ImportFile.BIMImport.Configs[0].Code);

        // OrderByDescending date
        var latestModels = modelsGroupedByCode.Select(group => group
                .OrderByDescending(model => DateTime.Parse(model.ImportFile.ImportDate))
                .First()).ToList();
        //get the products for each of the latest models
        latestModels.ForEach(model => DeltaComparisonHandler.GetBIMImportFileProducts(model));
        // Keeps only the newest import of each option set whose products include at least one
        // RecheckRequired product. Imports whose product lookup left WrappedProducts null are
        // dropped.
        return latestModels
            .Where(import => import.WrappedProducts != null && import.WrappedProducts.Exists(product => product.Status == ReviewStatus.RecheckRequired)).ToList();
    }

    public string GetFullNameOfComparisonExportFile(BIMImportFileModel bifm, bool useOptSetCode, bool useOptSetName, string? path)
    {
        Logger.LogDebug("ComparisonExportServices.GetFullNameOfComparisonExportFile");
        // Only the first config names the file, matching the grouping in
        // GetRecheckRequiredBIMImports.
        string? oset_code = bifm.ImportFile.BIMImport.Configs[0].Code;
        string? oset_name = bifm.ImportFile.BIMImport.Configs[0].Name;
        string subfileName = GetFileNameBasedOnFileNamingOption(oset_code, oset_name, useOptSetCode, useOptSetName);
        string fileName = subfileName + " - Processed.xlsx";
        return GetFullNameOfComparisonExportFile(path, fileName, subfileName);
    }

    /// <summary>
    /// Retrieves a filename based on the specified option set attributes
    /// </summary>
    public string GetFileNameBasedOnFileNamingOption(string optSetCode, string optSetName, bool useOptSetCode, bool useOptSetName)
    {
        Logger.LogDebug("ComparisonExportServices.GetFileNameBasedOnFileNamingOption");
        string fileName;
        // With neither option set, this falls back to the code, so the name is never built from
        // nothing when a code exists. When both are set, a null code or name shows as an empty
        // side of the hyphen.
        if (useOptSetCode & useOptSetName)
            fileName = $"{optSetCode}-{optSetName}";
        else if (useOptSetCode)
            fileName = optSetCode??"";
        else if (useOptSetName)
            fileName = optSetName??"";
        else
            fileName = optSetCode??"";

        return fileName;
    }

    /// <summary>
    /// Retrieves the full name of the comparison export file.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="subFileName">Name of the sub file.</param>
    /// <returns></returns>
    public string GetFullNameOfComparisonExportFile(string? path, string fileName, string subFileName)
    {
        Logger.LogDebug("ComparisonExportServices.GetFullNameOfComparisonExportFile");
        // Assumes a non-null path, and Path.Combine throws on null.
        string fullFileName = Path.Combine(path!, fileName);
        // Check if the full path exceeds the maximum allowed length (250 characters)..
        if (fullFileName.Length > 250)
        {
            string prefix = string.Empty;
            string suffix = string.Empty;
            // Splits on subFileName to recover the text around it. If subFileName is empty or
            // occurs more than once, the split does not give two parts, prefix and suffix stay
            // empty, and the rebuilt name holds only the trimmed subFileName.
            var splitFileName = fileName.Split(new[] { subFileName }, StringSplitOptions.None);
            if (splitFileName.Length == 2)
            {
                prefix = splitFileName[0];
                suffix = splitFileName[1];
            }
            // Calculate the excess length and trim the filename accordingly.
            int excessLength = fullFileName.Length - 250;
            // Cuts from the end of subFileName only, so prefix and suffix such as " -
            // Processed.xlsx" survive. Example: a 260-character full path has excess 10, so a
            // 40-character subFileName keeps 30. If the excess is larger than subFileName, it
            // becomes empty and the path can stay over 250.
            subFileName = subFileName.Substring(0, Math.Max(0, subFileName.Length - excessLength));
            // Concatenate the shortened filename with the extension.
            fileName = prefix + subFileName + suffix;
            fullFileName = Path.Combine(path!, fileName); // Combine the path with the adjusted filename.
        }
        return fullFileName;

    }
}
