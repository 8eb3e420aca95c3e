/*
 * Stores one rule as a parameter, operator and valid-value string triple, plus flags for whether
 * the condition holds and whether the rule has been processed.
 */
namespace ZENRERO.Revit.ScanningEngine;

/// <summary>
/// Determine whether operation fails the applied validity rule
/// </summary>
internal class ParamOperValValidity
{
	internal string Parameter = "";
	internal string Operator = "";
	internal string ValidValue = "";
	internal bool ConditionValid = false;
	internal bool ParamHasBeenProcessed = false;

	internal ParamOperValValidity (string Parameter, string Operator, string ValidValue, bool ConditionValid)
	{
		this.Parameter = Parameter;
		this.Operator = Operator;
		this.ValidValue = ValidValue;
		this.ConditionValid = ConditionValid;
		// Every new instance starts unprocessed, whatever the field initializer says.
		ParamHasBeenProcessed = false;
	}
}
