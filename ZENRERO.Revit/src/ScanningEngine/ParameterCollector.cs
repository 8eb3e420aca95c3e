/*
 * Reads Revit parameter values and turns them into text quantities for scanned products.
 * GetParameterInformation checks a parameter, reads it either by storage type or as raw text, and
 * then passes any numeric text through unit conversion. Deliverable.GetElementValue and
 * GetMaterialValue resolve each token of a lookup formula through instance parameters, type
 * parameters and category aliases, substitute the values, evaluate the formula with NCalc, and set
 * quantity, unit and source on the product. Core reads double-valued parameters either as one
 * material's area, volume or ratio, or as geometry or gross area. The remaining private helpers do
 * geometry tests, text formatting and wall or door lookups, and none of them keep data between
 * calls.
 */
using System;
using System.Collections.Generic;
using ZENRERO.Revit.Business;
using Autodesk.Revit.DB;
using System.Data;
using System.Text.RegularExpressions;
using System.Linq;
using static ZENRERO.Revit.Helpers.Utils;
using ZENRERO.Revit.DataAccess;
using Microsoft.VisualBasic;
using static ZENRERO.Revit.Business.ProductToScanResult;

namespace ZENRERO.Revit.ScanningEngine
{
    /// <summary>
    /// Every member is static and the only field is a constant, so callers can use the methods in
    /// any order.
    /// </summary>
    public class ParameterCollector
    {
        /// <summary>
        /// Returns the parameter's value as text together with the source of that value. A
        /// parameter with a named definition is read by its storage type, and any other parameter
        /// falls back to raw text. Both results go through ConvertToMetric, which changes only text
        /// that parses as a number, so names, "True"/"False" and enum texts pass through unchanged.
        /// A null parameter takes the raw path and comes back as empty text with ScanResult.direct.
        /// </summary>
        internal static (string ComparisonParameterValue, ScanResult) GetParameterInformation(Parameter para, Document document, string elemType, Condition cond)
        {
            Logger.LogDebug("ParameterCollector.GetParameterInformation");
            (string defValue, ScanResult storage) response = ("", ScanResult.unspecified);
            if (isAWellFormedParameter(para))
            {
                response = Deliverable.UseStorageValue(para, ref document, elemType, cond, response.defValue);
            }
            else
            {
                response = Deliverable.UseRawParamValue(para, response.defValue);

            }
            return Utility.ConvertToMetric(para, ref document, response);
        }
        private static bool isAWellFormedParameter(Parameter para)
        {
            Logger.LogDebug("ParameterCollector.isAWellFormedParameter");
            // The parameter, its definition and a non-empty definition name are all required, and
            // any failed check sends the caller to the raw-value path.
            return null != para && null != para.Definition && !string.IsNullOrEmpty(para.Definition.Name);
        }
        private static bool shouldHandleAsMaterial(Condition cond, ICollection<ElementId> matIds)
        {
            Logger.LogDebug("ParameterCollector.shouldHandleAsMaterial");
            bool hasMatIds = (0 < matIds.Count);
            bool hasCond = (null != cond && null != cond.Value);
            bool containsMat = (hasCond && cond.Value.Contains("Material"));
            bool forceMat = (hasCond && cond.Value.EndsWith("--force materials"));
            bool omitMat = (hasCond && cond.Value.EndsWith("--omit materials"));
            // Material handling needs either material ids on the element plus condition text
            // containing "Material", or a condition ending in "--force materials". A trailing
            // "--omit materials" vetoes both. E.g. "Concrete Material" with two material ids gives
            // true, "--force materials" with no ids gives true, and "Material --omit materials"
            // gives false. A null condition or null text gives false.
            return ((hasMatIds && containsMat) || forceMat) && !omitMat;
        }
        private static string PointString(UV p)
        {
            Logger.LogDebug("ParameterCollector.PointString");
            // Each coordinate is formatted by RealString, so (1.234, 5) becomes "(1.23,5)".
            return string.Format("({0},{1})", RealString(p.U), RealString(p.V));
        }
        private static string PointString(XYZ p)
        {
            Logger.LogDebug("ParameterCollector.PointString");
            return string.Format("({0},{1},{2})", RealString(p.X), RealString(p.Y), RealString(p.Z));
        }
        public static string RealString(double a)
        {
            Logger.LogDebug("ParameterCollector.RealString");
            // Keeps at most two decimals and drops trailing zeros, e.g. 3.14159 gives "3.14" and
            // 2.0 gives "2". The decimal separator follows the current culture.
            return a.ToString("0.##");
        }
        private static string PluralSuffix(int n)
        {
            Logger.LogDebug("ParameterCollector.PluralSuffix");
            // A count of 1 gets no suffix, and any other count, including 0, gets "s".
            return 1 == n ? "" : "s";
        }
        private static string PluralSuffixY(int n)
        {
            Logger.LogDebug("ParameterCollector.PluralSuffixY");
            // For words ending in y: 1 gives "y" and 3 gives "ies".
            return 1 == n ? "y" : "ies";
        }
        private static string BoundingBoxString(BoundingBoxUV bb)
        {
            Logger.LogDebug("ParameterCollector.BoundingBoxString");
            return string.Format("({0},{1})", PointString(bb.Min), PointString(bb.Max));
        }
        private static string BoundingBoxString(BoundingBoxXYZ bb)
        {
            Logger.LogDebug("ParameterCollector.BoundingBoxString");
            return string.Format("({0},{1})", PointString(bb.Min), PointString(bb.Max));
        }
        private static string BoundingBoxString2(BoundingBoxXYZ bb)
        {
            Logger.LogDebug("ParameterCollector.BoundingBoxString2");
            // A null box becomes the literal "<null>" instead of reaching BoundingBoxString, which
            // reads Min and Max.
            return (null == bb) ? "<null>" : BoundingBoxString(bb);
        }
        public static class Deliverable
        {

