/*
 * Paging style: none, paginated, or infinite scroll; None is the zero default.
 */
namespace EldeVia.RPG.Interactions
{
    public enum PageMode { None, Paginated, InfiniteScroll }
}
