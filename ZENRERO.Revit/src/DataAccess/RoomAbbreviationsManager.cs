using ZENRERO.Revit.DataAccess.Tools;
using static ZENRERO.Revit.Helpers.Utils;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Data;

namespace ZENRERO.Revit.DataAccess
{
    /// <summary>
    /// Static data access for the RoomAbbreviations table, which holds name and abbreviation pairs.
    /// Failures are logged and turned into an empty table or 0.
    /// </summary>
    public static class RoomAbbreviationsManager
    {
        /// <summary>
        /// Get all the records in RoomAbbreviations table
        /// </summary>
        /// <returns>DataTable</returns>
        public static System.Data.DataTable GetAll()
        {
            Logger.LogDebug("RoomAbbreviationsManager.GetAll");
            try
            {
                return EasyData.FillTable("SELECT * FROM RoomAbbreviations");
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return new System.Data.DataTable();
            }
        }
        /// <summary>
        /// Returns a table of all the Room Abbreviations records for Id.
        /// </summary>
        /// <param name="RAId">An int id of for a Room Abbreviation.</param>
        /// <returns></returns>
        public static System.Data.DataTable GetRoomAbbreviationsByRoomAbbreviationID(int RAId)
        {
            Logger.LogDebug("RoomAbbreviationsManager.GetRoomAbbreviationsByRoomAbbreviationID");
            try
            {
                // The id is an int, so it is concatenated without quoting; normally at most one
                // row matches.
                string q = "SELECT * FROM RoomAbbreviations " +
                    "WHERE RoomAbbreviations_Id = " + Convert.ToString(RAId);
                return EasyData.FillTable(q);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return new System.Data.DataTable();
            }
        }
        
        /// <summary>
        /// Returns a table of all the Room Abbreviations records for name.
        /// </summary>
        /// <param name="name">A string that contains the Name of a Room</param>
        /// <returns></returns>
        public static System.Data.DataTable GetRoomAbbreviationsByRoomName(string name)
        {
            Logger.LogDebug("RoomAbbreviationsManager.GetRoomAbbreviationsByRoomName");
            try
            {
                // This is an exact, quoted text match on the name; any case or whitespace
                // differences are handled only as the database's comparison rules allow.
                string q = "SELECT * FROM RoomAbbreviations " +
                    "WHERE RoomAbbreviations_Name = '" + ReplaceSingleQuote(name) + "'";
                return EasyData.FillTable(q);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return new System.Data.DataTable();
            }
        }

        /// <summary>
        /// Returns a table of all the Room Abbreviations records for abbreviation.
        /// </summary>
        /// <param name="abbreviation">A string that contains the Abbreviation of a Room.</param>
        /// <returns></returns>
        public static System.Data.DataTable GetRoomAbbreviationsByRoomAbbreviation(string abbreviation)
        {
            Logger.LogDebug("RoomAbbreviationsManager.GetRoomAbbreviationsByRoomAbbreviation");
            try
            {
                // Several rooms can share one abbreviation, so more than one row can come back.
                string q = "SELECT * FROM RoomAbbreviations " +
                    "WHERE RoomAbbreviations_Abbreviation = '" + ReplaceSingleQuote(abbreviation) + "'";
                return EasyData.FillTable(q);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return new System.Data.DataTable();
            }
        }

        /// <summary>
        /// Looks up a room by its name. SELECT * is passed to FillInteger, so the number returned
        /// depends on which column FillInteger reads, presumably RoomAbbreviations_Id as the first
        /// column. A return of 0 means either no match or an error.
        /// </summary>
        public static Int32 GetRoomAbbreviationIDByname(string name)
        {
            Logger.LogDebug("RoomAbbreviationsManager.GetRoomAbbreviationIDByname");
            try
            {
                // A null name makes ReplaceSingleQuote return an empty string, so the query then
                // searches for rooms whose name is ''.
                string query = "SELECT * FROM RoomAbbreviations WHERE RoomAbbreviations_Name = '" + ReplaceSingleQuote(name) + "'";

                return EasyData.FillInteger(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Adds records to RoomAbbreviations.
        /// </summary>
        /// <param name="name">The Name of the Room</param>
        /// <param name="abbreviation">The Abbreviation for the Room</param>
        /// <returns>0 if update failed, 1 if update was successful</returns>
        public static Int32 InsertRoom(string name, string abbreviation)
        {
            Logger.LogDebug("RoomAbbreviationsManager.InsertRoom");
            try
            {
                // Clean apostrophes
                name = ReplaceSingleQuote(name);
                // Apostrophes must be doubled before concatenation, or a name such as Men's would
                // end the SQL literal early.
                abbreviation = ReplaceSingleQuote(abbreviation);

                // Returns whatever Insert reports, per the doc comment 1 on success; 0 also comes
                // back from the catch block.
                return EasyData.Insert("INSERT INTO RoomAbbreviations (RoomAbbreviations_Name, RoomAbbreviations_Abbreviation) VALUES ('" + name + "', '" + abbreviation + "')");
            }

            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Updates a record in RoomAbbreviations.
        /// </summary>
        /// <param name="id">Index of Room to update</param>
        /// <param name="name">The Name of the Room</param>
        /// <param name="abbreviation">The Abbreviation for the Room</param>
        /// <returns>0 if update failed, 1 if update was successful</returns>
        public static Int32 UpdateRoom(int id, string name, string abbreviation)
        {
            Logger.LogDebug("RoomAbbreviationsManager.UpdateRoom");
            try
            {
                // Clean apostrophes
                name = ReplaceSingleQuote(name);
                abbreviation = ReplaceSingleQuote(abbreviation);

                // The whole row is rewritten by id; a non-existent id updates nothing and returns
                // 0.
                string query = "UPDATE RoomAbbreviations SET " +
                    "RoomAbbreviations_Name = '" + name + "', " +
                    "RoomAbbreviations_Abbreviation = '" + abbreviation + "' " +
                    "WHERE RoomAbbreviations_Id = " + Convert.ToString(id);

                return EasyData.Update(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Delete a record in RoomAbbreviations with the given index from the table.
        /// </summary>
        /// <param name="id">The Index id from the Room table.</param>
        public static Int32 DeleteRoom(int id)
        {
            Logger.LogDebug("RoomAbbreviationsManager.DeleteRoom");
            try
            {
                // No dependent rows are removed along with the room.
                string query = "DELETE FROM RoomAbbreviations WHERE RoomAbbreviations_Id = " + Convert.ToString(id);

                return EasyData.Delete(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Replaces single quote with 2 single quotes.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string ReplaceSingleQuote(string value)
        {
            // Doubles each quote for use inside a '...' literal. A null value throws, and the
            // catch turns that into String.Empty.
            Logger.LogDebug("RoomAbbreviationsManager.ReplaceSingleQuote");
            try
            {
                return value.Replace("'", "''");
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return String.Empty;
            }
        }
    }
}
