/*
 * Loads and changes conditions, which are stored in the Conditions table and joined to Components,
 * by composing SQL strings for EasyData. The read methods return DataTables ordered by sort order
 * or by component type and Id. GetActiveConditions_LL turns such a table into a linked list of
 * Condition objects for one component type. It keeps only conditions whose groups appear in a
 * given group list, and it flags conditions that have a Report Gross Area scanning option in
 * App.thisApp.dtScanningOptions. The deletes also clear the ConditionsToConditionGroups and
 * ConditionsToScanningOptions link tables. Every method catches exceptions, logs a warning and
 * returns an empty or partial result, or 0.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using ZENRERO.Revit.DataAccess.Tools;
using ZENRERO.Revit.Business;
using static ZENRERO.Revit.Helpers.Utils;

#nullable disable
namespace ZENRERO.Revit.DataAccess;

internal class ConditionsManager
{
  internal static DataTable GetCondition(int Conditions_Id)
  {
    Logger.LogDebug(nameof (ConditionsManager)+"."+nameof(GetCondition));
    // Created before the try so that a failed query still returns an empty table rather than null.
    DataTable dataTable = new DataTable();
    try
    {
      string SQL = "SELECT * FROM Conditions INNER JOIN Components ON Conditions.Components_Id = Components.Components_Id WHERE Conditions_Id=" + Conditions_Id.ToString() + " ORDER BY Conditions.Conditions_SortOrder";
      dataTable = EasyData.FillTable(SQL);
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
    }
    return dataTable;
  }

  internal static int GetConditionId(string Conditions_Name)
  {
    Logger.LogDebug(nameof (ConditionsManager)+"."+nameof(GetConditionId));
    try
    {
            // Apostrophes in the name are doubled; a null name becomes an empty string when
            // concatenated, so it matches a condition whose name is empty.
            string SQL = "SELECT Conditions_Id FROM Conditions WHERE Conditions_Name = '" + Conditions_Name?.Replace("'", "''") + "'";
            return EasyData.FillInteger(SQL);
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
            return 0;
    }
  }

  internal static DataTable GetConditions()
  {
    Logger.LogDebug(nameof (ConditionsManager)+"."+nameof(GetConditions));
    DataTable dataTable = new DataTable();
    try
    {
      string SQL = "SELECT * FROM Conditions INNER JOIN Components ON Conditions.Components_Id = Components.Components_Id ORDER BY Conditions.Conditions_SortOrder";
      dataTable = EasyData.FillTable(SQL);
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
    }
    return dataTable;
  }

  internal static DataTable GetConditions(string typeName)
  {
    Logger.LogDebug(nameof (ConditionsManager)+"."+nameof(GetConditions));
    DataTable dataTable = new DataTable();
    try
    {
      // Only conditions whose component type equals typeName are kept; the same quote doubling and
      // null-to-empty behaviour apply as in GetConditionId.
      string SQL = "SELECT * FROM Conditions INNER JOIN Components ON Conditions.Components_Id = Components.Components_Id WHERE Components.Components_Type='" + typeName?.Replace("'", "''") + "' ORDER BY Conditions.Conditions_SortOrder";
      dataTable = EasyData.FillTable(SQL);
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
    }
    return dataTable;
  }

  internal static DataTable GetConditions(int Components_Id)
  {
    Logger.LogDebug(nameof (ConditionsManager)+"."+nameof(GetConditions));
    DataTable dataTable = new DataTable();
    try
    {
      string str = "SELECT * FROM Conditions INNER JOIN Components ON Conditions.Components_Id = Components.Components_Id ";
      string SQL = (str + " WHERE Components.Components_Id=" + Components_Id.ToString() + " ORDER BY Conditions.Conditions_SortOrder");
      dataTable = EasyData.FillTable(SQL);
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
    }
    return dataTable;
  }

  internal static DataTable GetConditions(List<string> categories_to_collect)
  {
    Logger.LogDebug(nameof (ConditionsManager)+"."+nameof(GetConditions));

    DataTable conditionsTable = new DataTable();
    try
    {
      // The fixed leading literal guarantees that the IN list has at least one item and ends in ",
      // ". An empty category list therefore still yields valid SQL, and the comma search below
      // always finds a match.
      string inStatement = "(" + "'PIIKDHOIOIOWEKLJ', ";

      foreach (string category in categories_to_collect)
      {
        inStatement += "'" + category?.Replace("'", "''") + "', ";
      }
      if (inStatement.Contains(","))
      {
        // Cuts off the trailing comma and space after the last item. Example: categories Walls and
        // Floors give "('…', 'Walls', 'Floors', ", which becomes "('…', 'Walls', 'Floors'" before
        // the closing parenthesis is added.
        inStatement = inStatement.Substring(0, inStatement.LastIndexOf(','));
      }
      inStatement += ")";

      // Unlike the other queries, this one returns only Conditions_Id and Components_Type,
      // restricted to active conditions (Conditions_Active = '1') and ordered by type, then Id.
      conditionsTable = EasyData.FillTable("SELECT Conditions_Id, Components.Components_Type FROM Conditions INNER JOIN Components ON Conditions.Components_Id = Components.Components_Id WHERE Components.Components_Type IN " + inStatement + " AND Conditions.Conditions_Active = '1' ORDER BY Components.Components_Type, Conditions_Id;");
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
    }
    return conditionsTable;
  }

  internal static DataTable GetActiveConditions()
  {
    Logger.LogDebug(nameof (ConditionsManager)+"."+nameof(GetActiveConditions));
    try
    {
      string SQL = "SELECT * FROM Conditions INNER JOIN Components ON Conditions.Components_Id = Components.Components_Id WHERE Conditions.Conditions_Active = '1' ORDER BY Components.Components_Type, Conditions_Id;";
      return EasyData.FillTable(SQL);
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
            return new DataTable();
    }
  }

  /// <summary>
  /// Builds a singly linked list of Condition nodes for one component type from dtConditions. Rows
  /// are taken in ascending Conditions_Id order, but each new node is prepended, so the returned
  /// head holds the highest Id and the list runs in descending order. Returns null when no row
  /// matches or nothing passes the group filter; after an exception, the nodes built so far are
  /// returned.
  /// </summary>
  internal static LL_Conditions GetActiveConditions_LL(
    string type,
    DataTable dtConditions,
    List<ConditionGroup> conditionGroups = null)
  {
    Logger.LogDebug(nameof (ConditionsManager)+"."+nameof(GetActiveConditions_LL));
    LL_Conditions ConditionsHead = null;
    try
    {
      foreach (DataRow dataRow in dtConditions.AsEnumerable().Where<DataRow>(dr => Convert.ToString(dr["Components_Type"]) == type).OrderBy<DataRow, int>(dr => Convert.ToInt32(dr["Conditions_Id"])))
      {
        ObservableCollection<ConditionGroup> assignedGroups = new ObservableCollection<ConditionGroup>(ConditionGroupsManager.GetAssignedConditionGroupsByConditionId(Convert.ToInt32(dataRow["Conditions_Id"])));
        // A condition with no assigned groups gets one parameterless ConditionGroup, so it can
        // still be matched against the filter list by Id.
        if (assignedGroups.Count == 0)
        {
          assignedGroups.Add(new ConditionGroup());
        }
        // When no filter list is passed, it is loaded once, on the first matching row, from every
        // stored group plus a parameterless ConditionGroup, and is then reused for the remaining
        // rows.
        if (conditionGroups == null)
        {
          conditionGroups = new List<ConditionGroup>();
          foreach (DataRow groupRow in ConditionGroupsManager.GetAll().Rows)
          {
            conditionGroups.Add(new ConditionGroup(groupRow));
          }
          conditionGroups.Add(new ConditionGroup());
        }
        // A node is added for each assigned group whose Id occurs in conditionGroups. A condition
        // in two such groups therefore appears twice in the list, each time as a new Condition
        // built from the same row.
        foreach (ConditionGroup cg in assignedGroups)
        {
          if (conditionGroups.Where<ConditionGroup>(tmpCG => tmpCG.Id == cg.Id).Count<ConditionGroup>() > 0)
          {
            if (ConditionsHead != null)
            {
              // The new node links to the current head and then becomes the head.
              LL_Conditions NewConditionsHead = new LL_Conditions(new ZENRERO.Revit.Business.Condition(dataRow))
              {
                link = ConditionsHead
              };
              ConditionsHead = NewConditionsHead;
              // UseGrossArea is set when the shared scanning-options table has a row with this
              // condition's Id and the name Report Gross Area.
              if (App.thisApp.dtScanningOptions.AsEnumerable().Where<DataRow>(drScan => Convert.ToInt32(drScan["Conditions_Id"]) == NewConditionsHead.condition.Id && drScan["ScanningOptions_Name"].ToString() == "Report Gross Area").ToList<DataRow>().Count > 0)
              {
                NewConditionsHead.condition.UseGrossArea = true;
              }
            }
            else
            {
              // The first node added is created without setting link and ends up as the last node
              // of the list.
              ConditionsHead = new LL_Conditions(new ZENRERO.Revit.Business.Condition(dataRow));
              if (App.thisApp.dtScanningOptions.AsEnumerable().Where<DataRow>(drScan => Convert.ToInt32(drScan["Conditions_Id"]) == ConditionsHead.condition.Id && drScan["ScanningOptions_Name"].ToString() == "Report Gross Area").ToList<DataRow>().Count > 0)
              {
                ConditionsHead.condition.UseGrossArea = true;
              }
            }
          }
        }
      }
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
    }
    return ConditionsHead;
  }

  internal static DataTable GetConditionParameters()
  {
    Logger.LogDebug(nameof (ConditionsManager)+"."+nameof(GetConditionParameters));
    try
    {
      string SQL = "SELECT * FROM ConditionParameters ORDER BY ConditionParameters_Name";
      return EasyData.FillTable(SQL);
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
            return new DataTable();
    }
  }

  internal static int InsertCondition(
    int Components_Id,
    int Conditions_Active,
    string Conditions_Value,
    string Conditions_Name,
    string Conditions_Desc,
    int Conditions_DescSrc,
    string Conditions_Qty,
    string Conditions_Unit,
    int Conditions_Round,
    string Conditions_ParameterName,
    string Conditions_ParameterValue,
    int Conditions_SortOrder)
  {
    Logger.LogDebug(nameof (ConditionsManager)+"."+nameof(InsertCondition));
    // Each text value is passed through ReplaceApos before it is placed between single quotes in
    // the statement; integer values are appended as digits.
    Conditions_Value = ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(Conditions_Value);
    Conditions_Name = ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(Conditions_Name);
    Conditions_Desc = ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(Conditions_Desc);
    Conditions_Qty = ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(Conditions_Qty);
    Conditions_Unit = ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(Conditions_Unit);
    Conditions_ParameterName = ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(Conditions_ParameterName);
    Conditions_ParameterValue = ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(Conditions_ParameterValue);
    try
    {
            // The SQLite last_insert_rowid() query appended after the INSERT yields the new row's
            // Id, which is read through InsertPrimaryReturn; on failure, 0 is returned.
            string SQL = "INSERT INTO Conditions (Components_Id, Conditions_Active, Conditions_Value, Conditions_Name, Conditions_Desc, Conditions_DescSrc, Conditions_Qty, Conditions_Unit, Conditions_Round, Conditions_ParameterName, Conditions_ParameterValue, Conditions_SortOrder) VALUES (" + Components_Id.ToString() + ", " + Conditions_Active.ToString() + ", '" + Conditions_Value + "', '" + Conditions_Name + "', '" + Conditions_Desc + "', " + Conditions_DescSrc.ToString() + ", '" + Conditions_Qty + "', '" + Conditions_Unit + "', " + Conditions_Round.ToString() + ", '" + Conditions_ParameterName + "', '" + Conditions_ParameterValue + "', " + Conditions_SortOrder.ToString() + ");SELECT last_insert_rowid()";
        return EasyData.InsertPrimaryReturn(SQL);
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
            return 0;
    }
  }

  internal static int UpdateCondition(
    int Conditions_Id,
    int Components_Id,
    int Conditions_Active,
    string Conditions_Value,
    string Conditions_Name,
    string Conditions_Desc,
    int Conditions_DescSrc,
    string Conditions_Qty,
    string Conditions_Unit,
    int Conditions_Round,
    string Conditions_ParameterName,
    string Conditions_ParameterValue,
    int Conditions_SortOrder)
  {
    Logger.LogDebug(nameof (ConditionsManager)+"."+nameof(UpdateCondition));
    try
    {
      // Every column except Conditions_Id is overwritten, so callers must pass the full current
      // values, not only the changed ones.
      string SQL = "UPDATE Conditions SET Components_Id = " + Components_Id.ToString() + ", Conditions_Active = " + Conditions_Active.ToString() + ", Conditions_Value = '" + ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(Conditions_Value) + "', Conditions_Name = '" + ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(Conditions_Name) + "', Conditions_Desc = '" + ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(Conditions_Desc) + "', Conditions_DescSrc = " + Conditions_DescSrc.ToString() + ", Conditions_Qty = '" + ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(Conditions_Qty) + "', Conditions_Unit = '" + ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(Conditions_Unit) + "', Conditions_Round = " + Conditions_Round.ToString() + ", Conditions_ParameterName = '" + ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(Conditions_ParameterName) + "', Conditions_ParameterValue = '" + ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(Conditions_ParameterValue) + "', Conditions_SortOrder = " + Conditions_SortOrder.ToString() + " WHERE Conditions_Id = " + Conditions_Id.ToString();
      return EasyData.Update(SQL);
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
            return 0;
    }
  }

  /// <summary>
  /// Deletes the condition and then its group and scanning-option links. Returns the number of
  /// condition rows deleted.
  /// </summary>
  internal static int DeleteCondition(int Conditions_Id)
  {
    Logger.LogDebug(nameof (ConditionsManager)+"."+nameof(DeleteCondition));
    try
    {
      string SQL = "DELETE FROM Conditions WHERE Conditions_Id = " + Conditions_Id.ToString();
      // The Conditions row is removed first and its count is kept as the return value. If a later
      // link-table delete throws, the condition is already gone and 0 is returned.
      int count = EasyData.Delete(SQL);
      SQL = "DELETE FROM ConditionsToConditionGroups WHERE Conditions_Id = " + Conditions_Id.ToString();
      EasyData.Delete(SQL);
      SQL = "DELETE FROM ConditionsToScanningOptions WHERE Conditions_Id = " + Conditions_Id.ToString();
      EasyData.Delete(SQL);
      return count;
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
            return 0;
    }
  }

  internal static int DeleteConditions(List<ZENRERO.Revit.Business.Condition> Conditions)
  {
    Logger.LogDebug(nameof (ConditionsManager)+"."+nameof(DeleteConditions));
    try
    {
      if (Conditions.Count < 1)
        return 0;
      // Builds an IN list from the condition Ids; for Ids 3 and 7 it becomes "(3, 7)". The early
      // return above keeps the list from being "()".
      string conds = "(";
      int counter = 1;
      foreach (ZENRERO.Revit.Business.Condition condition in Conditions)
      {
        if (counter > 1)
          conds += ", ";
        conds += condition.Id.ToString();
        ++counter;
      }
      conds += ")";
      string SQL = "DELETE FROM Conditions WHERE Conditions_Id IN " + conds;
      EasyData.Delete(SQL);
      SQL = "DELETE FROM ConditionsToScanningOptions WHERE Conditions_Id IN " + conds;
      // The value returned is the number of ConditionsToScanningOptions rows deleted, not the
      // number of conditions.
      return EasyData.Delete(SQL);
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
            return 0;
    }
  }

  internal static int DeleteAll()
  {
    Logger.LogDebug(nameof (ConditionsManager)+"."+nameof(DeleteAll));
    try
    {
      // Both link tables are emptied before Conditions, and the returned count comes from the
      // Conditions delete only.
      EasyData.Delete("DELETE FROM ConditionsToConditionGroups");
      EasyData.Delete("DELETE FROM ConditionsToScanningOptions");
      return EasyData.Delete("DELETE FROM Conditions");
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
            return 0;
    }
  }
}
