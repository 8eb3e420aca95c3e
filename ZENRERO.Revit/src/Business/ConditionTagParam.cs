/*
 * Represents one ordered parameter of a condition tag, linked by ConditionTagId, with Order giving
 * its position, and persists all four values through ConditionTagParamsManager. The copy and
 * DataRow constructors both go through private _setData overloads that write the fields directly.
 * Create inserts the row and keeps the returned id; Save then updates the row and Delete removes
 * it by that id.
 */
using System;
using System.Data;
using ZENRERO.Revit.DataAccess;

namespace ZENRERO.Revit.Business
{
    public class ConditionTagParam : ObjectBase
    {
        /// <summary>
        /// -1 for the id, tag id and order marks values not yet set by a row, a copy or Create.
        /// </summary>
        private int _id = -1;
        private int _conditiontagid = -1;
        private string _param = "";
        private int _order = -1;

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

        public int ConditionTagId
        {
            get
            {
                return _conditiontagid;
            }
            set
            {
                _conditiontagid = value;
                RaisePropertyChanged("ConditionTagId");
            }
        }

        public string Param
        {
            get
            {
                return _param;
            }
            set
            {
                _param = value;
                RaisePropertyChanged("Param");
            }
        }

        public int Order
        {
            get
            {
                return _order;
            }
            set
            {
                _order = value;
                RaisePropertyChanged("Order");
            }
        }

        public ConditionTagParam()
        {

        }

        public ConditionTagParam(ConditionTagParam ctp)
        {
            _setData(ctp);
        }

        /// <summary>
        /// Needs the columns ConditionTagParams_Id, ConditionTags_Id, ConditionTagParams_Param and
        /// ConditionTagParams_Order; a DBNull in any integer column makes Convert.ToInt32 throw.
        /// </summary>
        public ConditionTagParam(DataRow dr)
        {
            _setData(dr);
        }

        /// <summary>
        /// Passes all four current values, so the tag link and order are rewritten along with the
        /// text; returns true only on a positive count.
        /// </summary>
        public bool Save()
        {
            Logger.LogDebug("ConditionTagParam.Save", null);
            if (ConditionTagParamsManager.UpdateTagParam(_id, _conditiontagid, _param, _order) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Inserts using the current tag id, text and order, then stores the id the manager returns
        /// without calling RaisePropertyChanged.
        /// </summary>
        public int Create()
        {
            Logger.LogDebug("ConditionTagParam.Create", null);
            _id = ConditionTagParamsManager.InsertTagParam(_conditiontagid, _param, _order);
            return _id;
        }

        public bool Delete()
        {
            Logger.LogDebug("ConditionTagParam.Delete", null);
            if (ConditionTagParamsManager.DeleteTagParam(_id) > 0)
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
            Logger.LogDebug("ConditionTagParam._setData", null);
            _id = Convert.ToInt32(dr["ConditionTagParams_Id"]);
            _conditiontagid = Convert.ToInt32(dr["ConditionTags_Id"]);
            _param = Convert.ToString(dr["ConditionTagParams_Param"]);
            _order = Convert.ToInt32(dr["ConditionTagParams_Order"]);            
        }

        /// <summary>
        /// Copies every field, Id included, so saving or deleting the copy targets the same row as
        /// the source.
        /// </summary>
        private void _setData(ConditionTagParam ctp)
        {
            Logger.LogDebug("ConditionTagParam._setData", null);
            _id = ctp.Id;
            _conditiontagid = ctp.ConditionTagId;
            _param = ctp.Param;
            _order = ctp.Order;
        }
    }
}
