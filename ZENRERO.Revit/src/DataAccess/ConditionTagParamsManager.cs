/*
 * Reads and writes rows of the ConditionTagParams table by building SQL text and passing it to
 * EasyData's fill, insert, update and delete helpers. Each row points at its tag through
 * ConditionTags_Id. ConditionTagsManager.DeleteTag reads a tag's rows with GetTagParamsByTagId and
 * removes each one with DeleteTagParam before it deletes the tag. The methods keep no state
 * between calls.
 */
using System;
using ZENRERO.Revit.DataAccess.Tools;
using static ZENRERO.Revit.Helpers.Utils;
using System.Data;

#nullable disable
namespace ZENRERO.Revit.DataAccess;

  /// <summary>
  /// Data access for the ordered parameter entries that belong to a condition tag. Errors are
  /// logged and return an empty table or 0.
  /// </summary>
  internal class ConditionTagParamsManager
  {
    public static DataTable GetAll()
    {
      Logger.LogDebug(nameof (ConditionTagParamsManager)+"."+nameof(GetAll));
      try
      {
        return EasyData.FillTable("SELECT * FROM ConditionTagParams");
      }
      catch (Exception ex)
      {
            Logger.LogWarning(ex);
            // The new table has no columns or rows, so a caller looping over Rows does nothing.
            return new DataTable();
      }
    }

    public static DataTable GetTagParamsByTagId(int ConditionTags_Id)
    {
      Logger.LogDebug(nameof (ConditionTagParamsManager)+"."+nameof(GetTagParamsByTagId));
      try
      {
        // The id is an int, so appending its text cannot break the quoting. An id with no rows
        // gives an empty table, not an error.
        string SQL = "SELECT * FROM ConditionTagParams WHERE ConditionTags_Id = " + ConditionTags_Id.ToString();
        return EasyData.FillTable(SQL);
      }
      catch (Exception ex)
      {
            Logger.LogWarning(ex);
            return new DataTable();
      }
    }

    /// <summary>
    /// Param is apostrophe-escaped. Order is stored as given and is not renumbered, so duplicate
    /// orders are possible. The return value is whatever EasyData.Insert gives.
    /// </summary>
    public static int InsertTagParam(int ConditionTag_Id, string Param, int Order)
    {
      Logger.LogDebug(nameof (ConditionTagParamsManager)+"."+nameof(InsertTagParam));
      try
      {
        string SQL = "INSERT INTO ConditionTagParams (ConditionTags_Id, ConditionTagParams_Param, ConditionTagParams_Order) VALUES (" + ConditionTag_Id.ToString() + ", '" + ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(Param) + "', " + Order.ToString() + ")";
        return EasyData.Insert(SQL);
      }
      catch (Exception ex)
      {
            Logger.LogWarning(ex);
            return 0;
      }
    }

    public static int UpdateTagParam(int Id, int ConditionTags_Id, string Param, int Order)
    {
      Logger.LogDebug(nameof (ConditionTagParamsManager)+"."+nameof(UpdateTagParam));
      try
      {
        // Every column is rewritten, so passing another ConditionTags_Id moves the entry to that
        // tag. An Id that matches no row changes nothing.
        string SQL = "UPDATE ConditionTagParams SET ConditionTags_Id = " + ConditionTags_Id.ToString() + ", ConditionTagParams_Param = '" + ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(Param) + "', ConditionTagParams_Order = " + Order.ToString() + " WHERE ConditionTagParams_Id = " + Id.ToString();
        return EasyData.Update(SQL);
      }
      catch (Exception ex)
      {
            Logger.LogWarning(ex);
            return 0;
      }
    }

    public static int DeleteTagParam(int Id)
    {
      Logger.LogDebug(nameof (ConditionTagParamsManager)+"."+nameof(DeleteTagParam));
      try
      {
        // Only the entry with this primary key is removed. The tag and its other entries stay.
        return EasyData.Delete("DELETE FROM ConditionTagParams WHERE ConditionTagParams_Id = " + Id.ToString());
      }
      catch (Exception ex)
      {
            Logger.LogWarning(ex);
            return 0;
      }
    }
  }
