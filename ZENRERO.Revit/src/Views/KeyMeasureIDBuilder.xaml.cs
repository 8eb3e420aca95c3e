/*
 * Hosts a WPF dialog in which the user builds a key measure ID expression as text, starting from
 * an existing value and the selected element, its type and its materials. The constructor fills
 * three name-sorted parameter lists from those Revit objects. Each list entry pairs a parameter
 * name with the comparison value that ParameterCollector reports for it. Every insert button
 * passes a fixed token or a chosen parameter name or value to AddNewTextToKMID, which splices it
 * into KeyMeasureIDValue at the text box caret or over its selection. OK is enabled only for
 * non-blank text, and the caller reads KeyMeasureIDValue after the dialog closes.
 */
using Autodesk.Revit.DB;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.ScanningEngine;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZENRERO.Revit.Views.Helpers;
using Condition = ZENRERO.Revit.Business.Condition;

namespace ZENRERO.Revit.Views;

public partial class KeyMeasureIDBuilder : Window {
    #region props

    /// <summary>
    /// These dependency properties are registered without metadata, so each bool starts as false
    /// and each reference starts as null until code or a binding sets it.
    /// </summary>
    public bool WaitingForRevit {
        get { return (bool)GetValue(WaitingForRevitProperty); }
        set { SetValue(WaitingForRevitProperty, value); }
    }
    public static readonly DependencyProperty WaitingForRevitProperty = DependencyProperty.Register("WaitingForRevit", typeof(bool), typeof(KeyMeasureIDBuilder));

    public string ErrorMessage {
        get { return (string)GetValue(ErrorMessageProperty); }
        set { SetValue(ErrorMessageProperty, value); }
    }
    public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register("ErrorMessage", typeof(string), typeof(KeyMeasureIDBuilder));

    /// <summary>
    /// The Get*Parameters methods replace this collection with a new one instead of adding to it,
    /// so bindings pick up the change through the dependency property rather than through
    /// collection notifications.
    /// </summary>
    public ObservableCollection<ParameterModel> InstanceParameters {
        get { return (ObservableCollection<ParameterModel>)GetValue(InstanceParametersProperty); }
        set { SetValue(InstanceParametersProperty, value); }
    }
    public static readonly DependencyProperty InstanceParametersProperty =
        DependencyProperty.Register("InstanceParameters", typeof(ObservableCollection<ParameterModel>), typeof(KeyMeasureIDBuilder));

    /// <summary>
    /// This stays null until the user picks an item in the instance parameter list; the instance
    /// add buttons read it directly.
    /// </summary>
    public ParameterModel SelInstanceParameter {
        get { return (ParameterModel)GetValue(SelInstanceParameterProperty); }
        set { SetValue(SelInstanceParameterProperty, value); }
    }
    public static readonly DependencyProperty SelInstanceParameterProperty =
        DependencyProperty.Register("SelInstanceParameter", typeof(ParameterModel), typeof(KeyMeasureIDBuilder));

    public ObservableCollection<ParameterModel> TypeParameters {
        get { return (ObservableCollection<ParameterModel>)GetValue(TypeParametersProperty); }
        set { SetValue(TypeParametersProperty, value); }
    }
    public static readonly DependencyProperty TypeParametersProperty = DependencyProperty.Register("TypeParameters", typeof(ObservableCollection<ParameterModel>), typeof(KeyMeasureIDBuilder));

    public ParameterModel SelTypeParameter {
        get { return (ParameterModel)GetValue(SelTypeParameterProperty); }
        set { SetValue(SelTypeParameterProperty, value); }
    }
    public static readonly DependencyProperty SelTypeParameterProperty = DependencyProperty.Register("SelTypeParameter", typeof(ParameterModel), typeof(KeyMeasureIDBuilder));

    public ObservableCollection<ParameterModel> MaterialParameters {
        get { return (ObservableCollection<ParameterModel>)GetValue(MaterialParametersProperty); }
        set { SetValue(MaterialParametersProperty, value); }
    }
    public static readonly DependencyProperty MaterialParametersProperty = DependencyProperty.Register("MaterialParameters", typeof(ObservableCollection<ParameterModel>), typeof(KeyMeasureIDBuilder));

