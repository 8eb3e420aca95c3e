-- ZENRERO settings database: schema and seed rows.
-- Run it once on a new, empty file, e.g. "sqlite3 ZENRERO.s3db < ZENRERO.sql", and point
-- Properties.Settings.Default.SQLiteDbDirectory at that file (the full file path, not a folder).
-- The add-in never creates this file itself; Settings -> Browse picks an existing *.s3db.
--
-- Rules the data access code relies on:
-- * Every table's _Id column comes first: some lookups run FillInteger("SELECT * ...").
-- * Ids and flags are INTEGER: several writers quote them ('12') and readers compare them bare
--   (= 12), which only matches through INTEGER affinity.
-- * Values read through EasyData.FillString must be TEXT (it returns null for any other type).
-- * Integer columns read with Convert.ToInt32 are NOT NULL with a default (DBNull would throw).
-- * Conditions_Id appears only in Conditions and the two link tables that name it, and no
--   joined table repeats it, because several WHERE clauses use it unqualified.
-- * AUTOINCREMENT: deletes are not cascaded, so a new row must not reuse an old id and inherit
--   its orphaned link rows.

BEGIN TRANSACTION;

-- One row per Revit category the add-in handles. Components_Type is the Category name ("Doors"),
-- Components_OST the BuiltInCategory name ("OST_Doors"), Components_Round a rounding code
-- 0..4 (0 none, 1 "1", 2 ".1", 3 ".01", 4 ".001").
CREATE TABLE IF NOT EXISTS Components (
    Components_Id    INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    Components_Type  TEXT    NOT NULL,
    Components_OST   TEXT,
    Components_Round INTEGER NOT NULL DEFAULT 0
);

