// Stand-in for LotSpec.DataIsolation.DAOs.OptionLinkDao (holds its constructor arguments only).
using LotSpec.DataIsolation.Helpers;

namespace LotSpec.DataIsolation.DAOs
{
    public class OptionLinkDao
    {
        public OptionLinkDao(string filePath, LotSpecXmlService lotSpecXmlService)
        {
            FilePath = filePath;
            LotSpecXmlService = lotSpecXmlService;
        }

        public string FilePath { get; }

        public LotSpecXmlService LotSpecXmlService { get; }
    }
}
