// Stand-in for LotSpec.DataIsolation.DAOs.OptSelDao (reads the option selections of lotspec.xml).
using System.Collections.Generic;
using System.Linq;
using LotSpec.Common.Models;
using LotSpec.DataIsolation.Helpers;

namespace LotSpec.DataIsolation.DAOs
{
    public class OptSelDao
    {
        public OptSelDao(string filePath, OptionLinkDao optionLinkDao, OptGroupDao optGroupDao, LotSpecXmlService lotSpecXmlService)
        {
            FilePath = filePath;
            OptionLinkDao = optionLinkDao;
            OptGroupDao = optGroupDao;
            LotSpecXmlService = lotSpecXmlService;
        }

        public string FilePath { get; }

        public OptionLinkDao OptionLinkDao { get; }

        public OptGroupDao OptGroupDao { get; }

        public LotSpecXmlService LotSpecXmlService { get; }

        /// <summary>
        /// Every selection of every group, in file order, each with its OptGroup set.
        /// </summary>
        public List<OptSel> GetAll()
        {
            return OptGroupDao.GetAll().SelectMany(group => group.OptSels).ToList();
        }
    }
}
