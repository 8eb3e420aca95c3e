/*
 * Turns one named column of an export into text for a given Revit element. The public
 * GetParameterValue handles the special names ID and IsType, otherwise looks the name up on the
 * element and then on its type, and hands the found Parameter to a private overload that formats
 * it by storage type. Integer values are first offered to GetEnumVal, which maps a few wall and
 * door parameters to readable names, and fall back to the plain number when it returns empty. A
 * parameter that cannot be found yields an empty string, not an error.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using ZENRERO.Revit;
using ZENRERO.Revit.Helpers;

namespace ZENRERO.Revit.Business.Model
{
    /// <summary>
    /// Description of ExportParameter.
    /// </summary>
    public class ExportParameter : ICloneable
    {
        public ExportParameter(string name)
        {
            Name = name;
        }

        protected ExportParameter()  // For serialization purpose.
        {
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Alias { get; set; }

        public virtual string GetParameterValue(Element e, string elemType, Document m_doc)
        {
            Logger.LogDebug("ExportParameter.GetParameterValue");
            string s = Name;
            string value = string.Empty;

            // Revit id when asked for ElementID must be accessed from Element.Id
            if (s == "ID")
                value = e.Id.Value().ToString();
            else if (s == "IsType")
                value = e is ElementType ? "1" : "0";
            else  // look up the parameter
            {
                // Instance parameters take priority: when the element has a parameter of this
                // name, its type is never consulted.
                Parameter param = e.LookupParameter(s);
                if (param != null)
                    value = GetParameterValue(param, elemType);
                else  // if there's no instance parameter, go to the element Type, lookup there
                      // system family types are not members of document.FamilyTypes
                {
                    try
                    {
                        ElementId idType = e.GetTypeId();
                        ElementType et = m_doc.GetElement(idType) as ElementType;
                        // If the element has no type, et is null and the loop throws; the catch
                        // logs a warning and the empty value is returned. When several type
                        // parameters share the name, the first one met wins.
                        foreach (Parameter p in et.Parameters)
                        {
                            if (p.Definition.Name == s)
                            {
                                value = GetParameterValue(p, elemType);
                                break;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(ex);
                    }
                }
            }
            return value;
        }

        private string RealString(double a)  // This method creates a string from a double, returns up to 2 decimals
        {
            Logger.LogDebug("ExportParameter.RealString");
            // Rounds to at most two decimals and drops trailing zeros, using the current culture's
            // separator: 3.14159 gives 3.14, 2.50 gives 2.5, 2.0 gives 2.
            return a.ToString("0.##");
        }

        private string GetParameterValue(Parameter param, string elemType)
        {
            Logger.LogDebug("ExportParameter.GetParameterValue");
            string s;
            switch (param.StorageType)
            {
                case StorageType.Double:
                    // AsDouble returns Revit's internal units, which are passed through here
                    // without conversion.
                    s = RealString(param.AsDouble());
                    break;
                case StorageType.Integer:
                    // Yes/No parameters become False for 0 and True for any other integer.
                    if (Autodesk.Revit.DB.SpecTypeId.Boolean.YesNo == param.Definition.GetDataType())
                    {
                        if (param.AsInteger() == 0)
                            s = "False";
                        else
                            s = "True";
                        break;
                    }
                    else
                    {
                        // An empty enum name means no mapping applied, so the raw integer is used.
                        string enumVal = GetEnumVal(param, elemType);
                        if (!string.IsNullOrEmpty(enumVal))
                        {
                            s = enumVal;
                            break;
                        }
                        else
                        {
                            s = param.AsInteger().ToString();
                            break;
                        }
                    }
                case StorageType.String:
                    // Whatever AsString returns is passed through unchanged, so s is null if
                    // AsString returns null.
                    s = param.AsString();
                    break;
                case StorageType.ElementId:
                    s = param.AsElementId().Value().ToString();
                    break;
                case StorageType.None:
                default:
                    s = "";
                    break;
            }
            return s;
        }

        #region ICloneable Members
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public virtual object Clone()
        {
            Logger.LogDebug("ExportParameter.Clone");
            return new ExportParameter(this.Name) { Alias = this.Alias };
        }
        #endregion



        public static string GetEnumVal(Parameter p, string elemType)
        {
            Logger.LogDebug("ExportParameter.GetEnumVal");
            // Strips Types and compares in lower case: both Walls and WallsTypes reach the walls
            // case, while a null elemType throws here.
            elemType = elemType.Replace("Types", "");

            switch (elemType.ToLower())
            {
                case "walls":
                    if (p.Definition.Name == "Location Line")
                    {
                        // Casting an integer not defined in the enum still succeeds, and ToString
                        // then yields the number as text.
                        WallLocationLine wallLocation = (WallLocationLine)p.AsInteger();

                        return wallLocation.ToString();
                    }
                    else if (p.Definition.Name == "Function")
                    {
                        WallFunction wallFunction = (WallFunction)p.AsInteger();
                        return wallFunction.ToString();
                    }
                    else if (p.Definition.Name == "Structural Usage")
                    {
                        Autodesk.Revit.DB.Structure.StructuralWallUsage structuralWallUsage = (Autodesk.Revit.DB.Structure.StructuralWallUsage) p.AsInteger();
                        return structuralWallUsage.ToString();
                    }
                    break;

                case "doors":
                    if (p.Definition.Name == "Function")
                    {
                        try
                        {
                            // Only 0 and 1 are mapped; any other value leaves the switch and
                            // returns empty.
                            if (p.AsInteger().ToString() == "0")
                                return "Interior";
                            if (p.AsInteger().ToString() == "1")
                                return "Exterior";
                        }
                        catch (Exception ex)
                        {
                            Logger.LogWarning(ex);
                            return string.Empty;
                        }
                        break;
                    }
                    break;

                default:
                    break;
            }
            return string.Empty;
        }
    }
}
