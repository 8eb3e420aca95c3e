using Autodesk.Revit.DB;
using System.Diagnostics;

namespace ZENRERO.Revit.Helpers
{
    /// <summary>
    /// Keeps calls that differ between framework or Revit versions in one place.
    /// </summary>
    public static class BackwardCompatibleFactory
    {
        /// <summary>
        /// Opens a file with the program the shell associates with it.
        /// </summary>
        public static void ProcessStart(string path)
        {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }

        /// <summary>
        /// An element id from its stored text; ids are 64-bit since Revit 2024.
        /// </summary>
        public static ElementId ConvertToElementId(string value)
        {
            return new ElementId(long.Parse(value));
        }
    }
}
