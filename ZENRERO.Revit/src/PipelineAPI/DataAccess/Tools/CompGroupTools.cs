/*
 * Builds a tree of comparison groups for a house by matching LotSpec option sets against the
 * structural options of a linked Pipeline house, and writes each group to Pipeline as it is
 * created. GenerateComparisonGroups is the entry point: it stores its inputs in static fields,
 * drops option sets whose ForMaterials flag is false, and loads the LotSpec and Pipeline option
 * lists. It then lets the user drop or cancel unmatched options and picks the base option sets,
 * those with the fewest options. Next it branches on pipelineMax into a deep tree or a two-level
 * tree, and finally reports how many groups were created. Every helper reads the static fields set
 * at the start of GenerateComparisonGroups, so the helpers only give sensible results during or
 * after that call, and two runs must not overlap.
 */
using LotSpec.Common;
using LotSpec.Common.Models;
using ZENRERO.Pipeline.SharedLib;
using ZENRERO.Revit.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using static System.Net.Mime.MediaTypeNames;

namespace ZENRERO.Revit.PipelineAPI.DataAccess.Tools
{
    internal static class CompGroupTools
    {
        /// <summary>
        /// Depth limit for the tree. A group whose LevelNum is not below it is flagged IsMaxLevel,
        /// and a value above 2 selects the deep-tree branch.
        /// </summary>
        private static int pipelineMax;
        /// <summary>
        /// LotSpec path passed to every LotSpecCommon and LotSpecXml lookup.
        /// </summary>
        private static string path;
        /// <summary>
        /// Pipeline house id stamped on every group and used to load the house's structural
        /// options.
        /// </summary>
        private static string houseId;
        /// <summary>
        /// Holds the caller's own collection after GenerateComparisonGroups runs, because the
        /// assignment stores a reference. Removals made by CheckForNonMaterialOptSets and
        /// CheckIfLotSpecOptsMatchPipeline therefore also change the collection the caller passed
        /// in.
        /// </summary>
        private static ObservableCollection<OptSet> OptSets = new ObservableCollection<OptSet>();
        /// <summary>
        /// Flat list of every group created in the current run, in creation order, and the value
        /// returned to the caller. Parent and child links live separately in each group's ParentCGM
        /// and SubComparisonGroups.
        /// </summary>
        private static ObservableCollection<ComparisonGroupModel> CompGroups;
        /// <summary>
        /// Counts groups flagged for user attention, whether for a missing option or a questionable
        /// condition. It is reset at the start of each run and shown in the completion message.
        /// </summary>
        private static int notificationCount;
        /// <summary>
        /// Number of options in each base option set. FindBaseOptSets sets it through a ref, and
        /// SelectBaseOptSet can raise it by one. It is later used as the starting level and as the
        /// attention threshold in SetConditionsForCompGroups.
        /// </summary>
        private static int baseOptSetOptCount;
        /// <summary>
        /// The options of a multi-option base set other than the one the user picked as the base
        /// option. It is filled only by TrySelectBaseOptAndBeyond.
        /// </summary>
        private static List<OptSel> baseOptsBeyondBaseOpt;
        /// <summary>
        /// Structural options of the Pipeline house, matched by StructuralOption.Name against
        /// LotSpec option codes.
        /// </summary>
        private static ObservableCollection<SharedStructuralHouseOption> PipelineOptions;
        /// <summary>
        /// Options read from the LotSpec file. Each new group compares these against its Pipeline
        /// options.
        /// </summary>
        private static ObservableCollection<OptSel> LotSpecOptions;

        /// <summary>
        /// Returns CompGroups early, possibly empty, when the user cancels a dialog or no base
        /// option set exists. Otherwise it returns every group built in this run, after the
        /// completion message has been shown.
        /// </summary>
        internal static ObservableCollection<ComparisonGroupModel> GenerateComparisonGroups(
            ObservableCollection<OptSet> _optSets,
            int _pipelineMax,
            string _path,
            string _houseId)
        {
            Logger.LogDebug("CompGroupTools.GenerateComparisonGroups");
            // Reset here because the counter is static and would otherwise carry over from the
            // previous run.
            notificationCount = 0;
            pipelineMax = _pipelineMax;
            path = _path;
            houseId = _houseId;
            OptSets = _optSets;
            // Filtering happens before the base-set search, so sets removed here never become base
            // sets or sub-groups.
            CheckForNonMaterialOptSets();
            CompGroups = new ObservableCollection<ComparisonGroupModel>();

            // The base-set search starts at sets with one option and climbs from there.
            baseOptSetOptCount = 1;
            // Its Name is tested at the check below to tell whether FindBaseOptAndSet found a
            // default option. When it did not, the user is asked instead.
            var baseOpt = new OptSel(false);
            var baseOptSet = new OptSet();
            var baseOpts = new List<OptSel>();
            baseOptsBeyondBaseOpt = new List<OptSel>();
            PipelineOptions = new ObservableCollection<SharedStructuralHouseOption>();
            LotSpecOptions = new ObservableCollection<OptSel>();

            LotSpecOptions = new ObservableCollection<OptSel>(LotSpecCommon.LotSpecCommon.GetLotSpecOptions(path));
            // Must be loaded before the match check below, which compares the two lists.
            PipelineOptions = Pipeline.GetStructuralHouseOptions(houseId);

            // May remove option sets that use unmatched options. It returns true only when the
            // user cancels the dialog.
            bool shouldStop = CheckIfLotSpecOptsMatchPipeline();
            if (shouldStop) return CompGroups;

            var maxOptsPerOptSet = GetMaxOptsPerOptSet();

            bool found;
            // Passing the static field by ref means the count found here is stored in
            // baseOptSetOptCount for the rest of the run.
            var qBaseOptSets = FindBaseOptSets(ref baseOptSetOptCount, maxOptsPerOptSet, out found);
            if (!found) return CompGroups;

            // The automatic default-option search only applies when every base set has a single
            // option.
            if (baseOptSetOptCount == 1)
            {
                FindBaseOptAndSet(_path, qBaseOptSets, baseOpts, ref baseOpt, ref baseOptSet);
            }

            // Reached when the automatic search was skipped or found no default. If the user
            // cancels, no groups are built.
            if (string.IsNullOrWhiteSpace(baseOpt.Name))
            {
                if (!SelectBaseOptSet(qBaseOptSets, ref baseOptSet, ref baseOpt, baseOpts, baseOptsBeyondBaseOpt))
                    return CompGroups;
            }

            // A pipelineMax above 2 builds one top-level group with nested levels. Otherwise, each
            // base set becomes its own top-level group with one level of children.
            if (pipelineMax > 2)
            {
                ProcessPipelineMaxGreaterThanTwo(qBaseOptSets, baseOpt, baseOptSet, baseOpts, baseOptsBeyondBaseOpt);
            }
            else
            {
                ProcessPipelineMaxTwoOrLess(qBaseOptSets);
            }

            // Shown even when no groups were created.
            ShowCompletionMessage();
            return CompGroups;
        }

