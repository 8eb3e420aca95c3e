/*
 * Shows a WPF dialog for editing a takeoff condition. The constructor copies the passed condition
 * into ModifiedCondition and fills the lookup lists from the manager classes and units.xml:
 * categories, units, rounding options, parameters, condition groups, range groups and formulas. It
 * then binds the window to itself. Builder buttons open child dialogs seeded with the current
 * field and write the result back only when they return true. The OK command checks the fields in
 * a fixed order and closes with DialogResult true, while Cancel closes with false. Removing a
 * condition group calls ConditionGroupsManager at click time rather than waiting for OK.
 */
using Autodesk.Revit.DB;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.Business.Model;
using ZENRERO.Revit.DataAccess;
using ZENRERO.Revit.Views.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using System.Xml.Serialization;
using Condition = ZENRERO.Revit.Business.Condition;

namespace ZENRERO.Revit.Views
{

    /// <summary>
    /// Interaction logic for EditCondition.xaml
    /// </summary>
    public partial class EditCondition : Window
    {
        #region Property Definitions
        /// <summary>
        /// Holds the message from the first check that failed in OkCommand_CanExecute; it is set to
        /// an empty string when every check passes.
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register("ErrorMessage", typeof(string), typeof(EditCondition),
                                        new FrameworkPropertyMetadata());

        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        /// <summary>
        /// The condition passed to the constructor. An Id below 1 is treated as a new condition,
        /// and its Id is used for the scanning option and range group lookups.
        /// </summary>
        public static readonly DependencyProperty OriginalConditionProperty =
            DependencyProperty.Register("OriginalCondition", typeof(Condition), typeof(EditCondition),
                                        new FrameworkPropertyMetadata());

        public Condition OriginalCondition
        {
            get { return (Condition)GetValue(OriginalConditionProperty); }
            set { SetValue(OriginalConditionProperty, value); }
        }

        /// <summary>
        /// The working copy that the bindings, the builder dialogs and the group buttons change.
        /// The caller reads it after the dialog returns true.
        /// </summary>
        public static readonly DependencyProperty ModifiedConditionProperty =
            DependencyProperty.Register("ModifiedCondition", typeof(Condition), typeof(EditCondition),
                                        new FrameworkPropertyMetadata());

        public Condition ModifiedCondition
        {
            get { return (Condition)GetValue(ModifiedConditionProperty); }
            set { SetValue(ModifiedConditionProperty, value); }
        }

        /// <summary>
        /// Components loaded from ComponentsManager and sorted by Name. ModifiedCondition.Component
        /// is replaced with the item from this list that has the same Id, if there is one.
        /// </summary>
        public static readonly DependencyProperty CategoriesProperty =
            DependencyProperty.Register("Categories", typeof(ObservableCollection<Component>), typeof(EditCondition),
                                        new FrameworkPropertyMetadata());

        public ObservableCollection<Component> Categories
        {
            get { return (ObservableCollection<Component>)GetValue(CategoriesProperty); }
            set { SetValue(CategoriesProperty, value); }
        }

        /// <summary>
        /// Unit values read from units.xml, grouped by Format and sorted by Value within each
        /// group. The list stays empty if the file cannot be read.
        /// </summary>
        public static readonly DependencyProperty UnitsProperty =
            DependencyProperty.Register("Units", typeof(ObservableCollection<string>), typeof(EditCondition),
                                        new FrameworkPropertyMetadata());

        public ObservableCollection<string> Units
        {
            get { return (ObservableCollection<string>)GetValue(UnitsProperty); }
            set { SetValue(UnitsProperty, value); }
        }

        /// <summary>
        /// Maps each display text to the numeric code stored in Condition.Round, from "No Condition
        /// Rounding" (0) to ".001" (4).
        /// </summary>
        public static readonly DependencyProperty RoundingValuesProperty =
            DependencyProperty.Register("RoundingValues", typeof(ObservableCollection<EnumModel>), typeof(EditCondition),
                                        new FrameworkPropertyMetadata());

        public ObservableCollection<EnumModel> RoundingValues
        {
            get { return (ObservableCollection<EnumModel>)GetValue(RoundingValuesProperty); }
            set { SetValue(RoundingValuesProperty, value); }
        }

