/*
 * WinForms base form that keeps the Revit Document it is given for subclasses to use.
 */
using Autodesk.Revit.DB;
using System.Windows.Forms;

namespace ZENRERO.Revit.Extended.Forms
{
    public class DocForm : Form
    {
        protected Document doc;
        public DocForm(Document doc)
        {
            this.doc = doc;
        }
    }
}
