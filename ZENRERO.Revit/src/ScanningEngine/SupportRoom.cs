/*
 * Seven BoltOn implementations each turn a room-based pseudo parameter into a string for the
 * scanning engine. Each Execute compares Parameters.ParameterName, case-insensitively, with the
 * key that RoomSupport.roomAvailableKeys maps to one ScanType. On a match it resolves a room for
 * Elements.Element through RoomSupport and formats one room property; otherwise it returns an
 * empty string. Any exception is logged as a warning and also yields an empty string, so a caller
 * cannot tell a failure from a non-matching name.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ZENRERO.Revit.Business;
using static ZENRERO.Revit.Helpers.Utils;
using System.Linq;
using ZENRERO.Revit.Properties;

namespace ZENRERO.Revit.ScanningEngine;
/// <summary>
/// Handles four name keys checked in order, and the first match decides the lookup: the unified
/// room for anyRoomName, and the to, from or explicitly associated room for the other three.
/// </summary>
internal class SupportRoomName : BoltOn
{
    public string Execute(ref LL_Parameters Parameters, ref LL_PrimeKeep ToKeep, ref LL_PrimeDiscard ToDiscard, Document _doc, ref LL_CompositeCondition ConditionsWithCompositeIndex, ref LL_Elements Elements, ref bool ParameterFoundInInstanceParameters)
    {
        Logger.LogDebug("SupportRoomName.Execute");
        string result = "";

        try
        {
            // First throws InvalidOperationException when no key maps to the ScanType; the catch
            // below logs it and the later branches are not tried, so the method returns an empty
            // string.
            if (Parameters.ParameterName.ToLower() == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.anyRoomName).Key.ToLower())
            {
                // Elements.Element is passed by ref, so the RoomSupport call may replace the
                // element held in the list node.
                Room RoomElement = RoomSupport.GetUnifiedRoomForElement(ref Elements.Element, _doc);
                result = RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(RoomElement));
            }
            else if (Parameters.ParameterName.ToLower() == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.toRoomName).Key.ToLower())
            {
                Room RoomElement = RoomSupport.GetAssociatedToRoomForElement(ref Elements.Element, _doc);
                result = RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(RoomElement));
            }
            else if (Parameters.ParameterName.ToLower() == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.fromRoomName).Key.ToLower())
            {
                Room RoomElement = RoomSupport.GetAssociatedFromRoomForElement(ref Elements.Element, _doc);
                result = RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(RoomElement));
            }
            else if (Parameters.ParameterName.ToLower() == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.explicitRoomName).Key.ToLower())
            {
                Room RoomElement = RoomSupport.GetAssociatedRoomForElement(ref Elements.Element, _doc);
                result = RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(RoomElement));
            }
        }
        catch (System.Exception ex)
        {
            Logger.LogWarning(ex);
        }

        // Lowercasing here, unlike in SupportRoomNumber and SupportRoomUniqueId, means name
        // results must be compared against lowercase values; an empty result stays empty.
        return result.ToLower();
    }
}

/// <summary>
/// Same pattern as SupportRoomName with a single key: it reads the unified room for the element and
/// returns that room's abbreviation, lowercased.
/// </summary>
internal class SupportRoomAbbreviation : BoltOn
{
    public string Execute(ref LL_Parameters Parameters, ref LL_PrimeKeep ToKeep, ref LL_PrimeDiscard ToDiscard, Document _doc, ref LL_CompositeCondition ConditionsWithCompositeIndex, ref LL_Elements Elements, ref bool ParameterFoundInInstanceParameters)
    {
        Logger.LogDebug("SupportRoomAbbreviation.Execute");
        string result = "";

        try
        {
            if (Parameters.ParameterName.ToLower() == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomAbbreviation).Key.ToLower())
            {
                Room RoomElement = RoomSupport.GetUnifiedRoomForElement(ref Elements.Element, _doc);
                result = RoomSupport.revealNewlinesFriendly(RoomSupport.GetRoomAbbreviation(RoomElement));
            }
        }
        catch (System.Exception ex)
        {
            Logger.LogWarning(ex);
        }

        return result.ToLower();
    }
}

internal class SupportRoomNumber : BoltOn
{
    public string Execute(ref LL_Parameters Parameters, ref LL_PrimeKeep ToKeep, ref LL_PrimeDiscard ToDiscard, Document _doc, ref LL_CompositeCondition ConditionsWithCompositeIndex, ref LL_Elements Elements, ref bool ParameterFoundInInstanceParameters)
    {
        Logger.LogDebug("SupportRoomNumber.Execute");
        string result = "";

        try
        {
            if (Parameters.ParameterName.ToLower() == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomNumber).Key.ToLower())
            {
                Room RoomElement = RoomSupport.GetUnifiedRoomForElement(ref Elements.Element, _doc);
                // The number is not lowercased. If the resolved room is null, reading Number
                // throws, the catch logs it and the result stays empty.
                result = RoomSupport.revealNewlinesFriendly(RoomElement.Number);
            }
        }
        catch (System.Exception ex)
        {
            Logger.LogWarning(ex);
        }

        return result;
    }
}

internal class SupportRoomArea : BoltOn
{
    public string Execute(ref LL_Parameters Parameters, ref LL_PrimeKeep ToKeep, ref LL_PrimeDiscard ToDiscard, Document _doc, ref LL_CompositeCondition ConditionsWithCompositeIndex, ref LL_Elements Elements, ref bool ParameterFoundInInstanceParameters)
    {
        Logger.LogDebug("SupportRoomArea.Execute");
        string result = "";

        try
        {
            if (Parameters.ParameterName.ToLower() == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomArea).Key.ToLower())
            {
                Room RoomElement = RoomSupport.GetUnifiedRoomForElement(ref Elements.Element, _doc);
                // Math.Round uses the GlobalRoundingValue setting as the digit count and rounds
                // midpoints to even. For example, Area 12.3456 with a setting of 2 gives 12.35,
                // which ToString then formats in the current culture. A setting outside 0 to 15
                // makes Round throw, and the catch turns that into an empty string.
                result = System.Math.Round(RoomElement.Area, Properties.Settings.Default.GlobalRoundingValue).ToString();
            }
        }
        catch (System.Exception ex)
        {
            Logger.LogWarning(ex);
        }

        return result;
    }
}

internal class SupportRoomPerimeter : BoltOn
{
    public string Execute(ref LL_Parameters Parameters, ref LL_PrimeKeep ToKeep, ref LL_PrimeDiscard ToDiscard, Document _doc, ref LL_CompositeCondition ConditionsWithCompositeIndex, ref LL_Elements Elements, ref bool ParameterFoundInInstanceParameters)
    {
        Logger.LogDebug("SupportRoomPerimeter.Execute");
        string result = "";

        try
        {
            if (Parameters.ParameterName.ToLower() == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomPerimeter).Key.ToLower())
            {
                Room RoomElement = RoomSupport.GetUnifiedRoomForElement(ref Elements.Element, _doc);
                // Perimeter gets the same rounding, formatting and failure handling as
                // SupportRoomArea.
                result = System.Math.Round(RoomElement.Perimeter, Properties.Settings.Default.GlobalRoundingValue).ToString();
            }
        }
        catch (System.Exception ex)
        {
            Logger.LogWarning(ex);
        }

        return result;
    }
}

internal class SupportRoomUniqueId : BoltOn
{
    public string Execute(ref LL_Parameters Parameters, ref LL_PrimeKeep ToKeep, ref LL_PrimeDiscard ToDiscard, Document _doc, ref LL_CompositeCondition ConditionsWithCompositeIndex, ref LL_Elements Elements, ref bool ParameterFoundInInstanceParameters)
    {
        Logger.LogDebug("SupportRoomUniqueId.Execute");
        string result = "";

        try
        {
            if (Parameters.ParameterName.ToLower() == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomUniqueId).Key.ToLower())
            {
                Room RoomElement = RoomSupport.GetUnifiedRoomForElement(ref Elements.Element, _doc);
                // The unique id passes through revealNewlinesFriendly but, unlike the name
                // results, is not lowercased.
                result = RoomSupport.revealNewlinesFriendly(RoomElement.UniqueId);
            }
        }
        catch (System.Exception ex)
        {
            Logger.LogWarning(ex);
        }

        return result;
    }
}

internal class SupportRoomVolume : BoltOn
{
    public string Execute(ref LL_Parameters Parameters, ref LL_PrimeKeep ToKeep, ref LL_PrimeDiscard ToDiscard, Document _doc, ref LL_CompositeCondition ConditionsWithCompositeIndex, ref LL_Elements Elements, ref bool ParameterFoundInInstanceParameters)
    {
        Logger.LogDebug("SupportRoomVolume.Execute");
        string result = "";

        try
        {
            if (Parameters.ParameterName.ToLower() == RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomVolume).Key.ToLower())
            {
                Room RoomElement = RoomSupport.GetUnifiedRoomForElement(ref Elements.Element, _doc);
                // Volume is rounded with the same GlobalRoundingValue and formatted with the
                // current culture, as for area and perimeter.
                result = System.Math.Round(RoomElement.Volume, Properties.Settings.Default.GlobalRoundingValue).ToString();
            }
        }
        catch (System.Exception ex)
        {
            Logger.LogWarning(ex);
        }

        return result;
    }
}
