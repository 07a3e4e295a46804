/*
 * Adds a typed GetRange to the list datasource, which returns a List<T> window chosen by start
 * index and count.
 */
using System.Collections.Generic;

namespace EldeVia.CAT.Values
{
    public interface ICATListDatasource<T> : ICATListDatasource
    {
        List<T> GetRange(CATContext context, int index, int count);
    }
}
