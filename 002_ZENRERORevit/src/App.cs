using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LotSpec.Common;
using LotSpec.Logging;
using System;
using System.Data;
using System.IO;
using System.Windows.Interop;
using ZENRERO.Revit.DataIsolation;
using ZENRERO.Revit.External_Event_Handlers;

namespace ZENRERO.Revit
{
    /// <summary>
    /// The add-in as Revit loads it. It holds the tables the scanner fills, the modeless windows and
    /// the Condition Browser page.
    /// </summary>
    public class App : IExternalApplication
    {
        public static App thisApp;
        public static Views.ConditionBrowser dpConditionBrowser;

        public bool IsActive;

        public DataTable dtComponents;
        public DataTable dtActiveConditions;
        public DataTable dtScanningOptions;
        public DataTable dtLevelAlias;

        public Views.Export vExport;
        public Views.DeltaComparison vDeltaComparison;
        public Views.PipelineHouseMaterialFileManagement vPipelineHouseMaterialFileManagement;

        public App()
        {
            thisApp = this;
            Logging.Start();
            LotSpecXml.lotSpecXmlStateService = new LotSpecXmlStateService();
        }

        public Result OnStartup(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        /// <summary>
        /// Opens the export window, or brings the open one forward.
        /// </summary>
        public void ShowExport(UIApplication uiapp)
        {
            Logger.LogDebug("App.ShowExport");
            if (vExport != null)
            {
                vExport.Activate();
                return;
            }

            Document doc = uiapp.ActiveUIDocument.Document;
            ExportHandler handler = new ExportHandler();
            vExport = new Views.Export(doc) { m_Handler = handler, m_ExEvent = ExternalEvent.Create(handler) };
            handler.vExport = vExport;
            new WindowInteropHelper(vExport).Owner = uiapp.MainWindowHandle;
            vExport.Show();
            // Setting the path refreshes the window through its handler.
            vExport.DocPath = doc.PathName;
        }

        /// <summary>
        /// Starts the log that Logger writes through.
        /// </summary>
        public static class Logging
        {
            public static void Start()
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZENRERO.Revit");
                Directory.CreateDirectory(folder);
                LogService.Start(Path.Combine(folder, "ZENRERO.Revit.log"));
            }
        }
    }
}
