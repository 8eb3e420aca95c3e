/*
 * Shows a preview of BIM imports and collects, across all previews, the options and products
 * reported as missing, each listed once. The constructor stores the previews and immediately calls
 * GetMissingItems, which fills MissingOptions and MissingProducts; the window then binds to
 * itself. The export command writes those two collections to a text file in a folder the user
 * picks, and OK closes the dialog with a true result.
 */
using ZENRERO.Pipeline.SharedLib;
using ZENRERO.Revit.External_Event_Handlers;
using ZENRERO.Revit.PipelineAPI;
using ZENRERO.Revit.Views.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// Interaction logic for PipelineImportPreview.xaml
    /// </summary>
    public partial class PipelineImportPreview : Window
    {
        public Document doc;
        public PipelineHouseMatFileHandler m_Handler;
        public ExternalEvent m_ExEvent;

        public static readonly DependencyProperty BIMImportPreviewsProperty = DependencyProperty.Register("BIMImportPreviews", typeof(ObservableCollection<SharedBIMImportPreview>), typeof(PipelineImportPreview));

        public ObservableCollection<SharedBIMImportPreview> BIMImportPreviews
        {
            get { return (ObservableCollection<SharedBIMImportPreview>)GetValue(BIMImportPreviewsProperty); }
            set { SetValue(BIMImportPreviewsProperty, value); }
        }

        public static readonly DependencyProperty MissingOptionsProperty = DependencyProperty.Register("MissingOptions", typeof(ObservableCollection<SharedBIMImportPreviewMissingOption>), typeof(PipelineImportPreview));

        public ObservableCollection<SharedBIMImportPreviewMissingOption> MissingOptions
        {
            get { return (ObservableCollection<SharedBIMImportPreviewMissingOption>)GetValue(MissingOptionsProperty); }
            set { SetValue(MissingOptionsProperty, value); }
        }

        public static readonly DependencyProperty MissingProductsProperty = DependencyProperty.Register("MissingProducts", typeof(ObservableCollection<SharedBIMImportPreviewMissingProduct>), typeof(PipelineImportPreview));

        public ObservableCollection<SharedBIMImportPreviewMissingProduct> MissingProducts
        {
            get { return (ObservableCollection<SharedBIMImportPreviewMissingProduct>)GetValue(MissingProductsProperty); }
            set { SetValue(MissingProductsProperty, value); }
        }

        public static readonly DependencyProperty SelMissingOptionProperty = DependencyProperty.Register("SelMissingOption", typeof(SharedBIMImportPreviewMissingOption), typeof(PipelineImportPreview));

        public SharedBIMImportPreviewMissingOption SelMissingOption
        {
            get { return (SharedBIMImportPreviewMissingOption)GetValue(SelMissingOptionProperty); }
            set { SetValue(SelMissingOptionProperty, value); }
        }

        public static readonly DependencyProperty SelMissingProductProperty = DependencyProperty.Register("SelMissingProduct", typeof(SharedBIMImportPreviewMissingProduct), typeof(PipelineImportPreview));

        public SharedBIMImportPreviewMissingProduct SelMissingProduct
        {
            get { return (SharedBIMImportPreviewMissingProduct)GetValue(SelMissingProductProperty); }
            set { SetValue(SelMissingProductProperty, value); }
        }

        /// <summary>
        /// Rebuilds MissingOptions and MissingProducts from BIMImportPreviews. It reads each
        /// preview's two lists, so neither may be null, and it assigns new collections rather than
        /// editing the existing ones.
        /// </summary>
        public void GetMissingItems()
        {
            Logger.LogDebug("PipelineImportPreview.GetMissingItems");

            List<SharedBIMImportPreviewMissingOption> tempOptions = new List<SharedBIMImportPreviewMissingOption>();
            List<SharedBIMImportPreviewMissingProduct> tempProducts = new List<SharedBIMImportPreviewMissingProduct>();

            foreach (SharedBIMImportPreview preview in this.BIMImportPreviews)
            {
                // A preview with no missing options contributes a placeholder whose name and code
                // are both "None". Because deduplication groups by code, all such placeholders
                // collapse into one "None" entry, and that entry stays even when other previews
                // report real options: previews with options [A1] and [] give A1 and None.
                if (preview.BIMImportPreviewMissingOptions.Count > 0)
                {
                    foreach (SharedBIMImportPreviewMissingOption option in preview.BIMImportPreviewMissingOptions)
                    {
                        tempOptions.Add(option);
                    }
                }
                else
                {
                    SharedBIMImportPreviewMissingOption tempOption = new SharedBIMImportPreviewMissingOption()
                    {
                        BIMImportOption_Name = "None",
                        BIMImportOption_Code = "None"
                    };

                    tempOptions.Add(tempOption);
                }

                // Products follow the same pattern; every placeholder is named "None", so after
                // grouping by name at most one placeholder product remains.
                if (preview.BIMImportPreviewMissingProducts.Count > 0)
                {
                    foreach (SharedBIMImportPreviewMissingProduct product in preview.BIMImportPreviewMissingProducts)
                    {
                        tempProducts.Add(product);
                    }
                }
                else
                {
                    SharedBIMImportPreviewMissingProduct tempProduct = new SharedBIMImportPreviewMissingProduct()
                    {
                        BIMImportProduct_Name = "None",
                        BIMImportProduct_Description = "None",
                        BIMImportProduct_Unit = "None"
                    };

                    tempProducts.Add(tempProduct);
                }
            }

            // Duplicates are removed and the first occurrence is kept. Options are grouped by
            // code, so options that share a name but differ in code each remain: for codes A1
            // then A2, both named "Wall", both A1 and A2 remain. Products are grouped by name.
            var uniqueOptions = tempOptions
                .GroupBy(x => x.BIMImportOption_Code)
                .Select(x => x.FirstOrDefault());

            // Groups come out in the order their keys first appear, so the lists follow the order
            // of the previews. Two products with the same name but a different description or unit
            // reduce to the first one.
            var uniqueProducts = tempProducts
                .GroupBy(x => x.BIMImportProduct_Name)
                .Select(x => x.FirstOrDefault());

            MissingOptions = new ObservableCollection<SharedBIMImportPreviewMissingOption>(uniqueOptions.ToList());
            MissingProducts = new ObservableCollection<SharedBIMImportPreviewMissingProduct>(uniqueProducts.ToList());
        }

        /// <summary>
        /// Asks for a folder and writes the current MissingOptions and MissingProducts there. If
        /// the user cancels or no folder is chosen, nothing is written and no message appears.
        /// </summary>
        public void CreateExportFile()
        {
            Logger.LogDebug("PipelineImportPreview.CreateExportFile");

            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult result = dlg.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK && !String.IsNullOrWhiteSpace(dlg.SelectedPath))
            {
                string reportPath = dlg.SelectedPath + "//PipelinePreviewExport.txt";

                // Any failure while creating or writing the file is logged and shown to the user
                // in a message box instead of being thrown to the caller.
                try
                {
                    // File.CreateText creates the file or overwrites an existing one of the same
                    // name, so each export replaces the previous report in that folder.
                    using (StreamWriter sw = File.CreateText(reportPath))
                    {
                        sw.WriteLine("Missing Options :");

                        // Only the option codes are written, including "None" when the placeholder
                        // is present. Products are written as name, comma and description, without
                        // the unit.
                        foreach (SharedBIMImportPreviewMissingOption option in this.MissingOptions)
                        {
                            sw.WriteLine(option.BIMImportOption_Code);
                        }

                        sw.WriteLine();
                        sw.WriteLine();
                        sw.WriteLine("Missing Key Measures :");

                        foreach (SharedBIMImportPreviewMissingProduct product in this.MissingProducts)
                        {
                            sw.WriteLine(product.BIMImportProduct_Name + ", " +product.BIMImportProduct_Description);
                        }

                        sw.Close();
                    }

                    MessageBox.Show("Export file successfully generated.", "Attention", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Unable to generate export.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                    Logger.LogError("CreateExportFile", ex);
                }
            }
        }

        #region OkCommand

        public ICommand OkCommand
        {
            get { return new RelayCommand(OkCommand_Execute, OkCommand_CanExecute); }
        }

        private bool OkCommand_CanExecute(object obj)
        {
            return true;
        }

        private void OkCommand_Execute(object obj)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns true to the
            // caller.
            this.DialogResult = true;
        }

        #endregion // OkCommand

        #region ExportMissingItemsCommand

        public ICommand ExportMissingItemsCommand
        {
            get { return new RelayCommand(ExportMissingItemsCommand_Execute, ExportMissingItemsCommand_CanExecute); }
        }

        /// <summary>
        /// Export is always enabled, even when both lists hold only the "None" placeholders.
        /// </summary>
        private bool ExportMissingItemsCommand_CanExecute(object obj)
        {
            return true;
        }

        private void ExportMissingItemsCommand_Execute(object obj)
        {
            Logger.LogDebug("PipelineImportPreview.ExportMissingItemsCommand_Execute");

            CreateExportFile();
        }

        #endregion // ExportMissingItemsCommand

        public PipelineImportPreview(ObservableCollection<SharedBIMImportPreview> _BIMImports)
        {
            InitializeComponent();

            // BIMImportPreviews must be set before GetMissingItems runs, since that method
            // iterates it; a null argument would make that loop throw.
            BIMImportPreviews = _BIMImports;

            GetMissingItems();

            // Bindings in the XAML resolve against the window itself, so they reach the dependency
            // properties declared here.
            DataContext = this;
        }
    }
}
