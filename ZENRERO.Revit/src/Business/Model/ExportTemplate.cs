/*
 * Represents a named export template made of categories, saved to and loaded from an XML file, and
 * deep-copied through the Clone chain of categories and parameters.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ZENRERO.Revit;

namespace ZENRERO.Revit.Business.Model
{
    /// <summary>
    /// Description of ExportTemplate.
    /// </summary>
    public class ExportTemplate : ICloneable
    {
        public ExportTemplate()
        {
            Name = "";
            Categories = new List<ExportCategory>();
        }

        public string Name { get; set; }
        public List<ExportCategory> Categories { get; private set; }

        public static void Save(string filename, ExportTemplate template)
        {
            Logger.LogDebug("ExportTemplate.Save");
            XmlSerializer x = new XmlSerializer(typeof(ExportTemplate));
            // StreamWriter creates the file or overwrites an existing one.
            System.IO.StreamWriter sw = new System.IO.StreamWriter(filename);
            x.Serialize(sw, template);
            sw.Close();
        }

        public static ExportTemplate Load(string filename)
        {
            Logger.LogDebug("ExportTemplate.Load");
            XmlSerializer x = new XmlSerializer(typeof(ExportTemplate));
            // FileMode.Open requires the file to exist; a missing file throws rather than
            // returning a new template.
            using (System.IO.FileStream f = new System.IO.FileStream(filename, System.IO.FileMode.Open))
                return (ExportTemplate)x.Deserialize(f);
        }



        #region ICloneable Members
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public virtual object Clone()
        {
            Logger.LogDebug("ExportTemplate.Clone");
            ExportTemplate o = new ExportTemplate() { Name = this.Name };
            foreach (ExportCategory p in this.Categories)
                o.Categories.Add((ExportCategory)p.Clone());
            return o;
        }
        #endregion
    }
}
