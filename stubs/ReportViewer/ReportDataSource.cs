// Stand-in for Microsoft.Reporting.WinForms.ReportDataSource and its collection (data bound to a report).
using System.Collections.ObjectModel;

namespace Microsoft.Reporting.WinForms
{
    public class ReportDataSource
    {
        public string Name { get; set; }

        /// <summary>
        /// A DataTable, or an IEnumerable of objects whose public properties are the columns.
        /// </summary>
        public object Value { get; set; }
    }

    public class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }
}
