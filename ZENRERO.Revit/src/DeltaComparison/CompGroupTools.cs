#nullable disable

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LotSpec.Common;
using LotSpec.Common.Models;
using ZENRERO.Revit.DeltaComparison.Models;

namespace ZENRERO.Revit.DeltaComparison
{
    internal static class CompGroupTools
    {
        #region Public Methods

        private static int maxLevel;
        private static string path;
        private static string houseId;
        private static ObservableCollection<LocalComparisonGroupModel> CompGroups;
        private static int notificationCount;
        private static int baseOptSetOptCount;
        private static List<OptSel> baseOptsBeyondBaseOpt;
        private static ObservableCollection<LocalComparisonGroupOptionModel> Options;
        private static ObservableCollection<OptSet> OptSets = new ObservableCollection<OptSet>();
        private static ObservableCollection<OptSel> LotSpecOptions;

        /// <summary>
        /// This method is the root where we generate a new hierarchy.
        /// </summary>
        /// <param name="_optSets"></param>
        /// <param name="_pipelineMax"></param>
        /// <param name="_options"></param>
        internal static ObservableCollection<LocalComparisonGroupModel> GenerateComparisonGroups(ObservableCollection<OptSet> _optSets, int _pipelineMax, string _path, string _houseId, ObservableCollection<LocalComparisonGroupOptionModel> _options)
        {
            Logger.LogDebug("CompGroupTools.GenerateComparisonGroups");
            notificationCount = 0;
            maxLevel = _pipelineMax;
            path = _path;
            houseId = _houseId;
            // The caller's collection is kept by reference, so CheckForNonMaterialOptSets removes
            // entries from the caller's own list, not a copy.
            OptSets = _optSets;
            // This runs before any counting, so every later count and lookup sees only option sets
            // whose ForMaterials is true, or whose type has no such property.
            CheckForNonMaterialOptSets();
            CompGroups = new ObservableCollection<LocalComparisonGroupModel>();
            baseOptSetOptCount = 1;
            List<OptSet> qBaseOptSets = new List<OptSet>();
            OptSel baseOpt = new OptSel(false);
            OptSet baseOptSet = new OptSet();
            List<OptSel> baseOpts = new List<OptSel>();
            baseOptsBeyondBaseOpt = new List<OptSel>();
            LotSpecOptions = new ObservableCollection<OptSel>();
            Options = _options;
            LotSpecOptions = new ObservableCollection<OptSel>(LotSpecCommon.LotSpecCommon.GetLotSpecOptions(path));
            int maxOptsPerOptSet = GetMaxOptsPerOptSet();
            // baseOptSetOptCount ends as the smallest option count any option set has. When no set
            // is found, the empty group list is returned without a completion message.
            if (!FindBaseOptSets(ref qBaseOptSets, ref maxOptsPerOptSet)) return CompGroups;

            // Only sets with a single option can name the base option straight from a required,
            // single-select group's default. With larger sets the user is always asked.
            if (baseOptSetOptCount == 1)
            {
                TryGetBaseOptFromSingleOptSet(qBaseOptSets, _path, ref baseOpt, ref baseOpts, ref baseOptSet);
            }

            // An empty name means no default was found, so the user picks instead. Cancelling
            // either dialog returns the empty group list.
            if (string.IsNullOrWhiteSpace(baseOpt.Name))
            {
                if (!TryGetBaseOptFromUserSelection(qBaseOptSets, ref baseOptSet, ref baseOpt, ref baseOpts, ref baseOptsBeyondBaseOpt)) return CompGroups;
            }

            // With a pipeline depth of two or less every comparison hangs one level under a base,
            // so no base option has to be chosen for the nesting.
            if (maxLevel > 2)
            {
                ProcessMultiLevelComparisonGroups(qBaseOptSets, baseOpt, baseOptSet, baseOpts, baseOptsBeyondBaseOpt);
            }
            else
            {
                ProcessSingleLevelComparisonGroups(qBaseOptSets);
            }
            ShowCompletionMessage();
            return CompGroups;
        }
        /// <summary>
        /// Gets the maximum number of options within any optionset.
        /// </summary>
        /// <returns></returns>
        private static int GetMaxOptsPerOptSet()
        {
            Logger.LogDebug("CompGroupTools.GetMaxOptsPerOptSet");
            int maxOptsPerOptSet = 0;
            foreach (OptSet os in OptSets)
            {
                if (os.OptSels.Count > maxOptsPerOptSet) maxOptsPerOptSet = os.OptSels.Count();
            }
            return maxOptsPerOptSet;
        }
        /// <summary>
        /// If there are no optsets with the minimum count we need to increment until we are close to the max opts per optset. If we reach max optsperoptset +1 we can exit the loop and return.
        /// </summary>
        /// <param name="qBaseOptSets"></param>
        /// <param name="maxOptsPerOptSet"></param>
        /// <returns></returns>
        private static bool FindBaseOptSets(ref List<OptSet> qBaseOptSets, ref int maxOptsPerOptSet)
        {
            Logger.LogDebug("CompGroupTools.FindBaseOptSets");
            bool attemptFindBaseOptSets = true;
            while (attemptFindBaseOptSets)
            {
                // Exact-count match. Example: counts 2, 2 and 3 select the two sets of 2, once the
                // loop has stepped up from 1.
                qBaseOptSets = OptSets.Where(os => os.OptSels.Count() == baseOptSetOptCount).ToList();
                if (qBaseOptSets.Count > 0)
                {
                    attemptFindBaseOptSets = false;
                }
                else
                {
                    // The count may pass the maximum by one before giving up. With a maximum of 3
                    // the loop tries 1, 2, 3 and 4 and then returns false.
                    if (baseOptSetOptCount > maxOptsPerOptSet)
                    {
                        return false;
                    }
                    else
                    {
                        baseOptSetOptCount++;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// If we have found an optset with a min number of options, it may also dictate the base option for all comparisons. in that case we bypass the user selection and go straight to the above levels of hierarchy. All this work is to try to make the user experience less work and more intuitive.
        /// </summary>
        /// <param name="qBaseOptSets"></param>
        /// <param name="baseOpt"></param>
        /// <param name="baseOpts"></param>
        /// <param name="baseOptSet"></param>
        private static void TryGetBaseOptFromSingleOptSet(List<OptSet> qBaseOptSets, string _path, ref OptSel baseOpt, ref List<OptSel> baseOpts, ref OptSet baseOptSet)
        {
            Logger.LogDebug("CompGroupTools.TryGetBaseOptFromSingleOptSet");
            ObservableCollection<OptGroup> groups = new ObservableCollection<OptGroup>();
            foreach (OptSet os in qBaseOptSets)
            {
                // Only each set's first option is looked at to find its group, so this assumes the
                // first option carries the group that decides the base.
                OptGroup group = os.OptSels[0].OptGroup;
                groups.Add(group);
            }
            // Groups are told apart by Name, and the first of each name wins. The rest are treated
            // as duplicates and dropped.
            var distinctOptGroups = (from n in groups group n by n.Name into g select g.First()); // Turn into OptionGroup
            foreach (OptGroup gp in distinctOptGroups)
            {
                // Only a required, single-select group can have a default that stands for every
                // design, so only those are searched.
                if (gp.RequireSel == true && gp.MultiSel == false)
                {
                    OptGroup grp = LotSpecCommon.LotSpecCommon.GetOptionGroupOptions(_path, gp);
                    gp.OptSels = grp.OptSels;
                    foreach (OptSel item in gp.OptSels)
                    {
                        if (item.IsDefault == true)
                        {
                            baseOpt = item;
                            break;
                        }
                    }
                }
                // baseOpt starts with an empty name from OptSel(false), so this holds only once a
                // default has been found. The first group that has one ends the search.
                if (!string.IsNullOrWhiteSpace(baseOpt.Name))
                {
                    baseOpts.Add(baseOpt);
                    baseOptSet = LotSpecXml.GetOptSetBySels(_path, baseOpts);
                    break;
                }
            }
        }

        /// <summary>
        /// When we cant obtainthe base option from the last step we need to prompt the user to select one
        /// </summary>
        /// <param name="qBaseOptSets"></param>
        /// <param name="baseOptSet"></param>
        /// <param name="baseOpt"></param>
        /// <param name="baseOpts"></param>
        /// <param name="baseOptsBeyondBaseOpt"></param>
        /// <returns></returns>
        private static bool TryGetBaseOptFromUserSelection(List<OptSet> qBaseOptSets, ref OptSet baseOptSet, ref OptSel baseOpt, ref List<OptSel> baseOpts, ref List<OptSel> baseOptsBeyondBaseOpt)
        {
            Logger.LogDebug("CompGroupTools.TryGetBaseOptFromUserSelection");
            if (!ShowAndSelectBaseOptSet(qBaseOptSets, ref baseOptSet)) return false;

            // A set holding several options needs a second dialog to choose which of them is the
            // base. A single option is the base by itself.
            if (baseOptSet.OptSels.Count > 1)
            {
                if (!SelectBaseOptAndFilterSets(qBaseOptSets, baseOptSet, ref baseOpt, ref baseOpts, ref baseOptsBeyondBaseOpt)) return false;
            }
            else
            {
                // Moving the count up one makes the later condition check compare against sets one
                // larger than the single-option base set.
                baseOptSetOptCount++;
                baseOpt = baseOptSet.OptSels[0];
                baseOpts.Add(baseOptSet.OptSels[0]);
            }

            return true;
        }

        /// <summary>
        /// This shows the base optset to select, then we pull the selected optrom that when the user confirms
        /// </summary>
        /// <param name="qBaseOptSets"></param>
        /// <param name="baseOptSet"></param>
        /// <returns></returns>
        private static bool ShowAndSelectBaseOptSet(List<OptSet> qBaseOptSets, ref OptSet baseOptSet)
        {
            Logger.LogDebug("CompGroupTools.ShowAndSelectBaseOptSet");
            Views.PipelineCompGroupBaseGroupSelect optionSetSelect = new Views.PipelineCompGroupBaseGroupSelect(qBaseOptSets);

            if (optionSetSelect.ShowDialog() == true)
            {
                // Only the first set the dialog marks as selected is used. If none is marked,
                // baseOptSet stays as the caller passed it in.
                foreach (OptSet os in optionSetSelect.OptionSets)
                {
                    if (os.IsSelected)
                    {
                        baseOptSet = os;
                        break;
                    }
                }

                // The dialog's list is reset once the choice has been read out of it.
                optionSetSelect.OptionSets = new ObservableCollection<OptSet>();
                return true;
            }
            return false;
        }

        /// <summary>
        /// We select the first item in _os as the baseopt and remove all optsets from qBaseOptSets that have that opt
        /// </summary>
        /// <param name="qBaseOptSets"></param>
        /// <param name="baseOptSet"></param>
        /// <param name="baseOpt"></param>
        /// <param name="baseOpts"></param>
        /// <param name="baseOptsBeyondBaseOpt"></param>
        /// <returns></returns>
        private static bool SelectBaseOptAndFilterSets(List<OptSet> qBaseOptSets, OptSet baseOptSet, ref OptSel baseOpt, ref List<OptSel> baseOpts, ref List<OptSel> baseOptsBeyondBaseOpt)
        {
            Logger.LogDebug("CompGroupTools.SelectBaseOptAndFilterSets");
            Views.PipelineCompGroupBaseOptSelect baseOptSelect = new Views.PipelineCompGroupBaseOptSelect(baseOptSet);

            if (baseOptSelect.ShowDialog() == true)
            {
                // Options come from the dialog's copy of the set. The set is taken back again just
                // below, so the unchosen options are known.
                SelectBaseOpt(baseOptSelect.BaseOptSet.OptSels, ref baseOpt, ref baseOpts);
                AddBaseOptsBeyondBaseOpt(baseOptSet.OptSels, baseOpt, ref baseOptsBeyondBaseOpt, ref baseOpts);
                // This must run after AddBaseOptsBeyondBaseOpt, because the filter reads the list
                // that step fills.
                RemoveFilteredBaseOptSets(qBaseOptSets, baseOptsBeyondBaseOpt);
                return true;
            }
            return false;
        }

        /// <summary>
        /// we select the Isselected = true option in the _os, we want to only select one for the base.  we dont want to bring all the optsets with one of that option, if there are multiple selected we just choose the first one.
        /// </summary>
        /// <param name="optSels"></param>
        /// <param name="baseOpt"></param>
        /// <param name="baseOpts"></param>
        private static void SelectBaseOpt(IEnumerable<OptSel> optSels, ref OptSel baseOpt, ref List<OptSel> baseOpts)
        {
            Logger.LogDebug("CompGroupTools.SelectBaseOpt");
            foreach (OptSel sel in optSels)
            {
                if (sel.IsSelected)
                {
                    baseOpt = sel;
                    baseOpts.Add(sel);
                    break;
                }
            }
        }

        /// <summary>
        /// this time we are selecting the ones that dont match the first base opt in _os.  these will be passed along to the CompGroupBaseOptSelect screen to display the options that have the possibility of being selected along with the optsets we have filtered down to.
        /// </summary>
        /// <param name="optSels"></param>
        /// <param name="baseOpt"></param>
        /// <param name="baseOptsBeyondBaseOpt"></param>
        /// <param name="baseOpts"></param>
        private static void AddBaseOptsBeyondBaseOpt(IEnumerable<OptSel> optSels, OptSel baseOpt, ref List<OptSel> baseOptsBeyondBaseOpt, ref List<OptSel> baseOpts)
        {
            Logger.LogDebug("CompGroupTools.AddBaseOptsBeyondBaseOpt");
            foreach (OptSel sel in optSels)
            {
                // Options are matched by Name here, while most of this class matches by Code.
                if (sel.Name != baseOpt.Name)
                {
                    baseOptsBeyondBaseOpt.Add(sel);
                    baseOpts.Add(sel);
                }
            }
        }

        /// <summary>
        /// iterate backwards through the list of optsets and see if we need to remove them based on the user selection.
        /// </summary>
        /// <param name="qBaseOptSets"></param>
        /// <param name="baseOptsBeyondBaseOpt"></param>
        private static void RemoveFilteredBaseOptSets(List<OptSet> qBaseOptSets, List<OptSel> baseOptsBeyondBaseOpt)
        {
            Logger.LogDebug("CompGroupTools.RemoveFilteredBaseOptSets");
            // The loop runs backwards so that removing an entry does not skip the one after it.
            for (int i = qBaseOptSets.Count - 1; i >= 0; i--)
            {
                // A set is dropped unless it holds every other option of the chosen base set.
                // checkIfOptionIsContained returns true when a match is missing.
                if (checkIfOptionIsContained(baseOptsBeyondBaseOpt, qBaseOptSets[i])) qBaseOptSets.Remove(qBaseOptSets[i]);
            }
        }

        /// <summary>
        /// Here is where we start building levels based on the options and optsets
        /// This works by:
        /// Starting with the optset with the minimum number of options based on the optsets, which one of those I may have already selected my base option.
        /// Then the second set of comparison groups aree created based on the option sets with count + 1 of the base and contain the option in the first level with the different causing comp.  example - if I have im elev A and im ele B, I create a comp group for elev beign further up the tree.
        /// Under elev A I create a comp group for each base with count + 1 and contains Elev A.  etc.
        /// Under elev B I create one for base with count + 1 that contains Elev B
        /// under elev A for base with count + 1, for opt with count + 1 - I create two comp groups, one for the base and another for the option, these are the child - grandchild comps
        /// under elev B for baase with count + 1 for opt with count + 1, it can only have the option, so I create one for it.
        /// </summary>
        /// <param name="qBaseOptSets"></param>
        /// <param name="baseOpt"></param>
        /// <param name="baseOptSet"></param>
        /// <param name="baseOpts"></param>
        private static void ProcessMultiLevelComparisonGroups(List<OptSet> qBaseOptSets, OptSel baseOpt, OptSet baseOptSet, List<OptSel> baseOpts, List<OptSel> baseOptsBeyondBaseOpt)
        {
            Logger.LogDebug("CompGroupTools.ProcessMultiLevelComparisonGroups");
            // The chosen base becomes the single root. Every other qualifying base set hangs under
            // it as a child.
            LocalComparisonGroupModel baseCompGroup = CreateBaseCompGroup(baseOpt, baseOptSet);
            CompGroups.Add(baseCompGroup);
            List<OptSel> qElevPlusBaseOpts = new List<OptSel> { baseOpt };
            foreach (OptSet baseOs in qBaseOptSets)
            {
                if (baseOs.Code != baseCompGroup.OptSet.Code)
                {
                    CompGroups.Add(CreateSubCompGroup(baseCompGroup, baseOs));
                    // This list is filled but never read later in this method.
                    var elevPlusBaseOpts = baseOs.OptSels.Where(a => !baseOptsBeyondBaseOpt.Any(x => x.Code == a.Code)).ToList();
                    if (elevPlusBaseOpts.Count == 1)
                    {
                        qElevPlusBaseOpts.Add(elevPlusBaseOpts[0]);
                    }
                }
            }
            // A snapshot of the groups made so far: the root and its direct children. Later passes
            // add to CompGroups while looping over this copy, which avoids changing a collection
            // while it is being enumerated.
            ObservableCollection<LocalComparisonGroupModel> ElevLCGMs = new ObservableCollection<LocalComparisonGroupModel>();
            foreach (var item in CompGroups)
            {
                ElevLCGMs.Add(item);
            }
            // baseOpts holds one entry only when the base was one option with no companion
            // options. It holds several when the user picked one option from a larger set.
            if (baseOpts.Count == 1)
            {
                ProcessSingleBaseMultiLevel(ElevLCGMs);
            }
            else
            {
                ProcessMultiBaseMultiLevel(ElevLCGMs, baseOptSetOptCount);
            }

            // Flags are set after the whole tree is built, because duplicate option names can only
            // be counted once every group exists.
            SetConditionFlags(qBaseOptSets, baseOptSetOptCount);
        }

        /// <summary>
        /// We need to pass in elevLCGMs and the optsets only have one base option.
        /// </summary>
        /// <param name="ElevLCGMs"></param>
        private static void ProcessSingleBaseMultiLevel(ObservableCollection<LocalComparisonGroupModel> ElevLCGMs)
        {
            Logger.LogDebug("CompGroupTools.ProcessSingleBaseMultiLevel");
            bool attemtpingOptsForElev = true;
            // The first pass starts at option sets of size 2 and goes up until no set has that
            // size. A gap in the sizes, such as 2 then 4, ends the loop at 3.
            int createdLevelCtr = 2;

            while (attemtpingOptsForElev)
            {
                var qElevPlusOpts = GetOptionSetsWithCount(createdLevelCtr);

                if (qElevPlusOpts.Count > 0)
                {
                    ProcessElevLCGMsForOpts(ElevLCGMs, qElevPlusOpts);
                    createdLevelCtr++;
                }
                else
                {
                    attemtpingOptsForElev = false;
                }
            }
        }
        /// <summary>
        /// Gets option sets that contain an optset of count
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        private static List<OptSet> GetOptionSetsWithCount(int count)
        {
            Logger.LogDebug("CompGroupTools.GetOptionSetsWithCount");
            // Reads the member OptSets, already filtered, not the base candidates.
            return OptSets.Where(os => os.OptSels.Count == count).ToList();
        }
        /// <summary>
        /// We pass in the elev level and the optset with count + 1 of base option.
        /// we iterate the optsets to make sure they contain the option and then
        /// if it does and we are working on the elev level reached as max, we create a comp group for the above level as max, if it includes another option we process nonelevopts
        /// </summary>
        /// <param name="ElevLCGMs"></param>
        /// <param name="qElevPlusOpts"></param>
        private static void ProcessElevLCGMsForOpts(ObservableCollection<LocalComparisonGroupModel> ElevLCGMs, List<OptSet> qElevPlusOpts)
        {
            Logger.LogDebug("CompGroupTools.ProcessElevLCGMsForOpts");
            foreach (LocalComparisonGroupModel lcgm in ElevLCGMs)
            {
                foreach (OptSet os in qElevPlusOpts)
                {
                    ProcessSingleOptSetForLCGM(lcgm, os);
                }
            }
        }
        /// <summary>
        /// We need to separate out the elevation option out of the optset, and create the sub the base gets created otherwise
        /// </summary>
        /// <param name="lcgm"></param>
        /// <param name="os"></param>
        private static void ProcessSingleOptSetForLCGM(LocalComparisonGroupModel lcgm, OptSet os)
        {
            Logger.LogDebug("CompGroupTools.ProcessSingleOptSetForLCGM");
            string elevCode = lcgm.Option.Code;
            var qElevOpts = os.OptSels.Where(opt => opt.Code == elevCode).ToList();
            if (qElevOpts.Count > 0)
            {
                // A two-option set that holds this group's option differs from it by one option,
                // so it nests directly under it.
                if (os.OptSels.Count == 2)
                {
                    CompGroups.Add(CreateSubCompGroupforSingleBase(lcgm, os));
                }
                else
                {
                    HandleNonElevOpts(lcgm, os, elevCode);
                }
            }
        }
        /// <summary>
        /// This is when we have a base option with a another option, we may need to handle an extra level.  If there are more than one decisions, well create them along with the elev and base atthe lowest level possible in the lcgmtree
        /// </summary>
        /// <param name="lcgm"></param>
        /// <param name="os"></param>
        /// <param name="elevCode"></param>
        private static void HandleNonElevOpts(LocalComparisonGroupModel lcgm, OptSet os, string elevCode)
        {
            Logger.LogDebug("CompGroupTools.HandleNonElevOpts");
            var qNonElevOpts = os.OptSels.Where(opt => opt.Code != elevCode).ToList();
            int compGroupFindCtr = 0;
            foreach (OptSel opt in qNonElevOpts)
            {
                // Only direct children are searched. The deeper placement runs only when exactly
                // one of the other options already has a child group here.
                var compGroups = lcgm.SubComparisonGroups.Where(scgm => scgm.Option.Code == opt.Code);
                if (compGroups.Any())
                {
                    compGroupFindCtr++;
                }
            }

            if (compGroupFindCtr == 1)
            {
                GetLowestLevelCMG(lcgm, os);
            }
        }

        /// <summary>
        /// We may have multiple bases per lcgmelevated.  So we need to include in the loop to bring back those base + option comp groups.
        /// </summary>
        /// <param name="ElevLCGMs"></param>
        /// <param name="baseOptSetOptCount"></param>
        private static void ProcessMultiBaseMultiLevel(ObservableCollection<LocalComparisonGroupModel> ElevLCGMs, int baseOptSetOptCount)
        {
            Logger.LogDebug("CompGroupTools.ProcessMultiBaseMultiLevel");
            bool attemptingVarOptSets = true;
            // The search starts one above the base set size, because sets of base size are already
            // in the tree as bases.
            int computeOptionSetCount = baseOptSetOptCount;

            while (attemptingVarOptSets)
            {
                var qUnprocessedOptSets = GetUnprocessedOptSets(computeOptionSetCount + 1);
                if (qUnprocessedOptSets.Count > 0)
                {
                    ProcessMultiBaseLevelForLCGMs(ElevLCGMs, qUnprocessedOptSets);
                    computeOptionSetCount++;
                }
                else
                {
                    attemptingVarOptSets = false;
                }
            }
        }
        /// <summary>
        /// Gets the optionsets that have count items in the optsel and the optionset is not already created in the comp group tree
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        private static List<OptSet> GetUnprocessedOptSets(int count)
        {
            Logger.LogDebug("CompGroupTools.GetUnprocessedOptSets");
            var optSetsWithCount = OptSets.Where(os => os.OptSels.Count == count).ToList();
            // A set counts as processed when a group already uses the same set Name.
            return optSetsWithCount.Where(a => !CompGroups.Any(x => x.OptSet.Name == a.Name)).ToList();
        }
        /// <summary>
        /// for each elevated comp group we need to process the lcgms level
        /// </summary>
        /// <param name="ElevLCGMs"></param>
        /// <param name="qUnprocessedOptSets"></param>
        private static void ProcessMultiBaseLevelForLCGMs(ObservableCollection<LocalComparisonGroupModel> ElevLCGMs, List<OptSet> qUnprocessedOptSets)
        {
            Logger.LogDebug("CompGroupTools.ProcessMultiBaseLevelForLCGMs");
            foreach (LocalComparisonGroupModel cgm in ElevLCGMs)
            {
                ProcessMultiBaseLevelForLCGM(cgm, qUnprocessedOptSets);
            }
        }
        /// <summary>
        /// for each optset we remove the elev opt, the rest are compared, when we have more than one per then we need to find the lower level comp group its contained in and find the comp group with the common item in the work with the _os.
        /// </summary>
        /// <param name="cgm"></param>
        /// <param name="qUnprocessedOptSets"></param>
        private static void ProcessMultiBaseLevelForLCGM(LocalComparisonGroupModel cgm, List<OptSet> qUnprocessedOptSets)
        {
            Logger.LogDebug("CompGroupTools.ProcessMultiBaseLevelForLCGM");
            // This runs backwards because TryAddSubCompGroup may remove entry i from the list
            // being walked.
            for (int i = qUnprocessedOptSets.Count - 1; i >= 0; i--)
            {
                // Each remaining set is placed at most once. After removal, the next group in the
                // snapshot no longer sees it.
                var elevCode = cgm.Option.Code;
                var qElevOpts = qUnprocessedOptSets[i].OptSels.Where(opt => opt.Code == elevCode).ToList();
                if (qElevOpts.Count == 1)
                {
                    var nonElevOpt = qUnprocessedOptSets[i].OptSels.Where(opt => opt.Code != elevCode).ToList();
                    if (nonElevOpt.Count > 0)
                    {
                        TryAddSubCompGroup(cgm, qUnprocessedOptSets, i);
                    }
                }
            }
        }
        /// <summary>
        /// here is where we add the comp groups from the unprocessedOptSet when the type is singular
        /// </summary>
        /// <param name="cgm"></param>
        /// <param name="qUnprocessedOptSets"></param>
        /// <param name="index"></param>
        private static void TryAddSubCompGroup(LocalComparisonGroupModel cgm, List<OptSet> qUnprocessedOptSets, int index)
        {
            Logger.LogDebug("CompGroupTools.TryAddSubCompGroup");
            OptSet optSet = qUnprocessedOptSets[index];
            foreach (LocalComparisonGroupModel tempCgm in CompGroups)
            {
                // The parent must share all but one option. Example: a set of three options nests
                // under the first group whose set holds two of them.
                var sharedOpts = tempCgm.OptSet.OptSels.Where(a => optSet.OptSels.Any(x => x.Code == a.Code)).ToList();
                if (sharedOpts.Count == (optSet.OptSels.Count - 1))
                {
                    CompGroups.Add(CreateSubCompGroup(tempCgm, optSet));
                    // Removal must follow the Add, and the break stops the enumeration of
                    // CompGroups, which the Add has just changed.
                    qUnprocessedOptSets.RemoveAt(index);
                    break;
                }
            }
        }
        /// <summary>
        /// this step sets the IsConditionUserAttentionflag which is highlighted with red in the comparison editor.  It is set when the comparison only involves subcomponents of the degree of the base option set.  In other words, if I have 3 bases and two options the base as 3 only and option sets with 4 can cause an ambiguity when looking at which designs to compare, they could compare base3 to three4 or base3 type B
        /// </summary>
        /// <param name="qBaseOptSets"></param>
        /// <param name="baseOptSetOptCount"></param>
        private static void SetConditionFlags(List<OptSet> qBaseOptSets, int baseOptSetOptCount)
        {
            Logger.LogDebug("CompGroupTools.SetConditionFlags");
            foreach (LocalComparisonGroupModel lcgm in CompGroups)
            {
                // Groups that share an OptionName compare the same option under different bases.
                // Only these need a condition telling them apart.
                var qDupLCGM = from tempLCGM in CompGroups
                               where tempLCGM.OptionName == lcgm.OptionName
                               select tempLCGM;
                if (qDupLCGM.Count() > 1)
                {
                    foreach (OptSet eos in qBaseOptSets)
                    {
                        var qCondition = from optsel in lcgm.OptSet.OptSels
                                         where eos.OptSels[0].Code == optsel.Code
                                         select optsel;
                        if (qCondition.ToList().Count > 0)
                        {
                            lcgm.Condition = qCondition.ToList()[0].Code;
                            // Example: with bases of size 2, a duplicate group of 4 options is
                            // flagged, but one of 3 is not. The count grows once for each base set
                            // that matches.
                            if (lcgm.OptSet.OptSels.Count() > baseOptSetOptCount + 1)
                            {
                                lcgm.IsConditionUserAttention = true;
                                notificationCount++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is the least complex hierarchical structure.  We just need to create a level for each base and then add everything under them one level deeper.
        /// </summary>
        /// <param name="qBaseOptSets"></param>
        private static void ProcessSingleLevelComparisonGroups(List<OptSet> qBaseOptSets)
        {
            Logger.LogDebug("CompGroupTools.ProcessSingleLevelComparisonGroups");
            ObservableCollection<LocalComparisonGroupModel> TopLevelLCGMs = CreateTopLevelLCGMs(qBaseOptSets);
            ProcessSingleLevelSubGroups(TopLevelLCGMs);
            SetSingleLevelConditions(qBaseOptSets);
        }

        /// <summary>
        /// creates comp groups for the base level
        /// </summary>
        /// <param name="qBaseOptSets"></param>
        /// <returns></returns>
        private static ObservableCollection<LocalComparisonGroupModel> CreateTopLevelLCGMs(List<OptSet> qBaseOptSets)
        {
            Logger.LogDebug("CompGroupTools.CreateTopLevelLCGMs");
            ObservableCollection<LocalComparisonGroupModel> TopLevelLCGMs = new ObservableCollection<LocalComparisonGroupModel>();
            foreach (OptSet os in qBaseOptSets)
            {
                // In single-level mode every candidate set becomes its own root. Its first option
                // serves as its base option.
                LocalComparisonGroupModel compGroup = CreateBaseCompGroup(os.OptSels[0], os);
                CompGroups.Add(compGroup);
                TopLevelLCGMs.Add(compGroup);
            }
            return TopLevelLCGMs;
        }

        /// <summary>
        /// creates comp groups for the option level
        /// </summary>
        /// <param name="TopLevelLCGMs"></param>
        private static void ProcessSingleLevelSubGroups(ObservableCollection<LocalComparisonGroupModel> TopLevelLCGMs)
        {
            Logger.LogDebug("CompGroupTools.ProcessSingleLevelSubGroups");
            bool attemptingDecisionOptSets = true;
            int decisionCountBase = 2;

            while (attemptingDecisionOptSets)
            {
                var qElevPlusOpts = OptSets.Where(os => os.OptSels.Count == decisionCountBase).ToList();


                if (qElevPlusOpts.Count > 0)
                {
                    foreach (LocalComparisonGroupModel cgm in TopLevelLCGMs)
                    {
                        foreach (OptSet os in qElevPlusOpts)
                        {
                            var elevCode = cgm.Option.Code;
                            var qElevOpts = os.OptSels.Where(opt => opt.Code == elevCode).ToList();
                            // The size-2 check means only sets with one extra option are added.
                            // Larger sizes are still visited, but they make no groups.
                            if (qElevOpts.Count > 0 && os.OptSels.Count == 2)
                            {
                                CompGroups.Add(CreateSubCompGroup(cgm, os));
                            }
                        }
                    }
                    decisionCountBase++;
                }
                else
                {
                    attemptingDecisionOptSets = false;
                }
            }
        }

        /// <summary>
        /// Sets the condition for each option in a comp group
        /// </summary>
        /// <param name="qBaseOptSets"></param>
        private static void SetSingleLevelConditions(List<OptSet> qBaseOptSets)
        {
            Logger.LogDebug("CompGroupTools.SetSingleLevelConditions");
            foreach (LocalComparisonGroupModel lcgm in CompGroups)
            {
                // This is the same duplicate-name rule as SetConditionFlags, but nothing is
                // flagged for review.
                var qDupLCGM = from tempLCGM in CompGroups
                               where tempLCGM.OptionName == lcgm.OptionName
                               select tempLCGM;
                if (qDupLCGM.Count() > 1)
                {
                    foreach (OptSet eos in qBaseOptSets)
                    {
                        var qCondition = from optsel in lcgm.OptSet.OptSels
                                         where eos.OptSels[0].Code == optsel.Code
                                         select optsel;
                        if (qCondition.ToList().Count > 0)
                        {
                            lcgm.Condition = qCondition.ToList()[0].Code;
                        }
                    }
                }
            }

        }
        /// <summary>
        /// shows the completion message
        /// </summary>
        private static void ShowCompletionMessage()
        {
            Logger.LogDebug("CompGroupTools.ShowCompletionMessage");
            if (notificationCount > 0)
            {
                // The total counts every group, roots included. The review count adds option and
                // condition flags together.
                System.Windows.MessageBox.Show($"Comparison group generation has been completed. ( {CompGroups.Count.ToString()} ) Comparisons were created. ( {notificationCount.ToString()} ) items need reviewed for accuracy.", "Attention", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            else
            {
                System.Windows.MessageBox.Show("Comparison group generation has been completed. ( " + CompGroups.Count.ToString() + " ) Comparisons were created.", "Attention", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }

        }
        /// <summary>
        /// This is called when a new level is needed to be added.  I add it to the collection as is, add the new bics to the optset, and add the child to the parent model.
        /// </summary>
        /// <param name="_parentLCGM"></param>
        /// <param name="_os"></param>
        /// <returns></returns>
        internal static LocalComparisonGroupModel CreateSubCompGroup(LocalComparisonGroupModel _parentLCGM, OptSet _os)
        {
            Logger.LogDebug("CompGroupTools.CreateSubCompGroup");
            LocalComparisonGroupModel newLCGM = new LocalComparisonGroupModel();
            newLCGM.HouseId = houseId;

            newLCGM.CompareToId = _parentLCGM.Id;
            newLCGM.CompToOptName = _parentLCGM.Option.Code;
            newLCGM.ParentLCGM = _parentLCGM;

            // Children share their parent's OptionSets and the class-wide Options. They point at
            // these objects rather than holding copies.
            newLCGM.OptionSets = _parentLCGM.OptionSets;

            newLCGM.LevelNum = _parentLCGM.LevelNum + 1;
            if (newLCGM.LevelNum >= maxLevel) newLCGM.IsMaxLevel = true;

            newLCGM.Options = Options;

            ObservableCollection<OptSel> temp = new ObservableCollection<OptSel>();
            foreach (OptSel opt in _os.OptSels)
            {
                temp.Add(opt);
            }
            // The set is looked up again by its options so the group refers to the entry in
            // OptionSets, whose IsSelected it then changes. If no entry matches, OptSet keeps its
            // default value.
            OptSet qOptionSet = LotSpecCommon.LotSpecCommon.GetOptSetByOptSels(path, temp);
            if (qOptionSet != null)
            {
                foreach (OptSet os in newLCGM.OptionSets)
                {
                    if (os.Code == qOptionSet.Code)
                    {
                        newLCGM.OptSet = os;
                        newLCGM.OptSet.IsSelected = true;
                        break;
                    }
                }
            }

            // The group's option is the single option its set adds to its parent's set. Zero or
            // several differences leave Option unset.
            var qLCGMOptionSels = newLCGM.OptSet.OptSels.Where(a => !newLCGM.ParentLCGM.OptSet.OptSels.Any(x => x.Code == a.Code)).ToList();
            if (qLCGMOptionSels.Count == 1)
            {
                foreach (LocalComparisonGroupOptionModel option in newLCGM.Options)
                {
                    if (option.Code == qLCGMOptionSels[0].Code)
                    {
                        newLCGM.Option = option;
                        newLCGM.OptionName = option.Code;
                        break;
                    }
                }
            }
            // A missing option marks the group for review. Such a group gets no Id and stays
            // unchecked.
            if (string.IsNullOrWhiteSpace(newLCGM.Option.Code))
            {
                newLCGM.IsOptionUserAttention = true;
                notificationCount++;
            }

            newLCGM.OptionsId = newLCGM.Option.Id.ToString();
            newLCGM.LevelNum = _parentLCGM.LevelNum + 1;
            newLCGM.IsChecked = false;

            // The child is attached before the Id is given. The Id is read from the parent only
            // when the parent's own children are made, so the order does not matter here.
            _parentLCGM.SubComparisonGroups.Add(newLCGM);

            if (!newLCGM.IsOptionUserAttention)
            {
                newLCGM.Id = System.Guid.NewGuid().ToString();
                newLCGM.IsChecked = true;
            }

            _os.IsSelected = true;
            return newLCGM;
        }
        /// <summary>
        /// This is when we already have the base in the comp group and the optsetselect screen, will show all comparisons with  base.
        /// It differs in that instead of determining the option by the opt select, we use the options value from the option retrieved from the lotspec.
        /// </summary>
        /// <param name="_parentLCGM"></param>
        /// <param name="_os"></param>
        /// <returns></returns>
        internal static LocalComparisonGroupModel CreateSubCompGroupforSingleBase(LocalComparisonGroupModel _parentLCGM, OptSet _os)
        {
            Logger.LogDebug("CompGroupTools.CreateSubCompGroupforSingleBase");
            LocalComparisonGroupModel newLCGM = new LocalComparisonGroupModel();
            newLCGM.HouseId = houseId;

            newLCGM.CompareToId = _parentLCGM.Id;
            newLCGM.CompToOptName = _parentLCGM.Option.Code;
            newLCGM.ParentLCGM = _parentLCGM;

            newLCGM.OptionSets = _parentLCGM.OptionSets;

            newLCGM.LevelNum = _parentLCGM.LevelNum + 1;
            if (newLCGM.LevelNum >= maxLevel) newLCGM.IsMaxLevel = true;

            newLCGM.Options = Options;

            ObservableCollection<OptSel> temp = new ObservableCollection<OptSel>();
            foreach (OptSel opt in _os.OptSels)
            {
                temp.Add(opt);
            }
            OptSet qOptionSet = LotSpecCommon.LotSpecCommon.GetOptSetByOptSels(path, temp);

            foreach (OptSet os in newLCGM.OptionSets)
            {
                try
                {
                    // Unlike CreateSubCompGroup, no null check is made on the lookup. Any
                    // exception is logged, and OptSet keeps whatever value it had.
                    if (os.Code == qOptionSet.Code)
                    {
                        newLCGM.OptSet = os;
                        newLCGM.OptSet.IsSelected = true;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(ex);
                }
            }

            var qLCGMOptionSels = newLCGM.OptSet.OptSels.Where(a => !newLCGM.ParentLCGM.OptSet.OptSels.Any(x => x.Code == a.Code)).ToList();
            if (qLCGMOptionSels.Count == 1)
            {
                foreach (LocalComparisonGroupOptionModel option in newLCGM.Options)
                {
                    if (option.Code == qLCGMOptionSels[0].Code)
                    {
                        newLCGM.Option = option;
                        newLCGM.OptionName = option.Code;
                        break;
                    }
                }
            }
            if (string.IsNullOrWhiteSpace(newLCGM.Option.Code))
            {
                newLCGM.IsOptionUserAttention = true;
                notificationCount++;
            }

            newLCGM.OptionsId = newLCGM.Option.Id.ToString();
            newLCGM.LevelNum = _parentLCGM.LevelNum + 1;
            newLCGM.IsChecked = false;

            _parentLCGM.SubComparisonGroups.Add(newLCGM);

            if (!newLCGM.IsOptionUserAttention)
            {
                newLCGM.Id = System.Guid.NewGuid().ToString();
                newLCGM.IsChecked = true;
            }

            _os.IsSelected = true;
            return newLCGM;
        }
        /// <summary>
        /// This is needed to create the lowest order comp groups when they exist.
        /// </summary>
        /// <param name="_parent"></param>
        /// <param name="_optSet"></param>
        internal static void GetLowestLevelCMG(LocalComparisonGroupModel _parent, OptSet _optSet)
        {
            Logger.LogDebug("CompGroupTools.GetLowestLevelCMG");
            // The search goes down through children whose option is in the set. A group is added
            // only at a leaf whose option the set contains.
            foreach (LocalComparisonGroupModel cgm in _parent.SubComparisonGroups)
            {
                var optContained = _optSet.OptSels.Where(opt => opt.Code == cgm.OptionName);
                if (optContained.Count() > 0)
                {
                    GetLowestLevelCMG(cgm, _optSet);
                }
            }

            if (_parent.SubComparisonGroups.Count() == 0)
            {
                var optContainedInSet = _optSet.OptSels.Where(opt => opt.Code == _parent.OptionName);
                if (optContainedInSet.Count() == 1)
                {
                    // create this level
                    CompGroups.Add(CreateSubCompGroupforSingleBase(_parent, _optSet));
                }
            }
        }
        /// <summary>
        /// for single level comp groups, when trying to create the base comp groups, using opt select since all comps are one level
        /// </summary>
        /// <param name="baseOpt"></param>
        /// <param name="baseOptSet"></param>
        /// <returns></returns>
        internal static LocalComparisonGroupModel CreateBaseCompGroup(OptSel baseOpt, OptSet baseOptSet)
        {
            Logger.LogDebug("CompGroupTools.CreateBaseCompGroup");
            LocalComparisonGroupModel newLCGM = new LocalComparisonGroupModel();
            newLCGM.HouseId = houseId;
            newLCGM.OptionSets = OptSets;

            ObservableCollection<OptSel> options = new ObservableCollection<OptSel>();
            options.Add(baseOpt);

            OptSet returnedOptionSet;
            // A set with a name from selection is used as it is. Otherwise the set is looked up by
            // the single base option.
            if (!string.IsNullOrWhiteSpace(baseOptSet.Name))
            { 
                returnedOptionSet = baseOptSet;
            }
            else
            {
                returnedOptionSet = LotSpecCommon.LotSpecCommon.GetOptSetByOptSels(path, options);
            }
            newLCGM.Options = Options;

            // Matching is by Code against the shared OptionSets, so the group refers to and
            // selects that shared entry.
            foreach (OptSet os in newLCGM.OptionSets)
            {
                if (os.Code == returnedOptionSet.Code)
                {
                    newLCGM.OptSet = os;
                    newLCGM.OptSet.IsSelected = true;
                    break;
                }
            }

            foreach (LocalComparisonGroupOptionModel opt in newLCGM.Options)
            {
                if (opt.Code == baseOpt.Code)
                {
                    newLCGM.Option = opt;
                    break;
                }
            }

            newLCGM.OptionsId = newLCGM.Option.Id.ToString();
            newLCGM.IsChecked = false;
            newLCGM.OptionName = baseOpt.Code;

            // Base groups always get an Id and are always checked, because their option comes
            // straight from baseOpt.
            newLCGM.Id = System.Guid.NewGuid().ToString();
            newLCGM.IsChecked = true;

            baseOptSet.IsSelected = true;
            return newLCGM;
        }
        /// <summary>
        /// used for single level comp groups when looking for the lowest level comp group.
        /// </summary>
        /// <param name="_parent"></param>
        /// <param name="_optSet"></param>
        internal static void GetLowestLevelCMGForSingleLevel(LocalComparisonGroupModel _parent, OptSet _optSet)
        {
            Logger.LogDebug("CompGroupTools.GetLowestLevelCMGForSingleLevel");
            foreach (LocalComparisonGroupModel cgm in _parent.SubComparisonGroups)
            {

                var optContained = _optSet.OptSels.Where(opt => opt.Code == cgm.OptionName);
                if (optContained.Count() > 0)
                {
                    GetLowestLevelCMGForSingleLevel(cgm, _optSet);
                }
            }

            if (_parent.SubComparisonGroups.Count() == 0)
            {
                var optContainedInSet = _optSet.OptSels.Where(opt => opt.Code == _parent.OptionName);
                if (optContainedInSet.Count() == 1)
                {
                    LocalComparisonGroupModel newBaseCompGroup = new LocalComparisonGroupModel();

                    // If no option matches, an empty model is used as the parent.
                    foreach (OptSel os in _optSet.OptSels)
                    {
                        if (os.Code == _parent.OptionName)
                        {
                            newBaseCompGroup = CreateBaseCompGroupForSingleLevel(os, _optSet);
                            CompGroups.Add(newBaseCompGroup);
                            break;
                        }
                    }
                    CompGroups.Add(CreateSubCompGroup(newBaseCompGroup, _optSet));
                    // create this level
                }
            }
        }
        /// <summary>
        /// this time we get the optset out of the local database not our lotspec database.
        /// </summary>
        /// <param name="baseOpt"></param>
        /// <param name="_optset"></param>
        /// <returns></returns>
        internal static LocalComparisonGroupModel CreateBaseCompGroupForSingleLevel(OptSel baseOpt, OptSet _optset)
        {
            Logger.LogDebug("CompGroupTools.CreateBaseCompGroupForSingleLevel");
            LocalComparisonGroupModel newLCGM = new LocalComparisonGroupModel();
            newLCGM.HouseId = houseId;
            newLCGM.OptionSets = OptSets;
            newLCGM.Options = Options;
            // The lookup uses every option of the set, not the single base option.
            OptSet qOptionSet = LotSpecCommon.LotSpecCommon.GetOptSetByOptSels(path, _optset.OptSels);

            foreach (OptSet os in newLCGM.OptionSets)
            {
                if (os.Code == qOptionSet.Code)
                {
                    newLCGM.OptSet = os;
                    newLCGM.OptSet.IsSelected = true;
                    break;
                }
            }

            foreach (LocalComparisonGroupOptionModel opt in newLCGM.Options)
            {
                if (opt.Code == baseOpt.Code)
                {
                    newLCGM.Option = opt;
                    break;
                }
            }

            newLCGM.OptionsId = newLCGM.Option.Id.ToString();
            newLCGM.IsChecked = false;
            newLCGM.OptionName = baseOpt.Code;
            newLCGM.Id = System.Guid.NewGuid().ToString();
            newLCGM.IsChecked = true;
            return newLCGM;
        }
        /// <summary>
        /// simple routine to determine if an optionset dont contain a list of options
        /// </summary>
        /// <param name="_opts"></param>
        /// <param name="_optset"></param>
        /// <returns></returns>
        internal static bool checkIfOptionIsContained(List<OptSel> _opts, OptSet _optset)
        {
            Logger.LogDebug("CompGroupTools.checkIfOptionIsContained");
            int ctr = 0;
            foreach (OptSel opt in _opts)
            {
                foreach (OptSel os in _optset.OptSels)
                {
                    // Matched by Name. The same option showing up twice in either list counts
                    // twice, which can push the total off _opts.Count.
                    if (opt.Name == os.Name)
                    {
                        ctr++;
                    }
                }
            }
            // True means at least one option in _opts is missing from the set. An empty _opts
            // always returns false.
            if (ctr == (_opts.Count))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Drops option sets whose ForMaterials property is false. The property is read by
        /// reflection, so sets whose type lacks it are kept.
        /// </summary>
        internal static void CheckForNonMaterialOptSets()
        {
            Logger.LogDebug("CompGroupTools.CheckForNonMaterialOptSets");
            // This runs backwards so that removing an entry does not skip the next one.
            for (int i = OptSets.Count - 1; i >= 0; i--)
            {
                try
                {
                    Type type = OptSets[i].GetType();
                    System.Reflection.PropertyInfo prop = type.GetProperty("ForMaterials");

                    if (prop != null)
                    {
                        // A value that is not a bool throws here. It is logged and the set is
                        // kept.
                        var value = (bool)prop.GetValue(OptSets[i], null);
                        if (!value) OptSets.Remove(OptSets[i]);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(ex);
                }
            }
        }

        #endregion Public Methods
    }
}
