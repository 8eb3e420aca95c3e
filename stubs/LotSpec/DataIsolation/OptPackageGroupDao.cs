// Stand-in for LotSpec.DataIsolation.DAOs.OptPackageGroupDao (holds its constructor arguments only).
using LotSpec.DataIsolation.Helpers;

namespace LotSpec.DataIsolation.DAOs
{
    public class OptPackageGroupDao
    {
        public OptPackageGroupDao(string filePath, OptSelDao optSelDao, LotSpecXmlService lotSpecXmlService)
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
