/*
 * Edits a condition string held in ConditionValue, which the caller reads after the dialog returns
 * true. Operator and keyword buttons, and the name or value of a parameter picked from the sample
 * element, its type or its materials, are spliced into the text at the caret by
 * AddNewTextToCondition. Parameter lists are filled once in the constructor from whatever sample
 * objects were passed; a missing type or an empty material list disables that list. A combo box of
 * syntax samples shows a short description of the chosen sample.
 */
using Autodesk.Revit.DB;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.ScanningEngine;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZENRERO.Revit.Views.Helpers;
using Condition = ZENRERO.Revit.Business.Condition;

namespace ZENRERO.Revit.Views;

/// <summary>
/// Builds a condition value such as "Type = Basic Wall* && Width > 0.5" from operator buttons and
/// the parameters of a sample element. The scanner splits a value on " or ", then on " && ".
/// </summary>
public partial class ConditionBuilder : Window {
    #region props

    /// <summary>
    /// AddNewTextToCondition slices this string using the textbox's caret indices, so it relies on
    /// this value and the textbox text being the same.
    /// </summary>
    public string ConditionValue {
        get { return (string)GetValue(ConditionValueProperty); }
        set { SetValue(ConditionValueProperty, value); }
    }
    public static readonly DependencyProperty ConditionValueProperty = DependencyProperty.Register("ConditionValue", typeof(string), typeof(ConditionBuilder));

    public ObservableCollection<ParameterModel> InstanceParameters {
        get { return (ObservableCollection<ParameterModel>)GetValue(InstanceParametersProperty); }
        set { SetValue(InstanceParametersProperty, value); }
    }
    public static readonly DependencyProperty InstanceParametersProperty = DependencyProperty.Register("InstanceParameters", typeof(ObservableCollection<ParameterModel>), typeof(ConditionBuilder));

    public ParameterModel SelInstanceParameter {
        get { return (ParameterModel)GetValue(SelInstanceParameterProperty); }
        set { SetValue(SelInstanceParameterProperty, value); }
    }
    public static readonly DependencyProperty SelInstanceParameterProperty = DependencyProperty.Register("SelInstanceParameter", typeof(ParameterModel), typeof(ConditionBuilder));

    public ObservableCollection<ParameterModel> TypeParameters {
        get { return (ObservableCollection<ParameterModel>)GetValue(TypeParametersProperty); }
        set { SetValue(TypeParametersProperty, value); }
    }
    public static readonly DependencyProperty TypeParametersProperty = DependencyProperty.Register("TypeParameters", typeof(ObservableCollection<ParameterModel>), typeof(ConditionBuilder));

    public ParameterModel SelTypeParameter {
        get { return (ParameterModel)GetValue(SelTypeParameterProperty); }
        set { SetValue(SelTypeParameterProperty, value); }
    }
    public static readonly DependencyProperty SelTypeParameterProperty = DependencyProperty.Register("SelTypeParameter", typeof(ParameterModel), typeof(ConditionBuilder));

    public ObservableCollection<ParameterModel> MaterialParameters {
        get { return (ObservableCollection<ParameterModel>)GetValue(MaterialParametersProperty); }
        set { SetValue(MaterialParametersProperty, value); }
    }
    public static readonly DependencyProperty MaterialParametersProperty = DependencyProperty.Register("MaterialParameters", typeof(ObservableCollection<ParameterModel>), typeof(ConditionBuilder));

    public ParameterModel SelMaterialParameter {
        get { return (ParameterModel)GetValue(SelMaterialParameterProperty); }
        set { SetValue(SelMaterialParameterProperty, value); }
    }
    public static readonly DependencyProperty SelMaterialParameterProperty = DependencyProperty.Register("SelMaterialParameter", typeof(ParameterModel), typeof(ConditionBuilder));

    /// <summary>
    /// Becomes true only when a sample element was passed to the constructor.
    /// </summary>
    public bool IsElementSelected {
        get { return (bool)GetValue(IsElementSelectedProperty); }
        set { SetValue(IsElementSelectedProperty, value); }
    }
    public static readonly DependencyProperty IsElementSelectedProperty = DependencyProperty.Register("IsElementSelected", typeof(bool), typeof(ConditionBuilder));

    public ObservableCollection<string> SyntaxSamples {
        get { return (ObservableCollection<string>)GetValue(SyntaxSamplesProperty); }
        set { SetValue(SyntaxSamplesProperty, value); }
    }
    public static readonly DependencyProperty SyntaxSamplesProperty = DependencyProperty.Register("SyntaxSamples", typeof(ObservableCollection<string>), typeof(ConditionBuilder));

    public string SyntaxDescription {
        get { return (string)GetValue(SyntaxDescriptionProperty); }
        set { SetValue(SyntaxDescriptionProperty, value); }
    }
    public static readonly DependencyProperty SyntaxDescriptionProperty = DependencyProperty.Register("SyntaxDescription", typeof(string), typeof(ConditionBuilder));

