using System.ComponentModel;

namespace ZENRERO.Revit.PipelineAPI.DataAccess
{
    /// <summary>
    /// How a product of the current report compares with the historical report. The descriptions
    /// are the group headers and decide the group order (ClassificationGroupComparer).
    /// </summary>
    public enum ReportClassification
    {
        [Description("Not Categorized")]
        NotCategorized = 0,

        [Description("New Key Measures")]
        NewKeyMeasures = 1,

        [Description("Missing Key Measures")]
        MissingKeyMeasures = 2,

        [Description("Changed - Originally Marked as Recheck Required")]
        ChangedOriginallyMarkedAsRecheckedRequired = 3,

        [Description("Changed Compared to Original Report")]
        ChangedComparedToOriginalReport = 4,

        [Description("Unchanged - Originally Marked as Recheck Required")]
        UnchangedOriginallyMarkedAsRecheckedRequired = 5,

        [Description("Unchanged Compared to Original Report")]
        UnchangedComparedToOriginalReport = 6
    }
}
