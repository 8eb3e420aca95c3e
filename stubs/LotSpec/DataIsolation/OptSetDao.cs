// Stand-in for LotSpec.DataIsolation.DAOs.OptSetDao (reads the option sets of lotspec.xml).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LotSpec.Common.Models;
using LotSpec.DataIsolation.Helpers;

namespace LotSpec.DataIsolation.DAOs
{
    public class OptSetDao
    {
        public OptSetDao(string filePath, OptSelDao optSelDao, LotSpecXmlService lotSpecXmlService)
        {
            FilePath = filePath;
            OptSelDao = optSelDao;
            LotSpecXmlService = lotSpecXmlService;
        }

        public string FilePath { get; }

        public OptSelDao OptSelDao { get; }

        public LotSpecXmlService LotSpecXmlService { get; }

        /// <summary>
        /// Every OptSet element in file order. Its Sel codes become the group selections of those
        /// codes (with OptGroup set); a code no group holds throws InvalidDataException.
        /// </summary>
        public List<OptSet> GetAll()
        {
            Dictionary<string, OptSel> selsByCode = new Dictionary<string, OptSel>();
            foreach (OptSel sel in OptSelDao.GetAll())
            {
                selsByCode[sel.Code] = sel;
            }

            List<OptSet> sets = new List<OptSet>();
            foreach (XElement setElement in LotSpecXmlService.Load(FilePath).Elements("OptSet"))
            {
                OptSet set = new OptSet
                {
                    Code = (string)setElement.Attribute("Code") ?? "",
                    Name = (string)setElement.Attribute("Name") ?? "",
                    ForMaterials = (bool?)setElement.Attribute("ForMaterials") ?? true,
                };
                foreach (XElement selElement in setElement.Elements("Sel"))
                {
                    string code = (string)selElement.Attribute("Code") ?? "";
                    if (!selsByCode.TryGetValue(code, out OptSel sel))
                    {
                        throw new InvalidDataException($"{FilePath}: option set '{set.Code}' names selection '{code}', which no OptGroup holds");
                    }
                    set.OptSels.Add(sel);
                }
                sets.Add(set);
            }
            return sets;
        }

        /// <summary>
        /// The first set with this code, or null.
        /// </summary>
        public OptSet GetByCode(string code)
        {
            return GetAll().FirstOrDefault(set => set.Code == code);
        }

        /// <summary>
        /// The first set whose selection codes are exactly the codes of these selections (order
        /// and repeats ignored), or null.
        /// </summary>
        public OptSet GetBySels(IEnumerable<OptSel> sels)
        {
            HashSet<string> codes = new HashSet<string>(sels.Select(sel => sel.Code));
            return GetAll().FirstOrDefault(set => codes.SetEquals(set.OptSels.Select(sel => sel.Code)));
        }
    }
}
