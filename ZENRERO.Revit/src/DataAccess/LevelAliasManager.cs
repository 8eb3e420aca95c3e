/*
 * Lists, inserts, updates and deletes rows of the LevelAlias table, each holding a level name and
 * its alias, through SQL text run by EasyData. Text values go through ReplaceSingleQuote before
 * they are quoted in SQL. Every public method logs failures as warnings and returns an empty table
 * or 0.
 */
using System;
using ZENRERO.Revit.DataAccess.Tools;
using static ZENRERO.Revit.Helpers.Utils;
using System.Data;

#nullable disable
namespace ZENRERO.Revit.DataAccess;

public static class LevelAliasManager
{
  public static DataTable GetAll()
  {
    Logger.LogDebug(nameof (LevelAliasManager)+"."+nameof(GetAll));
    try
    {
      return EasyData.FillTable("SELECT * FROM LevelAlias");
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
            return new DataTable();
    }
  }

  public static int InsertAlias(string name, string alias)
  {
    Logger.LogDebug(nameof (LevelAliasManager)+"."+nameof(InsertAlias));
    try
    {
      name = ReplaceSingleQuote(name);
      alias = ReplaceSingleQuote(alias);
      // The appended SQLite last_insert_rowid() query makes the new LevelAlias_Id available to
      // InsertPrimaryReturn.
      string SQL = "INSERT INTO LevelAlias (Name, Alias) VALUES ('" + name + "', '" + alias + "');SELECT last_insert_rowid()";
      return EasyData.InsertPrimaryReturn(SQL);
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
            return 0;
    }
  }

  public static int DeleteAlias(int id)
  {
    Logger.LogDebug(nameof (LevelAliasManager)+"."+nameof(DeleteAlias));
    try
    {
            return EasyData.Delete("DELETE FROM LevelAlias WHERE LevelAlias_Id = " + id.ToString());
        }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
            return 0;
        }
  }

  public static int UpdateAlias(int id, string name, string alias)
  {
    Logger.LogDebug(nameof (LevelAliasManager)+"."+nameof(UpdateAlias));
    try
    {
      name = ReplaceSingleQuote(name);
      alias = ReplaceSingleQuote(alias);
      string SQL = "UPDATE LevelAlias SET Name = '" + name + "', Alias = '" + alias + "' WHERE LevelAlias_Id = " + id.ToString();
      return EasyData.Update(SQL);
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
            return 0;
    }
  }

  /// <summary>
  /// Doubles each apostrophe, so Level's becomes Level''s. A null value makes Replace throw; the
  /// exception is caught and turned into an empty string, so a null name or alias is stored as an
  /// empty string.
  /// </summary>
  private static string ReplaceSingleQuote(string value)
  {
    Logger.LogDebug(nameof (LevelAliasManager)+"."+nameof(ReplaceSingleQuote));
    try
    {
      return value.Replace("'", "''");
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
            return string.Empty;
    }
  }
}