    public ParameterModel SelMaterialParameter {
        get { return (ParameterModel)GetValue(SelMaterialParameterProperty); }
        set { SetValue(SelMaterialParameterProperty, value); }
    }
    public static readonly DependencyProperty SelMaterialParameterProperty = DependencyProperty.Register("SelMaterialParameter", typeof(ParameterModel), typeof(KeyMeasureIDBuilder));

    /// <summary>
    /// When this is null at construction, no parameter lists are filled and IsElementSelected stays
    /// false.
    /// </summary>
    public Autodesk.Revit.DB.Element SelElement {
        get { return (Autodesk.Revit.DB.Element)GetValue(SelElementProperty); }
        set { SetValue(SelElementProperty, value); }
    }
    public static readonly DependencyProperty SelElementProperty = DependencyProperty.Register("SelElement", typeof(Autodesk.Revit.DB.Element), typeof(KeyMeasureIDBuilder));

    public bool IsElementSelected {
        get { return (bool)GetValue(IsElementSelectedProperty); }
        set { SetValue(IsElementSelectedProperty, value); }
    }
    public static readonly DependencyProperty IsElementSelectedProperty = DependencyProperty.Register("IsElementSelected", typeof(bool), typeof(KeyMeasureIDBuilder));

    public Autodesk.Revit.DB.ElementType SelElementType {
        get { return (Autodesk.Revit.DB.ElementType)GetValue(SelElementTypeProperty); }
        set { SetValue(SelElementTypeProperty, value); }
    }
    public static readonly DependencyProperty SelElementTypeProperty = DependencyProperty.Register("SelElementType", typeof(Autodesk.Revit.DB.ElementType), typeof(KeyMeasureIDBuilder));

    public ObservableCollection<Autodesk.Revit.DB.Material> ElementMaterials {
        get { return (ObservableCollection<Autodesk.Revit.DB.Material>)GetValue(ElementMaterialsProperty); }
        set { SetValue(ElementMaterialsProperty, value); }
    }
    public static readonly DependencyProperty ElementMaterialsProperty = DependencyProperty.Register("ElementMaterials", typeof(ObservableCollection<Autodesk.Revit.DB.Material>), typeof(KeyMeasureIDBuilder));

    /// <summary>
    /// Holds the expression being built. AddNewTextToKMID indexes into this string using
    /// tbKeyMeasureID's selection offsets, so the two are expected to hold the same text.
    /// </summary>
    public string KeyMeasureIDValue {
        get { return (string)GetValue(KeyMeasureIDValueProperty); }
        set { SetValue(KeyMeasureIDValueProperty, value); }
    }
    public static readonly DependencyProperty KeyMeasureIDValueProperty = DependencyProperty.Register("KeyMeasureIDValue", typeof(string), typeof(KeyMeasureIDBuilder));

    public string StaticText {
        get { return (string)GetValue(StaticTextProperty); }
        set { SetValue(StaticTextProperty, value); }
    }
    public static readonly DependencyProperty StaticTextProperty = DependencyProperty.Register("StaticText", typeof(string), typeof(KeyMeasureIDBuilder));

    public bool IsInstanceSelected {
        get { return (bool)GetValue(IsInstanceSelectedProperty); }
        set { SetValue(IsInstanceSelectedProperty, value); }
    }
    public static readonly DependencyProperty IsInstanceSelectedProperty = DependencyProperty.Register("IsInstanceSelected", typeof(bool), typeof(KeyMeasureIDBuilder));

    public bool IsTypeSelected {
        get { return (bool)GetValue(IsTypeSelectedProperty); }
        set { SetValue(IsTypeSelectedProperty, value); }
    }
    public static readonly DependencyProperty IsTypeSelectedProperty = DependencyProperty.Register("IsTypeSelected", typeof(bool), typeof(KeyMeasureIDBuilder));

    public bool IsMaterialSelected {
        get { return (bool)GetValue(IsMaterialSelectedProperty); }
        set { SetValue(IsMaterialSelectedProperty, value); }
    }
    public static readonly DependencyProperty IsMaterialSelectedProperty = DependencyProperty.Register("IsMaterialSelected", typeof(bool), typeof(KeyMeasureIDBuilder));

