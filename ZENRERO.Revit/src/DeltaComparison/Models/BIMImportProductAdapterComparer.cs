/*
 * Orders product adapters with the MissingKeyMeasures classification ahead of all others. Within
 * each of those two groups, adapters are ordered by review status: RecheckRequired, then
 * NeedReviews, then Verified, with any other status last. If either side is null, the comparer
 * returns 0.
 */
using ZENRERO.Pipeline.SharedLib;
using ZENRERO.Revit.PipelineAPI.DataAccess;
using System.Collections.Generic;

namespace ZENRERO.Revit.DeltaComparison.Models
{
    public class BIMImportProductAdapterComparer : IComparer<IBIMImportProductAdapter>
    {
        public int Compare(IBIMImportProductAdapter? x, IBIMImportProductAdapter? y)
        {
            if (x == null || y == null)
                return 0;

            // The rank map is rebuilt on every comparison; a status missing from it ranks
            // int.MaxValue.
            var statusOrder = new Dictionary<ReviewStatus, int>
            {
                { ReviewStatus.RecheckRequired, 1 },
                { ReviewStatus.NeedReviews, 2 },
                { ReviewStatus.Verified, 3 },
            };

            bool xIsMissingKeyMeasures = x.Classification == ReportClassification.MissingKeyMeasures;
            bool yIsMissingKeyMeasures = y.Classification == ReportClassification.MissingKeyMeasures;

            if (xIsMissingKeyMeasures && yIsMissingKeyMeasures)
            {
                return CompareByStatus(x, y, statusOrder);
            }

            // Classification outranks status. For example, x as MissingKeyMeasures with Verified
            // against y as NotCategorized with RecheckRequired returns -1.
            if (xIsMissingKeyMeasures)
                return -1;
            if (yIsMissingKeyMeasures)
                return 1;

            return CompareByStatus(x, y, statusOrder);
        }

        private static int CompareByStatus(IBIMImportProductAdapter a, IBIMImportProductAdapter b, Dictionary<ReviewStatus, int> statusOrder)
        {
            // For example, RecheckRequired (1) against Verified (3) gives 1.CompareTo(3) = -1, so
            // the RecheckRequired item comes first.
            int aOrder = statusOrder.ContainsKey(a.Status) ? statusOrder[a.Status] : int.MaxValue;
            int bOrder = statusOrder.ContainsKey(b.Status) ? statusOrder[b.Status] : int.MaxValue;

            return aOrder.CompareTo(bOrder);
        }
    }
}
