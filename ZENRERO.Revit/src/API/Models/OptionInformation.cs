namespace ZENRERO.Revit.API.Models
{
    /// <summary>
    /// One option of a configuration (option set): its code and description.
    /// </summary>
    public class OptionInformation
    {
        public string code;

        public string description;
    }
}
