// Stand-in for LotSpec.Common.LotSpecXml (the shared lotspec.xml data-access objects).
using System.Collections.Generic;
using LotSpec.Common.Models;
using LotSpec.DataIsolation.DAOs;
using LotSpec.DataIsolation.Helpers;
using LotSpec.DataIsolation.Interfaces;

namespace LotSpec.Common
{
    public static class LotSpecXml
    {
        // Assigned by the host; the DAOs below are set through it.
        public static ILotSpecXmlStateService lotSpecXmlStateService;

        public static LotSpecXmlService lotSpecXmlService;
        public static OptionLinkDao optionLinkDao;
        public static OptSelDao optSelDao;
        public static OptSetDao optSetDao;
        public static OptPackageGroupDao optPackageGroupDao;
        public static OptGroupDao optGroupDao;
        public static OptRuleDao optRuleDao;
        public static OptPackageDao optPackageDao;

        /// <summary>
        /// The option set of the lotspec.xml at path whose selections are exactly the codes of
        /// sels, or null. Reads that file, whatever the shared DAOs point at.
        /// </summary>
        public static OptSet GetOptSetBySels(string path, List<OptSel> sels)
        {
            LotSpecXmlService service = new LotSpecXmlService(LotSpecDefaults.CenterLabelMaxObjectExtents, LotSpecDefaults.GroupLabelsMaxObjectDistance);
            OptionLinkDao linkDao = new OptionLinkDao(path, service);
            OptGroupDao groupDao = new OptGroupDao(path, linkDao, service);
            OptSelDao selDao = new OptSelDao(path, linkDao, groupDao, service);
            return new OptSetDao(path, selDao, service).GetBySels(sels);
        }
    }
}
