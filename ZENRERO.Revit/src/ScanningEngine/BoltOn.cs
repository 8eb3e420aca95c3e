using Autodesk.Revit.DB;
using ZENRERO.Revit.Business;

namespace ZENRERO.Revit.ScanningEngine;
/// <summary>
/// A bolt-on value source for a condition parameter that is not a plain element parameter (the
/// room values in SupportRoom.cs). Execute returns the value to compare, or "".
/// </summary>
internal interface BoltOn
{
    string Execute(ref LL_Parameters Parameters, ref LL_PrimeKeep ToKeep, ref LL_PrimeDiscard ToDiscard, Document _doc, ref LL_CompositeCondition ConditionsWithCompositeIndex, ref LL_Elements Elements, ref bool ParameterFoundInInstanceParameters);
}
