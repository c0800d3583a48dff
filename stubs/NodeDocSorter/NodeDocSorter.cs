// Stand-in for the outside library NodeDocSorter: the order of the recognition tree's nodes.
// Nodes are ordered by their text, with runs of digits compared as numbers ("Лист 2" before
// "Лист 10").
using System;
using System.Collections;
using System.Windows.Forms;

namespace NodeDocSorter
{
    public class NodeDocSorter : IComparer
    {
        public int Compare(object _x, object _y)
        {
            string a = ((TreeNode)_x).Text ?? "", b = ((TreeNode)_y).Text ?? "";
            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
                {
                    int si = i, sj = j;
                    while (i < a.Length && char.IsDigit(a[i])) i++;
                    while (j < b.Length && char.IsDigit(b[j])) j++;
                    string na = a.Substring(si, i - si).TrimStart('0'), nb = b.Substring(sj, j - sj).TrimStart('0');
                    int c = na.Length != nb.Length ? na.Length.CompareTo(nb.Length) : string.CompareOrdinal(na, nb);
                    if (c != 0) return c;
                }
                else
                {
                    int c = string.Compare(a[i].ToString(), b[j].ToString(), StringComparison.CurrentCultureIgnoreCase);
                    if (c != 0) return c;
                    i++; j++;
                }
            }
            return (a.Length - i).CompareTo(b.Length - j);
        }
    }
}
