// Stand-in for LotSpec.Common.LotSpecDefaults (the two values the add-in passes to LotSpecXmlService).
namespace LotSpec.Common
{
    public static class LotSpecDefaults
    {
        public const double CenterLabelMaxObjectExtents = 10.0;

        public const double GroupLabelsMaxObjectDistance = 5.0;
    }
}
