/*
 * Edits the list of Pipeline houses linked to a Revit project, each paired with one LotSpec option
 * set read from a lotspec.xml beside the model. The constructor resolves that file path, then
 * rebuilds the list from extensible storage on the project information element. Add opens the
 * LinkPipelineAsset dialog and appends checked houses not yet listed by HouseId. Delete removes
 * whatever the grid selection handler last copied into SelPipelineHouses. The OK command is
 * enabled only while the option-set rules hold, and its check writes the failing rule into
 * ErrorMessage for the view to show.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using ZENRERO.Pipeline.SharedLib;
using ZENRERO.Revit.Helpers;
using ZENRERO.Revit.LotSpecCommon;
using ZENRERO.Revit.PipelineAPI;
using ZENRERO.Revit.Views.Helpers;

namespace ZENRERO.Revit.Views;

/// <summary>
///     Interaction logic for PipelineMultiHouseSetup.xaml
/// </summary>
public partial class PipelineMultiHouseSetup
{
    /// <summary>
    /// These are dependency properties, so the bindings see reassignments such as the new
    /// collection the selection handler creates on every change.
    /// </summary>
    public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register("ErrorMessage", typeof(string), typeof(PipelineMultiHouseSetup));
    public static readonly DependencyProperty PipelineHousesProperty = DependencyProperty.Register("PipelineHouses", typeof(ObservableCollection<HouseModel>), typeof(PipelineMultiHouseSetup));
    public static readonly DependencyProperty SelPipelineHousesProperty = DependencyProperty.Register("SelPipelineHouses", typeof(ObservableCollection<HouseModel>), typeof(PipelineMultiHouseSetup));

    public Document doc = null!;
    /// <summary>
    /// Full path of lotspec.xml, set once in the constructor and reused for every option-set load.
    /// </summary>
    public string path = null!;

    public PipelineMultiHouseSetup(Document _doc)
    {
        InitializeComponent();

        ErrorMessage = "";
        doc = _doc;

        //get lotspec option sets

        var rootPath = "";
        // rootPath stays empty when there is no document, when the model is unsaved, or when the
        // cloud lookup fails; Path.Combine then yields just "lotspec.xml", a path relative to the
        // working directory.
        if (doc is not null && !string.IsNullOrWhiteSpace(doc.PathName))
            if (doc.IsModelInCloud)
                try
                {
                    rootPath = LotSpecCommon.LotSpecCommon.GetRootPathWhenCloudModel(doc);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Unable to get root path with cloud model.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    Logger.LogWarning(ex);
                }
            else
            {
                // For a local model the XML is expected next to the model file, so
                // folder\model.rvt gives folder\lotspec.xml.
                var tmpPath = doc.PathName;
                var fileInfo = new FileInfo(tmpPath);
                rootPath = fileInfo.DirectoryName;
            }


        path = Path.Combine(rootPath, "lotspec.xml");

        PipelineHouses = new ObservableCollection<HouseModel>();
        SelPipelineHouses = new ObservableCollection<HouseModel>();

        //get data to save from previous saves
        var col = new FilteredElementCollector(doc);
        col.OfCategory(BuiltInCategory.OST_ProjectInformation);
        // Takes the first project information element; the model must have one, since this line
        // runs outside the try.
        var projInfo = col.ToList()[0];
        try
        {
            // Saved houses are stored as a list of sub-entities in one field of the multi-house
            // schema; an invalid entity means nothing was saved, and the list starts empty.
            var entity = projInfo.GetEntity(MySchemas.PipelineMultiHousesSchema());
            if (entity.IsValid())
            {
                var multiHouses = entity.Get<IList<Entity>>("PipelineMultiHouses");
                foreach (var mHouse in multiHouses)
                {
                    var hm = new HouseModel();
                    hm.HouseId = mHouse.Get<int>(MySchemas.PipelineMultiHouseSchema().GetField("PipelineAssetID"));
                    hm.Code = mHouse.Get<string>(MySchemas.PipelineMultiHouseSchema().GetField("PipelineAssetCode"));
                    hm.Name = mHouse.Get<string>(MySchemas.PipelineMultiHouseSchema().GetField("PipelineAssetName"));
                    hm.OptSetCode = mHouse.Get<string>(MySchemas.PipelineMultiHouseSchema().GetField("LotSpecOptSetCode"));
                    // The option sets are re-read from the XML for each house, so each HouseModel
                    // gets its own list and OptSet refers to an object in that list.
                    hm.OptionSets = LotSpecCommon.LotSpecCommon.GetLotSpecOptionSets(path);

                    // The first option set whose Code equals the stored code becomes OptSet; when
                    // none matches, OptSet keeps whatever value HouseModel starts with.
                    foreach (var optSet in hm.OptionSets)
                        if (optSet.Code == hm.OptSetCode)
                        {
                            hm.OptSet = optSet;
                            break;
                        }

                    PipelineHouses.Add(hm);
                }
            }
        }
        catch (Exception ex)
        {
            // A failure while reading storage or the XML is only logged, and houses added before
            // the failure stay in the list.
            Logger.LogWarning(ex);
        }

        // DataContext is set last, so the bindings first see the filled collections.
        DataContext = this;
    }

    public string ErrorMessage
    {
        get => (string)GetValue(ErrorMessageProperty);
        set => SetValue(ErrorMessageProperty, value);
    }

    public ObservableCollection<HouseModel> PipelineHouses
    {
        get => (ObservableCollection<HouseModel>)GetValue(PipelineHousesProperty);
        set => SetValue(PipelineHousesProperty, value);
    }

    public ObservableCollection<HouseModel> SelPipelineHouses
    {
        get => (ObservableCollection<HouseModel>)GetValue(SelPipelineHousesProperty);
        set => SetValue(SelPipelineHousesProperty, value);
    }

    private void DeleteSelectedPipelineHouse()
    {
        Logger.LogDebug("PipelineMultiHouseSetup.DeleteSelectedPipelineHouse");
        // Removing rows can change the grid selection, but the loop keeps enumerating the
        // collection it captured at the start, because the selection handler assigns a new
        // collection rather than clearing this one.
        foreach (var house in SelPipelineHouses) PipelineHouses.Remove(house);
    }

    private void DgPipelineHouses_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        Logger.LogDebug("PipelineMultiHouseSetup.DgPipelineHouses_SelectionChanged");
        // Replacing the collection instead of clearing it raises the dependency property change
        // and leaves any enumeration of the previous selection undisturbed.
        SelPipelineHouses = [];
        foreach (var item in dgPipelineHouses.SelectedItems) SelPipelineHouses.Add(item as HouseModel);
    }

    #region AddPipelineHouse

    /// <summary>
    /// A new RelayCommand is built on each read of the property; the CanExecute handler decides
    /// whether the button is enabled.
    /// </summary>
    public ICommand AddPipelineHouseCommand =>
        new RelayCommand(AddPipelineHouseCommand_Execute, AddPipelineHouseCommand_CanExecute);

    private bool AddPipelineHouseCommand_CanExecute(object obj)
    {
        return true;
    }

    private void AddPipelineHouseCommand_Execute(object obj)
    {
        Logger.LogDebug("PipelineMultiHouseSetup.AddPipelineHouseCommand_Execute");
        try
        {
            var win2 = new LinkPipelineAsset(doc, true);
            win2.IsHouseType = true;
            win2.IsJobType = false;

            // Only a true dialog result is processed; closing or cancelling the linking dialog
            // changes nothing.
            if (win2.ShowDialog().GetValueOrDefault())
            {
                var alreadyAdded = 0;
                foreach (var hm in win2.PipelineHouses)
                    if (hm.IsChecked)
                    {
                        // Duplicates are found by HouseId against the houses already listed,
                        // including ones added earlier in this loop. For example, checking three
                        // houses of which one is already listed adds two and reports 1.
                        var houses =
                            from house in PipelineHouses.Cast<HouseModel>()
                            where house.HouseId == hm.HouseId
                            select house;

                        if (houses.Count() == 0)
                        {
                            // New houses get a fresh option-set list from lotspec.xml, and their
                            // OptSet is chosen from that list.
                            hm.OptionSets = LotSpecCommon.LotSpecCommon.GetLotSpecOptionSets(path);

                            PipelineHouses.Add(hm);
                        }
                        else
                        {
                            alreadyAdded += 1;
                        }
                    }

                if (alreadyAdded > 0)
                    MessageBox.Show($"( {alreadyAdded} ) Houses already linked to the project and where not added.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            // Any exception, including one raised while opening the dialog, is reported as a
            // connection problem and logged.
            MessageBox.Show("Unable to connect to Pipeline. Please validate connection and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            Logger.LogWarning(ex);
        }
    }

    #endregion

    #region DeletePipelineHouse

    public ICommand DeletePipelineHouseCommand =>
        new RelayCommand(DeletePipelineHouseCommand_Execute, DeletePipelineHouseCommand_CanExecute);

    private bool DeletePipelineHouseCommand_CanExecute(object obj)
    {
        // Delete is enabled only while the grid selection holds at least one house.
        return SelPipelineHouses.Count > 0;
    }

    private void DeletePipelineHouseCommand_Execute(object obj)
    {
        Logger.LogDebug("PipelineMultiHouseSetup.DeletePipelineHouseCommand_Execute");
        DeleteSelectedPipelineHouse();
    }

    #endregion

    #region Ok

    public ICommand OkCommand => new RelayCommand(OkCommand_Execute, OkCommand_CanExecute);

    /// <summary>
    /// Besides returning the enable state, this method writes ErrorMessage, so the message follows
    /// the first failing rule each time WPF re-queries the command. An empty house list passes.
    /// </summary>
    private bool OkCommand_CanExecute(object obj)
    {
        foreach (var hm in PipelineHouses)
        {
            if (string.IsNullOrEmpty(hm.OptSet.Code))
            {
                ErrorMessage = "All houses need an option set selected.";
                return false;
            }
            // The query includes hm itself, so a count above 1 means another house shares its
            // option-set code.
            var optSets =
                from houseModel in PipelineHouses.Cast<HouseModel>()
                where houseModel.OptSet.Code == hm.OptSet.Code
                select houseModel;
            if (optSets.Count() > 1)
            {
                ErrorMessage = "LotSpec Option Sets can only be assigned once.";
                return false;
            }
        }

        // The cross-house rules apply only when two or more houses are listed.
        if (PipelineHouses.Count > 1)
        {
            // Every option set must have as many options as the first house's set; counts 4, 4, 5
            // fail at the third house.
            var numOptions = PipelineHouses[0].OptSet.OptSels.Count();

            for (var i = 1; i < PipelineHouses.Count; i++)
                if (PipelineHouses[i].OptSet.OptSels.Count() != numOptions)
                {
                    ErrorMessage = "All assigned LotSpec Option Sets must have the same number of options.";
                    return false;
                }

            // Each ordered pair of distinct houses must share all option codes but one. Sets
            // {A,B,C} and {A,B,D} join on two codes, which equals 3 - 1 and passes. Identical sets
            // give 3 and fail, and sets that differ in two codes give 1 and fail.
            for (var j = 0; j < PipelineHouses.Count; j++)
            for (var h = 0; h < PipelineHouses.Count; h++)
            {
                if (j == h)
                    continue;
                var common = PipelineHouses[h].OptSet.OptSels.Join(PipelineHouses[j].OptSet.OptSels, e => e.Code,
                    a => a.Code, (a, b) => b);
                if (common.Count() != PipelineHouses[j].OptSet.OptSels.Count() - 1)
                {
                    ErrorMessage = "Please ensure that only one option is different between Option Sets.";
                    return false;
                }
            }
        }


        ErrorMessage = "";
        return true;
    }

    private void OkCommand_Execute(object obj)
    {
        // Setting DialogResult on a window shown with ShowDialog closes it and returns the value
        // to the caller.
        DialogResult = true;
        //Window requires boolean return value
    }

    #endregion

    #region Cancel

    public ICommand CancelCommand => new RelayCommand(CancelCommand_Execute, CancelCommand_CanExecute);

    private bool CancelCommand_CanExecute(object obj)
    {
        return true;
    }

    private void CancelCommand_Execute(object obj)
    {
        DialogResult = false; //Window requires boolean return value
    }

    #endregion
}
