/*
 * Instant action that joins the prefix, text and postfix values and writes the result to the
 * system clipboard through GUIUtility.systemCopyBuffer.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT {
	[CATegory("Action/Utility")]
	[CATDescription("Copy prefix, text, and postfix to the clipboard.", new string[]{"prefix: the first bit of text to copy.", "text: the main text to copy.", "postfix: the last bit of text to copy."})]
	public class CopyTextToClipboardAction : CATInstantAction {
		[Tooltip("The first bit of text to copy.")]
		public Values.StringValue prefix;

		[Tooltip("The main text to copy.")]
		public Values.StringValue text;

		[Tooltip("The last bit of text to copy.")]
		public Values.StringValue postfix;

		protected override void DoAction (CATContext context)
		{
			// Each value is read from the current context when the action runs: "ID: ", "42" and
			// "." give "ID: 42.".
			GUIUtility.systemCopyBuffer = prefix.GetValue(context) + text.GetValue(context) + postfix.GetValue(context);
		}
		
		public override List<ValidationResult> Validate() {
			List<ValidationResult> errs = base.Validate();
			errs.AddRange(ValidateField("prefix"));
			errs.AddRange(ValidateField("text"));
			errs.AddRange(ValidateField("postfix"));
			return errs;
		}
	}
}
