/*
 * Opens the URL from its string value with Application.OpenURL when run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Utility")]
    [CATDescription("Opens a URL in a browser.", "url: The URL to go to.")]
    public class OpenWebPageAction : CATInstantAction
    {
        [Tooltip("The URL to go to.")]
        public Values.StringValue url;
        protected override void DoAction( CATContext context ) {
            Application.OpenURL( url.GetValue( context ) );
        }

        public override List<ValidationResult> Validate() {
            List<ValidationResult> results = base.Validate();
            results.AddRange( ValidateField( "url" ) );
            // Only an inline URL is checked. A URL that is not a well-formed relative or absolute
            // URI only gives a warning, so running still tries to open it.
            if( !url.IsReference && !System.Uri.IsWellFormedUriString( url.value, System.UriKind.RelativeOrAbsolute ) ) {
                results.Add( ValidationResult.Warning( this, "url", "URL may be invalid." ) );
            }
            return results;
        }
    }
}
