/*
 * Holds one condition tag's Id, Tag text and Format plus a list of ConditionTagParam entries,
 * created empty, from a DataRow with ConditionTags_ columns, or as a copy of another tag. Each
 * setter stores its field and calls RaisePropertyChanged. Save, Create and Delete hand the Id, Tag
 * and Format to ConditionTagsManager, and Create keeps the returned key as the Id.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using ZENRERO.Revit.DataAccess;

namespace ZENRERO.Revit.Business
{
    /// <summary>
    /// Tag definition with an ordered list of parameters. Save, Create and Delete touch only the
    /// tag row, never Params.
    /// </summary>
    public class ConditionTag : ObjectBase
    {
        /// <summary>
        /// Stays -1 until Create stores the manager's result. Save and Delete send this value as
        /// the key, so on a tag never created they pass -1.
        /// </summary>
        private int _id = -1;
        private string _tag = "";
        private string _format = "";
        private ObservableCollection<ConditionTagParam> _params = new ObservableCollection<ConditionTagParam>();

        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        public string Tag
        {
            get
            {
                return _tag;
            }
            set
            {
                _tag = value;
                RaisePropertyChanged("Tag");
            }
        }

        public string Format
        {
            get
            {
                return _format;
            }
            set
            {
                _format = value;
                RaisePropertyChanged("Format");
            }
        }

        public ObservableCollection<ConditionTagParam> Params
        {
            get
            {
                return _params;
            }
            set
            {
                _params = value;
                RaisePropertyChanged("Params");
            }
        }

        public ConditionTag()
        {
        }

        public ConditionTag(ConditionTag ct)
        {
            _setData(ct);
        }

        public ConditionTag(DataRow dr)
        {
            _setData(dr);
        }

        public bool Save()
        {
            Logger.LogDebug("ConditionTag.Save", null);
            // Returns true only for a positive count, so an update that matches no row reports
            // false.
            if (ConditionTagsManager.UpdateTag(_id, _tag, _format) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public int Create()
        {
            Logger.LogDebug("ConditionTag.Create", null);
            _id = ConditionTagsManager.InsertTag(_tag, _format);
            return _id;
        }

        public bool Delete()
        {
            Logger.LogDebug("ConditionTag.Delete", null);
            if (ConditionTagsManager.DeleteTag(_id) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void _setData(DataRow dr)
        {
            Logger.LogDebug("ConditionTag._setData", null);
            // A DBNull Id makes Convert.ToInt32 throw, while a DBNull Tag or Format becomes ""
            // through Convert.ToString.
            _id = Convert.ToInt32(dr["ConditionTags_Id"]);
            _tag = Convert.ToString(dr["ConditionTags_Tag"]);
            _format = Convert.ToString(dr["ConditionTags_Format"]);
            // Params are not loaded from the database here; the list starts empty and must be
            // filled separately.
            _params = new ObservableCollection<ConditionTagParam>();
        }

        private void _setData(ConditionTag ct)
        {
            Logger.LogDebug("ConditionTag._setData", null);
            // The copy keeps the source's Id, so Save or Delete on either tag acts on the same
            // row.
            _id = ct.Id;
            _tag = ct.Tag;
            _format = ct.Format;
            // Copies the list but not its items, so parameter edits on either tag show up in both.
            _params = new ObservableCollection<ConditionTagParam>(ct.Params);
        }
    }
}
