/*
 * Extension helpers that copy between Products and List<Product>, copy any sequence into a new
 * List<T>, and turn objects into XML strings and back with XmlSerializer. Unit and Unitcollection
 * map to an unitcollection root element holding a units element, whose unit children carry format
 * and value attributes.
 */
using Autodesk.Revit.DB;
using ZENRERO.Revit.Business;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace ZENRERO.Revit
{

    public static class Extensions
    {
        /// <summary>
        /// Ignores forgeId and returns a new ForgeTypeId made from string.Empty.
        /// </summary>
        public static ForgeTypeId GetObjectEqualsBuiltInParameterGroupINVALID(this ForgeTypeId forgeId)
        {
            return new ForgeTypeId(string.Empty);
        }

        public static long Value(this ElementId elemId)
        {
            return elemId.Value;
        }


        /// <summary>
        /// Copies the items in enumeration order into a new list and leaves the Products instance
        /// unchanged.
        /// </summary>
        public static List<Product> ToList(this Products arg)
        {
            List<Product> ret = new List<Product>();
            foreach (Product p in arg)
            {
                ret.Add(p);
            }

            return ret;
        }

        /// <summary>
        /// The availability checks import no System.Linq, so their
        /// collector.ToList&lt;Element&gt;() call resolves to this method. Enumerating the
        /// collector is what runs its query.
        /// </summary>
        public static List<T> ToList<T>(this IEnumerable<T> arg)
        {
            List<T> ret = new List<T>();
            foreach (T t in arg)
            {
                ret.Add(t);
            }

            return ret;
        }

        public static Products ToProducts(this List<Product> arg)
        {
            Products ret = new Products();

            foreach (Product p in arg)
            {
                ret.Add(p);
            }

            return ret;
        }
        public static string XmlSerializeToString(this object objectInstance)
        {
            // Uses the runtime type, so a derived object is serialized with its own members. A
            // null instance throws at GetType.
            XmlSerializer serializer = new XmlSerializer(objectInstance.GetType());
            StringBuilder sb = new StringBuilder();

            using (TextWriter writer = new StringWriter(sb))
            {
                serializer.Serialize(writer, objectInstance);
            }

            return sb.ToString();
        }

        public static T XmlDeserializeFromString<T>(this string objectData)
        {
            // The serializer is built for typeof(T), so XML whose root does not fit T throws
            // InvalidOperationException inside the serializer rather than failing at the cast.
            return (T)XmlDeserializeFromString(objectData, typeof(T));
        }

        public static object XmlDeserializeFromString(this string objectData, Type type)
        {
            var serializer = new XmlSerializer(type);
            object result;

            using (TextReader reader = new StringReader(objectData))
            {
                result = serializer.Deserialize(reader);
            }

            return result;
        }
    }

    public class Unit()
    {
        [System.Xml.Serialization.XmlAttribute("format")]
        public string Format { get; set; }

        [System.Xml.Serialization.XmlAttribute("value")]
        public string Value { get; set; }
    }

    [System.Xml.Serialization.XmlRoot("unitcollection")]
    public class Unitcollection()
    {
        [System.Xml.Serialization.XmlArray("units")]
        [System.Xml.Serialization.XmlArrayItem("unit")]
        public List<Unit> units = new List<Unit>();
    }
}
