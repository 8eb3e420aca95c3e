using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LotSpec.Common;
using LotSpec.Logging;
using System;
using System.Data;
using System.IO;
using System.Windows.Interop;
using ZENRERO.Revit.DataIsolation;
using ZENRERO.Revit.DeltaComparison;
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

        /// <summary>
        /// Builds the ribbon panel, then registers the Condition Browser pane; the add-in counts as
        /// active only once both are done.
        /// </summary>
        public Result OnStartup(UIControlledApplication application)
        {
            try
            {
                CreateRibbon(application);
                RegisterConditionBrowser(application);
                IsActive = true;
            }
            catch (Exception ex)
            {
                // Revit reports a failed start itself, so this is only logged.
                Logger.LogCritical("App.OnStartup", ex);
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        /// <summary>
        /// One panel with a push button per command. Revit finds each command and availability
        /// class by name in this assembly.
        /// </summary>
        private static void CreateRibbon(UIControlledApplication application)
        {
            RibbonPanel panel = application.CreateRibbonPanel("Pipeline Connect");
            AddButton(panel, "Export", "Export", nameof(LaunchExport), nameof(XrayIsActiveAvailability));
            AddButton(panel, "ConditionBrowser", "Condition Browser", nameof(LaunchConditions), nameof(XrayIsActiveAvailability));
            AddButton(panel, "Settings", "Settings", nameof(LaunchSettings), nameof(XrayIsActiveAvailability));
            AddButton(panel, "PipelineConnect", "Pipeline Connect", nameof(LaunchPipelineConnect), nameof(XrayIsActiveAvailability));
            AddButton(panel, "MultiHouseSetup", "Multi House Setup", nameof(LaunchPipelineMultiHouseSetup), nameof(XrayIsActiveAvailability));
            AddButton(panel, "ComparisonGroupSetup", "Comparison Group Setup", nameof(LaunchLocalComparisonGroupSetup), nameof(XrayIsActiveAvailability));
            AddButton(panel, "PipelineComparisonGroups", "Pipeline Comparison Groups", nameof(LaunchPipelineComparisonGroupSetup), nameof(IsPipelineHouseAvailability));
            AddButton(panel, "DeltaComparison", "Delta Comparison", nameof(LaunchDeltaComparison), nameof(XrayIsActiveAvailability));
            AddButton(panel, "HouseMaterialFiles", "House Material Files", nameof(LaunchPipelineHouseMaterialFileManagement), nameof(IsPipelineHouseAvailability));
            AddButton(panel, "ReleaseNotes", "Release Notes", nameof(LaunchReleaseNotes), nameof(IsAlwaysAvailable));
            AddButton(panel, "LotSpecViewer", "LotSpec Viewer", nameof(LaunchTEMPLotSpecViewer), nameof(XrayIsActiveAvailability));
        }

        private static void AddButton(RibbonPanel panel, string name, string text, string command, string availability)
        {
            PushButtonData data = new PushButtonData(name, text, typeof(App).Assembly.Location, "ZENRERO.Revit." + command)
            {
                AvailabilityClassName = "ZENRERO.Revit." + availability
            };
            panel.AddItem(data);
        }

        /// <summary>
        /// The Condition Browser page, its handler and event, under the id LaunchConditions shows.
        /// </summary>
        private static void RegisterConditionBrowser(UIControlledApplication application)
        {
            ConditionBrowserHandler handler = new ConditionBrowserHandler();
            dpConditionBrowser = new Views.ConditionBrowser { m_Handler = handler, m_ExEvent = ExternalEvent.Create(handler) };
            DockablePaneId cbId = new DockablePaneId(new Guid("{23170DBA-ED61-4192-81DD-37BF9F3B30CE}"));
            application.RegisterDockablePane(cbId, "Condition Browser", dpConditionBrowser);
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
        /// Opens the delta comparison window, or brings the open one forward. Both handlers and
        /// events are set before DocPath, whose change loads the window through them.
        /// </summary>
        public void ShowDeltaComparison(UIApplication uiapp)
        {
            Logger.LogDebug("App.ShowDeltaComparison");
            if (vDeltaComparison != null)
            {
                vDeltaComparison.Activate();
                return;
            }

            Document doc = uiapp.ActiveUIDocument.Document;
            // Pipeline counts only when it answers; the window then also needs a linked asset.
            bool isPipelineEnabled = PipelineAPI.Pipeline.AuthenticatePipeline() == "successful";
            bool isLotSpecEnabled = !string.IsNullOrWhiteSpace(doc.PathName)
                && File.Exists(Path.Combine(LotSpecCommon.LotSpecCommon.GetRootPathWhenCloudModel(doc), "lotspec.xml"));
            DeltaComparisonHandler handler = new DeltaComparisonHandler();
            PreviewControlHandler previewHandler = new PreviewControlHandler();
            vDeltaComparison = new Views.DeltaComparison(doc, isPipelineEnabled, isLotSpecEnabled)
            {
                m_Handler = handler,
                m_ExEvent = ExternalEvent.Create(handler),
                m_PreviewControlHandler = previewHandler,
                m_PreviewControlExEvent = ExternalEvent.Create(previewHandler)
            };
            handler.vDeltaComparison = vDeltaComparison;
            new WindowInteropHelper(vDeltaComparison).Owner = uiapp.MainWindowHandle;
            vDeltaComparison.Show();
            vDeltaComparison.DocPath = doc.PathName;
        }

        /// <summary>
        /// Opens the house material file window, or brings the open one forward. It starts with the
        /// pending files; its Refresh asks before fetching the uploaded ones from Pipeline.
        /// </summary>
        public void ShowPipelineHouseMaterialFileManagement(UIApplication uiapp)
        {
            Logger.LogDebug("App.ShowPipelineHouseMaterialFileManagement");
            if (vPipelineHouseMaterialFileManagement != null)
            {
                vPipelineHouseMaterialFileManagement.Activate();
                return;
            }

            Document doc = uiapp.ActiveUIDocument.Document;
            PipelineHouseMatFileHandler handler = new PipelineHouseMatFileHandler();
            vPipelineHouseMaterialFileManagement = new Views.PipelineHouseMaterialFileManagement(doc, false) { m_Handler = handler, m_ExEvent = ExternalEvent.Create(handler) };
            handler.vPipelineHouseMaterialFileManagement = vPipelineHouseMaterialFileManagement;
            new WindowInteropHelper(vPipelineHouseMaterialFileManagement).Owner = uiapp.MainWindowHandle;
            vPipelineHouseMaterialFileManagement.Show();
            vPipelineHouseMaterialFileManagement.DocPath = doc.PathName;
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
