using UnityEngine;


namespace EldeVia.CAT
{
	/// <summary>
	/// Base for color modifying components.
	/// </summary>
	[RequireComponent(typeof(DataBindBase))]
	public abstract class ModifyDataBindColor : CATComponent
	{
		/// <summary>
		/// Modifies the color.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="currentColor">The current color.</param>
		public abstract Color ModifyColor(CATContext context, Color currentColor);

		/// <summary>
		/// Modifies the color and allows for callbacks to handle changed colors.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="currentColor">The current color.</param>
		/// <param name="callback">Callback to use when data changes.</param>
		public abstract Color ModifyColor(CATContext context, Color currentColor, System.Action<CATEvent> callback);
	}
}
