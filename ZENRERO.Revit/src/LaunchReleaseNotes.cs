/*
 * Command that reads the release notes HTML embedded in the add-in assembly and shows it in a
 * modal window titled with the App assembly version.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.IO;

namespace ZENRERO.Revit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [Transaction(TransactionMode.Manual)]
    public class LaunchReleaseNotes : IExternalCommand
    {
        /// <summary>
        /// Shows the release notes that ship inside the add-in; available with no document open.
        /// </summary>
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            try
            {
                Logger.LogEvent("Pipeline Connect - Release Notes");
                // Version.ToString puts all four parts of the App assembly's version into the
                // title.
                string title = "Pipeline Connect " + typeof(App).Assembly.GetName().Version + " - Release Notes";
                new Views.ReleaseNotes(title, GetReleaseNotes()).ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.HandleAndLogCriticalException("Unhandled exception in LaunchReleaseNotes", ex);
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// The HTML of the embedded resource ZENRERO.Revit.ReleaseNotes.html (data/ReleaseNotes.html).
        /// </summary>
        public static string GetReleaseNotes()
        {
            // The resource name must match the manifest name exactly; if it is absent, the stream
            // is null, the StreamReader constructor throws, and Execute logs the failure and
            // returns Failed.
            using (Stream stream = typeof(LaunchReleaseNotes).Assembly.GetManifestResourceStream("ZENRERO.Revit.ReleaseNotes.html"))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
