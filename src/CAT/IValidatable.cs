/*
 * Contract for objects that check themselves and return a list of validation results.
 */
using System.Collections.Generic;

namespace EldeVia.CAT {
	public interface IValidatable {
		List<ValidationResult> Validate();
	}
}