        /// <summary>
        /// Returns the largest OptSels count among the remaining sets, or 0 when OptSets is empty.
        /// FindBaseOptSets uses it as the point to give up.
        /// </summary>
        private static int GetMaxOptsPerOptSet()
        {
            Logger.LogDebug("CompGroupTools.GetMaxOptsPerOptSet");
            var maxOptsPerOptSet = 0;
            foreach (OptSet optSet in OptSets)
            {
                if (optSet.OptSels.Count > maxOptsPerOptSet) maxOptsPerOptSet = optSet.OptSels.Count();
            }
            return maxOptsPerOptSet;
        }

        /// <summary>
        /// Tries sizes upward from baseOptSetOptCount until at least one set has exactly that many
        /// options. For example, with sets of sizes 2, 3 and 3 it checks size 1, finds nothing,
        /// then returns the single size-2 set and leaves the count at 2. With no sets the maximum
        /// is 0, so size 1 fails and found becomes false.
        /// </summary>
        private static List<OptSet> FindBaseOptSets(ref int baseOptSetOptCount, int maxOptsPerOptSet, out bool found)
        {
            Logger.LogDebug("CompGroupTools.FindBaseOptSets");
            var boolFoundQBaseOptSets = true;
            List<OptSet> qBaseOptSets = new List<OptSet>();
            found = false;
            while (boolFoundQBaseOptSets)
            {
                // A local copy is needed because C# does not allow a ref parameter to be captured
                // in a lambda.
                int currentOptSetOptCount = baseOptSetOptCount;
                qBaseOptSets = OptSets
                                      .Where(os => os.OptSels.Count == currentOptSetOptCount)
                                      .ToList();
                if (qBaseOptSets.Count > 0)
                {
                    boolFoundQBaseOptSets = false;
                    found = true;
                }
                else
                {
                    // Stops once the size being tried already exceeds the largest set. This bounds
                    // the loop when no set size matches.
                    if (baseOptSetOptCount > maxOptsPerOptSet)
                    {
                        found = false;
                        break;
                    }
                    baseOptSetOptCount++;
                }
            }
            return qBaseOptSets;
        }

