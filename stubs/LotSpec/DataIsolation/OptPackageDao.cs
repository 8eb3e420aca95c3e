// Stand-in for LotSpec.DataIsolation.DAOs.OptPackageDao (holds its constructor arguments only).
using LotSpec.DataIsolation.Helpers;

namespace LotSpec.DataIsolation.DAOs
{
    public class OptPackageDao
    {
        public OptPackageDao(string filePath, OptSelDao optSelDao, LotSpecXmlService lotSpecXmlService)
        {
            FilePath = filePath;
            OptSelDao = optSelDao;
            LotSpecXmlService = lotSpecXmlService;
        }

        public string FilePath { get; }

        public OptSelDao OptSelDao { get; }

        public LotSpecXmlService LotSpecXmlService { get; }
    }
}
