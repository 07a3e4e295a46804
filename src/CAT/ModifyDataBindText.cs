using EldeVia.CAT;
using UnityEngine;


namespace EldeVia.CAT
{
    /// <summary>
    /// TEXT modifier base class.
    /// </summary>
    [RequireComponent(typeof(DataBindBase))]
	public abstract class ModifyDataBindText : CATComponent
	{
        /// <summary>
        /// The callback.
        /// </summary>
        protected System.Action callback;

        /// <summary>
        /// The instance Change Prefix flag.
        /// </summary>
        public bool changePrefix = true;
        /// <summary>
        /// The instance change body flag
        /// </summary>
        public bool changeBody = true;
        /// <summary>
        /// The instance change postfix flag.
        /// </summary>
        public bool changePostfix = true;

        /// <summary>
        /// Sets the callback.
        /// </summary>
        /// <param name="cb">The callback.</param>
        public void RegisterCallback(System.Action cb)
        {
            // Only one callback is kept; a later call replaces the earlier one.
            callback = cb;
        }

        /// <summary>
        /// Core method for modifying text.  Needs to be overidden.
        /// </summary>
        /// <returns>The text.</returns>
        /// <param name="context">The context to use.</param>
        /// <param name="text">The current text.</param>
        protected abstract string ModifyText(CATContext context, string text);

		/// <summary>
		/// Modifies the prefix. If changePrefix is set to FALSE than it just passes through.
		/// </summary>
		/// <returns>The prefix.</returns>
        /// <param name="context">The context to use.</param>
		/// <param name="prefix">Prefix.</param>
        public string ModifyPrefix(CATContext context, string prefix)
		{
			// Each part has its own flag, so a modifier can skip the prefix and postfix and change
			// only the body.
			if(!this.changePrefix)
			{
				return prefix;
			}
            return ModifyText(context, prefix);
		}

		/// <summary>
		/// Modifies the body. If changeBody is set to FALSE than it just passes through.
		/// </summary>
		/// <returns>The body.</returns>
		/// <param name="context">The context to use.</param>
		/// <param name="body">The body.</param>
		public string ModifyBody(CATContext context, string body)
		{
			if(!this.changeBody)
			{
				return body;
			}
			return ModifyText(context, body);
		}

		/// <summary>
		/// Modifies the postfix. If changePostfix is set to FALSE than it just passes through.
		/// </summary>
		/// <returns>The postfix.</returns>
		/// <param name="context">The context to use.</param>
		/// <param name="postfix">The text element to modify.</param>
		public string ModifyPostfix(CATContext context, string postfix)
		{
			if(!this.changePostfix)
			{
				return postfix;
			}
			return ModifyText(context, postfix);
		}

        /// <summary>
        /// Modifies the full text. 
        /// </summary>
        /// <param name="context">The context to use.</param>
        /// <param name="text">The text to modify.</param>
        /// <returns></returns>
        public virtual string ModifyFullText(CATContext context, string text)
        {
            // The default passes the text through unchanged; it runs on the joined prefix, body
            // and postfix after the per-part pass.
            return text;
        }
	}
}