        public static readonly DependencyProperty SelRoundingValueProperty =
            DependencyProperty.Register("SelRoundingValue", typeof(EnumModel), typeof(EditCondition),
                                        new FrameworkPropertyMetadata(OnSelRoundingValueChanged));

        /// <summary>
        /// Copies the chosen option's code into ModifiedCondition.Round; for example, choosing
        /// ".01" sets Round to 3. It also runs for the selection made in the constructor, which
        /// writes back the same code it matched.
        /// </summary>
        private static void OnSelRoundingValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditCondition editCondition = (EditCondition)d;
            editCondition.ModifiedCondition.Round = editCondition.SelRoundingValue.Value;
        }

        public EnumModel SelRoundingValue
        {
            get { return (EnumModel)GetValue(SelRoundingValueProperty); }
            set { SetValue(SelRoundingValueProperty, value); }
        }

        /// <summary>
        /// Condition parameter names, with an empty string first so that no parameter can be
        /// chosen; OkCommand_Execute sets ParameterName from whether ParameterValue is filled.
        /// </summary>
        public static readonly DependencyProperty ParametersProperty =
            DependencyProperty.Register("Parameters", typeof(ObservableCollection<string>), typeof(EditCondition),
                                        new FrameworkPropertyMetadata());

        public ObservableCollection<string> Parameters
        {
            get { return (ObservableCollection<string>)GetValue(ParametersProperty); }
            set { SetValue(ParametersProperty, value); }
        }

        /// <summary>
        /// All condition groups plus one created with the default constructor. The Add and Remove
        /// handlers treat a selection whose Name is null or empty as that entry.
        /// </summary>
        public static readonly DependencyProperty ConditionGroupsProperty =
            DependencyProperty.Register("ConditionGroups", typeof(ObservableCollection<ConditionGroup>), typeof(EditCondition),
                                        new FrameworkPropertyMetadata());

        public ObservableCollection<ConditionGroup> ConditionGroups
        {
            get { return (ObservableCollection<ConditionGroup>)GetValue(ConditionGroupsProperty); }
            set { SetValue(ConditionGroupsProperty, value); }
        }
        /// <summary>
        /// Starts at the default-constructed group, so pressing Add before choosing a group clears
        /// the condition's groups.
        /// </summary>
        public static readonly DependencyProperty SelConditionGroupProperty =
            DependencyProperty.Register("SelConditionGroup", typeof(ConditionGroup), typeof(EditCondition),
                                        new FrameworkPropertyMetadata());

        public ConditionGroup SelConditionGroup
        {
            get { return (ConditionGroup)GetValue(SelConditionGroupProperty); }
            set { SetValue(SelConditionGroupProperty, value); }
        }

        /// <summary>
        /// All range groups sorted by Name; SelRangeGroup is chosen from this list.
        /// </summary>
        public static readonly DependencyProperty RangeGroupsProperty =
            DependencyProperty.Register("RangeGroups", typeof(ObservableCollection<RangeGroup>), typeof(EditCondition),
                                        new FrameworkPropertyMetadata());

        public ObservableCollection<RangeGroup> RangeGroups
        {
            get { return (ObservableCollection<RangeGroup>)GetValue(RangeGroupsProperty); }
            set { SetValue(RangeGroupsProperty, value); }
        }
        /// <summary>
        /// Stays null unless a mapped range group Id matches an item. OK is blocked while
        /// UseRangeGroup is set and this is null.
        /// </summary>
        public static readonly DependencyProperty SelRangeGroupProperty =
            DependencyProperty.Register("SelRangeGroup", typeof(RangeGroup), typeof(EditCondition),
                                        new FrameworkPropertyMetadata());

        public RangeGroup SelRangeGroup
        {
            get { return (RangeGroup)GetValue(SelRangeGroupProperty); }
            set { SetValue(SelRangeGroupProperty, value); }
        }

        /// <summary>
        /// Formula strings from ConditionFormulasManager; Convert.ToString turns a database null
        /// into an empty string.
        /// </summary>
        public static readonly DependencyProperty FormulasProperty =
            DependencyProperty.Register("Formulas", typeof(ObservableCollection<string>), typeof(EditCondition),
                                        new FrameworkPropertyMetadata());

