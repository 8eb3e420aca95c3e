/*
 * Runs SQL against a SQLite file whose path comes from the SQLiteDbDirectory setting, with one
 * helper per kind of result: a table, a string, an integer, a new key, a row count or a schema
 * check. Every helper first calls DatabaseExists, which rebuilds the shared StrConnection and
 * tests that the file exists; if it does not, the helper returns its empty result. Each call then
 * opens its own connection, runs one command and closes it in finally. Exceptions are logged as
 * warnings and become a default value, such as 0, false, an empty string or an empty table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.Sqlite;
using System.IO;

namespace ZENRERO.Revit.DataAccess.Tools
{
    internal static class EasyData
    {
        //connection string
        internal static String StrConnection;

        static EasyData()
        {
            // The connection string is built when the type is first used and rebuilt by
            // DatabaseExists from the current SQLiteDbDirectory setting before each access.
            StrConnection = "Data Source=" + ZENRERO.Revit.Properties.Settings.Default.SQLiteDbDirectory;
        }

        /// <summary>
        /// Returns false when the file is missing or when opening a connection throws; a file that
        /// exists but cannot be opened is logged and reported as false.
        /// </summary>
        internal static bool CheckDataConnection()
        {
            Logger.LogDebug("EasyData.CheckDataConnection", null);
            if (DatabaseExists(Properties.Settings.Default.SQLiteDbDirectory) == false)
            {
                return false;
            }
            try
            {
                using (SqliteConnection connection = new SqliteConnection(StrConnection))
                {
                    connection.Open();
                    connection.Close();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return false;
            }
        }

        /// <summary>
        /// Loads every row of the result into a DataTable. The table is created before the try, so
        /// after a failure it is returned as far as it was loaded. A missing database gives an
        /// empty table with no columns.
        /// </summary>
        internal static DataTable FillTable(string SQL)
        {
            Logger.LogDebug("EasyData.FillTable", null);
            if (DatabaseExists(Properties.Settings.Default.SQLiteDbDirectory) == false)
            {
                return new DataTable();        
            }
            using (SqliteConnection connection = new SqliteConnection(StrConnection))
            {
                using (SqliteCommand command = new SqliteCommand(SQL, connection))
                {
                    DataTable _DataTable = new DataTable();
                    try
                    {                                           
                        connection.Open();
                        using (SqliteDataReader _DataReader = command.ExecuteReader())
                        {
                            _DataTable.Load(_DataReader);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(ex);
                    }
                    finally
                    {
                        connection.Close();
                    }
                    return _DataTable;
                }
            }
        }

        /// <summary>
        /// Item2 carries the exception on failure. A missing database returns an empty string with
        /// Item2 null, which looks the same as a successful empty result.
        /// </summary>
        internal static Tuple<String, Exception> FillString(string SQL)
        {
            Logger.LogDebug("EasyData.FillString", null);
            if (DatabaseExists(Properties.Settings.Default.SQLiteDbDirectory) == false)
            {
                return new Tuple<string, Exception>("", null);
            }

            using (SqliteConnection connection = new SqliteConnection(StrConnection))
            {
                using (SqliteCommand command = new SqliteCommand(SQL, connection))
                {
                    try
                    {
                        connection.Open();
                        // The as cast gives null when the query returns no rows or a non-text
                        // first value, such as an integer, so a success can carry a null Item1.
                        string ReturnValue = command.ExecuteScalar() as string;
                        return new Tuple<string, Exception>(ReturnValue, null);                        
                    }
                    catch(Exception ex)
                    {
                        Logger.LogWarning(ex);
                        return new Tuple<string, Exception>("", ex);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
        }

        internal static int FillInteger(string SQL)
        {
            Logger.LogDebug("EasyData.FillInteger", null);
            if (DatabaseExists(Properties.Settings.Default.SQLiteDbDirectory) == false)
            {
                return 0;
            }

            using (SqliteConnection connection = new SqliteConnection(StrConnection))
            {
                using (SqliteCommand command = new SqliteCommand(SQL, connection))
                {
                    try
                    {
                        connection.Open();
                        // Convert.ToInt32 turns a null result from a query with no rows into 0. A
                        // NULL value (DBNull) or a value beyond the Int32 range, such as
                        // 3000000000, throws and is caught, which also gives 0, so these cases
                        // cannot be told apart from a real zero.
                        return Convert.ToInt32(command.ExecuteScalar());
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(ex);
                        return 0;
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the count reported by ExecuteNonQuery, for example 1 for a single-row INSERT, or
        /// 0 on a missing database or an error.
        /// </summary>
        internal static int Insert(string SQL)
        {
            Logger.LogDebug("EasyData.Insert", null);
            if (DatabaseExists(Properties.Settings.Default.SQLiteDbDirectory) == false)
            {
                return 0;
            }
            
            using (SqliteConnection connection = new SqliteConnection(StrConnection))
            {
                using (SqliteCommand command = new SqliteCommand(SQL, connection))
                {
                    try
                    {
                        connection.Open();
                        return command.ExecuteNonQuery();
                    }
                    catch(Exception ex)
                    {
                        Logger.LogWarning(ex);
                        return 0;
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Parameters are added before the connection opens. The result is the first column of the
        /// first row converted to int, so the SQL has to select the new key for the return value to
        /// be that key; a failure or a missing database gives 0.
        /// </summary>
        internal static int InsertPrimaryReturn(string SQL, params SqliteParameter[] parameters)
        {
            // The logged dictionary holds the fixed text of the signature, not the parameter
            // values.
            Logger.LogDebug("EasyData.InsertPrimaryReturn", new Dictionary<string, string> { { "Parameters", "string SQL, params SqliteParameter[] parameters"} });
            if (DatabaseExists(Properties.Settings.Default.SQLiteDbDirectory) == false)
            {
                return 0;
            }

            using (SqliteConnection connection = new SqliteConnection(StrConnection))
            {
                using (SqliteCommand command = new SqliteCommand(SQL, connection))
                {
                    try
                    {
                        command.Parameters.AddRange(parameters);
                        connection.Open();
                        return Convert.ToInt32(command.ExecuteScalar());
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(ex);
                        return 0;
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Works like the overload above but without parameters, so any values have to be part of
        /// the SQL text itself.
        /// </summary>
        internal static int InsertPrimaryReturn(string SQL)
        {
            Logger.LogDebug("EasyData.InsertPrimaryReturn", null);
            if (DatabaseExists(Properties.Settings.Default.SQLiteDbDirectory) == false)
            {
                return 0;
            }

            using (SqliteConnection connection = new SqliteConnection(StrConnection))
            {
                using (SqliteCommand command = new SqliteCommand(SQL, connection))
                {
                    try
                    {
                        connection.Open();
                        return Convert.ToInt32(command.ExecuteScalar());
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(ex);
                        return 0;
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the number of rows changed, or 0 on failure; _rowsaffected is returned only
        /// after the finally block has closed the connection.
        /// </summary>
        internal static int Update(string SQL)
        {
            Logger.LogDebug("EasyData.Update", null);
            if (DatabaseExists(Properties.Settings.Default.SQLiteDbDirectory) == false)
            {
                return 0;
            }
            int _rowsaffected = 0;
            using (SqliteConnection connection = new SqliteConnection(StrConnection))
            {
                using (SqliteCommand command = new SqliteCommand(SQL, connection))
                {
                    try
                    {
                        connection.Open();
                        _rowsaffected = command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(ex);
                        return 0;
                    }
                    finally
                    {
                        connection.Close();
                    }
                    return _rowsaffected;
                }                
            }
        }

        /// <summary>
        /// The prefix test ignores case, so "delete from ..." passes, but text with leading spaces
        /// fails. It runs before the database check, so rejected text returns 0 without opening a
        /// connection.
        /// </summary>
        internal static int Delete(string SQL)
        {
            Logger.LogDebug("EasyData.Delete", null);
            //make sure delete is actually a delete statement
            if (SQL.StartsWith("DELETE", StringComparison.OrdinalIgnoreCase) == false)
                return 0;

            if (DatabaseExists(Properties.Settings.Default.SQLiteDbDirectory) == false)
            {
                return 0;
            }

            int _rowsdeleted = 0;
            using (SqliteConnection connection = new SqliteConnection(StrConnection))
            {
                using (SqliteCommand command = new SqliteCommand(SQL, connection))
                {
                    try
                    {
                        connection.Open();
                        _rowsdeleted = command.ExecuteNonQuery();                        
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(ex);
                        return 0;
                    }
                    finally
                    {
                        connection.Close();
                    }
                    return _rowsdeleted;
                }
            }
        }

        /// <summary>
        /// Looks the name up in sqlite_master, which lists tables, indexes, views and triggers
        /// alike, so an index with that name also gives true. The name is bound as a parameter
        /// rather than joined into the SQL.
        /// </summary>
        internal static bool TableExists(string name)
        {
            Logger.LogDebug("EasyData.TableExists", null);
            if (DatabaseExists(Properties.Settings.Default.SQLiteDbDirectory) == false)
            {
                return false;
            }
            using (SqliteConnection connection = new SqliteConnection(StrConnection))
            {
                using (SqliteCommand command = new SqliteCommand() { Connection = connection })
                {
                    command.CommandText = "SELECT name FROM sqlite_master WHERE name=@name";                    
                    try
                    {
                        connection.Open();
                        command.Parameters.AddWithValue("@name", name);
                        SqliteDataReader sqlReader = command.ExecuteReader();
                        if (sqlReader.HasRows)
                        {
                            return true;
                        }
                        return false;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(ex);
                        // An exception is logged and reported as true, while a missing database
                        // gives false.
                        return true;
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// The connection string and the file test both come from the SQLiteDbDirectory setting;
        /// every caller in this class passes that same setting. A null, empty or nonexistent path
        /// gives false.
        /// </summary>
        internal static bool DatabaseExists(string path)
        {
            Logger.LogDebug("EasyData.DatabaseExists", null);
            // Because every helper calls this method first, a changed setting takes effect on the
            // next call.
            StrConnection = "Data Source=" + ZENRERO.Revit.Properties.Settings.Default.SQLiteDbDirectory;
            //since sqlite just uses a file, check if the file exists
            if (string.IsNullOrEmpty(Properties.Settings.Default.SQLiteDbDirectory) || !File.Exists(Properties.Settings.Default.SQLiteDbDirectory))            
                return false;

            return true;
        }

        /// <summary>
        /// Probes by selecting the column from the table: success means both exist, and any error
        /// gives false.
        /// </summary>
        internal static bool ColumnExists(string tableName, string columnName)
        {
            Logger.LogDebug("EasyData.ColumnExists", null);
            if (DatabaseExists(Properties.Settings.Default.SQLiteDbDirectory) == false)
            {
                return false;
            }
            using (SqliteConnection connection = new SqliteConnection(StrConnection))
            {
                using (SqliteCommand command = new SqliteCommand() { Connection = connection })
                {
                    //validate inputs since command cannot parametrize them
                    if (!ZENRERO.Revit.Helpers.Utils.RegexProcessing.IsValidIdentifier(columnName) || !ZENRERO.Revit.Helpers.Utils.RegexProcessing.IsValidIdentifier(tableName))
                    {
                        // The names are joined straight into the SQL text, so anything
                        // IsValidIdentifier rejects returns false before the connection opens.
                        return false;
                    }
                    command.CommandText = "SELECT " + columnName + " FROM " + tableName;
                    try
                    {
                        connection.Open();
                        // The reader is never read, because running the statement is enough for
                        // SQLite to reject an unknown table or column.
                        command.ExecuteReader();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(ex);
                        return false;
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
        }
    }
}
