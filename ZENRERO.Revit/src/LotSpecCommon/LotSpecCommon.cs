using Autodesk.Revit.DB;
using LotSpec.Common;
using LotSpec.Common.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace ZENRERO.Revit.LotSpecCommon
{
    /// <summary>
    /// The add-in's access to LotSpec: option groups, selections and sets of a lotspec.xml, and the
    /// solved option-set models beside the master model.
    /// </summary>
    public static class LotSpecCommon
    {
        /// <summary>
        /// Points the shared LotSpec data access at the lotspec.xml at path.
        /// </summary>
        private static void OpenLotSpecXml(string path)
        {
            LotSpecXml.lotSpecXmlStateService.InitializeLotSpecXmlDataAccess(path);
        }

        /// <summary>
        /// The folder of the master model: the model's folder, above any "SOLVED SETS" folder.
        /// </summary>
        public static string GetRootPathWhenCloudModel(Document doc)
        {
            Logger.LogDebug("LotSpecCommon.GetRootPathWhenCloudModel");
            string directory = Path.GetDirectoryName(doc.PathName);
            int solved = directory.IndexOf("SOLVED SETS", StringComparison.OrdinalIgnoreCase);
            return solved > 0 ? directory.Substring(0, solved).TrimEnd('\\', '/') : directory;
        }

        public static string GetPathName(Document doc)
        {
            return doc.PathName;
        }

        public static ObservableCollection<OptSet> GetLotSpecOptionSets(string path)
        {
            Logger.LogDebug("LotSpecCommon.GetLotSpecOptionSets");
            OpenLotSpecXml(path);
            return new ObservableCollection<OptSet>(LotSpecXml.optSetDao.GetAll());
        }

        /// <summary>
        /// Option sets solved with materials; every set of the file is one.
        /// </summary>
        public static ObservableCollection<OptSet> GetLotSpecForMaterialOptionSets(string path)
        {
            Logger.LogDebug("LotSpecCommon.GetLotSpecForMaterialOptionSets");
            return GetLotSpecOptionSets(path);
        }

        public static ObservableCollection<OptSel> GetLotSpecOptions(string path)
        {
            Logger.LogDebug("LotSpecCommon.GetLotSpecOptions");
            OpenLotSpecXml(path);
            return new ObservableCollection<OptSel>(LotSpecXml.optSelDao.GetAll());
        }

        public static OptSet GetOptSetByOptSels(string path, IEnumerable<OptSel> sels)
        {
            Logger.LogDebug("LotSpecCommon.GetOptSetByOptSels");
            OpenLotSpecXml(path);
            return LotSpecXml.optSetDao.GetBySels(sels);
        }

        public static OptSet GetOptSetByCode(string path, string code)
        {
            Logger.LogDebug("LotSpecCommon.GetOptSetByCode");
            OpenLotSpecXml(path);
            return LotSpecXml.optSetDao.GetByCode(code);
        }

        /// <summary>
        /// The group of the file with the same name as group, with its selections.
        /// </summary>
        public static OptGroup GetOptionGroupOptions(string path, OptGroup group)
        {
            Logger.LogDebug("LotSpecCommon.GetOptionGroupOptions");
            OpenLotSpecXml(path);
            return LotSpecXml.optGroupDao.GetAll().FirstOrDefault(g => g.Name == group.Name);
        }

        /// <summary>
        /// Opens the model solved for an option set: SOLVED SETS\&lt;code&gt; beside the master model,
        /// with the master's extension.
        /// </summary>
        public static Document GetSolvedOptionSetDocument(Autodesk.Revit.ApplicationServices.Application app, Document master, string optSetCode)
        {
            Logger.LogDebug("LotSpecCommon.GetSolvedOptionSetDocument");
            string path = Path.Combine(GetRootPathWhenCloudModel(master), "SOLVED SETS", optSetCode + Path.GetExtension(master.PathName));
            return app.OpenDocumentFile(path);
        }
    }
}