        public ObservableCollection<string> Formulas
        {
            get { return (ObservableCollection<string>)GetValue(FormulasProperty); }
            set { SetValue(FormulasProperty, value); }
        }

        /// <summary>
        /// The element passed to the constructor, which may be null. It is passed to each builder
        /// dialog and used to guess a category when the condition has none.
        /// </summary>
        public static readonly DependencyProperty selElementProperty =
            DependencyProperty.Register("selElement", typeof(Element), typeof(EditCondition),
                                        new FrameworkPropertyMetadata());

        public Element selElement
        {
            get { return (Element)GetValue(selElementProperty); }
            set { SetValue(selElementProperty, value); }
        }

        /// <summary>
        /// The constructor does not assign this field; whatever it holds when a builder button is
        /// clicked is passed to that dialog.
        /// </summary>
        public Document doc;

        /// <summary>
        /// Not assigned in this class; it is passed as is to the builder dialogs along with
        /// SelElementMaterials.
        /// </summary>
        public static readonly DependencyProperty SelElementTypeProperty =
            DependencyProperty.Register("SelElementType", typeof(ElementType), typeof(EditCondition),
                                        new FrameworkPropertyMetadata());

        public ElementType SelElementType
        {
            get { return (ElementType)GetValue(SelElementTypeProperty); }
            set { SetValue(SelElementTypeProperty, value); }
        }

        public static readonly DependencyProperty SelElementMaterialsProperty =
            DependencyProperty.Register("SelElementMaterials", typeof(ObservableCollection<Material>), typeof(EditCondition),
                                        new FrameworkPropertyMetadata());

        public ObservableCollection<Material> SelElementMaterials
        {
            get { return (ObservableCollection<Material>)GetValue(SelElementMaterialsProperty); }
            set { SetValue(SelElementMaterialsProperty, value); }
        }
        #endregion

        /// <summary>
        /// Opens the condition builder seeded with the current Value. Only a true result replaces
        /// ModifiedCondition.Value, so closing the builder any other way leaves the condition
        /// unchanged.
        /// </summary>
        private void ConditionBuilder_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("EditCondition.ConditionBuilder_Click");

            var dialog = new ConditionBuilder(selElement, SelElementType, SelElementMaterials, ModifiedCondition.Value, doc);

