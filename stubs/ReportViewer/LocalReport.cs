// Stand-in for Microsoft.Reporting.WinForms.LocalReport (renders the bound data sources).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Microsoft.Reporting.WinForms
{
    public class LocalReport
    {
        public ReportDataSourceCollection DataSources { get; } = new ReportDataSourceCollection();

        /// <summary>
        /// Only written as the first line of the output; the report definition is not read.
        /// </summary>
        public string ReportEmbeddedResource { get; set; }

        public void Refresh()
        {
            // Render reads the data sources each time, so there is nothing to refresh.
        }

        public RenderingExtension[] ListRenderingExtensions()
        {
            return _extensions;
        }

        /// <summary>
        /// Writes UTF-8 text whatever the format: the report name, then per data source its name,
        /// a header line and one tab-separated line per row (DataTable rows, or the public
        /// properties of each item of an IEnumerable).
        /// </summary>
        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding, out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine(ReportEmbeddedResource);
            foreach (ReportDataSource dataSource in DataSources)
            {
                text.AppendLine();
                text.AppendLine(dataSource.Name);
                foreach (IEnumerable<object> row in Rows(dataSource.Value))
                {
                    text.AppendLine(string.Join("\t", row.Select(Cell)));
                }
            }

            mimeType = "text/plain";
            encoding = "utf-8";
            fileNameExtension = "txt";
            streams = new string[0];
            warnings = new Warning[0];
            return Encoding.UTF8.GetBytes(text.ToString());
        }

        // The header comes first, then the values.
        private static IEnumerable<IEnumerable<object>> Rows(object value)
        {
            if (value is DataTable table)
            {
                yield return table.Columns.Cast<DataColumn>().Select(column => column.ColumnName);
                foreach (DataRow row in table.Rows)
                {
                    yield return row.ItemArray;
                }
                yield break;
            }

            IEnumerable items = value as IEnumerable ?? (value == null ? new object[0] : new[] { value });
            PropertyInfo[] properties = null;
            foreach (object item in items)
            {
                if (properties == null)
                {
                    properties = item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(property => property.CanRead && property.GetIndexParameters().Length == 0)
                        .ToArray();
                    yield return properties.Select(property => property.Name);
                }
                yield return properties.Select(property => property.GetValue(item));
            }
        }

        private static string Cell(object value)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
            return text.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }

        private readonly RenderingExtension[] _extensions =
        {
            new RenderingExtension("EXCEL"),
            new RenderingExtension("PDF"),
            new RenderingExtension("WORD"),
            new RenderingExtension("CSV"),
            new RenderingExtension("XML"),
        };
    }
}
