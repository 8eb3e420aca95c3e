/*
 * WinForms base form that stores the Revit UIApplication it was given for subclasses.
 */
using Autodesk.Revit.UI;
using System.Windows.Forms;

namespace ZENRERO.Revit.Extended.Forms
{
    public class UIAppForm : Form
    {
        protected UIApplication uiApp;
        public UIAppForm(UIApplication uiApp)
        {
            this.uiApp = uiApp;
        }
    }
}
