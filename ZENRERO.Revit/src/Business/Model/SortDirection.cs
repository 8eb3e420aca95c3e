namespace ZENRERO.Revit.Business.Model
{
    /// <summary>
    /// Sort order chosen from a column header menu.
    /// </summary>
    public enum SortDirection
    {
        Ascending,
        Descending
    }
}
