using EldeVia.CAT;

namespace EldeVia.CAT
{
    /// <summary>
    /// Modifies the Text controls on this game object to lower case.
    /// </summary>
    /// <seealso cref="EldeVia.CAT.ModifyDataBindText" />
    public class LowercaseDataBindText : ModifyDataBindText
    {
        /// <summary>
        /// Modifies the text. 
        /// </summary>
        /// <returns>The text.</returns>
        /// <param name="context">The context to use.</param>
        /// <param name="text">The current text.</param>
        protected override string ModifyText(CATContext context, string text)
        {
            // ToLower uses the current culture, so the result can differ by locale, for example
            // for the Turkish letter I.
            return text.ToLower();
        }
    }
}