            public static (string, ScanResult) UseStorageValue(Parameter para, ref Document document, string elemType, Condition cond, string defValue)
            {
                Logger.LogDebug("ParameterCollector.Deliverable.UseStorageValue");
                // Only the Double branch can report a source other than direct, because it hands
                // off to material or geometry scanning. All other branches return direct.
                switch (para.StorageType)
                {
                    case StorageType.Double:
                        // false leaves paint materials out. The ids, together with the condition,
                        // decide whether the material path applies.
                        ICollection<ElementId> matIds = para.Element.GetMaterialIds(false);
                        if (shouldHandleAsMaterial(cond, matIds))
                        {
                            return Core.ScanMaterial(para, ref document, cond, defValue, matIds);
                        }
                        else
                        {
                            return Core.ScanGeometry(para, ref document, cond);
                        }
                    case StorageType.ElementId:
                        ElementId elemID = para.AsElementId();
                        // Negative ids are not looked up and their number becomes the text, e.g.
                        // -1 gives "-1". Non-negative ids resolve to the referenced element's
                        // name.
                        if (0 > elemID.Value()) defValue = elemID.Value().ToString();
                        else defValue = document.GetElement(elemID).Name;
                        return (defValue, ScanResult.direct);
                    case StorageType.Integer:
                        // Yes/No parameters map 0 to "False" and any other integer to "True".
                        if (SpecTypeId.Boolean.YesNo == para.Definition.GetDataType())
                        {
                            if (0 == para.AsInteger()) defValue = "False"; else defValue = "True";
                        }
                        else
                        {
                            // Other integers first try an enum name from GetEnumVal for the
                            // element category and fall back to the plain number. E.g. a door
                            // Function of 1 gives "Exterior", while an unmapped value 7 gives "7".
                            string strVal = GetEnumVal(para, elemType);
                            if (!string.IsNullOrEmpty(strVal)) defValue = strVal;
                            else defValue = para.AsInteger().ToString();
                        }
                        return (defValue, ScanResult.direct);
                    case StorageType.String:
                        // Without a value the incoming default text is kept.
                        if (para.HasValue)
                        {
                            defValue = para.AsString();
                        }
                        return (defValue, ScanResult.direct);
                    default:
                        // Any other storage type yields this fixed marker text.
                        defValue = "UnexposedParameter";
                        return (defValue, ScanResult.direct);
                }
            }
            //// If the value is not a well formed paramvalue we'll try to just get the value and pass that through.
            public static (string, ScanResult) UseRawParamValue(Parameter para, string defValue)
            {
                Logger.LogDebug("ParameterCollector.Deliverable.UseRawParamValue");
                // AsString is called on whatever arrives, including a null parameter. The
                // exception that raises is logged and the default text is returned, so the caller
                // never sees the failure.
                try
                {
                    if (null != para.AsString())
                    {
                        defValue = para.AsString();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(ex);
                }
                return (defValue, ScanResult.direct);
            }

            // **Conditional** Geometric Value Based on geometric or parameter not geometry data
            public static Product GetElementValue(Product p, string LookUpVal, string LookUpUnit, ref Document m_doc, Element e, string elemType) // the selected element
            {
                Logger.LogDebug("ParameterCollector.Deliverable.GetElementValue");
                // Source starts unspecified and is overwritten by each resolved token, so the last
                // token decides it.
                p.Source = ScanResult.unspecified;
                try
                {
                    // Each token from the formula is resolved to a value and substituted where it
                    // appears wrapped in single quotes. E.g. "'Length' * 2" with Length 10.5
                    // becomes "10.5 * 2", which evaluates to 21.
                    foreach (string check in Formatting.regexTheString(LookUpVal))
                    {
                        Parameter param;
                        try
                        {
                            // Lookup order is the instance parameter by name, then the type's
                            // parameter, then category aliases. Each step runs only when the one
                            // before it throws.
                            param = e.ParametersMap[check];
                        }
                        catch (Exception ex)
                        {
                            Logger.LogWarning(ex);
                            // Could be type parameter
                            ElementId typeId = e.GetTypeId();
                            ElementType eType2 = m_doc.GetElement(typeId) as ElementType;
                            try
                            {
                                param = eType2.ParametersMap[check];
                            }
                            catch (Exception ex2)
                            {
                                Logger.LogWarning(ex2);
                                Parameter returnParam = null;
                                // Force aliasing support
                                foreach (DataRow dr in ParameterAliasManager.GetParameterAliasesByComponentName(e.Category.Name).Rows)
                                {
                                    string cleanedAlias = Convert.ToString(dr["ParameterAlias_Alias"]).ToLower();
                                    // Create a regular expression from the parameter alias by converting wildcard characters
                                    var escapedAlias = Regex.Escape(cleanedAlias).Replace("\\*", ".*").Replace("\\?", ".");
                                    // Wildcards are turned into regex, with "*" matching any run
                                    // and "?" one character. The pattern is anchored at both ends
                                    // and matched ignoring case, so alias "wall*" matches "Wall
                                    // Height" but not "Basic Wall".
                                    escapedAlias = "^" + escapedAlias + "$";
                                    var aliasMatches = RegexProcessing.CreateRegexWithTimeout(escapedAlias, RegexOptions.IgnoreCase).IsMatch(check);
                                    if (aliasMatches == true)
                                    {
                                        string paraAlias = Convert.ToString(dr["ParameterAlias_Parameter"]);
                                        // Could be type parameter
                                        try
                                        {
                                            // The alias target name is trimmed and looked up on
                                            // the instance first, then on the type.
                                            returnParam = e.ParametersMap[Strings.Trim(paraAlias)];
                                        }
                                        catch (Exception ex3)
                                        {
                                            Logger.LogWarning(ex3);
                                            try
                                            {
                                                returnParam = eType2.ParametersMap[Strings.Trim(paraAlias)];
                                            }
                                            catch (Exception ex4)
                                            {
                                                Logger.LogWarning(ex4);
                                                returnParam = null;
                                            }
                                        }
                                        break;
                                    }
                                }
                                param = returnParam;
                            }
                        }
                        // A null param still goes through: GetParameterInformation returns empty
                        // text and the token is replaced by nothing. If the formula can then no
                        // longer be evaluated, the catch below sets quantity 1.
                        var essence = GetParameterInformation(param, m_doc, elemType, p.ProductCondition);
                        p.Source = essence.Item2;
                        LookUpVal = LookUpVal.Replace("'" + check + "'", essence.Item1);
                    }
                    var expr = new NCalc.Expression(LookUpVal);
                    // The NCalc result is converted to decimal, rounded to three places and stored
                    // as text, e.g. 21.12345 gives "21.123".
                    p.Quantity = Formatting.myCStr(Math.Round(Formatting.myCDec(expr.Evaluate()), 3));
                }
                catch (Exception e2)
                {
                    Logger.LogWarning(e2);
                    // Any failure in lookup or evaluation gives quantity "1", and the unit is
                    // still set below.
                    p.Quantity = "1";
                }
                // An explicit unit wins. Otherwise the unit comes from the formula text as it
                // stands after substitution: exactly "Length", "Area" or "Volume" map to LF, SF or
                // CF, and anything else maps to EA.
                if (LookUpUnit != "")
                {
                    p.Unit = LookUpUnit;
                }
                else
                {
                    switch (LookUpVal)
                    {
                        case "Length":
                            p.Unit = "LF";
                            break;
                        case "Area":
                            p.Unit = "SF";
                            break;
                        case "Volume":
                            p.Unit = "CF";
                            break;
                        default:
                            p.Unit = "EA";
                            break;
                    }
                }
                return p;
            }
            // **Conditional** Geometric Value Based on geometric or parameter not geometry data w/ material lookups
            public static Product GetMaterialValue(Product p, string LookUpVal, string LookUpUnit, ref Document m_doc, Element e, Material m, string elemType)
            {
                Logger.LogDebug("ParameterCollector.Deliverable.GetMaterialValue");
                p.Source = ScanResult.unspecified;
                // This material's id scopes the element's area and volume queries below.
                ElementId id = m.Id;
                string[] matches = Formatting.regexTheString(LookUpVal);
                foreach (string check in matches)
                {
                    // Area and Volume tokens are read for this one material. All other tokens use
                    // the same lookup chain as GetElementValue.
                    switch (check)
                    {
                        case "'Area'":
                            System.Windows.MessageBox.Show(e.GetMaterialArea(id, false).ToString());
                            // Material area and volume are substituted as the element reports
                            // them, without passing through ConvertToMetric.
                            LookUpVal = LookUpVal.Replace("'" + check + "'", e.GetMaterialArea(id, false).ToString());
                            p.Source = ScanResult.material;
                            break;
                        case "'Volume'":
                            LookUpVal = LookUpVal.Replace("'" + check + "'", e.GetMaterialVolume(id).ToString());
                            p.Source = ScanResult.material;
                            break;
                        default:
                            try
                            {
                                Parameter param;
                                try
                                {
                                    param = e.ParametersMap[check];
                                }
                                catch (Exception ex)
                                {
                                    Logger.LogWarning(ex);
                                    // Could be type parameter
                                    ElementId typeId = e.GetTypeId();
                                    ElementType eType2 = m_doc.GetElement(typeId) as ElementType;
                                    try
                                    {
                                        param = eType2.ParametersMap[check];
                                    }
                                    catch (Exception ex2)
                                    {
                                        Logger.LogWarning(ex2);
                                        Parameter returnParam = null;
                                        // Force aliasing support
                                        foreach (DataRow dr in ParameterAliasManager.GetParameterAliasesByComponentName(e.Category.Name).Rows)
                                        {
                                            string cleanedAlias = Convert.ToString(dr["ParameterAlias_Alias"]).ToLower();
                                            // Create a regular expression from the parameter alias by converting wildcard characters
                                            var escapedAlias = Regex.Escape(cleanedAlias).Replace("\\*", ".*").Replace("\\?", ".");
                                            escapedAlias = "^" + escapedAlias + "$";
                                            var aliasMatches = RegexProcessing.CreateRegexWithTimeout(escapedAlias, RegexOptions.IgnoreCase).IsMatch(check);
                                            if (aliasMatches == true)
                                            {
                                                string paraAlias = Convert.ToString(dr["ParameterAlias_Parameter"]);
                                                // Could be type parameter
                                                try
                                                {
                                                    returnParam = e.ParametersMap[Strings.Trim(paraAlias)];
                                                }
                                                catch (Exception ex3)
                                                {
                                                    Logger.LogWarning(ex3);
                                                    try
                                                    {
                                                        returnParam = eType2.ParametersMap[Strings.Trim(paraAlias)];
                                                    }
                                                    catch (Exception ex4)
                                                    {
                                                        Logger.LogWarning(ex4);
                                                        returnParam = null;
                                                    }
                                                }
                                                break;
                                            }
                                        }

                                        param = returnParam;
                                    }
                                }

                                // Parameter tokens do go through GetParameterInformation, so they
                                // get the same storage handling and unit conversion as on the
                                // element path.
                                var essence = GetParameterInformation(param, m_doc, elemType, p.ProductCondition);
                                LookUpVal = LookUpVal.Replace("'" + check + "'", essence.Item1);
                                p.Source = essence.Item2;
                            }
                            catch (Exception ex)
                            {
                                Logger.LogWarning(ex);
                                // A failure while resolving one token replaces the whole formula
                                // with "1" and marks the source as error, so later tokens no
                                // longer find their text in it.
                                LookUpVal = "1"; // so it won't cause crash
                                p.Source = ScanResult.error;
                            }
                            break;
                    }
                }
                var expr = new NCalc.Expression(LookUpVal);
                try
                {
                    // Rounded to two places here, unlike the three places on the element path.
                    p.Quantity = Formatting.myCStr(Math.Round(Formatting.myCDec(expr.Evaluate()), 2));
                }
                catch (Exception ex)
                {
                    // As on the element path: a formula left unevaluable (a parameter the element
                    // lacks gives empty text) counts 1 instead of stopping the whole scan.
                    Logger.LogWarning(ex);
                    p.Quantity = "1";
                }
                if (LookUpUnit != "")
                {
                    p.Unit = LookUpUnit;
                }
                else
                {
                    // Same unit rule as the element path, applied to the formula text after
                    // substitution.
                    switch (LookUpVal)
                    {
                        case "Length":
                            p.Unit = "LF";
                            break;
                        case "Area":
                            p.Unit = "SF";
                            break;
                        case "Volume":
                            p.Unit = "CF";
                            break;
                        default:
                            p.Unit = "EA";
                            break;
                    }
                }
                return p;
            }
        }
        private static bool IsSouthFacing(XYZ direction)
        {
            Logger.LogDebug("ParameterCollector.IsSouthFacing");
            double sa = direction.AngleTo(-XYZ.BasisY);       // angle in radians
            // True when the direction is strictly within 45 degrees of -Y. E.g. (0,-1,0) gives
            // angle 0 and true, while (1,-1,0) gives exactly π/4 and false.
            return Math.Abs(sa) < Math.PI / 4.0;
        }
        /// <summary>
        /// Vector tests against a fixed tolerance of 1e-9.
        /// </summary>
        class ScopeBox
        {
            private const double _eps = 1.0e-9;
            private static bool IsAlmostZero(double a)
            {
                Logger.LogDebug("ParameterCollector.ScopeBox.IsAlmostZero");
                return _eps > Math.Abs(a);
            }
            private static bool IsVertical(XYZ v)
            {
                Logger.LogDebug("ParameterCollector.ScopeBox.IsVertical");
                // Vertical means the X and Y components are both within 1e-9 of zero. Length is
                // not checked, so a zero vector also counts as vertical.
                return IsAlmostZero(v.X) && IsAlmostZero(v.Y);
            }
            private static bool IsPerpendicular(XYZ v, XYZ w)
            {
                Logger.LogDebug("ParameterCollector.ScopeBox.IsPerpendicular");
                double vlen = v.GetLength();
                double wlen = w.GetLength();
                double d = Math.Abs(v.DotProduct(w));

                // Both vectors must be longer than the tolerance and their dot product must be
                // below it. The dot product is not normalized, so longer vectors need a tighter
                // angle to pass.
                return _eps < vlen && _eps < wlen && _eps > d;
            }

