/*
 * Turns an Excel range value that is one row or one column into a list of doubles, and compares
 * the lengths of two such lists.
 */
#region

using Conditions;
using System.Collections.Generic;
using System.Linq;


#endregion

namespace Mimebex.PO.Addin.Functions.Helpers
{
    public static class ValidationHelper
    {
        public static List<double> ExcelObjectToList(object rangeValues)
        {
            Condition.Requires(rangeValues, nameof(rangeValues))
                .IsOfType(typeof(object[,]));

            var array = (object[,])rangeValues;

            var row = array.GetLength(0);
            var col = array.GetLength(1);

            // Only a 1×N or N×1 range passes; a 3×2 range fails this check.
            Condition.Requires(row == 1 || col == 1).IsTrue();
            // Cast unboxes each element, so every cell must already hold a double.
            return array.Cast<double>().ToList();
        }


        public static bool IsListCountTheSame(IList<double> list1, IList<double> list2)
        {
            return list1.Count == list2.Count;
        }
    }
}
