/*
 * Provides an export parameter fixed to the name ElementID that reads the element's id instead of
 * looking up a Revit parameter, and copies itself keeping only its alias.
 */
using System;
using System.Xml.Serialization;
using Autodesk.Revit.DB;

namespace ZENRERO.Revit.Business.Model
{
    /// <summary>
    /// Description of ExportParameter.
    /// </summary>
    public class ExportElementIDParameter : ExportParameter
    {
        public ExportElementIDParameter():base("ElementID")
        {
        }

        public override string GetParameterValue(Element e, string elemType, Document m_doc)
        {
            Logger.LogDebug("ExportElementIDParameter.GetParameterValue");
            // elemType and m_doc are not used; the value comes straight from the element's id.
            return e.Id.Value().ToString();
        }

        #region ICloneable Members
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public override object Clone()
        {
            Logger.LogDebug("ExportElementIDParameter.Clone");
            return new ExportElementIDParameter() { Alias = this.Alias };
        }
        #endregion
    }
}