    #endregion

    #region commands

    public ICommand OkCommand => new RelayCommand(OkCommand_Execute, OkCommand_CanExecute);
    /// <summary>
    /// OK is always enabled; the text is not checked before it is returned.
    /// </summary>
    private bool OkCommand_CanExecute(object obj) {
        return true;
    }
    private void OkCommand_Execute(object obj) {
        DialogResult = true;
    }
    public ICommand CancelCommand => new RelayCommand(CancelCommand_Execute, CancelCommand_CanExecute);
    private bool CancelCommand_CanExecute(object obj) {
        return true;
    }
    private void CancelCommand_Execute(object obj) {
        DialogResult = false;
    }

    #endregion

    /// <summary>
    /// GetParameters passes this document to ParameterCollector, so it must be set before any
    /// parameter list is built.
    /// </summary>
    public Document doc;

    /// <summary>
    /// _selElem may be null; the Parameters group then stays disabled. A null _value starts empty.
    /// </summary>
    public ConditionBuilder(Element _selElem, ElementType _selElemType, ObservableCollection<Material> _selElemMats, string _value, Document _doc) {
        InitializeComponent();

        // Assigned first because the GetParameters calls below read doc.
        doc = _doc;
        // A null value becomes an empty string, so the Length read at the end of the constructor
        // cannot fail.
        ConditionValue = _value ?? "";
        IsElementSelected = false;

        InstanceParameters = new ObservableCollection<ParameterModel>();
        TypeParameters = new ObservableCollection<ParameterModel>();
        MaterialParameters = new ObservableCollection<ParameterModel>();

        if (_selElem != null) {
            // Replaces the empty collection created above; without a type, the type parameter list
            // stays empty and its combo box is disabled.
            InstanceParameters = GetParameters(_selElem.Parameters);
            if (_selElemType != null) {
                TypeParameters = GetParameters(_selElemType.Parameters);
            } else {
                cbTypeParameters.IsEnabled = false;
            }
            if (_selElemMats != null && _selElemMats.Count > 0) {
                List<ParameterModel> materialParameters = new List<ParameterModel>();
                // Null entries are skipped; the parameters of every remaining material go into one
                // list.
                foreach (Material mat in _selElemMats.Where(m => m != null)) {
                    materialParameters.AddRange(GetParameters(mat.Parameters));
                }
                // Sorted by parameter name, so same-named parameters of different materials sit
                // next to each other; two materials that each have "Cost" give two "Cost" rows.
                MaterialParameters = new ObservableCollection<ParameterModel>(materialParameters.OrderBy(p => p.ParamType));
            } else {
                cbMaterialParameters.IsEnabled = false;
            }
            IsElementSelected = true;
        }

        // Called whether or not a sample element was passed, so the samples are always offered.
        SetSyntaxSamples();

        DataContext = this;
        // Puts the caret at the end, so the first button press appends to the starting value.
        tbCondition.SelectionStart = ConditionValue.Length;
    }

    #region operator buttons

    private void TypeAdd_Click(object sender, RoutedEventArgs e) {
        // Keyword buttons insert bare words; the operator buttons below include their own spaces,
        // so a condition built only from buttons keeps the " && " and " or " separators the
        // scanner splits on.
        AddNewTextToCondition("Type");
    }
    private void MaterialAdd_Click(object sender, RoutedEventArgs e) {
        AddNewTextToCondition("Material");
    }
    private void NameAdd_Click(object sender, RoutedEventArgs e) {
        AddNewTextToCondition("Name");
    }
    private void EqualToAdd_Click(object sender, RoutedEventArgs e) {
        AddNewTextToCondition(" = ");
    }
    private void NotEqualToAdd_Click(object sender, RoutedEventArgs e) {
        AddNewTextToCondition(" != ");
    }
    private void GreaterThanAdd_Click(object sender, RoutedEventArgs e) {
        AddNewTextToCondition(" > ");
    }
    private void GreaterThanOrEqualToAdd_Click(object sender, RoutedEventArgs e) {
        AddNewTextToCondition(" >= ");
    }
    private void LessThanAdd_Click(object sender, RoutedEventArgs e) {
        AddNewTextToCondition(" < ");
    }
    private void LessThanOrEqualToAdd_Click(object sender, RoutedEventArgs e) {
        AddNewTextToCondition(" <= ");
    }
    private void InAdd_Click(object sender, RoutedEventArgs e) {
        // Meant to be followed by a range such as "[2, 4)", as in the last syntax sample.
        AddNewTextToCondition(" in ");
    }
    private void AndAdd_Click(object sender, RoutedEventArgs e) {
        AddNewTextToCondition(" && ");
    }
    private void OrAdd_Click(object sender, RoutedEventArgs e) {
        AddNewTextToCondition(" or ");
    }
    private void WildCardAdd_Click(object sender, RoutedEventArgs e) {
        AddNewTextToCondition("*");
    }

