/*
 * Builds and queries trees of comparison groups, along with the option-set and option lists those
 * groups choose from. GetSubComparisonGroups turns a flat list into a tree by linking each group
 * to the children whose CompareToId matches its Id, and returns the roots.
 * FilterGroupsByOptionSet, GetUniqueOptSetsFromGroup and AddUniqueOptionSetsFromGroup then walk
 * those SubComparisonGroups links recursively. GetAllOptSets and GetAllLocalComparisonGroupOptions
 * each put a blank entry at index 0, and GetBlankParentComparisonGroup uses the first entry of its
 * inputs as defaults.
 */
using LotSpec.Common.Models;
using ZENRERO.Revit.DeltaComparison.Models;
using ZENRERO.Revit.External_Event_Handlers;
using ZENRERO.Revit.LotSpecCommon;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;


namespace ZENRERO.Revit.DeltaComparison;

public class ComparisonGroupServices
{
    /// <summary>
    /// If group OptionSet exists and not found in resolvedOptSets
    /// - add it to resolvedOptSets
    /// Recurse through any subGroups
    /// </summary>
    /// <param name="group"></param>
    /// <param name="resolvedOptSets"></param>
    public void AddUniqueOptionSetsFromGroup(LocalComparisonGroupModel group, IList<OptSet> resolvedOptSets)
    {
        Logger.LogDebug("ComparisonGroupServices.AddUniqueOptionSetsFromGroup");
        // The tree is deduplicated on its own first, so each code is checked against
        // resolvedOptSets only once. Entries already in resolvedOptSets are never replaced.
        var uniqueOptSetsFromGroup = GetUniqueOptSetsFromGroup(group);

        foreach (var optSet in uniqueOptSetsFromGroup)
        {
            // This is a linear scan by Code, so an earlier entry with the same code wins over the
            // incoming set.
            if (!resolvedOptSets.Any(o => o.Code == optSet.Code))
            {
                resolvedOptSets.Add(optSet);
            }
        }
    }

