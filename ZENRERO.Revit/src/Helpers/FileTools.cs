/*
 * Makes a path relative to a base path through Uri, and returns the full path on any failure.
 */
using System;

namespace ZENRERO.Revit.Helpers
{
    public static class FileTools
    {
        public static string GetRelativePath(string fullPath, string basePath)
        {
            Logger.LogDebug($"FileTools.GetRelativePath");

            try
            {
                var pathUri = new Uri(basePath);
                var fullUri = new Uri(fullPath);

                var relativeUri = pathUri.MakeRelativeUri(fullUri);

                string relativePath = Uri.UnescapeDataString(relativeUri.ToString().Replace("/", @"\"));

                // For example, base C:\a\ and full C:\a\b\c.txt yield b\c.txt, which becomes
                // .\b\c.txt; a result that starts with ..\ is left as it is.
                if (relativePath.Substring(0, 1) != ".")
                    relativePath = @".\" + relativePath;

                return relativePath;
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return fullPath;
            }
        }
    }
}
