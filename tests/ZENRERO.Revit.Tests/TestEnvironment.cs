/*
 * Builds a per-run temporary folder and a SQLite settings database from the script shipped beside
 * the test binaries, sets the add-in's settings to known values and creates the one App that all
 * tests share. The static constructor runs on first use of any member, so every test that calls
 * NewFolder or reads App gets the prepared database. Parallel runs are turned off because the
 * settings and App state are shared across tests.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZENRERO.Revit.Tests
{
    /// <summary>
    /// One settings database per test run, made from the shipped script, with the add-in's settings
    /// pointed at it before the first data call (EasyData reads the path once).
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string Folder;
        public static readonly string DatabasePath;
        public static readonly string DataFolder;
        public static readonly App App;

        static TestEnvironment()
        {
            // A random folder name keeps separate runs from reusing each other's database or
            // files.
            Folder = Path.Combine(Path.GetTempPath(), "zenrero-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            DataFolder = Path.Combine(AppContext.BaseDirectory, "data");
            DatabasePath = Path.Combine(Folder, "ZENRERO.s3db");
            RunScript(DatabasePath, Path.Combine(DataFolder, "ZENRERO.sql"));

            var settings = Properties.Settings.Default;
            // This setting is given the database file path itself, not a folder.
            settings.SQLiteDbDirectory = DatabasePath;
            settings.BatchUploadDBDirectory = "";
            settings.PipelineSitePath = "";
            settings.PipelineUser = "";
            settings.PipelinePass = "";
            settings.UnitFormat = "imperial";
            settings.GlobalRoundingValue = 2;
            settings.UseLevelAsPhase = false;
            settings.AutoUploadPipeline = false;
            settings.OptionsSupport = "Revit";
            App = new App();
        }

        public static void RunScript(string databasePath, string scriptPath)
        {
            // Opening the connection creates the database file when it does not exist, and the
            // whole script runs as one command, which executes each of its statements in turn.
            using (var connection = new SqliteConnection("Data Source=" + databasePath))
            {
                connection.Open();
                using (var command = new SqliteCommand(File.ReadAllText(scriptPath), connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// A new empty folder under the run's folder.
        /// </summary>
        public static string NewFolder(string name)
        {
            // Eight GUID characters let tests reuse the same name, such as availability, without
            // sharing a folder.
            string folder = Path.Combine(Folder, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
