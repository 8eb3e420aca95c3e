/*
 * Opens the solved option set model for a master document and option set code, and shows it in a
 * modal preview window owned by the delta comparison window. Initialize stores the four inputs in
 * fields and has to run before Execute, which Revit calls when the external event is raised.
 * Execute throws if any input is still unset.
 */
using System;
using System.IO;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ZENRERO.Revit.LotSpecCommon;
using ZENRERO.Revit.DeltaComparison.Models;

namespace ZENRERO.Revit.DeltaComparison
{
    public class PreviewControlHandler : IExternalEventHandler
    {
        private Document masterDocument;
        private string optSetCode;
        private IBIMImportProductAdapter product;
        private Views.DeltaComparison deltaComparison;

        public void Execute(UIApplication app)
        {
            Logger.LogInfo("PreviewControlHandler");
            if (masterDocument == null || string.IsNullOrEmpty(optSetCode) || product == null || deltaComparison == null)
                throw new ArgumentNullException("One or more required parameters are not initialized.");

            try
            {
                var optSetDocument = LotSpecCommon.LotSpecCommon.GetSolvedOptionSetDocument(app.Application, masterDocument, optSetCode);

                // A null result means the solved option set model could not be located, so the
                // user is asked to retry and no preview is shown.
                if (optSetDocument == null)
                {
                    MessageBox.Show("The solved option set model is not found. Please retry.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var vm = new ViewModels.PreviewSolvedOptionSetViewModel(product);
                var previewControlServices = new PreviewControlServices(optSetDocument);
                var previewSolvedOptionSet = new Views.PreviewSolvedOptionSet(previewControlServices, vm);
                previewSolvedOptionSet.Owner = deltaComparison;
                // ShowDialog blocks until the preview closes, so the option set document stays
                // open for the whole preview and is disposed only afterwards. If any step above
                // throws, the Dispose call is not reached.
                previewSolvedOptionSet.ShowDialog();
                optSetDocument.Dispose();
            }
            catch (Exception ex)
            {
                // Missing files or folders are logged as warnings and shown with their own
                // message. Any other exception is logged as an error and reported through the
                // generic error dialog.
                if (ex is FileNotFoundException || ex is DirectoryNotFoundException)
                {
                    Logger.LogWarning(ex);
                    MessageBox.Show(ex.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                Logger.LogError("PreviewControlHandler", ex);
                Logger.messageLogProvider.ShowErrorDialogWhenUnhandledExceptionWithErrorLevel("showing Preview Solved Option Set");
            }
        }

        public string GetName()
        {
            return null;
        }

        public void Initialize(Autodesk.Revit.DB.Document masterDocument, string optSetCode, IBIMImportProductAdapter product, Views.DeltaComparison deltaComparison)
        {
            this.masterDocument = masterDocument;
            this.optSetCode = optSetCode;
            this.product = product;
            this.deltaComparison = deltaComparison;
        }
    }
}