            private static double SignedParallelipedVolume(XYZ a, XYZ b, XYZ c)
            {
                Logger.LogDebug("ParameterCollector.ScopeBox.SignedParallelipedVolume");
                // Scalar triple product (a × b) · c. E.g. BasisX, BasisY, BasisZ give 1, so
                // IsRightHanded is true, and swapping a and b gives -1.
                return a.CrossProduct(b).DotProduct(c);
            }

            private static bool IsRightHanded(XYZ a, XYZ b, XYZ c)
            {
                Logger.LogDebug("ParameterCollector.ScopeBox.IsRightHanded");
                return 0.0 < ParameterCollector.ScopeBox.SignedParallelipedVolume(a, b, c);
            }
        }
        private static XYZ GetExteriorWallDirection(Wall wall)
        {
            Logger.LogDebug("ParameterCollector.GetExteriorWallDirection");
            // A wall whose location is not a curve returns straight up.
            XYZ exteriorDirection = XYZ.BasisZ; // default pointing up
                                                // Get the location curve of the wall
            if (wall.Location is LocationCurve locationCurve)
            {
                Curve curve = locationCurve.Curve;

                XYZ wallDirection;
                // A line uses its tangent at the normalized start, and any other curve uses the
                // chord between its endpoints.
                if (curve is Line line)
                {
                    // Use line direction directly
                    wallDirection = line.ComputeDerivatives(0, true).BasisX.Normalize();
                }
                else
                {
                    // Approximate with endpoints
                    wallDirection = (curve.GetEndPoint(1) - curve.GetEndPoint(0)).Normalize();
                }

                // Revit convention: exterior normal is perpendicular to wall direction
                exteriorDirection = XYZ.BasisZ.CrossProduct(wallDirection);

                // Optional: flip if wall is flipped
                if (wall.Flipped)
                {
                    // Z × direction turns the wall direction 90 degrees counterclockwise in plan,
                    // e.g. a wall along +X gives +Y, and a flipped wall gets -Y instead.
                    exteriorDirection = -exteriorDirection;
                }
            }

            return exteriorDirection;
        }
        private static UV GetCombinedSideFaceLengths(HostObject obj)
        {
            Logger.LogDebug("ParameterCollector.GetCombinedSideFaceLengths");
            // Each exterior side face replaces the box, so the result is Max of the last face's UV
            // box. With no faces, or after an exception, it is Max of a newly constructed box.
            BoundingBoxUV maxUV = new BoundingBoxUV();
            {
                try
                {
                    IList<Reference> sidefaces = HostObjectUtils.GetSideFaces(obj, ShellLayerType.Exterior);
                    foreach (var sf in sidefaces)
                    {
                        Face f = obj.GetGeometryObjectFromReference(sf) as Face;
                        maxUV = f.GetBoundingBox();
                    }
                }
                catch (Exception ex) { Logger.LogWarning(ex); }
                return maxUV.Max;
            }
        }
        private static UV GetCombinedTopFaceLengths(HostObject obj)
        {
            Logger.LogDebug("ParameterCollector.GetCombinedTopFaceLengths");
            // Same rule as for side faces: the last top face's UV box decides the result.
            BoundingBoxUV maxUV = new BoundingBoxUV();
            {
                try
                {
                    IList<Reference> topFaces = HostObjectUtils.GetTopFaces(obj);

                    foreach (var sf in topFaces)
                    {
                        Face f = obj.GetGeometryObjectFromReference(sf) as Face;
                        maxUV = f.GetBoundingBox();
                    }
                }
                catch (Exception ex) { Logger.LogWarning(ex); }
                return maxUV.Max;
            }
        }
        private static void getConstraints(Document doc) // for debug purposes
        {
            Logger.LogDebug("ParameterCollector.getConstraints");
            string message = "";
            int i = 1;
            foreach (Dimension dimension in new FilteredElementCollector(doc)
                .OfClass(typeof(Dimension)).Cast<Dimension>())
            {
                // Single-segment dimensions report NumberOfSegments 0 and are listed when locked.
                // Multi-segment dimensions list each locked segment, and each of those lines
                // carries the whole dimension's reference names.
                if (dimension.NumberOfSegments == 0 && dimension.IsLocked)
                {
                    message = message + i + ": id = " + dimension.Id.Value() + " " + getReferenceNames(doc, dimension.References) + Environment.NewLine;
                    i++;
                }
                else if (dimension.NumberOfSegments > 1)
                {
                    foreach (DimensionSegment seg in dimension.Segments)
                    {
                        if (seg.IsLocked)
                        {
                            message = message + i + ": id = " + dimension.Id.Value() + " " + getReferenceNames(doc, dimension.References) + " - segment" + Environment.NewLine;
                            i++;
                        }
                    }
                }
            }
            if (message == "")
                message = "No locked dimensions";
            // Results are shown in a Revit task dialog, which reads "No locked dimensions" when
            // nothing matched.
            Autodesk.Revit.UI.TaskDialog dialog = new Autodesk.Revit.UI.TaskDialog("Locked Dimensions")
            {
                MainContent = message
            };
            dialog.Show();
        }

