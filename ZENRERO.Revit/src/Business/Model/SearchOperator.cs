namespace ZENRERO.Revit.Business.Model
{
    /// <summary>
    /// How a product search compares the field with the search text. The numbers are what the
    /// search reads back from EnumModel.Value.
    /// </summary>
    public enum SearchOperator
    {
        Contains = 1,
        DoesNotContain = 2,
        EqualTo = 3,
        NotEqualTo = 4
    }
}
