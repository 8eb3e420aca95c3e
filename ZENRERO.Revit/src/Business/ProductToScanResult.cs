namespace ZENRERO.Revit.Business
{
    /// <summary>
    /// Holds ScanResult, the source of a scanned value (Product.Source).
    /// </summary>
    public static class ProductToScanResult
    {
        public enum ScanResult
        {
            unspecified,
            direct,
            material,
            error
        }
    }
}
