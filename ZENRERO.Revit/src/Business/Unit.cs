using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace ZENRERO.Revit.Business
{
    /// <summary>
    /// A unit of measure as the Settings window shows it. Units are not in the database: they are
    /// the "unit" items (format, value) of units.xml beside the add-in assembly, read and written
    /// through Unitcollection. Name is the item's value.
    /// </summary>
    public class Unit : ObjectBase
    {
        /// <summary>
        /// "imperial" or "metric".
        /// </summary>
        public string Format
        {
            get { return _format; }
            set
            {
                _format = value;
                RaisePropertyChanged("Format");
            }
        }
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        [JsonProperty(Required = Required.Always)]
        private string _format = "";
        [JsonProperty(Required = Required.Always)]
        private string _name = "";

        /// <summary>
        /// The same file the Settings and EditUnit windows read.
        /// </summary>
        internal static string xmlpath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "units.xml");

        #region Constructors
        public Unit()
        {
        }

        #endregion

        #region CRUD Methods

        /// <summary>
        /// Appends the unit to units.xml; the file is created when it does not exist. Duplicates
        /// are not checked here.
        /// </summary>
        public bool Create(Unit unit)
        {
            Logger.LogDebug("Unit.Create");
            try
            {
                Unitcollection unitcol = _load();
                unitcol.units.Add(new ZENRERO.Revit.Unit() { Format = unit.Format, Value = unit.Name });
                _write(unitcol);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return false;
            }
        }

        /// <summary>
        /// Replaces the first stored unit with oldUnit's format and name by newUnit's.
        /// </summary>
        /// <returns>False when no stored unit matches oldUnit</returns>
        public bool Save(Unit newUnit, Unit oldUnit)
        {
            Logger.LogDebug("Unit.Save");
            try
            {
                Unitcollection unitcol = _load();
                ZENRERO.Revit.Unit stored = unitcol.units.Find(u => u.Format == oldUnit.Format && u.Value == oldUnit.Name);
                if (stored == null)
                {
                    return false;
                }
                stored.Format = newUnit.Format;
                stored.Value = newUnit.Name;
                _write(unitcol);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return false;
            }
        }

        /// <summary>
        /// Removes the first stored unit with the unit's format and name.
        /// </summary>
        /// <returns>False when no stored unit matches</returns>
        public bool Delete(Unit unit)
        {
            Logger.LogDebug("Unit.Delete");
            try
            {
                Unitcollection unitcol = _load();
                int index = unitcol.units.FindIndex(u => u.Format == unit.Format && u.Value == unit.Name);
                if (index < 0)
                {
                    return false;
                }
                unitcol.units.RemoveAt(index);
                _write(unitcol);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return false;
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// A missing file reads as an empty collection.
        /// </summary>
        private static Unitcollection _load()
        {
            if (!File.Exists(xmlpath))
            {
                return new Unitcollection();
            }
            XmlSerializer formatter = new XmlSerializer(typeof(Unitcollection));
            using (FileStream fs = new FileStream(xmlpath, FileMode.Open, FileAccess.Read))
            {
                return (Unitcollection)formatter.Deserialize(fs);
            }
        }

        private static void _write(Unitcollection unitcol)
        {
            XmlSerializer formatter = new XmlSerializer(typeof(Unitcollection));
            using (FileStream fs = new FileStream(xmlpath, FileMode.Create, FileAccess.Write))
            {
                formatter.Serialize(fs, unitcol);
            }
        }

        #endregion
    }
}
