/*
 * Filters Revit elements, and the materials on them, against user conditions encoded as products
 * of integers. MakeGodelConditionalsPile must run first: it turns each condition's text into
 * composite entries, one per OR section, each the product of the integers the prime index hands
 * out for that section's AND terms. WhittleFromCondition then walks the element list. For each
 * element that passes _isElementInModel, it copies the pile and evaluates every term against the
 * element, and again per material. The integers of failing terms go into a discard list, and any
 * entry divisible by one of them is dropped. Surviving entries are prepended to one shared result
 * list as element–material–condition records.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.DataAccess;
using ZENRERO.Revit.Helpers;
using static ZENRERO.Revit.Helpers.Utils;

namespace ZENRERO.Revit.ScanningEngine
{
	/// <summary>
	/// Static helpers only; the nested classes below just hold the category, document and parameter
	/// list for one WhittleFromCondition call and pass them back into these methods.
	/// </summary>
	internal class ConditionsOps
	{
		/// <summary>
		/// Every dtComponents row whose Components_Type equals Category reruns the test on the same
		/// element; a Category with no such row leaves the result at true. The comparisons are
		/// exact and case-sensitive, so "rooms" would not reach the Rooms branch.
		/// </summary>
		private static bool _isElementInModel(ref Element eCore, string Category)
		{
			Logger.LogDebug("ConditionsOps._isElementInModel");
			bool flag = true;
			foreach (DataRow row in App.thisApp.dtComponents.Rows)
			{
				string text = row["Components_Type"].ToString();
				if (text == Category)
				{
					if (Category == "Rooms" || Category == "Areas")
					{
						// A room or area needs a category, at least one parameter and an Area
						// value above zero; an Area of exactly 0 excludes it.
						if (eCore.Category != null && 0 < eCore.Parameters.Size && eCore.LookupParameter("Area").AsDouble() > 0.0)
						{
							flag = true;
						}
						else
						{
							flag = false;
						}
					}
					else if (Category == "Doors" || Category == "Windows")
					{
						try
						{
							// Doors and windows pass when the built-in parameter read here gives a
							// non-empty value string; any exception thrown while reading it marks
							// the element as outside the model.
							Parameter parameter = eCore.get_Parameter((BuiltInParameter)(-1002108L));
							if (parameter.AsValueString() != "")
							{
								flag = true;
							}
							else
							{
								flag = false;
							}
						}
						catch (Exception ex)
						{
							Logger.LogWarning(ex);
							flag = false;
						}
					}
					else if (Category == "Walls" || Category == "Structural Fnd")
					{
						try
						{
							// Walls and foundations fail only on a missing Location. When Location
							// is null the Equals call itself throws, and the catch sets false, so
							// that case also ends excluded.
							if (((object)eCore.Location).Equals((object)null))
							{
								flag = false;
							}
						}
						catch (Exception ex2)
						{
							Logger.LogWarning(ex2);
							flag = false;
						}
					}
					else if (!(Category == "Detail Items") && !(Category == "Electrical Fixtures") && !(Category == "Parts"))
					{
						// Any other listed category needs a category, parameters, a CreatedPhaseId
						// whose Value() is not -1, and a non-null Location.
						if (!(eCore.Category != null && eCore.Parameters.Size != 0 && eCore.CreatedPhaseId.Value() != -1) || (object)eCore.Location == null)
						{
							flag = false;
						}
					}
					else
					{
						// Detail Items, Electrical Fixtures and Parts are accepted with no check
						// at all.
						flag = true;
					}
				}
			}
			return flag;
		}

		/// <summary>
		/// The composite list is returned as element 0 of the array and the prime index's Head as
		/// element 1, so callers must unpack both by position. The condition text is lower-cased
		/// and trimmed before parsing, so names and operators are matched in lower case; a value
		/// blank after trimming adds nothing.
		/// </summary>
		internal static object[] MakeGodelConditionalsPile(ref LL_Conditions conditions)
		{
			Logger.LogDebug("ConditionsOps.MakeGodelConditionalsPile");
			LL_CompositeCondition compositeConditions = null;
			// GetNextPrime(2) returns 3, since 3 is not divisible by 2, and that seeds the index.
			int lastPrime = GetNextPrime(2);
			ParameterPrimeIndex primeIndex = new ParameterPrimeIndex(lastPrime);

			// The condition list is only read. Each composite entry is prepended, so the result
			// runs in reverse of the input order.
			LL_Conditions ConditionsCursor = conditions;
			while (ConditionsCursor != null)
			{
				string ConditionValueString = ConditionsCursor.condition.Value.ToLower().Trim();
				
				if (!string.IsNullOrEmpty(ConditionValueString))
				{
					compositeConditions = ProcessConditionValueString(ConditionValueString, ConditionsCursor, compositeConditions, primeIndex);
				}
				ConditionsCursor = ConditionsCursor.link;
			}
			return new object[] { compositeConditions, primeIndex.Head };
		}

		/// <summary>
		/// ' || ' is first rewritten to ' or ' so both spellings split the same way; the spaces are
		/// required, so 'a||b' stays one section. Each section becomes its own entry for the same
		/// condition, so after filtering a condition survives when any one of its sections does.
		/// </summary>
		private static LL_CompositeCondition ProcessConditionValueString(string ConditionValueString, LL_Conditions ConditionsCursor, LL_CompositeCondition compositeConditions, ParameterPrimeIndex primeIndex)
		{
			Logger.LogDebug("ConditionsOps.ProcessConditionValueString");
			ConditionValueString = ConditionValueString.Replace(" || ", " or ");
			string[] array = ZENRERO.Revit.Helpers.Utils.RegexProcessing.SplitStringWithTimeout(ConditionValueString, " or ");
			
			foreach (string section in array)
			{
				compositeConditions = ProcessConditionSection(section, ConditionsCursor, compositeConditions, primeIndex);
			}
			return compositeConditions;
		}

		/// <summary>
		/// Turns one AND section into a single composite number. Example: for 'width &gt; 3
		/// &amp;&amp; type = wall', if the index hands out 5 for the first term and 7 for the
		/// second, num is 35; discarding either 5 or 7 later removes this entry, which is how an
		/// AND fails when any one term fails.
		/// </summary>
		private static LL_CompositeCondition ProcessConditionSection(string section, LL_Conditions ConditionsCursor, LL_CompositeCondition compositeConditions, ParameterPrimeIndex primeIndex)
		{
			Logger.LogDebug("ConditionsOps.ProcessConditionSection");
			string[] array = ZENRERO.Revit.Helpers.Utils.RegexProcessing.SplitStringWithTimeout(section.Trim(), " && ");
			// num starts at 1, the neutral product, so a term without a recognised operator (worth
			// 1) changes nothing.
			long num = 1L;
			
			if (array.Length != 0)
			{
				foreach (string parameterOperatorValue in array)
				{
					int primeValue = GetOrCreateParameterPrimeValue(parameterOperatorValue, primeIndex);
					num *= primeValue;
				}
			}

			// A product of 1 means no term carried an operator. Such a section is left out: 1 is
			// divisible by no discarded value above 1, so the entry would pass every filter.
			if (num > 1)
			{
				compositeConditions = AddCompositeCondition(num, ConditionsCursor.condition, compositeConditions);
			}
			return compositeConditions;
		}

		/// <summary>
		/// The first operator in the list that the term contains is used to split it; only the
		/// first two pieces are read, as parameter name and value, and the name, operator and value
		/// are handed to primeIndex.GetOrCreate for the term's integer.
		/// </summary>
		private static int GetOrCreateParameterPrimeValue(string parameterOperatorValue, ParameterPrimeIndex primeIndex)
		{
			Logger.LogDebug("ConditionsOps.GetOrCreateParameterPrimeValue");
			// Operators are matched with spaces on both sides, in this order. ' >= ' and ' <= ' do
			// not contain ' > ', ' < ' or ' = ' with a space on each side, so checking them late
			// does not misfire.
			string[] array = new string[]
			{
				" != ",
				" = ",
				" > ",
				" < ",
				" >= ",
				" <= ",
				" in "
			};
			
			foreach (string operatorString in array)
			{
				if (parameterOperatorValue.Contains(operatorString))
				{
					string[] parts = ZENRERO.Revit.Helpers.Utils.RegexProcessing.SplitStringWithTimeout(parameterOperatorValue, operatorString);
					string paramName = parts[0];
					string val = parts[1];
					
					return primeIndex.GetOrCreate(paramName, operatorString, val);
				}
			}
			// A term with no recognised operator yields 1, which leaves the section product
			// unchanged.
			return 1;
		}

		/// <summary>
		/// Prepends a new entry and returns it as the new head; with an empty list the entry
		/// becomes the only node.
		/// </summary>
		private static LL_CompositeCondition AddCompositeCondition(long compositeValue, Condition condition, LL_CompositeCondition compositeConditions)
		{
			Logger.LogDebug("ConditionsOps.AddCompositeCondition");
			if (compositeConditions != null)
			{
				LL_CompositeCondition lL_CompositeCondition2 = new LL_CompositeCondition(compositeValue, condition);
				lL_CompositeCondition2.link = compositeConditions;
				return lL_CompositeCondition2;
			}
			return new LL_CompositeCondition(compositeValue, condition)
			{
				link = null
			};
		}

		/// <summary>
		/// Returns the smallest prime above LastPrime by trial division from 2 up to the rounded
		/// square root. Convert.ToInt32 rounds to nearest and the +1 makes the bound include that
		/// root: for 9, sqrt is 3 and num4 is 4, so i reaches 3 and 9 is rejected; 10 fails on 2;
		/// 11 passes with i 2 and 3, so GetNextPrime(7) returns 11.
		/// </summary>
		public static int GetNextPrime(int LastPrime)
		{
			Logger.LogDebug("ConditionsOps.GetNextPrime");

			int num = LastPrime;
			
			int num2 = 1;
			while (num2 != 0)
			{
				num++;
				double num3 = Convert.ToDouble(num);
				int num4 = Convert.ToInt32(Math.Sqrt(num3)) + 1;
				bool flag = true;
				for (int i = 2; i < num4; i++)
				{
					if (num % i == 0)
					{
						flag = false;
					}
				}
				if (flag)
				{
					num2 = 0;
				}
			}
			return num;
		}

		/// <summary>
		/// Returns a fresh list with the same composite values and condition references, built by
		/// prepending, so the copy runs in reverse order. Each element and each material works on
		/// its own copy, which leaves the shared pile intact for the next one.
		/// </summary>
		private static LL_CompositeCondition CopyGodelConditionalPile(ref LL_CompositeCondition ConditionsWithCompositeIndex)
		{
			Logger.LogDebug("ConditionsOps.CopyGodelConditionalPile");
			LL_CompositeCondition lL_CompositeCondition = null;
			for (LL_CompositeCondition ConditionsCursor = ConditionsWithCompositeIndex; ConditionsCursor != null; ConditionsCursor = ConditionsCursor.link)
			{
				if (lL_CompositeCondition != null)
				{
					LL_CompositeCondition lL_CompositeCondition2 = new LL_CompositeCondition(ConditionsCursor.composite_value, ConditionsCursor.condition);
					lL_CompositeCondition2.link = lL_CompositeCondition;
					lL_CompositeCondition = lL_CompositeCondition2;
				}
				else
				{
					lL_CompositeCondition = new LL_CompositeCondition(ConditionsCursor.composite_value, ConditionsCursor.condition)
					{
						link = null
					};
				}
			}
			return lL_CompositeCondition;
		}

		/// <summary>
		/// Keeps only entries whose composite value is divisible by none of the discarded integers,
		/// builds a new reversed list, and also writes it back through the ref parameter. Example:
		/// entries 15 and 7 with discards {5} leave only 7. A null discard list keeps every entry;
		/// the result is null when nothing survives.
		/// </summary>
		private static LL_CompositeCondition WhittleGodelConditionalPile(ref LL_CompositeCondition ConditionsWithCompositeIndex, ref LL_PrimeDiscard ToDiscard)
		{
			Logger.LogDebug("ConditionsOps.WhittleGodelConditionalPile");

			LL_CompositeCondition lL_CompositeCondition = null;
			for (LL_CompositeCondition ConditionsCursor = ConditionsWithCompositeIndex; ConditionsCursor != null; ConditionsCursor = ConditionsCursor.link)
			{
				bool flag = true;
				for (LL_PrimeDiscard DiscardCursor = ToDiscard; DiscardCursor != null; DiscardCursor = DiscardCursor.link)
				{
					if (ConditionsCursor.composite_value % DiscardCursor.prime == 0L)
					{
						flag = false;
					}
				}
				if (flag)
				{
					if (lL_CompositeCondition != null)
					{
						LL_CompositeCondition lL_CompositeCondition2 = new LL_CompositeCondition(ConditionsCursor.composite_value, ConditionsCursor.condition);
						lL_CompositeCondition2.link = lL_CompositeCondition;
						lL_CompositeCondition = lL_CompositeCondition2;
					}
					else
					{
						lL_CompositeCondition = new LL_CompositeCondition(ConditionsCursor.composite_value, ConditionsCursor.condition);
					}
				}
			}
			ConditionsWithCompositeIndex = lL_CompositeCondition;
			return lL_CompositeCondition;
		}

		/// <summary>
		/// Records one term's outcome: its integer is prepended to ToKeep when IsValid is true and
		/// to ToDiscard otherwise. In this file only ToDiscard drives removal; ToKeep is read by
		/// KeepPrimes just as a non-null check.
		/// </summary>
		private static void Whittle(ref LL_PrimeKeep ToKeep, ref LL_PrimeDiscard ToDiscard, ref LL_PrimeOperatorValues ValidValues, ref bool IsValid)
		{
			Logger.LogDebug("ConditionsOps.Whittle");
			if (IsValid)
			{
				if (ToKeep != null)
				{
					LL_PrimeKeep lL_PrimeKeep2 = new LL_PrimeKeep(ValidValues.Prime);
					lL_PrimeKeep2.link = ToKeep;
					ToKeep = lL_PrimeKeep2;
				}
				else
				{
					ToKeep = new LL_PrimeKeep(ValidValues.Prime);
				}
			}
			else if (ToDiscard != null)
			{
				LL_PrimeDiscard lL_PrimeDiscard2 = new LL_PrimeDiscard(ValidValues.Prime);
				lL_PrimeDiscard2.link = ToDiscard;
				ToDiscard = lL_PrimeDiscard2;
			}
			else
			{
				ToDiscard = new LL_PrimeDiscard(ValidValues.Prime);
			}
		}

		/// <summary>
		/// Adds one result per surviving entry, with a null material marking an element-level
		/// match, so a condition with two surviving OR sections is added twice. Results are
		/// prepended and the new head is returned; a null pile returns the head unchanged.
		/// </summary>
		private static LL_ElementMaterialCondition lineupCollections(ref LL_ElementMaterialCondition ElementsWithMaterialsAndConditions, ref LL_Elements Elements, ref LL_CompositeCondition ConditionsWithCompositeIndex)
		{
			Logger.LogDebug("ConditionsOps.lineupCollections");
			if (ConditionsWithCompositeIndex != null)
			{
				for (LL_CompositeCondition ConditionsCursor = ConditionsWithCompositeIndex; ConditionsCursor != null; ConditionsCursor = ConditionsCursor.link)
				{
					if (ElementsWithMaterialsAndConditions != null)
					{
						LL_ElementMaterialCondition lL_ElementMaterialCondition2 = new LL_ElementMaterialCondition(Elements.Element, null, ConditionsCursor.condition);
						lL_ElementMaterialCondition2.link = ElementsWithMaterialsAndConditions;
						ElementsWithMaterialsAndConditions = lL_ElementMaterialCondition2;
					}
					else
					{
						ElementsWithMaterialsAndConditions = new LL_ElementMaterialCondition(Elements.Element, null, ConditionsCursor.condition);
					}
				}
			}
			return ElementsWithMaterialsAndConditions;
		}

		/// <summary>
		/// Pushes the integer of every value listed under this parameter onto the discard list,
		/// whatever its operator. Every term naming the parameter then fails, including ' != '
		/// terms.
		/// </summary>
		private static LL_PrimeDiscard FilterValidValueCursor(ref LL_Parameters Parameters, ref LL_PrimeDiscard ToDiscard)
		{
			Logger.LogDebug("ConditionsOps.FilterValidValueCursor");
			for (LL_PrimeOperatorValues ValidValueCursor = Parameters.ValidValueHead; ValidValueCursor != null; ValidValueCursor = ValidValueCursor.link)
			{
				if (ToDiscard != null)
				{
					LL_PrimeDiscard lL_PrimeDiscard2 = new LL_PrimeDiscard(ValidValueCursor.Prime);
					lL_PrimeDiscard2.link = ToDiscard;
					ToDiscard = lL_PrimeDiscard2;
				}
				else
				{
					ToDiscard = new LL_PrimeDiscard(ValidValueCursor.Prime);
				}
			}
			return ToDiscard;
		}

		/// <summary>
		/// Applies the collected discards only when this parameter produced a keep or a discard
		/// entry; a parameter that touched neither list leaves the pile as it is. When the pile
		/// becomes empty ShouldContinue turns false, and the caller's loop skips the remaining
		/// parameters.
		/// </summary>
		private static void KeepPrimes(
			ref LL_CompositeCondition ConditionsWithCompositeIndex,
			ref bool ShouldContinue,
			ref LL_PrimeKeep ToKeep,
			ref LL_PrimeDiscard ToDiscard)
		{
			Logger.LogDebug("ConditionsOps.KeepPrimes");
			if (ToKeep != null || ToDiscard != null)
			{
				ConditionsWithCompositeIndex = WhittleGodelConditionalPile(ref ConditionsWithCompositeIndex, ref ToDiscard);
				if (ConditionsWithCompositeIndex == null)
				{
					ShouldContinue = false;
				}
			}
		}

		/// <summary>
		/// Runs each element in the list through one ElementProcessor and returns the combined
		/// results, most recent first. The pile passed in is only copied, never replaced, so the
		/// same pile serves every element, and Parameters is walked from its head for each one.
		/// </summary>
		internal static LL_ElementMaterialCondition WhittleFromCondition(
			ref LL_Elements Elements,
			ref LL_CompositeCondition ConditionsWithCompositeIndex,
			ref LL_Parameters Parameters,
			string Category,
			Document _doc)
		{
            Logger.LogDebug("ConditionsOps.WhittleFromCondition");
            LL_ElementMaterialCondition resultHead = null;
            var processor = new ElementProcessor(Category, _doc, ref Parameters);
            
            for (LL_Elements ElementCursor = Elements; ElementCursor != null; ElementCursor = ElementCursor.link)
            {
                resultHead = processor.ProcessElement(ref ElementCursor, ref ConditionsWithCompositeIndex, resultHead);
            }

            return resultHead;
		}

		/// <summary>
		/// Handles every other parameter name: it looks on the instance first, then on the
		/// element's type, then through the category's parameter aliases, and stops at the first
		/// hit. If all three miss, every term on the parameter is discarded, so a condition naming
		/// a parameter the element lacks cannot match.
		/// </summary>
		private static void Scan_NotTypeOrNameOrMaterial(
			string Category,
			Document _doc,
			ref LL_Parameters Parameters,
			ref LL_Elements Elements,
			ref LL_CompositeCondition ConditionsWithCompositeIndex,
			ref bool ShouldContinue,
			ref LL_PrimeKeep ToKeep,
			ref LL_PrimeDiscard ToDiscard)
		{
			Logger.LogDebug("ConditionsOps.Scan_NotTypeOrNameOrMaterial");
			// Room keys ("room name", ...) are left to the room scan.
			if (Parameters.ParameterName == "type" || Parameters.ParameterName == "name" || Parameters.ParameterName == "material" || RoomSupport.roomAvailableKeys.Select(x => x.Key.ToLower()).Contains(Parameters.ParameterName))
			{
				return;
			}

			bool ParameterFound = TryProcessInstanceParameterMatches(Category, _doc, ref Parameters, ref Elements, ref ConditionsWithCompositeIndex, ref ToKeep, ref ToDiscard);
			if (!ParameterFound)
			{
				ParameterFound = TryProcessTypeParameterMatches(Category, _doc, ref Parameters, ref Elements, ref ConditionsWithCompositeIndex, ref ToKeep, ref ToDiscard);
			}
			if (!ParameterFound)
			{
				ParameterFound = TryProcessParameterAliasMatches(Category, _doc, ref Parameters, ref Elements, ref ConditionsWithCompositeIndex, ref ToKeep, ref ToDiscard);
			}
			if (!ParameterFound)
			{
				ToDiscard = FilterValidValueCursor(ref Parameters, ref ToDiscard);
			}
			KeepPrimes(ref ConditionsWithCompositeIndex, ref ShouldContinue, ref ToKeep, ref ToDiscard);
		}

		/// <summary>
		/// A parameter matches when its lower-cased definition name equals ParameterName, so names
		/// in the parameter list must already be lower case to match. Only the first match is
		/// evaluated.
		/// </summary>
		private static bool TryProcessInstanceParameterMatches(
			string Category,
			Document _doc,
			ref LL_Parameters Parameters,
			ref LL_Elements Elements,
			ref LL_CompositeCondition ConditionsWithCompositeIndex,
			ref LL_PrimeKeep ToKeep,
			ref LL_PrimeDiscard ToDiscard)
		{
			Logger.LogDebug("ConditionsOps.TryProcessInstanceParameterMatches");
			foreach (Parameter para in Elements.Element.Parameters)
			{
				if (para.Definition.Name.ToLower() == Parameters.ParameterName)
				{
					ProcessParameterValues(Category, _doc, ref ConditionsWithCompositeIndex, para, ref Parameters.ValidValueHead, ref ToKeep, ref ToDiscard);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Same match against the parameters of the element's type; an element without an
		/// ElementType reports not found.
		/// </summary>
		private static bool TryProcessTypeParameterMatches(
			string Category,
			Document _doc,
			ref LL_Parameters Parameters,
			ref LL_Elements Elements,
			ref LL_CompositeCondition ConditionsWithCompositeIndex,
			ref LL_PrimeKeep ToKeep,
			ref LL_PrimeDiscard ToDiscard)
		{
			Logger.LogDebug("ConditionsOps.TryProcessTypeParameterMatches");
			ElementId typeId = Elements.Element.GetTypeId();
			ElementType elementType = _doc.GetElement(typeId) as ElementType;
			if (elementType == null)
			{
				return false;
			}
			foreach (Parameter para in elementType.Parameters)
			{
				if (para.Definition.Name.ToLower() == Parameters.ParameterName)
				{
					ProcessParameterValues(Category, _doc, ref ConditionsWithCompositeIndex, para, ref Parameters.ValidValueHead, ref ToKeep, ref ToDiscard);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Each alias row for Category holds a wildcard pattern ('*' any run, '?' one character)
		/// tested case-insensitively against the condition's parameter name. On a match, the row's
		/// real parameter name is trimmed and looked up on the instance, then on the type. Example:
		/// an alias 'len*' lets a condition on 'length' read whatever parameter that row maps it
		/// to.
		/// </summary>
		private static bool TryProcessParameterAliasMatches(
			string Category,
			Document _doc,
			ref LL_Parameters Parameters,
			ref LL_Elements Elements,
			ref LL_CompositeCondition ConditionsWithCompositeIndex,
			ref LL_PrimeKeep ToKeep,
			ref LL_PrimeDiscard ToDiscard)
		{
			Logger.LogDebug("ConditionsOps.TryProcessParameterAliasMatches");
			foreach (DataRow row in ParameterAliasManager.GetParameterAliasesByComponentName(Category).Rows)
			{
				string alias = Convert.ToString(row["ParameterAlias_Alias"]).ToLower();
				// Escape first, then turn the escaped '\*' and '\?' back into regex wildcards, so
				// every other symbol in the alias is taken literally; ^ and $ force a match of the
				// whole name.
				Regex regex = ZENRERO.Revit.Helpers.Utils.RegexProcessing.CreateRegexWithTimeout(
					"^" + 
					Regex.Escape(alias).Replace("\\*", ".*").Replace("\\?", ".") + "$", 
					RegexOptions.IgnoreCase);

				if (!regex.IsMatch(Parameters.ParameterName))
				{
					continue;
				}

				string parameterName = Convert.ToString(row["ParameterAlias_Parameter"]);
				Parameter para;
				try
				{
					para = Elements.Element.ParametersMap[Microsoft.VisualBasic.Strings.Trim(parameterName)];
					ProcessParameterValues(Category, _doc, ref ConditionsWithCompositeIndex, para, ref Parameters.ValidValueHead, ref ToKeep, ref ToDiscard);
					return true;
				}
				catch (Exception ex)
				{
					// A failed instance lookup falls back to the type. If that also throws,
					// including when the element has no type, the method returns false at once
					// without trying later alias rows.
					Logger.LogWarning(ex);
					ElementId typeId = Elements.Element.GetTypeId();
					ElementType elementType = _doc.GetElement(typeId) as ElementType;
					try
					{
						para = elementType.ParametersMap[Microsoft.VisualBasic.Strings.Trim(parameterName)];
						ProcessParameterValues(Category, _doc, ref ConditionsWithCompositeIndex, para, ref Parameters.ValidValueHead, ref ToKeep, ref ToDiscard);
						return true;
					}
					catch (Exception)
					{
						return false;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Evaluates every value listed for the parameter against this one Parameter, choosing the
		/// evaluator by operator, and records each outcome with Whittle.
		/// </summary>
		private static void ProcessParameterValues(
			string Category,
			Document _doc,
			ref LL_CompositeCondition ConditionsWithCompositeIndex,
			Parameter para,
			ref LL_PrimeOperatorValues ValidValueHead,
			ref LL_PrimeKeep ToKeep,
			ref LL_PrimeDiscard ToDiscard)
		{
			Logger.LogDebug("ConditionsOps.ProcessParameterValues");
			for (LL_PrimeOperatorValues ValidValueCursor = ValidValueHead; ValidValueCursor != null; ValidValueCursor = ValidValueCursor.link)
			{
				// IsValid starts false for each value, so a comparison that cannot be made, such
				// as ' < ' on a text parameter, counts as a failed term and is discarded.
				bool IsValid = false;
				if (ValidValueCursor.Operator == " = " || ValidValueCursor.Operator == " != ")
				{
					EvalOperators_EqualNotEqual(Category, _doc, ref ConditionsWithCompositeIndex, para, ref ValidValueCursor, ref IsValid);
				}
				else if (ValidValueCursor.Operator == " in ")
				{
					EvalOperators_IN(Category, _doc, ref ConditionsWithCompositeIndex, para, ref ValidValueCursor, ref IsValid);
				}
				else if (ValidValueCursor.Operator == " < " ||
						 ValidValueCursor.Operator == " > " ||
						 ValidValueCursor.Operator == " >= " ||
						 ValidValueCursor.Operator == " <= ")
				{
					EvalOperators_GreaterThanLessThan(Category, _doc, ref ConditionsWithCompositeIndex, para, ref ValidValueCursor, ref IsValid);
				}
				Whittle(ref ToKeep, ref ToDiscard, ref ValidValueCursor, ref IsValid);
			}
		}

        /// <summary>
        /// Holds the category, document and parameter list for one scan. _parameters copies the
        /// caller's reference at construction, so a later reassignment of the caller's variable
        /// does not reach it.
        /// </summary>
        private sealed class ElementProcessor
        {
            private readonly string _category;
            private readonly Document _doc;
            private LL_Parameters _parameters;

            public ElementProcessor(string category, Document doc, ref LL_Parameters parameters)
            {
                _category = category;
                _doc = doc;
                _parameters = parameters;
            }

            /// <summary>
            /// Runs the element-level pass and then one pass per material, each on its own copy of
            /// the pile, and prepends all results to resultHead. An element rejected by
            /// _isElementInModel adds nothing.
            /// </summary>
            public LL_ElementMaterialCondition ProcessElement(
                ref LL_Elements elementCursor,
                ref LL_CompositeCondition conditionsWithCompositeIndex,
                LL_ElementMaterialCondition resultHead)
            {
                // Check if element belongs in model
                if (!ConditionsOps._isElementInModel(ref elementCursor.Element, _category))
                {
                    return resultHead;
                }

                // Process without materials
                resultHead = ProcessWithoutMaterials(
                    ref elementCursor,
                    ref conditionsWithCompositeIndex,
                    resultHead);

                // Process with materials
                resultHead = ProcessWithMaterials(
                    ref elementCursor,
                    ref conditionsWithCompositeIndex,
                    resultHead);

                return resultHead;
            }

            /// <summary>
            /// The copy is whittled against the element's type, name, parameters and room keys, and
            /// each surviving entry is recorded with a null material.
            /// </summary>
            private LL_ElementMaterialCondition ProcessWithoutMaterials(
                ref LL_Elements elementCursor,
                ref LL_CompositeCondition conditionsWithCompositeIndex,
                LL_ElementMaterialCondition resultHead)
            {
                Logger.LogDebug("ElementProcessor.ProcessWithoutMaterials");

                var conditionalsPile = ConditionsOps.CopyGodelConditionalPile(ref conditionsWithCompositeIndex);
                var whittler = new ParameterWhittler(
                    _category, 
                    _doc, 
                    ref _parameters);
                
                whittler.WhittleForElement(ref elementCursor, ref conditionalsPile);

                resultHead = ConditionsOps.lineupCollections(
                    ref resultHead, 
                    ref elementCursor, 
                    ref conditionalsPile);

                return resultHead;
            }

            /// <summary>
            /// GetMaterialIds(false) leaves out paint materials. Each material starts from a fresh
            /// copy of the full pile, so a term failing for one material does not affect another;
            /// an element with no materials adds nothing here.
            /// </summary>
            private LL_ElementMaterialCondition ProcessWithMaterials(
                ref LL_Elements elementCursor,
                ref LL_CompositeCondition conditionsWithCompositeIndex,
                LL_ElementMaterialCondition resultHead)
            {
                Logger.LogDebug("ElementProcessor.ProcessWithMaterials");

                ICollection<ElementId> materialIds = elementCursor.Element.GetMaterialIds(false);
                var whittler = new ParameterWhittler(
                    _category, 
                    _doc, 
                    ref _parameters);

                foreach (ElementId materialId in materialIds)
                {
                    Material material = _doc.GetElement(materialId) as Material;
                    LL_CompositeCondition ConditionsCursor = 
                        ConditionsOps.CopyGodelConditionalPile(
                            ref conditionsWithCompositeIndex);

                    whittler.WhittleForMaterial(
                        ref elementCursor, 
                        material, 
                        ref ConditionsCursor);

                    resultHead = AddMaterialConditionResults(
                        ref elementCursor, 
                        material, 
                        ref ConditionsCursor, 
                        resultHead);
                }

                return resultHead;
            }

            /// <summary>
            /// Records one result per surviving entry with the material attached; a null pile adds
            /// nothing.
            /// </summary>
            private static LL_ElementMaterialCondition AddMaterialConditionResults(
                ref LL_Elements elementCursor,
                Material material,
                ref LL_CompositeCondition conditionalsPile,
                LL_ElementMaterialCondition elementsMaterialsConditionsHead)
            {
                Logger.LogDebug("ConditionsOps.AddMaterialConditionResults");

                if (conditionalsPile != null)
                {
                    for (LL_CompositeCondition conditionsCursor = conditionalsPile; 
                        conditionsCursor != null;
                        conditionsCursor = conditionsCursor.link)
                    {
                        if (elementsMaterialsConditionsHead != null)
                        {
                            LL_ElementMaterialCondition newMaterialCondition = 
                                new LL_ElementMaterialCondition(
                                    elementCursor.Element, 
                                    material, 
                                    conditionsCursor.condition);

                            newMaterialCondition.link = elementsMaterialsConditionsHead;
                            elementsMaterialsConditionsHead = newMaterialCondition;
                        }
                        else
                        {
                            elementsMaterialsConditionsHead = 
                                new LL_ElementMaterialCondition(
                                    elementCursor.Element, 
                                    material, 
                                    conditionsCursor.condition);
                        }
                    }
                }

                return elementsMaterialsConditionsHead;
            }
        }

        /// <summary>
        /// Applies the parameter list to one pile, stage by stage. Each stage walks the whole list
        /// with its own ShouldContinue flag and fresh keep and discard lists per parameter, so one
        /// parameter's discards remove entries before the next parameter is evaluated.
        /// </summary>
        private sealed class ParameterWhittler
        {
            private readonly string _category;
            private readonly Document _doc;
            private LL_Parameters _parameters;

            public ParameterWhittler(string category, Document doc, ref LL_Parameters parameters)
            {
                _category = category;
                _doc = doc;
                _parameters = parameters;
            }

            /// <summary>
            /// Order at element level: type, name and material terms first, then ordinary
            /// parameters, then room keys. The later two stages return at once if the pile is
            /// already empty.
            /// </summary>
            public void WhittleForElement(
                ref LL_Elements elementCursor,
                ref LL_CompositeCondition conditionalsPile)
            {
                Logger.LogDebug("ParameterWhittler.WhittleForElement");
                
                WhittleParametersForElement(
                    ref elementCursor, 
                    ref conditionalsPile);
                
                WhittleGenericParameters(
                    ref elementCursor, 
                    ref conditionalsPile);
                
                WhittleRoomParameters(
                    ref elementCursor, 
                    ref conditionalsPile);
            }

            /// <summary>
            /// Order at material level: type, name and material terms against the material, then
            /// ordinary parameters looked up on the element.
            /// </summary>
            public void WhittleForMaterial(
                ref LL_Elements elementCursor,
                Material material,
                ref LL_CompositeCondition conditionalsPile)
            {
                Logger.LogDebug("ParameterWhittler.WhittleForMaterial");
                
                WhittleParametersForMaterial(
                    material, 
                    ref conditionalsPile);
                
                WhittleGenericParametersForMaterial(
                    ref elementCursor, 
                    material, 
                    ref conditionalsPile);
            }

            /// <summary>
            /// 'type' and 'name' terms are tested by Scan_TypeOrNameNotRoomRooms, and every
            /// 'material' term is discarded by Scan_Material, so conditions that name a material
            /// can only match in the material pass.
            /// </summary>
            private void WhittleParametersForElement(
                ref LL_Elements elementCursor,
                ref LL_CompositeCondition conditionalsPile)
            {
                Logger.LogDebug("ParameterWhittler.WhittleParametersForElement");
                
                LL_Parameters ParametersCursor = _parameters;
                // Once a scan empties the pile, ShouldContinue stays false and the remaining
                // parameters are skipped, while the cursor still runs to the end.
                bool ShouldContinue = true;
                
                while (ParametersCursor != null)
                {
                    if (ShouldContinue)
                    {
                        LL_PrimeKeep ToKeep = null;
                        LL_PrimeDiscard ToDiscard = null;
                        
                        ConditionsOps.Scan_TypeOrNameNotRoomRooms(
                            _category,
                            _doc,
                            ref ParametersCursor,
                            ref elementCursor,
                            ref conditionalsPile,
                            ref ShouldContinue,
                            ref ToKeep,
                            ref ToDiscard);
                            
                        ConditionsOps.Scan_Material(
                            ref ParametersCursor,
                            ref conditionalsPile,
                            ref ShouldContinue,
                            ref ToKeep,
                            ref ToDiscard);
                    }
                    ParametersCursor = ParametersCursor.link;
                }
            }

            /// <summary>
            /// Every parameter not handled by another stage goes through
            /// Scan_NotTypeOrNameOrMaterial.
            /// </summary>
            private void WhittleGenericParameters(
                ref LL_Elements elementCursor,
                ref LL_CompositeCondition conditionalsPile)
            {
                Logger.LogDebug("ParameterWhittler.WhittleGenericParameters");
                
                if (conditionalsPile == null)
                    return;

                LL_Parameters ParametersCursor = _parameters;
                bool ShouldContinue = true;
                
                while (ParametersCursor != null)
                {
                    if (ShouldContinue)
                    {
                        LL_PrimeKeep ToKeep = null;
                        LL_PrimeDiscard ToDiscard = null;
                        
                        ConditionsOps.Scan_NotTypeOrNameOrMaterial(
                            _category,
                            _doc,
                            ref ParametersCursor,
                            ref elementCursor,
                            ref conditionalsPile,
                            ref ShouldContinue,
                            ref ToKeep,
                            ref ToDiscard);
                    }
                    ParametersCursor = ParametersCursor.link;
                }
            }

            /// <summary>
            /// Room keys are read through the room helpers; returns at once on an empty pile.
            /// </summary>
            private void WhittleRoomParameters(
                ref LL_Elements elementCursor,
                ref LL_CompositeCondition conditionalsPile)
            {
                Logger.LogDebug("ParameterWhittler.WhittleRoomParameters");
                
                if (conditionalsPile == null)
                    return;

                LL_Parameters ParametersCursor = _parameters;
                bool ShouldContinue = true;
                
                while (ParametersCursor != null)
                {
                    if (ShouldContinue)
                    {
                        LL_PrimeKeep ToKeep = null;
                        LL_PrimeDiscard ToDiscard = null;
                        
                        // Scan_Rooms acts only on the room keys ("room name", "room number", ...).
                        ConditionsOps.Scan_Rooms(
                            _category,
                            _doc,
                            ref ParametersCursor,
                            ref elementCursor,
                            ref conditionalsPile,
                            ref ShouldContinue,
                            ref ToKeep,
                            ref ToDiscard);
                    }
                    ParametersCursor = ParametersCursor.link;
                }
            }

            /// <summary>
            /// Every 'type' term is discarded here, so conditions that test the type never match at
            /// material level. 'name' and 'material' terms are both compared with the material's
            /// name, wildcards allowed.
            /// </summary>
            private void WhittleParametersForMaterial(
                Material material,
                ref LL_CompositeCondition conditionalsPile)
            {
                Logger.LogDebug("ParameterWhittler.WhittleParametersForMaterial");
                
                LL_Parameters ParametersCursor = _parameters;
                bool ShouldContinue = true;
                
                while (ParametersCursor != null)
                {
                    if (ShouldContinue)
                    {
                        LL_PrimeKeep ToKeep = null;
                        LL_PrimeDiscard ToDiscard = null;
                        
                        if (ParametersCursor.ParameterName == "type")
                        {
                            ToDiscard = ConditionsOps.FilterValidValueCursor(
                                ref ParametersCursor,
                                ref ToDiscard);
                                
                            ConditionsOps.KeepPrimes(
                                ref conditionalsPile,
                                ref ShouldContinue,
                                ref ToKeep,
                                ref ToDiscard);
                        }
                        
                        // Only ' = ' and ' != ' produce a result here; any other operator leaves
                        // IsValid false and the term is discarded.
                        if (ParametersCursor.ParameterName == "name" || 
                            ParametersCursor.ParameterName == "material")
                        {
                            LL_PrimeOperatorValues ValidValueCursor = 
                                ParametersCursor.ValidValueHead;
                                
                            while (ValidValueCursor != null)
                            {
                                bool IsValid = false;
                                
                                IsValid = ConditionsOps.EvalOperators_EqualNotEqualRaw(
                                    ref ValidValueCursor,
                                    material.Name,
                                    IsValid);
                                
                                ConditionsOps.Whittle(
                                    ref ToKeep,
                                    ref ToDiscard,
                                    ref ValidValueCursor,
                                    ref IsValid);

                                ValidValueCursor = ValidValueCursor.link;
                            }
                            
                            ConditionsOps.KeepPrimes(
                                ref conditionalsPile,
                                ref ShouldContinue,
                                ref ToKeep,
                                ref ToDiscard);
                        }
                    }
                    ParametersCursor = ParametersCursor.link;
                }
            }

            /// <summary>
            /// Ordinary parameters are read from the element, not the material, on the instance and
            /// then on the type; no alias lookup is tried, and a parameter missing from both
            /// discards all its terms. Room keys are not excluded here and are looked up like any
            /// other name.
            /// </summary>
            private void WhittleGenericParametersForMaterial(
                ref LL_Elements elementCursor,
                Material material,
                ref LL_CompositeCondition conditionalsPile)
            {
                Logger.LogDebug("ParameterWhittler.WhittleGenericParametersForMaterial");
                
                if (conditionalsPile == null)
                    return;

                var parametersCursor = _parameters;
                bool ShouldContinue = true;
                
                var parameterFinder = new MaterialParameterFinder(_category, _doc);

                while (parametersCursor != null)
                {
                    if (ShouldContinue)
                    {
                        LL_PrimeKeep ToKeep = null;
                        LL_PrimeDiscard ToDiscard = null;

                        // True for every name except 'type', 'name' and 'material'.
                        if (IsGenericParameter(parametersCursor))
                        {
                            bool foundParameter = parameterFinder.TryProcessParametersForMaterial(
                                ref parametersCursor,
                                ref elementCursor,
                                ref conditionalsPile,
                                ref ToKeep,
                                ref ToDiscard);

                            if (!foundParameter)
                            {
                                ToDiscard = ConditionsOps.FilterValidValueCursor(
                                    ref parametersCursor,
                                    ref ToDiscard);
                            }

                            ConditionsOps.KeepPrimes(
                                ref conditionalsPile,
                                ref ShouldContinue,
                                ref ToKeep,
                                ref ToDiscard);
                        }
                    }
                    parametersCursor = parametersCursor.link;
                }
            }

            private static bool IsGenericParameter(LL_Parameters parametersCursor)
            {
                Logger.LogDebug("ConditionsOps.IsGenericParameter");
                return parametersCursor.ParameterName != "type" && 
                       parametersCursor.ParameterName != "name" && 
                       parametersCursor.ParameterName != "material";
            }
        }

        /// <summary>
        /// Looks a parameter up on the element instance, then on its type, and evaluates its
        /// values: the same rule as the element pass, without the alias step.
        /// </summary>
        private sealed class MaterialParameterFinder
        {
            private readonly string _category;
            private readonly Document _doc;

            public MaterialParameterFinder(string category, Document doc)
            {
                _category = category;
                _doc = doc;
            }

            public bool TryProcessParametersForMaterial(
                ref LL_Parameters parametersCursor,
                ref LL_Elements elementCursor,
                ref LL_CompositeCondition conditionalsPile,
                ref LL_PrimeKeep primeKeepHead,
                ref LL_PrimeDiscard primeDiscardHead)
            {
                // First, try to find parameter in element instance parameters
                if (TryProcessInstance(
                    ref parametersCursor,
                    ref elementCursor,
                    ref conditionalsPile,
                    ref primeKeepHead,
                    ref primeDiscardHead))
                {
                    return true;
                }

                // If not found, try to find in element type parameters
                return TryProcessType(
                    ref parametersCursor,
                    ref elementCursor,
                    ref conditionalsPile,
                    ref primeKeepHead,
                    ref primeDiscardHead);
            }

            private bool TryProcessInstance(
                ref LL_Parameters parametersCursor,
                ref LL_Elements elementCursor,
                ref LL_CompositeCondition conditionalsPile,
                ref LL_PrimeKeep primeKeepHead,
                ref LL_PrimeDiscard primeDiscardHead)
            {
                Logger.LogDebug("MaterialParameterFinder.TryProcessInstance");

                foreach (Parameter para in elementCursor.Element.Parameters)
                {
                    if (para.Definition.Name.ToLower() == parametersCursor.ParameterName)
                    {
                        ProcessValidValuesForParameter(
                            _category,
                            _doc,
                            ref conditionalsPile,
                            para,
                            ref parametersCursor.ValidValueHead,
                            ref primeKeepHead,
                            ref primeDiscardHead);
                        return true;
                    }
                }
                return false;
            }

            private bool TryProcessType(
                ref LL_Parameters parametersCursor,
                ref LL_Elements elementCursor,
                ref LL_CompositeCondition conditionalsPile,
                ref LL_PrimeKeep primeKeepHead,
                ref LL_PrimeDiscard primeDiscardHead)
            {
                Logger.LogDebug("MaterialParameterFinder.TryProcessType");

                ElementId typeId = elementCursor.Element.GetTypeId();
                ElementType elementType = _doc.GetElement(typeId) as ElementType;

                if (elementType == null)
                    return false;

                foreach (Parameter para in elementType.Parameters)
                {
                    if (para.Definition.Name.ToLower() == parametersCursor.ParameterName)
                    {
                        ProcessValidValuesForParameter(
                            _category,
                            _doc,
                            ref conditionalsPile,
                            para,
                            ref parametersCursor.ValidValueHead,
                            ref primeKeepHead,
                            ref primeDiscardHead);
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Same dispatch as ProcessParameterValues: each value is evaluated by its operator and
            /// recorded with Whittle.
            /// </summary>
            private static void ProcessValidValuesForParameter(
                string Category,
                Document _doc,
                ref LL_CompositeCondition conditionalsPile,
                Parameter para,
                ref LL_PrimeOperatorValues validValueHead,
                ref LL_PrimeKeep primeKeepHead,
                ref LL_PrimeDiscard primeDiscardHead)
            {
                Logger.LogDebug("ConditionsOps.ProcessValidValuesForParameter");

                for (LL_PrimeOperatorValues ValidValuesCursor = validValueHead;
                     ValidValuesCursor != null;
                     ValidValuesCursor = ValidValuesCursor.link)
                {
                    bool IsValid = false;

                    if (ValidValuesCursor.Operator == " = " || 
                        ValidValuesCursor.Operator == " != ")
                    {
                        ConditionsOps.EvalOperators_EqualNotEqual(
                            Category,
                            _doc,
                            ref conditionalsPile,
                            para,
                            ref ValidValuesCursor,
                            ref IsValid);
                    }
                    else if (ValidValuesCursor.Operator == " in ")
                    {
                        ConditionsOps.EvalOperators_IN(
                            Category,
                            _doc,
                            ref conditionalsPile,
                            para,
                            ref ValidValuesCursor,
                            ref IsValid);
                    }
                    else if (ValidValuesCursor.Operator == " < " ||
                             ValidValuesCursor.Operator == " > " ||
                             ValidValuesCursor.Operator == " >= " ||
                             ValidValuesCursor.Operator == " <= ")
                    {
                        ConditionsOps.EvalOperators_GreaterThanLessThan(
                            Category,
                            _doc,
                            ref conditionalsPile,
                            para,
                            ref ValidValuesCursor,
                            ref IsValid);
                    }

                    ConditionsOps.Whittle(
                        ref primeKeepHead,
                        ref primeDiscardHead,
                        ref ValidValuesCursor,
                        ref IsValid);
                }
            }
        }

		/// <summary>
		/// At element level a 'material' parameter is never evaluated; all its terms are discarded
		/// and the pile is whittled at once.
		/// </summary>
		private static void Scan_Material(
			ref LL_Parameters ParametersCursor,
			ref LL_CompositeCondition ConditionsWithCompositeIndex,
			ref bool ShouldContinue,
			ref LL_PrimeKeep ToKeep,
			ref LL_PrimeDiscard ToDiscard)
		{
			Logger.LogDebug("ConditionsOps.Scan_Material");
			if (ParametersCursor.ParameterName == "material")
			{
				ToDiscard = FilterValidValueCursor(ref ParametersCursor, ref ToDiscard);
				KeepPrimes(ref ConditionsWithCompositeIndex, ref ShouldContinue, ref ToKeep, ref ToDiscard);
			}
		}

		/// <summary>
		/// Handles only 'type' and 'name'. 'type', and 'name' outside the room or rooms category,
		/// compare the element's Name with each value and, failing that, with type aliases whose
		/// source pattern matches the Name. For rooms, 'name' is read from a parameter of that name
		/// on the instance, or else on the type.
		/// </summary>
		private static void Scan_TypeOrNameNotRoomRooms(
			string Category,
			Document _doc,
			ref LL_Parameters Parameters,
			ref LL_Elements Elements,
			ref LL_CompositeCondition ConditionsWithCompositeIndex,
			ref bool ShouldContinue,
			ref LL_PrimeKeep ToKeep,
			ref LL_PrimeDiscard ToDiscard)
		{
			Logger.LogDebug("ConditionsOps.Scan_TypeOrNameNotRoomRooms");
			if (Parameters.ParameterName == "type" || Parameters.ParameterName == "name")
			{
				if (Parameters.ParameterName == "type" || 
					(Parameters.ParameterName == "name" && 
					Category.ToLower() != "room" && 
					Category.ToLower() != "rooms"))
				{
					for (LL_PrimeOperatorValues ValidValueCursor = Parameters.ValidValueHead; ValidValueCursor != null; ValidValueCursor = ValidValueCursor.link)
					{
						bool IsValid = false;
						IsValid = EvalOperators_EqualNotEqualRaw(ref ValidValueCursor, Elements.Element.Name, IsValid);
						// Aliases are tried only after a failed direct compare. Every matching
						// alias row re-evaluates the term, so the last matching row decides.
						// Example: a row with source 'Basic Wall*' and alias 'exterior' lets 'type
						// = exterior' pass for an element named 'Basic Wall 200'.
						if (!IsValid)
						{
							foreach (DataRow row in TypeAliasManager.GetTypeAliasesByComponentName(Category).Rows)
							{
								string text = Convert.ToString(row["TypeAlias_SourceType"]);
								Regex regex = ZENRERO.Revit.Helpers.Utils.RegexProcessing.CreateRegexWithTimeout(
									"^" + 
									Regex.Escape(text).Replace("\\*", ".*").Replace("\\?", ".") + "$", 
									RegexOptions.IgnoreCase);
									
								if (regex.IsMatch(Elements.Element.Name))
								{
									string actualValue = Convert.ToString(row["TypeAlias_Alias"]).ToLower();
									IsValid = EvalOperators_EqualNotEqualRaw(ref ValidValueCursor, actualValue, IsValid);
								}
							}
						}
						Whittle(ref ToKeep, ref ToDiscard, ref ValidValueCursor, ref IsValid);
					}
				}
				else
				{
					// For rooms only ' = ' and ' != ' are evaluated, so other operators on 'name'
					// fail. If neither instance nor type has the parameter, no integer is recorded
					// and KeepPrimes leaves the pile unchanged.
					bool ParameterFoundInInstanceParameters = false;
					foreach (Parameter para in Elements.Element.Parameters)
					{
						if (para.Definition.Name.ToLower() == Parameters.ParameterName)
						{
							for (LL_PrimeOperatorValues ValidValueCursor = Parameters.ValidValueHead; ValidValueCursor != null; ValidValueCursor = ValidValueCursor.link)
							{
								bool IsValid = false;
								if (ValidValueCursor.Operator == " = " || ValidValueCursor.Operator == " != ")
								{
									EvalOperators_EqualNotEqual(Category, _doc, ref ConditionsWithCompositeIndex, para, ref ValidValueCursor, ref IsValid);
								}
								Whittle(ref ToKeep, ref ToDiscard, ref ValidValueCursor, ref IsValid);
							}
							ParameterFoundInInstanceParameters = true;
							break;
						}
					}
					if (!ParameterFoundInInstanceParameters)
					{
						ElementId typeId = Elements.Element.GetTypeId();
						ElementType elementType = _doc.GetElement(typeId) as ElementType;
						if (elementType != null)
						{
							foreach (Parameter para2 in elementType.Parameters)
							{
								if (para2.Definition.Name.ToLower() == Parameters.ParameterName)
								{
									for (LL_PrimeOperatorValues ValidValueCursor2 = Parameters.ValidValueHead; ValidValueCursor2 != null; ValidValueCursor2 = ValidValueCursor2.link)
									{
										bool IsValid2 = false;
										if (ValidValueCursor2.Operator == " = " || ValidValueCursor2.Operator == " != ")
										{
											EvalOperators_EqualNotEqual(Category, _doc, ref ConditionsWithCompositeIndex, para2, ref ValidValueCursor2, ref IsValid2);
										}
										Whittle(ref ToKeep, ref ToDiscard, ref ValidValueCursor2, ref IsValid2);
									}
									break;
								}
							}
						}
					}
				}
				KeepPrimes(ref ConditionsWithCompositeIndex, ref ShouldContinue, ref ToKeep, ref ToDiscard);
			}
		}

		/// <summary>
		/// For a room key, Process_BoltOnExtensions works out the element's room-related value and
		/// records each term; the pile is then whittled.
		/// </summary>
		private static void Scan_Rooms(
			string Category,
			Document _doc,
			ref LL_Parameters Parameters,
			ref LL_Elements Elements,
			ref LL_CompositeCondition ConditionsWithCompositeIndex,
			ref bool ShouldContinue,
			ref LL_PrimeKeep ToKeep,
			ref LL_PrimeDiscard ToDiscard)
		{
			Logger.LogDebug("ConditionsOps.Scan_Rooms");
			if (!RoomSupport.roomAvailableKeys.Select(x => x.Key.ToLower()).Contains(Parameters.ParameterName))
			{
				return;
			}
			bool ParameterFoundInInstanceParameters = false;
			Process_BoltOnExtensions(ref Parameters, ref ToKeep, ref ToDiscard, _doc, ref ConditionsWithCompositeIndex, ref Elements, ref ParameterFoundInInstanceParameters);
			KeepPrimes(ref ConditionsWithCompositeIndex, ref ShouldContinue, ref ToKeep, ref ToDiscard);
		}

		/// <summary>
		/// Picks the helper whose ScanType key in roomAvailableKeys equals the parameter name,
		/// case-insensitively; the any, to, from and explicit room-name keys all share
		/// SupportRoomName. The helper returns the value to compare and also receives the keep and
		/// discard lists by reference.
		/// </summary>
		private static void Process_BoltOnExtensions(
			ref LL_Parameters Parameters,
			ref LL_PrimeKeep ToKeep,
			ref LL_PrimeDiscard ToDiscard,
			Document _doc,
			ref LL_CompositeCondition ConditionsWithCompositeIndex,
			ref LL_Elements Elements,
			ref bool ParameterFoundInInstanceParameters)
		{
			Logger.LogDebug("ConditionsOps.Process_BoltOnExtensions");
			LL_PrimeOperatorValues ValidValueCursor = Parameters.ValidValueHead;
			string actualValue = "";
			
			// Each branch looks up the key for one ScanType with First, which throws
			// InvalidOperationException if roomAvailableKeys has no entry of that type; the chain
			// stops at the first key that matches.
			if (Parameters.ParameterName.ToLower() == RoomSupport.roomAvailableKeys.First((KeyValuePair<string, RoomSupport.ScanType> x) => x.Value == RoomSupport.ScanType.roomAbbreviation).Key.ToLower())
				actualValue = new SupportRoomAbbreviation().Execute(ref Parameters, ref ToKeep, ref ToDiscard, _doc, ref ConditionsWithCompositeIndex, ref Elements, ref ParameterFoundInInstanceParameters);
			else if (Parameters.ParameterName.ToLower() == RoomSupport.roomAvailableKeys.First((KeyValuePair<string, RoomSupport.ScanType> x) => x.Value == RoomSupport.ScanType.anyRoomName).Key.ToLower() || Parameters.ParameterName.ToLower() == RoomSupport.roomAvailableKeys.First((KeyValuePair<string, RoomSupport.ScanType> x) => x.Value == RoomSupport.ScanType.toRoomName).Key.ToLower() || Parameters.ParameterName.ToLower() == RoomSupport.roomAvailableKeys.First((KeyValuePair<string, RoomSupport.ScanType> x) => x.Value == RoomSupport.ScanType.fromRoomName).Key.ToLower() || Parameters.ParameterName.ToLower() == RoomSupport.roomAvailableKeys.First((KeyValuePair<string, RoomSupport.ScanType> x) => x.Value == RoomSupport.ScanType.explicitRoomName).Key.ToLower())
				actualValue = new SupportRoomName().Execute(ref Parameters, ref ToKeep, ref ToDiscard, _doc, ref ConditionsWithCompositeIndex, ref Elements, ref ParameterFoundInInstanceParameters);
			else if (Parameters.ParameterName.ToLower() == RoomSupport.roomAvailableKeys.First((KeyValuePair<string, RoomSupport.ScanType> x) => x.Value == RoomSupport.ScanType.roomArea).Key.ToLower())
				actualValue = new SupportRoomArea().Execute(ref Parameters, ref ToKeep, ref ToDiscard, _doc, ref ConditionsWithCompositeIndex, ref Elements, ref ParameterFoundInInstanceParameters);
			else if (Parameters.ParameterName.ToLower() == RoomSupport.roomAvailableKeys.First((KeyValuePair<string, RoomSupport.ScanType> x) => x.Value == RoomSupport.ScanType.roomNumber).Key.ToLower())
				actualValue = new SupportRoomNumber().Execute(ref Parameters, ref ToKeep, ref ToDiscard, _doc, ref ConditionsWithCompositeIndex, ref Elements, ref ParameterFoundInInstanceParameters);
			else if (Parameters.ParameterName.ToLower() == RoomSupport.roomAvailableKeys.First((KeyValuePair<string, RoomSupport.ScanType> x) => x.Value == RoomSupport.ScanType.roomPerimeter).Key.ToLower())
				actualValue = new SupportRoomPerimeter().Execute(ref Parameters, ref ToKeep, ref ToDiscard, _doc, ref ConditionsWithCompositeIndex, ref Elements, ref ParameterFoundInInstanceParameters);
			else if (Parameters.ParameterName.ToLower() == RoomSupport.roomAvailableKeys.First((KeyValuePair<string, RoomSupport.ScanType> x) => x.Value == RoomSupport.ScanType.roomUniqueId).Key.ToLower())
				actualValue = new SupportRoomUniqueId().Execute(ref Parameters, ref ToKeep, ref ToDiscard, _doc, ref ConditionsWithCompositeIndex, ref Elements, ref ParameterFoundInInstanceParameters);
			else if (Parameters.ParameterName.ToLower() == RoomSupport.roomAvailableKeys.First((KeyValuePair<string, RoomSupport.ScanType> x) => x.Value == RoomSupport.ScanType.roomVolume).Key.ToLower())
				actualValue = new SupportRoomVolume().Execute(ref Parameters, ref ToKeep, ref ToDiscard, _doc, ref ConditionsWithCompositeIndex, ref Elements, ref ParameterFoundInInstanceParameters);

			// Each listed value is then compared with the helper's result, ' = ' and ' != ' only,
			// with wildcards; other operators fail.
			while (ValidValueCursor != null)
			{
				bool IsValid = false;
				if (ValidValueCursor.Operator == " = " || ValidValueCursor.Operator == " != ")
				{
					IsValid = EvalOperators_EqualNotEqualRaw(ref ValidValueCursor, actualValue, IsValid);
				}
				Whittle(ref ToKeep, ref ToDiscard, ref ValidValueCursor, ref IsValid);
				ValidValueCursor = ValidValueCursor.link;
			}
			ParameterFoundInInstanceParameters = true;
		}

		/// <summary>
		/// Only Double and Integer parameters are compared; other storage types leave IsValid
		/// false. The first item of GetParameterInformation is converted to a double and compared
		/// with the term's value; for example ' &gt; 3' with a reading of 4.5 sets IsValid. The
		/// head entry's condition is passed along, so the pile must not be null here.
		/// </summary>
		private static void EvalOperators_GreaterThanLessThan(
			string Category,
			Document _doc,
			ref LL_CompositeCondition ConditionsWithCompositeIndex,
			Parameter param,
			ref LL_PrimeOperatorValues ValidValues,
			ref bool IsValid)
		{
			Logger.LogDebug("ConditionsOps.EvalOperators_GreaterThanLessThan");
			if (param.StorageType == StorageType.Double || param.StorageType == StorageType.Integer)
			{
				if (ValidValues.Operator == " < " && Convert.ToDouble(ParameterCollector.GetParameterInformation(param, _doc, Category, ConditionsWithCompositeIndex.condition).Item1) < Convert.ToDouble(ValidValues.Value))
				{
					IsValid = true;
				}
				else if (ValidValues.Operator == " > ")
				{
					if (Convert.ToDouble(ParameterCollector.GetParameterInformation(param, _doc, Category, ConditionsWithCompositeIndex.condition).Item1) > Convert.ToDouble(ValidValues.Value))
					{
						IsValid = true;
					}
				}
				else if (ValidValues.Operator == " <= ")
				{
					if (Convert.ToDouble(ParameterCollector.GetParameterInformation(param, _doc, Category, ConditionsWithCompositeIndex.condition).Item1) <= Convert.ToDouble(ValidValues.Value))
					{
						IsValid = true;
					}
				}
				else if (ValidValues.Operator == " >= " && Convert.ToDouble(ParameterCollector.GetParameterInformation(param, _doc, Category, ConditionsWithCompositeIndex.condition).Item1) >= Convert.ToDouble(ValidValues.Value))
				{
					IsValid = true;
				}
			}
		}

		/// <summary>
		/// Interval test for numeric parameters. The value must hold a comma; round brackets
		/// exclude an end and square ones include it. Example: '(2,10]' with a reading of 10
		/// passes, since 2 &lt; 10 and 10 &lt;= 10, while '[2,10)' with 10 fails. Without a comma,
		/// or without a matching bracket pair, IsValid stays false.
		/// </summary>
		private static void EvalOperators_IN(string Category, Document _doc, ref LL_CompositeCondition ConditionsWithCompositeIndex, Parameter Parameters, ref LL_PrimeOperatorValues ValidValues, ref bool IsValid)
		{
			Logger.LogDebug("ConditionsOps.EvalOperators_IN");
			if (Parameters.StorageType == StorageType.Double || Parameters.StorageType == StorageType.Integer)
			{
				string text = ValidValues.Value;
				string text2 = ValidValues.Value;
				if (text.Contains(","))
				{
					double num = Convert.ToDouble(ParameterCollector.GetParameterInformation(Parameters, _doc, Category, ConditionsWithCompositeIndex.condition).Item1);
					// Brackets are stripped before splitting, so only the first two comma pieces
					// become the bounds; any further piece is ignored.
					text2 = text2.Replace("(", "").Replace(")", "").Replace("[", "").Replace("]", "")
						.Trim();
					string[] array = text2.Split(',');
					double num2 = Convert.ToDouble(array[0]);
					double num3 = Convert.ToDouble(array[1]);
					if (text.Contains("(") && text.Contains(")"))
					{
						if (num2 < num && num < num3)
						{
							IsValid = true;
						}
					}
					else if (text.Contains("(") && text.Contains("]"))
					{
						if (num2 < num && num <= num3)
						{
							IsValid = true;
						}
					}
					else if (text.Contains("[") && text.Contains(")"))
					{
						if (num2 <= num && num < num3)
						{
							IsValid = true;
						}
					}
					else if (text.Contains("[") && text.Contains("]") && num2 <= num && num <= num3)
					{
						IsValid = true;
					}
				}
			}
		}

		/// <summary>
		/// Wildcard match of the term's value against the first item of GetParameterInformation,
		/// anchored and case-insensitive: ' = ' passes on a match, ' != ' on a miss. Example:
		/// 'wall*' matches 'wall - ext', so ' = ' sets IsValid true and ' != ' sets it false. The
		/// pile head must exist because its condition is passed along.
		/// </summary>
		private static void EvalOperators_EqualNotEqual(string Category, Document _doc, ref LL_CompositeCondition ConditionsWithCompositeIndex, Parameter Parameters, ref LL_PrimeOperatorValues ValidValues, ref bool IsValid)
		{
			Logger.LogDebug("ConditionsOps.EvalOperators_EqualNotEqual");
			Regex regex = ZENRERO.Revit.Helpers.Utils.RegexProcessing.CreateRegexWithTimeout(
				"^" + 
				Regex.Escape(ValidValues.Value).Replace("\\*", ".*").Replace("\\?", ".") + "$", 
				RegexOptions.IgnoreCase);
				
			if (regex.IsMatch(ParameterCollector.GetParameterInformation(Parameters, _doc, Category, ConditionsWithCompositeIndex.condition).Item1.ToLower()))
			{
				if (ValidValues.Operator == " = ")
				{
					IsValid = true;
				}
				else if (ValidValues.Operator == " != ")
				{
					IsValid = false;
				}
			}
			else if (ValidValues.Operator == " = ")
			{
				IsValid = false;
			}
			else if (ValidValues.Operator == " != ")
			{
				IsValid = true;
			}
		}

		/// <summary>
		/// Same wildcard test against a plain string instead of a Parameter, returning the outcome.
		/// For any operator other than ' = ' and ' != ', the incoming IsValid is returned
		/// unchanged.
		/// </summary>
		private static bool EvalOperators_EqualNotEqualRaw(ref LL_PrimeOperatorValues ValidValues, string actualValue, bool IsValid)
		{
			Logger.LogDebug("ConditionsOps.EvalOperators_EqualNotEqualRaw");

			Regex regex = ZENRERO.Revit.Helpers.Utils.RegexProcessing.CreateRegexWithTimeout(
				"^" + 
				Regex.Escape(ValidValues.Value).Replace("\\*", ".*").Replace("\\?", ".") + "$", 
				RegexOptions.IgnoreCase);
				
			if (regex.IsMatch(actualValue))
			{
				if (ValidValues.Operator == " = ")
				{
					IsValid = true;
				}
				else if (ValidValues.Operator == " != ")
				{
					IsValid = false;
				}
			}
			else if (ValidValues.Operator == " = ")
			{
				IsValid = false;
			}
			else if (ValidValues.Operator == " != ")
			{
				IsValid = true;
			}

			return IsValid;
		}
	}
}