    /// <summary>
    /// - Traverse the list of groups and their SubComparisonGroups.
    /// Any group in the tree with the OptSet code of the filter will be included in the result.
    /// </summary>
    /// <param name="groups"></param>
    /// <param name="optSet"></param>
    /// <returns></returns>
    public IList<LocalComparisonGroupModel> FilterGroupsByOptionSet(
        IList<LocalComparisonGroupModel> groups,
        OptSet optSet)
    {
        Logger.LogDebug("ComparisonGroupServices.FilterGroupsByOptionSet");
        var result = new List<LocalComparisonGroupModel>();

        if (groups != null)
        {
            foreach (var group in groups)
            {
                // Each root is searched depth-first, so a matching parent is added before any
                // matching subgroups. A group reachable both as a list entry and as a subgroup of
                // another entry is added once per route.
                TraverseAndFilter(group);
            }
        }

        // Local function use the closure to code under one function
        void TraverseAndFilter(LocalComparisonGroupModel group)
        {
            // Groups with no OptSet are skipped, but their subgroups are still visited.
            if (group.OptSet != null && group.OptSet.Code == optSet.Code)
            {
                result.Add(group);
            }

            if (group.SubComparisonGroups != null)
            {
                foreach (var subGroup in group.SubComparisonGroups)
                {
                    TraverseAndFilter(subGroup);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// - traverses hierarchical data with list of optsets
    /// For each ComparisonGroup, 
    ///     Add the OptionSet to optSetDictionary if it isn't already there (per code)
    /// Return List of OptSet valuesFromDictionary
    /// </summary>
    /// <param name="group"></param>
    /// <returns></returns>
    public IList<OptSet> GetUniqueOptSetsFromGroup(LocalComparisonGroupModel group)
    {
        Logger.LogDebug("ComparisonGroupServices.GetUniqueOptSetsFromGroup");
        // Dictionary to store unique option sets based on code
        var optSetDictionary = new Dictionary<string, OptSet>();

        TraverseAndCollect(group);

        // Convert dictionary values to a list
        return optSetDictionary.Values.ToList();

        // Local function using closure
        void TraverseAndCollect(LocalComparisonGroupModel sgroup)
        {
            // Only the starting group can be null here, since subgroups come from the
            // SubComparisonGroups collection.
            if (sgroup == null)
                return;

            // Add unique OptionSets to dictionary
            if (sgroup.OptSet != null && !optSetDictionary.ContainsKey(sgroup.OptSet.Code))
                optSetDictionary[sgroup.OptSet.Code] = sgroup.OptSet;

            // Recursively collect from subgroups
            if (sgroup.SubComparisonGroups != null)
            {
                // The walk is pre-order, so when two groups share a code, the OptSet of the one
                // nearer the top and earlier in order is the one kept.
                foreach (var subGroup in sgroup.SubComparisonGroups)
                {
                    TraverseAndCollect(subGroup);
                }
            }
        }
    }

    public IList<LocalComparisonGroupModel> GetSubComparisonGroups(IList<LocalComparisonGroupModel> comparisonGroups,
                                              string houseId,
                                              ObservableCollection<LocalComparisonGroupOptionModel> options,
                                              ObservableCollection<OptSet> optSets, ref int? maxLevelNum)
    {
        Logger.LogDebug("ComparisonGroupServices.GetSubComparisonGroups");
        var exportedComparisonGroups = new ObservableCollection<LocalComparisonGroupModel>();
        int maxLevel = 1;
        if (comparisonGroups == null)
        {
            // An empty list is valid and yields a blank parent, but null is rejected.
            throw new ArgumentNullException("comparisonGroups", "ComparisonGroups cannot be null.");
        }
        if (comparisonGroups.Count > 0)
        {
            foreach (var lcgm in comparisonGroups)
            {
                // Set the parent/child relationship and level number
                // and set the ComparisonOptionName for easier searching

                var childrenLCGMs = comparisonGroups.Cast<LocalComparisonGroupModel>().Where(c => c.CompareToId == lcgm.Id);

                foreach (var child in childrenLCGMs)
                {
                    child.CompToOptName = lcgm.OptionName;
                    child.ParentLCGM = lcgm;
                    // A child's level is copied from its parent's level at the moment the parent
                    // is visited. Levels are therefore accurate only when every parent comes after
                    // its own parent in the list. For example, if a root has LevelNum 1, its child
                    // gets 2 and a grandchild gets 3.
                    child.LevelNum = lcgm.LevelNum + 1;

                    if (child.LevelNum > maxLevel)
                    {
                        maxLevel = child.LevelNum;
                    }

                }

                // SubComparisonGroups is rebuilt on every call, so calling this again on the same
                // list replaces the links rather than adding to them.
                lcgm.SubComparisonGroups = new ObservableCollection<LocalComparisonGroupModel>(childrenLCGMs.ToList());
                // Only groups whose CompareToId is "0" become roots. Groups whose CompareToId
                // matches no Id in the list are dropped from the result.
                if (lcgm.CompareToId == "0")
                {
                    exportedComparisonGroups.Add(lcgm);
                }

                // maxLevel starts at 1 and is only written back when the caller passed a non-null
                // value. The overload below passes null, so nothing is reported through it.
                if (maxLevelNum.HasValue)
                {
                    maxLevelNum = maxLevel;
                }
            }
        }
        else
        {
            // With no stored groups, a single blank root is returned so the caller always has at
            // least one group.
            var blankComparisonGroup = GetBlankParentComparisonGroup(houseId, options, optSets);
            if (blankComparisonGroup == null)
            {
                throw new InvalidOperationException("Failed to create a blank parent comparison group.");
            }
            exportedComparisonGroups.Add(blankComparisonGroup);
        }

        return exportedComparisonGroups;
    }

    public IList<LocalComparisonGroupModel> GetSubComparisonGroups(IList<LocalComparisonGroupModel> comparisonGroups,
                                             string houseId,
                                             ObservableCollection<LocalComparisonGroupOptionModel> options,
                                             ObservableCollection<OptSet> optSets)
    {
        // Passing null means the maximum-level output is never written.
        int? maxLevelNum = null;
        return GetSubComparisonGroups(comparisonGroups, houseId, options, optSets, ref maxLevelNum);
    }
    public IList<LocalComparisonGroupModel> GetLocalComparisonGroups(object doc,
                                                                      ObservableCollection<LocalComparisonGroupOptionModel> options,
                                                                      ObservableCollection<OptSet> optSets)
    {
        Logger.LogDebug("ComparisonGroupServices.GetLocalComparisonGroups");
        return DeltaComparisonHandler.GetLocalComparisonGroups(doc, options, optSets);
    }


    public IList<OptSet> GetAllOptSets(string lotspecPath)
    {
        Logger.LogDebug("ComparisonGroupServices.GetAllOptSets");
        // Each item is cast to OptSet, so any non-OptSet item in the LotSpec result makes this
        // line throw.
        var lotspecOptionSets = new ObservableCollection<OptSet>(LotSpecCommon.LotSpecCommon.GetLotSpecOptionSets(lotspecPath).Cast<OptSet>().ToList());

        // Filter the option sets to those used for materials
        var filteredOptionSets = new List<OptSet>();

        foreach (var optionSet in lotspecOptionSets)
        {
            try
            {
                // Get type of the current optionSet object
                var type = optionSet.GetType();

                // Fetch the 'ForMaterials' property
                var property = type.GetProperty("ForMaterials");
                // The property is looked up by name on the runtime type, so sets whose type has no
                // ForMaterials property are dropped silently.
                if (property != null)
                {
                    bool forMaterials = (bool)property.GetValue(optionSet, null);

                    if (forMaterials)
                    {
                        filteredOptionSets.Add(optionSet);
                    }
                }
            }
            catch (Exception ex)
            {
                // If reading or casting ForMaterials fails, the set is kept rather than dropped,
                // and a warning is logged.
                filteredOptionSets.Add(optionSet);
                Logger.LogWarning(ex);
            }
        }

        var blankOptSet = new OptSet();
        // The blank OptSet at index 0 is the entry GetBlankParentComparisonGroup selects when
        // given this list.
        filteredOptionSets.Insert(0, blankOptSet);
        return filteredOptionSets;
    }


    public IList<LocalComparisonGroupOptionModel> GetAllLocalComparisonGroupOptions(string lotspecPath)
    {
        Logger.LogDebug("ComparisonGroupServices.GetAllLocalComparisonGroupOptions");
        var lotspecOptionSets = new ObservableCollection<OptSel>(LotSpecCommon.LotSpecCommon.GetLotSpecOptions(lotspecPath).Cast<OptSel>().ToList());
        var localComparisonGroupModels = new List<LocalComparisonGroupOptionModel>();
        foreach (var optionSet in lotspecOptionSets)
        {
            var os = new LocalComparisonGroupOptionModel((optionSet));
            localComparisonGroupModels.Add(os);
        }

        var blankOptSet = new LocalComparisonGroupOptionModel();
        // The blank option at index 0 is placed first so it becomes the default selection when
        // this list is passed on.
        localComparisonGroupModels.Insert(0, blankOptSet);
        return localComparisonGroupModels;
    }

    public LocalComparisonGroupModel? GetBlankParentComparisonGroup(string houseId,
                                                                         ObservableCollection<LocalComparisonGroupOptionModel> options,
                                                                         ObservableCollection<OptSet> optSets)
    {
        Logger.LogDebug("ComparisonGroupServices.GetBlankParentComparisonGroup");
        var parentComparisonGroup = new LocalComparisonGroupModel();
        parentComparisonGroup.HouseId = houseId;
        parentComparisonGroup.SetOptions(options);
        parentComparisonGroup.OptionSets = optSets; 
        // OptSet is set only when a list is supplied, and it takes the first entry, which is the
        // blank set when the list came from GetAllOptSets.
        if(optSets != null)
        {
            parentComparisonGroup.OptSet = optSets[0];
        }
        parentComparisonGroup.IsChecked = false;
        // The check is made on Options as filled by SetOptions. If that is empty, there is no
        // option to select and the method returns null, which GetSubComparisonGroups turns into an
        // exception.
        if (parentComparisonGroup.Options.Count() == 0)
        {
            return null;
        }
        parentComparisonGroup.Option = parentComparisonGroup.Options[0];
        // OptionsId holds the selected option's Id as a string, kept alongside the Option object
        // itself.
        parentComparisonGroup.OptionsId = parentComparisonGroup.Option.Id.ToString();
        return parentComparisonGroup;
    }
}
