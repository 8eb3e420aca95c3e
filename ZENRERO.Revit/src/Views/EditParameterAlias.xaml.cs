/*
 * Runs a modal dialog that edits one parameter-alias entry. The constructor copies the passed
 * entry into ModifiedParameterAlias, so edits never touch OriginalParameterAlias. It also makes
 * the window its own DataContext, so the XAML bindings read the dependency properties below. OK
 * and Save & New share one validation routine, which rejects a blank parameter name, a name
 * another entry already uses (ignoring case) and a blank alias. The pick button hides this dialog
 * and the settings window, lets the user select a Revit element and lists that element's parameter
 * names; choosing one in the combo box copies it into the edited entry.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ZENRERO.Revit.Views.Helpers;
using ZENRERO.Revit.Business;


namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// Interaction logic for EditParameterAlias.xaml
    /// </summary>
    public partial class EditParameterAlias : Window
    {
        /// <summary>
        /// Taken from the UIDocument in the constructor; GetRefElement uses it to turn the picked
        /// ElementId into an element.
        /// </summary>
        public Document doc;
        /// <summary>
        /// Supplies Selection.PickObject for the element pick.
        /// </summary>
        public UIDocument uidoc;
        /// <summary>
        /// Hidden while the user picks an element and shown again afterwards, so neither window
        /// covers the Revit view during the pick.
        /// </summary>
        public Settings settings;
        /// <summary>
        /// Fields are copied only when the incoming entry has a Parameter name. For a blank entry,
        /// the modified copy keeps the values and Id that its own constructor gives. The full
        /// ParameterAliases list is read only by the duplicate check.
        /// </summary>
        public EditParameterAlias(ZENRERO.Revit.Business.ParameterAlias _SelParameterAlias, ref UIDocument _uidoc, Settings _settings, ObservableCollection<ZENRERO.Revit.Business.ParameterAlias> _ParameterAliases)
        {
            InitializeComponent();
            ErrorMessage = "";
            SaveAndNew = false;
            uidoc = _uidoc;
            doc = _uidoc.Document;
            settings = _settings;
            IsRefElement = false;
            OriginalParameterAlias = _SelParameterAlias;
            ModifiedParameterAlias = new ParameterAlias();
            ParameterAliases = _ParameterAliases;
            if (!String.IsNullOrEmpty(OriginalParameterAlias.Parameter))
            {
                ModifiedParameterAlias.Parameter = OriginalParameterAlias.Parameter;
                ModifiedParameterAlias.Alias = OriginalParameterAlias.Alias;
                ModifiedParameterAlias.Component = OriginalParameterAlias.Component;
                ModifiedParameterAlias.Id = OriginalParameterAlias.Id;
            }
            // Binding to itself lets the XAML reach ErrorMessage, ModifiedParameterAlias and the
            // commands directly, and dependency properties raise the change notifications those
            // bindings need.
            this.DataContext = this;
        }

   
        #region ErrorMessage
        /// <summary>
        /// Set as a side effect of validation, so the text tracks the first rule the current input
        /// breaks and is empty when all rules pass.
        /// </summary>
        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register("ErrorMessage", typeof(string), typeof(EditParameterAlias));

        #endregion //ErrorMessage

        #region OriginalParameterAlias
        public ZENRERO.Revit.Business.ParameterAlias OriginalParameterAlias
        {
            get { return (ZENRERO.Revit.Business.ParameterAlias)GetValue(OriginalParameterAliasProperty); }
            set { SetValue(OriginalParameterAliasProperty, value); }
        }

        public static readonly DependencyProperty OriginalParameterAliasProperty =
            DependencyProperty.Register("OriginalParameterAlias", typeof(ZENRERO.Revit.Business.ParameterAlias), typeof(EditParameterAlias), new PropertyMetadata(null));

        #endregion //OriginalParameterAlias

        #region ModifiedParameterAlias
        public ZENRERO.Revit.Business.ParameterAlias ModifiedParameterAlias
        {
            get { return (ZENRERO.Revit.Business.ParameterAlias)GetValue(ModifiedParameterAliasProperty); }
            set { SetValue(ModifiedParameterAliasProperty, value); }
        }

        public static readonly DependencyProperty ModifiedParameterAliasProperty =
            DependencyProperty.Register("ModifiedParameterAlias", typeof(ZENRERO.Revit.Business.ParameterAlias), typeof(EditParameterAlias), new PropertyMetadata(null));

        #endregion //ModifiedParameterAlias

        #region SaveAndNew
        /// <summary>
        /// OK and Save &amp; New both close the dialog with DialogResult true, so this flag is the
        /// only thing that tells the caller which one was used.
        /// </summary>
        public bool SaveAndNew
        {
            get { return (bool)GetValue(SaveAndNewProperty); }
            set { SetValue(SaveAndNewProperty, value); }
        }

        public static readonly DependencyProperty SaveAndNewProperty =
            DependencyProperty.Register("SaveAndNew", typeof(bool), typeof(EditParameterAlias));

        #endregion //SaveAndNew

        #region SelElement
        public Autodesk.Revit.DB.Element SelElement
        {
            get { return (Autodesk.Revit.DB.Element)GetValue(SelElementProperty); }
            set { SetValue(SelElementProperty, value); }
        }

        public static readonly DependencyProperty SelElementProperty =
            DependencyProperty.Register("SelElement", typeof(Autodesk.Revit.DB.Element), typeof(EditParameterAlias));

        #endregion //SelElement

        #region RefElemParameters
        /// <summary>
        /// Rebuilt on every pick; its first item always holds the name that was current before the
        /// pick.
        /// </summary>
        public ObservableCollection<ParameterModel> RefElemParameters
        {
            get { return (ObservableCollection<ParameterModel>)GetValue(RefElemParametersProperty); }
            set { SetValue(RefElemParametersProperty, value); }
        }

        public static readonly DependencyProperty RefElemParametersProperty =
            DependencyProperty.Register("RefElemParameters", typeof(ObservableCollection<ParameterModel>), typeof(EditParameterAlias));

        #endregion //RefElemParameters

        #region SelRefElemParameter
        public ParameterModel SelRefElemParameter
        {
            get { return (ParameterModel)GetValue(SelRefElemParameterProperty); }
            set { SetValue(SelRefElemParameterProperty, value); }
        }

        public static readonly DependencyProperty SelRefElemParameterProperty =
            DependencyProperty.Register("SelRefElemParameter", typeof(ParameterModel), typeof(EditParameterAlias));

        #endregion //SelRefElemParameter

        #region IsRefElement
        /// <summary>
        /// False until the first pick attempt, then true even when that pick was cancelled.
        /// </summary>
        public bool IsRefElement
        {
            get { return (bool)GetValue(IsRefElementProperty); }
            set { SetValue(IsRefElementProperty, value); }
        }

        public static readonly DependencyProperty IsRefElementProperty =
            DependencyProperty.Register("IsRefElement", typeof(bool), typeof(EditParameterAlias));

        #endregion //IsRefElement

        #region ParameterAliases
        public ObservableCollection<ParameterAlias> ParameterAliases
        {
            get { return (ObservableCollection<ParameterAlias>)GetValue(ParameterAliasesProperty); }
            set { SetValue(ParameterAliasesProperty, value); }
        }

        public static readonly DependencyProperty ParameterAliasesProperty =
            DependencyProperty.Register("ParameterAliases", typeof(ObservableCollection<ParameterAlias>), typeof(EditParameterAlias));

        #endregion //ParameterAliases


        #region Commands
        /// <summary>
        /// A new RelayCommand is built on each get, wired to the shared validation.
        /// </summary>
        public ICommand OkCommand
        {
            get
            {
                return new RelayCommand(OkCommand_Execute, OkCommand_CanExecute);
            }
        }

        /// <summary>
        /// Rules are checked in order and the first failure sets the message and disables OK and
        /// Save &amp; New. The duplicate check lowercases both names and skips the entry with the
        /// same Id. So renaming entry Id 3 from "Mark" to "mark" passes, while a different entry
        /// typed "MARK" fails while "Mark" exists.
        /// </summary>
        private bool OkCommand_CanExecute(object obj)
        {
            if (string.IsNullOrEmpty(this.ModifiedParameterAlias.Parameter))
            {
                ErrorMessage = "Please specify an element parameter.";
                return false;
            }
            if (!String.IsNullOrEmpty(this.ModifiedParameterAlias.Parameter))
            {
                var qModel = from pa in ParameterAliases
                                  where pa.Parameter.ToLower() == ModifiedParameterAlias.Parameter.ToLower() && pa.Id != ModifiedParameterAlias.Id
                                  select pa;
                if (qModel.Count() > 0)
                {
                    ErrorMessage = "Element parameter already in use.";
                    return false;
                }
            }
            if (string.IsNullOrEmpty(this.ModifiedParameterAlias.Alias))
            {
                ErrorMessage = "Please specify a parameter alias.";
                return false;
            }
            ErrorMessage = "";
            return true;
        }

        private void OkCommand_Execute(object obj)
        {
            this.DialogResult = true;
        }


        /// <summary>
        /// Uses the same validation as OK, so both buttons are enabled or disabled together.
        /// </summary>
        public ICommand SaveAndNewCommand
        {
            get
            {
                return new RelayCommand(SaveAndNewCommand_Execute, OkCommand_CanExecute);
            }
        }

        private void SaveAndNewCommand_Execute(object obj)
        {
            this.SaveAndNew = true;
            this.DialogResult = true;
        }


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

        private void CancelCommand_Execute(object obj)
        {
            this.DialogResult = false;
            this.Close();
        }

        public ICommand GetRefElementCommand
        {
            get
            {
                return new RelayCommand(GetRefElementCommand_Execute, GetRefElementCommand_CanExecute);
            }
        }

        private bool GetRefElementCommand_CanExecute(object obj)
        {

            return true;
        }

        private void GetRefElementCommand_Execute(object obj)
        {
            Logger.LogDebug("EditParameterAlias.GetRefElementCommand_Execute");
            GetRefElement();

        }
        #endregion

        /// <summary>
        /// Hides this dialog and the settings window so the user can pick an element in the model.
        /// It then fills the combo box with that element's parameter names and shows both windows
        /// again.
        /// </summary>
        private void GetRefElement()
        {
            Logger.LogDebug("EditParameterAlias.GetRefElement");
            Logger.LogInfo("EditParameterAlias.GetRefElement");
            // Starts a fresh list so names from an earlier pick do not linger.
            RefElemParameters = new ObservableCollection<ParameterModel>();
            // This placeholder carries the current parameter name, and selecting it first keeps
            // the combo box showing that name. With no name yet, its ParamType stays at the
            // ParameterModel default.
            ParameterModel paramModel = new ParameterModel();
            if (!string.IsNullOrWhiteSpace(ModifiedParameterAlias.Parameter))
            {
                paramModel.ParamType = ModifiedParameterAlias.Parameter;
            }
            RefElemParameters.Add(paramModel);
            SelRefElemParameter = RefElemParameters[0];

            ObservableCollection<Autodesk.Revit.DB.Parameter> RefParameters = new ObservableCollection<Autodesk.Revit.DB.Parameter>();
            ElementId eleId = null;
            try
            {
                // Both windows are hidden before PickObject so the user can click in the model;
                // PickObject blocks until an element is picked or the pick is cancelled.
                this.Visibility = Visibility.Hidden;
                settings.Visibility = Visibility.Hidden;
                eleId = uidoc.Selection.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Element, "Select an element ESC to cancel.").ElementId;
            }
            catch (Exception ex)
            {

                // Cancelling the pick, for example with Esc, makes the Revit API throw. The
                // exception is only logged, eleId stays null and the list keeps just the
                // placeholder.
                Logger.LogWarning(ex);
            }

            if (eleId != null)
            {
                Autodesk.Revit.DB.Element ele = doc.GetElement(eleId);
                // When the picked element is itself an ElementType, its parameters are added here
                // and again by the loop below, because both read the same element; the grouping
                // that follows removes the repeats.
                if (doc.GetElement(eleId) as ElementType != null)
                {
                    foreach (Parameter para in (doc.GetElement(eleId) as ElementType).Parameters)
                    {
                        RefParameters.Add(para);
                    }

                }
                foreach (Autodesk.Revit.DB.Parameter param in ele.Parameters)
                {
                    RefParameters.Add(param);
                }

                // Groups by Definition.Name, keeps the first parameter of each group, then sorts
                // by name. So a name seen twice, such as "Mark" from both passes, yields one
                // entry, listed alphabetically.
                var RefParaList = (from p in RefParameters
                                   select p)
                           .GroupBy(n => n.Definition.Name)
                           .Select(g => g.FirstOrDefault())
                           .OrderBy(x => x.Definition.Name)
                           .ToList();
                foreach (var refParameter in RefParaList)
                {

                    ParameterModel RefParameterModel = new ParameterModel
                    {
                        ParamType = refParameter.Definition.Name
                    };

                    RefElemParameters.Add(RefParameterModel);
                }


            }
            // Set after every attempt, whether an element was picked or not.
            IsRefElement = true;
            // Both windows are still open as dialogs, so they are only made visible again here.
            settings.Visibility = Visibility.Visible;
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Copies the chosen name into the edited entry, which changes what the shared validation
        /// sees the next time the commands are queried. When nothing is selected, the entry is left
        /// unchanged.
        /// </summary>
        private void cbParams_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.LogDebug("EditParameterAlias.cbParams_SelectionChanged");
            if (SelRefElemParameter == null)
            {
                return;
            }
            ModifiedParameterAlias.Parameter = SelRefElemParameter.ParamType;
        }
    }
}
