/*
 * Manages the connection to the Pipeline service and the link between the open Revit document and
 * one Pipeline asset. On construction it reads the stored site path, user, password and port from
 * application settings, asks the Pipeline API for an authentication result, and loads any asset
 * details saved on the project information element. The save button writes the settings back and
 * reports the authentication outcome. The link button opens an asset picker and stores the chosen
 * house or job on the project information element inside a transaction, while OK and Cancel only
 * set the dialog result.
 */
#region

using System;
using System.Windows;
using System.Windows.Input;
using ZENRERO.Revit.PipelineAPI;
using ZENRERO.Revit.Views.Helpers;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

#endregion

namespace ZENRERO.Revit.Views
{
    public partial class PipelineConnect
    {
        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register(nameof(ErrorMessage), typeof(string), typeof(PipelineConnect));

        public static readonly DependencyProperty PipelineSitePathProperty =
            DependencyProperty.Register("PipelinePath", typeof(string), typeof(PipelineConnect));

        public static readonly DependencyProperty PipelineUserProperty =
            DependencyProperty.Register("PipelineUser", typeof(string), typeof(PipelineConnect));

        public static readonly DependencyProperty PipelinePortProperty =
            DependencyProperty.Register("PipelinePort", typeof(string), typeof(PipelineConnect));

        public static readonly DependencyProperty IsHouseTypeProperty =
            DependencyProperty.Register("IsHouseType", typeof(bool), typeof(PipelineConnect));

        public static readonly DependencyProperty IsJobTypeProperty =
            DependencyProperty.Register("IsJobType", typeof(bool), typeof(PipelineConnect));

        public static readonly DependencyProperty PipelineAssetIDProperty =
            DependencyProperty.Register("PipelineAssetID", typeof(int), typeof(PipelineConnect));

        public static readonly DependencyProperty PipelineAssetCodeProperty =
            DependencyProperty.Register("PipelineAssetCode", typeof(string), typeof(PipelineConnect));

        public static readonly DependencyProperty PipelineAssetNameProperty =
            DependencyProperty.Register("PipelineAssetName", typeof(string), typeof(PipelineConnect));

        public static readonly DependencyProperty PipelineAssetTypeProperty =
            DependencyProperty.Register("PipelineAssetType", typeof(string), typeof(PipelineConnect));

        public static readonly DependencyProperty PipelineAuthenticationProperty =
            DependencyProperty.Register("PipelineAuthentication", typeof(string), typeof(PipelineConnect));

        /// <summary>
        /// Document that RefreshAll and the link button read and write; the constructor sets it
        /// before RefreshAll runs.
        /// </summary>
        public Document doc;

        public string ErrorMessage
        {
            get => (string)GetValue(ErrorMessageProperty);
            set => SetValue(ErrorMessageProperty, value);
        }

        public string PipelineSitePath
        {
            get => (string)GetValue(PipelineSitePathProperty);
            set => SetValue(PipelineSitePathProperty, value);
        }

        public string PipelineUser
        {
            get => (string)GetValue(PipelineUserProperty);
            set => SetValue(PipelineUserProperty, value);
        }

        public string PipelinePort
        {
            get => (string)GetValue(PipelinePortProperty);
            set => SetValue(PipelinePortProperty, value);
        }

        /// <summary>
        /// IsHouseType and IsJobType are set as opposites whenever an asset type is known, and both
        /// are false when none could be read.
        /// </summary>
        public bool IsHouseType
        {
            get => (bool)GetValue(IsHouseTypeProperty);
            set => SetValue(IsHouseTypeProperty, value);
        }

        public bool IsJobType
        {
            get => (bool)GetValue(IsJobTypeProperty);
            set => SetValue(IsJobTypeProperty, value);
        }

        public int PipelineAssetID
        {
            get => (int)GetValue(PipelineAssetIDProperty);
            set => SetValue(PipelineAssetIDProperty, value);
        }

        public string PipelineAssetCode
        {
            get => (string)GetValue(PipelineAssetCodeProperty);
            set => SetValue(PipelineAssetCodeProperty, value);
        }

        public string PipelineAssetName
        {
            get => (string)GetValue(PipelineAssetNameProperty);
            set => SetValue(PipelineAssetNameProperty, value);
        }

        public string PipelineAssetType
        {
            get => (string)GetValue(PipelineAssetTypeProperty);
            set => SetValue(PipelineAssetTypeProperty, value);
        }

        public string PipelineAuthentication
        {
            get => (string)GetValue(PipelineAuthenticationProperty);
            set => SetValue(PipelineAuthenticationProperty, value);
        }

        #region OK/Cancel Command Buttons

        #region OK Command

        /// <summary>
        /// Each access to OkCommand builds a new RelayCommand; OK is always enabled.
        /// </summary>
        public ICommand OkCommand => new RelayCommand(OkCommand_Execute, OkCommand_CanExecute);

        private bool OkCommand_CanExecute(object obj)
        {
            return true;
        }

        private void OkCommand_Execute(object? obj)
        {
            DialogResult = true;
        }

        #endregion OK Command

        #region Cancel Command

        public ICommand CancelCommand => new RelayCommand(CancelCommand_Execute, CancelCommand_CanExecute);

        private bool CancelCommand_CanExecute(object obj)
        {
            return true;
        }

        private void CancelCommand_Execute(object? obj)
        {
            DialogResult = false;
        }

        #endregion Cancel Command

        #endregion OK/Cancel Command Buttons

