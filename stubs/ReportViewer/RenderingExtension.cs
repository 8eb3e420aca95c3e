// Stand-in for Microsoft.Reporting.WinForms.RenderingExtension and Warning (render formats and render warnings).
namespace Microsoft.Reporting.WinForms
{
    public class RenderingExtension
    {
        internal RenderingExtension(string name)
        {
            Name = name;
        }

        public string Name { get; }

        // Whether the viewer offers this format for export; callers hide one by setting this
        // field through reflection.
        public bool Visible => m_isVisible;

        private bool m_isVisible = true;
    }

    /// <summary>
    /// Render never reports warnings here; it hands out an empty array of these.
    /// </summary>
    public class Warning
    {
    }
}
