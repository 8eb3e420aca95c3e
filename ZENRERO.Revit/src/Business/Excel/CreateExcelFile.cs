using System.Data;
using ClosedXML.Excel;

namespace ZENRERO.Revit.Business.Excel
{
    /// <summary>
    /// Writes a DataSet to an .xlsx workbook, one worksheet per table: column names in the first
    /// row, then one row per DataRow.
    /// </summary>
    public static class CreateExcelFile
    {
        public static void CreateExcelDocument(DataSet ds, string fileName)
        {
            Logger.LogDebug("CreateExcelFile.CreateExcelDocument");

            using (XLWorkbook workbook = new XLWorkbook())
            {
                for (int t = 0; t < ds.Tables.Count; t++)
                {
                    DataTable table = ds.Tables[t];
                    // Untitled tables get "Sheet1", "Sheet2"...; Excel allows at most 31 characters.
                    string sheetName = string.IsNullOrWhiteSpace(table.TableName) ? "Sheet" + (t + 1) : table.TableName;
                    if (sheetName.Length > 31) sheetName = sheetName.Substring(0, 31);
                    IXLWorksheet sheet = workbook.Worksheets.Add(sheetName);

                    for (int c = 0; c < table.Columns.Count; c++)
                    {
                        sheet.Cell(1, c + 1).Value = table.Columns[c].ColumnName;
                    }
                    for (int r = 0; r < table.Rows.Count; r++)
                    {
                        for (int c = 0; c < table.Columns.Count; c++)
                        {
                            object value = table.Rows[r][c];
                            if (value == null || value == System.DBNull.Value) continue;
                            sheet.Cell(r + 2, c + 1).Value = XLCellValue.FromObject(value);
                        }
                    }
                }
                workbook.SaveAs(fileName);
            }
        }
    }
}
