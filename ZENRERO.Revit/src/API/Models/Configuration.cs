using System.Collections.Generic;

namespace ZENRERO.Revit.API.Models
{
    /// <summary>
    /// The configuration (LotSpec option set) a scan was made for: its name, code, description
    /// and options. A value type: default(Configuration) has no options list until one is set.
    /// </summary>
    public struct Configuration
    {
        public string name;

        public string code;

        public string description;

        public List<OptionInformation> options;
    }
}
