/*
 * Maps parameter names to aliases for each component in the ParameterAlias table, all through SQL
 * strings run by EasyData. It offers lookup by component Id or name and by component and
 * parameter, as well as insert, update and delete. Text values are escaped with the local
 * ReplaceSingleQuote before they are quoted. Failures are logged as warnings and reported as an
 * empty DataTable or 0.
 */
using System;
using ZENRERO.Revit.DataAccess.Tools;
using static ZENRERO.Revit.Helpers.Utils;
using System.Data;

#nullable disable
namespace ZENRERO.Revit.DataAccess;

public static class ParameterAliasManager
{
  public static DataTable GetAll()
  {
    Logger.LogDebug(nameof (ParameterAliasManager)+"."+nameof(GetAll));
    try
    {
      return EasyData.FillTable("SELECT * FROM ParameterAlias");
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
            return new DataTable();
    }
  }

  public static DataTable GetParameterAliasesByComponentID(int compId)
  {
    Logger.LogDebug(nameof (ParameterAliasManager)+"."+nameof(GetParameterAliasesByComponentID));
    try
    {
      string SQL = "SELECT * FROM ParameterAlias WHERE Components_Id = " + compId.ToString();
      return EasyData.FillTable(SQL);
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
            return new DataTable();
    }
  }

  public static DataTable GetParameterAliasesByComponentName(string compName)
  {
    Logger.LogDebug(nameof (ParameterAliasManager)+"."+nameof(GetParameterAliasesByComponentName));
    try
    {
      // The component name is first resolved to its Id through ComponentsManager, and the rest
      // matches GetParameterAliasesByComponentID; whatever Id comes back is used as is.
      int compId = ZENRERO.Revit.DataAccess.ComponentsManager.GetComponentId(compName);
      string SQL = "SELECT * FROM ParameterAlias WHERE Components_Id = " + compId.ToString();
      return EasyData.FillTable(SQL);
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
            return new DataTable();
    }
  }

  public static int GetAliasIDByCompAndType(int comp, string parameter)
  {
    Logger.LogDebug(nameof (ParameterAliasManager)+"."+nameof(GetAliasIDByCompAndType));
    try
    {
      // Rows are matched on both component Id and parameter name, and the result is read through
      // FillInteger.
      string SQL = "SELECT * FROM ParameterAlias WHERE Components_Id = " + comp.ToString() + " AND ParameterAlias_Parameter = '" + ReplaceSingleQuote(parameter) + "'";
      return EasyData.FillInteger(SQL);
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
            return 0;
    }
  }

  public static int InsertAlias(int compId, string parameter, string alias)
  {
    Logger.LogDebug(nameof (ParameterAliasManager)+"."+nameof(InsertAlias));
    try
    {
      parameter = ReplaceSingleQuote(parameter);
      alias = ReplaceSingleQuote(alias);
      // Only the parameter and alias texts are escaped; compId is an int, so its text holds only
      // digits even though it is written inside quotes.
      string SQL = "INSERT INTO ParameterAlias (Components_Id, ParameterAlias_Parameter, ParameterAlias_Alias) VALUES ('" + compId.ToString() + "', '" + parameter + "', '" + alias + "')";
      return EasyData.Insert(SQL);
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
            return 0;
    }
  }

  public static int UpdateAlias(int id, string parameter, string alias)
  {
    Logger.LogDebug(nameof (ParameterAliasManager)+"."+nameof(UpdateAlias));
    try
    {
      parameter = ReplaceSingleQuote(parameter);
      alias = ReplaceSingleQuote(alias);
      // Components_Id is left unchanged; only the parameter name and alias of the row with this
      // ParameterAlias_Id are rewritten.
      string SQL = "UPDATE ParameterAlias SET ParameterAlias_Parameter = '" + parameter + "', ParameterAlias_Alias = '" + alias + "' WHERE ParameterAlias_Id = " + id.ToString();
      return EasyData.Update(SQL);
    }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
            return 0;
    }
  }

  public static int DeleteAlias(int id)
  {
    Logger.LogDebug(nameof (ParameterAliasManager)+"."+nameof(DeleteAlias));
    try
    {
            return EasyData.Delete("DELETE FROM ParameterAlias WHERE ParameterAlias_Id = " + id.ToString());
        }
    catch (Exception ex)
    {
            Logger.LogWarning(ex);
            return 0;
        }
  }

  /// <summary>
  /// Uses the same doubling as LevelAliasManager: each apostrophe becomes two, and a null value
  /// ends in a caught exception and an empty string.
  /// </summary>
  private static string ReplaceSingleQuote(string value)
  {
    Logger.LogDebug(nameof (ParameterAliasManager)+"."+nameof(ReplaceSingleQuote));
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
