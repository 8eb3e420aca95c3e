/*
 * Manages one SQLite table per component, named Collection_ followed by the component id. Each row
 * is one collected item with fixed Project_Id, DesignOption, UniqueId and ProductName columns, and
 * more text columns are added on demand. CreateCollectionTable must run before AddItem, which
 * returns the new Collection_Id. AddParameterToItem and getRow are then keyed by that id. Table
 * and column names go through QuoteIdentifier, values are escaped before concatenation, and the
 * SQL goes to EasyData. Most methods catch exceptions, log a warning and return 0 or an empty
 * DataTable.
 */
using ZENRERO.Revit.DataAccess.Tools;
using static ZENRERO.Revit.Helpers.Utils;
using System;
using System.Data;

namespace ZENRERO.Revit.DataAccess
{
    class CollectionManager
    {
        /// <summary>
        /// Wraps a name in double quotes as a SQL identifier and doubles any embedded double quote
        /// so it cannot end the identifier early; for example Col"A becomes "Col""A", and a null
        /// name becomes an empty quoted identifier.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Deletes every row of the collection table but keeps the table and any added columns.
        /// Returns EasyData.Delete's result, or 0 after logging if the statement throws, for
        /// example when the table does not exist.
        /// </summary>
        internal int EmptyCollection(int TypeId)
        {
            Logger.LogDebug("CollectionManager.EmptyCollection");
            try
            {
                // The int id is formatted directly, so the name needs no quoting; 12 gives DELETE
                // FROM Collection_12.
                string sql = "DELETE FROM Collection_" + TypeId.ToString();
                return EasyData.Delete(sql);
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return 0;
            }
        }