            if (dialog.ShowDialog() == true)
            {
                ModifiedCondition.Value = dialog.ConditionValue;
            }
        }

        /// <summary>
        /// Same pattern as the condition builder, but it edits ModifiedCondition.Name, which the OK
        /// checks call the Key Measure ID.
        /// </summary>
        private void KeyMeasureBuilder_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("EditCondition.KeyMeasureBuilder_Click");

            var dialog = new KeyMeasureIDBuilder(selElement, SelElementType, SelElementMaterials, ModifiedCondition.Name, doc);

            if (dialog.ShowDialog() == true)
            {
                ModifiedCondition.Name = dialog.KeyMeasureIDValue;
            }
        }

        /// <summary>
        /// Same pattern again, for ModifiedCondition.Desc.
        /// </summary>
        private void DescriptionBuilder_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("EditCondition.DescriptionBuilder_Click");

            var dialog = new DescriptionBuilder(selElement, SelElementType, SelElementMaterials, ModifiedCondition.Desc, doc);

            if (dialog.ShowDialog() == true)
            {
                ModifiedCondition.Desc = dialog.DescriptionValue;
            }
        }

        /// <summary>
        /// Only shows a message and changes nothing; the quantity is edited through its bound
        /// field.
        /// </summary>
        private void QuantityBuilder_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("EditCondition.QuantityBuilder_Click");

            MessageBox.Show("Future formula builder dialog");
        }

        /// <summary>
        /// Runs after the check box binding has updated UseGrossArea. When the box is checked,
        /// Quantity becomes the quoted text 'Area'; unchecking leaves Quantity as it was.
        /// </summary>
        private void UseGrossArea_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("EditCondition.UseGrossArea_Click");

            if (ModifiedCondition.UseGrossArea) ModifiedCondition.Quantity = "'Area'";
        }

        /// <summary>
        /// With the default-constructed entry selected, this replaces the condition's group list
        /// with an empty collection, removing every assignment. Otherwise it adds the selected
        /// group unless a group with the same Id is already there. The assignment text is rebuilt
        /// and its change raised in both cases, so the bound display refreshes.
        /// </summary>
        private void ConditionGroupAdd_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("EditCondition.ConditionGroupAdd_Click");

            if (string.IsNullOrEmpty(SelConditionGroup.Name))
            {
                ModifiedCondition.ConditionGroups = new ObservableCollection<ConditionGroup>();
            }
            else
            {
                var tmpCG = from cg in ModifiedCondition.ConditionGroups
                            where cg.Id == SelConditionGroup.Id
                            select cg;

                if (tmpCG.Count() > 0)
                {
                    MessageBox.Show("Condition Group already assigned to condition.", "Attention");
                }
                else
                {
                    ModifiedCondition.ConditionGroups.Add(SelConditionGroup);
                }
            }
            ModifiedCondition.UpdateConditionGroupAssignment();
            ModifiedCondition.RaisePropertyChanged("ConditionGroupAssignment");
        }

        /// <summary>
        /// Nothing happens for the default-constructed entry except a prompt. Groups are matched by
        /// Id, because the selected group comes from the separately built ConditionGroups list.
        /// </summary>
        private void ConditionGroupRemove_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("EditCondition.ConditionGroupRemove_Click");

            if (string.IsNullOrEmpty(SelConditionGroup.Name))
            {
                MessageBox.Show("Please select a condition group to remove", "Attention");
            }
            else
            {
                var tmpCG = from cg in ModifiedCondition.ConditionGroups
                            where cg.Id == SelConditionGroup.Id
                            select cg;

                if (tmpCG.Count() > 0)
                {
                    // The item found in the condition's own list is removed, not
                    // SelConditionGroup, since the two may be different objects with the same Id.
                    ConditionGroup tmp = tmpCG.ToList()[0];
                    ModifiedCondition.ConditionGroups.Remove(tmp);
                    // This manager call is made as soon as the button is clicked, before the user
                    // presses OK or Cancel.
                    ConditionGroupsManager.UnmapConditionToConditionGroup(ModifiedCondition.Id, SelConditionGroup.Id);
                    ModifiedCondition.UpdateConditionGroupAssignment();
                    ModifiedCondition.RaisePropertyChanged("ConditionGroupAssignment");
                }
                else
                {
                    MessageBox.Show("Selected condition group not assigned to condition.", "Attention");
                }
            }

        }

        #region OkCommand

        /// <summary>
        /// Each read of this property returns a new RelayCommand wired to the execute and
        /// can-execute methods below.
        /// </summary>
        public ICommand OkCommand
        {
            get
            {
                return new RelayCommand(OkCommand_Execute, OkCommand_CanExecute);
            }
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure sets ErrorMessage and returns false,
        /// so only one message shows at a time. For example, a Component Id of 0 always shows the
        /// category message, whatever else is missing. A Value of "A  B" fails the double space
        /// check, and "a ! = b" fails the operator check.
        /// </summary>
        private bool OkCommand_CanExecute(object obj)
        {
            if (ModifiedCondition.Component.Id < 1)
            {
                ErrorMessage = "Please select a Category.";
                return false;
            }
            else if (string.IsNullOrEmpty(ModifiedCondition.Value))
            {
                ErrorMessage = "Please specify a Condition.";
                return false;
            }
            else if (ModifiedCondition.Value.Contains("  "))
            {
                ErrorMessage = "Condition contains a double space.";
                return false;
            }
            else if (ModifiedCondition.Value.Contains("! ="))
            {
                ErrorMessage = "Condition contains invalid operation symbol.";
                return false;
            }
            else if (string.IsNullOrEmpty(ModifiedCondition.Name))
            {
                ErrorMessage = "Please specify a Key Measure ID.";
                return false;
            }
            else if (string.IsNullOrEmpty(ModifiedCondition.Quantity))
            {
                ErrorMessage = "Please specify a Quantity.";
                return false;
            }
            else if(ModifiedCondition.UseRangeGroup && SelRangeGroup == null)
            {
                ErrorMessage = "Please select a range group.";
                return false;
            }
            else if (string.IsNullOrEmpty(ModifiedCondition.Unit))
            {
                ErrorMessage = "Please specify a Unit.";
                return false;
            }
            else
            {
                ErrorMessage = "";
                return true;
            }
        }

        /// <summary>
        /// A filled ParameterValue fixes ParameterName to the literal "LEVEL"; an empty one clears
        /// it. Setting DialogResult then closes the window with true.
        /// </summary>
        private void OkCommand_Execute(object obj)
        {
            Logger.LogDebug("EditCondition.OkCommand_Execute");

            if (!string.IsNullOrEmpty(ModifiedCondition.ParameterValue))
            {
                ModifiedCondition.ParameterName = "LEVEL";
            }
            else
            {
                ModifiedCondition.ParameterName = "";
            }
            DialogResult = true;
        }
        #endregion

        #region CancelCommand

        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(CancelCommand_Execute, CancelCommand_CanExecute);
            }
        }

        private bool CancelCommand_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Closes the window with a false result; ModifiedCondition is left as edited.
        /// </summary>
        private void CancelCommand_Execute(object obj)
        {
            DialogResult = false;
        }
        #endregion

        /// <summary>
        /// ModifiedCondition is created before any list is loaded, because the rounding selection
        /// callback and the category matching both write to it.
        /// </summary>
        public EditCondition(Condition _SelCondition, Element _selElem)
        {
            InitializeComponent();
            ErrorMessage = "";
            Topmost = true;

            selElement = _selElem;
            OriginalCondition = _SelCondition;
            ModifiedCondition = new Condition(_SelCondition);
            // A condition with an Id below 1 is treated as new and gets DescSrc and Active set to
            // 1.
            if (OriginalCondition.Id < 1)
            {
                ModifiedCondition.DescSrc = 1;
                ModifiedCondition.Active = 1;
            }

            var Cats = new List<Component>();

            foreach (DataRow cat in ComponentsManager.GetComponents().Rows)
            {
                var cmp = new Component(cat);
                Cats.Add(cmp);
            }

            var sortedCats = from cmp in Cats
                             orderby cmp.Name
                             select cmp;

            Categories = new ObservableCollection<Component>(sortedCats.ToList());

            // Replaces the condition's component with the list item that has the same Id, so the
            // bound selection points at an item in Categories. If nothing matches, the copied
            // component is kept.
            var tmpCats = from comp in Categories
                          where comp.Id == OriginalCondition.Component.Id
                          select comp;

            if (tmpCats.Count() > 0) ModifiedCondition.Component = tmpCats.ToList()[0];

            Units = new ObservableCollection<string>();
            // units.xml is read from the folder of the executing assembly.
            string xmlFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "units.xml");
            try
            {
                XDocument xdoc = XDocument.Load(xmlFile);

                XmlSerializer serializer = new XmlSerializer(typeof(Unitcollection));
                FileStream fs = new FileStream(xmlFile, FileMode.Open);
                Unitcollection unitcoll = serializer.Deserialize(fs) as Unitcollection;
                fs.Close();

                // Sorts by Format first and by Value only when the formats are equal. For example,
                // entries with formats "A" and "B" stay grouped, and each group is ordered by
                // Value.
                unitcoll.units.Sort((Unit x, Unit y) =>
                {
                    if (x.Format == y.Format)
                        return string.Compare(x.Value, y.Value);
                    else
                        return string.Compare(x.Format, y.Format);
                });

                foreach (Unit un in unitcoll.units)
                {
                    Units.Add(un.Value);
                }
            }
            catch (Exception ex)
            {
                Logger.messageLogProvider.ShowErrorDialogWhenUnhandledExceptionWithErrorLevel("processing the XML file");
                Logger.LogError("EditCondition", ex);
            }

            RoundingValues = new ObservableCollection<EnumModel>();
            RoundingValues.Add(new EnumModel("No Condition Rounding", 0));
            RoundingValues.Add(new EnumModel("1", 1));
            RoundingValues.Add(new EnumModel(".1", 2));
            RoundingValues.Add(new EnumModel(".01", 3));
            RoundingValues.Add(new EnumModel(".001", 4));

            // If Round matches no code, nothing is selected and Round keeps its copied value.
            var selRound = from em in RoundingValues
                           where em.Value == ModifiedCondition.Round
                           select em;
            if (selRound.Count() > 0) SelRoundingValue = selRound.ToList()[0];

            DataTable dtParameters = ConditionsManager.GetConditionParameters();
            Parameters = new ObservableCollection<string>();
            Parameters.Add("");
            foreach (DataRow drP in dtParameters.Rows)
            {
                Parameters.Add((string)drP["ConditionParameters_Name"]);
            }

            if (OriginalCondition != null)
            {
                // UseGrossArea is set from the stored scanning options, replacing the copied
                // value. It is true only when a row is named "Report Gross Area".
                DataTable optedScanningOptions = ScanningOptionsManager.GetAllScanningOptionsForCondition(OriginalCondition.Id);
                if (optedScanningOptions.Rows.Count > 0)
                {
                    var reportGrossAreaRow = optedScanningOptions.AsEnumerable().Where(row => row["ScanningOptions_Name"].ToString() == "Report Gross Area");
                    if (reportGrossAreaRow.Any())
                    {
                        ModifiedCondition.UseGrossArea = true;
                    }
                    else
                    {
                        ModifiedCondition.UseGrossArea = false;
                    }
                }
                else
                {
                    ModifiedCondition.UseGrossArea = false;
                }
            }


            List<ConditionGroup> lstCondGroups = new List<ConditionGroup>();

            foreach (DataRow dr in ConditionGroupsManager.GetAll().Rows)
            {
                ConditionGroup conGroup = new ConditionGroup(dr);
                lstCondGroups.Add(conGroup);
            }
            // This default-constructed group is the entry the Add and Remove handlers detect by
            // its empty Name, and it becomes the starting selection.
            var noGroup = new ConditionGroup();
            lstCondGroups.Add(noGroup);

            var sortedCondGroups = from cmp in lstCondGroups
                                   orderby cmp.Name
                                   select cmp;

            ConditionGroups = new ObservableCollection<ConditionGroup>(sortedCondGroups.ToList());

            SelConditionGroup = noGroup;

            // range group

            List<RangeGroup> lstRangeGroups = new List<RangeGroup>();

            foreach (DataRow dr in RangeGroupsManager.GetAll().Rows)
            {
                RangeGroup rangeGroup = new RangeGroup(dr);
                lstRangeGroups.Add(rangeGroup);
            }

            var sortedRangeGroups = from rg in lstRangeGroups
                                   orderby rg.Name
                                   select rg;

            RangeGroups = new ObservableCollection<RangeGroup>(sortedRangeGroups.ToList());

            // Stays 0 when no range group is mapped to the condition; SelRangeGroup is then set
            // only if some range group has Id 0.
            int MappedRangeGroup = 0;

            // A mapping above 0 turns UseRangeGroup on. When there is no mapping, the copied
            // UseRangeGroup value is left as it was.
            if (RangeGroupsManager.GetMappedRangeGroupByConditionId(OriginalCondition.Id) > 0)
            {
                ModifiedCondition.UseRangeGroup = true;
                MappedRangeGroup = RangeGroupsManager.GetMappedRangeGroupByConditionId(ModifiedCondition.Id);
                
            }

            // If several range groups share the Id, the last one wins.
            foreach (RangeGroup rg in RangeGroups)
            {
                if (rg.Id == MappedRangeGroup)
                    SelRangeGroup = rg;
            }
            // range group end

            Formulas = new ObservableCollection<string>();

            foreach (DataRow dr in ConditionFormulasManager.GetAll().Rows)
            {
                string tmpFormula = Convert.ToString(dr["ConditionFormulas_Formula"]);
                Formulas.Add(tmpFormula);
            }

            // For an element passed in while the component name is blank, the category is guessed
            // by matching the element's Revit category name to a component Name, and the first
            // match is used.
            if (_selElem != null && String.IsNullOrWhiteSpace(ModifiedCondition.Component.Name))
            {
                var tmpCat = Categories.Where(comp => _selElem.Category.Name == comp.Name).ToList();
                if (tmpCat.Count > 0)
                {
                    ModifiedCondition.Component = tmpCat[0];
                }
            }
            // Set last, after every property is filled, so the bindings resolve against the
            // finished values of this window.
            DataContext = this;
        }
    }
}
