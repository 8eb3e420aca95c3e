/*
 * Sorts WPF CollectionViewGroup objects, whose Name holds a ReportClassification, into a fixed
 * display order. Each group ranks by the position of its classification's description in a list,
 * and positions are compared as integers.
 */
using ZENRERO.Revit.Helpers;
using ZENRERO.Revit.PipelineAPI.DataAccess;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Data;

namespace ZENRERO.Revit.DeltaComparison.Models
{
    public class ClassificationGroupComparer : IComparer
    {
        public int Compare(object? x, object? y)
        {
            List<string> classificationOrder = new List<string>
            {
               ReportClassification.NewKeyMeasures.GetDescription(),
                ReportClassification.ChangedOriginallyMarkedAsRecheckedRequired.GetDescription(),
                ReportClassification.ChangedComparedToOriginalReport.GetDescription(),
                ReportClassification.UnchangedOriginallyMarkedAsRecheckedRequired.GetDescription(),
                ReportClassification.UnchangedComparedToOriginalReport.GetDescription(),
                ReportClassification.NotCategorized.GetDescription()
            };
            // Any argument that is not a CollectionViewGroup becomes null here, and the next line
            // then throws NullReferenceException. A group Name that is not a ReportClassification
            // throws InvalidCastException.
            CollectionViewGroup xgroup = x as CollectionViewGroup;
            CollectionViewGroup ygroup = y as CollectionViewGroup;
            // A classification whose description is not in the list gets -1 and sorts before every
            // listed one. For example, NewKeyMeasures (0) against NotCategorized (5) returns -1.
            int xIndex = classificationOrder.IndexOf(((ReportClassification)xgroup.Name).GetDescription());
            int yIndex = classificationOrder.IndexOf(((ReportClassification)ygroup.Name).GetDescription());
            return xIndex.CompareTo(yIndex);
        }
    }
}
