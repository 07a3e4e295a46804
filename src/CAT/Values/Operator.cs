/*
 * Enumerates seven arithmetic operators, with divmod, floor division and exponent as separate
 * members.
 */
namespace EldeVia.CAT.Values
{
    public enum Operator
    {
        Add,
        Subtract,
        Multiply,
        Divide,
        Divmod,
        Floordiv,
        Exponent
    }
}
