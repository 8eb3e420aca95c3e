/*
 * Turns each element-condition pair in a linked chain into at most one Product, which is added to
 * _products when its quantity is nonzero. If a condition uses a range group, one numeric element
 * parameter is first tested against the stored ranges, and a miss drops the pair. Pairs without a
 * material take the element path and pairs with a material take the material path. Both paths fill
 * the option fields, get quantities from ParameterCollector.Deliverable, and build Name, Desc and
 * ParameterValue from templates split on " & ". Each template token is either literal text, a math
 * expression, an if-test, a room key or a parameter name. Parameter names resolve on the instance
 * first, then on its type, then through ParameterAliases.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Microsoft.VisualBasic;
using static ZENRERO.Revit.Helpers.Utils;
using ZENRERO.Revit.DataAccess;
using ZENRERO.Revit.Business;
using static ZENRERO.Revit.Helpers.Utils.RoomSupport;

namespace ZENRERO.Revit.ScanningEngine
{
    public partial class ElementCollector
    {
        /// <summary>
        /// Formulates products for the condition in question.
        /// </summary>
        /// <param name="_doc">_doc.</param>
        /// <param name="elemsAndConditions">elemsAndConditions.</param>
        private void FormulateProductsOnPassedConditionals(string categoryName, ref Document _doc, LL_ElementMaterialCondition elemsAndConditions)
        {
            // This is the entry point for one scan pass over a condition chain. categoryName is
            // the scan category, used for alias keys, pipeline tables and the room exclusions.
            // Each product's Category comes from its own element instead. _doc is passed by
            // reference into the ParameterCollector.Deliverable calls, so they could reassign the
            // caller's variable. Nothing is returned: results land in _products. Parameter lookups
            // throughout sit in try/catch blocks that log a warning and fall back, rather than
            // ending the loop.
            Logger.LogDebug("ElementCollector.FormulateProductsOnPassedConditionals");

            // Walks the chain through the link field until it reaches null, so a null head
            // produces nothing. Each node carries an Element, a condition and an optional
            // material. Nodes are handled independently, and every local below starts fresh on
            // each pass.
            for (LL_ElementMaterialCondition current = elemsAndConditions; current != null; current = current.link)
            {
                // gets category
                string categoryStr = current.Element.Category.Name;
                // The condition's Name doubles as the product-name template. When it is empty, the
                // product keeps whatever name the ParameterCollector call gave it.
                string condition = current.condition.Name;  // gets condition
                // Desc is the description template. It is used when DescSrc selects user-defined
                // text (0). In the material path it is also the fallback text when reading the
                // Description or Type Comment parameter throws.
                string GlobalDesc = current.condition.Desc;
                // Both strings are filled from the first matching range and later replace every
                // {RG} marker: rangeGroupName in the name and rangeGroupDesc in the description.
                // They stay empty when no range group applies or the matched range has blank
                // display values, so {RG} simply disappears from the text.
                string rangeGroupName = "";
                string rangeGroupDesc = "";

                // Gate for both product paths below; only the range-group test can clear it, so
                // conditions without a range group always go on to make a product.
                bool pass = true;
                if (current.condition.UseRangeGroup == true)
                {
                    // Looks up which range group is mapped to this condition id. The group row is
                    // fetched next, and a null row is the only sign checked for a bad or missing
                    // mapping.
                    int rangeGroupId = RangeGroupsManager.GetMappedRangeGroupByConditionId(current.condition.Id);
                    DataRow rangeGroup = RangeGroupsManager.GetRangeGroupById(rangeGroupId);
                    // A condition flagged for ranges but without a usable group yields no product
                    // for this element, instead of one without range text. The warning carries
                    // both the condition id and the mapped group id, so the broken mapping can be
                    // traced.
                    if (rangeGroup == null)
                    {
                        Logger.LogWarning($"Condition '{current.condition.Name}' (Id={current.condition.Id}) has UseRangeGroup=true but no valid RangeGroup mapping (rgid={rangeGroupId}). Skipping element.");
                        pass = false;
                    }
                    else
                    {
                        // Wraps the row so that TargetParam names the element parameter whose
                        // numeric value is tested against the group's ranges.
                        RangeGroup rg = new RangeGroup(rangeGroup);
                        // GetParameters returns every parameter on this element with that name,
                        // and only the first one is used. It reads the element's own parameters,
                        // so a value stored only on the element's type is not found here.
                        var _params = current.Element.GetParameters(rg.TargetParam);
                        // If the element has no parameter with that name, the whole range test is
                        // skipped and pass stays true. The product is still made, just with empty
                        // range text.
                        if (_params.Count > 0)
                        {
                            // AsDouble returns the value in Revit internal units (feet for
                            // lengths, square feet for areas), so range bounds must be stored in
                            // those units. The number is turned into text and parsed back before
                            // comparing.
                            string haystack = _params[0].AsDouble().ToString();
                            Double paramToCheck = Convert.ToDouble(haystack);
                            // Set once a range accepts the value. If the loop ends with it still
                            // false, the pair fails and no product is made.
                            bool foundARange = false;
                            // Process valid ranges for this range group
                            foreach (DataRow dr in RangesManager.GetRangesByRangeGroupId(rangeGroupId).Rows)
                            {
                                // Ranges are tried in the order the table returns them, and the
                                // first that accepts the value wins, so overlapping ranges resolve
                                // by row order.
                                ZENRERO.Revit.Business.Range range = new ZENRERO.Revit.Business.Range(dr);
                                // beginValue takes the range's EndValue and serves as the upper
                                // bound; EndInclude decides whether the test is < or <=.
                                Double beginValue = Convert.ToDouble(range.EndValue);
                                // endValue takes the range's StartValue and serves as the lower
                                // bound; StartInclude decides whether the test is > or >=.
                                Double endValue = Convert.ToDouble(range.StartValue);
                                // A bound equal to zero marks that side as open. Upper bound zero:
                                // only the lower test applies, e.g. StartValue 50 with
                                // StartInclude 1 accepts 50 and above. Lower bound zero: only the
                                // upper test applies, e.g. EndValue 20 with EndInclude 0 accepts
                                // everything below 20, negatives included. If both are zero, the
                                // first case is taken and the range accepts values above zero, or
                                // at and above zero. An include flag other than 0 or 1 makes an
                                // open-ended range accept nothing.
                                bool myRangeTest = false;
                                // "Less Than {Number}" + "Greater Than or Equal to {Number}
                                if (Calculations.IsZero(beginValue))
                                {
                                    // paramToCheck is greater than endValue
                                    if (range.StartInclude == 0 && paramToCheck > endValue)
                                        myRangeTest = true;
                                    // paramToCheck is greater than or equal to endValue
                                    if (range.StartInclude == 1 && paramToCheck >= endValue)
                                        myRangeTest = true;
                                }
                                else if (Calculations.IsZero(endValue))
                                {
                                    // paramToCheck is less than beginValue
                                    if (range.EndInclude == 0 && paramToCheck < beginValue)
                                        myRangeTest = true;
                                    // paramToCheck is less than or equal to beginValue
                                    if (range.EndInclude == 1 && paramToCheck <= beginValue)
                                        myRangeTest = true;
                                }
                                else // NOT "Less Than {Number}" + "Greater Than or Equal to {Number}
                                {
                                    // paramToCheck is greater than endValue but less than beginValue
                                    if (range.StartInclude == 0 && range.EndInclude == 0 && paramToCheck > endValue && paramToCheck < beginValue)
                                    {
                                        // With both bounds set, the value must lie between them,
                                        // and the two include flags pick open or closed ends.
                                        // Example: StartValue 10, EndValue 20, StartInclude 1,
                                        // EndInclude 0 gives endValue 10 and beginValue 20. A
                                        // value of 10 or 15 passes the second test below, while 20
                                        // fails every test. Each flag combination selects exactly
                                        // one of these four tests.
                                        myRangeTest = true;
                                    }

                                    // paramToCheck is greater than or equal to endValue but less than beginValue
                                    if (range.StartInclude == 1 && range.EndInclude == 0 && paramToCheck >= endValue && paramToCheck < beginValue)
                                    {
                                        myRangeTest = true;
                                    }

                                    // paramToCheck is greater than endValue but less than or equal tobeginValue
                                    if (range.StartInclude == 0 && range.EndInclude == 1 && paramToCheck > endValue && paramToCheck <= beginValue)
                                    {
                                        myRangeTest = true;
                                    }

                                    // paramToCheck is greater than or equal to endValue but less than or equal to beginValue
                                    if (range.StartInclude == 1 && range.EndInclude == 1 && paramToCheck >= endValue && paramToCheck <= beginValue)
                                    {
                                        // Closed at both ends: in the example above, both 10 and
                                        // 20 would be accepted.
                                        myRangeTest = true;
                                    }
                                }

                                // The first accepting range supplies the display texts used for
                                // {RG} and ends the search.
                                if (myRangeTest)
                                {
                                    // A blank display value is skipped, so the text stays empty
                                    // rather than becoming whitespace in the finished name.
                                    if (!string.IsNullOrWhiteSpace(range.KMDisplayValue))
                                        rangeGroupName = range.KMDisplayValue;
                                    if (!string.IsNullOrWhiteSpace(range.DescriptionDisplayValue))
                                        rangeGroupDesc = range.DescriptionDisplayValue;
                                    foundARange = true;
                                    // Stopping here keeps a later overlapping range from
                                    // overwriting the texts chosen by this one.
                                    break;
                                }
                            }
                            // A value outside every range, or a group with no ranges at all, fails
                            // the condition, and no product is made for this pair.
                            if (!foundARange)
                            { 
                                pass = false;
                            }
                        }
                    }
                }

                // Element path: the pair has no material, so quantities and names come from the
                // element itself. A pair that failed the range test skips both branches and yields
                // nothing.
                if (current.material == null && pass == true)
                {
                    Logger.LogDebug("ElementCollector.FormulateProductsOnPassedConditionals - No material on element but we can still grab various report level values");
                    // Create a Product Instance from scan
                    Product newProduct = new Product();
                    // The option name is read from the element's Design Option parameter only when
                    // the OptionsSupport setting is "Revit". Otherwise OptionName keeps the value
                    // a new Product starts with.
                    try
                    {
                        if (Properties.Settings.Default.OptionsSupport == "Revit")
                            newProduct.OptionName = current.Element.ParametersMap["Design Option"].AsString();
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning(e);
                        // A failed lookup of the Design Option parameter lands here and marks the
                        // product as belonging to the main model.
                        newProduct.OptionName = "Main Model";
                    }

                    // The option group is derived independently of the setting above, so it is
                    // filled even when OptionsSupport is not "Revit".
                    try
                    {
                        // ToString on a null AsString result throws, which also ends in the empty
                        // group below.
                        string s = current.Element.ParametersMap["Design Option"].AsString().ToString();
                        string[] parse = RegexProcessing.SplitStringWithTimeout(s, ":");
                        // The group is the text before the first colon, trimmed: "Group : Option"
                        // gives "Group". A value with no colon gives the whole trimmed text.
                        newProduct.OptionGroup = parse[0].Trim();
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning(e);
                        // Elements without the parameter get an empty option group rather than
                        // null.
                        newProduct.OptionGroup = "";
                    }

                    // Stores the string form of the element id. This is the numeric id, not
                    // Revit's UniqueId GUID string.
                    newProduct.UniqueId = current.Element.Id.ToString();
                    // Set before the ParameterCollector calls because they, and every later
                    // GetParameterInformation call, receive this product or its ProductCondition.
                    newProduct.ProductCondition = current.condition;
                    // Fills quantity and unit according to the condition's Quantity and Unit
                    // settings. The returned product replaces newProduct, so every later step
                    // works on whatever instance this call returns.
                    newProduct = ParameterCollector.Deliverable.GetElementValue(newProduct, current.condition.Quantity, current.condition.Unit, ref _doc, 
                        current.Element, categoryName);

                    // Determine product name based on condition
                    if (!string.IsNullOrEmpty(condition))
                    {
                        // The name is rebuilt from scratch, which discards any name
                        // GetElementValue may have set.
                        newProduct.Name = "";
                        // Tokens are separated by " & " with the spaces, so "A&B" stays a single
                        // token. Example: "\"W-\" & Name & (Width*2)" yields three tokens, each
                        // appended in order with no separator between them.
                        string[] parsedCondition = RegexProcessing.SplitStringWithTimeout(condition, " & ");
                        for (int i = 0; i < parsedCondition.Length; i++)
                        {
                            // The Name token inserts the element's own name, except when the scan
                            // category is room or rooms in any letter case. There the token falls
                            // to the final branch and is resolved as a room key or a parameter
                            // instead.
                            if (parsedCondition[i].ToLower() == "name" &&
                                categoryName.ToLower() != "room" &&
                                categoryName.ToLower() != "rooms")
                            {
                                newProduct.Name += current.Element.Name;
                            }
                            else if (parsedCondition[i].StartsWith("\""))
                            {
                                // Quoted literals lose their first and last characters, so
                                // "\"-mm\"" appends -mm. Spaces inside the quotes are kept.
                                newProduct.Name += parsedCondition[i].Substring(1, parsedCondition[i].Length - 2);
                            }
                            else if (parsedCondition[i].StartsWith("{"))
                            {
                                // Brace tokens are kept verbatim. {RG} is replaced after the whole
                                // name is built; any other brace token stays in the name as
                                // written.
                                newProduct.Name += parsedCondition[i];
                            }
                            else if (parsedCondition[i].StartsWith("(")) //This branch performs math operations
                            {
                                // Math tokens start with "(". Each operand name is replaced by its
                                // parameter text, and NCalc then evaluates the result.
                                String arg = parsedCondition[i].ToString();  //make a string out of it to search for parameters
                                // Splitting on the four operators and both parentheses isolates
                                // the operand names. Numeric literals come out too; they fail
                                // every lookup and stay as written. Example: "(Width*2)" gives "",
                                // "Width", "2", "".
                                String[] parameters = arg.Split(new char[] { '+', '-', '*', '/', '(', ')' });
                                // Blank pieces are dropped, and the rest are sorted and
                                // de-duplicated, so each operand name is looked up and replaced
                                // once.
                                var myParams = parameters.Where(param => Strings.Trim(param) != "").OrderBy(param => param).Distinct();
                                foreach (String s in myParams)  //iterate through each parameter
                                {
                                    Parameter value;
                                    try
                                    {
                                        // The instance parameter is tried first. If that lookup
                                        // fails, the catch tries the element's type and then the
                                        // category alias table.
                                        value = current.Element.ParametersMap[Strings.Trim(s)];
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.LogWarning(e);
                                        // GetTypeId yields the invalid id for elements without a
                                        // type. GetElement then returns null, the as-cast leaves
                                        // elType null, and the type lookup below fails into the
                                        // alias step.
                                        ElementId elementTypeId = current.Element.GetTypeId();
                                        ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                        try
                                        {
                                            value = elType.ParametersMap[Strings.Trim(s)];
                                        }
                                        catch (Exception e2)
                                        {
                                            Logger.LogWarning(e2);
                                            Parameter tmpParam = null;
                                            // Aliases are keyed by scan category plus the operand
                                            // exactly as split, without trimming. An operand
                                            // written with surrounding spaces therefore only
                                            // matches an alias stored with those same spaces.
                                            Tuple<string, string> compDetails = new Tuple<string, string>(categoryName, s);
                                            if (ParameterAliases.ContainsKey(compDetails))
                                            {
                                                // The alias names a different parameter to try,
                                                // again first on the instance and then on the type.
                                                string customParam = ParameterAliases[compDetails];
                                                try
                                                {
                                                    tmpParam = current.Element.ParametersMap[Strings.Trim(customParam)];
                                                }
                                                catch (Exception e3)
                                                {
                                                    Logger.LogWarning(e3);
                                                    try
                                                    {
                                                        // Follow the code flow back to the top of ParameterCollector.Deliverable.GetElementValue,
                                                        // which checks to see if the element is derived from ElementType, and if so, redirects
                                                        // to ParameterCollector.Deliverable.GetTypeValue.  So, elType is indeed based off of
                                                        // ElementType.
                                                        tmpParam = elType.ParametersMap[Strings.Trim(customParam)];
                                                    }
                                                    catch (Exception e4)
                                                    {
                                                        tmpParam = null;
                                                        Logger.LogWarning(e4);
                                                    }
                                                }
                                            }
                                            // Null here means the operand did not resolve, and it
                                            // stays in the expression as written.
                                            value = tmpParam;
                                        }
                                    }

                                    if (value != null)  //if the element has such a parameter
                                    {
                                        //convert param to string , do not add unit
                                        string r = ParameterCollector.GetParameterInformation(value, _doc, categoryName, newProduct.ProductCondition).Item1;
                                        // Replace swaps every occurrence of the trimmed operand
                                        // with the text from GetParameterInformation. Example:
                                        // Width reading "3.5" turns "(Width*2)" into "(3.5*2)".
                                        arg = arg.Replace(Strings.Trim(s), r);    //find the variable and replace it with the actual Length
                                    }
                                }
                                //compute the math
                                try
                                {
                                    // NCalc parses and evaluates the substituted expression. An
                                    // operand still written as a name, or text it cannot read,
                                    // makes Evaluate or the conversions below throw into the
                                    // catch.
                                    NCalc.Expression e = new NCalc.Expression(arg);
                                    // e.Evaluate will be a double, we round it to 3 places and return it as a string.
                                    string retVal = Formatting.myCStr(
                                        Math.Round(
                                            Formatting.myCDec(
                                                Convert.ToDouble(
                                                    e.Evaluate())), 3));
                                    // Example: "(3.5*2)" evaluates to 7, and "(3.5/3)" evaluates
                                    // to 1.1666..., which is rounded to 1.167. Each result goes
                                    // through decimal rounding to three places and is appended as
                                    // text.
                                    newProduct.Name += retVal;
                                }
                                catch (Exception e)
                                {
                                    // On failure, the partly substituted expression text is
                                    // appended instead, for example "(3.5*Depth)" when Depth was
                                    // not found, so the unresolved piece stays visible in the
                                    // name.
                                    newProduct.Name += arg;
                                    Logger.LogWarning(e);
                                }
                            }
                            else if (parsedCondition[i].StartsWith("roundup(")) //This branch performs math operations
                            {
                                // A roundup token works like a math token, but it rounds the
                                // result up to a whole number.
                                String arg = parsedCondition[i].ToString();  //make a string out of it to search for parameters
                                // Drops the eight characters of "roundup(" and then the final
                                // character, taken to be the closing parenthesis:
                                // "roundup(Area/10)" becomes "Area/10".
                                arg = arg.Remove(0, 8);
                                arg = arg.Remove(arg.Length - 1, 1);
                                // The same operand isolation as the math branch, applied to the
                                // inner expression only.
                                String[] parameters = arg.Split(new char[] { '+', '-', '*', '/', '(', ')' });
                                var myParams = parameters.Where(param => Strings.Trim(param) != "").OrderBy(param => param).Distinct();
                                foreach (String s in myParams)  //iterate through each parameter
                                {
                                    Parameter value;
                                    try
                                    {
                                        // The same instance, type and alias resolution as the math
                                        // branch.
                                        value = current.Element.ParametersMap[Strings.Trim(s)];
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.LogWarning(e);
                                        ElementId elementTypeId = current.Element.GetTypeId();
                                        ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                        try
                                        {
                                            value = elType.ParametersMap[Strings.Trim(s)];
                                        }
                                        catch (Exception e2)
                                        {
                                            Logger.LogWarning(e2);
                                            Parameter tmpParam = null;
                                            Tuple<string, string> compDetails = new Tuple<string, string>(categoryName, s);
                                            if (ParameterAliases.ContainsKey(compDetails))
                                            {
                                                string customParam = ParameterAliases[compDetails];
                                                try
                                                {
                                                    tmpParam = current.Element.ParametersMap[Strings.Trim(customParam)];
                                                }
                                                catch (Exception e3)
                                                {
                                                    Logger.LogWarning(e3);
                                                    try
                                                    {
                                                        tmpParam = elType.ParametersMap[Strings.Trim(customParam)];
                                                    }
                                                    catch (Exception e4)
                                                    {
                                                        Logger.LogWarning(e4);
                                                        tmpParam = null;
                                                    }
                                                }
                                            }
                                            value = tmpParam;
                                        }
                                    }

                                    if (value != null)  //if the element has such a parameter
                                    {
                                        //convert param to string , do not add unit
                                        string r = ParameterCollector.GetParameterInformation(value, _doc, categoryName, newProduct.ProductCondition).Item1;
                                        // Substitutes the resolved text into the inner expression,
                                        // so "Area/10" with Area reading "123.4" becomes
                                        // "123.4/10".
                                        arg = arg.Replace(Strings.Trim(s), r);    //find the variable and replace it with the actual Length
                                    }
                                }
                                //compute the math
                                try
                                {
                                    // NCalc evaluates the inner expression without the roundup
                                    // wrapper.
                                    NCalc.Expression e = new NCalc.Expression(arg);

                                    // e.Evaluate is rounded up with Math.Ceiling and returned as a string.
                                    object eval = e.Evaluate();
                                    // decimal.Parse reads the result's text in the current
                                    // culture, and Math.Ceiling rounds it up. "123.4/10" gives
                                    // 12.34, which is appended as "13". An exact 12 stays "12".
                                    newProduct.Name += Math.Ceiling(decimal.Parse(eval.ToString())).ToString();
                                }
                                catch (Exception e)
                                {
                                    // If evaluation fails, the raw inner expression is appended,
                                    // without roundup and its parentheses.
                                    newProduct.Name += arg;
                                    Logger.LogWarning(e);
                                }
                            }
                            else if (parsedCondition[i].StartsWith("if("))
                            {
                                /*Hard Coded Design options*/
                                String arg = parsedCondition[i].ToString();  //make a string out of it to search for parameters
                                // The syntax is if(Name=Test;Result). After "if(" and the last
                                // character are removed, "Finish=Paint;Colour" splits at "=" into
                                // the parameter name and "Paint;Colour", and then at ";" into the
                                // test text and the result.
                                arg = arg.Remove(0, 3);
                                arg = arg.Remove(arg.Length - 1, 1);
                                // Only the first two pieces of the "=" split are read, so any text
                                // after a second "=" is ignored.
                                string[] searchParam = arg.Split(new char[] { '=' });
                                string searchParamName = Strings.Trim(searchParam[0]);

                                string[] searchParamVals = searchParam[1].Split(new char[] { ';' });
                                string test = Strings.Trim(searchParamVals[0]);
                                // The result is tried as a parameter name first. If no such
                                // parameter exists, it is used as literal text.
                                string returnValue = Strings.Trim(searchParamVals[1]);

                                Parameter val;
                                try
                                {
                                    // The tested parameter resolves through the same instance,
                                    // type and alias chain as math operands.
                                    val = current.Element.ParametersMap[Strings.Trim(searchParamName)];
                                }
                                catch (Exception e)
                                {
                                    Logger.LogWarning(e);
                                    ElementId elementTypeId = current.Element.GetTypeId();
                                    ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                    try
                                    {
                                        val = elType.ParametersMap[Strings.Trim(searchParamName)];
                                    }
                                    catch (Exception e2)
                                    {
                                        Logger.LogWarning(e2);
                                        Parameter tmpParam = null;
                                        // The alias key uses the trimmed parameter name from the
                                        // if token.
                                        Tuple<string, string> compDetails = new Tuple<string, string>(categoryName, searchParamName);
                                        if (ParameterAliases.ContainsKey(compDetails))
                                        {
                                            string customParam = ParameterAliases[compDetails];
                                            try
                                            {
                                                tmpParam = current.Element.ParametersMap[Strings.Trim(customParam)];
                                            }
                                            catch (Exception e3)
                                            {
                                                Logger.LogWarning(e3);
                                                try
                                                {
                                                    tmpParam = elType.ParametersMap[Strings.Trim(customParam)];
                                                }
                                                catch (Exception e4)
                                                {
                                                    Logger.LogWarning(e4);
                                                    tmpParam = null;
                                                }
                                            }
                                        }
                                        val = tmpParam;
                                    }
                                }

                                // There is no else branch: if the tested parameter is missing, or
                                // its text differs from the test value, the token adds nothing to
                                // the name.
                                if (val != null)  //if the element has such a parameter
                                {
                                    //convert param to string , do not add unit
                                    string r = ParameterCollector.GetParameterInformation(val, _doc, categoryName, newProduct.ProductCondition).Item1;

                                    //search param value
                                    if (test.ToLower() == r.ToLower())  //if val of the two match then return the specified value
                                    {
                                        // The comparison above ignores case, so a test of "paint"
                                        // matches a value "Paint". On a match, the result name is
                                        // looked up as a parameter, first on the instance and then
                                        // on the type, with no alias step.
                                        Parameter valReturn;
                                        try
                                        {
                                            // Example: with "Finish=Paint;Colour", a Colour
                                            // parameter on the element supplies the appended text.
                                            valReturn = current.Element.ParametersMap[Strings.Trim(returnValue)];
                                        }
                                        catch (Exception e)
                                        {
                                            Logger.LogWarning(e);
                                            ElementId elementTypeId = current.Element.GetTypeId();
                                            ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                            try
                                            {
                                                valReturn = elType.ParametersMap[Strings.Trim(returnValue)];
                                            }
                                            catch (Exception e2)
                                            {
                                                Logger.LogWarning(e2);
                                                // When neither the instance nor the type has the
                                                // result parameter, two result names get special
                                                // handling from database tables: pipeline and room
                                                // abbreviation.
                                                valReturn = null;  // Set valReturn to null so we have a chance to test against the hardcoded systems

                                                // Test:  returnValue is a Revit parameter and we are looking for a value from a target database, so database checks go here
                                                if (returnValue.ToLower() == "pipeline")
                                                {
                                                    // get from database, override hardcoded
                                                    DataTable dtAliases = PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName);
                                                    // Rows come from the pipeline alias table for this
                                                    // scan category. The first row whose
                                                    // PipelineAlias_Type equals the type's name exactly,
                                                    // case included, supplies the name alias. elType is
                                                    // the type fetched in this catch.
                                                    foreach (DataRow dr in dtAliases.Rows)
                                                    {
                                                        string type = Convert.ToString(dr["PipelineAlias_Type"]);
                                                        if (type == elType.Name)
                                                        {
                                                            // The alias replaces the literal result. If no row
                                                            // matches, returnValue keeps its token text.
                                                            returnValue = Convert.ToString(dr["PipelineAlias_Alias"]);
                                                            break;
                                                        }
                                                    }
                                                    // The placeholder appears only when the matched
                                                    // row's alias cell is blank.
                                                    if (string.IsNullOrWhiteSpace(returnValue))
                                                    {
                                                        returnValue = "Pipeline_Not_Defined";
                                                    }
                                                }
                                                else if (returnValue.ToLower() == "room abbreviation")
                                                {
                                                    // The unified-room lookup runs only when the
                                                    // roomAvailableKeys entry for
                                                    // ScanType.roomAbbreviation is spelled exactly "room
                                                    // abbreviation".
                                                    if (returnValue.ToLower() == roomAvailableKeys
                                                        .First(x => x.Value == ScanType.roomAbbreviation).Key)
                                                    {
                                                        // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                                        // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                                        // when appropriate, but dummy up an instance of Element is what got this to work.
                                                        Element prior = current.Element;
                                                        // Passing a local copy by ref means that a helper
                                                        // which reassigns its argument changes prior only,
                                                        // never current.Element. The abbreviation replaces
                                                        // returnValue only when the room has a non-empty
                                                        // name.
                                                        Room uRoom = RoomSupport.GetUnifiedRoomForElement(ref prior, _doc);
                                                        if (uRoom != null && !string.IsNullOrEmpty(uRoom.Name))
                                                            returnValue = RoomSupport.GetRoomAbbreviation(uRoom);
                                                    }

                                                    // Clarify conditional checks for room abbreviation, don't just test based on roomNumber, which may or may not
                                                    // get us to the hashtable check for valid room number, we really want to do the room abbreviation
                                                    // hashtable regardless.
                                                    if (string.IsNullOrWhiteSpace(returnValue))
                                                    {
                                                        // Reached only if the unified-room step produced a
                                                        // blank abbreviation. The room is then taken as the
                                                        // element itself if it is a Room, otherwise its
                                                        // associated room, otherwise its unified room.
                                                        Room iRoom = current.Element as Room;
                                                        if (iRoom == null)
                                                        {
                                                            // Here current.Element itself is passed by ref, so a
                                                            // helper that reassigns its argument changes the
                                                            // element that every later step uses for this node.
                                                            iRoom = RoomSupport.GetAssociatedRoomForElement(ref current.Element, _doc);
                                                            if (iRoom == null)
                                                            {
                                                                iRoom = RoomSupport.GetUnifiedRoomForElement(ref current.Element, _doc);
                                                            }
                                                        }
                                                        // The number is stripped from the room's name before
                                                        // matching, so the table is searched by the bare
                                                        // room name.
                                                        string roomName = RoomSupport.stripNumberFromName(iRoom);
                                                        // Reads the full room abbreviation table on each
                                                        // use; nothing is cached between tokens or nodes.
                                                        DataTable dtAliases = RoomAbbreviationsManager.GetAll();
                                                        foreach (DataRow dr in dtAliases.Rows)
                                                        {
                                                            string roomNameDB = Convert.ToString(dr["RoomAbbreviations_Name"]);
                                                            // Names match ignoring case, and the first matching
                                                            // row's abbreviation is used.
                                                            if (roomNameDB.ToLower() == roomName.ToLower())
                                                            {
                                                                returnValue = Convert.ToString(dr["RoomAbbreviations_Abbreviation"]);
                                                                break;
                                                            }
                                                        }
                                                    }

                                                    // Ensures the name gets visible text when no
                                                    // abbreviation can be found.
                                                    if (string.IsNullOrWhiteSpace(returnValue))
                                                    {
                                                        returnValue = "Room_Abbreviation_Not_Defined";
                                                    }
                                                }
                                            }
                                        }

                                        // A result parameter that exists contributes its value
                                        // text. Otherwise the literal or table-resolved
                                        // returnValue is appended.
                                        if (valReturn != null)  //if the return value exists then return the param value of returned parameter
                                        {
                                            // return the parameter value, do not add unit
                                            string retPar = ParameterCollector.GetParameterInformation(valReturn, _doc, categoryName, newProduct.ProductCondition).Item1;

                                            if (arg.ToLower() == "pipeline" && string.IsNullOrWhiteSpace(retPar))
                                            {
                                                ElementId elementTypeId = current.Element.GetTypeId();
                                                ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                                // get from database, override hardcoded
                                                DataTable dtAliases = PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName);
                                                foreach (DataRow dr in dtAliases.Rows)
                                                {
                                                    string type = Convert.ToString(dr["PipelineAlias_Type"]);
                                                    if (type == elType.Name)
                                                    {
                                                        retPar = Convert.ToString(dr["PipelineAlias_Alias"]);
                                                        break;
                                                    }
                                                }
                                                if (string.IsNullOrWhiteSpace(retPar))
                                                {
                                                    retPar = "Pipeline_Not_Defined";
                                                }
                                            }
                                            else if (arg.ToLower() == "room abbreviation" &&
                                                string.IsNullOrWhiteSpace(retPar))
                                            {
                                                string roomName = ParameterCollector.GetParameterInformation(
                                                    current.Element.ParametersMap["Name"], _doc, categoryName,
                                                    newProduct.ProductCondition).Item1;
                                                if (RoomAbbreviations.ContainsKey(roomName))
                                                {
                                                    retPar = RoomAbbreviations[roomName];
                                                }
                                                if (string.IsNullOrWhiteSpace(retPar))
                                                {
                                                    retPar = "Room_Abbreviation_Not_Defined";
                                                }
                                            }
                                            newProduct.Name += retPar;
                                        }
                                        else
                                        {
                                            newProduct.Name += returnValue;  //else return the "TRUE" branch return value
                                        }
                                    }
                                }
                            }
                            else /* 'parsedCondition[i]' is jsut a normal non-variable or math containing name */
                            {
                                // Everything for a plain token sits inside one try, so an
                                // unexpected exception drops only the rest of this token, and the
                                // loop moves on to the next one.
                                try
                                {
                                    //try to find parameter in properties
                                    string lstr = parsedCondition[i].ToString();
                                    // Holds text from a room key. If it stays blank, the token
                                    // falls through to the parameter lookup below.
                                    string rstr = "";    //the property that was found
                                    // Room keys are matched exactly, case included, against the
                                    // keys of roomAvailableKeys. Each ScanType below is located by
                                    // its key through First.
                                    if (!string.IsNullOrEmpty(lstr) &&
                                        roomAvailableKeys.Any(x => x.Key == lstr))
                                    {
                                        if (lstr == roomAvailableKeys
                                            .First(x => x.Value == ScanType.roomNumber).Key)
                                        {
                                            // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                            // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                            // when appropriate, but dummy up an instance of Element is what got this to work.
                                            Element prior = current.Element;
                                            // The unified room supplies the number. An empty
                                            // Number leaves rstr blank, so a parameter with the
                                            // same name gets a try next.
                                            Room uRoom = RoomSupport.GetUnifiedRoomForElement(ref prior, _doc);
                                            // The number is used as stored, with no rounding or
                                            // reformatting.
                                            if (uRoom != null && !string.IsNullOrEmpty(uRoom.Number))
                                                rstr = uRoom.Number;
                                        }
                                        else if (lstr == roomAvailableKeys
                                            .First(x => x.Value == ScanType.explicitRoomName).Key ||
                                            lstr == roomAvailableKeys
                                            .First(x => x.Value == ScanType.anyRoomName).Key)
                                        {
                                            // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                            // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                            // when appropriate, but dummy up an instance of Element is what got this to work.
                                            Element prior = current.Element;
                                            // The explicit and any-room-name keys share this
                                            // branch. Both use the unified room's name with its
                                            // number stripped, passed through
                                            // revealNewlinesFriendly.
                                            Room uRoom = RoomSupport.GetUnifiedRoomForElement(ref prior, _doc);
                                            if (uRoom != null && !string.IsNullOrEmpty(uRoom.Name))
                                                rstr = RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(uRoom));
                                        }
                                        else if (lstr == roomAvailableKeys
                                            .First(x => x.Value == ScanType.toRoomName).Key)
                                        {
                                            // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                            // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                            // when appropriate, but dummy up an instance of Element is what got this to work.
                                            Element prior = current.Element;
                                            // The to-room key resolves its room through
                                            // GetAssociatedToRoomForElement, not the unified room.
                                            Room uRoom = RoomSupport.GetAssociatedToRoomForElement(ref prior, _doc);
                                            if (uRoom != null && !string.IsNullOrEmpty(uRoom.Name))
                                                rstr = RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(uRoom));
                                        }
                                        else if (lstr == roomAvailableKeys
                                            .First(x => x.Value == ScanType.fromRoomName).Key)
                                        {
                                            // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                            // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                            // when appropriate, but dummy up an instance of Element is what got this to work.
                                            Element prior = current.Element;
                                            // For the name template, the from-room key reads the
                                            // unified room's stripped name.
                                            Room uRoom = RoomSupport.GetUnifiedRoomForElement(ref prior, _doc);
                                            if (uRoom != null && !string.IsNullOrEmpty(uRoom.Name))
                                                rstr = RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(uRoom));
                                        }
                                        else if (lstr == roomAvailableKeys
                                            .First(x => x.Value == ScanType.roomVolume).Key)
                                        {
                                            // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                            // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                            // when appropriate, but dummy up an instance of Element is what got this to work.
                                            Element prior = current.Element;
                                            // Room measures are in internal units and are rounded
                                            // to the number of decimals in the GlobalRoundingValue
                                            // setting. With 2, a volume of 1234.5678 becomes
                                            // 1234.57. Like the other room keys, this one also
                                            // needs a non-empty room name.
                                            Room uRoom = RoomSupport.GetUnifiedRoomForElement(ref prior, _doc);
                                            if (uRoom != null && !string.IsNullOrEmpty(uRoom.Name))
                                                rstr = Math.Round(uRoom.Volume, Properties.Settings.Default.GlobalRoundingValue).ToString();
                                        }
                                        else if (lstr == roomAvailableKeys
                                            .First(x => x.Value == ScanType.roomPerimeter).Key)
                                        {
                                            // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                            // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                            // when appropriate, but dummy up an instance of Element is what got this to work.
                                            Element prior = current.Element;
                                            // Perimeter follows the same unified-room lookup and
                                            // rounding as volume.
                                            Room uRoom = RoomSupport.GetUnifiedRoomForElement(ref prior, _doc);
                                            if (uRoom != null && !string.IsNullOrEmpty(uRoom.Name))
                                                rstr = Math.Round(uRoom.Perimeter, Properties.Settings.Default.GlobalRoundingValue).ToString();
                                        }
                                        else if (lstr == roomAvailableKeys
                                            .First(x => x.Value == ScanType.roomArea).Key)
                                        {
                                            // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                            // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                            // when appropriate, but dummy up an instance of Element is what got this to work.
                                            Element prior = current.Element;
                                            // Area follows the same unified-room lookup and
                                            // rounding as volume.
                                            Room uRoom = RoomSupport.GetUnifiedRoomForElement(ref prior, _doc);
                                            if (uRoom != null && !string.IsNullOrEmpty(uRoom.Name))
                                                rstr = Math.Round(uRoom.Area, Properties.Settings.Default.GlobalRoundingValue).ToString();
                                        }
                                        else if (lstr == roomAvailableKeys
                                            .First(x => x.Value == ScanType.roomUniqueId).Key)
                                        {
                                            // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                            // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                            // when appropriate, but dummy up an instance of Element is what got this to work.
                                            Element prior = current.Element;
                                            // This key appends the room's Revit UniqueId string,
                                            // whereas the product's own UniqueId holds the element
                                            // id.
                                            Room uRoom = RoomSupport.GetUnifiedRoomForElement(ref prior, _doc);
                                            if (uRoom != null && !string.IsNullOrEmpty(uRoom.Name))
                                                rstr = uRoom.UniqueId;
                                        }
                                        else if (lstr == roomAvailableKeys
                                            .First(x => x.Value == ScanType.roomAbbreviation).Key)
                                        {
                                            // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                            // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                            // when appropriate, but dummy up an instance of Element is what got this to work.
                                            Element prior = current.Element;
                                            // GetRoomAbbreviation derives the text from the
                                            // unified room. The abbreviation table is consulted
                                            // only in the parameter fallback below.
                                            Room uRoom = RoomSupport.GetUnifiedRoomForElement(ref prior, _doc);
                                            if (uRoom != null && !string.IsNullOrEmpty(uRoom.Name))
                                                rstr = RoomSupport.GetRoomAbbreviation(uRoom);
                                        }
                                        // Appending an empty rstr changes nothing. The blank check
                                        // that follows decides whether the token gets a second try
                                        // as a parameter.
                                        newProduct.Name += rstr;
                                    }

                                    // A token that is not a room key always reaches this block,
                                    // and so does a room key that produced no text.
                                    if (string.IsNullOrWhiteSpace(rstr))
                                    {
                                        // This is the text appended when no parameter is found. It
                                        // stays empty unless the pipeline or room abbreviation
                                        // rule fills it, so an unknown name adds nothing.
                                        String rstrinit = "";
                                        Parameter val;
                                        try
                                        {
                                            // The token is used untrimmed as the parameter name.
                                            // Math operands, by contrast, are trimmed.
                                            val = current.Element.ParametersMap[lstr];
                                        }
                                        catch (Exception e2)
                                        {
                                            Logger.LogWarning(e2);
                                            ElementId elementTypeId = current.Element.GetTypeId();
                                            ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                            try
                                            {
                                                // This is the same text as lstr, looked up on the
                                                // element's type.
                                                val = elType.ParametersMap[parsedCondition[i].ToString()];
                                            }
                                            catch (Exception e3)
                                            {
                                                //the element does not have the required parameter so check for Aliases
                                                Parameter tmpParam = null;
                                                Logger.LogWarning(e3);
                                                // Alias key is the scan category plus the token
                                                // exactly as split.
                                                Tuple<string, string> compDetails = new Tuple<string, string>(categoryName, lstr);
                                                if (ParameterAliases.ContainsKey(compDetails))
                                                {
                                                    string customParam = ParameterAliases[compDetails];
                                                    try
                                                    {
                                                        tmpParam = current.Element.ParametersMap[Strings.Trim(customParam)];
                                                    }
                                                    catch (Exception e4)
                                                    {
                                                        Logger.LogWarning(e4);
                                                        try
                                                        {
                                                            tmpParam = elType.ParametersMap[Strings.Trim(customParam)];
                                                        }
                                                        catch (Exception e5)
                                                        {
                                                            Logger.LogWarning(e5);
                                                            tmpParam = null;
                                                        }
                                                    }
                                                }
                                                // val stays null unless an alias resolved. The
                                                // pipeline and room abbreviation rules below run
                                                // either way, but they only set rstrinit, which is
                                                // used when val stays null.
                                                val = tmpParam;

                                                // Test:  lstr is a Revit parameter and we are looking for a value from a target database, so database checks go here
                                                if (lstr.ToLower() == "pipeline")
                                                {
                                                    // get from database, override hardcoded
                                                    DataTable dtAliases = PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName);
                                                    // The first row whose type column equals the type's
                                                    // name exactly supplies the name alias. If no row
                                                    // matches, rstrinit stays empty and becomes the
                                                    // placeholder below.
                                                    foreach (DataRow dr in dtAliases.Rows)
                                                    {
                                                        string type = Convert.ToString(dr["PipelineAlias_Type"]);
                                                        if (type == elType.Name)
                                                        {
                                                            rstrinit = Convert.ToString(dr["PipelineAlias_Alias"]);
                                                            break;
                                                        }
                                                    }
                                                    if (string.IsNullOrWhiteSpace(rstrinit))
                                                    {
                                                        rstrinit = "Pipeline_Not_Defined";
                                                    }
                                                }
                                                else if (lstr.ToLower() == "room abbreviation")
                                                {
                                                    // Clarify conditional checks for room abbreviation, don't just test based on roomNumber, which may or may not
                                                    // get us to the hashtable check for valid room number, we really want to do the room abbreviation
                                                    // hashtable regardless.
                                                    if (string.IsNullOrWhiteSpace(rstrinit))
                                                    {
                                                        // The whole room search is guarded, so a missing
                                                        // room, a null name or a table problem leaves
                                                        // rstrinit empty and leads to the placeholder below.
                                                        try
                                                        {
                                                            Room iRoom = current.Element as Room;
                                                            if (iRoom == null)
                                                            {
                                                                // current.Element is passed directly by ref, so a
                                                                // helper that reassigns it changes the element used
                                                                // for the rest of this node.
                                                                iRoom = RoomSupport.GetAssociatedRoomForElement(ref current.Element, _doc);
                                                                if (iRoom == null)
                                                                {
                                                                    iRoom = RoomSupport.GetUnifiedRoomForElement(ref current.Element, _doc);
                                                                }
                                                            }
                                                            // The room's name without its number is the value
                                                            // looked up in the table.
                                                            string roomName = RoomSupport.stripNumberFromName(iRoom);
                                                            DataTable dtAliases = RoomAbbreviationsManager.GetAll();
                                                            foreach (DataRow dr in dtAliases.Rows)
                                                            {
                                                                string roomNameDB = Convert.ToString(dr["RoomAbbreviations_Name"]);
                                                                if (roomNameDB.ToLower() == roomName.ToLower())
                                                                {
                                                                    // The first row whose name matches ignoring case
                                                                    // supplies the abbreviation.
                                                                    rstrinit = Convert.ToString(dr["RoomAbbreviations_Abbreviation"]);
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                        catch (Exception e5)
                                                        {
                                                            rstrinit = "";
                                                            Logger.LogWarning(e5);
                                                        }
                                                    }

                                                    // Guarantees that a room abbreviation token never
                                                    // adds empty text to the name.
                                                    if (string.IsNullOrWhiteSpace(rstrinit))
                                                    {
                                                        rstrinit = "Room_Abbreviation_Not_Defined";
                                                    }
                                                }
                                            }
                                        }

                                        // A resolved parameter always wins over rstrinit, even
                                        // when an alias rule has already computed text.
                                        if (val != null)  //if the element has a parameter with such name then add its value
                                        {
                                            //convert param to string
                                            string retVal = ParameterCollector.GetParameterInformation(val, _doc, categoryName, newProduct.ProductCondition).Item1;

                                            // A pipeline parameter that exists but is blank falls
                                            // back to the alias table by type name, and then to
                                            // the placeholder.
                                            if (lstr.ToLower() == "pipeline" && string.IsNullOrWhiteSpace(retVal))
                                            {
                                                ElementId elementTypeId = current.Element.GetTypeId();
                                                ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                                // get from database, override hardcoded
                                                DataTable dtAliases = PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName);
                                                foreach (DataRow dr in dtAliases.Rows)
                                                {
                                                    string type = Convert.ToString(dr["PipelineAlias_Type"]);
                                                    if (type == elType.Name)
                                                    {
                                                        retVal = Convert.ToString(dr["PipelineAlias_Alias"]);
                                                        break;
                                                    }
                                                }
                                                if (string.IsNullOrWhiteSpace(retVal))
                                                {
                                                    retVal = "Pipeline_Not_Defined";
                                                }
                                            }
                                            else if (lstr.ToLower() == "room abbreviation" &&
                                                string.IsNullOrWhiteSpace(retVal))
                                            {
                                                // A blank room abbreviation parameter is filled by
                                                // looking up the element's Name parameter text as a
                                                // key in RoomAbbreviations. If the element has no
                                                // Name parameter, the lookup fails into the
                                                // token-level catch.
                                                string roomName = ParameterCollector.GetParameterInformation(
                                                    current.Element.ParametersMap["Name"], _doc, categoryName,
                                                    newProduct.ProductCondition).Item1;
                                                // This uses the in-memory RoomAbbreviations
                                                // dictionary, not the database table read in the
                                                // fallback above.
                                                if (RoomAbbreviations.ContainsKey(roomName))
                                                {
                                                    retVal = RoomAbbreviations[roomName];
                                                }
                                                if (string.IsNullOrWhiteSpace(retVal))
                                                {
                                                    retVal = "Room_Abbreviation_Not_Defined";
                                                }
                                            }
                                            // Appends the parameter text, or the text the pipeline
                                            // or room abbreviation rule substituted for a blank
                                            // value.
                                            newProduct.Name += retVal;
                                        }
                                        else
                                        {
                                            // For an unresolved ordinary name this appends an
                                            // empty string; only the pipeline and room
                                            // abbreviation rules give rstrinit content.
                                            newProduct.Name += rstrinit;  //else add the whole thing as it is
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // The token contributes whatever was appended before the
                                    // failure, and the next token is processed.
                                    Logger.LogWarning(e);
                                }
                            }
                        }
                    }

                    // Every {RG} marker in the finished name, whether from a brace token or from
                    // parameter text, becomes the matched range's KM display value, or disappears
                    // when none matched.
                    if (newProduct.Name.Contains("{RG}"))
                    {
                        newProduct.Name = newProduct.Name.Replace("{RG}", rangeGroupName);
                    }

                    // DESCRIPTION
                    if (current.condition.DescSrc == 0)
                    {
                        // (0 = User Defined (Deliverable Description)
                        newProduct.Desc = "";

                        // Description tokens follow the name's rules. Pipelines use the
                        // description alias column, and {RG} is later filled from rangeGroupDesc.
                        string[] parsedCondition = RegexProcessing.SplitStringWithTimeout(GlobalDesc, " & ");
                        for (int i = 0; i < parsedCondition.Length; i++)
                        {
                            // The room-category exclusion for the Name token applies to the
                            // description as well.
                            if (parsedCondition[i].ToLower() == "name" &&
                                categoryName.ToLower() != "room" &&
                                categoryName.ToLower() != "rooms")
                            {
                                newProduct.Desc += current.Element.Name;
                            }
                                 
                            else if (parsedCondition[i].StartsWith("\""))
                            {
                                // Quoted literals lose their first and last characters, as in the
                                // name.
                                newProduct.Desc += parsedCondition[i].Substring(1, parsedCondition[i].Length - 2);
                            }
                            else if (parsedCondition[i].StartsWith("{"))
                            {
                                // Brace tokens are kept verbatim, and {RG} is replaced once the
                                // description is complete.
                                newProduct.Desc += parsedCondition[i];
                            }
                            else if (parsedCondition[i].StartsWith("(")) //This branch performs math operations
                            {
                                // A math token for the description; operands resolve and
                                // substitute exactly as in the name.
                                String arg = parsedCondition[i].ToString();  //make a string out of it to search for parameters
                                String[] parameters = arg.Split(new char[] { '+', '-', '*', '/', '(', ')' });
                                var myParams = parameters.Where(param => Strings.Trim(param) != "").OrderBy(param => param).Distinct();
                                foreach (String s in myParams)  //iterate through each parameter
                                {
                                    Parameter value;
                                    try
                                    {
                                        // The same instance, type and alias chain as the name's
                                        // math operands.
                                        value = current.Element.ParametersMap[Strings.Trim(s)];
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.LogWarning(e);
                                        ElementId elementTypeId = current.Element.GetTypeId();
                                        ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                        try
                                        {
                                            value = elType.ParametersMap[Strings.Trim(s)];
                                        }
                                        catch (Exception e2)
                                        {
                                            Logger.LogWarning(e2);
                                            Parameter tmpParam = null;
                                            Tuple<string, string> compDetails = new Tuple<string, string>(categoryName, s);
                                            if (ParameterAliases.ContainsKey(compDetails))
                                            {
                                                string customParam = ParameterAliases[compDetails];
                                                try
                                                {
                                                    tmpParam = current.Element.ParametersMap[Strings.Trim(customParam)];
                                                }
                                                catch (Exception e3)
                                                {
                                                    Logger.LogWarning(e3);
                                                    try
                                                    {
                                                        tmpParam = elType.ParametersMap[Strings.Trim(customParam)];
                                                    }
                                                    catch (Exception e4)
                                                    {
                                                        Logger.LogWarning(e4);
                                                        tmpParam = null;
                                                    }
                                                }
                                            }
                                            value = tmpParam;
                                        }
                                    }

                                    if (value != null)  //if the element has such a parameter
                                    {
                                        //convert param to string , do not add unit
                                        string r = ParameterCollector.GetParameterInformation(value, _doc, categoryName, newProduct.ProductCondition).Item1;
                                        // Substitutes each resolved operand into the expression
                                        // text before evaluation.
                                        arg = arg.Replace(Strings.Trim(s), r);    //find the variable and replace it with the actual Length
                                    }
                                }
                                //compute the math
                                try
                                {
                                    // The same evaluation and three-place rounding as the name,
                                    // appended to Desc.
                                    NCalc.Expression e = new NCalc.Expression(arg);
                                    // e.Evaluate will be a double, we round it to 3 places and return it as a string.
                                    string retVal = Formatting.myCStr(
                                        Math.Round(
                                            Formatting.myCDec(
                                                Convert.ToDouble(
                                                    e.Evaluate())), 3));
                                    newProduct.Desc += retVal;
                                }
                                catch (Exception e)
                                {
                                    // On failure, the partly substituted expression is appended to
                                    // the description.
                                    newProduct.Desc += arg;
                                    Logger.LogWarning(e);
                                }
                            }
                            else if (parsedCondition[i].StartsWith("roundup(")) //This branch performs math operations
                            {
                                String arg = parsedCondition[i].ToString();  //make a string out of it to search for parameters
                                // Strips "roundup(" and the final character, as in the name
                                // branch.
                                arg = arg.Remove(0, 8);
                                arg = arg.Remove(arg.Length - 1, 1);
                                String[] parameters = arg.Split(new char[] { '+', '-', '*', '/', '(', ')' });
                                var myParams = parameters.Where(param => Strings.Trim(param) != "").OrderBy(param => param).Distinct();
                                foreach (String s in myParams)  //iterate through each parameter
                                {
                                    Parameter value;
                                    try
                                    {
                                        value = current.Element.ParametersMap[Strings.Trim(s)];
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.LogWarning(e);
                                        ElementId elementTypeId = current.Element.GetTypeId();
                                        ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                        try
                                        {
                                            value = elType.ParametersMap[Strings.Trim(s)];
                                        }
                                        catch (Exception e2)
                                        {
                                            Logger.LogWarning(e2);
                                            Parameter tmpParam = null;
                                            Tuple<string, string> compDetails = new Tuple<string, string>(categoryName, s);
                                            if (ParameterAliases.ContainsKey(compDetails))
                                            {
                                                string customParam = ParameterAliases[compDetails];
                                                try
                                                {
                                                    tmpParam = current.Element.ParametersMap[Strings.Trim(customParam)];
                                                }
                                                catch (Exception e3)
                                                {
                                                    Logger.LogWarning(e3);
                                                    try
                                                    {
                                                        tmpParam = elType.ParametersMap[Strings.Trim(customParam)];
                                                    }
                                                    catch (Exception e4)
                                                    {
                                                        Logger.LogWarning(e4);
                                                        tmpParam = null;
                                                    }
                                                }
                                            }
                                            value = tmpParam;
                                        }
                                    }

                                    if (value != null)  //if the element has such a parameter
                                    {
                                        //convert param to string , do not add unit
                                        string r = ParameterCollector.GetParameterInformation(value, _doc, categoryName, newProduct.ProductCondition).Item1;
                                        arg = arg.Replace(Strings.Trim(s), r);    //find the variable and replace it with the actual Length
                                    }
                                }
                                //compute the math
                                try
                                {
                                    NCalc.Expression e = new NCalc.Expression(arg);

                                    // e.Evaluate is rounded up with Math.Ceiling and returned as a string.
                                    object eval = e.Evaluate();
                                    // Rounded up to a whole number: 12.34 becomes "13".
                                    newProduct.Desc += Math.Ceiling(decimal.Parse(eval.ToString())).ToString();
                                }
                                catch (Exception e)
                                {
                                    // The raw inner expression is appended if evaluation fails.
                                    newProduct.Desc += arg;
                                    Logger.LogWarning(e);
                                }
                            }
                            else if (parsedCondition[i].StartsWith("if("))
                            {
                                /*Hard Coded Design options*/
                                String arg = parsedCondition[i].ToString();  //make a string out of it to search for parameters
                                // The same if(Name=Test;Result) parsing as the name branch.
                                arg = arg.Remove(0, 3);
                                arg = arg.Remove(arg.Length - 1, 1);
                                string[] searchParam = arg.Split(new char[] { '=' });
                                string searchParamName = Strings.Trim(searchParam[0]);

                                string[] searchParamVals = searchParam[1].Split(new char[] { ';' });
                                string test = Strings.Trim(searchParamVals[0]);
                                string returnValue = Strings.Trim(searchParamVals[1]);

                                Parameter val;
                                try
                                {
                                    // The tested parameter resolves through the instance, type and
                                    // alias chain.
                                    val = current.Element.ParametersMap[Strings.Trim(searchParamName)];
                                }
                                catch (Exception e)
                                {
                                    Logger.LogWarning(e);
                                    ElementId elementTypeId = current.Element.GetTypeId();
                                    ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                    try
                                    {
                                        val = elType.ParametersMap[Strings.Trim(searchParamName)];
                                    }
                                    catch (Exception e2)
                                    {
                                        Logger.LogWarning(e2);
                                        Parameter tmpParam = null;
                                        Tuple<string, string> compDetails = new Tuple<string, string>(categoryName, searchParamName);
                                        if (ParameterAliases.ContainsKey(compDetails))
                                        {
                                            string customParam = ParameterAliases[compDetails];
                                            try
                                            {
                                                tmpParam = current.Element.ParametersMap[Strings.Trim(customParam)];
                                            }
                                            catch (Exception e3)
                                            {
                                                Logger.LogWarning(e3);
                                                try
                                                {
                                                    tmpParam = elType.ParametersMap[Strings.Trim(customParam)];
                                                }
                                                catch (Exception e4)
                                                {
                                                    Logger.LogWarning(e4);
                                                    tmpParam = null;
                                                }
                                            }
                                        }
                                        val = tmpParam;
                                    }
                                }

                                // Nothing is appended when the tested parameter is missing or its
                                // text does not match.
                                if (val != null)  //if the element has such a parameter
                                {
                                    //convert param to string , do not add unit
                                    string r = ParameterCollector.GetParameterInformation(val, _doc, categoryName, newProduct.ProductCondition).Item1;

                                    //search param value
                                    if (test.ToLower() == r.ToLower())  //if val of the two match then return the specified value
                                    {
                                        Parameter valReturn;
                                        try
                                        {
                                            // On a case-insensitive match, the result is tried as
                                            // a parameter, first on the instance and then on the
                                            // type.
                                            valReturn = current.Element.ParametersMap[Strings.Trim(returnValue)];
                                        }
                                        catch (Exception e)
                                        {
                                            Logger.LogWarning(e);
                                            ElementId elementTypeId = current.Element.GetTypeId();
                                            ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                            try
                                            {
                                                valReturn = elType.ParametersMap[Strings.Trim(returnValue)];
                                            }
                                            catch (Exception e2)
                                            {
                                                Logger.LogWarning(e2);
                                                valReturn = null;  // Set valReturn to null so we have a chance to test against the hardcoded systems

                                                // Test:  returnValue is a Revit parameter and we are looking for a value from a target database, so database checks go here
                                                if (returnValue.ToLower() == "pipeline")
                                                {
                                                    // get from database, override hardcoded
                                                    DataTable dtAliases = PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName);
                                                    // Scans the pipeline alias rows for this category
                                                    // and matches on the type's name exactly.
                                                    foreach (DataRow dr in dtAliases.Rows)
                                                    {
                                                        string type = Convert.ToString(dr["PipelineAlias_Type"]);
                                                        if (type == elType.Name)
                                                        {
                                                            // Descriptions take PipelineAlias_DescriptionAlias,
                                                            // whereas names take PipelineAlias_Alias from the
                                                            // same row.
                                                            returnValue = Convert.ToString(dr["PipelineAlias_DescriptionAlias"]);
                                                            break;
                                                        }
                                                    }
                                                    // The placeholder is used only when the matched
                                                    // description alias is blank.
                                                    if (string.IsNullOrWhiteSpace(returnValue))
                                                    {
                                                        returnValue = "Pipeline_Not_Defined";
                                                    }
                                                }
                                                else if (returnValue.ToLower() == "room abbreviation")
                                                {
                                                    if (returnValue.ToLower() == roomAvailableKeys
                                                        .First(x => x.Value == ScanType.roomAbbreviation).Key)
                                                    {
                                                        // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                                        // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                                        // when appropriate, but dummy up an instance of Element is what got this to work.
                                                        Element prior = current.Element;
                                                        // The unified room is reached through a local copy,
                                                        // so current.Element is left untouched.
                                                        Room uRoom = RoomSupport.GetUnifiedRoomForElement(ref prior, _doc);
                                                        if (uRoom != null && !string.IsNullOrEmpty(uRoom.Name))
                                                            returnValue = RoomSupport.GetRoomAbbreviation(uRoom);
                                                    }

                                                    if (string.IsNullOrWhiteSpace(returnValue))
                                                    {
                                                        // Reached only if the unified-room step produced a
                                                        // blank abbreviation. The element itself, then its
                                                        // associated room, then its unified room are tried
                                                        // in turn.
                                                        Room iRoom = current.Element as Room;
                                                        if (iRoom == null)
                                                        {
                                                            iRoom = RoomSupport.GetAssociatedRoomForElement(ref current.Element, _doc);
                                                            if (iRoom == null)
                                                            {
                                                                iRoom = RoomSupport.GetUnifiedRoomForElement(ref current.Element, _doc);
                                                            }
                                                        }
                                                        string roomName = RoomSupport.stripNumberFromName(iRoom);
                                                        DataTable dtAliases = RoomAbbreviationsManager.GetAll();
                                                        foreach (DataRow dr in dtAliases.Rows)
                                                        {
                                                            string roomNameDB = Convert.ToString(dr["RoomAbbreviations_Name"]);
                                                            // Case-insensitive match on the room's bare name;
                                                            // the first row wins.
                                                            if (roomNameDB.ToLower() == roomName.ToLower())
                                                            {
                                                                returnValue = Convert.ToString(dr["RoomAbbreviations_Abbreviation"]);
                                                                break;
                                                            }
                                                        }
                                                    }

                                                    if (string.IsNullOrWhiteSpace(returnValue))
                                                    {
                                                        returnValue = "Room_Abbreviation_Not_Defined";
                                                    }
                                                }
                                            }
                                        }

                                        // An existing result parameter contributes its value text;
                                        // otherwise the literal or table-resolved returnValue is
                                        // appended.
                                        if (valReturn != null)  //if the return value exists then return the param value of returned parameter
                                        {
                                            // return the parameter value, do not add unit
                                            string retPar = ParameterCollector.GetParameterInformation(valReturn, _doc, categoryName, newProduct.ProductCondition).Item1;

                                            if (arg.ToLower() == "pipeline" && string.IsNullOrWhiteSpace(retPar))
                                            {
                                                ElementId elementTypeId = current.Element.GetTypeId();
                                                ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                                // get from database, override hardcoded
                                                DataTable dtAliases = PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName);
                                                foreach (DataRow dr in dtAliases.Rows)
                                                {
                                                    string type = Convert.ToString(dr["PipelineAlias_Type"]);
                                                    if (type == elType.Name)
                                                    {
                                                        retPar = Convert.ToString(dr["PipelineAlias_DescriptionAlias"]);
                                                        break;
                                                    }
                                                }
                                                if (string.IsNullOrWhiteSpace(retPar))
                                                {
                                                    retPar = "Pipeline_Not_Defined";
                                                }
                                            }
                                            else if (arg.ToLower() == "room abbreviation" &&
                                                string.IsNullOrWhiteSpace(retPar))
                                            {
                                                string roomName = ParameterCollector.GetParameterInformation(
                                                    current.Element.ParametersMap["Name"], _doc, categoryName,
                                                    newProduct.ProductCondition).Item1;
                                                if (RoomAbbreviations.ContainsKey(roomName))
                                                {
                                                    retPar = RoomAbbreviations[roomName];
                                                }
                                                if (string.IsNullOrWhiteSpace(retPar))
                                                {
                                                    retPar = "Room_Abbreviation_Not_Defined";
                                                }
                                            }
                                            newProduct.Desc += retPar;
                                        }
                                        else
                                        {
                                            newProduct.Desc += returnValue;  //else return the "TRUE" branch return value
                                        }
                                    }
                                }
                            }
                            else /* 'parsedCondition[i]' is jsut a normal non-variable or math containing name */
                            {
                                // One try per description token, so a failure drops only the rest
                                // of this token.
                                try
                                {
                                    //try to find parameter in properties
                                    string lstr = parsedCondition[i].ToString();
                                    string rstr = "";    //the property that was found
                                    // Room keys match the keys of roomAvailableKeys exactly, case
                                    // included.
                                    if (!string.IsNullOrEmpty(lstr) &&
                                        roomAvailableKeys.Any(x => x.Key == lstr))
                                    {
                                        if (lstr == roomAvailableKeys
                                            .First(x => x.Value == ScanType.roomNumber).Key)
                                        {
                                            // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                            // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                            // when appropriate, but dummy up an instance of Element is what got this to work.
                                            Element prior = current.Element;
                                            // Room number from the unified room; a blank number
                                            // lets the token fall through to a parameter lookup.
                                            Room uRoom = RoomSupport.GetUnifiedRoomForElement(ref prior, _doc);
                                            if (uRoom != null && !string.IsNullOrEmpty(uRoom.Number))
                                                rstr = uRoom.Number;
                                        }
                                        else if (lstr == roomAvailableKeys
                                            .First(x => x.Value == ScanType.explicitRoomName).Key ||
                                            lstr == roomAvailableKeys
                                            .First(x => x.Value == ScanType.anyRoomName).Key)
                                        {
                                            // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                            // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                            // when appropriate, but dummy up an instance of Element is what got this to work.
                                            Element prior = current.Element;
                                            // The stripped room name is passed through
                                            // revealNewlinesFriendly before it is appended.
                                            Room uRoom = RoomSupport.GetUnifiedRoomForElement(ref prior, _doc);
                                            if (uRoom != null && !string.IsNullOrEmpty(uRoom.Name))
                                                rstr = RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(uRoom));
                                        }
                                        else if (lstr == roomAvailableKeys
                                            .First(x => x.Value == ScanType.toRoomName).Key)
                                        {
                                            // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                            // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                            // when appropriate, but dummy up an instance of Element is what got this to work.
                                            Element prior = current.Element;
                                            // The to-room is resolved through
                                            // GetAssociatedToRoomForElement.
                                            Room uRoom = RoomSupport.GetAssociatedToRoomForElement(ref prior, _doc);
                                            if (uRoom != null && !string.IsNullOrEmpty(uRoom.Name))
                                                rstr = RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(uRoom));
                                        }
                                        else if (lstr == roomAvailableKeys
                                            .First(x => x.Value == ScanType.fromRoomName).Key)
                                        {
                                            // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                            // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                            // when appropriate, but dummy up an instance of Element is what got this to work.
                                            Element prior = current.Element;
                                            // In the description, the from-room key resolves its
                                            // room through GetAssociatedFromRoomForElement.
                                            Room uRoom = RoomSupport.GetAssociatedFromRoomForElement(ref prior, _doc);
                                            if (uRoom != null && !string.IsNullOrEmpty(uRoom.Name))
                                                rstr = RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(uRoom));
                                        }
                                        else if (lstr == roomAvailableKeys
                                            .First(x => x.Value == ScanType.roomVolume).Key)
                                        {
                                            // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                            // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                            // when appropriate, but dummy up an instance of Element is what got this to work.
                                            Element prior = current.Element;
                                            // Volume is rounded to GlobalRoundingValue decimals,
                                            // as in the name.
                                            Room uRoom = RoomSupport.GetUnifiedRoomForElement(ref prior, _doc);
                                            if (uRoom != null && !string.IsNullOrEmpty(uRoom.Name))
                                                rstr = Math.Round(uRoom.Volume, Properties.Settings.Default.GlobalRoundingValue).ToString();
                                        }
                                        else if (lstr == roomAvailableKeys
                                            .First(x => x.Value == ScanType.roomPerimeter).Key)
                                        {
                                            // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                            // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                            // when appropriate, but dummy up an instance of Element is what got this to work.
                                            Element prior = current.Element;
                                            Room uRoom = RoomSupport.GetUnifiedRoomForElement(ref prior, _doc);
                                            if (uRoom != null && !string.IsNullOrEmpty(uRoom.Name))
                                                rstr = Math.Round(uRoom.Perimeter, Properties.Settings.Default.GlobalRoundingValue).ToString();
                                        }
                                        else if (lstr == roomAvailableKeys
                                            .First(x => x.Value == ScanType.roomArea).Key)
                                        {
                                            // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                            // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                            // when appropriate, but dummy up an instance of Element is what got this to work.
                                            Element prior = current.Element;
                                            Room uRoom = RoomSupport.GetUnifiedRoomForElement(ref prior, _doc);
                                            if (uRoom != null && !string.IsNullOrEmpty(uRoom.Name))
                                                rstr = Math.Round(uRoom.Area, Properties.Settings.Default.GlobalRoundingValue).ToString();
                                        }
                                        else if (lstr == roomAvailableKeys
                                            .First(x => x.Value == ScanType.roomUniqueId).Key)
                                        {
                                            // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                            // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                            // when appropriate, but dummy up an instance of Element is what got this to work.
                                            Element prior = current.Element;
                                            // The room's Revit UniqueId string.
                                            Room uRoom = RoomSupport.GetUnifiedRoomForElement(ref prior, _doc);
                                            if (uRoom != null && !string.IsNullOrEmpty(uRoom.Name))
                                                rstr = uRoom.UniqueId;
                                        }
                                        else if (lstr == roomAvailableKeys
                                            .First(x => x.Value == ScanType.roomAbbreviation).Key)
                                        {
                                            // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                            // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                            // when appropriate, but dummy up an instance of Element is what got this to work.
                                            Element prior = current.Element;
                                            // The abbreviation from GetRoomAbbreviation for the
                                            // unified room.
                                            Room uRoom = RoomSupport.GetUnifiedRoomForElement(ref prior, _doc);
                                            if (uRoom != null && !string.IsNullOrEmpty(uRoom.Name))
                                                rstr = RoomSupport.GetRoomAbbreviation(uRoom);
                                        }
                                        newProduct.Desc += rstr;
                                    }

                                    // A non-room token, or a room key that produced no text, gets
                                    // a parameter lookup.
                                    if (string.IsNullOrWhiteSpace(rstr))
                                    {
                                        String rstrinit = "";
                                        Parameter val;
                                        try
                                        {
                                            // The untrimmed token is tried on the instance first,
                                            // then on the type, then through aliases.
                                            val = current.Element.ParametersMap[lstr];
                                        }
                                        catch (Exception e2)
                                        {
                                            Logger.LogWarning(e2);
                                            ElementId elementTypeId = current.Element.GetTypeId();
                                            ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                            try
                                            {
                                                val = elType.ParametersMap[parsedCondition[i].ToString()];
                                            }
                                            catch (Exception e3)
                                            {
                                                Logger.LogWarning(e3);
                                                //the element does not have the required parameter so check for Aliases
                                                Parameter tmpParam = null;
                                                // Aliases are keyed by the scan category plus the
                                                // exact token.
                                                Tuple<string, string> compDetails = new Tuple<string, string>(categoryName, lstr);
                                                if (ParameterAliases.ContainsKey(compDetails))
                                                {
                                                    string customParam = ParameterAliases[compDetails];
                                                    try
                                                    {
                                                        tmpParam = current.Element.ParametersMap[Strings.Trim(customParam)];
                                                    }
                                                    catch (Exception e4)
                                                    {
                                                        Logger.LogWarning(e4);
                                                        try
                                                        {
                                                            tmpParam = elType.ParametersMap[Strings.Trim(customParam)];
                                                        }
                                                        catch (Exception e5)
                                                        {
                                                            Logger.LogWarning(e5);
                                                            tmpParam = null;
                                                        }
                                                    }
                                                }
                                                // When an alias resolved, its parameter wins over
                                                // rstrinit below.
                                                val = tmpParam;

                                                // Test:  lstr is a Revit parameter and we are looking for a value from a target database, so database checks go here
                                                if (lstr.ToLower() == "pipeline")
                                                {
                                                    // get from database, override hardcoded
                                                    DataTable dtAliases = PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName);
                                                    // The first row whose type column equals the type's
                                                    // name supplies the description alias.
                                                    foreach (DataRow dr in dtAliases.Rows)
                                                    {
                                                        string type = Convert.ToString(dr["PipelineAlias_Type"]);
                                                        if (type == elType.Name)
                                                        {
                                                            rstrinit = Convert.ToString(dr["PipelineAlias_DescriptionAlias"]);
                                                            break;
                                                        }
                                                    }
                                                    if (string.IsNullOrWhiteSpace(rstrinit))
                                                    {
                                                        rstrinit = "Pipeline_Not_Defined";
                                                    }
                                                }
                                                else if (lstr.ToLower() == "room abbreviation")
                                                {
                                                    // rstrinit is still empty here, so the room table
                                                    // search always runs for this token.
                                                    if (string.IsNullOrWhiteSpace(rstrinit))
                                                    {
                                                        try
                                                        {
                                                            Room iRoom = current.Element as Room;
                                                            if (iRoom == null)
                                                            {
                                                                // current.Element is passed directly by ref; a
                                                                // reassignment by the helper would carry into later
                                                                // steps for this node.
                                                                iRoom = RoomSupport.GetAssociatedRoomForElement(ref current.Element, _doc);
                                                                if (iRoom == null)
                                                                {
                                                                    iRoom = RoomSupport.GetUnifiedRoomForElement(ref current.Element, _doc);
                                                                }
                                                            }
                                                            string roomName = RoomSupport.stripNumberFromName(iRoom);
                                                            DataTable dtAliases = RoomAbbreviationsManager.GetAll();
                                                            foreach (DataRow dr in dtAliases.Rows)
                                                            {
                                                                string roomNameDB = Convert.ToString(dr["RoomAbbreviations_Name"]);
                                                                if (roomNameDB.ToLower() == roomName.ToLower())
                                                                {
                                                                    // The first case-insensitive name match supplies the
                                                                    // abbreviation.
                                                                    rstrinit = Convert.ToString(dr["RoomAbbreviations_Abbreviation"]);
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                        catch (Exception e5)
                                                        {
                                                            rstrinit = "";
                                                            Logger.LogWarning(e5);
                                                        }
                                                    }

                                                    // The placeholder is used when no abbreviation was
                                                    // found or the search threw.
                                                    if (string.IsNullOrWhiteSpace(rstrinit))
                                                    {
                                                        rstrinit = "Room_Abbreviation_Not_Defined";
                                                    }
                                                }
                                            }
                                        }

                                        // A parameter that resolved always takes precedence over
                                        // rstrinit.
                                        if (val != null)  //if the element has a parameter with such name then add its value
                                        {
                                            //convert param to string
                                            string retVal = ParameterCollector.GetParameterInformation(val, _doc, categoryName, newProduct.ProductCondition).Item1;

                                            // A blank pipeline parameter falls back to the
                                            // description alias table, then to the placeholder.
                                            if (lstr.ToLower() == "pipeline" && string.IsNullOrWhiteSpace(retVal))
                                            {
                                                ElementId elementTypeId = current.Element.GetTypeId();
                                                ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                                // get from database, override hardcoded
                                                DataTable dtAliases = PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName);
                                                foreach (DataRow dr in dtAliases.Rows)
                                                {
                                                    string type = Convert.ToString(dr["PipelineAlias_Type"]);
                                                    if (type == elType.Name)
                                                    {
                                                        retVal = Convert.ToString(dr["PipelineAlias_DescriptionAlias"]);
                                                        break;
                                                    }
                                                }
                                                if (string.IsNullOrWhiteSpace(retVal))
                                                {
                                                    retVal = "Pipeline_Not_Defined";
                                                }
                                            }
                                            else if (lstr == "Room Abbreviation" &&
                                                string.IsNullOrWhiteSpace(retVal))
                                            {
                                                // This fallback runs only for the token spelled
                                                // exactly "Room Abbreviation" with that casing,
                                                // because the test above compares lstr directly
                                                // instead of lower-casing it.
                                                string roomName = ParameterCollector.GetParameterInformation(
                                                    current.Element.ParametersMap["Name"], _doc, categoryName,
                                                    newProduct.ProductCondition).Item1;
                                                if (RoomAbbreviations.ContainsKey(roomName))
                                                {
                                                    retVal = RoomAbbreviations[roomName];
                                                }
                                                if (string.IsNullOrWhiteSpace(retVal))
                                                {
                                                    retVal = "Room_Abbreviation_Not_Defined";
                                                }
                                            }
                                            newProduct.Desc += retVal;
                                        }
                                        else
                                        {
                                            // For an unresolved ordinary name this appends an
                                            // empty string.
                                            newProduct.Desc += rstrinit;  //else add the whole thing as it is
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // The token contributes whatever was appended before the
                                    // failure.
                                    Logger.LogWarning(e);
                                }
                            }
                        }
                    }
                    else
                    {
                        // (1 = Description, 2 = Type Comments) taken from the element's type
                        ElementId typeId = current.Element.GetTypeId();
                        // DescSrc 1 or 2 reads from the element's type when it has one; a positive
                        // type id means there is a type element to search.
                        if (Extensions.Value(typeId) > 0L)
                        {
                            // The type's parameters are scanned by definition name rather than
                            // looked up through the map.
                            ElementType elType = _doc.GetElement(typeId) as ElementType;
                            foreach (Parameter typeParam in elType.Parameters)
                            {
                                // DescSrc 1 picks the type's Description parameter and 2 its Type
                                // Comments. Any other value matches nothing and leaves Desc as
                                // GetElementValue left it.
                                if ((typeParam.Definition.Name == "Description" && current.condition.DescSrc == 1) ||
                                    (typeParam.Definition.Name == "Type Comments" && current.condition.DescSrc == 2))
                                {
                                    (newProduct.Desc, newProduct.Source) = ParameterCollector.GetParameterInformation(typeParam, _doc, "", newProduct.ProductCondition);
                                    // Both Desc and Source come from the first matching parameter,
                                    // and the scan stops there.
                                    break;
                                }
                            }
                        }
                        else if (typeId != null && Extensions.Value(typeId) < 0L && current != null && current.Element != null)
                        {
                            // Element without a type: use its own name
                            Element element = current.Element;
                            // For an element whose type id is negative, as with the invalid id,
                            // DescSrc 1 uses the element's own Name parameter. DescSrc 2 reads
                            // nothing, and a type id of exactly zero takes neither branch.
                            foreach (Parameter elemParam in element.Parameters)
                            {
                                if (elemParam.Definition.Name == "Name" && current.condition.DescSrc == 1)
                                {
                                    (newProduct.Desc, newProduct.Source) = ParameterCollector.GetParameterInformation(elemParam, _doc, "", newProduct.ProductCondition);
                                    break;
                                }
                            }
                        }
                    }

                    // {RG} in the description becomes the matched range's description display
                    // value, or disappears when none matched.
                    if (newProduct.Desc.Contains("{RG}"))
                    {
                        newProduct.Desc = newProduct.Desc.Replace("{RG}", rangeGroupDesc);
                    }

                    // Category comes from the element itself, which can differ from the
                    // categoryName passed in.
                    newProduct.Category = categoryStr;

                    /// Add to Product List with safety on Quantity?!
                    if (Formatting.myCDec(newProduct.Quantity) != 0.0m)
                    {
                        // A product whose quantity converts to zero is not stored, but the steps
                        // below still run on the local object.
                        _products.Add(newProduct);
                    }

                    //now chk for parameter name and make sure that it is not empty string
                    if (!string.IsNullOrEmpty(current.condition.ParameterName))
                    {
                        // ParameterName and ParameterValue are set after the Add, so the stored
                        // entry reflects them only if Product is a reference type.
                        newProduct.ParameterName = current.condition.ParameterName;
                        newProduct.ParameterValue = "";

                        // The ParameterValue template supports only the Name token, quoted
                        // literals and parameter names: no braces, math, if-tests or room keys.
                        string[] parsedCondition = RegexProcessing.SplitStringWithTimeout(current.condition.ParameterValue, " & ");
                        for (int i = 0; i < parsedCondition.Length; i++)  //iterate through each parameter
                        {
                            // Here the Name token inserts the element's name for every category,
                            // rooms included.
                            if (parsedCondition[i].ToLower() == "name")
                            {
                                newProduct.ParameterValue += current.Element.Name;   //element name
                            }
                            else if (parsedCondition[i].StartsWith("\""))
                            {
                                // Quoted literals lose their first and last characters.
                                newProduct.ParameterValue += parsedCondition[i].Substring(1, parsedCondition[i].Length - 2);
                            }
                            else
                            {
                                try
                                {
                                    Parameter value;
                                    try
                                    {
                                        // The exact token is tried on the instance first.
                                        value = current.Element.ParametersMap[parsedCondition[i].ToString()];
                                    }
                                    catch (Exception e2)
                                    {
                                        Logger.LogWarning(e2);
                                        ElementId elementTypeId = current.Element.GetTypeId();
                                        ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                        // The type fallback has no alias step and no inner catch.
                                        // A failure here goes to the surrounding catch, and the
                                        // token adds nothing.
                                        value = elType.ParametersMap[parsedCondition[i].ToString()];
                                    }

                                    // The parameter's text is appended without a unit.
                                    newProduct.ParameterValue += ParameterCollector.GetParameterInformation(value, _doc, categoryName, newProduct.ProductCondition).Item1;// we do not need unit

                                    // HACK:  Replace actual level name with alias from table
                                    foreach (DataRow dr in App.thisApp.dtLevelAlias.Rows)
                                    {
                                        // After each resolved token, the whole value built so far
                                        // is compared exactly with the Name column of the app's
                                        // level alias table and replaced by Alias on the first
                                        // match. It therefore matches only when the accumulated
                                        // text equals a level name, as with a single-token
                                        // template.
                                        string name = Convert.ToString(dr["Name"]);
                                        if (name == newProduct.ParameterValue)
                                        {
                                            newProduct.ParameterValue = Convert.ToString(dr["Alias"]);
                                            break;
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Logs the failure; ParameterValue keeps what earlier tokens
                                    // appended.
                                    Logger.LogWarning(e);
                                }

                            }
                        }
                    }
                    // When the setting is on, Phase copies ParameterValue even if no ParameterName
                    // was configured; in that case it takes ParameterValue's existing value.
                    if (Properties.Settings.Default.UseLevelAsPhase == true)
                    {
                        newProduct.Phase = newProduct.ParameterValue;
                    }
                }
                else if (pass == true)
                {

                    // Create a Product Instance from scan
                    Product newProduct = new Product();

                    // Material path: the option handling is the same as in the element path, but
                    // quantities come from the material, and the description is built before the
                    // name.
                    try
                    {
                        if (Properties.Settings.Default.OptionsSupport == "Revit")
                            newProduct.OptionName = current.Element.ParametersMap["Design Option"].AsString();
                    }
                    catch (Exception e)
                    {
                        // A failed Design Option lookup marks the product as part of the main
                        // model.
                        Logger.LogWarning(e);
                        newProduct.OptionName = "Main Model";
                    }

                    try
                    {
                        // The group is derived whatever the OptionsSupport setting, as in the
                        // element path.
                        string s = current.Element.ParametersMap["Design Option"].AsString().ToString();
                        string[] parse = RegexProcessing.SplitStringWithTimeout(s, ":");
                        // The text before the first colon, trimmed.
                        newProduct.OptionGroup = parse[0].Trim();
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning(e);
                        // Any failure leaves an empty option group.
                        newProduct.OptionGroup = "";
                    }

                    // Element id string form, shared by every material product of the same
                    // element.
                    newProduct.UniqueId = current.Element.Id.ToString();
                    newProduct.ProductCondition = current.condition;
                    // Like GetElementValue, but it also receives current.material. The returned
                    // product replaces newProduct.
                    newProduct = ParameterCollector.Deliverable.GetMaterialValue(newProduct, current.condition.Quantity, current.condition.Unit, ref _doc, current.Element, current.material, categoryName);

                    // DescSrc is switched on as text. Values other than 0, 1 and 2 match no case
                    // and leave Desc as GetMaterialValue returned it.
                    string descColVal = current.condition.DescSrc.ToString();

                    switch (descColVal)
                    {
                        case "0":
                            // (0 = User Defined (Deliverable Description + Deliverable Description Element Conditional))
                            newProduct.Desc = "";

                            // The user-defined description template is split into tokens as in the
                            // element path.
                            string[] parsedConditionCase0 = RegexProcessing.SplitStringWithTimeout(GlobalDesc, " & ");
                            for (int i = 0; i < parsedConditionCase0.Length; i++)
                            {
                                // In this path the Name token has no room-category exclusion and
                                // always inserts the element's name, not the material's.
                                if (parsedConditionCase0[i].ToLower() == "name")
                                {
                                    newProduct.Desc += current.Element.Name;
                                }
                                else if (parsedConditionCase0[i].StartsWith("\""))
                                {
                                    // Quoted literals lose their first and last characters.
                                    newProduct.Desc += parsedConditionCase0[i].Substring(1, parsedConditionCase0[i].Length - 2);
                                }
                                else if (parsedConditionCase0[i].StartsWith("{"))
                                {
                                    // Brace tokens are kept verbatim for the {RG} substitution
                                    // below.
                                    newProduct.Desc += parsedConditionCase0[i];
                                }
                                else if (parsedConditionCase0[i].StartsWith("(")) //This branch performs math operations
                                {
                                    String arg = parsedConditionCase0[i].ToString();  //make a string out of it to search for parameters
                                    // Operands are isolated by the operator and parenthesis
                                    // characters.
                                    String[] parameters = arg.Split(new char[] { '+', '-', '*', '/', '(', ')' });
                                    var myParams = parameters.Where(param => Strings.Trim(param) != "").OrderBy(param => param).Distinct();
                                    foreach (String s in myParams)  //iterate through each parameter
                                    {
                                        Parameter value;
                                        try
                                        {
                                            // Operands resolve on the element, not the material:
                                            // instance, then type, then aliases.
                                            value = current.Element.ParametersMap[Strings.Trim(s)];
                                        }
                                        catch (Exception e)
                                        {
                                            Logger.LogWarning(e);
                                            ElementId elementTypeId = current.Element.GetTypeId();
                                            ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                            try
                                            {
                                                value = elType.ParametersMap[Strings.Trim(s)];
                                            }
                                            catch (Exception e2)
                                            {
                                                Logger.LogWarning(e2);
                                                Parameter tmpParam = null;
                                                Tuple<string, string> compDetails = new Tuple<string, string>(categoryName, s);
                                                if (ParameterAliases.ContainsKey(compDetails))
                                                {
                                                    string customParam = ParameterAliases[compDetails];
                                                    try
                                                    {
                                                        tmpParam = current.Element.ParametersMap[Strings.Trim(customParam)];
                                                    }
                                                    catch (Exception e3)
                                                    {
                                                        Logger.LogWarning(e3);
                                                        try
                                                        {
                                                            tmpParam = elType.ParametersMap[Strings.Trim(customParam)];
                                                        }
                                                        catch (Exception e4)
                                                        {
                                                            Logger.LogWarning(e4);
                                                            tmpParam = null;
                                                        }
                                                    }
                                                }
                                                value = tmpParam;
                                            }
                                        }

                                        if (value != null)  //if the element has such a parameter
                                        {
                                            //convert param to string , do not add unit
                                            string r = ParameterCollector.GetParameterInformation(value, _doc, categoryName, newProduct.ProductCondition).Item1;
                                            // Substitutes the resolved text for each operand.
                                            arg = arg.Replace(Strings.Trim(s), r);    //find the variable and replace it with the actual Length
                                        }
                                    }
                                    //compute the math
                                    try
                                    {
                                        // Evaluated with NCalc and rounded to three places.
                                        NCalc.Expression e = new NCalc.Expression(arg);
                                        // e.Evaluate will be a double, we round it to 3 places and return it as a string.
                                        string retVal = Formatting.myCStr(
                                            Math.Round(
                                                Formatting.myCDec(
                                                    Convert.ToDouble(
                                                        e.Evaluate())), 3));
                                        newProduct.Desc += retVal;
                                    }
                                    catch (Exception e)
                                    {
                                        // Appends the partly substituted expression if evaluation
                                        // fails.
                                        newProduct.Desc += arg;
                                        Logger.LogWarning(e);
                                    }
                                }
                                else if (parsedConditionCase0[i].StartsWith("roundup(")) //This branch performs math operations
                                {
                                    String arg = parsedConditionCase0[i].ToString();  //make a string out of it to search for parameters
                                    // Strips "roundup(" and the closing character.
                                    arg = arg.Remove(0, 8);
                                    arg = arg.Remove(arg.Length - 1, 1);
                                    String[] parameters = arg.Split(new char[] { '+', '-', '*', '/', '(', ')' });
                                    var myParams = parameters.Where(param => Strings.Trim(param) != "").OrderBy(param => param).Distinct();
                                    foreach (String s in myParams)  //iterate through each parameter
                                    {
                                        Parameter value;
                                        try
                                        {
                                            value = current.Element.ParametersMap[Strings.Trim(s)];
                                        }
                                        catch (Exception e)
                                        {
                                            Logger.LogWarning(e);
                                            ElementId elementTypeId = current.Element.GetTypeId();
                                            ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                            try
                                            {
                                                value = elType.ParametersMap[Strings.Trim(s)];
                                            }
                                            catch (Exception e2)
                                            {
                                                Logger.LogWarning(e2);
                                                Parameter tmpParam = null;
                                                Tuple<string, string> compDetails = new Tuple<string, string>(categoryName, s);
                                                if (ParameterAliases.ContainsKey(compDetails))
                                                {
                                                    string customParam = ParameterAliases[compDetails];
                                                    try
                                                    {
                                                        tmpParam = current.Element.ParametersMap[Strings.Trim(customParam)];
                                                    }
                                                    catch (Exception e3)
                                                    {
                                                        Logger.LogWarning(e3);
                                                        try
                                                        {
                                                            tmpParam = elType.ParametersMap[Strings.Trim(customParam)];
                                                        }
                                                        catch (Exception e4)
                                                        {
                                                            Logger.LogWarning(e4);
                                                            tmpParam = null;
                                                        }
                                                    }
                                                }
                                                value = tmpParam;
                                            }
                                        }

                                        if (value != null)  //if the element has such a parameter
                                        {
                                            //convert param to string , do not add unit
                                            string r = ParameterCollector.GetParameterInformation(value, _doc, categoryName, newProduct.ProductCondition).Item1;
                                            arg = arg.Replace(Strings.Trim(s), r);    //find the variable and replace it with the actual Length
                                        }
                                    }
                                    //compute the math
                                    try
                                    {
                                        NCalc.Expression e = new NCalc.Expression(arg);

                                        // e.Evaluate is rounded up with Math.Ceiling and returned as a string.
                                        object eval = e.Evaluate();
                                        // Rounded up to the next whole number.
                                        newProduct.Desc += Math.Ceiling(decimal.Parse(eval.ToString())).ToString();
                                    }
                                    catch (Exception e)
                                    {
                                        // Appends the raw inner expression on failure.
                                        newProduct.Desc += arg;
                                        Logger.LogWarning(e);
                                    }
                                }
                                else if (parsedConditionCase0[i].StartsWith("if("))
                                {
                                    /*Hard Coded Design options*/
                                    String arg = parsedConditionCase0[i].ToString();  //make a string out of it to search for parameters
                                    // The same if(Name=Test;Result) parsing as the other paths.
                                    arg = arg.Remove(0, 3);
                                    arg = arg.Remove(arg.Length - 1, 1);
                                    string[] searchParams = arg.Split(new char[] { '=' });
                                    string searchParamName = Strings.Trim(searchParams[0]);

                                    string[] searchParamVals = searchParams[1].Split(new char[] { ';' });
                                    string test = Strings.Trim(searchParamVals[0]);
                                    string returnValue = Strings.Trim(searchParamVals[1]);

                                    Parameter val;
                                    try
                                    {
                                        // The tested parameter is read from the element, not the
                                        // material.
                                        val = current.Element.ParametersMap[Strings.Trim(searchParamName)];
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.LogWarning(e);
                                        ElementId elementTypeId = current.Element.GetTypeId();
                                        ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                        try
                                        {
                                            val = elType.ParametersMap[Strings.Trim(searchParamName)];
                                        }
                                        catch (Exception e2)
                                        {
                                            Logger.LogWarning(e2);
                                            Parameter tmpParam = null;
                                            Tuple<string, string> compDetails = new Tuple<string, string>(categoryName, searchParamName);
                                            if (ParameterAliases.ContainsKey(compDetails))
                                            {
                                                string customParam = ParameterAliases[compDetails];
                                                try
                                                {
                                                    tmpParam = current.Element.ParametersMap[Strings.Trim(customParam)];
                                                }
                                                catch (Exception e3)
                                                {
                                                    Logger.LogWarning(e3);
                                                    try
                                                    {
                                                        tmpParam = elType.ParametersMap[Strings.Trim(customParam)];
                                                    }
                                                    catch (Exception e4)
                                                    {
                                                        Logger.LogWarning(e4);
                                                        tmpParam = null;
                                                    }
                                                }
                                            }
                                            val = tmpParam;
                                        }
                                    }

                                    // Nothing is appended when the tested parameter is missing or
                                    // its text differs.
                                    if (val != null)  //if the element has such a parameter
                                    {
                                        //convert param to string , do not add unit
                                        string r = ParameterCollector.GetParameterInformation(val, _doc, categoryName, newProduct.ProductCondition).Item1;

                                        //search param value
                                        if (test.ToLower() == r.ToString().ToLower())  //if val of the two match then return the specified value
                                        {
                                            /********************** HARD-CODED BRANCHING *********************/
                                            Parameter valReturn;
                                            try
                                            {
                                                // On a case-insensitive match, the result is tried
                                                // as an element parameter, first on the instance and
                                                // then on the type.
                                                valReturn = current.Element.ParametersMap[Strings.Trim(returnValue)];
                                            }
                                            catch (Exception e)
                                            {
                                                Logger.LogWarning(e);
                                                ElementId elementTypeId = current.Element.GetTypeId();
                                                ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                                try
                                                {
                                                    valReturn = elType.ParametersMap[Strings.Trim(returnValue)];
                                                }
                                                catch (Exception e2)
                                                {
                                                    Logger.LogWarning(e2);
                                                    valReturn = null;  // Set valReturn to null so we have a chance to test against the hardcoded systems

                                                    // Test:  returnValue is a Revit parameter and we are looking for a value from a target database, so database checks go here
                                                    if (returnValue.ToLower() == "pipeline")
                                                    {
                                                        // get from database, override hardcoded
                                                        DataTable dtAliases = PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName);
                                                        // Pipeline alias rows for this category, matched on
                                                        // the type's name.
                                                        foreach (DataRow dr in dtAliases.Rows)
                                                        {
                                                            string type = Convert.ToString(dr["PipelineAlias_Type"]);
                                                            if (type == elType.Name)
                                                            {
                                                                // The description alias column, as in the element
                                                                // path's description.
                                                                returnValue = Convert.ToString(dr["PipelineAlias_DescriptionAlias"]);
                                                                break;
                                                            }
                                                        }
                                                        // The placeholder is used only when the matched
                                                        // alias is blank.
                                                        if (string.IsNullOrWhiteSpace(returnValue))
                                                        {
                                                            returnValue = "Pipeline_Not_Defined";
                                                        }
                                                    }
                                                    else if (returnValue.ToLower() == "room abbreviation")
                                                    {
                                                        if (returnValue.ToLower() == roomAvailableKeys
                                                            .First(x => x.Value == ScanType.roomAbbreviation).Key)
                                                        {
                                                            // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                                            // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                                            // when appropriate, but dummy up an instance of Element is what got this to work.
                                                            Element prior = current.Element;
                                                            // A local copy keeps current.Element from being
                                                            // reassigned by the room helper.
                                                            Room uRoom = RoomSupport.GetUnifiedRoomForElement(ref prior, _doc);
                                                            if (uRoom != null && !string.IsNullOrEmpty(uRoom.Name))
                                                                returnValue = RoomSupport.GetRoomAbbreviation(uRoom);
                                                        }

                                                        if (string.IsNullOrWhiteSpace(returnValue))
                                                        {
                                                            // The fallback room chain: the element itself, then
                                                            // its associated room, then its unified room.
                                                            Room iRoom = current.Element as Room;
                                                            if (iRoom == null)
                                                            {
                                                                iRoom = RoomSupport.GetAssociatedRoomForElement(ref current.Element, _doc);
                                                                if (iRoom == null)
                                                                {
                                                                    iRoom = RoomSupport.GetUnifiedRoomForElement(ref current.Element, _doc);
                                                                }
                                                            }
                                                            string roomName = RoomSupport.stripNumberFromName(iRoom);
                                                            DataTable dtAliases = RoomAbbreviationsManager.GetAll();
                                                            foreach (DataRow dr in dtAliases.Rows)
                                                            {
                                                                string roomNameDB = Convert.ToString(dr["RoomAbbreviations_Name"]);
                                                                if (roomNameDB.ToLower() == roomName.ToLower())
                                                                {
                                                                    returnValue = Convert.ToString(dr["RoomAbbreviations_Abbreviation"]);
                                                                    break;
                                                                }
                                                            }
                                                        }

                                                        // Ensures visible text when no abbreviation is
                                                        // found.
                                                        if (string.IsNullOrWhiteSpace(returnValue))
                                                        {
                                                            returnValue = "Room_Abbreviation_Not_Defined";
                                                        }
                                                    }
                                                }
                                            }

                                            // An existing result parameter contributes its value;
                                            // otherwise returnValue is appended.
                                            if (valReturn != null)  //if the return value exists then return the param value of returned parameter
                                            {
                                                // return the parameter value, do not add unit
                                                string retPar = ParameterCollector.GetParameterInformation(valReturn, _doc, categoryName, newProduct.ProductCondition).Item1;

                                                if (arg.ToLower() == "pipeline" && string.IsNullOrWhiteSpace(retPar))
                                                {
                                                    ElementId elementTypeId = current.Element.GetTypeId();
                                                    ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                                    // get from database, override hardcoded
                                                    DataTable dtAliases = PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName);
                                                    foreach (DataRow dr in dtAliases.Rows)
                                                    {
                                                        string type = Convert.ToString(dr["PipelineAlias_Type"]);
                                                        if (type == elType.Name)
                                                        {
                                                            retPar = Convert.ToString(dr["PipelineAlias_DescriptionAlias"]);
                                                            break;
                                                        }
                                                    }
                                                    if (string.IsNullOrWhiteSpace(retPar))
                                                    {
                                                        retPar = "Pipeline_Not_Defined";
                                                    }
                                                }
                                                else if (arg.ToLower() == "room abbreviation" &&
                                                string.IsNullOrWhiteSpace(retPar))
                                                {
                                                    string roomName = ParameterCollector.GetParameterInformation(
                                                        current.Element.ParametersMap["Name"], _doc, categoryName,
                                                        newProduct.ProductCondition).Item1;
                                                    if (RoomAbbreviations.ContainsKey(roomName))
                                                    {
                                                        retPar = RoomAbbreviations[roomName];
                                                    }
                                                    if (string.IsNullOrWhiteSpace(retPar))
                                                    {
                                                        retPar = "Room_Abbreviation_Not_Defined";
                                                    }
                                                }
                                                newProduct.Desc += retPar;
                                            }
                                            else
                                            {
                                                newProduct.Desc += returnValue;  //else return the "TRUE" branch return value
                                            }

                                            /*********************** END, HARD-CODED BRANCHING *********************/
                                        }
                                    }
                                }
                                /* 'parsedCondition[i]' is jsut a normal non-variable or math containing name */
                                else
                                {
                                    // One try per token keeps a failure from affecting the
                                    // following tokens.
                                    try
                                    {

                                        Parameter val;
                                        // This path has no room-key step, so plain tokens go
                                        // straight to the parameter lookup.
                                        string lstr = parsedConditionCase0[i].ToString();
                                        String rstrinit = "";
                                        try
                                        {
                                            // The untrimmed token on the instance first.
                                            val = current.Element.ParametersMap[lstr];
                                        }
                                        catch (Exception e2)
                                        {
                                            Logger.LogWarning(e2);
                                            ElementId elementTypeId = current.Element.GetTypeId();
                                            ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                            try
                                            {
                                                // Then on the type.
                                                val = elType.ParametersMap[parsedConditionCase0[i].ToString()];
                                            }
                                            catch (Exception e3)
                                            {
                                                Logger.LogWarning(e3);
                                                //the element does not have the required parameter so check for Aliases
                                                Parameter tmpParam = null;
                                                // Then through the alias table, keyed by category
                                                // and exact token.
                                                Tuple<string, string> compDetails = new Tuple<string, string>(categoryName, lstr);
                                                if (ParameterAliases.ContainsKey(compDetails))
                                                {
                                                    string customParam = ParameterAliases[compDetails];
                                                    try
                                                    {
                                                        tmpParam = current.Element.ParametersMap[Strings.Trim(customParam)];
                                                    }
                                                    catch (Exception e4)
                                                    {
                                                        Logger.LogWarning(e4);
                                                        try
                                                        {
                                                            tmpParam = elType.ParametersMap[Strings.Trim(customParam)];
                                                        }
                                                        catch (Exception e5)
                                                        {
                                                            Logger.LogWarning(e5);
                                                            tmpParam = null;
                                                        }
                                                    }
                                                }
                                                // val is set when an alias resolved; the special
                                                // rules below only affect rstrinit.
                                                val = tmpParam;

                                                // Test:  lstr is a Revit parameter and we are looking for a value from a target database, so database checks go here
                                                if (lstr.ToLower() == "pipeline")
                                                {
                                                    // get from database, override hardcoded
                                                    DataTable dtAliases = PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName);
                                                    // The description alias comes from the first row
                                                    // whose type column matches the type's name.
                                                    foreach (DataRow dr in dtAliases.Rows)
                                                    {
                                                        string type = Convert.ToString(dr["PipelineAlias_Type"]);
                                                        if (type == elType.Name)
                                                        {
                                                            rstrinit = Convert.ToString(dr["PipelineAlias_DescriptionAlias"]);
                                                            break;
                                                        }
                                                    }
                                                    if (string.IsNullOrWhiteSpace(rstrinit))
                                                    {
                                                        rstrinit = "Pipeline_Not_Defined";
                                                    }
                                                }
                                                else if (lstr.ToLower() == "room abbreviation")
                                                {
                                                    // This path first tries GetRoomAbbreviation on the
                                                    // unified room, when the roomAbbreviation key is
                                                    // spelled "room abbreviation". The table search
                                                    // follows only if that produced nothing.
                                                    if (lstr.ToLower() == roomAvailableKeys
                                                        .First(x => x.Value == ScanType.roomAbbreviation).Key)
                                                    {
                                                        // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                                        // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                                        // when appropriate, but dummy up an instance of Element is what got this to work.
                                                        Element prior = current.Element;
                                                        // Passing a local copy keeps current.Element
                                                        // unchanged.
                                                        Room uRoom = RoomSupport.GetUnifiedRoomForElement(ref prior, _doc);
                                                        if (uRoom != null && !string.IsNullOrEmpty(uRoom.Name))
                                                            rstrinit = RoomSupport.GetRoomAbbreviation(uRoom);
                                                    }

                                                    // Clarify conditional checks for room abbreviation, don't just test based on roomNumber, which may or may not,
                                                    // get us to the hashtable check for valid room number, we really want to do the room abbreviation
                                                    // hashtable regardless.
                                                    if (string.IsNullOrWhiteSpace(rstrinit))
                                                    {
                                                        // The table search is guarded; any failure empties
                                                        // rstrinit and leads to the placeholder.
                                                        try
                                                        {
                                                            Room iRoom = current.Element as Room;
                                                            if (iRoom == null)
                                                            {
                                                                // current.Element is passed directly by ref here.
                                                                iRoom = RoomSupport.GetAssociatedRoomForElement(ref current.Element, _doc);
                                                                if (iRoom == null)
                                                                {
                                                                    iRoom = RoomSupport.GetUnifiedRoomForElement(ref current.Element, _doc);
                                                                }
                                                            }
                                                            string roomName = RoomSupport.stripNumberFromName(iRoom);
                                                            DataTable dtAliases = RoomAbbreviationsManager.GetAll();
                                                            foreach (DataRow dr in dtAliases.Rows)
                                                            {
                                                                string roomNameDB = Convert.ToString(dr["RoomAbbreviations_Name"]);
                                                                // Case-insensitive match on the room's bare name;
                                                                // the first row wins.
                                                                if (roomNameDB.ToLower() == roomName.ToLower())
                                                                {
                                                                    rstrinit = Convert.ToString(dr["RoomAbbreviations_Abbreviation"]);
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                        catch (Exception e5)
                                                        {
                                                            rstrinit = "";
                                                            Logger.LogWarning(e5);
                                                        }
                                                    }

                                                    // The placeholder is used when nothing was found.
                                                    if (string.IsNullOrWhiteSpace(rstrinit))
                                                    {
                                                        rstrinit = "Room_Abbreviation_Not_Defined";
                                                    }
                                                }
                                            }
                                        }

                                        // A resolved parameter takes precedence over rstrinit.
                                        if (val != null)  //if the element has a parameter with such name then add its value
                                        {
                                            //convert param to string
                                            string retVal = ParameterCollector.GetParameterInformation(val, _doc, categoryName, newProduct.ProductCondition).Item1;

                                            // A blank pipeline parameter falls back to the
                                            // description alias table.
                                            if (lstr.ToLower() == "pipeline" && string.IsNullOrWhiteSpace(retVal))
                                            {
                                                ElementId elementTypeId = current.Element.GetTypeId();
                                                ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                                // get from database, override hardcoded
                                                DataTable dtAliases = PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName);
                                                foreach (DataRow dr in dtAliases.Rows)
                                                {
                                                    string type = Convert.ToString(dr["PipelineAlias_Type"]);
                                                    if (type == elType.Name)
                                                    {
                                                        retVal = Convert.ToString(dr["PipelineAlias_DescriptionAlias"]);
                                                        break;
                                                    }
                                                }
                                                if (string.IsNullOrWhiteSpace(retVal))
                                                {
                                                    retVal = "Pipeline_Not_Defined";
                                                }
                                            }
                                            else if (lstr.ToLower() == "room abbreviation" &&
                                            string.IsNullOrWhiteSpace(retVal))
                                            {
                                                // A blank room abbreviation parameter is filled from
                                                // RoomAbbreviations, keyed by the element's Name
                                                // parameter text.
                                                string roomName = ParameterCollector.GetParameterInformation(
                                                    current.Element.ParametersMap["Name"], _doc, categoryName,
                                                    newProduct.ProductCondition).Item1;
                                                if (RoomAbbreviations.ContainsKey(roomName))
                                                {
                                                    retVal = RoomAbbreviations[roomName];
                                                }
                                                if (string.IsNullOrWhiteSpace(retVal))
                                                {
                                                    retVal = "Room_Abbreviation_Not_Defined";
                                                }
                                            }
                                            // Appends the resolved or substituted text.
                                            newProduct.Desc += retVal;
                                        }
                                        else
                                        {
                                            // For an unresolved ordinary name this appends an
                                            // empty string.
                                            newProduct.Desc += rstrinit;  //else add the whole thing as it is
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.LogWarning(e);
                                    }

                                }
                            }

                            // Ends case 0; {RG} substitution for the description follows the
                            // switch.
                            break;
                        // Case 1 reads the element's own Description parameter by name through
                        // LookupParameter, which returns null when the parameter is absent.
                        case "1":  // (Get from Name)
                            try
                            {
                                (newProduct.Desc, newProduct.Source) = ParameterCollector.GetParameterInformation(
                                    current.Element.LookupParameter("Description"), _doc, categoryName, 
                                    newProduct.ProductCondition);
                            }
                            catch (Exception e)
                            {
                                Logger.LogWarning(e);
                                // If reading the parameter throws, the raw GlobalDesc template
                                // becomes the description, with tokens and " & " separators
                                // unexpanded.
                                newProduct.Desc = GlobalDesc;
                            }
                            break;
                        // Case 2 reads a parameter named "Type Comment" from the element itself,
                        // not from its type.
                        case "2":  // (Get from Type Comments)
                            try
                            {
                                (newProduct.Desc, newProduct.Source) = ParameterCollector.GetParameterInformation(
                                    current.Element.LookupParameter("Type Comment"), _doc, categoryName, 
                                    newProduct.ProductCondition);
                            }
                            catch (Exception e)
                            {
                                Logger.LogWarning(e);
                                // The same raw-template fallback as case 1.
                                newProduct.Desc = GlobalDesc;
                            }
                            break;
                    }

                    // {RG} in the description becomes the matched range's description text, or
                    // disappears when none matched.
                    if (newProduct.Desc.Contains("{RG}"))
                    {
                        newProduct.Desc = newProduct.Desc.Replace("{RG}", rangeGroupDesc);
                    }

                    // In this path the name is built after the description. {RG} substitution
                    // happens inside this block, so with an empty template the name stays as
                    // GetMaterialValue set it.
                    if (!string.IsNullOrEmpty(condition))
                    {
                        newProduct.Name = "";
                        string[] parsedConditionCaseRest = RegexProcessing.SplitStringWithTimeout(condition, " & ");
                        for (int i = 0; i < parsedConditionCaseRest.Length; i++)
                        {
                            if (parsedConditionCaseRest[i].ToLower() == "name")
                            {
                                // The Name token inserts the material's name, so products for
                                // different materials of one element get different names.
                                newProduct.Name += current.material.Name;
                            }
                            else if (parsedConditionCaseRest[i].StartsWith("\""))
                            {
                                // Quoted literals lose their first and last characters.
                                newProduct.Name += parsedConditionCaseRest[i].Substring(1, parsedConditionCaseRest[i].Length - 2);
                            }
                            else if (parsedConditionCaseRest[i].StartsWith("{"))
                            {
                                // Brace tokens are kept for the {RG} substitution at the end of
                                // this block.
                                newProduct.Name += parsedConditionCaseRest[i];
                            }
                            else if (parsedConditionCaseRest[i].StartsWith("(")) //This branch performs math operations
                            {
                                String arg = parsedConditionCaseRest[i].ToString();  //make a string out of it to search for parameters
                                // Operands are isolated by operators and parentheses.
                                String[] parameters = arg.Split(new char[] { '+', '-', '*', '/', '(', ')' });
                                var myParams = parameters.Where(param => Strings.Trim(param) != "").OrderBy(param => param).Distinct();
                                foreach (String s in myParams)  //iterate through each parameter
                                {
                                    Parameter value;
                                    try
                                    {
                                        // Operands resolve on the element: instance, then type,
                                        // then aliases.
                                        value = current.Element.ParametersMap[Strings.Trim(s)];
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.LogWarning(e);
                                        ElementId elementTypeId = current.Element.GetTypeId();
                                        ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                        try
                                        {
                                            value = elType.ParametersMap[Strings.Trim(s)];
                                        }
                                        catch (Exception e2)
                                        {
                                            Logger.LogWarning(e2);
                                            Parameter tmpParam = null;
                                            Tuple<string, string> compDetails = new Tuple<string, string>(categoryName, s);
                                            if (ParameterAliases.ContainsKey(compDetails))
                                            {
                                                string customParam = ParameterAliases[compDetails];
                                                try
                                                {
                                                    tmpParam = current.Element.ParametersMap[Strings.Trim(customParam)];
                                                }
                                                catch (Exception e3)
                                                {
                                                    Logger.LogWarning(e3);
                                                    try
                                                    {
                                                        tmpParam = elType.ParametersMap[Strings.Trim(customParam)];
                                                    }
                                                    catch (Exception e4)
                                                    {
                                                        Logger.LogWarning(e4);
                                                        tmpParam = null;
                                                    }
                                                }
                                            }
                                            value = tmpParam;
                                        }
                                    }

                                    if (value != null)  //if the element has such a parameter
                                    {
                                        //convert param to string , do not add unit
                                        string r = ParameterCollector.GetParameterInformation(value, _doc, categoryName, newProduct.ProductCondition).Item1;
                                        // Substitutes each resolved operand into the expression.
                                        arg = arg.Replace(Strings.Trim(s), r);    //find the variable and replace it with the actual Length
                                    }
                                }
                                //compute the math
                                try
                                {
                                    // Evaluated with NCalc and rounded to three places.
                                    NCalc.Expression e = new NCalc.Expression(arg);
                                    // e.Evaluate will be a double, we round it to 3 places and return it as a string.
                                    string retVal = Formatting.myCStr(
                                        Math.Round(
                                            Formatting.myCDec(
                                                Convert.ToDouble(
                                                    e.Evaluate())), 3));
                                    newProduct.Name += retVal;
                                }
                                catch (Exception e)
                                {
                                    // On failure, the partly substituted expression is appended.
                                    newProduct.Name += arg;
                                    Logger.LogWarning(e);
                                }
                            }
                            else if (parsedConditionCaseRest[i].StartsWith("roundup(")) //This branch performs math operations
                            {
                                String arg = parsedConditionCaseRest[i].ToString();  //make a string out of it to search for parameters
                                // Strips "roundup(" and the final character.
                                arg = arg.Remove(0, 8);
                                arg = arg.Remove(arg.Length - 1, 1);
                                String[] parameters = arg.Split(new char[] { '+', '-', '*', '/', '(', ')' });
                                var myParams = parameters.Where(param => Strings.Trim(param) != "").OrderBy(param => param).Distinct();
                                foreach (String s in myParams)  //iterate through each parameter
                                {
                                    Parameter value;
                                    try
                                    {
                                        value = current.Element.ParametersMap[Strings.Trim(s)];
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.LogWarning(e);
                                        ElementId elementTypeId = current.Element.GetTypeId();
                                        ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                        try
                                        {
                                            value = elType.ParametersMap[Strings.Trim(s)];
                                        }
                                        catch (Exception e2)
                                        {
                                            Logger.LogWarning(e2);
                                            Parameter tmpParam = null;
                                            Tuple<string, string> compDetails = new Tuple<string, string>(categoryName, s);
                                            if (ParameterAliases.ContainsKey(compDetails))
                                            {
                                                string customParam = ParameterAliases[compDetails];
                                                try
                                                {
                                                    tmpParam = current.Element.ParametersMap[Strings.Trim(customParam)];
                                                }
                                                catch (Exception e3)
                                                {
                                                    Logger.LogWarning(e3);
                                                    try
                                                    {
                                                        tmpParam = elType.ParametersMap[Strings.Trim(customParam)];
                                                    }
                                                    catch (Exception e4)
                                                    {
                                                        Logger.LogWarning(e4);
                                                        tmpParam = null;
                                                    }
                                                }
                                            }
                                            value = tmpParam;
                                        }
                                    }

                                    if (value != null)  //if the element has such a parameter
                                    {
                                        //convert param to string , do not add unit
                                        string r = ParameterCollector.GetParameterInformation(value, _doc, categoryName, newProduct.ProductCondition).Item1;
                                        arg = arg.Replace(Strings.Trim(s), r);    //find the variable and replace it with the actual Length
                                    }
                                }
                                //compute the math
                                try
                                {
                                    NCalc.Expression e = new NCalc.Expression(arg);

                                    // e.Evaluate is rounded up with Math.Ceiling and returned as a string.
                                    object eval = e.Evaluate();
                                    // Rounded up to a whole number.
                                    newProduct.Name += Math.Ceiling(decimal.Parse(eval.ToString())).ToString();
                                }
                                catch (Exception e)
                                {
                                    // Appends the raw inner expression on failure.
                                    newProduct.Name += arg;
                                    Logger.LogWarning(e);
                                }
                            }
                            else if (parsedConditionCaseRest[i].StartsWith("if("))
                            {
                                /*Hard Coded Design options*/
                                String arg = parsedConditionCaseRest[i].ToString();  //make a string out of it to search for parameters
                                // The same if(Name=Test;Result) parsing.
                                arg = arg.Remove(0, 3);
                                arg = arg.Remove(arg.Length - 1, 1);
                                string[] searchParam = arg.Split(new char[] { '=' });
                                string searchParamName = Strings.Trim(searchParam[0]);

                                string[] searchParamVals = searchParam[1].Split(new char[] { ';' });
                                string test = Strings.Trim(searchParamVals[0]);
                                string returnValue = Strings.Trim(searchParamVals[1]);

                                Parameter val;
                                try
                                {
                                    // The tested parameter is read from the element.
                                    val = current.Element.ParametersMap[Strings.Trim(searchParamName)];
                                }
                                catch (Exception e)
                                {
                                    Logger.LogWarning(e);
                                    ElementId elementTypeId = current.Element.GetTypeId();
                                    ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                    try
                                    {
                                        val = elType.ParametersMap[Strings.Trim(searchParamName)];
                                    }
                                    catch (Exception e2)
                                    {
                                        Logger.LogWarning(e2);
                                        Parameter tmpParam = null;
                                        Tuple<string, string> compDetails = new Tuple<string, string>(categoryName, searchParamName);
                                        if (ParameterAliases.ContainsKey(compDetails))
                                        {
                                            string customParam = ParameterAliases[compDetails];
                                            try
                                            {
                                                tmpParam = current.Element.ParametersMap[Strings.Trim(customParam)];
                                            }
                                            catch (Exception e3)
                                            {
                                                Logger.LogWarning(e3);
                                                try
                                                {
                                                    tmpParam = elType.ParametersMap[Strings.Trim(customParam)];
                                                }
                                                catch (Exception e4)
                                                {
                                                    Logger.LogWarning(e4);
                                                    tmpParam = null;
                                                }
                                            }
                                        }
                                        val = tmpParam;
                                    }
                                }

                                // Nothing is appended without a matching value.
                                if (val != null)  //if the element has such a parameter
                                {
                                    //convert param to string , do not add unit
                                    string r = ParameterCollector.GetParameterInformation(val, _doc, categoryName, newProduct.ProductCondition).Item1;

                                    //search param value
                                    if (test.ToLower() == r.ToLower())  //if val of the two match then return the specified value
                                    {
                                        Parameter valReturn;
                                        try
                                        {
                                            // The result is tried as an element parameter, first
                                            // on the instance and then on the type.
                                            valReturn = current.Element.ParametersMap[Strings.Trim(returnValue)];
                                        }
                                        catch (Exception e)
                                        {
                                            Logger.LogWarning(e);
                                            ElementId elementTypeId = current.Element.GetTypeId();
                                            ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                            try
                                            {
                                                valReturn = elType.ParametersMap[Strings.Trim(returnValue)];
                                            }
                                            catch (Exception e2)
                                            {
                                                Logger.LogWarning(e2);
                                                valReturn = null;  // Set valReturn to null so we have a chance to test against the hardcoded systems

                                                // Test:  returnValue is a Revit parameter and we are looking for a value from a target database, so database checks go here
                                                if (returnValue.ToLower() == "pipeline")
                                                {
                                                    // get from database, override hardcoded
                                                    DataTable dtAliases = PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName);
                                                    // Pipeline alias rows for this category.
                                                    foreach (DataRow dr in dtAliases.Rows)
                                                    {
                                                        string type = Convert.ToString(dr["PipelineAlias_Type"]);
                                                        if (type == elType.Name)
                                                        {
                                                            // The name takes PipelineAlias_Alias, as in the
                                                            // element path's name.
                                                            returnValue = Convert.ToString(dr["PipelineAlias_Alias"]);
                                                            break;
                                                        }
                                                    }
                                                    // The placeholder is used only when the matched
                                                    // alias is blank.
                                                    if (string.IsNullOrWhiteSpace(returnValue))
                                                    {
                                                        returnValue = "Pipeline_Not_Defined";
                                                    }
                                                }
                                                else if (returnValue.ToLower() == "room abbreviation")
                                                {
                                                    if (returnValue.ToLower() == roomAvailableKeys
                                                        .First(x => x.Value == ScanType.roomAbbreviation).Key)
                                                    {
                                                        // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                                        // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                                        // when appropriate, but dummy up an instance of Element is what got this to work.
                                                        Element prior = current.Element;
                                                        // A local copy shields current.Element from
                                                        // reassignment.
                                                        Room uRoom = RoomSupport.GetUnifiedRoomForElement(ref prior, _doc);
                                                        if (uRoom != null && !string.IsNullOrEmpty(uRoom.Name))
                                                            returnValue = RoomSupport.GetRoomAbbreviation(uRoom);
                                                    }

                                                    if (string.IsNullOrWhiteSpace(returnValue))
                                                    {
                                                        // The fallback room chain: the element itself, then
                                                        // its associated room, then its unified room.
                                                        Room iRoom = current.Element as Room;
                                                        if (iRoom == null)
                                                        {
                                                            iRoom = RoomSupport.GetAssociatedRoomForElement(ref current.Element, _doc);
                                                            if (iRoom == null)
                                                            {
                                                                iRoom = RoomSupport.GetUnifiedRoomForElement(ref current.Element, _doc);
                                                            }
                                                        }
                                                        string roomName = RoomSupport.stripNumberFromName(iRoom);
                                                        DataTable dtAliases = RoomAbbreviationsManager.GetAll();
                                                        foreach (DataRow dr in dtAliases.Rows)
                                                        {
                                                            string roomNameDB = Convert.ToString(dr["RoomAbbreviations_Name"]);
                                                            if (roomNameDB.ToLower() == roomName.ToLower())
                                                            {
                                                                returnValue = Convert.ToString(dr["RoomAbbreviations_Abbreviation"]);
                                                                break;
                                                            }
                                                        }
                                                    }

                                                    // Ensures visible text when no abbreviation is
                                                    // found.
                                                    if (string.IsNullOrWhiteSpace(returnValue))
                                                    {
                                                        returnValue = "Room_Abbreviation_Not_Defined";
                                                    }
                                                }
                                            }
                                        }

                                        if (valReturn != null)  //if the return value exists then return the param value of returned parameter
                                        {
                                            // return the parameter value, do not add unit
                                            string retPar = ParameterCollector.GetParameterInformation(valReturn, _doc, categoryName, newProduct.ProductCondition).Item1;

                                            // Here the blank-value fallback is keyed on the
                                            // result's name. A found parameter literally named
                                            // Pipeline that reads blank falls back to the name
                                            // alias table, then to the placeholder.
                                            if (returnValue.ToLower() == "pipeline" && string.IsNullOrWhiteSpace(retPar))
                                            {
                                                ElementId elementTypeId = current.Element.GetTypeId();
                                                ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                                // get from database, override hardcoded
                                                DataTable dtAliases = PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName);
                                                foreach (DataRow dr in dtAliases.Rows)
                                                {
                                                    string type = Convert.ToString(dr["PipelineAlias_Type"]);
                                                    if (type == elType.Name)
                                                    {
                                                        // The name alias column from the first row whose
                                                        // type column equals the type's name.
                                                        retPar = Convert.ToString(dr["PipelineAlias_Alias"]);
                                                        break;
                                                    }
                                                }
                                                if (string.IsNullOrWhiteSpace(retPar))
                                                {
                                                    retPar = "Pipeline_Not_Defined";
                                                }
                                            }
                                            else if (returnValue.ToLower() == "room abbreviation" &&
                                                string.IsNullOrWhiteSpace(retPar))
                                            {
                                                // A found but blank room abbreviation result is
                                                // filled from RoomAbbreviations, keyed by the
                                                // element's Name parameter text.
                                                string roomName = ParameterCollector.GetParameterInformation(
                                                    current.Element.ParametersMap["Name"], _doc, categoryName,
                                                    newProduct.ProductCondition).Item1;
                                                if (RoomAbbreviations.ContainsKey(roomName))
                                                {
                                                    retPar = RoomAbbreviations[roomName];
                                                }
                                                if (string.IsNullOrWhiteSpace(retPar))
                                                {
                                                    retPar = "Room_Abbreviation_Not_Defined";
                                                }
                                            }
                                            // Appends the result parameter's text or its
                                            // substitute.
                                            newProduct.Name += retPar;
                                        }
                                        else
                                        {
                                            // Appends the literal or table-resolved result when no
                                            // result parameter was found.
                                            newProduct.Name += returnValue;  //else return the "TRUE" branch return value
                                        }
                                    }
                                }
                            }
                            else /* 'parsedCondition[i]' is jsut a normal non-variable or math containing name */
                            {
                                // One try per token; a failure drops only the rest of this token.
                                try
                                {
                                    Parameter val;
                                    string lstr = parsedConditionCaseRest[i].ToString();
                                    String rstrinit = "";
                                    try
                                    {
                                        // Plain tokens go straight to the parameter lookup on the
                                        // element instance.
                                        val = current.Element.ParametersMap[lstr];
                                    }
                                    catch (Exception e2)
                                    {
                                        Logger.LogWarning(e2);
                                        ElementId elementTypeId = current.Element.GetTypeId();
                                        ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                        try
                                        {
                                            // Then on the type.
                                            val = elType.ParametersMap[parsedConditionCaseRest[i].ToString()];
                                        }
                                        catch (Exception e3)
                                        {
                                            Logger.LogWarning(e3);
                                            //the element does not have the required parameter so check for Aliases
                                            Parameter tmpParam = null;
                                            // Then through the alias table.
                                            Tuple<string, string> compDetails = new Tuple<string, string>(categoryName, lstr);
                                            if (ParameterAliases.ContainsKey(compDetails))
                                            {
                                                string customParam = ParameterAliases[compDetails];
                                                try
                                                {
                                                    tmpParam = current.Element.ParametersMap[Strings.Trim(customParam)];
                                                }
                                                catch (Exception e4)
                                                {
                                                    Logger.LogWarning(e4);
                                                    try
                                                    {
                                                        tmpParam = elType.ParametersMap[Strings.Trim(customParam)];
                                                    }
                                                    catch (Exception e5)
                                                    {
                                                        Logger.LogWarning(e5);
                                                        tmpParam = null;
                                                    }
                                                }
                                            }
                                            val = tmpParam;

                                            // Test:  lstr is a Revit parameter and we are looking for a value from a target database, so database checks go here
                                            if (lstr.ToLower() == "pipeline")
                                            {
                                                // get from database, override hardcoded
                                                DataTable dtAliases = PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName);
                                                // The first row whose type column equals the type's
                                                // name supplies the name alias.
                                                foreach (DataRow dr in dtAliases.Rows)
                                                {
                                                    string type = Convert.ToString(dr["PipelineAlias_Type"]);
                                                    if (type == elType.Name)
                                                    {
                                                        rstrinit = Convert.ToString(dr["PipelineAlias_Alias"]);
                                                        break;
                                                    }
                                                }
                                                if (string.IsNullOrWhiteSpace(rstrinit))
                                                {
                                                    rstrinit = "Pipeline_Not_Defined";
                                                }
                                            }
                                            else if (lstr.ToLower() == "room abbreviation")
                                            {
                                                // Tries GetRoomAbbreviation on the unified room
                                                // first, when the roomAbbreviation key is spelled
                                                // "room abbreviation".
                                                if (lstr.ToLower() == roomAvailableKeys
                                                    .First(x => x.Value == ScanType.roomAbbreviation).Key)
                                                {
                                                    // Very Important:  ref Element prior = current.Element needs to be there, and not prior
                                                    // to the ref Element prior = (Element)element_Room!  Also try just using current.Element
                                                    // when appropriate, but dummy up an instance of Element is what got this to work.
                                                    Element prior = current.Element;
                                                    // A local copy leaves current.Element unchanged.
                                                    Room uRoom = RoomSupport.GetUnifiedRoomForElement(ref prior, _doc);
                                                    if (uRoom != null && !string.IsNullOrEmpty(uRoom.Name))
                                                        rstrinit = RoomSupport.GetRoomAbbreviation(uRoom);
                                                }

                                                if (string.IsNullOrWhiteSpace(rstrinit))
                                                {
                                                    // The guarded table search; a failure empties
                                                    // rstrinit.
                                                    try
                                                    {
                                                        Room iRoom = current.Element as Room;
                                                        if (iRoom == null)
                                                        {
                                                            // current.Element is passed directly by ref.
                                                            iRoom = RoomSupport.GetAssociatedRoomForElement(ref current.Element, _doc);
                                                            if (iRoom == null)
                                                            {
                                                                iRoom = RoomSupport.GetUnifiedRoomForElement(ref current.Element, _doc);
                                                            }
                                                        }
                                                        string roomName = RoomSupport.stripNumberFromName(iRoom);
                                                        DataTable dtAliases = RoomAbbreviationsManager.GetAll();
                                                        foreach (DataRow dr in dtAliases.Rows)
                                                        {
                                                            string roomNameDB = Convert.ToString(dr["RoomAbbreviations_Name"]);
                                                            if (roomNameDB.ToLower() == roomName.ToLower())
                                                            {
                                                                rstrinit = Convert.ToString(dr["RoomAbbreviations_Abbreviation"]);
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    catch (Exception e5)
                                                    {
                                                        rstrinit = "";
                                                        Logger.LogWarning(e5);
                                                    }
                                                }

                                                // Ensures visible text when no abbreviation is
                                                // found.
                                                if (string.IsNullOrWhiteSpace(rstrinit))
                                                {
                                                    rstrinit = "Room_Abbreviation_Not_Defined";
                                                }
                                            }
                                        }
                                    }

                                    // A resolved parameter takes precedence over rstrinit.
                                    if (val != null)  //if the element has a parameter with such name then add its value
                                    {
                                        //convert param to string
                                        string retVal = ParameterCollector.GetParameterInformation(val, _doc, categoryName, newProduct.ProductCondition).Item1;

                                        // A blank pipeline parameter falls back to the name alias
                                        // table.
                                        if (lstr.ToLower() == "pipeline" && string.IsNullOrWhiteSpace(retVal))
                                        {
                                            ElementId elementTypeId = current.Element.GetTypeId();
                                            ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                            // get from database, override hardcoded
                                            DataTable dtAliases = PipelineAliasManager.GetPipelineAliasesByComponentName(categoryName);
                                            foreach (DataRow dr in dtAliases.Rows)
                                            {
                                                string type = Convert.ToString(dr["PipelineAlias_Type"]);
                                                if (type == elType.Name)
                                                {
                                                    retVal = Convert.ToString(dr["PipelineAlias_Alias"]);
                                                    break;
                                                }
                                            }
                                            if (string.IsNullOrWhiteSpace(retVal))
                                            {
                                                retVal = "Pipeline_Not_Defined";
                                            }
                                        }
                                        else if (lstr.ToLower() == "room abbreviation" &&
                                            string.IsNullOrWhiteSpace(retVal))
                                        {
                                            // A blank room abbreviation parameter is filled from
                                            // RoomAbbreviations via the element's Name parameter
                                            // text.
                                            string roomName = ParameterCollector.GetParameterInformation(
                                                current.Element.ParametersMap["Name"], _doc, categoryName,
                                                newProduct.ProductCondition).Item1;
                                            if (RoomAbbreviations.ContainsKey(roomName))
                                            {
                                                retVal = RoomAbbreviations[roomName];
                                            }
                                            if (string.IsNullOrWhiteSpace(retVal))
                                            {
                                                retVal = "Room_Abbreviation_Not_Defined";
                                            }
                                        }
                                        newProduct.Name += retVal;
                                    }
                                    else
                                    {
                                        // For an unresolved ordinary name this appends an empty
                                        // string.
                                        newProduct.Name += rstrinit;  //else add the whole thing as it is
                                    }
                                }
                                catch (Exception e)
                                {
                                    Logger.LogWarning(e);
                                }
                            }
                        }
                        // {RG} becomes the matched range's KM display value, or disappears when
                        // none matched.
                        if (newProduct.Name.Contains("{RG}"))
                        {
                            newProduct.Name = newProduct.Name.Replace("{RG}", rangeGroupName);
                        }
                    }
                    // Category comes from the element, not from categoryName.
                    newProduct.Category = categoryStr;

                    /// Add to Product List with safety on Quantity?!
                    if (Formatting.myCDec(newProduct.Quantity) != 0.0m)
                    {
                        // Only products with a nonzero quantity are stored; the steps below still
                        // run on the local object.
                        _products.Add(newProduct);
                    }

                    //now chk for parameter name and make sure that it is not empty string
                    if (!string.IsNullOrEmpty(current.condition.ParameterName))
                    {
                        // Set after the Add, so the stored entry reflects these values only if
                        // Product is a reference type.
                        newProduct.ParameterName = current.condition.ParameterName;
                        newProduct.ParameterValue = "";

                        // The ParameterValue template supports the Name token, quoted literals and
                        // parameter names.
                        string[] parsedCondition = RegexProcessing.SplitStringWithTimeout(current.condition.ParameterValue, " & ");
                        for (int i = 0; i < parsedCondition.Length; i++)  //iterate through each parameter
                        {
                            if (parsedCondition[i].ToLower() == "name")
                            {
                                // In this path the Name token inserts the material's name.
                                newProduct.ParameterValue += current.material.Name;   //element name
                            }
                            else if (parsedCondition[i].StartsWith("\""))
                            {
                                // Quoted literals lose their first and last characters.
                                newProduct.ParameterValue += parsedCondition[i].Substring(1, parsedCondition[i].Length - 2);
                            }
                            else
                            {
                                try
                                {
                                    Parameter value;
                                    try
                                    {
                                        // The exact token is tried on the element instance first.
                                        value = current.Element.ParametersMap[parsedCondition[i].ToString()];
                                    }
                                    catch (Exception e2)
                                    {
                                        Logger.LogWarning(e2);
                                        ElementId elementTypeId = current.Element.GetTypeId();
                                        ElementType elType = _doc.GetElement(elementTypeId) as ElementType;
                                        // The type fallback has no alias step; a failure reaches
                                        // the surrounding catch, and the token adds nothing.
                                        value = elType.ParametersMap[parsedCondition[i].ToString()];
                                    }

                                    // The parameter's text is appended without a unit.
                                    newProduct.ParameterValue += ParameterCollector.GetParameterInformation(value, _doc, categoryName, newProduct.ProductCondition).Item1;// we do not need unit

                                    // HACK:  Replace actual level name with alias from table
                                    foreach (DataRow dr in LevelAliasManager.GetAll().Rows)
                                    {
                                        // The level alias rows are read through LevelAliasManager
                                        // on each resolved token. The whole accumulated value must
                                        // equal a Name exactly for its Alias to replace it.
                                        string name = Convert.ToString(dr["Name"]);
                                        if (name == newProduct.ParameterValue)
                                        {
                                            newProduct.ParameterValue = Convert.ToString(dr["Alias"]);
                                            break;
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Logs the failure; ParameterValue keeps what earlier tokens
                                    // appended.
                                    Logger.LogWarning(e);
                                }
                            }
                        }
                    }
                    // When the setting is on, Phase copies ParameterValue even if no ParameterName
                    // was configured.
                    if (Properties.Settings.Default.UseLevelAsPhase == true)
                    {
                        newProduct.Phase = newProduct.ParameterValue;
                    }
                }
            }
        }
    }
}
