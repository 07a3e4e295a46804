/*
 * Declares the sort direction enum and the typed list value. The typed list value joins value
 * access for List<T>, the untyped list contract and ranged reads, and adds a typed sort and a
 * sorted range read.
 */
using System.Collections.Generic;

namespace EldeVia.CAT.Values
{
    /// <summary>
    /// ascending is the zero member, so a default SortDirection reads as ascending.
    /// </summary>
    public enum SortDirection
    {
        ascending,
        descending
    }

    public interface ICATListValue<T> : ICATValue<List<T>>, ICATListValue, ICATListDatasource<T>
    {
        List<T> Sort(CATContext context, SortDirection direction, string sortField = "");
        /// <summary>
        /// Unlike Sort, this takes the sort field as an UntypedValue rather than a string, and it
        /// combines the range arguments with the sort arguments.
        /// </summary>
        List<T> GetSortedRange(CATContext context, int index, int count, SortDirection sortDirection, UntypedValue sortField);
    }
}