        private static string GetAssemblyVersionShort()
        {
            Logger.LogDebug("ParameterCollector.GetAssemblyVersionShort");
            string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            var splitArray = RegexProcessing.SplitStringWithTimeout(version, ".");
            return splitArray[0] + "." + splitArray[1] + "." + splitArray[2];
        }
        private static string getReferenceNames(Document doc, ReferenceArray ra)
        {
            Logger.LogDebug("ParameterCollector.getReferenceNames");
            string names = "";
            foreach (Reference re in ra)
            {
                Element elem = doc.GetElement(re);
                if (elem.Category != null)
                    names = names + "(" + elem.Category.Name + ") ";
                names = names + elem.Name + " & ";
            }
            // E.g. two references build "(Walls) Basic Wall & (Doors) Single & ", and removing the
            // last three characters leaves "(Walls) Basic Wall & (Doors) Single".
            names = names.Remove(names.Length - 3); // removes last " & "
            return names;
        }
        private static string GetFloorArea(Element fl)
        {
            Logger.LogDebug("ParameterCollector.GetFloorArea");
            return "#0.00";
        }
        internal static double GetWallLength(Element wa)
        {
            Logger.LogDebug("ParameterCollector.GetWallLength");
            LocationCurve r = wa.Location as LocationCurve;
            XYZ p1 = r.Curve.GetEndPoint(0);
            XYZ p2 = r.Curve.GetEndPoint(1);
            // Straight distance between the location curve's endpoints in internal units, so a
            // curved wall gives its chord rather than its arc length.
            return p2.DistanceTo(p1);
        }

