/*
 * Evaluates a text rule, such as "name = wall* and width > 200 or material = concrete", against a
 * Revit element and, optionally, a material, and returns whether the element matches. The public
 * entry points use the NewWay flag to choose between two evaluators. The nested ParseConditionOld
 * class handles each test in its own operator-specific method, which looks at instance parameters
 * before type parameters. _parseConditionNEW instead builds one table of tests per OR section: it
 * settles name, type and material tests first, then reads instance parameters, and finally reads
 * type parameters for any tests still open. Both evaluators lower-case and trim the rule, split it
 * on " or " and then on " and ", and match text with the same anchored, case-insensitive wildcard
 * pattern. Both read parameter values as text through ParameterCollector.GetParameterInformation,
 * and both log any exception and return false.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ZENRERO.Revit.Business;
using static ZENRERO.Revit.Helpers.Utils;
using System;
using System.Text.RegularExpressions;

namespace ZENRERO.Revit.ScanningEngine;

/// <summary>
/// The class holds no fields. Each public call receives the rule text, element, document and
/// element-type label as arguments, so evaluations share no state and can run in any order.
/// </summary>
internal class Parsing
{
    /// <summary>
    /// Parse the condition for scanning
    /// </summary>
    /// <param name="elem"></param>
    /// <param name="ConditionString"></param>
    /// <returns></returns>
    internal static bool parseCondition(string ConditionString, Element elem, UIDocument uiDoc, string elemType,
        bool NewWay
    )
    {
        // Every evaluation step writes a debug log line with its method name, so a debug log shows
        // the exact path a rule took through the evaluators.
        Logger.LogDebug("Parsing.parseCondition");

        bool conditionValid = false;
        // A null material means the rule is judged on the element alone. Name tests use the
        // element's Name, a "material = x" test is false and a "material != x" test is true in
        // both evaluators.
        Element material = null;

        // NewWay chooses the evaluator. Both accept the same "or", "and" and comparison grammar,
        // but only the NEW path understands " in " ranges. They also differ on edge cases, such as
        // which operator wins when several appear in one test: the OLD path takes the first in its
        // list, the NEW path the last.
        if (NewWay)
        {
            // The argument orders differ: the NEW evaluator takes uiDoc before elemType and
            // material, while the OLD one takes elemType and material before uiDoc.
            conditionValid = _parseConditionNEW(ConditionString, elem, uiDoc, elemType, material);
        }
        else
        {
            conditionValid = _parseConditionOLD(ConditionString, elem, elemType, material, uiDoc);
        }

        // Both evaluators catch every exception and return false. The caller therefore cannot tell
        // a malformed rule from a rule that simply does not match; only the logged warning shows
        // the difference.
        return conditionValid;
    }

    /// <summary>
    /// Same as above, but name and "!=" name tests are matched against the given material's name
    /// instead of the element's.
    /// </summary>
    internal static bool parseCondition(string ConditionString, Element elem, UIDocument uiDoc, string elemType,
        Element material,
        bool NewWay
    )
    {
        Logger.LogDebug("Parsing.parseCondition");

        bool conditionValid = false;

        // With a material given, a "type" test can never match, so "=" is false and "!=" is true,
        // and "material" tests compare against material.Name. A "name =" test on rooms still goes
        // to the room's parameters rather than to the material.
        if (NewWay)
        {
            conditionValid = _parseConditionNEW(ConditionString, elem, uiDoc, elemType, material);
        }
        else
        {
            conditionValid = _parseConditionOLD(ConditionString, elem, elemType, material, uiDoc);
        }

        return conditionValid;
    }

    /// <summary>
    /// Parse the Qty for scanning
    /// </summary>
    /// <param name="elem"></param>
    /// <param name="QtyString"></param>
    /// <returns></returns>
    internal static bool parseQty(string QtyString, Element elem, UIDocument uiDoc, string elemType, bool NewWay)
    {
        Logger.LogDebug("Parsing.parseQty");

        bool qtyValid = false;
        // The quantity text is evaluated with exactly the same grammar and evaluators as a
        // condition, with no material. The result is only a match flag; no number is produced
        // here.
        Element material = null;

        if (NewWay)
        {
            qtyValid = _parseConditionNEW(QtyString, elem, uiDoc, elemType, material);
        }
        else
        {
            qtyValid = _parseConditionOLD(QtyString, elem, elemType, material, uiDoc);
        }

        // True only when the quantity rule matches the element. Exceptions inside the evaluators
        // have already been turned into false.
        return qtyValid;
    }

    /// <summary>
    /// Each test is handled by an operator-specific method that returns the string "true" or
    /// "false". Parameter tests search the element's own parameters first and fall back to its
    /// ElementType's parameters when the instance search does not settle the test.
    /// </summary>
    private static class ParseConditionOld
    {
        /// <summary>
        /// Returns true when any OR section has all its AND conditions true. Each condition is
        /// evaluated independently against the instance first and then the type.
        /// </summary>
        internal static bool EvaluateOrSections(string ConditionString, Element elem, string elemType,
            Element material, UIDocument uiDoc)
        {
            Logger.LogDebug("Parsing.EvaluateOrSections");

            // The rule is split on " or " first and then each part on " and ", so "and" binds
            // tighter. For example, "a = 1 or b = 2 and c = 3" means a=1 OR (b=2 AND c=3). The
            // first OR section whose AND tests all give "true" ends the evaluation with true.
            string[] orSections = RegexProcessing.SplitStringWithTimeout(ConditionString, " or ");
            // Keywords are split wherever they occur, including inside values. "name = door or
            // window" becomes the sections "name = door" and "window", and the second has no
            // operator.
            foreach (string conditionSection in orSections)
            {
                // Trimming removes spaces left at a section's ends when a keyword is surrounded by
                // more than one space.
                string[] andConditions = RegexProcessing.SplitStringWithTimeout(conditionSection.Trim(), " and ");
                // Starts true, so a section passes unless at least one of its tests reports
                // "false".
                bool conditionValid = true;

                // A split always returns at least one element, so this is always entered. An empty
                // section becomes one condition with no operator, which stays "false".
                if (andConditions.Length > 0)
                {
                    // The whole rule text, not just this section, is passed down. It ends up in
                    // the Condition handed to GetParameterInformation for every parameter read.
                    string[] results = EvaluateConditions(andConditions, elem, elemType, material, uiDoc,
                        ConditionString);
                    // There is no early exit, because EvaluateConditions has already evaluated
                    // every test in the section. An exception from any one test, such as a failed
                    // number conversion, ends the whole rule as false, even when a later OR
                    // section would have matched.
                    for (int j = 0; j < results.Length; ++j)
                    {
                        if (results[j] == "false")
                        {
                            conditionValid = false;
                        }
                    }
                }

                if (conditionValid)
                {
                    return true;
                }
            }

            // Reached only when every OR section had at least one failing test.
            return false;
        }

        /// <summary>
        /// Returns "true" or "false" for each condition. A condition with no known operator stays
        /// "false".
        /// </summary>
        private static string[] EvaluateConditions(string[] Conditions, Element elem, string elemType,
            Element material, UIDocument uiDoc, string ConditionString)
        {
            Logger.LogDebug("Parsing.EvaluateConditions");

            // One result string per AND test, kept in the same order as Conditions.
            string[] resultString = new string[Conditions.Length];
            for (int i = 0; i < Conditions.Length; ++i)
            {
                // This default remains for a test that contains none of the operators, such as a
                // bare word like "wall", so that test makes its section fail.
                resultString[i] = "false";

                // Operators are tried in this order and the first one found wins. " > " never
                // occurs inside " >= " because the characters differ after the ">", so the ">="
                // and "<=" branches are still reachable. They are tried after " = " though, and "
                // >= " does not contain " = " since there is no space before the "=".
                if (Conditions[i].Contains(" != "))
                {
                    resultString[i] = EvaluateNotEquals(Conditions[i], elem, elemType, material, uiDoc,
                        ConditionString);
                }
                else if (Conditions[i].Contains(" = "))
                {
                    // " = " is tried before the comparison operators, so a test such as "mark = a
                    // > b" is an equality test with the value "a > b".
                    resultString[i] = EvaluateEquals(Conditions[i], elem, elemType, material, uiDoc, ConditionString);
                }
                else if (Conditions[i].Contains(" > "))
                {
                    resultString[i] = EvaluateGreaterThan(Conditions[i], elem, elemType, material, uiDoc,
                        ConditionString);
                }
                else if (Conditions[i].Contains(" < "))
                {
                    resultString[i] = EvaluateLessThan(Conditions[i], elem, elemType, material, uiDoc, ConditionString);
                }
                else if (Conditions[i].Contains(" >= "))
                {
                    resultString[i] = EvaluateGreaterThanOrEqual(Conditions[i], elem, elemType, material, uiDoc,
                        ConditionString);
                }
                else if (Conditions[i].Contains(" <= "))
                {
                    resultString[i] = EvaluateLessThanOrEqual(Conditions[i], elem, elemType, material, uiDoc,
                        ConditionString);
                }
            }

            return resultString;
        }

        /// <summary>
        /// Splits on " != ". A missing right-hand side makes parts[1] throw, which the caller turns
        /// into a false rule.
        /// </summary>
        private static string EvaluateNotEquals(string condition, Element elem, string elemType, Element material,
            UIDocument uiDoc, string ConditionString)
        {
            Logger.LogDebug("Parsing.EvaluateNotEquals");

            // Only the first two pieces are used. In "mark != a != b" the value is "a" and the
            // rest is ignored.
            string[] parts = RegexProcessing.SplitStringWithTimeout(condition, " != ");
            string paramName = parts[0].ToLower();
            string paramValue = parts[1];

            // "name", "type" and "material" are reserved words, so a "!=" test can never reach a
            // parameter with one of those names. Unlike "=", there is no room exception for "name"
            // here.
            switch (paramName)
            {
                case "name":
                    return EvaluateNotEqualsName(paramValue, elem, material);
                case "type":
                    return EvaluateNotEqualsType(paramValue, elem, material);
                case "material":
                    return EvaluateNotEqualsMaterial(paramValue, material);
                default:
                    // Any other word on the left is taken as a parameter name and looked up on the
                    // instance, then on the type.
                    return EvaluateNotEqualsParameter(paramName, paramValue, elem, elemType, material, uiDoc,
                        ConditionString);
            }
        }

        /// <summary>
        /// Returns "false" when the chosen name matches the wildcard pattern, and "true" otherwise.
        /// The chosen name is the material's when a material is given, and the element's when not.
        /// </summary>
        private static string EvaluateNotEqualsName(string paramValue, Element elem, Element material)
        {
            Logger.LogDebug("Parsing.EvaluateNotEqualsName");

            // Wildcard matching: the value is escaped, then the escaped "*" becomes ".*" and "?"
            // becomes ".", anchored at both ends and case-insensitive. For example, "wall*"
            // matches "Wall 200mm" but not "Basic Wall".
            Regex re = RegexProcessing.CreateRegexWithTimeout("^" + Regex.Escape(paramValue).Replace("\\*", ".*")
                    .Replace("\\?", ".") + "$",
                RegexOptions.IgnoreCase
            );
            // When a material is being tested, "name" refers to the material's name instead of the
            // element's name.
            if (material == null)
            {
                if (re.IsMatch(elem.Name))
                {
                    return "false";
                }
            }
            else
            {
                if (re.IsMatch(material.Name))
                {
                    return "false";
                }
            }

            // The pattern is anchored at both ends, so a partial match is not enough: "wall"
            // without a star does not match "Wall 200mm".
            return "true";
        }

        private static string EvaluateNotEqualsType(string paramValue, Element elem, Element material)
        {
            Logger.LogDebug("Parsing.EvaluateNotEqualsType");

            Regex re = RegexProcessing.CreateRegexWithTimeout("^" + Regex.Escape(paramValue).Replace("\\*", ".*")
                    .Replace("\\?", ".") + "$",
                RegexOptions.IgnoreCase
            );
            // With a material present, a "type" test never matches, so "!=" gives true. The test
            // compares against the element's Name.
            if (material == null && re.IsMatch(elem.Name))
            {
                return "false";
            }

            return "true";
        }

        private static string EvaluateNotEqualsMaterial(string paramValue, Element material)
        {
            Logger.LogDebug("Parsing.EvaluateNotEqualsMaterial");

            Regex re = RegexProcessing.CreateRegexWithTimeout("^" + Regex.Escape(paramValue).Replace("\\*", ".*")
                    .Replace("\\?", ".") + "$",
                RegexOptions.IgnoreCase
            );
            // With no material, a material "!=" test is always true.
            if (material != null && re.IsMatch(material.Name))
            {
                return "false";
            }

            return "true";
        }

        /// <summary>
        /// The operator was "!=" and the left side was not a reserved word, so the parameter's
        /// display text decides.
        /// </summary>
        private static string EvaluateNotEqualsParameter(string paramName, string paramValue, Element elem,
            string elemType, Element material,
            UIDocument uiDoc, string ConditionString
        )
        {
            Logger.LogDebug("Parsing.EvaluateNotEqualsParameter");

            // The pattern is built once and reused for the instance lookup and, when needed, the
            // type lookup.
            Regex re = RegexProcessing.CreateRegexWithTimeout("^" + Regex.Escape(paramValue).Replace("\\*", ".*")
                    .Replace("\\?", ".") + "$",
                RegexOptions.IgnoreCase
            );

            string result;
            // The instance parameter is checked first. The type parameter is only consulted when
            // the instance has no parameter of that name. If neither has it, "!=" counts as true.
            if (IsParameterNotEqualsInInstance(elem, paramName, re, elemType, uiDoc, ConditionString, out result))
                return result;
            if (IsParameterNotEqualsInType(elem, paramName, re, elemType, uiDoc, ConditionString, out result))
                return result;

            return "true";
        }

        /// <summary>
        /// Searches the element's own parameters for the name. On a hit, result says whether the
        /// value does not match; the return value only says whether the name was found.
        /// </summary>
        private static bool IsParameterNotEqualsInInstance(Element elem, string paramName, Regex re, string elemType,
            UIDocument uiDoc,
            string ConditionString, out string result
        )
        {
            Logger.LogDebug("Parsing.IsParameterNotEqualsInInstance");

            // Parameters are searched in the order Revit enumerates them, and the first one whose
            // name matches decides. Any later parameter with the same name is never looked at.
            foreach (Parameter param in elem.Parameters)
            {
                if (param.Definition.Name.Equals(paramName, StringComparison.OrdinalIgnoreCase))
                {
                    // The parameter's display value is lower-cased before matching. The regex is
                    // case-insensitive anyway.
                    bool match = re.IsMatch(ParameterCollector
                        .GetParameterInformation(param, uiDoc.Document, elemType, new Condition { Value = ConditionString }).Item1
                        .ToLower());
                    // The match is inverted for "!=": a matching value gives "false".
                    result = match ? "false" : "true";
                    // Returning true tells the caller a parameter was found, so result holds the
                    // answer and the type is not searched.
                    return true;
                }
            }

            // This null is never read, because the caller uses result only when the method returns
            // true.
            result = null;
            return false;
        }

        /// <summary>
        /// The same search on the element's ElementType, used only when the instance has no
        /// parameter of that name.
        /// </summary>
        private static bool IsParameterNotEqualsInType(Element elem, string paramName, Regex re, string elemType,
            UIDocument uiDoc, string ConditionString, out string result
        )
        {
            Logger.LogDebug("Parsing.IsParameterNotEqualsInType");

            ElementId elementTypeId = elem.GetTypeId();
            // When the element has no type, GetElement does not return an ElementType, the pattern
            // match fails and the lookup reports not found.
            if (uiDoc.Document.GetElement(elementTypeId) is ElementType elementType)
            {
                // The same first-match rule as the instance search, applied to the type's
                // parameters.
                foreach (Parameter param in elementType.Parameters)
                {
                    if (param.Definition.Name.Equals(paramName, StringComparison.OrdinalIgnoreCase))
                    {
                        bool match = re.IsMatch(ParameterCollector.GetParameterInformation(param, uiDoc.Document, elemType, new Condition { Value = ConditionString }).Item1
                            .ToLower());
                        result = match ? "false" : "true";
                        return true;
                    }
                }
            }

            result = null;
            return false;
        }


        /// <summary>
        /// "=" tests on name, type and material use the wildcard match. Any other name is a
        /// parameter lookup.
        /// </summary>
        private static string EvaluateEquals(string condition, Element elem, string elemType, Element material,
            UIDocument uiDoc, string ConditionString)
        {
            Logger.LogDebug("Parsing.EvaluateEquals");

            // As with "!=", only the first two pieces are used, so "mark = a = b" tests the value
            // "a".
            string[] parts = RegexProcessing.SplitStringWithTimeout(condition, " = ");
            string paramName = parts[0].ToLower();
            string paramValue = parts[1];

            // For rooms, a "name" test skips the element name and falls through to the room's
            // "name" parameter lookup.
            if (paramName == "name" && elemType.ToLower() != "room" && elemType.ToLower() != "rooms")
            {
                return EvaluateEqualsName(paramValue, elem, material);
            }

            if (paramName == "type")
            {
                return EvaluateEqualsType(paramValue, elem, material);
            }

            if (paramName == "material")
            {
                return EvaluateEqualsMaterial(paramValue, material);
            }

            // The room check lower-cases elemType, so "Room", "ROOMS" and similar labels all reach
            // this line for a "name" test.
            return EvaluateEqualsParameter(paramName, paramValue, elem, elemType, material, uiDoc, ConditionString);
        }

        private static string EvaluateEqualsName(string paramValue, Element elem, Element material)
        {
            Logger.LogDebug("Parsing.EvaluateEqualsName");

            Regex re = RegexProcessing.CreateRegexWithTimeout("^" + Regex.Escape(paramValue).Replace("\\*", ".*")
                    .Replace("\\?", ".") + "$",
                RegexOptions.IgnoreCase
            );
            if (material == null)
            {
                if (re.IsMatch(elem.Name))
                {
                    return "true";
                }
            }
            else
            {
                if (re.IsMatch(material.Name))
                {
                    return "true";
                }
            }

            // With a material given, only the material's name is tested, so an element whose own
            // name matches still gets "false" here.
            return "false";
        }

        private static string EvaluateEqualsType(string paramValue, Element elem, Element material)
        {
            Logger.LogDebug("Parsing.EvaluateEqualsType");

            Regex re = RegexProcessing.CreateRegexWithTimeout("^" + Regex.Escape(paramValue).Replace("\\*", ".*")
                    .Replace("\\?", ".") + "$",
                RegexOptions.IgnoreCase
            );
            // With a material present this is always false, mirroring the "!=" type test, which is
            // then always true.
            if (material == null && re.IsMatch(elem.Name))
            {
                return "true";
            }

            return "false";
        }

        private static string EvaluateEqualsMaterial(string paramValue, Element material)
        {
            Logger.LogDebug("Parsing.EvaluateEqualsMaterial");

            Regex re = RegexProcessing.CreateRegexWithTimeout("^" + Regex.Escape(paramValue).Replace("\\*", ".*")
                    .Replace("\\?", ".") + "$",
                RegexOptions.IgnoreCase
            );
            // "material = x" can be true only while a material is being tested. For plain element
            // scans it is false.
            if (material != null && re.IsMatch(material.Name))
            {
                return "true";
            }

            return "false";
        }

        private static string EvaluateEqualsParameter(string paramName, string paramValue, Element elem,
            string elemType, Element material,
            UIDocument uiDoc, string ConditionString
        )
        {
            Logger.LogDebug("Parsing.EvaluateEqualsParameter");

            Regex re = RegexProcessing.CreateRegexWithTimeout("^" + Regex.Escape(paramValue).Replace("\\*", ".*")
                    .Replace("\\?", ".") + "$",
                RegexOptions.IgnoreCase
            );

            string result;
            // The instance is checked first. A matching-name instance parameter settles the test,
            // even if the type has a parameter of the same name with another value.
            if (IsParameterEqualsInInstance(elem, paramName, re, elemType, uiDoc, ConditionString, out result))
                return result;
            if (IsParameterEqualsInType(elem, paramName, re, elemType, uiDoc, ConditionString, out result))
                return result;

            // When no instance or type parameter has the name, "=" counts as false.
            return "false";
        }

        /// <summary>
        /// Mirror of the "!=" instance search, with the match result kept rather than inverted.
        /// </summary>
        private static bool IsParameterEqualsInInstance(Element elem, string paramName, Regex re, string elemType,
            UIDocument uiDoc,
            string ConditionString, out string result
        )
        {
            Logger.LogDebug("Parsing.IsParameterEqualsInInstance");

            foreach (Parameter param in elem.Parameters)
            {
                if (param.Definition.Name.Equals(paramName, StringComparison.OrdinalIgnoreCase))
                {
                    bool match = re.IsMatch(ParameterCollector
                        .GetParameterInformation(param, uiDoc.Document, elemType, new Condition { Value = ConditionString }).Item1
                        .ToLower());
                    result = match ? "true" : "false";
                    return true;
                }
            }

            result = null;
            return false;
        }

        private static bool IsParameterEqualsInType(Element elem, string paramName, Regex re, string elemType,
            UIDocument uiDoc, string ConditionString, out string result
        )
        {
            Logger.LogDebug("Parsing.IsParameterEqualsInType");

            ElementId elementTypeId = elem.GetTypeId();
            if (uiDoc.Document.GetElement(elementTypeId) is ElementType elementType)
            {
                foreach (Parameter param in elementType.Parameters)
                {
                    if (param.Definition.Name.Equals(paramName, StringComparison.OrdinalIgnoreCase))
                    {
                        bool match = re.IsMatch(ParameterCollector.GetParameterInformation(param, uiDoc.Document, elemType, new Condition { Value = ConditionString }).Item1
                            .ToLower());
                        result = match ? "true" : "false";
                        return true;
                    }
                }
            }

            result = null;
            return false;
        }


        /// <summary>
        /// "&gt;" compares numerically. When no parameter has the name, the result is false.
        /// </summary>
        private static string EvaluateGreaterThan(string condition, Element elem, string elemType, Element material,
            UIDocument uiDoc, string ConditionString)
        {
            Logger.LogDebug("Parsing.EvaluateGreaterThan");

            // Splitting on " > " gives the parameter name and the number to compare with. Only the
            // first two pieces are used.
            string[] parts = RegexProcessing.SplitStringWithTimeout(condition, " > ");
            string paramName = parts[0].ToLower();
            string paramValue = parts[1];

            string result;
            if (IsParameterGreaterThanInInstance(elem, paramName, paramValue, elemType, uiDoc, ConditionString,
                    out result
                ))
                return result;
            if (IsParameterGreaterThanInType(elem, paramName, paramValue, elemType, uiDoc, ConditionString, out result))
                return result;

            return "false";
        }

        private static bool IsParameterGreaterThanInInstance(Element elem, string paramName, string paramValue,
            string elemType, UIDocument uiDoc,
            string ConditionString, out string result
        )
        {
            Logger.LogDebug("Parsing.IsParameterGreaterThanInInstance");

            foreach (Parameter param in elem.Parameters)
            {
                // Only numeric storage types are compared on the instance. A text parameter of the
                // same name is skipped, so the type is searched instead.
                if (param.Definition.Name.Equals(paramName, StringComparison.OrdinalIgnoreCase) &&
                    (param.StorageType == StorageType.Double || param.StorageType == StorageType.Integer))
                {
                    double paramVal = Convert.ToDouble(ParameterCollector
                        .GetParameterInformation(param, uiDoc.Document, elemType, new Condition { Value = ConditionString }).Item1);
                    // The right-hand value is converted the same way. In a culture with "." as the
                    // decimal separator, "width > 2.5" with a parameter text of "3" gives 3 > 2.5,
                    // so "true"; a text of "2.5" gives "false".
                    double val = Convert.ToDouble(paramValue);
                    result = paramVal > val ? "true" : "false";
                    return true;
                }
            }

            result = null;
            return false;
        }

        private static bool IsParameterGreaterThanInType(Element elem, string paramName, string paramValue,
            string elemType, UIDocument uiDoc,
            string ConditionString, out string result
        )
        {
            Logger.LogDebug("Parsing.IsParameterGreaterThanInType");

            ElementId elementTypeId = elem.GetTypeId();
            if (uiDoc.Document.GetElement(elementTypeId) is ElementType elementType)
            {
                foreach (Parameter param in elementType.Parameters)
                {
                    // Unlike the instance check, the type check does not filter by storage type,
                    // so a text type parameter is converted and may throw.
                    if (param.Definition.Name.Equals(paramName, StringComparison.OrdinalIgnoreCase))
                    {
                        // The same conversion as the instance case. The first type parameter with
                        // the name decides.
                        double paramVal = Convert.ToDouble(ParameterCollector
                            .GetParameterInformation(param, uiDoc.Document, elemType, new Condition { Value = ConditionString }).Item1);
                        double val = Convert.ToDouble(paramValue);
                        result = paramVal > val ? "true" : "false";
                        return true;
                    }
                }
            }

            result = null;
            return false;
        }

        /// <summary>
        /// "&lt;" mirrors "&gt;": split, search the instance, then the type, and return "false"
        /// when neither has the parameter.
        /// </summary>
        private static string EvaluateLessThan(string condition, Element elem, string elemType, Element material,
            UIDocument uiDoc, string ConditionString)
        {
            Logger.LogDebug("Parsing.EvaluateLessThan");

            string[] parts = RegexProcessing.SplitStringWithTimeout(condition, " < ");
            string paramName = parts[0].ToLower();
            string paramValue = parts[1];

            string result;
            // Instance first, then type, with the first parameter found deciding.
            if (IsParameterLessThanInInstance(elem, paramName, paramValue, elemType, uiDoc, ConditionString, out result))
                return result;
            if (IsParameterLessThanInType(elem, paramName, paramValue, elemType, uiDoc, ConditionString, out result))
                return result;

            return "false";
        }

        private static bool IsParameterLessThanInInstance(Element elem, string paramName, string paramValue,
            string elemType, UIDocument uiDoc,
            string ConditionString, out string result
        )
        {
            Logger.LogDebug("Parsing.IsParameterLessThanInInstance");

            // Unlike the ">" instance search, any storage type qualifies here. A text parameter of
            // this name is used, and its value must convert to a number or the rule fails.
            foreach (Parameter param in elem.Parameters)
            {
                if (param.Definition.Name.Equals(paramName, StringComparison.OrdinalIgnoreCase))
                {
                    double paramVal = Convert.ToDouble(ParameterCollector
                        .GetParameterInformation(param, uiDoc.Document, elemType, new Condition { Value = ConditionString }).Item1);
                    double val = Convert.ToDouble(paramValue);
                    // The test is strict: "height < 10" with a value text of "10" gives "false".
                    result = paramVal < val ? "true" : "false";
                    return true;
                }
            }

            result = null;
            return false;
        }

        private static bool IsParameterLessThanInType(Element elem, string paramName, string paramValue,
            string elemType, UIDocument uiDoc,
            string ConditionString, out string result
        )
        {
            Logger.LogDebug("Parsing.IsParameterLessThanInType");

            ElementId elementTypeId = elem.GetTypeId();
            if (uiDoc.Document.GetElement(elementTypeId) is ElementType elementType)
            {
                foreach (Parameter param in elementType.Parameters)
                {
                    if (param.Definition.Name.Equals(paramName, StringComparison.OrdinalIgnoreCase))
                    {
                        double paramVal = Convert.ToDouble(ParameterCollector
                            .GetParameterInformation(param, uiDoc.Document, elemType, new Condition { Value = ConditionString }).Item1);
                        double val = Convert.ToDouble(paramValue);
                        result = paramVal < val ? "true" : "false";
                        return true;
                    }
                }
            }

            result = null;
            return false;
        }


        /// <summary>
        /// "&gt;=" returns "true" as soon as either the instance value or the type value satisfies
        /// the bound.
        /// </summary>
        private static string EvaluateGreaterThanOrEqual(string condition, Element elem, string elemType,
            Element material, UIDocument uiDoc,
            string ConditionString
        )
        {
            Logger.LogDebug("Parsing.EvaluateGreaterThanOrEqual");

            string[] parts = RegexProcessing.SplitStringWithTimeout(condition, " >= ");
            // The name is not lower-cased here, unlike ">" and "<". It still matches because the
            // whole rule was lower-cased in _parseConditionOLD before reaching here.
            string paramName = parts[0];
            string paramValue = parts[1];

            // A found but failing instance value still lets the type parameter decide. An instance
            // value of 5 and a type value of 20 make "x >= 10" true.
            if (IsInstanceParameterGreaterThanOrEqual(elem, paramName, paramValue, elemType, uiDoc, ConditionString))
            {
                return "true";
            }

            if (IsTypeParameterGreaterThanOrEqual(elem, paramName, paramValue, elemType, uiDoc, ConditionString))
            {
                return "true";
            }

            return "false";
        }

        /// <summary>
        /// Returns false both when the parameter is missing and when the comparison fails, so the
        /// type is tried in either case.
        /// </summary>
        private static bool IsInstanceParameterGreaterThanOrEqual(Element elem, string paramName, string paramValue,
            string elemType, UIDocument uiDoc, string ConditionString)
        {
            Logger.LogDebug("Parsing.IsInstanceParameterGreaterThanOrEqual");

            foreach (Parameter param in elem.Parameters)
            {
                // Matching uses equality after ToLower rather than OrdinalIgnoreCase. It still
                // matches because paramName arrives already lower-cased.
                if (param.Definition.Name.ToLower() == paramName && (param.StorageType == StorageType.Double ||
                                                                     param.StorageType == StorageType.Integer))
                {
                    double paramVal = Convert.ToDouble(ParameterCollector
                        .GetParameterInformation(param, uiDoc.Document, elemType, new Condition { Value = ConditionString }).Item1);
                    double val = Convert.ToDouble(paramValue);
                    // The bound is inclusive: "height >= 10" with a value text of "10" gives true.
                    return paramVal >= val;
                }
            }

            return false;
        }

        private static bool IsTypeParameterGreaterThanOrEqual(Element elem, string paramName, string paramValue,
            string elemType, UIDocument uiDoc, string ConditionString)
        {
            Logger.LogDebug("Parsing.IsTypeParameterGreaterThanOrEqual");

            ElementId elementTypeId = elem.GetTypeId();

            if (uiDoc.Document.GetElement(elementTypeId) is ElementType elementType)
            {
                foreach (Parameter param in elementType.Parameters)
                {
                    // The type search has no storage filter, so a text type parameter of this name
                    // is converted, and the conversion throws if the text is not numeric.
                    if (param.Definition.Name.ToLower() == paramName)
                    {
                        double paramVal = Convert.ToDouble(ParameterCollector
                            .GetParameterInformation(param, uiDoc.Document, elemType, new Condition { Value = ConditionString }).Item1);
                        double val = Convert.ToDouble(paramValue);
                        return paramVal >= val;
                    }
                }
            }

            return false;
        }

        private static string EvaluateLessThanOrEqual(string condition, Element elem, string elemType,
            Element material, UIDocument uiDoc,
            string ConditionString
        )
        {
            Logger.LogDebug("Parsing.EvaluateLessThanOrEqual");

            // Neither piece is lower-cased here. Name matching still works because the whole rule
            // was lower-cased before splitting.
            string[] parts = RegexProcessing.SplitStringWithTimeout(condition, " <= ");
            string paramName = parts[0];
            string paramValue = parts[1];

            // As with ">=", a failing instance value lets the type decide, so the result is true
            // if either value found satisfies the bound.
            if (IsInstanceParameterLessThanOrEqual(elem, paramName, paramValue, elemType, uiDoc, ConditionString))
            {
                return "true";
            }

            if (IsTypeParameterLessThanOrEqual(elem, paramName, paramValue, elemType, uiDoc, ConditionString))
            {
                return "true";
            }

            return "false";
        }

        private static bool IsInstanceParameterLessThanOrEqual(Element elem, string paramName, string paramValue,
            string elemType, UIDocument uiDoc, string ConditionString)
        {
            Logger.LogDebug("Parsing.IsInstanceParameterLessThanOrEqual");

            foreach (Parameter param in elem.Parameters)
            {
                // There is no storage filter on the instance side either, unlike ">" and ">=".
                if (param.Definition.Name.ToLower() == paramName)
                {
                    double paramVal = Convert.ToDouble(ParameterCollector
                        .GetParameterInformation(param, uiDoc.Document, elemType, new Condition { Value = ConditionString }).Item1);
                    double val = Convert.ToDouble(paramValue);
                    return paramVal <= val;
                }
            }

            return false;
        }

        private static bool IsTypeParameterLessThanOrEqual(Element elem, string paramName, string paramValue,
            string elemType, UIDocument uiDoc, string ConditionString)
        {
            Logger.LogDebug("Parsing.IsTypeParameterLessThanOrEqual");

            ElementId elementTypeId = elem.GetTypeId();

            if (uiDoc.Document.GetElement(elementTypeId) is ElementType elementType)
            {
                foreach (Parameter param in elementType.Parameters)
                {
                    if (param.Definition.Name.ToLower() == paramName)
                    {
                        double paramVal = Convert.ToDouble(ParameterCollector
                            .GetParameterInformation(param, uiDoc.Document, elemType, new Condition { Value = ConditionString }).Item1);
                        double val = Convert.ToDouble(paramValue);
                        return paramVal <= val;
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Older evaluator. An empty or whitespace rule is false, and a null rule throws and is caught
    /// as false.
    /// </summary>
    private static bool _parseConditionOLD(string ConditionString, Element elem, string elemType, Element material,
        UIDocument uiDoc
    )
    {
        Logger.LogDebug("Parsing._parseConditionOLD");

        try
        {
            // Everything is lower-cased first, so the operator and keyword tests can use
            // lower-case literals. Parameter values are compared in lower case too.
            ConditionString = ConditionString.ToLower().Trim();

            if (!string.IsNullOrEmpty(ConditionString))
            {
                // All parsing happens in the nested class. This wrapper only normalises the text
                // and turns exceptions into false.
                return ParseConditionOld.EvaluateOrSections(ConditionString, elem, elemType, material, uiDoc);
            }

            return false;
        }
        catch (Exception exc)
        {
            // Any failure, such as a missing operand or a non-numeric value, makes the rule false
            // for this element rather than stopping the scan.
            Logger.LogWarning(exc);
            return false;
        }
    }


    /// <summary>
    /// Single-pass evaluator that also supports " in " ranges. Instance parameters are read before
    /// type parameters, and a parameter matched once is not re-read from the type.
    /// </summary>
    private static bool _parseConditionNEW(string ConditionString, Element elem, UIDocument uiDoc,
        string elemType,
        Element material
    )
    {
        Logger.LogDebug("Parsing._parseConditionNEW");

        try
        {
            // Stays false unless some OR section passes all its tests.
            bool conditionValid = false;
            string[] sArry = null;

            // Lower-casing makes the keywords " or ", " and " and " in " match regardless of how
            // the user typed them.
            ConditionString = ConditionString.ToLower().Trim();

            // A null rule throws on ToLower above and is caught as false. An empty or all-space
            // rule skips parsing and returns false.
            if (!string.IsNullOrEmpty(ConditionString))
            {
                // The same " or " then " and " split as the OLD path, so keywords inside values
                // are split too.
                sArry = RegexProcessing.SplitStringWithTimeout(ConditionString, " or ");
                for (int i = 0; i < sArry.Length; i++)
                {
                    string sOrSection = sArry[i];
                    string[] sA2 = RegexProcessing.SplitStringWithTimeout(sOrSection.Trim(), " and ");
                    // Starts true and is cleared by the final check when any test in the section
                    // is not valid.
                    bool bConditionValid = true;

                    if (sA2.Length > 0)
                    {
                        // One entry per AND test, in the same order as sA2. Each entry holds the
                        // parameter text, the operator, the value and the flags that the passes
                        // below update.
                        ParamOperValValidity[] paramValVal = new ParamOperValValidity[sA2.Length];
                        /*
                         * Check for 1 operator in each string and obtain the parameter Data Type... 
                         */
                        for (int i2 = 0; i2 < sA2.Length; i2++)
                        {
                            // Operators are tried in list order and every one that occurs
                            // overwrites the entry, so the last match wins: " >= " and " <= " come
                            // after " > " and " < ", so "a >= 5" is stored as " >= " with value
                            // "5", not " > " with "= 5". A " != " test is also caught by " = "
                            // later only if the text contains " = " with spaces, which "a != b"
                            // does not.
                            string[] testOperator = new string[]
                                { " != ", " = ", " > ", " < ", " >= ", " <= ", " in " };

                            // There is no break on a match, so a value containing a later operator
                            // is split again by it. "name = built in unit" ends up as parameter
                            // "name = built", operator " in " and value "unit".
                            for (int i3 = 0; i3 < testOperator.Length; i3++)
                            {
                                if (sA2[i2].Contains(testOperator[i3]))
                                {
                                    // Only the first two pieces are kept, so text after a second
                                    // occurrence of the same operator is dropped.
                                    string[] paramVal = RegexProcessing.SplitStringWithTimeout(sA2[i2],
                                        testOperator[i3]
                                    );
                                    // The tuple holds the raw lower-cased text of the parameter
                                    // and value. A section with no recognised operator leaves its
                                    // slot null, and the later ".Operator" access throws, which
                                    // the outer catch turns into false.
                                    paramValVal[i2] = new ParamOperValValidity(paramVal[0], testOperator[i3],
                                        paramVal[1], false);
                                }
                            }
                        }

                        /*
                             * Evaluate againt the "=" before anything else
                            * For "Name", "Type" and "Material" ... if true the section is valid... 
                            * if all false... then look at all the parameters avaulable on the element...
                            */
                        bool atLeastOneConditionIsNotValid = false;
                        // First pass: "name", "type" and "material" tests are settled here without
                        // reading parameters. Entries marked as processed are skipped by the
                        // parameter passes that follow.
                        for (int i4 = 0; i4 < paramValVal.Length; ++i4)
                        {
                            Regex re;

                            // The first pass handles only "=" and "!=" on the words name, type and
                            // material. All other tests are left for the parameter passes.
                            if (paramValVal[i4].Operator == " = ")
                            {
                                //special case for  = false
                                if (paramValVal[i4].Parameter.ToLower() == "name" &&
                                    elemType.ToLower() != "room" && elemType.ToLower() != "rooms")
                                {
                                    // Marking the test processed keeps the parameter passes from
                                    // also matching it against a parameter called "name".
                                    paramValVal[i4].ParamHasBeenProcessed = true;
                                    re = RegexProcessing.CreateRegexWithTimeout("^" +
                                        Regex.Escape(paramValVal[i4].ValidValue).Replace("\\*", ".*")
                                            .Replace("\\?", ".") + "$",
                                        RegexOptions.IgnoreCase
                                    );
                                    if (material == null)
                                    {
                                        if (re.IsMatch(elem.Name))
                                        {
                                            paramValVal[i4].ConditionValid = true;
                                        }
                                    }
                                    else
                                    {
                                        if (re.IsMatch(material.Name))
                                        {
                                            paramValVal[i4].ConditionValid = true;
                                        }
                                    }
                                }
                                else if (paramValVal[i4].Parameter.ToLower() == "type")
                                {
                                    // As in the OLD path, "type" is matched against the element's
                                    // Name. With a material present, the test is marked processed
                                    // but never set valid.
                                    paramValVal[i4].ParamHasBeenProcessed = true;
                                    re = RegexProcessing.CreateRegexWithTimeout("^" +
                                        Regex.Escape(paramValVal[i4].ValidValue).Replace("\\*", ".*")
                                            .Replace("\\?", ".") + "$",
                                        RegexOptions.IgnoreCase
                                    );
                                    if (material == null)
                                    {
                                        if (re.IsMatch(elem.Name))
                                        {
                                            paramValVal[i4].ConditionValid = true;
                                        }
                                    }
                                }
                                else if (paramValVal[i4].Parameter.ToLower() == "material")
                                {
                                    // With no material, the test is marked processed but never set
                                    // valid.
                                    paramValVal[i4].ParamHasBeenProcessed = true;
                                    re = RegexProcessing.CreateRegexWithTimeout("^" +
                                        Regex.Escape(paramValVal[i4].ValidValue).Replace("\\*", ".*")
                                            .Replace("\\?", ".") + "$",
                                        RegexOptions.IgnoreCase
                                    );
                                    if (material != null)
                                    {
                                        if (re.IsMatch(material.Name))
                                        {
                                            paramValVal[i4].ConditionValid = true;
                                        }
                                    }
                                }
                            }
                            else if (paramValVal[i4].Operator == " != ")
                            {
                                // A "!=" test starts as true, and only a match makes it false. A
                                // false "!=" here stops the section before any parameter is read.
                                paramValVal[i4].ConditionValid = true; //by default... will be changed if there is a match
                                //special case for  != false
                                if (paramValVal[i4].Parameter.ToLower() == "name")
                                {
                                    // There is no room exception here: "name != x" always tests
                                    // the element's or the material's name, even for rooms.
                                    paramValVal[i4].ParamHasBeenProcessed = true;
                                    re = RegexProcessing.CreateRegexWithTimeout("^" +
                                        Regex.Escape(paramValVal[i4].ValidValue).Replace("\\*", ".*")
                                            .Replace("\\?", ".") + "$",
                                        RegexOptions.IgnoreCase
                                    );
                                    if (material == null)
                                    {
                                        if (re.IsMatch(elem.Name))
                                        {
                                            paramValVal[i4].ConditionValid = false;
                                        }
                                    }
                                    else
                                    {
                                        if (re.IsMatch(material.Name))
                                        {
                                            paramValVal[i4].ConditionValid = false;
                                        }
                                    }
                                }
                                else if (paramValVal[i4].Parameter.ToLower() == "type")
                                {
                                    // With a material present, "type != x" keeps its default true.
                                    paramValVal[i4].ParamHasBeenProcessed = true;
                                    re = RegexProcessing.CreateRegexWithTimeout("^" +
                                        Regex.Escape(paramValVal[i4].ValidValue).Replace("\\*", ".*")
                                            .Replace("\\?", ".") + "$",
                                        RegexOptions.IgnoreCase
                                    );
                                    if (material == null)
                                    {
                                        if (re.IsMatch(elem.Name))
                                        {
                                            paramValVal[i4].ConditionValid = false;
                                        }
                                    }
                                }
                                else if (paramValVal[i4].Parameter.ToLower() == "material")
                                {
                                    // With no material, "material != x" keeps its default true.
                                    paramValVal[i4].ParamHasBeenProcessed = true;
                                    re = RegexProcessing.CreateRegexWithTimeout("^" +
                                        Regex.Escape(paramValVal[i4].ValidValue).Replace("\\*", ".*")
                                            .Replace("\\?", ".") + "$",
                                        RegexOptions.IgnoreCase
                                    );
                                    if (material != null)
                                    {
                                        if (re.IsMatch(material.Name))
                                        {
                                            paramValVal[i4].ConditionValid = false;
                                        }
                                    }
                                }

                                // Only a failing "!=" blocks the parameter passes. A failing "="
                                // on name, type or material still lets them run, but the section
                                // fails in the final check anyway.
                                if (!paramValVal[i4].ConditionValid)
                                {
                                    atLeastOneConditionIsNotValid = true;
                                }
                            }
                        }

                        /*
                             * Check for real parameters according to the data type... 
                             */
                        if (!atLeastOneConditionIsNotValid)
                        {
                            // Set when a "!=" test matches a parameter. It stops the instance
                            // pass, skips the type pass and leaves that test invalid, so the
                            // section fails.
                            bool isConditionfalse = false;

                            // Parameters form the outer loop and tests the inner one, so each
                            // parameter is checked against every open test. A test is settled by
                            // the first parameter, in enumeration order, that has its name and
                            // qualifies for its operator.
                            foreach (Parameter param in elem.Parameters)
                            {
                                for (int i4 = 0; i4 < paramValVal.Length; ++i4)
                                {
                                    // Names compare exactly after lower-casing, so "width" matches
                                    // a parameter named "Width" but not one named "Width 1".
                                    if (!paramValVal[i4].ParamHasBeenProcessed &&
                                        param.Definition.Name.ToLower() == paramValVal[i4].Parameter)
                                    {
                                        // Both "=" and "!=" use the same wildcard match. A match
                                        // sets "=" to true, or sets "!=" to false and stops the
                                        // whole section.
                                        if (paramValVal[i4].Operator == " = " || paramValVal[i4].Operator == " != ")
                                        {
                                            // "=" and "!=" share one pattern. A "=" test, and a
                                            // "!=" test that does not match, are marked processed
                                            // after the first parameter of that name.
                                            Regex re = RegexProcessing.CreateRegexWithTimeout("^" +
                                                Regex.Escape(paramValVal[i4].ValidValue).Replace("\\*", ".*")
                                                    .Replace("\\?", ".") + "$",
                                                RegexOptions.IgnoreCase
                                            );
                                            if (re.IsMatch(ParameterCollector
                                                    .GetParameterInformation(param, uiDoc.Document, elemType,
                                                    new Condition { Value = ConditionString }
                                        ).Item1.ToLower()))
                                            {
                                                if (paramValVal[i4].Operator == " != ")
                                                {
                                                    paramValVal[i4].ConditionValid = false;
                                                    isConditionfalse = true;
                                                    // Setting i4 far past the end ends the inner loop.
                                                    // The guard below stops the processed flag from
                                                    // being written out of range.
                                                    i4 = 1000000;
                                                }
                                                else
                                                {
                                                    paramValVal[i4].ConditionValid = true;
                                                }
                                            }

                                            if (i4 < paramValVal.Length)
                                            {
                                                // A processed test is not revisited by later
                                                // parameters or by the type pass, so the first
                                                // parameter with a matching name decides.
                                                paramValVal[i4].ParamHasBeenProcessed = true;
                                            }
                                        }
                                        else if (paramValVal[i4].Operator == " in ")
                                        {
                                            // An " in " test on a parameter that is not Double or
                                            // Integer is left unprocessed, so the type pass may
                                            // pick up a type parameter of the same name.
                                            if (param.StorageType == StorageType.Double ||
                                                param.StorageType == StorageType.Integer)
                                            {
                                                // Two copies are kept: valInRange keeps the brackets
                                                // for choosing open or closed bounds, and
                                                // valInRangeString is stripped to get the numbers.
                                                // For "height in [0, 100]" both start as "[0, 100]".
                                                string valInRange = paramValVal[i4].ValidValue;
                                                string valInRangeString = paramValVal[i4].ValidValue;

                                                //if comma not found... then it is different than within a range... so do not evaluate... use valid value = false
                                                if (valInRange.IndexOf(',') != -1)
                                                {
                                                    // The parameter value is read and converted before
                                                    // the range is parsed. A value text that is not
                                                    // numeric throws, and the rule becomes false.
                                                    double paramVal = Convert.ToDouble(ParameterCollector
                                                        .GetParameterInformation(param, uiDoc.Document, elemType,
                                                            new Condition { Value = ConditionString }
                                                        ).Item1);
                                                    // For example, "(0, 100]" becomes "0, 100" here.
                                                    valInRangeString = valInRangeString
                                                        .Replace("(", "").Replace(")", "")
                                                        .Replace("[", "").Replace("]", "")
                                                        .Trim();
                                                    // Only the first two comma parts are used. A value
                                                    // without a comma is marked processed but stays
                                                    // false.
                                                    string[] sValRge2 = valInRangeString.Split(',');
                                                    double val1Range = Convert.ToDouble(sValRge2[0]);
                                                    double val2Range = Convert.ToDouble(sValRge2[1]);
                                                    // The bracket kinds are read from the raw text,
                                                    // because the brackets were stripped from
                                                    // valInRangeString above.
                                                    if (valInRange.Contains("(") && valInRange.Contains(")"))
                                                    {
                                                        // Both ends open: with "(0, 100)", a value of 0 or
                                                        // 100 fails and 50 passes.
                                                        if (val1Range < paramVal && paramVal < val2Range)
                                                        {
                                                            paramValVal[i4].ConditionValid = true;
                                                        }
                                                    }
                                                    else if (valInRange.Contains("(") && valInRange.Contains("]"))
                                                    {
                                                        // Left end open, right end closed: with "(0, 100]",
                                                        // a value of 100 passes and 0 fails.
                                                        if (val1Range < paramVal && paramVal <= val2Range)
                                                        {
                                                            paramValVal[i4].ConditionValid = true;
                                                        }
                                                    }
                                                    else if (valInRange.Contains("[") && valInRange.Contains(")"))
                                                    {
                                                        // Left end closed, right end open: with "[0, 100)",
                                                        // a value of 0 passes and 100 fails.
                                                        if (val1Range <= paramVal && paramVal < val2Range)
                                                        {
                                                            paramValVal[i4].ConditionValid = true;
                                                        }
                                                    }
                                                    else if (valInRange.Contains("[") && valInRange.Contains("]"))
                                                    {
                                                        // Both ends closed: 0 and 100 both pass for "[0,
                                                        // 100]". When the brackets fit none of the four
                                                        // pairs, the test is marked processed but stays
                                                        // invalid.
                                                        if (val1Range <= paramVal && paramVal <= val2Range)
                                                        {
                                                            paramValVal[i4].ConditionValid = true;
                                                        }
                                                    }
                                                }

                                                // Marked processed even when there is no comma or
                                                // the value is out of range, so the type pass does
                                                // not retry it.
                                                paramValVal[i4].ParamHasBeenProcessed = true;
                                            }
                                        }
                                        else if ((paramValVal[i4].Operator == " < " ||
                                                 paramValVal[i4].Operator == " > " ||
                                                 paramValVal[i4].Operator == " >= " ||
                                                 paramValVal[i4].Operator == " <= ") &&
                                                 (param.StorageType == StorageType.Double ||
                                                  param.StorageType == StorageType.Integer))
                                        {
                                            // Comparisons read and convert the value only for
                                            // Double or Integer storage. A text parameter of the
                                            // same name leaves the test open for the type pass.
                                            if (paramValVal[i4].Operator == " < ")
                                            {
                                                if (Convert.ToDouble(ParameterCollector
                                                        .GetParameterInformation(param, uiDoc.Document, elemType,
                                                        new Condition { Value = ConditionString }
                                            ).Item1) < Convert.ToDouble(paramValVal[i4].ValidValue))
                                                {
                                                    paramValVal[i4].ConditionValid = true;
                                                }
                                            }
                                            else if (paramValVal[i4].Operator == " > ")
                                            {
                                                if (Convert.ToDouble(ParameterCollector
                                                        .GetParameterInformation(param, uiDoc.Document, elemType,
                                                        new Condition { Value = ConditionString }
                                            ).Item1) > Convert.ToDouble(paramValVal[i4].ValidValue))
                                                {
                                                    paramValVal[i4].ConditionValid = true;
                                                }
                                            }
                                            else if (paramValVal[i4].Operator == " <= ")
                                            {
                                                if (Convert.ToDouble(ParameterCollector
                                                        .GetParameterInformation(param, uiDoc.Document, elemType,
                                                        new Condition { Value = ConditionString }
                                            ).Item1) <= Convert.ToDouble(paramValVal[i4].ValidValue))
                                                {
                                                    paramValVal[i4].ConditionValid = true;
                                                }
                                            }
                                            else if (paramValVal[i4].Operator == " >= " &&
                                                     Convert.ToDouble(ParameterCollector
                                                         .GetParameterInformation(param, uiDoc.Document, elemType,
                                                     new Condition { Value = ConditionString }
                                        ).Item1) >= Convert.ToDouble(paramValVal[i4].ValidValue))
                                            {
                                                paramValVal[i4].ConditionValid = true;
                                            }

                                            // Marked processed whether or not the comparison
                                            // passed.
                                            paramValVal[i4].ParamHasBeenProcessed = true;
                                        }
                                    }
                                }

                                // Leaves the parameter loop once a "!=" test has matched, because
                                // the section's result is already decided.
                                if (isConditionfalse)
                                {
                                    break;
                                }
                            }

                            //check if all the rules have been processed... if there is still one that has not been processed... then the condition is not valid...
                            bool allConditionsHaveBeenProcessed = false;
                            // Counts the settled tests. The type pass runs only when some tests
                            // remain open.
                            if (!isConditionfalse)
                            {
                                int processedCount = 0;
                                for (int i4 = 0; i4 < paramValVal.Length; ++i4)
                                {
                                    if (paramValVal[i4].ParamHasBeenProcessed)
                                    {
                                        processedCount++;
                                    }
                                }

                                if (paramValVal.Length == processedCount)
                                {
                                    allConditionsHaveBeenProcessed = true;
                                }
                            }
                            else
                            {
                                // After a failing "!=" the type pass is not needed, so everything
                                // is treated as done.
                                allConditionsHaveBeenProcessed = true;
                            }


                            //parameters in type
                            if (!isConditionfalse && !allConditionsHaveBeenProcessed)
                            {
                                // Type pass: the same rules as the instance pass, applied to the
                                // ElementType's parameters for the tests still open.
                                ElementId elementTypeId = elem.GetTypeId();
                                // If the element has no type, elementType is null and no type
                                // parameters are read.
                                ElementType elementType = uiDoc.Document.GetElement(elementTypeId) as ElementType;
                                foreach (Parameter param in elementType?.Parameters ?? new ParameterSet())
                                {
                                    for (int i4 = 0; i4 < paramValVal.Length; ++i4)
                                    {
                                        if (!paramValVal[i4].ParamHasBeenProcessed &&
                                            param.Definition.Name.ToLower() == paramValVal[i4].Parameter)
                                        {
                                            if (paramValVal[i4].Operator == " = " ||
                                                paramValVal[i4].Operator == " != ")
                                            {
                                                Regex re = RegexProcessing.CreateRegexWithTimeout("^" +
                                                    Regex.Escape(paramValVal[i4].ValidValue).Replace("\\*", ".*")
                                                        .Replace("\\?", ".") + "$",
                                                    RegexOptions.IgnoreCase
                                                );
                                                if (re.IsMatch(ParameterCollector
                                                        .GetParameterInformation(param, uiDoc.Document, elemType,
                                                        new Condition { Value = ConditionString }
                                            ).Item1.ToLower()))
                                                {
                                                    if (paramValVal[i4].Operator == " != ")
                                                    {
                                                        paramValVal[i4].ConditionValid = false;
                                                        isConditionfalse = true;
                                                        // Uses the same early exit and out-of-range guard as
                                                        // the instance pass.
                                                        i4 = 1000000;
                                                    }
                                                    else
                                                    {
                                                        paramValVal[i4].ConditionValid = true;
                                                    }
                                                }

                                                if (i4 < paramValVal.Length)
                                                {
                                                    paramValVal[i4].ParamHasBeenProcessed = true;
                                                }
                                            }
                                            else if (paramValVal[i4].Operator == " in ")
                                            {
                                                // A non-numeric type parameter leaves the " in "
                                                // test unprocessed and unmatched, and no later pass
                                                // looks at it again.
                                                if (param.StorageType == StorageType.Double ||
                                                    param.StorageType == StorageType.Integer)
                                                {
                                                    string valInRange = paramValVal[i4].ValidValue;
                                                    string valInRangeString = paramValVal[i4].ValidValue;

                                                    //if comma not found... then it is different than within a range... so do not evaluate... use valid value = false
                                                    if (valInRange.Contains(","))
                                                    {
                                                        double paramVal = Convert.ToDouble(ParameterCollector
                                                            .GetParameterInformation(param, uiDoc.Document, elemType,
                                                                new Condition { Value = ConditionString }
                                                            ).Item1);
                                                        valInRangeString = valInRangeString
                                                            .Replace("(", "").Replace(")", "")
                                                            .Replace("[", "").Replace("]", "")
                                                            .Trim();
                                                        // The same range parsing as the instance pass, with
                                                        // the same bracket rules and examples.
                                                        string[] sValRge2 = valInRangeString.Split(',');
                                                        double val1Range = Convert.ToDouble(sValRge2[0]);
                                                        double val2Range = Convert.ToDouble(sValRge2[1]);
                                                        if (valInRange.Contains("(") && valInRange.Contains(")"))
                                                        {
                                                            if (val1Range < paramVal && paramVal < val2Range)
                                                            {
                                                                paramValVal[i4].ConditionValid = true;
                                                            }
                                                        }
                                                        else if (valInRange.Contains("(") && valInRange.Contains("]"))
                                                        {
                                                            if (val1Range < paramVal && paramVal <= val2Range)
                                                            {
                                                                paramValVal[i4].ConditionValid = true;
                                                            }
                                                        }
                                                        else if (valInRange.Contains("[") && valInRange.Contains(")"))
                                                        {
                                                            if (val1Range <= paramVal && paramVal < val2Range)
                                                            {
                                                                paramValVal[i4].ConditionValid = true;
                                                            }
                                                        }
                                                        else if (valInRange.Contains("[") && valInRange.Contains("]"))
                                                        {
                                                            if (val1Range <= paramVal && paramVal <= val2Range)
                                                            {
                                                                paramValVal[i4].ConditionValid = true;
                                                            }
                                                        }
                                                    }

                                                    paramValVal[i4].ParamHasBeenProcessed = true;
                                                }
                                            }
                                            else if (paramValVal[i4].Operator == " < " ||
                                                     paramValVal[i4].Operator == " > " ||
                                                     paramValVal[i4].Operator == " >= " ||
                                                     paramValVal[i4].Operator == " <= " &&
                                                     (param.StorageType == StorageType.Double ||
                                                      param.StorageType == StorageType.Integer))
                                            {
                                                if (paramValVal[i4].Operator == " < ")
                                                {
                                                    if (Convert.ToDouble(ParameterCollector
                                                            .GetParameterInformation(param, uiDoc.Document, elemType,
                                                            new Condition { Value = ConditionString }
                                                ).Item1) < Convert.ToDouble(paramValVal[i4].ValidValue))
                                                    {
                                                        paramValVal[i4].ConditionValid = true;
                                                    }
                                                }
                                                else if (paramValVal[i4].Operator == " > ")
                                                {
                                                    if (Convert.ToDouble(ParameterCollector
                                                            .GetParameterInformation(param, uiDoc.Document, elemType,
                                                            new Condition { Value = ConditionString }
                                                ).Item1) > Convert.ToDouble(paramValVal[i4].ValidValue))
                                                    {
                                                        paramValVal[i4].ConditionValid = true;
                                                    }
                                                }
                                                else if (paramValVal[i4].Operator == " <= ")
                                                {
                                                    if (Convert.ToDouble(ParameterCollector
                                                            .GetParameterInformation(param, uiDoc.Document, elemType,
                                                            new Condition { Value = ConditionString }
                                                ).Item1) <= Convert.ToDouble(paramValVal[i4].ValidValue))
                                                    {
                                                        paramValVal[i4].ConditionValid = true;
                                                    }
                                                }
                                                else if (paramValVal[i4].Operator == " >= " &&
                                                         Convert.ToDouble(ParameterCollector
                                                             .GetParameterInformation(param, uiDoc.Document,
                                                                 elemType,
                                                             new Condition { Value = ConditionString }
                                                ).Item1) >= Convert.ToDouble(paramValVal[i4].ValidValue))
                                                {
                                                    paramValVal[i4].ConditionValid = true;
                                                }

                                                paramValVal[i4].ParamHasBeenProcessed = true;
                                            }
                                        }
                                    }

                                    // Stops scanning type parameters after a matching "!=".
                                    if (isConditionfalse)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        // A section is valid only when every test is valid. A test whose parameter
                        // was found nowhere keeps its initial false value, while "!=" keeps the
                        // true it was given in the first pass.
                        for (int i4 = 0; i4 < paramValVal.Length; ++i4)
                        {
                            if (!paramValVal[i4].ConditionValid)
                            {
                                bConditionValid = false;
                                // Setting i4 past the end stops the check at the first invalid
                                // test.
                                i4 = 1000000;
                            }
                        }
                    }

                    // The first valid OR section makes the rule true, and the remaining sections
                    // are not evaluated.
                    if (bConditionValid)
                    {
                        // A passing section ends the OR loop. Later sections are not parsed or
                        // evaluated, so a malformed later section cannot make this rule fail.
                        conditionValid = true;
                        break;
                    }
                }
            }

            // False when no section passed, including when the rule was empty.
            return conditionValid;
        }
        catch (Exception e)
        {
            Logger.LogWarning(e);
            // Any exception in any section evaluated, such as a failed number conversion, makes
            // the whole rule false, even if a later section would have passed.
            return false;
        }
    }
}
