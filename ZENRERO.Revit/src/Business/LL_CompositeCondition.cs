/*
 * A singly linked list node tying a composite value to a Condition; a new node has no successor,
 * so it ends a list until link is set.
 */
using System.Runtime.InteropServices;

namespace ZENRERO.Revit.Business
{
    [ComVisible(false)]
    public class LL_CompositeCondition
    {
        public long composite_value = -1;           //  encoded prime value of each category
        public Condition condition = null;
        public LL_CompositeCondition link = null;

        public LL_CompositeCondition(long composite_value, Condition condition)
        {
            this.composite_value = composite_value;
            this.condition = condition;
            this.link = null;
        }
    }
}