        /// <summary>
        /// Creates the table only when it is missing. Returns 0 both when it already exists and
        /// when creation throws, so the return value cannot tell those two cases apart.
        /// </summary>
        internal int CreateCollectionTable(string TypeId)
        {
            Logger.LogDebug("CollectionManager.CreateCollectionTable");
            try
            {
                if(!EasyData.TableExists("Collection_" + TypeId))
                {
                    // Collection_Id INTEGER PRIMARY KEY is SQLite's rowid alias, so the database
                    // assigns it and last_insert_rowid in AddItem reads it back.
                    string sql = "CREATE TABLE " + QuoteIdentifier("Collection_" + TypeId) + "(Collection_Id INTEGER PRIMARY KEY ASC, Project_Id NVARCHAR(255), DesignOption NVARCHAR(255), UniqueId NVARCHAR(255), ProductName NVARCHAR(255))";
                    return EasyData.Insert(sql);
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return 0;
            }
        }

        /// <summary>
        /// Inserts one item and returns its new Collection_Id, the key later passed to
        /// AddParameterToItem and getRow. Returns 0 after logging if the insert throws, for example
        /// when the table has not been created for TypeId.
        /// </summary>
        internal int AddItem(string TypeId, string ProjectId, string DesignOption, string UniqueId, string ProductName)
        {
            Logger.LogDebug("CollectionManager.AddItem");
            // Every argument, including TypeId used in the table name, goes through
            // Formatting.ReplaceApos before concatenation; the four values then sit inside
            // single-quoted literals.
            TypeId = Formatting.ReplaceApos(TypeId);
            ProjectId = Formatting.ReplaceApos(ProjectId);
            DesignOption = Formatting.ReplaceApos(DesignOption);
            UniqueId = Formatting.ReplaceApos(UniqueId);
            ProductName = Formatting.ReplaceApos(ProductName);

            try
            {
                // The trailing SELECT last_insert_rowid() runs in the same command, so
                // InsertPrimaryReturn can read back this row's key.
                string sql = "INSERT INTO " + QuoteIdentifier("Collection_" + TypeId) +
                    " (Project_Id, DesignOption, UniqueId, ProductName) VALUES ('" + ProjectId + "','" + DesignOption + "','" + UniqueId
                    + "','" + ProductName + "');SELECT last_insert_rowid()";

                    return EasyData.InsertPrimaryReturn(sql);
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return 0;
            }
        }

        /// <summary>
        /// Stores one named value on an existing item. If the table lacks a column for the name, a
        /// text column is added first, so each distinct parameter name becomes a column shared by
        /// every row of that table.
        /// </summary>
        internal int AddParameterToItem(int Collection_Id, string TypeId, string Name, string Value)
        {
            Logger.LogDebug("CollectionManager.AddParameterToItem");
            // This sanitising runs before the try, so an exception here, such as a null Name
            // reaching Replace, reaches the caller instead of returning 0.
            Name = Formatting.RemoveIllegalCharacters(Name);
            // If RemoveIllegalCharacters leaves "Fire Rating" unchanged, the column becomes
            // Fire_Rating. The existence check below uses this same transformed name, so a
            // repeated name does not trigger a second ADD COLUMN.
            Name = Name.Replace(" ","_");
            try
            {
                string sql;

                if (!EasyData.ColumnExists("Collection_" + TypeId, Name))
                {
                    sql = "ALTER TABLE " + QuoteIdentifier("Collection_" + TypeId) + " ADD COLUMN " + QuoteIdentifier(Name.Replace(" ", "_")) + " NVARCHAR(255)";
                    EasyData.Insert(sql);
                }
                // Single quotes in Value are doubled, and a null Value concatenates as an empty
                // string, so the cell becomes '' rather than NULL. An unknown Collection_Id
                // matches no row, so the update changes nothing.
                sql = "UPDATE " + QuoteIdentifier("Collection_" + TypeId) + " SET " + QuoteIdentifier(Name.Replace(" ", "_")) + " = '" + Value?.Replace("'", "''") + "' WHERE Collection_Id = " +
                            Collection_Id.ToString();
                return EasyData.Insert(sql);
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return 0;
            }
        }

        /// <summary>
        /// Builds one INSERT from a DataTable shaped like the collection table, such as one
        /// returned by getRow. The database assigns a fresh Collection_Id.
        /// </summary>
        internal int insertCopiedRow(DataTable dt, string TypeId)
        {
            Logger.LogDebug("CollectionManager.insertCopiedRow");
            try
            {
                string sql = "INSERT INTO " + QuoteIdentifier("Collection_" + TypeId) + " (";
                // Starting at index 1 skips the first column, Collection_Id in a collection table,
                // so the copy gets a new key instead of colliding with its source.
                for (int i = 1; i < dt.Columns.Count; i++)
                {
                    sql = sql + QuoteIdentifier(dt.Columns[i].ColumnName) + ",";
                }
                sql = sql.TrimEnd(',');
                sql = sql + ") VALUES(";
                foreach (DataRow dr in dt.Rows)
                {
                    int j = 0;
                    foreach (object value in dr.ItemArray)
                    {
                        // Skipping item 0 keeps values aligned with the column list built above.
                        // Each value is stringified with single quotes doubled, and a null becomes
                        // ''.
                        if (j != 0)
                            sql = sql + "'" + value?.ToString()?.Replace("'", "''") + "',";
                        j++;
                    }
                }
                sql = sql.TrimEnd(',');
                sql = sql + ")";

                return EasyData.Insert(sql);
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return 0;
            }
        }

        /// <summary>
        /// Returns the matching item row, or an empty DataTable with no columns if the query
        /// throws.
        /// </summary>
        internal DataTable getRow(int Collection_Id, string TypeId)
        {
            Logger.LogDebug("CollectionManager.getRow");
            DataTable dt = new DataTable();

            try
            {
                string sql = "SELECT * FROM " + QuoteIdentifier("Collection_" + TypeId) + " WHERE Collection_Id=" + Collection_Id.ToString();
                dt = EasyData.FillTable(sql);

                return dt;
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return dt;
            }
        }

        internal int copyRowAddMaterial(int Collection_Id, string TypeId, string Name)
        {
            Logger.LogDebug("CollectionManager.copyRowAddMaterial");
            try
            {
                return Collection_Id;
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return 0;
            }
        }

        /// <summary>
        /// Checks TableExists first, so a component without a collection table yields an empty
        /// DataTable rather than a logged error.
        /// </summary>
        internal DataTable GetCollection(int TypeId)
        {
            Logger.LogDebug("CollectionManager.GetCollection");
            DataTable dt = new DataTable();
            try
            {
                if (EasyData.TableExists("Collection_" + TypeId.ToString()))
                {
                    string sql = "SELECT * FROM Collection_" + TypeId.ToString();
                    dt = EasyData.FillTable(sql);
                }

                return dt;
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return dt;
            }
        }

        /// <summary>
        /// Resolves the name through ComponentsManager.GetComponentId first. That call returns 0
        /// when its query throws, and the lookup then targets Collection_0.
        /// </summary>
        internal DataTable GetCollection(string TypeName)
        {
            Logger.LogDebug("CollectionManager.GetCollection");
            int TypeId = ComponentsManager.GetComponentId(TypeName);

            DataTable dt = new DataTable();
            try
            {
                if (EasyData.TableExists("Collection_" + TypeId.ToString()))
                {
                    string sql = "SELECT * FROM Collection_" + TypeId.ToString();
                    dt = EasyData.FillTable(sql);
                }

                return dt;
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return dt;
            }
        }
    }
}
