// Stand-in for Microsoft.Reporting.WinForms.ReportViewer (the report viewer control).
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    /// <summary>
    /// Shows its local report as the plain text LocalReport.Render writes.
    /// </summary>
    public class ReportViewer : Control
    {
        public LocalReport LocalReport { get; } = new LocalReport();

        public void RefreshReport()
        {
            byte[] bytes = LocalReport.Render("EXCEL", null, out _, out _, out _, out _, out _);
            Text = Encoding.UTF8.GetString(bytes);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor, TextFormatFlags.ExpandTabs);
        }
    }
}
