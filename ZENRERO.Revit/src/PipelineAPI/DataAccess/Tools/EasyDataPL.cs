using System;
using System.Data;
using Microsoft.Data.Sqlite;
using System.IO;

namespace ZENRERO.Revit.PipelineAPI.DataAccess.Tools
{
    /// <summary>
    /// The EasyData helpers for the pending-upload (batch upload) database, the file that
    /// ElementCollector.PipelineExport creates beside the model and stores, joined with
    /// PendingDatabaseName, in the BatchUploadDBDirectory setting. Each helper opens a new
    /// connection per call and returns an empty or zero result instead of throwing when the
    /// database file is missing or the command fails.
    /// </summary>
    internal static class EasyDataPL
    {
        /// <summary>
        /// Built on every call, not once: the export sets BatchUploadDBDirectory while the add-in
        /// runs, just before it writes the pending import.
        /// </summary>
        internal static String StrConnection
        {
            get { return "Data Source=" + Properties.Settings.Default.BatchUploadDBDirectory; }
        }

        /// <summary>
        /// Runs a query and returns its rows. On a missing file or a failed query the result is an
        /// empty DataTable, never null.
        /// </summary>
        internal static DataTable FillTable(string SQL)
        {
            Logger.LogDebug("EasyDataPL.FillTable", null);
            if (DatabaseExists() == false)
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
        /// Returns the affected-row count from ExecuteNonQuery, or 0 on a missing file or error.
        /// </summary>
        internal static int Insert(string SQL)
        {
            Logger.LogDebug("EasyDataPL.Insert", null);
            if (DatabaseExists() == false)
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
        /// Expects SQL whose first result column is the new key, for example an INSERT followed by
        /// a SELECT of the last insert row id. Any failure returns 0.
        /// </summary>
        internal static int InsertPrimaryReturn(string SQL)
        {
            Logger.LogDebug("EasyDataPL.InsertPrimaryReturn", null);
            if (DatabaseExists() == false)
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
        /// Returns rows changed, or 0 on a missing file or error; 0 also means the WHERE clause
        /// matched nothing.
        /// </summary>
        internal static int Update(string SQL)
        {
            Logger.LogDebug("EasyDataPL.Update", null);
            if (DatabaseExists() == false)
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
        /// Runs only statements that start with DELETE; returns rows deleted, or 0.
        /// </summary>
        internal static int Delete(string SQL)
        {
            Logger.LogDebug("EasyDataPL.Delete", null);
            //make sure delete is actually a delete statement
            if (SQL.StartsWith("DELETE", StringComparison.OrdinalIgnoreCase) == false)
                return 0;

            if (DatabaseExists() == false)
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
        /// Matches any sqlite_master entry by name. A missing database file counts as no table; a
        /// query error reports the table as existing, as EasyData.TableExists does.
        /// </summary>
        internal static bool TableExists(string name)
        {
            Logger.LogDebug("EasyDataPL.TableExists", null);
            if (DatabaseExists() == false)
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
                        using (SqliteDataReader sqlReader = command.ExecuteReader())
                        {
                            return sqlReader.HasRows;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(ex);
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
        /// Opening a SQLite connection to a missing path would create an empty file, so every
        /// helper checks that the pending database file exists first.
        /// </summary>
        internal static bool DatabaseExists()
        {
            string path = Properties.Settings.Default.BatchUploadDBDirectory;
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }
    }
}
