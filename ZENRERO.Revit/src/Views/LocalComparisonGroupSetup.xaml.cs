/*
 * Lets the user build and edit a tree of comparison groups for a Revit document, each pairing an
 * option with an option set (configuration) and a condition. The constructor works out the
 * lotspec.xml path beside the model, reads a house id from the Project Information entity, and
 * loads option sets, options and the groups stored in the document. It then builds the tree from
 * those groups. Two collections stay in step throughout: ComparisonGroups is a flat list of every
 * group at every depth, and SortedComparisonGroups holds only the root rows, with each row's
 * SubComparisonGroups holding its children. Add, copy and delete handlers update both collections,
 * while the duplicate, configuration and depth checks scan the flat list. OK and Cancel close the
 * dialog by setting DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using LotSpec.Common.Models;
using ZENRERO.Revit.DeltaComparison;
using ZENRERO.Revit.DeltaComparison.Models;
using ZENRERO.Revit.Helpers;
using ZENRERO.Revit.LotSpecCommon;
using ZENRERO.Revit.PipelineAPI;
using ZENRERO.Revit.Views.Helpers;
using System.Collections.ObjectModel;

namespace ZENRERO.Revit.Views;

using Pipeline = ZENRERO.Revit.PipelineAPI.Pipeline;

/// <summary>
///  Interaction logic for LocalComparisonGroupSetup.xaml
/// </summary>
public partial class LocalComparisonGroupSetup : Window
{
    /// <summary>
    /// First column of the grid's column set. Its width follows tree depth as 235 + (MaxLevelNum -
    /// 1) * 35, so a depth of 3 gives 305.
    /// </summary>
    private System.Windows.Controls.GridViewColumn colOption;
    /// <summary>
    /// Third column of the grid's column set. CheckForDuplicates resets it to 500 and adds 25 when
    /// a configuration duplicate needs room for its button.
    /// </summary>
    private System.Windows.Controls.GridViewColumn colConfig;
    /// <summary>
    /// Source of the model path, the cloud flag, the Project Information element and the comparison
    /// groups stored in the model.
    /// </summary>
    public Document doc;
    /// <summary>
    /// Assigning this also initialises LotSpec XML data access for the new file, so every
    /// assignment has that side effect. The constructor assigns it once, before anything reads
    /// option sets or options.
    /// </summary>
    public string path
    {
        get => _path;
        set
        {
            _path = value;
            LotSpec.Common.LotSpecXml.lotSpecXmlStateService.InitializeLotSpecXmlDataAccess(_path);
        }
    }
    /// <summary>
    /// Writing the backing field directly skips the data-access initialisation done by the setter.
    /// </summary>
    private string _path;
    /// <summary>
    /// Created in the constructor before any load call. It supplies option sets, options, stored
    /// groups, blank parent rows and the built tree.
    /// </summary>
    private readonly ComparisonGroupServices compGroupService;

    /// <summary>
    /// Rewritten every time OkCommand_CanExecute is evaluated. It is cleared only when no group has
    /// an invalid configuration.
    /// </summary>
    public string ErrorMessage
    {
        get => (string)GetValue(ErrorMessageProperty);
        set => SetValue(ErrorMessageProperty, value);
    }
    /// <summary>
    /// Filled when MaxLevelNum exceeds PipelineMaxLevelNum. IsMaxDepthHit empties it once the depth
    /// is back within the limit.
    /// </summary>
    public string MaxDepthErrorMessage
    {
        get => (string)GetValue(MaxDepthErrorMessageProperty);
        set => SetValue(MaxDepthErrorMessageProperty, value);
    }
    /// <summary>
    /// String form of the integer asset id read from the document's entity. It stays unset when
    /// there is no valid entity, and Convert.ToInt32 of a null string gives 0, which keeps import
    /// disabled.
    /// </summary>
    public string HouseId
    {
        get => (string)GetValue(HouseIdProperty);
        set => SetValue(HouseIdProperty, value);
    }
    /// <summary>
    /// Flat list of every group at every level. Duplicate, configuration and depth checks iterate
    /// this list, not the tree.
    /// </summary>
    public ObservableCollection<LocalComparisonGroupModel> ComparisonGroups
    {
        get => (ObservableCollection<LocalComparisonGroupModel>)GetValue(ComparisonGroupsProperty);
        set { SetValue(ComparisonGroupsProperty, value); }
    }
    /// <summary>
    /// Root rows only; deeper rows are reached through SubComparisonGroups. AddSubComparisonGroups
    /// replaces the whole collection each time it runs.
    /// </summary>
    public ObservableCollection<LocalComparisonGroupModel> SortedComparisonGroups
    {
        get => (ObservableCollection<LocalComparisonGroupModel>)GetValue(SortedComparisonGroupsProperty);
        set { SetValue(SortedComparisonGroupsProperty, value); }
    }
    /// <summary>
    /// Option sets from lotspec.xml. This same collection is handed to every group as OptionSets,
    /// so an IsSelected flag set through one group is seen through all of them.
    /// </summary>
    public ObservableCollection<OptSet> OptSets
    {
        get => (ObservableCollection<OptSet>)GetValue(OptSetsProperty);
        set { SetValue(OptSetsProperty, value); }
    }
    public ObservableCollection<OptSet> FullOptSets
    {
        get => (ObservableCollection<OptSet>)GetValue(FullOptSetsProperty);
        set { SetValue(FullOptSetsProperty, value); }
    }
    /// <summary>
    /// Deepest LevelNum shown. AddNewSubComparisonGroup raises it, AddSubComparisonGroups writes
    /// back the level the service reports, and IsMaxDepthHit only ever lowers it.
    /// </summary>
    public int MaxLevelNum
    {
        get => (int)GetValue(MaxLevelNumProperty);
        set { SetValue(MaxLevelNumProperty, value); }
    }
    /// <summary>
    /// Depth limit used for the IsMaxLevel flags and the depth warning: the Pipeline setting plus
    /// one, or 99 when Pipeline is not enabled or loading failed.
    /// </summary>
    public int PipelineMaxLevelNum
    {
        get => (int)GetValue(PipelineMaxLevelNumProperty);
        set { SetValue(PipelineMaxLevelNumProperty, value); }
    }
    /// <summary>
    /// Sum of the three duplicate flags over all groups, so one group can contribute up to 3. Each
    /// dismiss button subtracts one.
    /// </summary>
    public int DuplicateErrorCount
    {
        get => (int)GetValue(DuplicateErrorCountProperty);
        set { SetValue(DuplicateErrorCountProperty, value); }
    }
    /// <summary>
    /// True while DuplicateErrorCount is above zero; every place that sets the count sets this
    /// alongside it.
    /// </summary>
    public bool DuplicateErrors
    {
        get => (bool)GetValue(DuplicateErrorsProperty);
        set { SetValue(DuplicateErrorsProperty, value); }
    }
    public string DuplicateErrorMessage
    {
        get => (string)GetValue(DuplicateErrorMessageProperty);
        set { SetValue(DuplicateErrorMessageProperty, value); }
    }
    /// <summary>
    /// Set only when Pipeline is enabled, from the adjusted limit.
    /// </summary>
    public string PipelineMaxDepthDisplay
    {
        get => (string)GetValue(PipelineMaxDepthDisplayProperty);
        set { SetValue(PipelineMaxDepthDisplayProperty, value); }
    }
    public ObservableCollection<OptSel> OptSels
    {
        get => (ObservableCollection<OptSel>)GetValue(OptSelsProperty);
        set { SetValue(OptSelsProperty, value); }
    }
    /// <summary>
    /// True only when Project Information carries a valid asset entity and the rest of loading
    /// succeeds. It also gates the depth warning in GenerateComparisonGroups.
    /// </summary>
    public bool IsPipelineEnabled
    {
        get => (bool)GetValue(IsPipelineEnabledProperty);
        set { SetValue(IsPipelineEnabledProperty, value); }
    }
    /// <summary>
    /// Local comparison options from lotspec.xml, passed to each group through SetOptions or the
    /// Options property.
    /// </summary>
    public ObservableCollection<LocalComparisonGroupOptionModel> Options
    {
        get => (ObservableCollection<LocalComparisonGroupOptionModel>)GetValue(OptionsProperty);
        set { SetValue(OptionsProperty, value); }
    }
    /// <summary>
    /// Builds a new RelayCommand on every get. All state is read from the window, so nothing is
    /// lost between instances.
    /// </summary>
    public ICommand OkCommand
    {
        get { return new RelayCommand(OkCommand_Execute, OkCommand_CanExecute); }
    }
    /// <summary>
    /// With more than one group, every group needs a named configuration. With exactly one, a
    /// configuration is required only once that group has an option name, so a single blank row
    /// passes; an empty list passes too. The configuration check then overrides everything: for
    /// example, three groups where one configuration lacks its option gives "( 1 ) ..." and a
    /// disabled OK.
    /// </summary>
    private bool OkCommand_CanExecute(object obj)
    {
        var canExecute = true;
        if ((ComparisonGroups.Count > 1))
        {
            foreach (var lcgm in ComparisonGroups)
            {
                if (string.IsNullOrWhiteSpace(lcgm.OptSet?.Name))
                {
                    canExecute = false;
                    break;
                }
            }
        }
        else if ((ComparisonGroups.Count == 1))
        {
            if (!string.IsNullOrWhiteSpace(ComparisonGroups[0].OptionName))
            {
                if (string.IsNullOrWhiteSpace(ComparisonGroups[0].OptSet?.Name))
                {
                    canExecute = false;
                }
            }
        }
        // Runs even when canExecute is already false, so the per-row IsInvalidConfig flags and the
        // message refresh on every evaluation.
        var countInvalidConfigs = CheckImportConfigurations();
        if (countInvalidConfigs > 0)
        {
            ErrorMessage = $"( {countInvalidConfigs} ) Comparison groups found with Import Configurations that do not contain the seleted option.";
            canExecute = false;
            return canExecute;
        }

        // Reached only with no invalid configurations. canExecute can still be false from the name
        // checks, leaving OK disabled with an empty message.
        ErrorMessage = "";
        return canExecute;
    }
    /// <summary>
    /// Setting DialogResult on a window opened with ShowDialog closes it and makes ShowDialog
    /// return true.
    /// </summary>
    private void OkCommand_Execute(object obj)
    {
        DialogResult = true;
    }
    public ICommand CancelCommand { get { return new RelayCommand(CancelCommand_Execute, CancelCommand_CanExecute); } }
    private bool CancelCommand_CanExecute(object obj)
    {
        return true;
    }
    private void CancelCommand_Execute(object obj)
    {
        // Closes the dialog with ShowDialog returning false.
        DialogResult = false;
    }
    public ICommand GenerateComparisonGroupsCommand
    {
        get { return new RelayCommand(GenerateComparisonGroupsCommand_Execute, GenerateComparisonGroupsCommand_CanExecute); }
    }
    /// <summary>
    /// Generate is offered only while the flat list is empty, so it never replaces groups already
    /// on screen.
    /// </summary>
    private bool GenerateComparisonGroupsCommand_CanExecute(object obj)
    {
        if (ComparisonGroups.Count() < 1)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    private void GenerateComparisonGroupsCommand_Execute(object obj)
    {
        Logger.LogDebug("LocalComparisonGroupSetup.GenerateComparisonGroupsCommand_Execute");
        GenerateComparisonGroups();
    }
    public ICommand AddComparisonGroupCommand
    {
        get { return new RelayCommand(AddComparisonGroupCommand_Execute, AddComparisonGroupCommand_CanExecute); }
    }
    /// <summary>
    /// Adding a root row needs at least one existing group. The empty state is filled by Generate
    /// or Import instead.
    /// </summary>
    private bool AddComparisonGroupCommand_CanExecute(object obj)
    {
        if (ComparisonGroups.Count() > 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    private void AddComparisonGroupCommand_Execute(object obj)
    {
        Logger.LogDebug("LocalComparisonGroupSetup.AddComparisonGroupCommand_Execute");
        AddNewParentComparisonGroup();
    }
    public ICommand ImportPipelineCompGroupsCommand
    {
        get { return new RelayCommand(ImportPipelineCompGroupsCommand_Execute, ImportPipelineCompGroupsCommand_CanExecute); }
    }
    /// <summary>
    /// Requires a positive house id and an empty list. A null HouseId converts to 0, which disables
    /// import for models without an asset entity.
    /// </summary>
    private bool ImportPipelineCompGroupsCommand_CanExecute(object obj)
    {
        if (Convert.ToInt32(HouseId) > 0 && ComparisonGroups.Count() < 1)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    private void ImportPipelineCompGroupsCommand_Execute(object obj)
    {
        Logger.LogDebug("LocalComparisonGroupSetup.ImportPipelineCompGroupsCommand_Execute");
        ImportPipelineCompGroups();
    }
    public ICommand ErrorCheckCommand
    {
        get { return new RelayCommand(ErrorCheckCommand_Execute, ErrorCheckCommand_CanExecute); }
    }
    private bool ErrorCheckCommand_CanExecute(object obj)
    {
        return true;
    }
    private void ErrorCheckCommand_Execute(object obj)
    {
        Logger.LogDebug("LocalComparisonGroupSetup.ErrorCheckCommand_Execute");
        // Recomputes all duplicate flags and the count from scratch.
        CheckForDuplicates();
    }
    /// <summary>
    /// New root row defaulting to the first option set and the first option, so OptSets and Options
    /// must not be empty or the [0] indexing throws. The row goes into the tree only. The shown
    /// path that adds such a row to ComparisonGroups is OptionComboBox_DropDownClosed, which does
    /// so when the row's Id is "-1".
    /// </summary>
    private void AddNewParentComparisonGroup()
    {
        Logger.LogDebug("LocalComparisonGroupSetup.AddNewParentComparisonGroup");
        LocalComparisonGroupModel newLCGM = new LocalComparisonGroupModel();
        newLCGM.HouseId = HouseId;
        newLCGM.SetOptions(Options);
        newLCGM.OptionSets = OptSets;
        newLCGM.OptSet = OptSets[0];
        newLCGM.Option = newLCGM.Options[0];
        newLCGM.OptionsId = newLCGM.Option.Id.ToString();
        newLCGM.IsChecked = false;

        SortedComparisonGroups.Add(newLCGM);
    }
    /// <summary>
    /// The service returns null when it cannot build a blank row; the user is then warned and
    /// nothing is added.
    /// </summary>
    private void AddNewBlankParentComparisonGroup()
    {
        Logger.LogDebug("LocalComparisonGroupSetup.AddNewBlankParentComparisonGroup");
        var blankParentLCGM = compGroupService.GetBlankParentComparisonGroup(HouseId, Options, OptSets);
        if (blankParentLCGM == null)
        {
            MessageBox.Show("Options must be assigned to the linked House asset in Pipeline before this feature will become available.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        else SortedComparisonGroups.Add(blankParentLCGM);
    }
    /// <summary>
    /// Requires the parent to have an option code. The child links back through CompareToId and
    /// ParentLCGM and sits one level deeper. For example, a parent at level 2 with MaxLevelNum 2
    /// gives a child at level 3, raising MaxLevelNum to 3 and the option column to 305.
    /// </summary>
    private void AddNewSubComparisonGroup(LocalComparisonGroupModel _parentLCGM)
    {
        Logger.LogDebug("LocalComparisonGroupSetup.AddNewSubComparisonGroup");
        if (!string.IsNullOrWhiteSpace(_parentLCGM.Option.Code))
        {
            LocalComparisonGroupModel newLCGM = new LocalComparisonGroupModel();
            newLCGM.HouseId = HouseId;
            newLCGM.CompareToId = _parentLCGM.Id;
            newLCGM.ParentLCGM = _parentLCGM;
            newLCGM.CompToOptName = _parentLCGM.OptionName;
            newLCGM.SetOptions(Options);
            newLCGM.OptionSets = OptSets;
            newLCGM.OptSet = OptSets[0];
            newLCGM.Option = newLCGM.Options[0];
            newLCGM.OptionsId = newLCGM.Option.Id.ToString();
            newLCGM.LevelNum = _parentLCGM.LevelNum + 1;
            newLCGM.IsChecked = false;

            if (newLCGM.LevelNum > MaxLevelNum)
            {
                MaxLevelNum = newLCGM.LevelNum;
                colOption.Width = 235 + ((MaxLevelNum - 1) * 35);
            }

            // Added to the parent's children only, not to the flat list, until its option
            // drop-down assigns it.
            _parentLCGM.SubComparisonGroups.Add(newLCGM);
        }
        else
        {
            MessageBox.Show("Please ensure that an option has been selected before creating a new comparison group.", "Attention", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
    /// <summary>
    /// Rebuilds the tree from the flat ComparisonGroups into a fresh SortedComparisonGroups. An
    /// InvalidOperationException leaves a blank root row in place. Any other exception is only
    /// logged and leaves the root collection empty.
    /// </summary>
    private void AddSubComparisonGroups()
    {
        Logger.LogDebug("LocalComparisonGroupSetup.AddSubComparisonGroups");
        SortedComparisonGroups = new ObservableCollection<LocalComparisonGroupModel>();
        try
        {
            // The service takes a ref int?. Casting the result back with (int) throws
            // InvalidOperationException if it comes back null, which the first catch handles.
            var levelNum = (int?)MaxLevelNum;
            var compGrps = compGroupService.GetSubComparisonGroups(ComparisonGroups, HouseId, Options, OptSets, ref levelNum);
            compGrps.ToList().ForEach(g => SortedComparisonGroups.Add(g));
            MaxLevelNum = (int)levelNum;
        }
        catch (InvalidOperationException ioe)
        {
            Logger.LogWarning(ioe);
            AddNewBlankParentComparisonGroup();
        }
        catch (Exception ex)
        {
            Logger.LogError("AddSubComparisonGroups", ex);
        }
    }
    /// <summary>
    /// Reads from path, so the path property must already be set; each call replaces the
    /// collection.
    /// </summary>
    private void GetLotSpecOptSets()
    {
        Logger.LogDebug("LocalComparisonGroupSetup.GetLotSpecOptSets");
        OptSets = new ObservableCollection<OptSet>();
        compGroupService.GetAllOptSets(path).ToList().ForEach(o => OptSets.Add(o));
    }
    /// <summary>
    /// Same pattern as GetLotSpecOptSets, filling Options from the same lotspec.xml path.
    /// </summary>
    private void GetLotSpecOptSels()
    {
        Logger.LogDebug("LocalComparisonGroupSetup.GetLotSpecOptSels");
        Options = new ObservableCollection<LocalComparisonGroupOptionModel>();
        compGroupService.GetAllLocalComparisonGroupOptions(path).ToList().ForEach(o => Options.Add(o));
    }
    /// <summary>
    /// The clicked row is the button's DataContext. The editor starts from the row's options and
    /// condition, and its condition is written back only on a true dialog result.
    /// </summary>
    private void BtnEdit_Click(object sender, RoutedEventArgs e)
    {
        Logger.LogDebug("LocalComparisonGroupSetup.BtnEdit_Click");
        var selectedLCGM = (sender as FrameworkElement).DataContext as LocalComparisonGroupModel;

        var compGroupCondEdit = new PipelineCompGroupCondEdit(selectedLCGM.Options, selectedLCGM.Condition);
        var dialogResult = compGroupCondEdit.ShowDialog();

        if (dialogResult.GetValueOrDefault())
        {
            selectedLCGM.Condition = compGroupCondEdit.Condition;
        }
    }
    /// <summary>
    /// Yes copies the row, possibly once per newly chosen option, together with deep copies of its
    /// sub groups with the option code swapped. No makes a single copy with the same option and no
    /// sub groups. Either way each copy becomes a sibling of the source row.
    /// </summary>
    private void BtnCopy_Click(object sender, RoutedEventArgs e)
    {
        Logger.LogDebug("LocalComparisonGroupSetup.BtnCopy_Click");
        var selectedLCGM = (sender as FrameworkElement).DataContext as LocalComparisonGroupModel;

        var messageBoxResult = MessageBox.Show("Copy sub-comparisons as well?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question);
        if (messageBoxResult == MessageBoxResult.Yes)
        {
            // Cancelling the option picker returns an empty list, so nothing is added.
            var newLCGMs = CreateComparisonGroupsForOptions(selectedLCGM, path);
            newLCGMs.ForEach(cg =>
            {
                foreach (var subcg in selectedLCGM.SubComparisonGroups)
                {
                    CopySubComparisonGroups(cg, subcg, cg.Option.Code, selectedLCGM.Option.Code);
                }
                AddComparisonGroup(selectedLCGM, cg);
            });
            return;
        }

        // Copy without subs
        LocalComparisonGroupModel newLCGM = new LocalComparisonGroupModel(selectedLCGM);
        // Gives the copy its own empty child list, whatever the constructor set. The fresh Guid
        // makes duplicate checks, which skip equal Ids, compare the copy against its source.
        newLCGM.SubComparisonGroups = new ObservableCollection<LocalComparisonGroupModel>();
        newLCGM.Id = Guid.NewGuid().ToString();
        newLCGM.Options = Options;
        // Re-points Option at the item with the same Code in the window's Options list.
        foreach (var opt in newLCGM.Options)
        {
            if (opt.Code == selectedLCGM.Option.Code)
            {
                newLCGM.Option = opt;
                break;
            }

        }
        AddComparisonGroup(selectedLCGM, newLCGM);
    }
    /// <summary>
    /// Returns one copy per option checked in the picker, or one copy with the original option when
    /// nothing was chosen, or none when the picker returns false. Each copy gets a condition with
    /// the old code swapped, and a configuration found by replacing the old option's selection with
    /// the new one. For example, source option A in configuration {A, X, Y}, copied for B, looks up
    /// {B, X, Y}.
    /// </summary>
    public List<LocalComparisonGroupModel> CreateComparisonGroupsForOptions(LocalComparisonGroupModel selectedLCGM, string path)
    {
        Logger.LogDebug("LocalComparisonGroupSetup.CreateComparisonGroupsForOptions");
        var newLCGMs = new List<LocalComparisonGroupModel>();

        // Open select option UI
        var select = new OptionSelect(selectedLCGM.Options, "Please select a new option to be used for the copied row. Cancel to use the original option.");
        var result = select.ShowDialog();
        // Only an explicit false ends early; a null result carries on as if accepted.
        if (result == false)
        {
            return newLCGMs;
        }
        if (select.SelOptSel != null)
        {
            var selOpts = select.Options.Where(o => o.IsChecked).ToList();
            selOpts.ForEach(o =>
            {
                LocalComparisonGroupModel newLCGM = new LocalComparisonGroupModel(selectedLCGM);
                newLCGM.SubComparisonGroups = new ObservableCollection<LocalComparisonGroupModel>();
                newLCGM.Id = Guid.NewGuid().ToString();
                newLCGM.Options = Options;
                foreach (var opt in newLCGM.Options)
                {
                    if (opt.Code == o.Code)
                    {
                        newLCGM.Option = opt;
                        break;
                    }

                }
                newLCGM.OptionName = newLCGM.Option.Code;
                newLCGM.OptionsId = newLCGM.Option.Id.ToString();
                newLCGMs.Add(newLCGM);
            });
        }
        else
        {
            LocalComparisonGroupModel newLCGM = new LocalComparisonGroupModel(selectedLCGM);
            newLCGM.SubComparisonGroups = new ObservableCollection<LocalComparisonGroupModel>();
            newLCGM.Id = Guid.NewGuid().ToString();
            newLCGM.Options = Options;
            foreach (var opt in newLCGM.Options)
            {
                if (opt.Code == selectedLCGM.Option.Code)
                {
                    newLCGM.Option = opt;
                    break;
                }

            }
            newLCGM.OptionName = newLCGM.Option.Code;
            newLCGM.OptionsId = newLCGM.Option.Id.ToString();
            newLCGMs.Add(newLCGM);
        }

        // Create new optsels for the new comp groups
        foreach (var item in newLCGMs)
        {
            // String.Replace swaps every occurrence of the old code in the condition text, not
            // just the first.
            if (selectedLCGM.Condition.Contains(selectedLCGM.Option.Code))
            {
                item.Condition = selectedLCGM.Condition.Replace(selectedLCGM.Option.Code, item.Option.Code);
            }
            var optSels = new ObservableCollection<OptSel>();
            // Find the new optsel and add it to the list
            foreach (var optSel in LotSpecCommon.LotSpecCommon.GetLotSpecOptions(path))
            {
                if (item.Option.Code == optSel.Code)
                {
                    optSels.Add(optSel);
                    break;
                }
            }
            // Add back on the other optsels in the orig config minus the orignal optsel
            foreach (var optSel in selectedLCGM.OptSet?.OptSels ?? Enumerable.Empty<OptSel>())
            {
                if (optSel.Code != selectedLCGM.Option.Code)
                {
                    optSels.Add(optSel);
                }
            }

            // A null result leaves the configuration the copy inherited from its source.
            var _thisOptSet = LotSpecCommon.LotSpecCommon.GetOptSetByOptSels(path, optSels);

            if (_thisOptSet != null)
            {
                // No break, so if several sets share the name the last one becomes OptSet and all
                // of them are marked selected.
                foreach (OptSet o in item.OptionSets)
                {
                    if (o.Name == _thisOptSet.Name)
                    {
                        item.OptSet = o;
                        o.IsSelected = true;
                    }
                }
            }
        }
        return newLCGMs;
    }
    /// <summary>
    /// CompareToId "0" marks a root row, so the copy joins the root list. Otherwise it joins the
    /// source's parent, making it a sibling of the source. The copy and all its descendants are
    /// then added to the flat list.
    /// </summary>
    private void AddComparisonGroup(LocalComparisonGroupModel selectedLCGM, LocalComparisonGroupModel newLCGM)
    {
        Logger.LogDebug("LocalComparisonGroupSetup.AddComparisonGroup");
        if (selectedLCGM.CompareToId == "0")
        {
            SortedComparisonGroups.Add(newLCGM);
        }
        else
        {
            selectedLCGM.ParentLCGM.SubComparisonGroups.Add(newLCGM);
        }
        ComparisonGroups.Add(newLCGM);
        // Add subs to ComparisonGroups
        AddCopiedSubComparisonGroupsToComparisonGroups(newLCGM);
    }
    /// <summary>
    /// Walks the copied subtree depth first, adding each child before its own children. For
    /// example, child C1 with grandchild G adds C1 then G.
    /// </summary>
    private void AddCopiedSubComparisonGroupsToComparisonGroups(LocalComparisonGroupModel newLCGM)
    {
        foreach (var sub in newLCGM.SubComparisonGroups)
        {
            ComparisonGroups.Add(sub);
            if (!newLCGM.SubComparisonGroups.Any())
            {
                return;
            }
            AddCopiedSubComparisonGroupsToComparisonGroups(sub);
        }
    }
    /// <summary>
    /// Builds a copy of lcgm under parentLCGM with a fresh Id and parent links pointing at the new
    /// parent. The condition swaps oldOptName for newOptName, while the option itself stays matched
    /// to lcgm's own option code. The configuration is rebuilt around newOptName. Children are
    /// copied recursively into the new copy before it is appended, so the subtree is complete when
    /// it is attached.
    /// </summary>
    private void CopySubComparisonGroups(LocalComparisonGroupModel parentLCGM, LocalComparisonGroupModel lcgm, string newOptName, string oldOptName)
    {
        Logger.LogDebug("LocalComparisonGroupSetup.CopySubComparisonGroups");

        LocalComparisonGroupModel newLCGM = new LocalComparisonGroupModel(lcgm);

        newLCGM.SubComparisonGroups = new ObservableCollection<LocalComparisonGroupModel>();
        newLCGM.ParentLCGM = parentLCGM;
        newLCGM.CompareToId = parentLCGM.Id;
        newLCGM.CompToOptName = parentLCGM.OptionName;
        newLCGM.HouseId = parentLCGM.HouseId;
        newLCGM.Options = Options;
        newLCGM.OptionSets = OptSets;
        newLCGM.Id = Guid.NewGuid().ToString();

        if (lcgm.Condition.Contains(oldOptName))
        {
            newLCGM.Condition = lcgm.Condition.Replace(oldOptName, newOptName);
        }

        // No break, so the last Options item with a matching Code is kept.
        foreach (var opt in newLCGM.Options)
        {
            if (lcgm.Option.Code == opt.Code)
            {
                newLCGM.Option = opt;
            }
        }

        // New option's selection first, then the source configuration's other selections minus
        // oldOptName. For example, {A, X} with A→B gives {B, X}.
        var _newOptSels = new ObservableCollection<OptSel>();
        foreach (var optSel in LotSpecCommon.LotSpecCommon.GetLotSpecOptions(path))
        {
            if (newOptName == optSel.Code)
            {
                _newOptSels.Add(optSel);
                break;
            }
        }

        foreach (var optSel in lcgm.OptSet?.OptSels ?? Enumerable.Empty<OptSel>())
        {
            if (optSel.Code != oldOptName)
            {

                _newOptSels.Add(optSel);
            }
        }
        // A missing source configuration, or one with no selections, is kept as it is, because
        // there is nothing to rebuild a match from.
        if (lcgm.OptSet?.OptSels.Count > 0)
        {
            var _thisOptSet = LotSpecCommon.LotSpecCommon.GetOptSetByOptSels(path, _newOptSels);
            if (_thisOptSet != null)
            {
                foreach (OptSet o in newLCGM.OptionSets)
                {
                    if (o.Name == _thisOptSet.Name)
                    {
                        newLCGM.OptSet = o;
                        o.IsSelected = true;
                    }
                }
            }
        }
        // Every level swaps the same old/new pair, so conditions and configurations deep in the
        // tree follow the top-level option change.
        foreach (var subCopy in lcgm.SubComparisonGroups)
        {
            CopySubComparisonGroups(newLCGM, subCopy, newOptName, oldOptName);
        }
        parentLCGM.SubComparisonGroups.Add(newLCGM);
    }
    private void BtnAdd_Click(object sender, RoutedEventArgs e)
    {
        Logger.LogDebug("LocalComparisonGroupSetup.BtnAdd_Click");
        // The clicked row becomes the parent of the new sub group.
        var selectedLCGM = (sender as FrameworkElement).DataContext as LocalComparisonGroupModel;
        AddNewSubComparisonGroup(selectedLCGM);
    }
    /// <summary>
    /// After confirmation, detaches the row from its parent's children or from the root list,
    /// depending on CompareToId. It then removes the row and all descendants from the flat list. If
    /// duplicate errors were showing, the existing flags are recounted over the remaining groups,
    /// not recomputed. An emptied root list gets a blank row, and IsMaxDepthHit may lower
    /// MaxLevelNum.
    /// </summary>
    private void BtnDelete_Click(object sender, RoutedEventArgs e)
    {
        Logger.LogDebug("LocalComparisonGroupSetup.BtnDelete_Click");
        var messageBoxResult = MessageBox.Show("Any sub comparisons will also be deleted, are you sure you would like to continue?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning);
        if (messageBoxResult == MessageBoxResult.Yes)
        {
            var lcgm = (sender as FrameworkElement).DataContext as LocalComparisonGroupModel;
            if (lcgm.CompareToId != "0")
            {
                lcgm.ParentLCGM.SubComparisonGroups.Remove(lcgm);
            }
            else
            {
                SortedComparisonGroups.Remove(lcgm);
            }

            if (lcgm.SubComparisonGroups.Count() > 0)
            {
                foreach (var subcg in lcgm.SubComparisonGroups)
                {
                    DeleteSubCompGroups(subcg);
                }
            }
            ComparisonGroups.Remove(lcgm);
            if (DuplicateErrors)
            {
                DuplicateErrorCount = 0;
                DuplicateErrors = false;

                foreach (var lcgm_ins in ComparisonGroups)
                {

                    if (lcgm_ins.IsDuplicate) DuplicateErrorCount += 1;
                    if (lcgm_ins.IsDuplicateCondition) DuplicateErrorCount += 1;
                    if (lcgm_ins.IsDuplicateConfig) DuplicateErrorCount += 1;
                }
                if (DuplicateErrorCount > 0)
                {
                    DuplicateErrorMessage = "( " + DuplicateErrorCount.ToString() + " ) Duplicates Found.";
                    DuplicateErrors = true;
                }
            }
            if (SortedComparisonGroups.Count() == 0)
            {
                AddNewBlankParentComparisonGroup();
            }
            IsMaxDepthHit();
        }
    }
    /// <summary>
    /// Removes the subtree from the flat list children first. Tree links are left as they are,
    /// since the whole branch has already been detached.
    /// </summary>
    private void DeleteSubCompGroups(LocalComparisonGroupModel lcgm)
    {
        Logger.LogDebug("LocalComparisonGroupSetup.DeleteSubCompGroups");
        if (lcgm.SubComparisonGroups.Count() > 0)
        {
            foreach (var subcg in lcgm.SubComparisonGroups)
            {
                DeleteSubCompGroups(subcg);
            }
        }
        ComparisonGroups.Remove(lcgm);
    }
    /// <summary>
    /// Applies the chosen option to the row. IsChecked ends true only when the option has a code. A
    /// row whose Id is "-1" gets a Guid and joins the flat list, which is how new tree rows become
    /// part of ComparisonGroups. Children always receive the row's current OptionName as
    /// CompToOptName. Exceptions are logged as warnings.
    /// </summary>
    private void OptionComboBox_DropDownClosed(object sender, EventArgs e)
    {
        Logger.LogDebug("LocalComparisonGroupSetup.OptionComboBox_DropDownClosed");
        var selectedLCGM = (sender as FrameworkElement).DataContext as LocalComparisonGroupModel;
        var cb = sender as ComboBox;
        selectedLCGM.Option = cb.SelectedItem as LocalComparisonGroupOptionModel;

        selectedLCGM.IsChecked = false;
        try
        {
            if (!string.IsNullOrWhiteSpace(selectedLCGM.Option.Code))
            {
                selectedLCGM.OptionsId = selectedLCGM.Option.Id.ToString();
                var tGuid = Guid.NewGuid().ToString();
                if (selectedLCGM.Id == "-1")
                {
                    selectedLCGM.Id = tGuid;
                    ComparisonGroups.Add(selectedLCGM);
                }
                selectedLCGM.IsChecked = true;
                selectedLCGM.OptionName = selectedLCGM.Option.Code;
                IsMaxDepthHit();
            }
            if(selectedLCGM.SubComparisonGroups.Count > 0)
            {
                foreach (var sub in selectedLCGM.SubComparisonGroups)
                {
                    sub.CompToOptName = selectedLCGM.OptionName;
                }
            }
        }
        catch (Exception exc)
        {
            Logger.LogWarning(exc);
        }
    }
    /// <summary>
    /// Refills the filtered list with every option set. The text typed so far is captured before
    /// the clear and restored right after. If text is present, OptSet becomes the set whose name
    /// matches it case-insensitively, or null when none matches.
    /// </summary>
    private void ConfigComboBox_DropDownOpened(object sender, EventArgs e)
    {
        Logger.LogDebug("LocalComparisonGroupSetup.ConfigComboBox_DropDownOpened");
        var selectedLCGM = (sender as FrameworkElement).DataContext as LocalComparisonGroupModel;

        var cb = sender as ComboBox;
        var inputText = cb.Text;
        selectedLCGM.FilteredOptionSets.Clear();
        WindowControlService.RestoreComboBoxTextAndSelection(cb, inputText);
        foreach (var item in selectedLCGM.OptionSets)
        {
            selectedLCGM.FilteredOptionSets.Add(item);
        }
        if (!string.IsNullOrEmpty(inputText))
        {
            var _tOptset = selectedLCGM.OptionSets.FirstOrDefault(item => item.Name.Equals(inputText, StringComparison.InvariantCultureIgnoreCase));
            selectedLCGM.OptSet = _tOptset ?? _tOptset;
        }
    }
    /// <summary>
    /// Applies the chosen configuration, then recomputes IsSelected for every option set from the
    /// flat list, so a set that is no longer used by any group loses its mark.
    /// </summary>
    private void ConfigComboBox_DropDownClosed(object sender, EventArgs e)
    {
        Logger.LogDebug("LocalComparisonGroupSetup.ConfigComboBox_DropDownClosed");
        var selectedLCGM = (sender as FrameworkElement).DataContext as LocalComparisonGroupModel;
        var cb = sender as ComboBox;
        selectedLCGM.OptSet = cb.SelectedItem as OptSet;

        try
        {
            if (!string.IsNullOrWhiteSpace(selectedLCGM.OptSet?.Name))
            {
                selectedLCGM.OptSet.IsSelected = true;
            }
            CheckOptSetUsedStatus();

        }
        catch (Exception exc)
        {
            Logger.LogWarning(exc);
        }
        WindowControlService.AlignTextToLeft(cb);
    }
    private void ConfigComboBox_KeyUp(object sender, KeyEventArgs e)
    {
        Logger.LogDebug("LocalComparisonGroupSetup.ConfigComboBox_KeyUp");
        var selectedLCGM = (sender as FrameworkElement).DataContext as LocalComparisonGroupModel;
        var cb = sender as ComboBox;
        var inputText = cb.Text;

        // Filtering runs on every key release, using the combo box's current text.
        FilterDownTheListOfOptionSet(inputText, e, cb, selectedLCGM);
    }
    /// <summary>
    /// Blank text restores the full list. Otherwise it keeps the sets whose Name or Code contains
    /// the text in any letter case: typing "ab" keeps a set coded "XAB1".
    /// </summary>
    private void FilterDownTheListOfOptionSet(string inputText, KeyEventArgs e, ComboBox cb, LocalComparisonGroupModel selectedLCGM)
    {
        Logger.LogDebug("LocalComparisonGroupSetup.FilterDownTheListOfOptionSet");

        // Don't filter for modifier keys (i.e. the Alt key)
        if (WindowControlService.IsModifierOrSpecialKey(e.Key)) { return; }

        // Handle it when the dropdown's textbox has blank text
        selectedLCGM.FilteredOptionSets.Clear();
        WindowControlService.RestoreComboBoxTextAndSelection(cb, inputText);
        if (string.IsNullOrEmpty(inputText))
        {
            foreach (var item in selectedLCGM.OptionSets)
            {
                selectedLCGM.FilteredOptionSets.Add(item);
            }
            return;
        }
        var filteredSet = selectedLCGM.OptionSets.Where(item => item.Name.Contains(inputText, StringComparison.InvariantCultureIgnoreCase) || item.Code.Contains(inputText, StringComparison.InvariantCultureIgnoreCase));

        foreach (var item in filteredSet)
        {
            selectedLCGM.FilteredOptionSets.Add(item);
        }
    }
    /// <summary>
    /// An option set is marked selected when it has a non-blank name and at least one group's
    /// configuration has that same name; every other set is unmarked.
    /// </summary>
    private void CheckOptSetUsedStatus()
    {
        Logger.LogDebug("LocalComparisonGroupSetup.CheckOptSetUsedStatus");
        foreach (var optset in OptSets)
        {
            var _result = ComparisonGroups.Where(lcgm => lcgm.OptSet.Name == optset.Name);
            if (_result.Count() > 0 && !string.IsNullOrWhiteSpace(optset.Name))
            {
                optset.IsSelected = true;
            }
            else
            {
                optset.IsSelected = false;
            }
        }
    }
    /// <summary>
    /// Clears all flags, then compares each group with every other group of a different Id. A
    /// shared option name sets IsDuplicate, a shared non-blank condition sets IsDuplicateCondition,
    /// and a shared configuration name sets IsDuplicateConfig; two groups with no configuration
    /// also compare equal on name. For example, two groups with the same option and configuration
    /// but different conditions get two flags each, a count of 4.
    /// </summary>
    private void CheckForDuplicates()
    {
        Logger.LogDebug("LocalComparisonGroupSetup.CheckForDuplicates");
        foreach (var lcgm in ComparisonGroups)
        {
            lcgm.IsDuplicate = false;
            lcgm.IsDuplicateCondition = false;
            lcgm.IsDuplicateConfig = false;
        }
        colConfig.Width = 500;
        bool hasDups = false;

        DuplicateErrorCount = 0;
        foreach (var lcgm in ComparisonGroups)
        {
            var _tResults = ComparisonGroups.Where(tlcgm => tlcgm.Id != lcgm.Id);
            foreach (var _tResult in _tResults)
            {
                if (_tResult.OptionName == lcgm.OptionName)
                {
                    lcgm.IsDuplicate = true;
                }
                if (!string.IsNullOrWhiteSpace(_tResult.Condition)
                    && _tResult.Condition == lcgm.Condition)
                {
                    lcgm.IsDuplicateCondition = true;
                }
                if (_tResult.OptSet?.Name == lcgm.OptSet?.Name)
                {
                    lcgm.IsDuplicateConfig = true;
                    hasDups = true;
                }
            }

        }
        // Only configuration duplicates widen the column.
        if (hasDups)
        {
            //Add offset for button
            colConfig.Width += 25;
        }
        foreach (var lcgm in ComparisonGroups)
        {
            if (lcgm.IsDuplicate) DuplicateErrorCount += 1;
            if (lcgm.IsDuplicateCondition) DuplicateErrorCount += 1;
            if (lcgm.IsDuplicateConfig) DuplicateErrorCount += 1;
        }
        if (DuplicateErrorCount > 0)
        {
            DuplicateErrorMessage = "( " + DuplicateErrorCount.ToString() + " ) Duplicates Found.";
            DuplicateErrors = true;
        }
        else
        {
            DuplicateErrorMessage = "";
            DuplicateErrors = false;
        }
    }
    /// <summary>
    /// Dismisses one flag and decrements the count by one without rescanning. The message and
    /// DuplicateErrors follow the new count.
    /// </summary>
    private void btnDuplicate_Click(object sender, RoutedEventArgs e)
    {
        Logger.LogDebug("LocalComparisonGroupSetup.btnDuplicate_Click");
        var lcgm = (sender as FrameworkElement).DataContext as LocalComparisonGroupModel;
        lcgm.IsDuplicate = false;
        DuplicateErrorCount -= 1;
        if (DuplicateErrorCount > 0)
        {
            DuplicateErrorMessage = "( " + DuplicateErrorCount.ToString() + " ) Duplicates Found.";
            DuplicateErrors = true;
        }
        else
        {
            DuplicateErrorMessage = "";
            DuplicateErrors = false;
        }
    }
    /// <summary>
    /// Same dismissal as btnDuplicate_Click, for the condition flag.
    /// </summary>
    private void btnDuplicateCondition_Click(object sender, RoutedEventArgs e)
    {
        Logger.LogDebug("LocalComparisonGroupSetup.btnDuplicateCondition_Click");
        var lcgm = (sender as FrameworkElement).DataContext as LocalComparisonGroupModel;
        lcgm.IsDuplicateCondition = false;
        DuplicateErrorCount -= 1;
        if (DuplicateErrorCount > 0)
        {
            DuplicateErrorMessage = "( " + DuplicateErrorCount.ToString() + " ) Duplicates Found.";
            DuplicateErrors = true;
        }
        else
        {
            DuplicateErrorMessage = "";
            DuplicateErrors = false;
        }
    }
    /// <summary>
    /// Same dismissal as btnDuplicate_Click, for the configuration flag.
    /// </summary>
    private void btnDuplicateConfig_Click(object sender, RoutedEventArgs e)
    {
        Logger.LogDebug("LocalComparisonGroupSetup.btnDuplicateConfig_Click");
        var lcgm = (sender as FrameworkElement).DataContext as LocalComparisonGroupModel;
        lcgm.IsDuplicateConfig = false;
        DuplicateErrorCount -= 1;
        if (DuplicateErrorCount > 0)
        {
            DuplicateErrorMessage = "( " + DuplicateErrorCount.ToString() + " ) Duplicates Found.";
            DuplicateErrors = true;
        }
        else
        {
            DuplicateErrorMessage = "";
            DuplicateErrors = false;
        }
    }
    /// <summary>
    /// Flags groups at or beyond the limit with IsMaxLevel; it only sets the flag and never clears
    /// it. MaxLevelNum is lowered to the deepest level found but never raised. For example, with a
    /// limit of 4 and groups down to level 5, levels 4 and 5 are flagged. Deleting the level-5
    /// group later drops MaxLevelNum to 4 and clears the message.
    /// </summary>
    private void IsMaxDepthHit()
    {
        Logger.LogDebug("LocalComparisonGroupSetup.IsMaxDepthHit");
        var _tempMaxLevelNum = 0;
        foreach (var lcgm in ComparisonGroups)
        {
            if (lcgm.LevelNum >= PipelineMaxLevelNum)
            {
                lcgm.IsMaxLevel = true;
            }
            if (lcgm.LevelNum > _tempMaxLevelNum)
                _tempMaxLevelNum = lcgm.LevelNum;
        }
        if (_tempMaxLevelNum < MaxLevelNum) MaxLevelNum = _tempMaxLevelNum;
        if (MaxLevelNum <= PipelineMaxLevelNum)
        {
            MaxDepthErrorMessage = "";
        }
    }
    /// <summary>
    /// Replaces the flat list with generated groups built from option sets, depth limit, path,
    /// house and options. An empty result warns the user and stops, leaving that empty list.
    /// Otherwise the tree is built, the depth is checked, and the option column is sized from
    /// MaxLevelNum.
    /// </summary>
    private void GenerateComparisonGroups()
    {
        Logger.LogDebug("LocalComparisonGroupSetup.GenerateComparisonGroups");
        ComparisonGroups = CompGroupTools.GenerateComparisonGroups(OptSets, PipelineMaxLevelNum, path, HouseId, Options);

        if (ComparisonGroups.Count == 0)
        {
            MessageBox.Show("No comparison groups generated.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        colOption.Width = 410;
        AddSubComparisonGroups();
        IsMaxDepthHit();

        colOption.Width = 235 + ((MaxLevelNum - 1) * 35);

        // The depth warning appears here only while Pipeline is enabled.
        if (MaxLevelNum > PipelineMaxLevelNum && IsPipelineEnabled)
        {
            MaxDepthErrorMessage = $"There are {MaxLevelNum} levels of import comparison groups for this house, but the Pipeline Delta As-Built Option Comparison Maximum Number settings is set for a maximum of {PipelineMaxLevelNum} levels. As a result, generated comparisons may not match expected results.";
        }
    }
    private void btnOptNotification_Click(object sender, RoutedEventArgs e)
    {
        Logger.LogDebug("LocalComparisonGroupSetup.btnOptNotification_Click");
        var lcgm = (sender as FrameworkElement).DataContext as LocalComparisonGroupModel;
        // Clears the row's option attention marker.
        lcgm.IsOptionUserAttention = false;
    }
    private void btnCndNotification_Click(object sender, RoutedEventArgs e)
    {
        Logger.LogDebug("LocalComparisonGroupSetup.btnCndNotification_Click");
        var lcgm = (sender as FrameworkElement).DataContext as LocalComparisonGroupModel;
        // Clears the row's condition attention marker.
        lcgm.IsConditionUserAttention = false;
    }
    /// <summary>
    /// Replaces the flat list with the house's groups fetched from Pipeline, copying ids, links,
    /// condition, option and level. The configuration is the option set named after one of the
    /// group's option codes: for each option with exactly one name match, that name is remembered,
    /// and the last one wins. The option is matched by OptionName. With no groups, the list stays
    /// empty and the user is told.
    /// </summary>
    private void ImportPipelineCompGroups()
    {
        Logger.LogDebug("LocalComparisonGroupSetup.ImportPipelineCompGroups");
        var pipelineCompGroups = Pipeline.GetHouseComparisonGroupsFromPipeline(HouseId);
        ComparisonGroups = new ObservableCollection<LocalComparisonGroupModel>();
        if (pipelineCompGroups.Count() > 0)
        {
            foreach (var pcompGrp in pipelineCompGroups)
            {
                LocalComparisonGroupModel newLCGM = new LocalComparisonGroupModel();
                newLCGM.Id = pcompGrp.Id;
                newLCGM.CompareToId = pcompGrp.CompareToId;
                newLCGM.CompToOptName = pcompGrp.CompToOptName;
                newLCGM.Condition = pcompGrp.Condition;
                newLCGM.OptionsId = pcompGrp.OptionsId;
                newLCGM.OptionName = pcompGrp.OptionName;
                var _tempOptName = "";
                newLCGM.LevelNum = pcompGrp.LevelNum;
                newLCGM.OptionSets = OptSets;
                foreach (var opt in pcompGrp.Options)
                {
                    var results = newLCGM.OptionSets.Where(os => opt.Code == os.Name);
                    if (results.Count() == 1)
                    {
                        _tempOptName = results.ToList()[0].Name;
                    }
                }
                foreach (OptSet o in newLCGM.OptionSets)
                {
                    if (o.Name == _tempOptName)
                    {
                        newLCGM.OptSet = o;
                        newLCGM.OptSet.IsSelected = true;
                        break;
                    }
                }
                newLCGM.SetOptions(Options);
                foreach (var o in newLCGM.Options)
                {
                    if (o.Code == newLCGM.OptionName)
                    {
                        newLCGM.Option = o;
                        break;
                    }
                }
                ComparisonGroups.Add(newLCGM);
            }
            // The tree and depth checks run only after every imported group is in the flat list,
            // so parents and children can be linked.
            AddSubComparisonGroups();
            IsMaxDepthHit();
        }
        else
        {
            MessageBox.Show("No Comparison Groups found in Pipeline to import.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
    private void GetLocalComparisongGroups()
    {
        Logger.LogDebug("LocalComparisonGroupSetup.GetLocalComparisongGroups");
        ComparisonGroups = new ObservableCollection<LocalComparisonGroupModel>();
        // Reads the groups stored in the Revit document, resolving them against the already loaded
        // options and option sets.
        compGroupService.GetLocalComparisonGroups(doc, Options, OptSets).ToList().ForEach(g => ComparisonGroups.Add(g));
    }
    /// <summary>
    /// A group is valid when its configuration has a selection whose code equals the group's
    /// OptionName. For example, option "B" with selections {A, C} is counted as invalid and
    /// flagged. Groups with no configuration are neither counted nor reflagged.
    /// </summary>
    private int CheckImportConfigurations()
    {
        Logger.LogDebug("LocalComparisonGroupSetup.CheckImportConfigurations");
        var countInvalidConfigs = 0;
        foreach (var lcgm in ComparisonGroups)
        {
            var isValidConfig = false;
            if (lcgm.OptSet == null)
            {
                // If OptSet is null then skip this one as it will result in an error "Comparison Group" at the Ok click
                continue;
            }
            foreach (var optSel in lcgm.OptSet.OptSels)
            {
                if (lcgm.OptionName == optSel.Code)
                {
                    lcgm.IsInvalidConfig = false;
                    isValidConfig = true;
                    break;
                }
            }
            if (!isValidConfig)
            {
                lcgm.IsInvalidConfig = true;
                countInvalidConfigs++;
            }
        }
        return countInvalidConfigs;
    }

    /// <summary>
    /// Registered without metadata, so these start as null for strings and collections, 0 for ints
    /// and false for bools.
    /// </summary>
    public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register("ErrorMessage", typeof(string), typeof(LocalComparisonGroupSetup));
    public static readonly DependencyProperty MaxDepthErrorMessageProperty = DependencyProperty.Register("MaxDepthErrorMessage", typeof(string), typeof(LocalComparisonGroupSetup));
    public static readonly DependencyProperty HouseIdProperty = DependencyProperty.Register("HouseId", typeof(string), typeof(LocalComparisonGroupSetup));
    public static readonly DependencyProperty ComparisonGroupsProperty = DependencyProperty.Register("ComparisonGroups", typeof(ObservableCollection<LocalComparisonGroupModel>), typeof(LocalComparisonGroupSetup));
    public static readonly DependencyProperty SortedComparisonGroupsProperty = DependencyProperty.Register("SortedComparisonGroups", typeof(ObservableCollection<LocalComparisonGroupModel>), typeof(LocalComparisonGroupSetup));
    public static readonly DependencyProperty OptSetsProperty = DependencyProperty.Register("OptSets", typeof(ObservableCollection<OptSet>), typeof(LocalComparisonGroupSetup));
    public static readonly DependencyProperty FullOptSetsProperty = DependencyProperty.Register("FullOptSets", typeof(ObservableCollection<OptSet>), typeof(LocalComparisonGroupSetup));
    public static readonly DependencyProperty MaxLevelNumProperty = DependencyProperty.Register("MaxLevelNum", typeof(int), typeof(LocalComparisonGroupSetup));
    public static readonly DependencyProperty PipelineMaxLevelNumProperty = DependencyProperty.Register("PipelineMaxLevelNum", typeof(int), typeof(LocalComparisonGroupSetup));
    public static readonly DependencyProperty DuplicateErrorCountProperty = DependencyProperty.Register("DuplicateErrorCount", typeof(int), typeof(LocalComparisonGroupSetup));
    public static readonly DependencyProperty DuplicateErrorsProperty = DependencyProperty.Register("DuplicateErrors", typeof(bool), typeof(LocalComparisonGroupSetup));
    public static readonly DependencyProperty DuplicateErrorMessageProperty = DependencyProperty.Register("DuplicateErrorMessage", typeof(string), typeof(LocalComparisonGroupSetup));
    public static readonly DependencyProperty PipelineMaxDepthDisplayProperty = DependencyProperty.Register("PipelineMaxDepthDisplay", typeof(string), typeof(LocalComparisonGroupSetup));
    public static readonly DependencyProperty OptSelsProperty = DependencyProperty.Register("OptSels", typeof(ObservableCollection<OptSel>), typeof(LocalComparisonGroupSetup));
    public static readonly DependencyProperty IsPipelineEnabledProperty = DependencyProperty.Register("IsPipelineEnabled", typeof(bool), typeof(LocalComparisonGroupSetup));
    public static readonly DependencyProperty OptionsProperty = DependencyProperty.Register("Options", typeof(ObservableCollection<LocalComparisonGroupOptionModel>), typeof(LocalComparisonGroupSetup));
    /// <summary>
    /// Order matters here. Columns are looked up only after InitializeComponent, and the path is
    /// set before option sets and options load. Those load before the stored groups, the groups
    /// before the tree, and the tree before the column width and Pipeline depth check.
    /// </summary>
    public LocalComparisonGroupSetup(Document _doc)
    {
        InitializeComponent();
        // The columns live in a resource, which gets no generated field, so they are looked up.
        colOption = ((System.Windows.Controls.GridViewColumnCollection)gridComparisonGroups.Resources["ComparisonGroupColumns"])[0];
        colConfig = ((System.Windows.Controls.GridViewColumnCollection)gridComparisonGroups.Resources["ComparisonGroupColumns"])[2];
        doc = _doc;
        compGroupService = new ComparisonGroupServices();
        try
        {
            // This local is empty when there is no document, the model is unsaved, or the cloud
            // lookup fails. In those cases Combine yields a bare "lotspec.xml".
            var path = "";
            if ((doc != null)
                && (!string.IsNullOrWhiteSpace(doc.PathName)))
            {
                if (doc.IsModelInCloud)
                {
                    try
                    {
                        path = LotSpecCommon.LotSpecCommon.GetRootPathWhenCloudModel(doc);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Unable to get root path with cloud model.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        Logger.LogWarning(ex);
                    }
                }
                else
                {
                    var fInfo = new System.IO.FileInfo(doc.PathName);
                    path = fInfo.DirectoryName;
                }
            }
            // Assigning the property also initialises LotSpec data access for this file.
            this.path = System.IO.Path.Combine(path, "lotspec.xml");

            DuplicateErrorCount = 0;
            DuplicateErrorMessage = "";
            DuplicateErrors = false;
            IsPipelineEnabled = false;
            MaxDepthErrorMessage = "";
            ComparisonGroups = new ObservableCollection<LocalComparisonGroupModel>();

            var collector = new FilteredElementCollector(doc);
            collector.OfCategory(BuiltInCategory.OST_ProjectInformation);
            // This takes the Project Information element without checking the count. If the collector
            // returns nothing, the exception falls through to the outer catch, which shows the
            // "Unable to load" message.
            var ele = collector.ToList()[0];
            try
            {
                // Reads the asset entity from Project Information. A missing schema or field lands
                // in the inner catch, and loading continues without Pipeline.
                Entity entity = ele.GetEntity(MySchemas.PipelineAssetSchema());
                if (entity.IsValid())
                {
                    // The id is stored as an int in the "PipelineAssetID" field and kept here as a
                    // string.
                    HouseId = entity.Get<int>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetID")).ToString();
                    IsPipelineEnabled = true;
                }

            }
            catch (Exception ex)
            {
                IsPipelineEnabled = false;
                Logger.LogWarning(ex);
            }
            GetLotSpecOptSets();
            GetLotSpecOptSels();
            FullOptSets = new ObservableCollection<OptSet>();
            FullOptSets = LotSpecCommon.LotSpecCommon.GetLotSpecForMaterialOptionSets(this.path);
            GetLocalComparisongGroups();
            // AddSubComparisonGroups sets MaxLevelNum, which the column width just below depends
            // on.
            AddSubComparisonGroups();
            colOption.Width = 235 + ((MaxLevelNum - 1) * 35);

            if (IsPipelineEnabled)
            {
                // For example, a setting of 3 becomes a limit of 4.
                PipelineMaxLevelNum = Pipeline.GetDeltaAsBuiltMaximumLevelComparison();
                PipelineMaxLevelNum += 1; // So the window is happy with the Pipeline settings
                PipelineMaxDepthDisplay = "Delta As-Built Comparison Maximum Number: " + PipelineMaxLevelNum.ToString();
                IsMaxDepthHit();
                if (MaxLevelNum > PipelineMaxLevelNum)
                {
                    MaxDepthErrorMessage = $"There are {MaxLevelNum} levels of import comparison groups for this house, but the Pipeline Delta As-Built Option Comparison Maximum Number settings is set for a maximum of {PipelineMaxLevelNum} levels. As a result, generated comparisons may not match expected results.";
                }
            }
            else
            {
                // Without Pipeline, a fixed limit of 99 is used.
                PipelineMaxLevelNum = 99;
            }

        }
        catch (Exception ex)
        {
            // IsPipelineEnabled is true here only if the entity was read before the failure. In
            // that case Pipeline is switched off and the limit reset, and the message is chosen
            // accordingly.
            if (IsPipelineEnabled)
            {
                IsPipelineEnabled = false;
                PipelineMaxLevelNum = 99;
                MessageBox.Show("Unable to load comparison groups. Please ensure that Pipeline Connect is connected to Pipeline and LotSpec is installed.", "Attention", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                MessageBox.Show("Unable to load comparison groups. Please ensure that LotSpec is installed.", "Attention", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            Logger.LogWarning(ex);
        }
        // Set after the try block, so bindings to the window's properties work even when loading
        // failed.
        this.DataContext = this;
    }
}
