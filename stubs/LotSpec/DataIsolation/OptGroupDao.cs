// Stand-in for LotSpec.DataIsolation.DAOs.OptGroupDao (reads the option groups of lotspec.xml).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using LotSpec.Common.Models;
using LotSpec.DataIsolation.Helpers;

namespace LotSpec.DataIsolation.DAOs
{
    public class OptGroupDao
    {
        public OptGroupDao(string filePath, OptionLinkDao optionLinkDao, LotSpecXmlService lotSpecXmlService)
        {
            FilePath = filePath;
            OptionLinkDao = optionLinkDao;
            LotSpecXmlService = lotSpecXmlService;
        }

        public string FilePath { get; }

        public OptionLinkDao OptionLinkDao { get; }

        public LotSpecXmlService LotSpecXmlService { get; }

        /// <summary>
        /// Every OptGroup element in file order, each with its OptSels; each OptSel points back to
        /// its group.
        /// </summary>
        public List<OptGroup> GetAll()
        {
            List<OptGroup> groups = new List<OptGroup>();
            foreach (XElement groupElement in LotSpecXmlService.Load(FilePath).Elements("OptGroup"))
            {
                OptGroup group = new OptGroup
                {
                    Name = (string)groupElement.Attribute("Name") ?? "",
                    RequireSel = (bool?)groupElement.Attribute("RequireSel") ?? false,
                    MultiSel = (bool?)groupElement.Attribute("MultiSel") ?? false,
                };
                group.OptSels = new ObservableCollection<OptSel>(groupElement.Elements("OptSel").Select(selElement => new OptSel(false)
                {
                    Code = (string)selElement.Attribute("Code") ?? "",
                    Name = (string)selElement.Attribute("Name") ?? "",
                    IsDefault = (bool?)selElement.Attribute("IsDefault") ?? false,
                    OptGroup = group,
                }));
                groups.Add(group);
            }
            return groups;
        }
    }
}