        /// <summary>
        /// Looks for an automatic base option. It takes the option group of the first option in
        /// each base set and keeps the first group of each name. For the first required,
        /// single-select group that yields a default option, it stores that option and looks up the
        /// LotSpec set made of it.
        /// </summary>
        private static void FindBaseOptAndSet(string _path, List<OptSet> qBaseOptSets, List<OptSel> baseOpts, ref OptSel baseOpt, ref OptSet baseOptSet)
        {
            Logger.LogDebug("CompGroupTools.FindBaseOptAndSet");
            var baseOptionGroups = new ObservableCollection<OptGroup>();
            foreach (OptSet item in qBaseOptSets)
            {
                OptGroup optgroup = item.OptSels[0].OptGroup;
                baseOptionGroups.Add(optgroup);
            }

            // Deduplicates by group name, keeping the first occurrence, so each group is loaded
            // from LotSpec at most once.
            var dupeCheckBaseOptGroups = baseOptionGroups.GroupBy(n => n.Name)
                                                         .Select(g => g.First());

            foreach (OptGroup optGroup in dupeCheckBaseOptGroups)
            {
                if (optGroup.RequireSel && !optGroup.MultiSel)
                {
                    // The group's full option list is loaded from LotSpec and copied onto the
                    // group object, which is shared with the option set's first option.
                    OptGroup group = LotSpecCommon.LotSpecCommon.GetOptionGroupOptions(_path, optGroup);
                    optGroup.OptSels = group.OptSels;

                    foreach (OptSel os in optGroup.OptSels)
                    {
                        if (os.IsDefault)
                        {
                            baseOpt = os;
                            break;
                        }
                    }
                }
                // baseOpt persists across iterations, so the loop ends at the first group whose
                // default was found.
                if (!string.IsNullOrWhiteSpace(baseOpt.Name))
                {
                    baseOpts.Add(baseOpt);
                    baseOptSet = LotSpecXml.GetOptSetBySels(_path, baseOpts);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns false when the user cancels either dialog. When the chosen set has one option,
        /// that option becomes the base without a second dialog. The static baseOptSetOptCount is
        /// also raised by one, which lifts the threshold SetConditionsForCompGroups uses for
        /// flagging.
        /// </summary>
        private static bool SelectBaseOptSet(List<OptSet> qBaseOptSets, ref OptSet baseOptSet, ref OptSel baseOpt, List<OptSel> baseOpts, List<OptSel> baseOptsBeyondBaseOpt)
        {
            Logger.LogDebug("CompGroupTools.SelectBaseOptSet");
            if (!TrySelectBaseOptSet(qBaseOptSets, ref baseOptSet)) return false;

            if (baseOptSet.OptSels.Count > 1)
            {
                if (!TrySelectBaseOptAndBeyond(baseOptSet, ref baseOpt, baseOpts, baseOptsBeyondBaseOpt, qBaseOptSets))
                    return false;
            }
            else
            {
                baseOptSetOptCount++;
                baseOpt = baseOptSet.OptSels[0];
                baseOpts.Add(baseOptSet.OptSels[0]);
            }
            return true;
        }

        /// <summary>
        /// ShowDialog returns a nullable bool, so both false and null count as a cancel. On
        /// confirm, the first set the dialog marks IsSelected becomes baseOptSet.
        /// </summary>
        private static bool TrySelectBaseOptSet(List<OptSet> qBaseOptSets, ref OptSet baseOptSet)
        {
            Logger.LogDebug("CompGroupTools.TrySelectBaseOptSet");
            var view = new PipelineCompGroupBaseGroupSelect(qBaseOptSets);
            if (view.ShowDialog() == true)
            {
                foreach (OptSet item in view.OptionSets)
                {
                    if (item.IsSelected == true)
                    {
                        baseOptSet = item;
                        break;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The option the user marks becomes the base option. Every other option in the set,
        /// compared by Name, is added both to baseOpts and to baseOptsBeyondBaseOpt.
        /// </summary>
        private static bool TrySelectBaseOptAndBeyond(OptSet baseOptSet, ref OptSel baseOpt, List<OptSel> baseOpts, List<OptSel> baseOptsBeyondBaseOpt, List<OptSet> qBaseOptSets)
        {
            Logger.LogDebug("CompGroupTools.TrySelectBaseOptAndBeyond");
            var view = new PipelineCompGroupBaseOptSelect(baseOptSet);
            if (view.ShowDialog() == true)
            {
                foreach (OptSel item in view.BaseOptSet.OptSels)
                {
                    if (item.IsSelected == true)
                    {
                        baseOpt = item;
                        baseOpts.Add(item);
                        break;
                    }
                }
                foreach (OptSel opt in baseOptSet.OptSels)
                {
                    if (opt.Name != baseOpt.Name)
                    {
                        baseOptsBeyondBaseOpt.Add(opt);
                        baseOpts.Add(opt);
                    }
                }
                // Runs backwards so removing an entry does not shift entries not yet visited. A
                // set is removed when it lacks any of the extra options. For example, with extras
                // {B}, a set {A,B} stays and a set {C,D} is removed.
                for (int i = qBaseOptSets.Count - 1; i >= 0; i--)
                {
                    if (checkIfOptionIsContained(baseOptsBeyondBaseOpt, qBaseOptSets[i]))
                        qBaseOptSets.Remove(qBaseOptSets[i]);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the top-level group from the base option. Each other base-level set becomes its
        /// child, and deeper levels are added next. Conditions are set last so they see every
        /// group.
        /// </summary>
        private static void ProcessPipelineMaxGreaterThanTwo(List<OptSet> qBaseOptSets, OptSel baseOpt, OptSet baseOptSet, List<OptSel> baseOpts, List<OptSel> baseOptsBeyondBaseOpt)
        {
            Logger.LogDebug("CompGroupTools.ProcessPipelineMaxGreaterThanTwo");
            var topLevelCGM = CreateBaseCompGroup(baseOpt, baseOptSet);
            CompGroups.Add(topLevelCGM);

            var elevFromOptSetOpts = new List<OptSel>() { baseOpt };

            foreach (OptSet item in qBaseOptSets)
            {
                // Skips the set already used by the top-level group, so it does not become its own
                // child.
                if (item.Code != topLevelCGM.OptSet.Code)
                {
                    CompGroups.Add(CreateSubCompGroup(topLevelCGM, item));
                    var elevPlusOpts = item.OptSels
                                           .Where(a => !baseOptsBeyondBaseOpt.Any(x => x.Code == a.Code))
                                           .ToList();
                    if (elevPlusOpts.Count == 1)
                    {
                        elevFromOptSetOpts.Add(elevPlusOpts[0]);
                    }
                }
            }

            // A snapshot of the groups so far. The level builders iterate this copy while adding
            // new groups to CompGroups, which avoids enumerating a collection that is being
            // modified.
            var ElevCGMs = new ObservableCollection<ComparisonGroupModel>();
            foreach (ComparisonGroupModel item in CompGroups)
            {
                ElevCGMs.Add(item);
            }

            // baseOpts holds one option when the base came from a single-option set or from the
            // automatic default. It holds several when the user picked one option out of a larger
            // base set.
            if (baseOpts.Count == 1)
            {
                ProcessSingleBaseOpt(ElevCGMs);
            }
            else
            {
                ProcessMultipleBaseOpts(ElevCGMs, baseOptSetOptCount);
            }

            SetConditionsForCompGroups(qBaseOptSets, baseOptSetOptCount);
        }

        /// <summary>
        /// Processes set sizes 2, 3, 4 and so on, and stops at the first size with no sets. For
        /// example, with sets of size 2 and 4 but none of size 3, the size-4 sets are never
        /// processed.
        /// </summary>
        private static void ProcessSingleBaseOpt(ObservableCollection<ComparisonGroupModel> ElevCGMs)
        {
            Logger.LogDebug("CompGroupTools.ProcessSingleBaseOpt");
            bool boolCheckForElevs = true;
            int levelNum = 2;
            while (boolCheckForElevs)
            {
                var qElevPlusOpts = OptSets
                                           .Where(os => os.OptSels.Count == levelNum)
                                           .ToList();
                if (qElevPlusOpts.Count > 0)
                {
                    ProcessElevPlusOptsForSingleBase(ElevCGMs, qElevPlusOpts);
                    levelNum++;
                }
                else
                {
                    boolCheckForElevs = false;
                }
            }
        }

        private static void ProcessElevPlusOptsForSingleBase(ObservableCollection<ComparisonGroupModel> ElevCGMs, List<OptSet> qElevPlusOpts)
        {
            Logger.LogDebug("CompGroupTools.ProcessElevPlusOptsForSingleBase");
            // Only the snapshot groups are tried as anchors. Groups created inside this loop are
            // reached later through GetLowestLevelCMG's recursion, not through this loop.
            foreach (ComparisonGroupModel elevCGM in ElevCGMs)
            {
                foreach (OptSet elevPlusOpt in qElevPlusOpts)
                {
                    string elevCode = elevCGM.Option.Name;
                    // Compares the group's Pipeline option name against LotSpec option codes. A
                    // set is handled only if it contains the anchor's option.
                    var matchingElevOpts = elevPlusOpt.OptSels.Where(opt => opt.Code == elevCode);
                    if (matchingElevOpts.Count() > 0)
                    {
                        // A two-option set adds exactly one option to the anchor, so it becomes a
                        // direct child.
                        if (elevPlusOpt.OptSels.Count == 2)
                        {
                            CompGroups.Add(CreateSubCompGroupforSingleBase(elevCGM, elevPlusOpt));
                        }
                        else
                        {
                            var elevlessOpts = elevPlusOpt.OptSels
                                                         .Where(opt => opt.Code != elevCode)
                                                         .ToList();
                            // Counts how many of the set's other options already have a direct
                            // child of the anchor. For example, with anchor E having a child for X
                            // and set {E,X,Y}, only X matches, so the count is 1 and the set is
                            // placed below that branch.
                            int count = 0;
                            foreach (OptSel opt in elevlessOpts)
                            {
                                var matchingSubCGMs = elevCGM.SubComparisonGroups
                                                             .Where(scgm => scgm.Option.Name == opt.Code);
                                if (matchingSubCGMs.Count() > 0) count++;
                            }
                            if (count == 1)
                            {
                                GetLowestLevelCMG(elevCGM, elevPlusOpt);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts one size above the base-set size and skips sets whose Name already belongs to a
        /// group. It stops at the first size with no such sets left.
        /// </summary>
        private static void ProcessMultipleBaseOpts(ObservableCollection<ComparisonGroupModel> ElevCGMs, int baseOptSetOptCount)
        {
            Logger.LogDebug("CompGroupTools.ProcessMultipleBaseOpts");
            bool boolCheckForElevs = true;
            int levelNum = baseOptSetOptCount;
            while (boolCheckForElevs)
            {
                var qElevPlusOpts2nd = OptSets
                                              .Where(os => os.OptSels.Count == levelNum + 1)
                                              .ToList();
                // Sets already turned into groups are filtered out, so one set is not attached
                // twice across calls.
                var qElevOpts = qElevPlusOpts2nd.Where(a => !CompGroups.Any(x => x.OptSet.Name == a.Name))
                                                .ToList();
                if (qElevOpts.Count > 0)
                {
                    ProcessUnprocessedOptSetsForElevCGMs(ElevCGMs, qElevOpts);
                    levelNum++;
                }
                else
                {
                    boolCheckForElevs = false;
                }
            }
        }

        /// <summary>
        /// The list of sets is shared across all anchors, so a set removed for one anchor is not
        /// tried for later anchors.
        /// </summary>
        private static void ProcessUnprocessedOptSetsForElevCGMs(ObservableCollection<ComparisonGroupModel> ElevCGMs, List<OptSet> qUnprocessedOptSets)
        {
            Logger.LogDebug("CompGroupTools.ProcessUnprocessedOptSetsForElevCGMs");
            foreach (ComparisonGroupModel elevCGM in ElevCGMs)
            {
                // Walks backwards because a matched set is removed from the list during the walk.
                int j = qUnprocessedOptSets.Count - 1;
                while (j >= 0)
                {
                    string elevCode = elevCGM.Option.Name;
                    var checkForElevPlusMatches = qUnprocessedOptSets[j].OptSels
                                                                        .Where(opt => opt.Code == elevCode)
                                                                        .ToList();
                    // Only a set that contains the anchor's option exactly once and also has other
                    // options can be placed.
                    if (checkForElevPlusMatches.Count == 1)
                    {
                        var matchingOptSels = qUnprocessedOptSets[j].OptSels
                                                                    .Where(opt => opt.Code != elevCode)
                                                                    .ToList();
                        if (matchingOptSels.Count > 0)
                        {
                            // Searches all groups, not just the anchor. The first group whose set
                            // shares all but one of this set's options becomes the parent. For
                            // example, a set {A,B,C} attaches under the first group whose set has
                            // A and B.
                            foreach (ComparisonGroupModel item in CompGroups)
                            {
                                var matchingOptions = item.OptSet.OptSels
                                                          .Where(a => qUnprocessedOptSets[j].OptSels.Any(x => x.Code == a.Code))
                                                          .ToList();
                                if (matchingOptions.Count == qUnprocessedOptSets[j].OptSels.Count - 1)
                                {
                                    CompGroups.Add(CreateSubCompGroup(item, qUnprocessedOptSets[j]));
                                    qUnprocessedOptSets.Remove(qUnprocessedOptSets[j]);
                                    // Breaking right after the add stops the enumeration of
                                    // CompGroups, which just grew.
                                    break;
                                }
                            }
                        }
                    }
                    j--;
                }
            }
        }

        /// <summary>
        /// Gives a condition only to groups whose OptionName is shared with another group. The
        /// condition is the first option code of a base set found in the group's own set. Each
        /// match rewrites the condition and writes the group to Pipeline again, so the last
        /// matching base set wins.
        /// </summary>
        private static void SetConditionsForCompGroups(List<OptSet> qBaseOptSets, int baseOptSetOptCount)
        {
            Logger.LogDebug("CompGroupTools.SetConditionsForCompGroups");
            foreach (var cgm in CompGroups)
            {
                var cgmCheck = CompGroups
                                         .Where(tempCGM => tempCGM.OptionName == cgm.OptionName);
                if (cgmCheck.Count() > 1)
                {
                    foreach (OptSet qBaseOptSet in qBaseOptSets)
                    {
                        var optSelChecks = cgm.OptSet.OptSels
                                                            .Where(optsel => qBaseOptSet.OptSels[0].Code == optsel.Code)
                                                            .ToList();
                        if (optSelChecks.Count > 0)
                        {
                            cgm.Condition = optSelChecks[0].Code;
                            Pipeline.SetHouseComparisonGroupToPipeline(cgm);

                            // Flags groups whose set has more than one option beyond the base
                            // size. For example, with a base size of 1, a three-option set is
                            // flagged. Each match that passes this test adds to the count.
                            if (cgm.OptSet.OptSels.Count() > baseOptSetOptCount + 1)
                            {
                                cgm.IsConditionUserAttention = true;
                                notificationCount++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used when pipelineMax is 2 or less. Every base set gets its own top-level group,
        /// two-option sets become children, and conditions are set without attention flags.
        /// </summary>
        private static void ProcessPipelineMaxTwoOrLess(List<OptSet> qBaseOptSets)
        {
            Logger.LogDebug("CompGroupTools.ProcessPipelineMaxTwoOrLess");
            var TopLevelCGMs = CreateTopLevelComparisonGroups(qBaseOptSets);
            ProcessElevPlusOptions(TopLevelCGMs);
            SetConditionsForTopLevelGroups(qBaseOptSets);
        }

        private static ObservableCollection<ComparisonGroupModel> CreateTopLevelComparisonGroups(List<OptSet> qBaseOptSets)
        {
            Logger.LogDebug("CompGroupTools.CreateTopLevelComparisonGroups");
            var TopLevelCGMs = new ObservableCollection<ComparisonGroupModel>();
            foreach (OptSet item in qBaseOptSets)
            {
                // The first option of each base set serves as the top-level option.
                var optGroupTopLevelCGM = CreateBaseCompGroup(item.OptSels[0], item);
                CompGroups.Add(optGroupTopLevelCGM);
                TopLevelCGMs.Add(optGroupTopLevelCGM);
            }
            return TopLevelCGMs;
        }

        /// <summary>
        /// Climbs set sizes from 2 until a size has no sets. Only two-option sets pass the test
        /// below, so larger sizes add no groups.
        /// </summary>
        private static void ProcessElevPlusOptions(ObservableCollection<ComparisonGroupModel> TopLevelCGMs)
        {
            Logger.LogDebug("CompGroupTools.ProcessElevPlusOptions");
            bool boolCheckForElevs = true;
            int levelNum = 2;
            while (boolCheckForElevs)
            {
                var qElevPlusOpts = OptSets
                                            .Where(os => os.OptSels.Count == levelNum)
                                            .ToList();
                if (qElevPlusOpts.Count > 0)
                {
                    foreach (ComparisonGroupModel cgm in TopLevelCGMs)
                    {
                        foreach (OptSet item3 in qElevPlusOpts)
                        {
                            string elevCode = cgm.Option.Name;
                            var matchingOpts = item3.OptSels.Where(opt => opt.Code == elevCode);
                            // A two-option set containing the top-level option becomes that
                            // group's direct child.
                            if (matchingOpts.Count() > 0 && item3.OptSels.Count == 2)
                            {
                                CompGroups.Add(CreateSubCompGroup(cgm, item3));
                            }
                        }
                    }
                    levelNum++;
                }
                else
                {
                    boolCheckForElevs = false;
                }
            }
        }

        /// <summary>
        /// Same condition rule as SetConditionsForCompGroups, but it never flags or counts groups
        /// for attention.
        /// </summary>
        private static void SetConditionsForTopLevelGroups(List<OptSet> qBaseOptSets)
        {
            Logger.LogDebug("CompGroupTools.SetConditionsForTopLevelGroups");
            foreach (var cgm in CompGroups)
            {
                var cgmCheck = CompGroups
                                         .Where(tempCGM => tempCGM.OptionName == cgm.OptionName);
                if (cgmCheck.Count() > 1)
                {
                    foreach (OptSet qBaseOptSet in qBaseOptSets)
                    {
                        var optSelChecks = cgm.OptSet.OptSels
                                                            .Where(optsel => qBaseOptSet.OptSels[0].Code == optsel.Code)
                                                            .ToList();
                        if (optSelChecks.Count > 0)
                        {
                            cgm.Condition = optSelChecks[0].Code;
                            Pipeline.SetHouseComparisonGroupToPipeline(cgm);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The total counts every group in CompGroups, including those flagged for attention. The
        /// second text appears only when nothing was flagged.
        /// </summary>
        private static void ShowCompletionMessage()
        {
            Logger.LogDebug("CompGroupTools.ShowCompletionMessage");
            if (notificationCount > 0)
            {
                MessageBox.Show($"Comparison group generation has been completed. ( {CompGroups.Count.ToString()} ) Comparisons were created. ( {notificationCount} ) items need reviewed for accuracy.",
                    "Attention",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Comparison group generation has been completed. ( " + CompGroups.Count.ToString() + " ) Comparisons were created.",
                    "Attention",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
        }

        #region Sub Comparison Group Generation
        /// <summary>
        /// Method used to generate option sets that are lower than options & option sets that are not base levels
        /// </summary>
        /// <param name="_parentCGM">Option set that is to the level above the option set being generated</param>
        /// <param name="_os">Option set to be generated</param>
        /// <returns></returns>
        internal static ComparisonGroupModel CreateSubCompGroup(ComparisonGroupModel _parentCGM, OptSet _os)
        {
            // Builds a child group under _parentCGM. The group's option is the single option in
            // _os that the parent's set lacks. It is written to Pipeline only when a matching
            // Pipeline option exists; otherwise it is flagged and counted.
            Logger.LogDebug("CompGroupTools.CreateSubCompGroup");
            // linking the option set that is being created to the parent comparison group
            var newCGM = new ComparisonGroupModel();
            newCGM.HouseId = houseId;
            newCGM.CompareToId = _parentCGM.Id;
            newCGM.CompToOptName = _parentCGM.Option.Name;
            newCGM.ParentCGM = _parentCGM;
            // Get options from house in pipeline
            newCGM.GetPipelineOptions();
            // Compare LotSpec option list to pipeline option list to determine which options match, do not match and not used.
            newCGM.CompareLotSpecToPipelineOptions(LotSpecOptions);
            // Adding the Option sets from LotSpec to the comparison group
            newCGM.OptionSets = _parentCGM.OptionSets;
            // gab the current level the cgm is on
            // increment value so we only have 1 reference & can pass info in an if statement
            newCGM.LevelNum = _parentCGM.LevelNum + 1;
            // For example, with pipelineMax 3 and a parent at level 2, the child is at level 3 and
            // is marked IsMaxLevel.
            if (!(newCGM.LevelNum < pipelineMax)) newCGM.IsMaxLevel = true;

            // The set's options are copied into a new collection so the LotSpec lookup can search
            // by selection.
            ObservableCollection<OptSel> optSels = new ObservableCollection<OptSel>();
            foreach (OptSel optSel in _os.OptSels)
            {
                optSels.Add(optSel);
            }

            // match the option set to the one in the selected comparison group
            var matchingOptSet = LotSpecCommon.LotSpecCommon.GetOptSetByOptSels(path, optSels);
            // When the lookup finds nothing, the group's set is left as the model provides it.
            if (matchingOptSet != null)
            {
                // The group points at the instance in its own OptionSets with the same Code, not
                // at the lookup result.
                foreach (OptSet item in newCGM.OptionSets)
                {
                    if (item.Code == matchingOptSet.Code)
                    {
                        newCGM.OptSet = item;
                        newCGM.OptSet.IsSelected = true;
                        newCGM.Options.Add(new ComparisonGroupOptionModel(newCGM.OptSet) { Id = 0, ParentCGM = newCGM.Id });
                        break;
                    }
                }
            }

            // Comparing the Option Sets options against it's parent cgm's option set's options
            var qParentOpt = newCGM.OptSet.OptSels
                                .Where(a => !newCGM.ParentCGM.OptSet.OptSels.Any(x => x.Code == a.Code))
                                .ToList();
            // if any of the sets options do not match the parent cgm, then get the pipeline option that does match and add it to the newCGM
            if (qParentOpt.Count == 1)
            {
                // Reached only when exactly one option of the new set is missing from the parent's
                // set. For example, parent {A} and set {A,B} give B, and the Pipeline option named
                // B becomes the group's option.
                foreach (SharedStructuralOption opt in newCGM.PipelineOptions)
                {
                    if (opt.Name == qParentOpt[0].Code && !string.IsNullOrWhiteSpace(opt.Name))
                    {
                        newCGM.Option = opt;
                        newCGM.OptionName = opt.Name;
                        break;
                    }
                }
            }
            // A missing option marks the group for attention and keeps it out of Pipeline.
            if (string.IsNullOrWhiteSpace(newCGM.Option.Name))
            {
                newCGM.IsOptionUserAttention = true;
                notificationCount++;
            }
            newCGM.OptionsId = newCGM.Option.Id.ToString();
            newCGM.LevelNum = _parentCGM.LevelNum + 1;
            newCGM.IsChecked = false;
            // Attached to the parent before the Pipeline write, so flagged groups still show in
            // the tree.
            _parentCGM.SubComparisonGroups.Add(newCGM);

            if (!newCGM.IsOptionUserAttention)
            {
                // Only written groups receive a Pipeline Id and are checked.
                newCGM.Id = Pipeline.SetHouseComparisonGroupToPipeline(newCGM);
                newCGM.IsChecked = true;
            }

            // Marks the source set as used.
            _os.IsSelected = true;
            return newCGM;
        }

        /// <summary>
        /// Method used to generate option sets that are lower than options & option sets that are not base levels
        /// </summary>
        /// <param name="_parentCGM">Option set that is to the level above the option set being generated</param>
        /// <param name="_os">Option set to be generated</param>
        /// <returns></returns>
        internal static ComparisonGroupModel CreateSubCompGroupforSingleBase(ComparisonGroupModel _parentCGM, OptSet _os)
        {
            // Differs from CreateSubCompGroup in how the option is chosen. It takes the first
            // Pipeline option whose name is a code in the set and which GetOption does not find as
            // a compare-to option up the parent chain.
            Logger.LogDebug("CompGroupTools.CreateSubCompGroupforSingleBase");
            // linking the option set that is being created to the parent comparison group
            var newCGM = new ComparisonGroupModel();
            newCGM.HouseId = houseId;
            newCGM.CompareToId = _parentCGM.Id;
            newCGM.CompToOptName = _parentCGM.Option.Name;
            newCGM.ParentCGM = _parentCGM;
            // Get options from house in pipeline
            newCGM.GetPipelineOptions();
            // Compare LotSpec option list to pipeline option list to determine which options match, do not match and not used.
            newCGM.CompareLotSpecToPipelineOptions(LotSpecOptions);
            // Adding the Option sets from LotSpec to the comparison group
            newCGM.OptionSets = _parentCGM.OptionSets;
            // gab the current level the cgm is on
            // increment value so we only have 1 reference & can pass info in an if statement
            newCGM.LevelNum = _parentCGM.LevelNum + 1;
            if (!(newCGM.LevelNum < pipelineMax)) newCGM.IsMaxLevel = true;

            ObservableCollection<OptSel> optSels = new ObservableCollection<OptSel>();
            foreach (OptSel optSel in _os.OptSels)
            {
                optSels.Add(optSel);
            }


            // match the option set to the one in the selected comparison group
            var matchingOptSet = LotSpecCommon.LotSpecCommon.GetOptSetByOptSels(path, optSels);

            foreach (OptSet item in newCGM.OptionSets)
            {
                // Each comparison is wrapped so a failure, for example when the lookup returned
                // null, is logged and the loop moves on.
                try
                {
                    if (item.Code == matchingOptSet.Code)
                    {
                        newCGM.OptSet = item;
                        newCGM.OptSet.IsSelected = true;
                        newCGM.Options.Add(new ComparisonGroupOptionModel(newCGM.OptSet) { Id = 0, ParentCGM = newCGM.Id });
                        break;
                    }
                }
                catch (Exception ee)
                {
                    Logger.LogWarning(ee);
                }
            }

            // For example, with a parent whose option is E and a set {E,X}, E is rejected because
            // it is the compare-to option. X is taken when no ancestor's set compares against it.
            foreach (var opt in newCGM.PipelineOptions)
            {
                var qOptName = newCGM.OptSet.OptSels
                                    .Where(os => os.Code == opt.Name);
                if (qOptName.Count() > 0)
                {
                    // Check for duplicate compare to option
                    // If there are duplicate optiosn which are both subcomparisons, the one with the higher level takes precedence
                    if (!GetOption(opt, newCGM) && !string.IsNullOrWhiteSpace(opt.Name))
                    {
                        newCGM.Option = opt;
                        newCGM.OptionName = opt.Name;
                        break;
                    }
                }
            }
            // As in CreateSubCompGroup, a group without an option is flagged, counted and not
            // written to Pipeline.
            if (string.IsNullOrWhiteSpace(newCGM.Option.Name))
            {
                newCGM.IsOptionUserAttention = true;
                notificationCount++;
            }
            newCGM.OptionsId = newCGM.Option.Id.ToString();
            newCGM.LevelNum = _parentCGM.LevelNum + 1;
            newCGM.IsChecked = false;
            _parentCGM.SubComparisonGroups.Add(newCGM);

            if (!newCGM.IsOptionUserAttention)
            {
                newCGM.Id = Pipeline.SetHouseComparisonGroupToPipeline(newCGM);
                newCGM.IsChecked = true;
            }

            _os.IsSelected = true;
            return newCGM;
        }

        /// <summary>
        /// Method used to generate sub comparison groups that have option sets which are not base levels
        /// </summary>
        /// <param name="_parent">Parent comparison group to the option set being generated</param>
        /// <param name="_optSet">Option set being generated</param>
        internal static void GetLowestLevelCMG(ComparisonGroupModel _parent, OptSet _optSet)
        {
            // Descends through children whose OptionName is in the set. At a leaf whose option
            // appears exactly once in the set, it adds a child for the set.
            Logger.LogDebug("CompGroupTools.GetLowestLevelCMG");
            foreach (var item in _parent.SubComparisonGroups)
            {
                var qNextOpt = _optSet.OptSels.Where(opt => opt.Code == item.OptionName);
                if (qNextOpt.Count() > 0)
                {
                    GetLowestLevelCMG(item, _optSet);
                }
            }
            // This check runs after the loop, so the leaf's SubComparisonGroups is not modified
            // while being enumerated.
            if (_parent.SubComparisonGroups.Count() == 0)
            {
                var qMatchCheck = _optSet.OptSels.Where(opt => opt.Code == _parent.OptionName);
                if (qMatchCheck.Count() == 1)
                {
                    // match the option set to the one in the selected comparison group
                    CompGroups.Add(CreateSubCompGroupforSingleBase(_parent, _optSet));
                }
            }
        }

        /// <summary>
        /// Gets all options that are the 'CompareTo' option of differing option sets for sub comparison group generation
        /// </summary>
        /// <param name="_opt">Option being checked</param>
        /// <param name="_cgm">Comparison group whose option set is being checked</param>
        /// <returns></returns>
        internal static bool GetOption(SharedStructuralOption _opt, ComparisonGroupModel _cgm)
        {
            // Walks up the parent chain. It returns true if, in some group's set, the option's
            // name is also that group's CompToOptName. It returns false when a null parent ends
            // the chain.
            Logger.LogDebug("CompGroupTools.GetOption");
            bool checker = false;
            if (_cgm != null)
            {
                foreach (OptSel optSel in _cgm.OptSet.OptSels)
                {
                    if (optSel.Code == _opt.Name)
                    {
                        if (optSel.Code == _cgm.CompToOptName)
                        {
                            checker = true;
                            break;
                        }
                        // The option is in this set but is not the compare-to, so the question
                        // moves on to the parent.
                        checker = GetOption(_opt, _cgm.ParentCGM);
                    }
                }
            }
            return checker;
        }

        /// <summary>
        /// Without a parent, it returns the group's own Condition. When the parent has an
        /// OptionName, the result comes entirely from the parent's call, so the chain is climbed
        /// until a group whose parent is missing or has a blank name.
        /// </summary>
        internal static string SetCondition(ComparisonGroupModel _cgm)
        {
            Logger.LogDebug("CompGroupTools.SetCondition");
            string newCondition = _cgm.Condition;
            if (_cgm.ParentCGM != null && !string.IsNullOrWhiteSpace(_cgm.ParentCGM.OptionName))
            {
                newCondition = SetCondition(_cgm.ParentCGM);
            }
            else if (_cgm.ParentCGM != null)
            {
                if (string.IsNullOrWhiteSpace(newCondition))
                {
                    newCondition = _cgm.ParentCGM.OptionName;
                }
                else
                {
                    newCondition = newCondition + " and " + _cgm.ParentCGM.OptionName;
                }
            }
            return newCondition;
        }
        #endregion

        #region Base Comparison Group Generation

        /// <summary>
        /// Method used to generate base comparison groups
        /// </summary>
        /// <param name="baseOpt">SDK Option that is the base option for the new site comp group and comp&condition</param>
        /// <param name="baseOptSet">Option set from LotSpec to link to the option set in the site comp group</param>
        /// <returns></returns>
        internal static ComparisonGroupModel CreateBaseCompGroup(OptSel baseOpt, OptSet baseOptSet)
        {
            // Builds a top-level group. Unlike sub-groups, it is always written to Pipeline and
            // never flagged, even if no Pipeline option matches.
            Logger.LogDebug("CompGroupTools.CreateBaseCompGroup");
            var topLevelCGM = new ComparisonGroupModel();
            topLevelCGM.HouseId = houseId;
            // Get options from house in pipeline
            topLevelCGM.GetPipelineOptions();
            // Compare LotSpec option list to pipeline option list to determine which options match, do not match and not used.
            topLevelCGM.CompareLotSpecToPipelineOptions(LotSpecOptions);
            // Adding the Option sets from LotSpec to the comparison group
            topLevelCGM.OptionSets = OptSets;

            // match the option set to the one in the selected comparison group
            ObservableCollection<OptSel> optSels = new ObservableCollection<OptSel>();
            optSels.Add(baseOpt);

            OptSet matchingOptSet;
            // A named baseOptSet is used directly. Otherwise the set is looked up from the single
            // base option.
            if (!string.IsNullOrWhiteSpace(baseOptSet.Name))
            {
                matchingOptSet = baseOptSet;
            }
            else
            {
                matchingOptSet = LotSpecCommon.LotSpecCommon.GetOptSetByOptSels(path, optSels);
            }

            foreach (OptSet item in topLevelCGM.OptionSets)
            {
                if (item.Code == matchingOptSet.Code)
                {
                    topLevelCGM.OptSet = item;
                    topLevelCGM.OptSet.IsSelected = true;
                    topLevelCGM.Options.Add(new ComparisonGroupOptionModel(topLevelCGM.OptSet) { Id = 0, ParentCGM = topLevelCGM.Id });
                    break;
                }
            }

            // Matches the Pipeline option by name against the base option's code. If none matches,
            // Option keeps its default.
            foreach (SharedStructuralOption opt in topLevelCGM.PipelineOptions)
            {
                if (opt.Name == baseOpt.Code)
                {
                    topLevelCGM.Option = opt;
                    break;
                }
            }

            topLevelCGM.OptionsId = topLevelCGM.Option.Id.ToString();
            topLevelCGM.IsChecked = false;
            topLevelCGM.OptionName = baseOpt.Code;

            topLevelCGM.Id = Pipeline.SetHouseComparisonGroupToPipeline(topLevelCGM);
            topLevelCGM.IsChecked = true;

            // Marks the passed set, which may be a different instance from the one found in
            // OptionSets.
            baseOptSet.IsSelected = true;
            return topLevelCGM;
        }

        /// <summary>
        /// Method used to generate sub comparison groups that have option sets which are not base levels
        /// </summary>
        /// <param name="_parent">Parent comparison group to the option set being generated</param>
        /// <param name="_optSet">Option set being generated</param>
        internal static void GetLowestLevelCMGForSingleLevel(ComparisonGroupModel _parent, OptSet _optSet)
        {
            // Same descent as GetLowestLevelCMG. At a matching leaf, it creates a fresh top-level
            // group from the leaf's option and the whole set, then a child of that new group for
            // the same set.
            Logger.LogDebug("CompGroupTools.GetLowestLevelCMGForSingleLevel");
            foreach (var item in _parent.SubComparisonGroups)
            {
                var qNextOpt = _optSet.OptSels.Where(opt => opt.Code == item.OptionName);
                if (qNextOpt.Count() > 0)
                {
                    GetLowestLevelCMGForSingleLevel(item, _optSet);
                }
            }
            if (_parent.SubComparisonGroups.Count() == 0)
            {
                var qMatchCheck = _optSet.OptSels.Where(opt => opt.Code == _parent.OptionName);
                if (qMatchCheck.Count() == 1)
                {
                    ComparisonGroupModel createBase = new ComparisonGroupModel();
                    // The exactly-one match checked above ensures this loop finds the option.
                    foreach (var item in _optSet.OptSels)
                    {
                        if (item.Code == _parent.OptionName)
                        {
                            createBase = CreateBaseCompGroupForSingleLevel(item, _optSet);
                            CompGroups.Add(createBase);
                            break;
                        }
                    }
                    // match the option set to the one in the selected comparison group
                    CompGroups.Add(CreateSubCompGroup(createBase, _optSet));
                }
            }
        }

        /// <summary>
        /// Like CreateBaseCompGroup, but the set is always looked up from all options of _optset,
        /// and the source set is not marked selected.
        /// </summary>
        internal static ComparisonGroupModel CreateBaseCompGroupForSingleLevel(OptSel baseOpt, OptSet _optset)
        {
            Logger.LogDebug("CompGroupTools.CreateBaseCompGroupForSingleLevel");
            var topLevelCGM = new ComparisonGroupModel();
            topLevelCGM.HouseId = houseId;
            // Get options from house in pipeline
            topLevelCGM.GetPipelineOptions();
            // Compare LotSpec option list to pipeline option list to determine which options match, do not match and not used.
            topLevelCGM.CompareLotSpecToPipelineOptions(LotSpecOptions);
            // Adding the Option sets from LotSpec to the comparison group
            topLevelCGM.OptionSets = OptSets;

            OptSet matchingOptSet = LotSpecCommon.LotSpecCommon.GetOptSetByOptSels(path, _optset.OptSels);

            foreach (OptSet item in topLevelCGM.OptionSets)
            {
                if (item.Code == matchingOptSet.Code)
                {
                    topLevelCGM.OptSet = item;
                    topLevelCGM.OptSet.IsSelected = true;
                    topLevelCGM.Options.Add(new ComparisonGroupOptionModel(topLevelCGM.OptSet) { Id = 0, ParentCGM = topLevelCGM.Id });
                    break;
                }
            }

            foreach (SharedStructuralOption opt in topLevelCGM.PipelineOptions)
            {
                if (opt.Name == baseOpt.Code)
                {
                    topLevelCGM.Option = opt;
                    break;
                }
            }

            topLevelCGM.OptionsId = topLevelCGM.Option.Id.ToString();
            topLevelCGM.IsChecked = false;
            topLevelCGM.OptionName = baseOpt.Code;

            topLevelCGM.Id = Pipeline.SetHouseComparisonGroupToPipeline(topLevelCGM);
            topLevelCGM.IsChecked = true;

            return topLevelCGM;
        }
        #endregion
        #region Utility Methods

        /// <summary>
        /// Returns false when the pairwise Name match count equals the number of options in _opts,
        /// meaning every option was found if names are unique. Otherwise it returns true. For
        /// example, {B} against {A,B} gives false. An empty _opts also gives false.
        /// </summary>
        internal static bool checkIfOptionIsContained(List<OptSel> _opts, OptSet _optset)
        {
            Logger.LogDebug("CompGroupTools.checkIfOptionIsContained");
            int matchCount = 0;
            foreach (OptSel opt in _opts)
            {
                foreach (OptSel optsel in _optset.OptSels)
                {
                    if (opt.Name == optsel.Name)
                    {
                        matchCount++;
                    }
                }
            }
            if (matchCount == _opts.Count)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Collects LotSpec options whose code matches no Pipeline structural option name. If all
        /// match, no dialog appears and it returns false.
        /// </summary>
        internal static bool CheckIfLotSpecOptsMatchPipeline()
        {
            Logger.LogDebug("CompGroupTools.CheckIfLotSpecOptsMatchPipeline");
            bool shouldStop = false;
            ObservableCollection<OptSel> matchApproval = new ObservableCollection<OptSel>();
            foreach (OptSel LSOpt in LotSpecOptions)
            {
                var optMatches = PipelineOptions.Where(sho => sho.StructuralOption.Name == LSOpt.Code);
                if (!(optMatches.Count() > 0))
                {
                    matchApproval.Add(LSOpt);
                }
            }
            if (matchApproval.Count() > 0)
            {
                ZENRERO.Revit.Views.LotSpecOptionSelect view = new ZENRERO.Revit.Views.LotSpecOptionSelect(
                    matchApproval,
                    " The following options are in LotSpec and did not match the assigned options in the linked Pipeline house. LotSpec Option Sets including these options will be skipped. Select 'Cancel' to exit comparison group generation.");
                if (view.ShowDialog() == true)
                {
                    // Walks backwards while removing every set that uses any unmatched option,
                    // from the shared collection the caller passed in.
                    for (int i = OptSets.Count() - 1; i >= 0; i--)
                    {
                        bool checker = matchApproval.Any(x => OptSets[i].OptSels.Any(y => y.Code == x.Code));
                        if (checker)
                        {
                            OptSets.Remove(OptSets[i]);
                        }
                    }
                }
                else
                {
                    // Cancel means the whole run stops with no groups.
                    shouldStop = true;
                }
            }
            return shouldStop;
        }

        /// <summary>
        /// Reads a ForMaterials property by reflection and removes sets where it is false. Sets
        /// without that property are kept. Any failure reading it is logged and the set is kept.
        /// The loop walks backwards so removals do not skip entries.
        /// </summary>
        internal static void CheckForNonMaterialOptSets()
        {
            Logger.LogDebug("CompGroupTools.CheckForNonMaterialOptSets");
            int i = OptSets.Count - 1;
            while (!(i < 0))
            {
                try
                {
                    Type type = OptSets[i].GetType();
                    PropertyInfo prop = type.GetProperty("ForMaterials");
                    if (prop != null)
                    {
                        bool material = (bool)prop.GetValue(OptSets[i], null);
                        if (!material) OptSets.Remove(OptSets[i]);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogWarning(e);
                }
                i--;
            }
        }
        #endregion
    }
}