-- Takeoff rules per component. Conditions_Active is 1/0 (written as a bare integer);
-- Conditions_DescSrc 0 = description template, 1 = "Description" type parameter,
-- 2 = "Type Comments"; Conditions_Round 0..4 as for Components.
CREATE TABLE IF NOT EXISTS Conditions (
    Conditions_Id             INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    Components_Id             INTEGER NOT NULL,
    Conditions_Active         INTEGER NOT NULL DEFAULT 1,
    Conditions_Value          TEXT,
    Conditions_Name           TEXT,
    Conditions_Desc           TEXT,
    Conditions_DescSrc        INTEGER NOT NULL DEFAULT 0,
    Conditions_Qty            TEXT,
    Conditions_Unit           TEXT,
    Conditions_Round          INTEGER NOT NULL DEFAULT 0,
    Conditions_ParameterName  TEXT,
    Conditions_ParameterValue TEXT,
    Conditions_SortOrder      INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS ConditionGroups (
    ConditionGroups_Id   INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    ConditionGroups_Name TEXT
);

CREATE TABLE IF NOT EXISTS ConditionsToConditionGroups (
    ConditionsToConditionGroups_Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    Conditions_Id                  INTEGER NOT NULL,
    ConditionGroups_Id             INTEGER NOT NULL
);

CREATE TABLE IF NOT EXISTS ConditionFormulas (
    ConditionFormulas_Id      INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    ConditionFormulas_Formula TEXT
);

-- Read-only list for the condition "parameter name" drop-down; no code writes it.
-- NOT NULL: EditCondition casts the value with (string).
CREATE TABLE IF NOT EXISTS ConditionParameters (
    ConditionParameters_Id   INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    ConditionParameters_Name TEXT    NOT NULL
);

CREATE TABLE IF NOT EXISTS ConditionTags (
    ConditionTags_Id     INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    ConditionTags_Tag    TEXT,
    ConditionTags_Format TEXT
);

CREATE TABLE IF NOT EXISTS ConditionTagParams (
    ConditionTagParams_Id    INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    ConditionTags_Id         INTEGER NOT NULL DEFAULT 0,
    ConditionTagParams_Param TEXT,
    ConditionTagParams_Order INTEGER NOT NULL DEFAULT 0
);

-- Level name -> alias. The code uses the unprefixed column names Name and Alias.
CREATE TABLE IF NOT EXISTS LevelAlias (
    LevelAlias_Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    Name          TEXT,
    Alias         TEXT
);

-- Per-component alias of a Revit parameter name.
CREATE TABLE IF NOT EXISTS ParameterAlias (
    ParameterAlias_Id        INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    Components_Id            INTEGER NOT NULL,
    ParameterAlias_Parameter TEXT,
    ParameterAlias_Alias     TEXT
);

-- Per-component alias and description alias of a Revit type name (PipelineAlias_Type).
CREATE TABLE IF NOT EXISTS PipelineAlias (
    PipelineAlias_Id               INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    Components_Id                  INTEGER NOT NULL,
    PipelineAlias_Type             TEXT,
    PipelineAlias_Alias            TEXT,
    PipelineAlias_DescriptionAlias TEXT
);

CREATE TABLE IF NOT EXISTS TypeAlias (
    TypeAlias_Id         INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    Components_Id        INTEGER NOT NULL,
    TypeAlias_SourceType TEXT,
    TypeAlias_Alias      TEXT
);

-- Handings: for a component, the parameter (Name) to write and the left / right texts.
-- Unprefixed column names Name, L, R; all three are read through FillString, so TEXT.
CREATE TABLE IF NOT EXISTS SwingAlias (
    SwingAlias_Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    Components_Id INTEGER NOT NULL,
    Name          TEXT,
    L             TEXT,
    R             TEXT
);

-- Room name -> abbreviation. Names must stay unique: the scanner keys a dictionary by name.
CREATE TABLE IF NOT EXISTS RoomAbbreviations (
    RoomAbbreviations_Id           INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    RoomAbbreviations_Name         TEXT,
    RoomAbbreviations_Abbreviation TEXT
);

-- A named set of ranges applied to one numeric parameter.
CREATE TABLE IF NOT EXISTS RangeGroups (
    RangeGroups_Id              INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    RangeGroups_Name            TEXT,
    RangeGroups_TargetParameter TEXT
);

-- One interval of a range group. Start/End values are written as quoted text and parsed with
-- Convert.ToDouble; Active and the include flags are bare 1/0.
CREATE TABLE IF NOT EXISTS Ranges (
    Ranges_Id                      INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    RangeGroups_Id                 INTEGER NOT NULL,
    Ranges_Active                  INTEGER NOT NULL DEFAULT 1,
    Ranges_StartValue              TEXT,
    Ranges_EndValue                TEXT,
    Ranges_StartInclude            INTEGER NOT NULL DEFAULT 1,
    Ranges_EndInclude              INTEGER NOT NULL DEFAULT 0,
    Ranges_KMDisplayValue          TEXT,
    Ranges_DescriptionDisplayValue TEXT
);

CREATE TABLE IF NOT EXISTS ConditionsToRangeGroups (
    ConditionsToRangeGroups_Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    Conditions_Id              INTEGER NOT NULL,
    RangeGroups_Id             INTEGER NOT NULL
);

-- Per-condition scanning switches. Id 1 is hard-coded by the code as "Report Gross Area".
CREATE TABLE IF NOT EXISTS ScanningOptions (
    ScanningOptions_Id   INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    ScanningOptions_Name TEXT
);

CREATE TABLE IF NOT EXISTS ConditionsToScanningOptions (
    ConditionsToScanningOptions_Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    ScanningOptions_Id             INTEGER NOT NULL,
    Conditions_Id                  INTEGER NOT NULL
);

-- Key/value settings; the value is read through FillString, so TEXT.
CREATE TABLE IF NOT EXISTS ConfigSettings (
    ConfigSettings_Id    INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
    ConfigSettings_Key   TEXT    NOT NULL,
    ConfigSettings_Value TEXT
);

-- Seed rows.

-- Database version: Settings asks for an upgrade while this differs from
-- Settings.Default.CurrentDatabaseVersion; "2022.2" is the last step of UpgradeStructFilter.
INSERT INTO ConfigSettings (ConfigSettings_Key, ConfigSettings_Value) VALUES ('addin_version', '2022.2');

-- Id 1 is the option the code maps and unmaps for "use gross area"; the name is compared too.
INSERT INTO ScanningOptions (ScanningOptions_Id, ScanningOptions_Name) VALUES (1, 'Report Gross Area');

-- The Revit parameters that hold an element's level (walls; family instances and floors); the
-- scanner reads the chosen one and maps its value through the level aliases.
INSERT INTO ConditionParameters (ConditionParameters_Name) VALUES ('Base Constraint');
INSERT INTO ConditionParameters (ConditionParameters_Name) VALUES ('Level');

-- The categories the code handles by name (scanning rules, handings, gross area, the roof rename).
-- More are added from the Condition Browser ("Add Categories").
INSERT INTO Components (Components_Type, Components_OST, Components_Round) VALUES ('Areas', 'OST_Areas', 0);
INSERT INTO Components (Components_Type, Components_OST, Components_Round) VALUES ('Casework', 'OST_Casework', 0);
INSERT INTO Components (Components_Type, Components_OST, Components_Round) VALUES ('Doors', 'OST_Doors', 0);
INSERT INTO Components (Components_Type, Components_OST, Components_Round) VALUES ('Furniture', 'OST_Furniture', 0);
INSERT INTO Components (Components_Type, Components_OST, Components_Round) VALUES ('Generic Models', 'OST_GenericModel', 0);
INSERT INTO Components (Components_Type, Components_OST, Components_Round) VALUES ('Plumbing Fixtures', 'OST_PlumbingFixtures', 0);
INSERT INTO Components (Components_Type, Components_OST, Components_Round) VALUES ('Roofs', 'OST_Roofs', 0);
INSERT INTO Components (Components_Type, Components_OST, Components_Round) VALUES ('Rooms', 'OST_Rooms', 0);
INSERT INTO Components (Components_Type, Components_OST, Components_Round) VALUES ('Walls', 'OST_Walls', 0);
INSERT INTO Components (Components_Type, Components_OST, Components_Round) VALUES ('Windows', 'OST_Windows', 0);

COMMIT;
