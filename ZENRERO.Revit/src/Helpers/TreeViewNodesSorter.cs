/*
 * Orders TreeView nodes by their Text, either ascending or reversed.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZENRERO.Revit.Helpers
{
    internal class TreeViewNodesSorter : IComparer
    {
        internal bool Ascending { get; set; }
        /// <summary>
        /// Ascending defaults to false, so a new sorter sorts descending until Ascending is set.
        /// </summary>
        internal bool Descending { get { return !Ascending; } set { Ascending = !value; } }

        [ComVisible(false)]
        public int Compare(object x, object y)
        {
            TreeNode tx = x as TreeNode;
            TreeNode ty = y as TreeNode;
            // Both arguments must be TreeNodes, otherwise the as-cast yields null and reading Text
            // throws. With "apple" and "banana" the result is negative, and Descending flips it so
            // "banana" comes first.
            int result = String.Compare(tx.Text, ty.Text);
            return Ascending ? result : result * -1;
        }
    }
}
