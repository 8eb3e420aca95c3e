/*
 * Runs a modal WPF dialog where the user builds a description expression by inserting tokens into
 * the tbDescription text box, and the built text is kept in DescriptionValue. The constructor
 * takes the chosen Revit element, its type and its materials. It reads their parameters through
 * ParameterCollector into three lists sorted by name. It then sets DataContext to the window
 * itself, so the XAML binds straight to the dependency properties declared here. Every button
 * handler sends its token to AddNewTextToKMDesc, which replaces the current selection or inserts
 * at the caret. OK is enabled only once the expression has visible text.
 */
#region Namespaces
using Autodesk.Revit.DB;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.ScanningEngine;
using ZENRERO.Revit.Views.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Condition = ZENRERO.Revit.Business.Condition;
#endregion

namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// Interaction logic for DescriptionBuilder.xaml
    /// </summary>
    public partial class DescriptionBuilder : Window
    {
        #region Bindable Properties

        /// <summary>
        /// The dependency properties in this region are registered without metadata, so each starts
        /// at its type's default (false for bools, null for strings and collections) until the
        /// constructor assigns it.
        /// </summary>
        public static readonly DependencyProperty WaitingForRevitProperty =
           DependencyProperty.Register(nameof(WaitingForRevit),
               typeof(bool),
               typeof(DescriptionBuilder));

        public bool WaitingForRevit
        {
            get => (bool)GetValue(WaitingForRevitProperty);
            set => SetValue(WaitingForRevitProperty, value);
        }

        /// <summary>
        /// Set to an empty string by the constructor, and again each time the OK command's
        /// can-execute check runs.
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty =
          DependencyProperty.Register(nameof(ErrorMessage),
              typeof(string),
              typeof(DescriptionBuilder));

        public string ErrorMessage
        {
            get => (string)GetValue(ErrorMessageProperty);
            set => SetValue(ErrorMessageProperty, value);
        }

        /// <summary>
        /// The three parameter lists are never edited in place: each Get*Parameters method builds a
        /// new sorted collection and assigns it in one step.
        /// </summary>
        public static readonly DependencyProperty InstanceParametersProperty =
            DependencyProperty.Register(nameof(InstanceParameters),
                typeof(ObservableCollection<ParameterModel>),
                typeof(DescriptionBuilder));

        public ObservableCollection<ParameterModel> InstanceParameters
        {
            get => (ObservableCollection<ParameterModel>)GetValue(InstanceParametersProperty);
            set => SetValue(InstanceParametersProperty, value);
        }

        /// <summary>
        /// The three Sel*Parameter values are read by the add buttons, which dereference them with
        /// no null check, so something must be chosen in the matching combo box first.
        /// </summary>
        public static readonly DependencyProperty SelInstanceParameterProperty =
           DependencyProperty.Register(nameof(SelInstanceParameter),
               typeof(ParameterModel),
               typeof(DescriptionBuilder));

        public ParameterModel SelInstanceParameter
        {
            get => (ParameterModel)GetValue(SelInstanceParameterProperty);
            set => SetValue(SelInstanceParameterProperty, value);
        }

        public static readonly DependencyProperty TypeParametersProperty =
            DependencyProperty.Register(nameof(TypeParameters),
                typeof(ObservableCollection<ParameterModel>),
                typeof(DescriptionBuilder));

        public ObservableCollection<ParameterModel> TypeParameters
        {
            get => (ObservableCollection<ParameterModel>)GetValue(TypeParametersProperty);
            set => SetValue(TypeParametersProperty, value);
        }

        public static readonly DependencyProperty SelTypeParameterProperty =
           DependencyProperty.Register(nameof(SelTypeParameter),
               typeof(ParameterModel),
               typeof(DescriptionBuilder));

        public ParameterModel SelTypeParameter
        {
            get => (ParameterModel)GetValue(SelTypeParameterProperty);
            set => SetValue(SelTypeParameterProperty, value);
        }

        public static readonly DependencyProperty MaterialParametersProperty =
            DependencyProperty.Register(nameof(MaterialParameters),
                typeof(ObservableCollection<ParameterModel>),
                typeof(DescriptionBuilder));

        public ObservableCollection<ParameterModel> MaterialParameters
        {
            get => (ObservableCollection<ParameterModel>)GetValue(MaterialParametersProperty);
            set => SetValue(MaterialParametersProperty, value);
        }

        public static readonly DependencyProperty SelMaterialParameterProperty =
           DependencyProperty.Register(nameof(SelMaterialParameter),
               typeof(ParameterModel),
               typeof(DescriptionBuilder));

        public ParameterModel SelMaterialParameter
        {
            get => (ParameterModel)GetValue(SelMaterialParameterProperty);
            set => SetValue(SelMaterialParameterProperty, value);
        }

        /// <summary>
        /// Set in the constructor before any parameter list is built, because every value lookup
        /// passes it to ParameterCollector.
        /// </summary>
        public Document doc;

        public static readonly DependencyProperty SelElementProperty =
            DependencyProperty.Register(nameof(SelElement),
                typeof(Element),
                typeof(DescriptionBuilder));

        public Element SelElement
        {
            get => (Element)GetValue(SelElementProperty);
            set => SetValue(SelElementProperty, value);
        }

        /// <summary>
        /// True only when the constructor received a non-null element and all three parameter lists
        /// were gathered.
        /// </summary>
        public static readonly DependencyProperty IsElementSelectedProperty =
            DependencyProperty.Register(nameof(IsElementSelected),
                typeof(bool),
                typeof(DescriptionBuilder));

        public bool IsElementSelected
        {
            get => (bool)GetValue(IsElementSelectedProperty);
            set => SetValue(IsElementSelectedProperty, value);
        }

        /// <summary>
        /// May be null, in which case the type list stays empty and its combo box is disabled.
        /// </summary>
        public static readonly DependencyProperty SelElementTypeProperty =
           DependencyProperty.Register(nameof(SelElementType),
               typeof(ElementType),
               typeof(DescriptionBuilder));

        public ElementType SelElementType
        {
            get => (ElementType)GetValue(SelElementTypeProperty);
            set => SetValue(SelElementTypeProperty, value);
        }

        /// <summary>
        /// Must be non-null whenever an element is given, since GetMaterialParameters reads its
        /// Count with no null check.
        /// </summary>
        public static readonly DependencyProperty ElementMaterialsProperty =
            DependencyProperty.Register(nameof(ElementMaterials),
                typeof(ObservableCollection<Material>),
                typeof(DescriptionBuilder));

        public ObservableCollection<Material> ElementMaterials
        {
            get => (ObservableCollection<Material>)GetValue(ElementMaterialsProperty);
            set => SetValue(ElementMaterialsProperty, value);
        }

        /// <summary>
        /// The expression being built. AddNewTextToKMDesc edits it using caret and selection
        /// indices read from tbDescription, so it must hold the same text as that box, or the
        /// Substring calls can go out of range.
        /// </summary>
        public static readonly DependencyProperty DescriptionValueProperty =
            DependencyProperty.Register(nameof(DescriptionValue),
                typeof(string),
                typeof(DescriptionBuilder));

        public string DescriptionValue
        {
            get => (string)GetValue(DescriptionValueProperty);
            set => SetValue(DescriptionValueProperty, value);
        }

        /// <summary>
        /// Free text typed by the user; StaticTextAdd_Click wraps it in double quotes before
        /// inserting it.
        /// </summary>
        public static readonly DependencyProperty StaticTextProperty =
            DependencyProperty.Register(nameof(StaticText),
                typeof(string),
                typeof(DescriptionBuilder));

        public string StaticText
        {
            get => (string)GetValue(StaticTextProperty);
            set => SetValue(StaticTextProperty, value);
        }

        /// <summary>
        /// The three Is*Selected flags are set to true by the combo box selection handlers and to
        /// false only by the constructor.
        /// </summary>
        public static readonly DependencyProperty IsInstanceSelectedProperty =
           DependencyProperty.Register(nameof(IsInstanceSelected),
               typeof(bool),
               typeof(DescriptionBuilder));

        public bool IsInstanceSelected
        {
            get => (bool)GetValue(IsInstanceSelectedProperty);
            set => SetValue(IsInstanceSelectedProperty, value);
        }

        public static readonly DependencyProperty IsTypeSelectedProperty =
           DependencyProperty.Register(nameof(IsTypeSelected),
               typeof(bool),
               typeof(DescriptionBuilder));

        public bool IsTypeSelected
        {
            get => (bool)GetValue(IsTypeSelectedProperty);
            set => SetValue(IsTypeSelectedProperty, value);
        }

        public static readonly DependencyProperty IsMaterialSelectedProperty =
           DependencyProperty.Register(nameof(IsMaterialSelected),
               typeof(bool),
               typeof(DescriptionBuilder));

        public bool IsMaterialSelected
        {
            get => (bool)GetValue(IsMaterialSelectedProperty);
            set => SetValue(IsMaterialSelectedProperty, value);
        }

        /// <summary>
        /// Filled once by SetSyntaxSamples. Its strings must match the literals compared in
        /// SelSyntaxSample_SelectionChanged character for character.
        /// </summary>
        public static readonly DependencyProperty SyntaxSamplesProperty =
           DependencyProperty.Register(nameof(SyntaxSamples),
               typeof(ObservableCollection<string>),
               typeof(DescriptionBuilder));

        public ObservableCollection<string> SyntaxSamples
        {
            get => (ObservableCollection<string>)GetValue(SyntaxSamplesProperty);
            set => SetValue(SyntaxSamplesProperty, value);
        }

        public static readonly DependencyProperty SyntaxDescriptionProperty =
           DependencyProperty.Register(nameof(SyntaxDescription),
               typeof(string),
               typeof(DescriptionBuilder));

        public string SyntaxDescription
        {
            get => (string)GetValue(SyntaxDescriptionProperty);
            set => SetValue(SyntaxDescriptionProperty, value);
        }

        #endregion

        #region OK Command

        /// <summary>
        /// Each read of this property creates a new RelayCommand that wraps the two methods below.
        /// </summary>
        public ICommand OkCommand => new RelayCommand(OkCommand_Execute, OkCommand_CanExecute);

        /// <summary>
        /// Clears ErrorMessage on every query. It enables OK only when DescriptionValue contains a
        /// non-whitespace character, so null, "" or "   " keep it disabled.
        /// </summary>
        private bool OkCommand_CanExecute(object obj)
        {
            ErrorMessage = "";
            if (!String.IsNullOrWhiteSpace(DescriptionValue))
            {
                return true;
            }
            return false;
        }

        private void OkCommand_Execute(object obj)
        {
            // On a window shown with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true. The composed expression stays in DescriptionValue.
            DialogResult = true;
        }

        #endregion

        #region CANCEL Command

        public ICommand CancelCommand => new RelayCommand(CancelCommand_Execute, CancelCommand_CanExecute);

        private bool CancelCommand_CanExecute(object obj)
        {
            return true;
        }

        private void CancelCommand_Execute(object obj)
        {
            // Closes the dialog with a false result; DescriptionValue is left as it was edited.
            DialogResult = false;
        }

        #endregion

        #region Syntax Builder

        private void StaticTextAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.StaticTextAdd_Click");

            // Wraps the typed text in quotes, so _R becomes "_R". A null StaticText yields just a
            // pair of quotes, and quotes inside the text are inserted without escaping.
            this.AddNewTextToKMDesc("\"" + this.StaticText + "\"");
        }

        private void EqualToAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.EqualToAdd_Click");

            // Comparison and arithmetic operators are padded with a space on each side, so Garage
            // then " = " then True reads "Garage = True".
            this.AddNewTextToKMDesc(" = ");
        }

        private void NotEqualToAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.NotEqualToAdd_Click");

            this.AddNewTextToKMDesc(" != ");
        }

        private void WildCardAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.WildCardAdd_Click");

            // The wildcard, the parentheses and the keyword tokens are inserted without padding,
            // so they join directly onto the text around them.
            this.AddNewTextToKMDesc("*");
        }

        private void OpenParenthesisAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.OpenParenthesisAdd_Click");

            this.AddNewTextToKMDesc("(");
        }

        private void CloseParenthesisAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.CloseParenthesisAdd_Click");

            this.AddNewTextToKMDesc(")");
        }

        private void SemiColonAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.SemiColonAdd_Click");

            // Separates the parts of an if( call, as in the sample "if(Garage = True; _GB)". The
            // trailing space keeps the next part readable.
            this.AddNewTextToKMDesc("; ");
        }

        private void AndAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.AndAdd_Click");

            this.AddNewTextToKMDesc(" & ");
        }

        private void PipelineAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.PipelineAdd_Click");

            // Keyword tokens such as Pipeline and Room Abbreviation go in as bare words, unlike
            // static text, which is always quoted.
            this.AddNewTextToKMDesc("Pipeline");
        }

        private void RoomAbbreviationAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.RoomAbbreviationAdd_Click");

            this.AddNewTextToKMDesc("Room Abbreviation");
        }

        private void RangeGroupAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.RangeGroupAdd_Click");

            // Inserts the range-group placeholder with its braces, matching the sample
            // "\"WE_2x4_\" & {RG}".
            this.AddNewTextToKMDesc("{RG}");
        }

        private void IfAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.IfAdd_Click");

            // Inserts only the opening of the call; the user closes it with the ")" button.
            this.AddNewTextToKMDesc("if(");
        }

        private void FormulaAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.FormulaAdd_Click");

            // Inserts the same "(" as OpenParenthesisAdd_Click.
            this.AddNewTextToKMDesc("(");
        }

        private void RoundUpAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.RoundUpAdd_Click");

            // Like if(, this needs a matching ")" added later, as in "roundup(Length)".
            this.AddNewTextToKMDesc("roundup(");
        }

        private void GreaterThanAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.GreaterThanAdd_Click");

            this.AddNewTextToKMDesc(" > ");
        }

        private void GreaterThanOrEqualToAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.GreaterThanOrEqualToAdd_Click");

            this.AddNewTextToKMDesc(" >= ");
        }

        private void LessThanAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.LessThanAdd_Click");

            this.AddNewTextToKMDesc(" < ");
        }

        private void LessThanOrEqualToAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.LessThanOrEqualToAdd_Click");

            this.AddNewTextToKMDesc(" <= ");
        }

        private void AdditionAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.AdditionAdd_Click");

            this.AddNewTextToKMDesc(" + ");
        }

        private void SubtractionAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.SubtractionAdd_Click");

            this.AddNewTextToKMDesc(" - ");
        }

        private void MultiplicationAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.MultiplicationAdd_Click");

            this.AddNewTextToKMDesc(" * ");
        }

        private void DivisionAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.DivisionAdd_Click");

            this.AddNewTextToKMDesc(" / ");
        }

        /// <summary>
        /// Makes one ParameterModel for each parameter on the selected element: its Id, its
        /// definition name as ParamType, and a display value as ParamValue. SelElement must be
        /// non-null; the constructor calls this only in that case.
        /// </summary>
        private void GetInstanceParameters()
        {
            Logger.LogDebug("DescriptionBuilder.GetInstanceParameters");

            var tempList = new ObservableCollection<ParameterModel>();

            foreach (Parameter p in this.SelElement.Parameters)
            {
                ParameterModel pdm = new ParameterModel();

                pdm.Id = p.Id.Value();
                pdm.ParamType = p.Definition.Name;
                // ParamValue is the first item of the tuple that ParameterCollector returns for
                // this parameter, the document, an empty string and a Condition whose Value is
                // "repl".
                pdm.ParamValue = ParameterCollector.GetParameterInformation(p, this.doc, "", new Condition { Value = "repl" }).Item1;

                tempList.Add(pdm);
            }

            // OrderBy is a stable sort, so two parameters with the same name keep their original
            // relative order. The sorted result replaces the bound collection in one assignment.
            var sortedParameters = tempList.OrderBy(p => p.ParamType);
            this.InstanceParameters = new ObservableCollection<ParameterModel>(sortedParameters.ToList());
        }

        private void GetTypeParameters()
        {
            Logger.LogDebug("DescriptionBuilder.GetTypeParameters");

            // With no element type, the type list stays as the empty collection created in the
            // constructor, and its combo box is turned off.
            if (this.SelElementType != null)
            {
                var tempList = new ObservableCollection<ParameterModel>();

                foreach (Parameter p in this.SelElementType.Parameters)
                {
                    ParameterModel pdm = new ParameterModel();

                    pdm.Id = p.Id.Value();
                    pdm.ParamType = p.Definition.Name;
                    pdm.ParamValue = ParameterCollector.GetParameterInformation(p, this.doc, "", new Condition { Value = "repl" }).Item1;

                    tempList.Add(pdm);
                }

                var sortedParameters = tempList.OrderBy(p => p.ParamType);
                this.TypeParameters = new ObservableCollection<ParameterModel>(sortedParameters.ToList());
            }
            else
            {
                this.cbTypeParameters.IsEnabled = false;
            }
        }

        private void GetMaterialParameters()
        {
            Logger.LogDebug("DescriptionBuilder.GetMaterialParameters");

            // An empty material collection leaves MaterialParameters empty and disables its combo
            // box. Both a null collection and a null SelElementType must be ruled out by the
            // caller.
            if (this.ElementMaterials.Count > 0)
            {
                var tempList = new ObservableCollection<ParameterModel>();

                // Parameters of all materials are merged into one list. A name shared by two
                // materials appears twice after sorting, and no entry records which material it
                // came from.
                foreach (Material m in this.ElementMaterials)
                {
                    foreach (Parameter p in m.Parameters)
                    {
                        ParameterModel pdm = new ParameterModel();

                        pdm.Id = p.Id.Value();
                        pdm.ParamType = p.Definition.Name;
                        pdm.ParamValue = ParameterCollector.GetParameterInformation(p, this.doc, "", new Condition { Value = "repl" }).Item1;

                        tempList.Add(pdm);
                    }
                }

                var sortedParameters = tempList.OrderBy(p => p.ParamType);
                this.MaterialParameters = new ObservableCollection<ParameterModel>(sortedParameters.ToList());
            }
            else
            {
                this.cbMaterialParameters.IsEnabled = false;
            }
        }

        /// <summary>
        /// The name buttons insert ParamType, the parameter's definition name, so the expression
        /// refers to the parameter itself rather than its current value.
        /// </summary>
        private void InstanceParameterAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.InstanceParameterAdd_Click");

            this.AddNewTextToKMDesc(this.SelInstanceParameter.ParamType);
        }

        private void TypeParameterAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.TypeParameterAdd_Click");

            this.AddNewTextToKMDesc(this.SelTypeParameter.ParamType);
        }

        private void MaterialParameterAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.MaterialParameterAdd_Click");

            this.AddNewTextToKMDesc(this.SelMaterialParameter.ParamType);
        }

        /// <summary>
        /// The value buttons insert the ParamValue text shown in the list instead of the name. A
        /// null value is inserted as nothing by Insert, or throws there if there is no selection.
        /// </summary>
        private void InstanceParameterValueAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.InstanceParameterValueAdd_Click");

            this.AddNewTextToKMDesc(this.SelInstanceParameter.ParamValue);
        }

        private void TypeParameterValueAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.TypeParameterValueAdd_Click");

            this.AddNewTextToKMDesc(this.SelTypeParameter.ParamValue);
        }

        private void MaterialParameterValueAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.MaterialParameterValueAdd_Click");

            this.AddNewTextToKMDesc(this.SelMaterialParameter.ParamValue);
        }

        /// <summary>
        /// The selection handlers only ever raise their flag. Clearing a combo box selection leaves
        /// the flag true while the matching Sel*Parameter becomes null.
        /// </summary>
        private void SelInstance_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.IsInstanceSelected = true;
        }

        private void SelType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.IsTypeSelected = true;
        }

        private void SelMaterial_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.IsMaterialSelected = true;
        }

        #endregion

        #region Sample Text

        private void SetSyntaxSamples()
        {
            Logger.LogDebug("DescriptionBuilder.SetSyntaxSamples");

            // Builds a new collection on each call, so calling it again replaces the list rather
            // than adding duplicate entries.
            this.SyntaxSamples = new ObservableCollection<string>();
            this.SyntaxSamples.Add("Pipeline");
            this.SyntaxSamples.Add("\"Exterior Horizontal Siding Area - Gross\"");
            this.SyntaxSamples.Add("Pipeline & \"_R\"");
            this.SyntaxSamples.Add("\"WE_2x4_\" & {RG}");
            this.SyntaxSamples.Add("\"WE_2x4\" & if(Garage = True; _GB)");
            this.SyntaxSamples.Add("\"LINTEL_\" & roundup(Length)");
        }

        private void SelSyntaxSample_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.LogDebug("DescriptionBuilder.SelSyntaxSample_SelectionChanged");

            // Compares the chosen item's text with each sample literal in turn. A null
            // SelectedItem throws here, and a string that matches none leaves the previous
            // SyntaxDescription in place.
            if (this.cbSyntaxSamples.SelectedItem.ToString() == "Pipeline")
            {
                this.SyntaxDescription = "Value comes from element parameter or Pipeline Value condition mapping.";
            }
            else if (this.cbSyntaxSamples.SelectedItem.ToString() == "\"Exterior Horizontal Siding Area - Gross\"")
            {
                this.SyntaxDescription = "Value defined manually in double quotes.";
            }
            else if (this.cbSyntaxSamples.SelectedItem.ToString() == "Pipeline & \"_R\"")
            {
                this.SyntaxDescription = "Parameter + Manual combination with \"&\" in between.";
            }
            else if (this.cbSyntaxSamples.SelectedItem.ToString() == "\"WE_2x4_\" & {RG}")
            {
                this.SyntaxDescription = "Applies dynamic range group value as suffix.";
            }
            else if (this.cbSyntaxSamples.SelectedItem.ToString() == "\"WE_2x4\" & if(Garage = True; _GB)")
            {
                this.SyntaxDescription = "Manual text followed by inserting a \"_GB\" if the \"Garage\" parameter equals true.";
            }
            else if (this.cbSyntaxSamples.SelectedItem.ToString() == "\"LINTEL_\" & roundup(Length)")
            {
                this.SyntaxDescription = "Manual text followed by rounding the \"Length\" parameter up to the nearest whole number.";
            }
        }

        #endregion

        /// <summary>
        /// Splices token s into DescriptionValue at the text box caret, replacing the selected span
        /// if there is one, then puts the caret at the end of the whole text. Every syntax and
        /// parameter button inserts through this method.
        /// </summary>
        private void AddNewTextToKMDesc(string s)
        {
            Logger.LogDebug("DescriptionBuilder.AddNewTextToKMDesc");

            var length = this.tbDescription.SelectionLength;
            var start = this.tbDescription.SelectionStart;

            // Worked case: text "AB CD" with start 1 and length 2 gives head "A" and tail "CD".
            // Adding " = " then yields "A = CD", because the selected "B " is dropped.
            if (length > 0)
            {
                string head = this.DescriptionValue.Substring(0, start);
                string middle = this.DescriptionValue.Substring(start, length);
                string tail = this.DescriptionValue.Substring(start + length);

                this.DescriptionValue = head + s + tail;
            }
            else
            {
                // With no selection, s goes in at the caret. For example, "Length" with the caret
                // at 0 and s = "roundup(" becomes "roundup(Length".
                this.DescriptionValue = this.DescriptionValue.Insert(start, s);
            }

            // The caret goes to the end of the whole text, not just after the inserted token. The
            // next insert appends at the end unless the user moves the caret.
            this.tbDescription.SelectionStart = this.DescriptionValue.Length;
        }

        public DescriptionBuilder(Element _selElem, ElementType _selElemType, ObservableCollection<Material> _selElemMats, string _desc, Document _doc)
        {
            // Must run first, so named controls such as tbDescription and the combo boxes exist
            // before the parameter methods and the caret setup use them.
            InitializeComponent();
            this.SelElement = _selElem;
            this.SelElementType = _selElemType;
            this.ElementMaterials = _selElemMats;
            this.DescriptionValue = _desc;
            this.doc = _doc;

            // All flags start false. Only the element branch below turns IsElementSelected on.
            this.IsElementSelected = false;
            this.IsInstanceSelected = false;
            this.IsTypeSelected = false;
            this.IsMaterialSelected = false;

            this.ErrorMessage = "";

            // Empty collections are assigned up front, so the bound lists are never null even when
            // no element or element type is supplied.
            this.InstanceParameters = new ObservableCollection<ParameterModel>();
            this.TypeParameters = new ObservableCollection<ParameterModel>();
            this.MaterialParameters = new ObservableCollection<ParameterModel>();

            // Parameter gathering runs only for a non-null element, in the order instance, then
            // type, then materials.
            if (this.SelElement != null)
            {
                GetInstanceParameters();
                GetTypeParameters();
                GetMaterialParameters();
                this.IsElementSelected = true;
            }

            // _desc must be non-null, since its Length is read here. A non-empty description is
            // copied into the box with the caret placed at its end, ready for appending.
            if (this.DescriptionValue.Length > 0)
            {
                this.tbDescription.Text = this.DescriptionValue;
                this.tbDescription.SelectionStart = this.DescriptionValue.Length;
            }

            this.SetSyntaxSamples();

            // Set last, so the bindings first resolve against fully populated properties.
            this.DataContext = this;
        }
    }
}
