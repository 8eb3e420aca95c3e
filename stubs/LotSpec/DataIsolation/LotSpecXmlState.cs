// Stand-in for LotSpec.DataIsolation.Models.LotSpecXmlState (a saved set of the LotSpecXml data-access objects).
using LotSpec.DataIsolation.DAOs;
using LotSpec.DataIsolation.Helpers;

namespace LotSpec.DataIsolation.Models
{
    public class LotSpecXmlState
    {
        public LotSpecXmlService LotSpecXmlService { get; set; }

        public OptionLinkDao OptionLinkDao { get; set; }

        public OptSelDao OptSelDao { get; set; }

        public OptSetDao OptSetDao { get; set; }

        public OptPackageGroupDao OptPackageGroupDao { get; set; }

        public OptGroupDao OptGroupDao { get; set; }

        public OptRuleDao OptRuleDao { get; set; }

        public OptPackageDao OptPackageDao { get; set; }
    }
}
