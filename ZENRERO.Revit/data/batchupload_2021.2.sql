-- ZENRERO pending (batch-upload) database: schema.
-- ElementCollector.PipelineExport runs this whole file with one ExecuteNonQuery when the file named by
-- Settings.Default.PendingDatabaseName does not exist yet in the model's folder; the path it
-- creates is stored in Settings.Default.BatchUploadDBDirectory.
--
-- The managers write every id as quoted text ('12') and look ids up bare (= 12), so id columns
-- are INTEGER (INTEGER affinity turns '12' into 12). No seed rows: the type ids are plain numbers.

BEGIN TRANSACTION;

-- One import (a scan kept locally before or instead of upload).
-- BIMImportAssetType_Id 1 = house, 2 = job; BIMImportSourceType_Id 2;
-- BIMImportType_Id 4 = as-built / job-start scan, 1 = plus-minus, 8 = no modifications,
-- 0 = processed comparison result; BIMImport_AssetId = house or job id;
-- BIMImport_ImportDate = culture-formatted short date and time.
CREATE TABLE IF NOT EXISTS BIMImport (
    BIMImport_Id           INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    BIMImportAssetType_Id  INTEGER NOT NULL DEFAULT 0,
    BIMImportSourceType_Id INTEGER NOT NULL DEFAULT 0,
    BIMImportType_Id       INTEGER NOT NULL DEFAULT 0,
    BIMImport_AssetId      INTEGER NOT NULL DEFAULT 0,
    BIMImport_Name         TEXT,
    BIMImport_ImportDate   TEXT,
    SourceTypes_Id         INTEGER NOT NULL DEFAULT 0
);

-- Configuration (option set) of an import.
CREATE TABLE IF NOT EXISTS BIMImportConfig (
    BIMImportConfig_Id          INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    BIMImport_Id                INTEGER NOT NULL,
    BIMImportConfig_Name        TEXT,
    BIMImportConfig_Code        TEXT,
    BIMImportConfig_Description TEXT
);

-- Options of an import's configuration. IsImported is written as "0".
CREATE TABLE IF NOT EXISTS BIMImportOption (
    BIMImportOption_Id           INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    BIMImport_Id                 INTEGER NOT NULL,
    BIMImportOption_Name         TEXT,
    BIMImportOption_Abbreviation TEXT,
    BIMImportOption_Code         TEXT,
    BIMImportOption_Condition    TEXT,
    BIMImportConfig_Id           INTEGER NOT NULL DEFAULT 0,
    BIMImportOption_IsImported   INTEGER NOT NULL DEFAULT 0,
    BIMImportOption_Description  TEXT
);

-- One material line. The quantity is written as decimal.ToString() text and read with
-- Convert.ToDecimal; REAL affinity stores "2.5" as a number (readable in any culture) and keeps
-- text it cannot parse, such as "2,5", as the text written.
CREATE TABLE IF NOT EXISTS BIMImportProduct (
    BIMImportProduct_Id           INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    BIMImport_Id                  INTEGER NOT NULL,
    BIMImportProduct_Name         TEXT,
    BIMImportProduct_Description  TEXT,
    BIMImportProduct_Level        TEXT,
    BIMImportProduct_SKU          TEXT,
    BIMImportProduct_Unit         TEXT,
    BIMImportProduct_Quantity     REAL NOT NULL DEFAULT 0,
    BIMImportProduct_Use          TEXT,
    BIMImportProduct_Phase        TEXT,
    BIMImportProduct_Style        TEXT,
    BIMImportConfig_Id            INTEGER NOT NULL DEFAULT 0,
    BIMImportOption_Id            INTEGER NOT NULL DEFAULT 0,
    BIMImportProduct_Manufacturer TEXT
);

CREATE TABLE IF NOT EXISTS BIMImportParameter (
    BIMImportParameter_Id    INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    BIMImportProduct_Id      INTEGER NOT NULL,
    BIMImportParameter_Name  TEXT,
    BIMImportParameter_Value TEXT
);

-- Revit UniqueIds of the elements behind a product.
CREATE TABLE IF NOT EXISTS BIMImportProductElementIds (
    BIMImportProductElementIds_Id    INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    BIMImportProduct_Id              INTEGER NOT NULL,
    BIMImportProductElementIds_Value TEXT
);

-- The next two tables are also created by their managers (GetInstance) with this same DDL.
-- BIMImportReview_Status is (int)ReviewStatus.
CREATE TABLE IF NOT EXISTS BIMImportReview (
    BIMImportReview_Id     INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    BIMImportProduct_Id    INTEGER NULL,
    BIMImport_Id           INTEGER NULL,
    BIMImportReview_Status INTEGER NULL,
    BIMImportReview_Notes  TEXT NULL
);

CREATE TABLE IF NOT EXISTS BIMImportConfigSettings (
    BIMImportConfigSettings_Id    INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    BIMImportConfigSettings_Key   TEXT NULL,
    BIMImportConfigSettings_Value TEXT NULL
);

COMMIT;