    #endregion

    #region parameter buttons

    private void InstanceParameterAdd_Click(object sender, RoutedEventArgs e) {
        // Inserts the parameter name; nothing happens when no parameter is chosen.
        if (SelInstanceParameter != null) AddNewTextToCondition(SelInstanceParameter.ParamType);
    }
    private void TypeParameterAdd_Click(object sender, RoutedEventArgs e) {
        if (SelTypeParameter != null) AddNewTextToCondition(SelTypeParameter.ParamType);
    }
    private void MaterialParameterAdd_Click(object sender, RoutedEventArgs e) {
        if (SelMaterialParameter != null) AddNewTextToCondition(SelMaterialParameter.ParamType);
    }
    private void InstanceParameterValueAdd_Click(object sender, RoutedEventArgs e) {
        // Inserts the value text computed by GetParameters for the chosen parameter.
        if (SelInstanceParameter != null) AddNewTextToCondition(SelInstanceParameter.ParamValue);
    }
    private void TypeParameterValueAdd_Click(object sender, RoutedEventArgs e) {
        if (SelTypeParameter != null) AddNewTextToCondition(SelTypeParameter.ParamValue);
    }
    private void MaterialParameterValueAdd_Click(object sender, RoutedEventArgs e) {
        if (SelMaterialParameter != null) AddNewTextToCondition(SelMaterialParameter.ParamValue);
    }

    #endregion

    #region sample conditions

    /// <summary>
    /// These strings must match the ones tested in SelSyntaxSample_SelectionChanged exactly, or
    /// choosing a sample shows no description.
    /// </summary>
    private void SetSyntaxSamples() {
        SyntaxSamples = new ObservableCollection<string>();
        SyntaxSamples.Add("Type = Basic Wall");
        SyntaxSamples.Add("Material = Concrete*");
        SyntaxSamples.Add("Type = 2x4* && Length > 2");
        SyntaxSamples.Add("Type = Door A or Type = Door B");
        SyntaxSamples.Add("Width in [2, 4)");
    }
    private void SelSyntaxSample_SelectionChanged(object sender, SelectionChangedEventArgs e) {
        // When nothing is chosen, sample is null, no branch matches, and SyntaxDescription keeps
        // its previous text.
        string sample = cbSyntaxSamples.SelectedItem as string;
        if (sample == "Type = Basic Wall") {
            SyntaxDescription = "Elements whose type name is exactly the value (not case sensitive).";
        } else if (sample == "Material = Concrete*") {
            SyntaxDescription = "Materials whose name starts with \"Concrete\"; * matches any text.";
        } else if (sample == "Type = 2x4* && Length > 2") {
            SyntaxDescription = "Both comparisons must hold.";
        } else if (sample == "Type = Door A or Type = Door B") {
            SyntaxDescription = "Either comparison may hold.";
        } else if (sample == "Width in [2, 4)") {
            SyntaxDescription = "Numeric range: [ ] include the bound, ( ) exclude it.";
        }
    }

    #endregion

    #region private methods

    /// <summary>
    /// One ParameterModel per parameter, sorted by name. The value is the text the scanner
    /// compares against.
    /// </summary>
    private ObservableCollection<ParameterModel> GetParameters(IEnumerable parameters) {
        List<ParameterModel> models = new List<ParameterModel>();
        // Each item is cast to Parameter as it is read, so the collection must hold only Parameter
        // objects.
        foreach (Parameter param in parameters) {
            ParameterModel model = new ParameterModel();
            model.Id = param.Id.Value();
            model.ParamType = param.Definition.Name;
            // Uses the same collector as the scanner, called with an empty string and a temporary
            // Condition whose Value is "repl"; only Item1 of the returned tuple is kept.
            model.ParamValue = ParameterCollector.GetParameterInformation(param, doc, "", new Condition { Value = "repl" }).Item1;
            models.Add(model);
        }
        // Sorted by ParamType, which holds the parameter's name.
        return new ObservableCollection<ParameterModel>(models.OrderBy(p => p.ParamType));
    }

    /// <summary>
    /// Replaces the selected text with s, or inserts s at the caret, then moves the caret to the end.
    /// </summary>
    private void AddNewTextToCondition(string s) {
        int length = tbCondition.SelectionLength;
        int position = tbCondition.SelectionStart;
        string current = ConditionValue ?? "";

        // Keeps the text before the caret, then s, then the text after the selection. For example,
        // "Width2" with the caret at 5 and nothing selected plus " > " gives "Width > 2"; a
        // selection is replaced.
        ConditionValue = current.Substring(0, position) + s + current.Substring(position + length);
        // The caret goes to the end of the whole text, not just after the inserted token, so the
        // next button press appends even after an insertion in the middle.
        tbCondition.SelectionStart = ConditionValue.Length;
        // Focus returns to the textbox, so typing continues there after a button click.
        tbCondition.Focus();
    }

    #endregion
}
