/*
 * Form base that stores a UIDocument itself and hands the Document to DocForm, so subclasses see
 * both.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Forms;

namespace ZENRERO.Revit.Extended.Forms
{
    public class UIDocDocForm : DocForm
    {
        protected UIDocument uiDoc;
        public UIDocDocForm(UIDocument uiDoc, Document doc) : base(doc)
        {
            this.uiDoc = uiDoc;
        }
    }
}
