using System.Collections.Generic;

namespace ZENRERO.Revit.Business
{
    /// <summary>
    /// The products collected by one scan.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Products : List<Product>
    {
    }
}
