/*
 * Holds the per-element values of a Revit element row as bindable properties: type and material
 * checks, key measure, quantity, unit, level, description and a linked Component. Every setter
 * first stores the value and then raises a change notice carrying the property name as a string,
 * so listeners see the new value on each assignment. The live Element is held by reference next to
 * the plain fields. Save, Create and Delete only log a debug line and return a fixed or current
 * value.
 */
using Autodesk.Revit.DB;
using ZENRERO.Revit.DataAccess;
using System.Linq;

namespace ZENRERO.Revit.Business
{
    public class ElementModel : ObjectBase
    {
        private Component _component;

        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                // The name is passed as literal text and does not follow a rename of the property,
                // so a renamed property keeps announcing the old name.
                RaisePropertyChanged("Id");
            }
        }

        public Element Elem
        {
            get { return _element; }
            set
            {
                _element = value;
                RaisePropertyChanged("Elem");
            }
        }
        public bool IsTypeChecked
        {
            get { return _isTypeChecked; }
            set
            {
                _isTypeChecked = value;
                RaisePropertyChanged("IsTypeChecked");
            }
        }
        public bool IsMaterialChecked
        {
            get { return _isMaterialChecked; }
            set
            {
                _isMaterialChecked = value;
                RaisePropertyChanged("IsMaterialChecked");
            }
        }
        public string KeyMeasureID
        {
            get { return _keymeasureID; }
            set
            {
                _keymeasureID = value;
                RaisePropertyChanged("KeyMeasureID");
            }
        }
        public string Quantity
        {
            get { return _quantity; }
            set
            {
                _quantity = value;
                RaisePropertyChanged("Quantity");
            }
        }
        public string Unit
        {
            get { return _unit; }
            set
            {
                _unit = value;
                RaisePropertyChanged("Unit");
            }
        }
        public Component Component
        {
            get { return _component; }
            set
            {
                _component = value;
                RaisePropertyChanged("Component");
            }
        }

        public string LevelParam
        {
            get { return _levelParam; }
            set
            {
                _levelParam = value;
                RaisePropertyChanged("LevelParam");
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                RaisePropertyChanged("Description");
            }
        }

        /// <summary>
        /// Stored as an int rather than a bool, and a new instance starts at 1.
        /// </summary>
        public int UseItemDescription
        {
            get { return _useItemDescription; }
            set
            {
                _useItemDescription = value;
                RaisePropertyChanged("UseItemDescription");
            }
        }
        /// <summary>
        /// Starts at -1, so Create returns -1 unless the Id property has been set first.
        /// </summary>
        private int _id = -1;
        private Element _element = null;// available at run-time, can not get from db
        private bool _isTypeChecked = false;
        private bool _isMaterialChecked = false;
        private string _keymeasureID = "";
        private string _quantity = "";
        private string _unit = "";
        private string _levelParam = "";
        private string _description = "";
        private int _useItemDescription = 1;

        #region Constructors

        public ElementModel()
        {

        }
        #endregion

        #region Property Event Handlers

        #endregion

        #region CRUD Methods

        /// <summary>
        /// Writes nothing; it logs the call and reports true whatever the state of the instance.
        /// </summary>
        public bool Save()
        {


            Logger.LogDebug("ElementModel.Save");

            return true;
        }

        /// <summary>
        /// Logs the call and hands back the current Id, which is -1 for a fresh instance, without
        /// inserting anything.
        /// </summary>
        public int Create()
        {
            Logger.LogDebug("ElementModel.Create");

            return _id;
        }
        /// <summary>
        /// Logs the call and reports true; no record or field is changed.
        /// </summary>
        public bool Delete()
        {
            Logger.LogDebug("ElementModel.Delete");

            return true;
        }

        #endregion
    }
}
