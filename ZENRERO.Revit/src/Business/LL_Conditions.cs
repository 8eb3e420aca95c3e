/*
 * A singly linked list node holding one Condition; link starts null, so a new node ends a list.
 */
using System.Runtime.InteropServices;

namespace ZENRERO.Revit.Business
{
    [ComVisible(false)]
    public class LL_Conditions
    {
        public Condition condition;
        public LL_Conditions link;

        public LL_Conditions(Condition condition)
        {
            this.condition = condition;
            this.link = null;
        }
    }
}