        internal static string GetRoundedLength(Element e)
        {
            Logger.LogDebug("ParameterCollector.GetRoundedLength");
            LocationCurve r = e.Location as LocationCurve;
            XYZ p1 = r.Curve.GetEndPoint(0);
            XYZ p2 = r.Curve.GetEndPoint(1);
            var len = p2.DistanceTo(p1);
            // Rounded up to a whole unit before formatting, e.g. 12.3 gives "13.00" and 12.0 stays
            // "12.00".
            return Math.Ceiling(len).ToString("0.00");
        }

        private static string GetSwing(Element e)
        {
            Logger.LogDebug("ParameterCollector.GetSwing");
            return e.LookupParameter("Swing").AsString();
        }
        private static string GetWallFunction(Element e, Document doc)
        {
            Logger.LogDebug("ParameterCollector.GetWallFunction");
            ElementId typeId = e.GetTypeId();
            ElementType eType = doc.GetElement(typeId) as ElementType;
            // The function is read from the wall's type, not the instance, and returned as the
            // WallFunction enum name.
            Parameter fun = eType.get_Parameter(BuiltInParameter.FUNCTION_PARAM);
            return ((WallFunction)fun.AsInteger()).ToString();
        }

        private static string GetDoorFunction(Element e)
        {
            Logger.LogDebug("ParameterCollector.GetDoorFunction");
            string doorFunction = "";
            try
            {
                // Get the door function parameter
                Parameter fun = e.get_Parameter(BuiltInParameter.FUNCTION_PARAM);
                if (fun != null)
                {
                    // Returns the raw integer as text. The text is empty when the parameter is
                    // absent or reading it throws.
                    doorFunction = fun.AsInteger().ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
            }

            return doorFunction;
        }

        private static string GetFamilyType(Element e)
        {
            Logger.LogDebug("ParameterCollector.GetFamilyType");
            FamilyInstance doorObject = e as FamilyInstance;
            // Returns the family name of the instance's symbol, which requires the element to be a
            // FamilyInstance.
            return doorObject.Symbol.Family.Name;
        }
        private static string GetFunction(Parameter p)
        {
            Logger.LogDebug("ParameterCollector.GetFunction");
            return ((WallFunction)p.AsInteger()).ToString();
        }

        private static string GetEnumVal(Parameter p, string elemType)
        {
            Logger.LogDebug("ParameterCollector.GetEnumVal");
            // For parameters of type integer, those which store an enum value, we get the value as the enum value, not an integer.            
            switch (elemType.ToLower())
            {
                case "walls":
                    if (p.Definition.Name == "Location Line")
                    {
                        return ((WallLocationLine)p.AsInteger()).ToString();
                    }
                    break;
                case "doors":
                    // Door Function 0 gives "Interior" and 1 gives "Exterior". Any other value, or
                    // a different parameter name, gives empty text.
                    if (p.Definition.Name == "Function")
                    {
                        try
                        {
                            if (p.AsInteger().ToString() == "0")
                            {
                                return "Interior";
                            }
                            else if (p.AsInteger().ToString() == "1")
                            {
                                return "Exterior";
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogWarning(ex);
                            return string.Empty;
                        }
                    }
                    return string.Empty;
                default:
                    // Possibly the user is trying something else
                    return string.Empty;
            }
            // Reached only from the walls branch when the name is not "Location Line". Function
            // and Structural Usage are then mapped through their enums.
            if (p.Definition.Name == "Function")
            {
                return ((WallFunction)p.AsInteger()).ToString();
            }
            if (p.Definition.Name == "Structural Usage")
            {
                return ((Autodesk.Revit.DB.Structure.StructuralWallUsage)p.AsInteger()).ToString();
            }

            return string.Empty; // if all this passes we don't know.
        }

        private static string GetStrUsage(Parameter p)
        {
            Logger.LogDebug("ParameterCollector.GetStrUsage");
            return p.AsInteger().ToString();
        }
        private static class Core
        {
            public static (string, ScanResult) ScanGeometry(Parameter para, ref Document document, Condition cond)
            {
                Logger.LogDebug("ParameterCollector.Core.ScanGeometry");
                // Without a gross-area condition the raw double is returned in internal units, to
                // be converted later by ConvertToMetric. Gross area is delegated with no material
                // id.
                if (null == cond || !cond.UseGrossArea)
                    return (para.AsDouble().ToString(), ScanResult.direct);
                else
                    return GrossAreaSupport.CalculateGrossArea(document, para, null, para.Element.Id, cond);
            }
            public static (string, ScanResult) ScanMaterial(Parameter para, ref Document document, Condition cond, string defValue, ICollection<ElementId> matIds)
            {
                Logger.LogDebug("ParameterCollector.Core.ScanMaterial");
                (string defValue, ScanResult response) me = (defValue, ScanResult.unspecified);
                // A null condition, null text or an omit suffix returns the incoming default with
                // an unspecified source.
                if (null != cond && null != cond.Value && !cond.Value.EndsWith("--omit materials"))
                {
                    // Picks the last material id whose name equals the condition text or is
                    // contained in it, e.g. "Concrete Material" matches "Concrete". If nothing
                    // matches, the result is null and the geometry scan runs instead.
                    ElementId mId = matIds.Where(x => para.Element.Document.GetElement(x).Name == cond.Value || cond.Value.Contains(para.Element.Document.GetElement(x).Name)).LastOrDefault();
                    if (mId != null)
                    {
                        if (para.Definition.GetDataType() == SpecTypeId.Area)
                        {
                            if (!cond.UseGrossArea)
                                me = (para.Element.GetMaterialArea(mId, false).ToString(), ScanResult.material);
                            else
                                me = GrossAreaSupport.CalculateGrossArea(document, para, mId, para.Element.Id, cond);
                        }
                        else if (para.Definition.GetDataType() == SpecTypeId.Volume)
                        {
                            me = (para.Element.GetMaterialVolume(mId).ToString(), ScanResult.material);
                        }
                        else if (para.Definition.GetDataType() == SpecTypeId.Length)
                        {
                            // Length parameters get this material's volume divided by its area,
                            // e.g. 2.0 / 10.0 gives 0.2.
                            me = ((para.Element.GetMaterialVolume(mId) / para.Element.GetMaterialArea(mId, false)).ToString(), ScanResult.material);

                        }
                        else if (para.Definition.GetDataType() == SpecTypeId.Number)
                        {
                            // Number parameters give the raw double as direct. Any other data type
                            // keeps the default with an unspecified source.
                            me = (para.AsDouble().ToString(), ScanResult.direct);
                        }
                    }
                    else
                    {
                        me = ScanGeometry(para, ref document, cond);
                    }
                }
                return me;
            }
        }
        private static class Utility
        {
            public static (string, ScanResult) ConvertToMetric(Parameter para, ref Document document, (string defValue, ScanResult storage) defValue)
            {
                Logger.LogDebug("ParameterCollector.Utility.ConvertToMetric");
                try
                {
                    // Only text that parses as a double in the current culture is converted, using
                    // the parameter's data type. E.g. "12.5" for a length parameter goes through
                    // the helper, while "Interior" passes unchanged with its source. A failed
                    // conversion is logged and the original pair is returned.
                    if (double.TryParse(defValue.defValue, out double numericValue))
                    {
                        double f = Helpers.Utils.Conversion.AutoConvertValueUnitFromInternalToProjectSetting(
                        numericValue, para.Definition.GetDataType(), document);
                        return (f.ToString(), defValue.storage);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(ex);
                    // If this fails lets just keep moving on.
                }
                return defValue;
            }
        }
    }
}