    /// <summary>
    /// Each entry here must match a string tested in SelSyntaxSample_SelectionChanged exactly, or
    /// choosing it leaves SyntaxDescription unchanged.
    /// </summary>
    public ObservableCollection<string> SyntaxSamples {
        get { return (ObservableCollection<string>)GetValue(SyntaxSamplesProperty); }
        set { SetValue(SyntaxSamplesProperty, value); }
    }
    public static readonly DependencyProperty SyntaxSamplesProperty = DependencyProperty.Register("SyntaxSamples", typeof(ObservableCollection<string>), typeof(KeyMeasureIDBuilder));

    public string SyntaxDescription {
        get { return (string)GetValue(SyntaxDescriptionProperty); }
        set { SetValue(SyntaxDescriptionProperty, value); }
    }
    public static readonly DependencyProperty SyntaxDescriptionProperty = DependencyProperty.Register("SyntaxDescription", typeof(string), typeof(KeyMeasureIDBuilder));

    #endregion

    #region commands

    /// <summary>
    /// The property body runs on every read, so each read returns a new RelayCommand around the
    /// same two methods.
    /// </summary>
    public ICommand OkCommand => new RelayCommand(OkCommand_Execute, OkCommand_CanExecute);
    private bool OkCommand_CanExecute(object obj) {
        // Because this runs whenever WPF re-evaluates the command, it clears any ErrorMessage each
        // time the OK state is checked.
        ErrorMessage = "";

        // Text that is null, empty or only whitespace, such as "   ", keeps OK disabled.
        if (!String.IsNullOrWhiteSpace(KeyMeasureIDValue)) {
            return true;
        } else {
            return false;
        }
    }
    private void OkCommand_Execute(object obj) {
        // Setting DialogResult on a window opened with ShowDialog closes it, and ShowDialog then
        // returns true to the caller.
        DialogResult = true;
    }
    public ICommand CancelCommand => new RelayCommand(CancelCommand_Execute, CancelCommand_CanExecute);
    private bool CancelCommand_CanExecute(object obj) {
        return true;
    }
    private void CancelCommand_Execute(object obj) {
        // This closes a dialog opened with ShowDialog and reports false, so the caller can ignore
        // the edited text.
        DialogResult = false;
    }

    #endregion

    /// <summary>
    /// The constructor assigns this before any Get*Parameters call, because every
    /// ParameterCollector call in those methods receives it.
    /// </summary>
    public Autodesk.Revit.DB.Document doc;

    /// <summary>
    /// Expects a non-null _kmid, since its Length is read, and a non-null _selElemMats whenever
    /// _selElem is set, since GetMaterialParameters reads its Count.
    /// </summary>
    public KeyMeasureIDBuilder(Autodesk.Revit.DB.Element _selElem, Autodesk.Revit.DB.ElementType _selElemType, ObservableCollection<Autodesk.Revit.DB.Material> _selElemMats, string _kmid, Autodesk.Revit.DB.Document _doc) {
        InitializeComponent();

        SelElement = _selElem;
        SelElementType = _selElemType;
        ElementMaterials = _selElemMats;
        KeyMeasureIDValue = _kmid;
        doc = _doc;

        // All selection flags start false, and only the combo selection handlers and the
        // SelElement check below ever raise them.
        IsElementSelected = false;
        IsInstanceSelected = false;
        IsTypeSelected = false;
        IsMaterialSelected = false;
        ErrorMessage = "";

        // These empty collections remain in place whenever the matching Get*Parameters call is
        // skipped or finds no source, so the lists are never null.
        InstanceParameters = new ObservableCollection<ParameterModel>();
        TypeParameters = new ObservableCollection<ParameterModel>();
        MaterialParameters = new ObservableCollection<ParameterModel>();

        // All three lists are loaded only when an element was passed in; without one, the type and
        // material combo boxes also stay enabled, because only the Get* methods disable them.
        if (SelElement != null) {
            GetInstanceParameters();
            GetTypeParameters();
            GetMaterialParameters();
            IsElementSelected = true;
        }

        //display current KMID and move cursor to end of text
        if (KeyMeasureIDValue.Length > 0) {
            // After the text is set, the caret is placed after the last character so that inserts
            // without a click append to the end.
            tbKeyMeasureID.Text = KeyMeasureIDValue;
            tbKeyMeasureID.SelectionStart = KeyMeasureIDValue.Length;
        }

        SetSyntaxSamples();

        // Bindings are resolved against the window's own dependency properties, after all of them
        // have been given their starting values above.
        DataContext = this;
    }

