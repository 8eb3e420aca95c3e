/*
 * Builds, snapshots and restores the LotSpec XML data-access objects, which live in static fields
 * on LotSpecXml and are therefore shared by all code that reads them.
 * InitializeLotSpecXmlDataAccess creates the XML service and the DAOs for one file path.
 * SaveLotSpecXmlState captures the values those eight fields hold at that moment into a
 * LotSpecXmlState. RestoreLotSpecXmlState writes such a snapshot back, so callers can save,
 * initialize for a different file, and later return to the earlier set.
 */
using LotSpec.Common;
using LotSpec.DataIsolation.DAOs;
using LotSpec.DataIsolation.Helpers;
using LotSpec.DataIsolation.Interfaces;
using LotSpec.DataIsolation.Models;

namespace ZENRERO.Revit.DataIsolation
{
    public class LotSpecXmlStateService : ILotSpecXmlStateService
    {
        public void RestoreLotSpecXmlState(LotSpecXmlState? state)
        {
            Logger.LogDebug("LotSpecXmlStateService.RestoreLotSpecXmlState");
            // A null state leaves every static field as it is.
            if (state == null) { return; }

            // The null-forgiving operators only silence nullable warnings; a null property in the
            // state is written into the static field unchanged.
            LotSpecXml.lotSpecXmlService = state.LotSpecXmlService!;
            LotSpecXml.optionLinkDao = state.OptionLinkDao!;
            LotSpecXml.optSelDao = state.OptSelDao!;
            LotSpecXml.optSetDao = state.OptSetDao!;
            LotSpecXml.optPackageGroupDao = state.OptPackageGroupDao!;
            LotSpecXml.optGroupDao = state.OptGroupDao!;
            LotSpecXml.optRuleDao = state.OptRuleDao!;
            LotSpecXml.optPackageDao = state.OptPackageDao!;
        }

        public void InitializeLotSpecXmlDataAccess(string filePath)
        {
            Logger.LogDebug("LotSpecXmlStateService.InitializeLotSpecXmlDataAccess");
            // The service is built first because every DAO constructor below takes it.
            LotSpecXml.lotSpecXmlService = new LotSpecXmlService(LotSpecDefaults.CenterLabelMaxObjectExtents, LotSpecDefaults.GroupLabelsMaxObjectDistance);

            LotSpecXml.optionLinkDao = new OptionLinkDao(filePath, LotSpecXml.lotSpecXmlService);

            // Each constructor reads static fields assigned on earlier lines: OptionLinkDao comes
            // before OptGroupDao, OptGroupDao before OptSelDao, and OptSelDao before the set,
            // rule, package-group and package DAOs. Moving a line up would pass null or the object
            // from a previous initialization.
            LotSpecXml.optGroupDao = new OptGroupDao(filePath, LotSpecXml.optionLinkDao, LotSpecXml.lotSpecXmlService);
            LotSpecXml.optSelDao = new OptSelDao(filePath, LotSpecXml.optionLinkDao, LotSpecXml.optGroupDao, LotSpecXml.lotSpecXmlService);
            LotSpecXml.optSetDao = new OptSetDao(filePath, LotSpecXml.optSelDao, LotSpecXml.lotSpecXmlService);
            LotSpecXml.optRuleDao = new OptRuleDao(filePath, LotSpecXml.optSelDao, LotSpecXml.optGroupDao,
                LotSpecXml.lotSpecXmlService);
            LotSpecXml.optPackageGroupDao = new OptPackageGroupDao(filePath, LotSpecXml.optSelDao, LotSpecXml.lotSpecXmlService);
            LotSpecXml.optPackageDao = new OptPackageDao(filePath, LotSpecXml.optSelDao, LotSpecXml.lotSpecXmlService);
        }

        public void InitializeUserXmlDataAccess(string filePath)
        {
            Logger.LogDebug("LotSpecXmlStateService.InitializeUserXmlDataAccess");
        }

        /// <summary>
        /// The returned state holds whatever the eight static fields contain now, including nulls
        /// if initialization never ran; RestoreLotSpecXmlState writes them back.
        /// </summary>
        public LotSpecXmlState SaveLotSpecXmlState()
        {
            Logger.LogDebug("LotSpecXmlStateService.SaveLotSpecXmlState");
            // Save the current state
            return new LotSpecXmlState
            {
                LotSpecXmlService = LotSpecXml.lotSpecXmlService!,
                OptionLinkDao = LotSpecXml.optionLinkDao!,
                OptSelDao = LotSpecXml.optSelDao!,
                OptSetDao = LotSpecXml.optSetDao!,
                OptPackageGroupDao = LotSpecXml.optPackageGroupDao!,
                OptGroupDao = LotSpecXml.optGroupDao!,
                OptRuleDao = LotSpecXml.optRuleDao!,
                OptPackageDao = LotSpecXml.optPackageDao!,
            };
        }

        public void InitializeSolveHistoryXmlDataAccess(string filePath)
        {
            Logger.LogDebug("LotSpecXmlStateService.InitializeSolveHistoryXmlDataAccess");
        }
    }
}
