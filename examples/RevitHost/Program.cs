// The host's part, as Revit and LotSpec play it: a settings database made from the add-in's
// script, the add-in started, a model file opened through the Revit stand-in, and the quantities
// XML written through the public API that LotSpec calls.
// Usage: RevitHost <model file> <output xml> [conditions sql]
using System;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Data.Sqlite;
using ZENRERO.Revit.API.ScanningEngine;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;

if (args.Length < 2)
{
    Console.Error.WriteLine("Usage: RevitHost <model file> <output xml> [conditions sql]");
    return 2;
}
string modelPath = Path.GetFullPath(args[0]);
string outputPath = Path.GetFullPath(args[1]);
string conditionsPath = args.Length > 2 ? args[2] : Path.Combine(AppContext.BaseDirectory, "sample-conditions.sql");

// The add-in never creates its database: make one from the shipped script, add the conditions,
// and point the settings at it before the first data call.
string databasePath = Path.Combine(Path.GetTempPath(), "RevitHost-" + Guid.NewGuid().ToString("N") + ".s3db");
RunScript(databasePath, Path.Combine(AppContext.BaseDirectory, "data", "ZENRERO.sql"));
RunScript(databasePath, conditionsPath);
ZENRERO.Revit.Properties.Settings.Default.SQLiteDbDirectory = databasePath;
Console.WriteLine("Database: " + databasePath);

// Revit constructs the add-in and starts it. Here the Condition Browser page (WPF) cannot be
// built, so start-up reports Failed after the ribbon; the API does not need it.
ZENRERO.Revit.App addin = new ZENRERO.Revit.App();
Result started = addin.OnStartup(new UIControlledApplication());
Console.WriteLine("OnStartup: " + started);

RevitApplication revit = new RevitApplication();
Document doc = revit.OpenDocumentFile(modelPath);
// The UI application the add-in's external events run with, as Revit has one.
new UIApplication(revit);

using (FileStream stream = File.Create(outputPath))
{
    new ElementCollector().Collect_AsBIMPipelineXML(doc, stream, ElementCollector.OptionSupport.revitDesignOptions, false);
}
Console.WriteLine("Quantities of " + modelPath + " written to " + outputPath);
return 0;

static void RunScript(string databasePath, string scriptPath)
{
    using SqliteConnection connection = new SqliteConnection("Data Source=" + databasePath);
    connection.Open();
    using SqliteCommand command = new SqliteCommand(File.ReadAllText(scriptPath), connection);
    command.ExecuteNonQuery();
}