    #region misc buttons

    private void StaticTextAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.StaticTextAdd_Click");

        // Wraps the typed text in double quotes, so abc becomes "abc"; a null StaticText
        // concatenates as empty and inserts "".
        AddNewTextToKMID("\"" + StaticText + "\"");
    }
    private void EqualToAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.EqualToAdd_Click");

        // Comparison and joining tokens carry a space on each side, so inserting after Garage
        // yields "Garage = ".
        AddNewTextToKMID(" = ");
    }
    private void NotEqualToAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.NotEqualToAdd_Click");

        AddNewTextToKMID(" != ");
    }
    private void WildCardAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.WildCardAdd_Click");

        AddNewTextToKMID("*");
    }
    private void OpenParenthesisAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.OpenParenthesisAdd_Click");

        AddNewTextToKMID("(");
    }
    private void CloseParenthesisAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.CloseParenthesisAdd_Click");

        AddNewTextToKMID(")");
    }
    private void SemiColonAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.SemiColonAdd_Click");

        // The trailing space follows the sample form if(Garage = True; _GB), where the semicolon
        // separates the condition from the inserted text.
        AddNewTextToKMID("; ");
    }
    private void AndAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.AndAdd_Click");

        AddNewTextToKMID(" & ");
    }
    private void PipelineAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.PipelineAdd_Click");

        // Inserts the literal word Pipeline, the keyword shown in the first syntax sample.
        AddNewTextToKMID("Pipeline");
    }
    private void RoomAbbreviationAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.RoomAbbreviationAdd_Click");

        AddNewTextToKMID("Room Abbreviation");
    }
    private void RangeGroupAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.RangeGroupAdd_Click");

        // {RG} is inserted verbatim as the range group placeholder shown in the samples.
        AddNewTextToKMID("{RG}");
    }
    private void IfAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.IfAdd_Click");

        // Only the opening of the call is inserted; the user adds the condition, the separator and
        // the closing parenthesis.
        AddNewTextToKMID("if(");
    }
    private void FormulaAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.FormulaAdd_Click");

        // This inserts the same "(" as the open parenthesis button.
        AddNewTextToKMID("(");
    }

    #endregion

    #region operation buttons

    private void RoundUpAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.RoundUpAdd_Click");

        // As in the sample roundup(Length), the parameter name and the closing parenthesis are
        // added afterwards.
        AddNewTextToKMID("roundup(");
    }
    private void GreaterThanAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.GreaterThanAdd_Click");

        // Every relational and arithmetic operator below is padded with spaces in the same way, so
        // the expression reads as Length > 2.
        AddNewTextToKMID(" > ");
    }
    private void GreaterThanOrEqualToAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.GreaterThanOrEqualToAdd_Click");

        AddNewTextToKMID(" >= ");
    }
    private void LessThanAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.LessThanAdd_Click");

        AddNewTextToKMID(" < ");
    }
    private void LessThanOrEqualToAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.LessThanOrEqualToAdd_Click");

        AddNewTextToKMID(" <= ");
    }
    private void AdditionAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.AdditionAdd_Click");

        AddNewTextToKMID(" + ");
    }
    private void SubtractionAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.SubtractionAdd_Click");

        AddNewTextToKMID(" - ");
    }
    private void MultiplicationAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.MultiplicationAdd_Click");

        AddNewTextToKMID(" * ");
    }
    private void DivisionAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.DivisionAdd_Click");

        AddNewTextToKMID(" / ");
    }

    #endregion

    #region get parameters

    /// <summary>
    /// Reads every parameter of SelElement and builds one ParameterModel per parameter. Each model
    /// holds the parameter's numeric id, its definition name and the comparison value from
    /// ParameterCollector. The method then replaces InstanceParameters with the models sorted by
    /// name.
    /// </summary>
    private void GetInstanceParameters() {
        Logger.LogDebug("KeyMeasureIDBuilder.GetInstanceParameters");

        ObservableCollection<ParameterModel> tempModels = new ObservableCollection<ParameterModel>();

        foreach (Autodesk.Revit.DB.Parameter param in SelElement.Parameters) {
            ParameterModel newModel = new ParameterModel();
            newModel.Id = param.Id.Value();
            newModel.ParamType = param.Definition.Name;
            // Only ComparisonParameterValue is kept from the collector's result; the empty string
            // and the Condition are passed unchanged for every parameter.
            newModel.ParamValue = ParameterCollector.GetParameterInformation(param, doc, "", new Condition { Value = "repl" }).ComparisonParameterValue;

            tempModels.Add(newModel);
        }

        // The sort is by parameter name, so Width, Area and Length come out as Area, Length and
        // Width; OrderBy is stable, so equal names keep their read order.
        var sortedParameters = tempModels.OrderBy(p => p.ParamType);
        InstanceParameters = new ObservableCollection<ParameterModel>(sortedParameters.ToList());
    }
    private void GetTypeParameters() {
        Logger.LogDebug("KeyMeasureIDBuilder.GetTypeParameters");

        // With no element type, TypeParameters stays the empty collection from the constructor,
        // and the type combo box is disabled instead.
        if (SelElementType != null) {
            ObservableCollection<ParameterModel> tempModels = new ObservableCollection<ParameterModel>();

            foreach (Autodesk.Revit.DB.Parameter param in SelElementType.Parameters) {
                ParameterModel newModel = new ParameterModel();
                newModel.Id = param.Id.Value();
                newModel.ParamType = param.Definition.Name;
                newModel.ParamValue = ParameterCollector.GetParameterInformation(param, doc, "", new Condition { Value = "repl" }).ComparisonParameterValue;

                tempModels.Add(newModel);
            }

            var sortedParameters = tempModels.OrderBy(p => p.ParamType);
            TypeParameters = new ObservableCollection<ParameterModel>(sortedParameters.ToList());
        } else {
            cbTypeParameters.IsEnabled = false;
        }
    }
    private void GetMaterialParameters() {
        Logger.LogDebug("KeyMeasureIDBuilder.GetMaterialParameters");

        // An empty material list leaves MaterialParameters empty and disables its combo box.
        if (ElementMaterials.Count > 0) {
            ObservableCollection<ParameterModel> tempModels = new ObservableCollection<ParameterModel>();

            foreach (Autodesk.Revit.DB.Material mat in ElementMaterials) {
                // Parameters from all materials go into one flat list with no de-duplication. Two
                // materials that share a parameter name therefore add two entries with that name,
                // kept in material order after the stable sort.
                foreach (Autodesk.Revit.DB.Parameter param in mat.Parameters) {
                    ParameterModel newModel = new ParameterModel();
                    newModel.Id = param.Id.Value();
                    newModel.ParamType = param.Definition.Name;
                    newModel.ParamValue = ParameterCollector.GetParameterInformation(param, doc, "", new Condition { Value = "repl" }).ComparisonParameterValue;

                    tempModels.Add(newModel);
                }
            }

            var sortedParameters = tempModels.OrderBy(p => p.ParamType);
            MaterialParameters = new ObservableCollection<ParameterModel>(sortedParameters.ToList());
        } else {
            cbMaterialParameters.IsEnabled = false;
        }
    }

    #endregion

    #region parameter buttons

    private void InstanceParameterAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.InstanceParameterAdd_Click");

        // Inserts the parameter's name, not its value; SelInstanceParameter must already be
        // chosen, since its ParamType is read without a check.
        AddNewTextToKMID(SelInstanceParameter.ParamType);
    }
    private void TypeParameterAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.TypeParameterAdd_Click");

        AddNewTextToKMID(SelTypeParameter.ParamType);
    }
    private void MaterialParameterAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.MaterialParameterAdd_Click");

        AddNewTextToKMID(SelMaterialParameter.ParamType);
    }

    #endregion

    #region value buttons

    private void InstanceParameterValueAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.InstanceParameterValueAdd_Click");

        // Inserts the comparison value captured when the list was built, not a fresh read from the
        // element.
        AddNewTextToKMID(SelInstanceParameter.ParamValue);
    }
    private void TypeParameterValueAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.TypeParameterValueAdd_Click");

        AddNewTextToKMID(SelTypeParameter.ParamValue);
    }
    private void MaterialParameterValueAdd_Click(object sender, RoutedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.MaterialParameterValueAdd_Click");

        AddNewTextToKMID(SelMaterialParameter.ParamValue);
    }

    #endregion

    #region at least 1 parameter selected

    private void SelInstance_SelectionChanged(object sender, SelectionChangedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.SelInstance_SelectionChanged");

        // The flag is only ever set to true here, so once any instance parameter has been chosen
        // it stays true for the life of the dialog.
        IsInstanceSelected = true;
    }
    private void SelType_SelectionChanged(object sender, SelectionChangedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.SelType_SelectionChanged");

        IsTypeSelected = true;
    }
    private void SelMaterial_SelectionChanged(object sender, SelectionChangedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.SelMaterial_SelectionChanged");

        IsMaterialSelected = true;
    }

    #endregion

    #region sample key measure IDs

    /// <summary>
    /// Builds a new collection on each call; the strings must stay identical to those compared in
    /// SelSyntaxSample_SelectionChanged.
    /// </summary>
    private void SetSyntaxSamples() {
        Logger.LogDebug("KeyMeasureIDBuilder.SetSyntaxSamples");

        SyntaxSamples = new ObservableCollection<string>();
        SyntaxSamples.Add("Pipeline");
        SyntaxSamples.Add("\"EF_BRI_NET\"");
        SyntaxSamples.Add("Pipeline & \"_R\"");
        SyntaxSamples.Add("\"WE_2x4_\" & {RG}");
        SyntaxSamples.Add("\"WE_2x4\" & if(Garage = True; _GB)");
        SyntaxSamples.Add("\"LINTEL_\" & roundup(Length)");
    }
    private void SelSyntaxSample_SelectionChanged(object sender, SelectionChangedEventArgs e) {
        Logger.LogDebug("KeyMeasureIDBuilder.SelSyntaxSample_SelectionChanged");

        // Each branch compares the chosen item's text with one sample string, so editing a sample
        // means editing both places; an unmatched item leaves the previous description.
        if (cbSyntaxSamples.SelectedItem.ToString() == "Pipeline") {
            SyntaxDescription = "Value comes from element parameter or Pipeline Value condition mapping.";
        } else if (cbSyntaxSamples.SelectedItem.ToString() == "\"EF_BRI_NET\"") {
            SyntaxDescription = "Value defined manually in double quotes.";
        } else if (cbSyntaxSamples.SelectedItem.ToString() == "Pipeline & \"_R\"") {
            SyntaxDescription = "Parameter + Manual combination with \"&\" in between.";
        } else if (cbSyntaxSamples.SelectedItem.ToString() == "\"WE_2x4_\" & {RG}") {
            SyntaxDescription = "Applies dynamic range group value as suffix.";
        } else if (cbSyntaxSamples.SelectedItem.ToString() == "\"WE_2x4\" & if(Garage = True; _GB)") {
            SyntaxDescription = "Manual text followed by inserting a \"_GB\" if the \"Garage\" parameter equals true.";
        } else if (cbSyntaxSamples.SelectedItem.ToString() == "\"LINTEL_\" & roundup(Length)") {
            SyntaxDescription = "Manual text followed by rounding the \"Length\" parameter up to the nearest whole number.";
        }
    }

    #endregion

    #region private methods

    /// <summary>
    /// Splices s into KeyMeasureIDValue at the text box selection and then moves the caret to the
    /// end of the whole text, not just past the inserted token. Every insert button in the dialog
    /// funnels through here.
    /// </summary>
    private void AddNewTextToKMID(string s) {
        Logger.LogDebug("KeyMeasureIDBuilder.AddNewTextToKMID");

        int length = tbKeyMeasureID.SelectionLength;
        int position = tbKeyMeasureID.SelectionStart;

        // With a selection, the selected span is replaced: for "ABC" with start 1 and length 1,
        // inserting "X" gives "A" + "X" + "C" = "AXC".
        if (length > 0) {
            string beforeTextSelection = KeyMeasureIDValue.Substring(0, position);
            string afterTextSelection = KeyMeasureIDValue.Substring(position + length);
            KeyMeasureIDValue = beforeTextSelection + s + afterTextSelection;
        } else {
            // With no selection, s goes in at the caret: for "ABC" with the caret at 1, inserting
            // " & " gives "A & BC".
            KeyMeasureIDValue = KeyMeasureIDValue.Insert(position, s);
        }

        //move cursor to end of text
        tbKeyMeasureID.SelectionStart = KeyMeasureIDValue.Length;
    }

    #endregion
}
