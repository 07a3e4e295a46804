using EldeVia.CAT;
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT
{
	/// <summary>
	/// Modifies the Text controls on this game object by replacing any instance of the old value with the new value.
	/// </summary>
	/// <seealso cref="EldeVia.CAT.ModifyDataBindText" />
	public class ReplaceCharsDataBindText : ModifyDataBindText
	{
		/// <summary>
		/// The list to use.
		/// </summary>
		public List<ReplaceOptions> replaceOptions;

		/// <summary>
		/// Modifies the text. 
		/// </summary>
		/// <returns>The text.</returns>
		/// <param name="context">The context to use.</param>
		/// <param name="text">The current text.</param>
		protected override string ModifyText(CATContext context, string text)
		{
			// Replacements run in list order, and each works on the output of the one before, so
			// an earlier new value can be matched by a later old value.
			foreach(ReplaceOptions replaceOption in this.replaceOptions)
			{
				// string.Replace throws when the old value is null or empty.
				text = text.Replace(replaceOption.oldValue.GetValue(context),replaceOption.newValue.GetValue(context));
			}
			return text;
		}

	}
}
