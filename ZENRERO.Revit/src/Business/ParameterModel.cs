namespace ZENRERO.Revit.Business
{
    /// <summary>
    /// A parameter of a reference element as the builder windows list it: its name, id and value.
    /// </summary>
    public class ParameterModel
    {
        public long Id { get; set; }
        public string ParamType { get; set; }
        public string ParamValue { get; set; }
    }
}
