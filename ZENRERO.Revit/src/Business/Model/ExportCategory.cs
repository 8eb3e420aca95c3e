/*
 * Holds one category of an export template: a name, an optional alias and an ordered list of
 * parameters, all stored in XML and deep-copied by Clone.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ZENRERO.Revit;
using Autodesk.Revit.DB;


namespace ZENRERO.Revit.Business.Model
{
    /// <summary>
    /// Description of ExportCategory.
    /// </summary>
    public class ExportCategory : ICloneable
    {
        public ExportCategory(string name)
        {
            Name = name;
            Parameters = new List<ExportParameter>();
        }

        private ExportCategory() // For serialization purpose.
        {
            Parameters = new List<ExportParameter>();
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Alias { get; set; }

        /// <summary>
        /// Both item types are listed so the serializer can write and read ExportElementIDParameter
        /// entries mixed with plain ones in the same list.
        /// </summary>
        [XmlArrayItem(typeof(ExportParameter)), XmlArrayItem(typeof(ExportElementIDParameter))]
        public List<ExportParameter> Parameters { get; private set; }


        #region ICloneable Members
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public virtual object Clone()
        {
            Logger.LogDebug("ExportCategory.Clone");
            ExportCategory o = new ExportCategory(this.Name) { Alias = this.Alias };
            foreach (ExportParameter p in this.Parameters)
                o.Parameters.Add((ExportParameter)p.Clone());
            return o;
        }
        #endregion
    }
}
