/*
 * Typed counterpart of ICATValue that reads and writes T under a CATContext.
 */
namespace EldeVia.CAT.Values
{
    public interface ICATValue<T> : ICATValue
    {
        T GetValue(CATContext context);
        void SetValue(CATContext context, T val);
    }
}
