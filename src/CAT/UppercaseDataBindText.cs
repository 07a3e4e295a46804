using EldeVia.CAT;

namespace EldeVia.CAT
{
    /// <summary>
    /// Modifies the Text controls on this game object to upper case.
    /// </summary>
    /// <seealso cref="EldeVia.CAT.ModifyDataBindText" />
    public class UppercaseDataBindText : ModifyDataBindText
    {
        /// <summary>
        /// Modifies the text. 
        /// </summary>
        /// <returns>The text.</returns>
        /// <param name="context">The context to use.</param>
        /// <param name="text">The current text.</param>
        protected override string ModifyText(CATContext context, string text)
        {
            // ToUpper uses the current culture, so the result can differ by locale.
            return text.ToUpper();
        }
    }
}
