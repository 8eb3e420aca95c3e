/*
 * A singly linked list node pairing a parameter name with the LL_PrimeOperatorValues object passed
 * in as its valid-value head; link starts null, so the node ends a list until it is chained.
 */
using Autodesk.Revit.DB;
using System.Runtime.InteropServices;

namespace ZENRERO.Revit.Business
{
    [ComVisible(false)]
    public class LL_Parameters
    {
        public string ParameterName = "";


        // Valid Values Container these are prime values.
        public LL_PrimeOperatorValues ValidValueHead = null;
        public LL_Parameters link = null;

        public LL_Parameters(string ParameterName, LL_PrimeOperatorValues ValidValueHead)
        {
            this.ParameterName = ParameterName;
            this.ValidValueHead = ValidValueHead;
            this.link = null;
        }
    }
}
