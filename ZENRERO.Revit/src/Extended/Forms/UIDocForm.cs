/*
 * WinForms base form holding a Revit UIDocument for subclasses, independent of DocForm.
 */
using Autodesk.Revit.UI;
using System.Windows.Forms;

namespace ZENRERO.Revit.Extended.Forms
{

    public class UIDocForm : Form
    {
        protected UIDocument uiDoc;
        public UIDocForm(UIDocument uiDoc)
        {
            this.uiDoc = uiDoc;
        }
    }
}
