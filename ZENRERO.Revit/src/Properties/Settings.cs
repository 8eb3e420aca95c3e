using System.Configuration;

namespace ZENRERO.Revit.Properties
{
    /// <summary>
    /// User settings of the add-in, kept per user by the default settings provider. Public so that
    /// tests can point SQLiteDbDirectory and the other paths at their own files.
    /// </summary>
    public sealed partial class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Full path of the settings database file (not a folder); empty means no database.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SQLiteDbDirectory
        {
            get { return (string)this["SQLiteDbDirectory"]; }
            set { this["SQLiteDbDirectory"] = value; }
        }

        /// <summary>
        /// The settings database version this add-in works with (the addin_version row of
        /// data/ZENRERO.sql); the Settings window offers an upgrade while the database differs.
        /// Application scope: a user settings file never pins an older add-in's value.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("2022.2")]
        public string CurrentDatabaseVersion
        {
            get { return (string)this["CurrentDatabaseVersion"]; }
            set { this["CurrentDatabaseVersion"] = value; }
        }

        /// <summary>
        /// File name of the pending-upload database, created in the model's output folder.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Pending.s3db")]
        public string PendingDatabaseName
        {
            get { return (string)this["PendingDatabaseName"]; }
            set { this["PendingDatabaseName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string BatchUploadDBDirectory
        {
            get { return (string)this["BatchUploadDBDirectory"]; }
            set { this["BatchUploadDBDirectory"] = value; }
        }

        /// <summary>
        /// Source label written into exports and BIM imports; pipeline imports from another source
        /// are not listed.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Revit")]
        public string QtySrc
        {
            get { return (string)this["QtySrc"]; }
            set { this["QtySrc"] = value; }
        }

        /// <summary>
        /// "imperial" or "metric".
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("imperial")]
        public string UnitFormat
        {
            get { return (string)this["UnitFormat"]; }
            set { this["UnitFormat"] = value; }
        }

        /// <summary>
        /// Number of decimals, 0 to 3; also the index into the rounding list of the Settings window.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public int GlobalRoundingValue
        {
            get { return (int)this["GlobalRoundingValue"]; }
            set { this["GlobalRoundingValue"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseLevelAsPhase
        {
            get { return (bool)this["UseLevelAsPhase"]; }
            set { this["UseLevelAsPhase"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AutoUploadPipeline
        {
            get { return (bool)this["AutoUploadPipeline"]; }
            set { this["AutoUploadPipeline"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Revit")]
        public string OptionsSupport
        {
            get { return (string)this["OptionsSupport"]; }
            set { this["OptionsSupport"] = value; }
        }

        /// <summary>
        /// Option name given to products outside any design option.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Main Model")]
        public string MainModelKeyword
        {
            get { return (string)this["MainModelKeyword"]; }
            set { this["MainModelKeyword"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DefaultExportPath
        {
            get { return (string)this["DefaultExportPath"]; }
            set { this["DefaultExportPath"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PipelineSitePath
        {
            get { return (string)this["PipelineSitePath"]; }
            set { this["PipelineSitePath"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PipelineUser
        {
            get { return (string)this["PipelineUser"]; }
            set { this["PipelineUser"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PipelinePass
        {
            get { return (string)this["PipelinePass"]; }
            set { this["PipelinePass"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PipelinePort
        {
            get { return (string)this["PipelinePort"]; }
            set { this["PipelinePort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PipelineSignature
        {
            get { return (string)this["PipelineSignature"]; }
            set { this["PipelineSignature"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CurrentPipelineVersion
        {
            get { return (string)this["CurrentPipelineVersion"]; }
            set { this["CurrentPipelineVersion"] = value; }
        }
    }
}
