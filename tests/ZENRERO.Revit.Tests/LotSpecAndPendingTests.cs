/*
 * Tests the LotSpec facade against a small lotspec.xml and the local pending-upload database
 * against BIM imports written to it. The public static helpers are also used by PipelineTests.
 * They keep state in Properties.Settings.Default, which every test shares. NewPendingDatabase must
 * run before WritePendingImport or any manager call, because it points BatchUploadDBDirectory at
 * the new file that the managers read and write. WritePendingImport sets QtySrc before it writes.
 * Each helper works in a new folder from TestEnvironment.NewFolder, so tests do not see each
 * other's files.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using LotSpec.Common.Models;
using Xunit;
using ZENRERO.Pipeline.SharedLib;
using ZENRERO.Revit.API.Models;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.DeltaComparison.Models;
using ZENRERO.Revit.External_Event_Handlers;
using ZENRERO.Revit.PipelineAPI.DataAccess;
using ZENRERO.Revit.ScanningEngine;
using Facade = ZENRERO.Revit.LotSpecCommon.LotSpecCommon;

namespace ZENRERO.Revit.Tests
{
    /// <summary>
    /// Option sets read from a lotspec.xml, and BIM imports kept in the pending-upload database.
    /// </summary>
    public class LotSpecAndPendingTests
    {
        /// <summary>
        /// Two option groups: Elevation needs exactly one selection and ELEV-A is its default,
        /// while Extras allows several. The four option sets follow in this order, and tests index
        /// into it: sets[3] is B-PAT here, and after the blank set that PipelineTests inserts,
        /// A-PAT is at index 3 and B-PAT at index 4.
        /// </summary>
        public const string LotSpecXml = @"<LotSpec>
  <OptGroup Name=""Elevation"" RequireSel=""true"" MultiSel=""false"">
    <OptSel Code=""ELEV-A"" Name=""Elevation A"" IsDefault=""true""/>
    <OptSel Code=""ELEV-B"" Name=""Elevation B""/>
  </OptGroup>
  <OptGroup Name=""Extras"" RequireSel=""false"" MultiSel=""true"">
    <OptSel Code=""PAT"" Name=""Patio""/>
  </OptGroup>
  <OptSet Code=""A"" Name=""Elevation A""><Sel Code=""ELEV-A""/></OptSet>
  <OptSet Code=""B"" Name=""Elevation B""><Sel Code=""ELEV-B""/></OptSet>
  <OptSet Code=""A-PAT"" Name=""Elevation A with patio""><Sel Code=""ELEV-A""/><Sel Code=""PAT""/></OptSet>
  <OptSet Code=""B-PAT"" Name=""Elevation B with patio""><Sel Code=""ELEV-B""/><Sel Code=""PAT""/></OptSet>
</LotSpec>";

        /// <summary>
        /// lotspec.xml in a new folder; returns its path.
        /// </summary>
        public static string NewLotSpecXml()
        {
            // A fresh folder on each call gives every caller its own copy of the file.
            string path = Path.Combine(TestEnvironment.NewFolder("lotspec"), "lotspec.xml");
            File.WriteAllText(path, LotSpecXml);
            return path;
        }

        /// <summary>
        /// A pending database made from the shipped script in a new folder, the way the as-built
        /// export makes it, with BatchUploadDBDirectory pointing at it.
        /// </summary>
        public static string NewPendingDatabase()
        {
            // Fails at once if TestEnvironment.App is null, before any setting is read or written.
            Assert.NotNull(TestEnvironment.App);
            var settings = Properties.Settings.Default;
            // The default file name is used only when the setting is empty, so a configured name
            // is kept.
            if (string.IsNullOrEmpty(settings.PendingDatabaseName)) settings.PendingDatabaseName = "batchupload.s3db";
            string path = Path.Combine(TestEnvironment.NewFolder("pending"), settings.PendingDatabaseName);
            // The schema comes from running batchupload_2021.2.sql from the data folder against
            // the new file.
            TestEnvironment.RunScript(path, Path.Combine(TestEnvironment.DataFolder, "batchupload_2021.2.sql"));
            // Although the setting is named as a directory, it gets the full file path; every
            // pending-database manager call after this uses that file.
            settings.BatchUploadDBDirectory = path;
            return path;
        }

        /// <summary>
        /// Writes an as-built import of one option set for a house through Pipeline.CreateBIMImportToLocal,
        /// as ElementCollector.PipelineExport does; returns the import id.
        /// </summary>
        public static int WritePendingImport(int houseId, string optSetCode)
        {
            var collector = new ElementCollector();
            // Quantity is given as the text "12.5" with two element ids. The slab has an empty
            // level and one id, so an import carries three element ids in all.
            collector.FullProducts.Add(new Product { Name = "2x4 Stud", Desc = "Stud wall", Quantity = "12.5", Unit = "SF", ParameterValue = "Level 1", UniqueIds = new List<string> { "100", "101" } });
            collector.FullProducts.Add(new Product { Name = "Patio Slab", Desc = "Slab", Quantity = "3", Unit = "CY", ParameterValue = "", UniqueIds = new List<string> { "200" } });
            // Name and code both take the set code, but the single option is ELEV-A whatever the
            // set is.
            var configuration = new Configuration { name = optSetCode, code = optSetCode, description = "Option set " + optSetCode, options = new List<OptionInformation> { new OptionInformation { code = "ELEV-A", description = "Elevation A" } } };
            Properties.Settings.Default.QtySrc = "ZENRERO";
            Assert.True(PipelineAPI.Pipeline.CreateBIMImportToLocal(collector, "House", "Aspen", "A100", houseId, configuration, "As Built"));
            // The import id is read from the last row for the house, so when a house gets two
            // imports (as 4102 does), the newer one is returned, provided rows come back in insert
            // order.
            return System.Convert.ToInt32(BIMImportManager.GetBIMImportByHouseId(houseId).Rows.Cast<DataRow>().Last()["BIMImport_Id"]);
        }

        [Fact]
        public void OptionSetsAndSelectionsAreReadFromLotSpecXml()
        {
            string path = NewLotSpecXml();

            // Sets come back in document order: A, B, A-PAT, B-PAT.
            var sets = Facade.GetLotSpecOptionSets(path);
            Assert.Equal(new[] { "A", "B", "A-PAT", "B-PAT" }, sets.Select(s => s.Code));
            // Each selection of a set is resolved to its OptSel and linked back to its group, so
            // ELEV-B reports the Elevation group.
            Assert.Equal(new[] { "ELEV-B", "PAT" }, sets[3].OptSels.Select(s => s.Code));
            Assert.Equal("Elevation", sets[3].OptSels[0].OptGroup.Name);

            var sels = Facade.GetLotSpecOptions(path);
            // All selections across all groups, in document order.
            Assert.Equal(new[] { "ELEV-A", "ELEV-B", "PAT" }, sels.Select(s => s.Code));

            // ELEV-A plus PAT matches exactly A-PAT. Passing all three selections matches no set,
            // so the next call returns null rather than a partial match.
            Assert.Equal("A-PAT", Facade.GetOptSetByOptSels(path, sels.Where(s => s.Code != "ELEV-B")).Code);
            Assert.Null(Facade.GetOptSetByOptSels(path, sels));
            Assert.Equal("Elevation B with patio", Facade.GetOptSetByCode(path, "B-PAT").Name);

            // The group is looked up again from the file, and its IsDefault flag comes from the
            // XML attribute.
            OptGroup elevation = Facade.GetOptionGroupOptions(path, sets[0].OptSels[0].OptGroup);
            Assert.Equal("ELEV-A", elevation.OptSels.Single(s => s.IsDefault).Code);
        }

        [Fact]
        public void BimImportIsWrittenToThePendingDatabaseAndReadBack()
        {
            NewPendingDatabase();
            int importId = WritePendingImport(4101, "A-PAT");

            DataRow import = BIMImportManager.GetBIMImportById(importId);
            // For a House asset written as As Built, the row holds asset type 1 and import type 4.
            // Integer columns read back as Int64, hence the long literals.
            Assert.Equal(1L, import["BIMImportAssetType_Id"]);
            Assert.Equal(4L, import["BIMImportType_Id"]);
            // The import name starts with the set code and a dash.
            Assert.StartsWith("A-PAT-", (string)import["BIMImport_Name"]);

            DataRow config = BIMImportConfigManager.GetBIMImportConfigByImportId(importId).Rows[0];
            Assert.Equal("A-PAT", config["BIMImportConfig_Code"]);
            DataRow option = BIMImportOptionManager.GetBIMImportOptionByImportId(importId).Rows[0];
            Assert.Equal("ELEV-A", option["BIMImportOption_Code"]);
            // The option row and, below, the product row both point at the one configuration row
            // of the import.
            Assert.Equal(config["BIMImportConfig_Id"], option["BIMImportConfig_Id"]);

            DataTable products = BIMImportProductManager.GetBIMImportProductsByImportId(importId);
            DataRow stud = products.Rows.Cast<DataRow>().Single(r => (string)r["BIMImportProduct_Name"] == "2x4 Stud");
            // The text quantity "12.5" from the collector is stored so that it converts to 12.5m.
            Assert.Equal(12.5m, System.Convert.ToDecimal(stud["BIMImportProduct_Quantity"]));
            Assert.Equal("Level 1", stud["BIMImportProduct_Level"]);
            Assert.Equal(config["BIMImportConfig_Id"], stud["BIMImportConfig_Id"]);

            DataTable ids = BIMImportProductElementIdsManager.GetBIMImportElementIdsByProductIds(products.Rows.Cast<DataRow>().Select(r => System.Convert.ToInt32(r["BIMImportProduct_Id"])));
            // Element ids of both products, sorted, because row order across products is not
            // asserted.
            Assert.Equal(new[] { "100", "101", "200" }, ids.Rows.Cast<DataRow>().Select(r => (string)r["BIMImportProductElementIds_Value"]).OrderBy(v => v));

            // Under a comma-decimal culture the quantity is still stored as a number.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // A clone of the invariant culture with comma and dot swapped, so 2.5 would print as
            // "2,5".
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            comma.NumberFormat.NumberGroupSeparator = ".";
            CultureInfo.CurrentCulture = comma;
            // The finally block restores the thread culture even if the insert throws, so later
            // tests do not run under the comma culture.
            try { BIMImportProductManager.InsertBIMImportProduct(importId, "Trim", "", "", null, "LF", 2.5m, null, null, null, 0, 0, null); }
            finally { CultureInfo.CurrentCulture = culture; }
            // Read back as the double 2.5, which shows the value was stored as a number and not as
            // culture-formatted text.
            Assert.Equal(2.5, BIMImportProductManager.GetBIMImportProductsByImportId(importId).Rows.Cast<DataRow>().Single(r => (string)r["BIMImportProduct_Name"] == "Trim")["BIMImportProduct_Quantity"]);

            // An option set with no name gives an import with no configuration.
            Assert.Empty(BIMImportConfigManager.GetBIMImportConfigByImportId(WritePendingImport(4103, "")).Rows);
        }

        [Fact]
        public void DeletingAPendingImportRemovesItsRows()
        {
            NewPendingDatabase();
            // Two imports for the same house, so the test can show that deleting one leaves the
            // other alone.
            int importId = WritePendingImport(4102, "A");
            int keptId = WritePendingImport(4102, "B");
            int productId = System.Convert.ToInt32(BIMImportProductManager.GetBIMImportProductsByImportId(importId).Rows[0]["BIMImportProduct_Id"]);
            // A review row makes sure review data is also removed with the import.
            BIMImportReviewManager.Insert(productId, importId, ReviewStatus.Verified, "");

            // Returns 1 for the single import deleted. The checks below show that its product,
            // configuration, option, element id and review rows go with it.
            Assert.Equal(1, BIMImportManager.DeleteBIMImport(importId));

            Assert.Null(BIMImportManager.GetBIMImportById(importId));
            Assert.Empty(BIMImportProductManager.GetBIMImportProductsByImportId(importId).Rows);
            Assert.Empty(BIMImportConfigManager.GetBIMImportConfigByImportId(importId).Rows);
            Assert.Empty(BIMImportOptionManager.GetBIMImportOptionByImportId(importId).Rows);
            Assert.Empty(BIMImportProductElementIdsManager.GetBIMImportElementIdsByProductId(productId).Rows);
            Assert.Empty(BIMImportReviewManager.GetByImportId(importId).Rows);
            // The kept import still has both of its products.
            Assert.Equal(2, BIMImportProductManager.GetBIMImportProductsByImportId(keptId).Rows.Count);
        }

        [Fact]
        public void ReviewStatusesAndNotesAreSavedAndReadBack()
        {
            NewPendingDatabase();
            BIMImportReviewManager.GetInstance();
            int importId = WritePendingImport(4103, "B");
            int productId = System.Convert.ToInt32(BIMImportProductManager.GetBIMImportProductsByImportId(importId).Rows[0]["BIMImportProduct_Id"]);
            var handler = new DeltaComparisonHandler();

            var review = new BIMImportProductAdapter(new SharedBIMImportProduct());
            review.SetBIMImportProductProperties(importId, productId);
            // A product with no saved review reports NeedReviews.
            Assert.Equal(ReviewStatus.NeedReviews, review.Status);
            review.Status = ReviewStatus.RecheckRequired;
            review.Notes = "Stud count doesn't match";
            // The handler saves status and notes for each review in the list.
            handler.SaveKeyMeasureStatusesAndNotes(new List<IBIMImportReview> { review });

            var readBack = new BIMImportProductAdapter(new SharedBIMImportProduct());
            // A new adapter reads the saved review back from the database.
            readBack.SetBIMImportProductProperties(importId, productId);
            Assert.Equal(ReviewStatus.RecheckRequired, readBack.Status);
            Assert.Equal("Stud count doesn't match", readBack.Notes);

            readBack.Status = ReviewStatus.Verified;
            readBack.Notes = "Checked";
            handler.SaveKeyMeasureStatusesAndNotes(new List<IBIMImportReview> { readBack });

            // Saving a second time updates the existing review row instead of adding another, so
            // exactly one row remains.
            DataRow row = Assert.Single(BIMImportReviewManager.GetByImportId(importId).Rows.Cast<DataRow>());
            // Status is stored as the enum's integer value and reads back as Int64.
            Assert.Equal((long)ReviewStatus.Verified, row["BIMImportReview_Status"]);
            Assert.Equal("Checked", row["BIMImportReview_Notes"]);
        }

        [Fact]
        public void MissingPendingDatabaseAnswersEmptyAndIsNotCreated()
        {
            Assert.NotNull(TestEnvironment.App);
            // The folder exists but the file does not.
            string path = Path.Combine(TestEnvironment.NewFolder("pending"), "missing.s3db");
            Properties.Settings.Default.BatchUploadDBDirectory = path;

            // With no file, queries answer an empty table.
            Assert.Empty(BIMImportManager.GetAll().Rows);
            // Inserts answer 0, and neither call creates the file.
            Assert.Equal(0, BIMImportManager.InsertBIMImport(1, 2, 4, 1, "x", "y", "2"));
            Assert.False(File.Exists(path));
        }
    }
}
