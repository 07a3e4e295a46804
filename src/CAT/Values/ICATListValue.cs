/*
 * Untyped list-value contract: a sort that takes a direction and an optional field name and
 * returns an object, and a call that creates a new IList.
 */
using System.Collections;
using System.Collections.Generic;

namespace EldeVia.CAT.Values
{
    public interface ICATListValue
    {
        object GenericSort(CATContext context, SortDirection direction, string sortField = "");
        IList CreateNewList();
    }
}
