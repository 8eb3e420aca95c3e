using System.Runtime.InteropServices;

namespace ZENRERO.Revit.Business
{
    /// <summary>
    /// Node of a parameter's list of allowed (operator, value) pairs; each pair has its own prime.
    /// </summary>
    [ComVisible(false)]
    public class LL_PrimeOperatorValues
    {
        public int Prime = -1;
        /// <summary>
        /// Comparison operator with its spaces, e.g. " = ", " != ", " &lt; ".
        /// </summary>
        public string Operator = "";
        public string Value = "";
        public LL_PrimeOperatorValues link = null;

        public LL_PrimeOperatorValues(int prime, string op, string value)
        {
            this.Prime = prime;
            this.Operator = op;
            this.Value = value;
            this.link = null;
        }
    }
}
