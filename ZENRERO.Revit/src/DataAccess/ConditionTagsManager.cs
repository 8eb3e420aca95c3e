/*
 * Reads and writes rows of the ConditionTags table by building SQL text and passing it to
 * EasyData, and logs each call at debug level. Every method catches any exception, logs it as a
 * warning and returns an empty DataTable or 0 instead of throwing, so callers see a failure only
 * as an empty result or zero. Deleting a tag first removes its rows through
 * ConditionTagParamsManager and then removes the tag itself.
 */
using System;
using ZENRERO.Revit.DataAccess.Tools;
using static ZENRERO.Revit.Helpers.Utils;
using System.Data;

#nullable disable
namespace ZENRERO.Revit.DataAccess;

  internal class ConditionTagsManager
  {
    public static DataTable GetAll()
    {
      Logger.LogDebug(nameof (ConditionTagsManager)+"."+nameof(GetAll));
      try
      {
        return EasyData.FillTable("SELECT * FROM ConditionTags");
      }
      catch (Exception ex)
      {
            Logger.LogWarning(ex);
            return new DataTable();
      }
    }

    public static DataTable GetTagById(int Id)
    {
      Logger.LogDebug(nameof (ConditionTagsManager)+"."+nameof(GetTagById));
      try
      {
        // Id is an int, so it is appended as plain digits without quotes.
        string SQL = "SELECT * FROM ConditionTags WHERE ConditionTags_Id = " + Id.ToString();
        return EasyData.FillTable(SQL);
      }
      catch (Exception ex)
      {
            Logger.LogWarning(ex);
            return new DataTable();
      }
    }

    public static DataTable GetTagByName(string Tag)
    {
      Logger.LogDebug(nameof (ConditionTagsManager)+"."+nameof(GetTagByName));
      try
      {
        // The name is passed through ReplaceApos before it is wrapped in single quotes in the
        // WHERE clause.
        string SQL = "SELECT * FROM ConditionTags Where ConditionTags_Tag = '" + ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(Tag) + "'";
        return EasyData.FillTable(SQL);
      }
      catch (Exception ex)
      {
            Logger.LogWarning(ex);
            return new DataTable();
      }
    }

    public static int InsertTag(string Tag, string Format)
    {
      Logger.LogDebug(nameof (ConditionTagsManager)+"."+nameof(InsertTag));
      try
      {
        string SQL = "INSERT INTO ConditionTags (ConditionTags_Tag, ConditionTags_Format) VALUES ('" + ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(Tag) + "', '" + ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(Format) + "')";
        return EasyData.Insert(SQL);
      }
      catch (Exception ex)
      {
            Logger.LogWarning(ex);
            return 0;
      }
    }

    public static int UpdateTag(int Id, string Tag, string Format)
    {
      Logger.LogDebug(nameof (ConditionTagsManager)+"."+nameof(UpdateTag));
      try
      {
        string SQL = "UPDATE ConditionTags SET ConditionTags_Tag = '" + ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(Tag) + "', ConditionTags_Format = '" + ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(Format) + "' WHERE ConditionTags_Id = " + Id.ToString();
        return EasyData.Update(SQL);
      }
      catch (Exception ex)
      {
            Logger.LogWarning(ex);
            return 0;
      }
    }

    public static int DeleteTag(int Id)
    {
      Logger.LogDebug(nameof (ConditionTagsManager)+"."+nameof(DeleteTag));
      try
      {
        // Parameter rows that reference this tag are deleted one by one first; if any of those
        // calls throws, the catch returns 0 and the tag row itself is not deleted.
        foreach (DataRow row in ConditionTagParamsManager.GetTagParamsByTagId(Id).Rows)
        {
          ConditionTagParamsManager.DeleteTagParam(Convert.ToInt32(row["ConditionTagParams_Id"]));
        }
        return EasyData.Delete("DELETE FROM ConditionTags WHERE ConditionTags_Id = " + Id.ToString());
      }
      catch (Exception ex)
      {
            Logger.LogWarning(ex);
            return 0;
      }
    }
  }
