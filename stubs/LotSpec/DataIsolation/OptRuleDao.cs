// Stand-in for LotSpec.DataIsolation.DAOs.OptRuleDao (holds its constructor arguments only).
using LotSpec.DataIsolation.Helpers;

namespace LotSpec.DataIsolation.DAOs
{
    public class OptRuleDao
    {
        public OptRuleDao(string filePath, OptSelDao optSelDao, OptGroupDao optGroupDao, LotSpecXmlService lotSpecXmlService)
        {
            FilePath = filePath;
            OptSelDao = optSelDao;
            OptGroupDao = optGroupDao;
            LotSpecXmlService = lotSpecXmlService;
        }

        public string FilePath { get; }

        public OptSelDao OptSelDao { get; }

        public OptGroupDao OptGroupDao { get; }

        public LotSpecXmlService LotSpecXmlService { get; }
    }
}