        /// <summary>
        /// Fills the window from the stored settings and the project's saved asset data. The
        /// password is written straight into the PasswordBox because its Password property cannot
        /// be data-bound. Authentication runs here, so opening the window already makes a call to
        /// the Pipeline API.
        /// </summary>
        private void RefreshAll()
        {
            Logger.LogDebug("PipelineConnect.RefreshAll");

            PipelineSitePath = Properties.Settings.Default.PipelineSitePath;
            PipelineUser = Properties.Settings.Default.PipelineUser;
            PipelinePWBox.Password = Properties.Settings.Default.PipelinePass;
            PipelinePort = Properties.Settings.Default.PipelinePort;
            PipelineAuthentication = PipelineAPI.Pipeline.AuthenticatePipeline();

            // Takes the first project information element; a Revit project has a single one. It is
            // fetched outside the try, so only failures in reading the entity fall back to the
            // defaults below.
            var fec1 = new FilteredElementCollector(doc);
            fec1.OfCategory(BuiltInCategory.OST_ProjectInformation);
            var _pi = fec1.ToList()[0];
            try
            {
                // Any stored asset type other than "House" is treated as a job, for example "Job"
                // or an empty string.
                var ent = _pi.GetEntity(MySchemas.PipelineAssetSchema());
                PipelineAssetType = ent.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetType"));
                if (PipelineAssetType == "House")
                {
                    IsHouseType = true;
                    IsJobType = false;
                }
                else
                {
                    IsHouseType = false;
                    IsJobType = true;
                }
                PipelineAssetID = ent.Get<int>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetID"));
                PipelineAssetName = ent.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetName"));
                PipelineAssetCode = ent.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetCode"));
            }
            catch (Exception ex)
            {
                IsHouseType = false;
                IsJobType = false;
                PipelineAssetType = "";
                PipelineAssetID = 0;
                PipelineAssetName = "Not Set";
                PipelineAssetCode = "Not Set";
                Logger.LogWarning(ex);
            }

        }

        /// <summary>
        /// Stores the edited values, including the password from the PasswordBox, and saves the
        /// settings before authenticating again. The result string chooses the message:
        /// "successful" reports a connection, "InvalidUser" a credential problem, and any other
        /// value is reported as an unreachable site.
        /// </summary>
        private void BtnSavePipelineSite_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("PipelineConnect.BtnSavePipelineSite_Click");

            Properties.Settings.Default.PipelineSitePath = PipelineSitePath;
            Properties.Settings.Default.PipelineUser = PipelineUser;
            Properties.Settings.Default.PipelinePass = PipelinePWBox.Password;
            Properties.Settings.Default.PipelinePort = PipelinePort;
            Properties.Settings.Default.Save();
            PipelineAuthentication = PipelineAPI.Pipeline.AuthenticatePipeline();

            if (PipelineAuthentication == "successful")
            {
                MessageBox.Show("Able to connect to Pipeline.", "Attention");
            }
            else if (PipelineAuthentication == "InvalidUser")
            {
                MessageBox.Show("Invalid User. Please check Pipeline credentials.", "Attention");
            }
            else
            {
                MessageBox.Show("Unable to reach Pipeline site. Please check Pipeline api site path.", "Attention");
            }

        }

        /// <summary>
        /// The picker is opened with the current document. On a true result the asset fields come
        /// from the selected house when its type is "House" and from the selected job otherwise,
        /// and for a job the name is taken from its house.
        /// </summary>
        private void BtnLinkPipelineAsset_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("PipelineConnect.BtnLinkPipelineAsset_Click");

            var fd = new LinkPipelineAsset(doc, false);
            if (fd.ShowDialog() == true)
            {
                var assetType = "";
                if(fd.PipelineAssetType == "House") 
                {
                    IsHouseType = true;
                    IsJobType = false;
                    assetType = "House";
                    PipelineAssetID = fd.SelPipelineHouse.HouseId;
                    PipelineAssetCode = fd.SelPipelineHouse.PipelineHouse.PlanNo;
                    PipelineAssetName = fd.SelPipelineHouse.Name;
                }
                else
                {
                    IsHouseType = false;
                    IsJobType = true;
                    assetType = "Job";
                    PipelineAssetID = fd.SelPipelineJob.Id;
                    PipelineAssetCode = fd.SelPipelineJob.Number;
                    PipelineAssetName = fd.SelPipelineJob.House.Name;
                }

                // The entity is filled under the same four field names that RefreshAll reads, so a
                // later RefreshAll finds what was written here. PipelineAssetType is updated once
                // the type is known.
                var ent = new Entity(MySchemas.PipelineAssetSchema());
                ent.Set<string>("PipelineAssetType", assetType);
                ent.Set<int>("PipelineAssetID", PipelineAssetID);
                ent.Set<string>("PipelineAssetCode", PipelineAssetCode);
                ent.Set<string>("PipelineAssetName", PipelineAssetName);
                PipelineAssetType = assetType;

                var fec1 = new FilteredElementCollector(doc);
                fec1.OfCategory(BuiltInCategory.OST_ProjectInformation);
                var _pi = fec1.ToList()[0];

                // Revit only allows SetEntity inside an open transaction. The change is committed
                // to the document, but the project file still has to be saved, hence the message.
                using (var t = new Transaction(doc, "Link Pipeline Asset"))
                {
                    t.Start();
                    _pi.SetEntity(ent);
                    t.Commit();

                    MessageBox.Show("Pipeline asset linked to project. Please save the project.", "Attention");
                }
            }
        }

        /// <summary>
        /// doc must be assigned before RefreshAll, which queries it; DataContext is set after the
        /// properties are loaded.
        /// </summary>
        public PipelineConnect(Document _doc)
        {
            InitializeComponent();
            doc = _doc;
            RefreshAll();

            DataContext = this;
        }

    }
}
