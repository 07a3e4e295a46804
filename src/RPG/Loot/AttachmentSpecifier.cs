using System;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;

namespace EldeVia.RPG.Loot
{
    /// <summary>
    /// Information about a random attachment
    /// </summary>
    [Serializable]
    public class AttachmentSpecifier : IValidatable
    {
        /// <summary>
        /// The Asset Bundle the attachment is located in
        /// </summary>
        public AssetBundleNameValue bundleName;

        /// <summary>
        /// The Asset name of the Attachment
        /// </summary>
        public StringValue attachmentName;

        /// <summary>
        ///Weight to use when rolling for Attachments. Increase the value to increase the chance of this attachment.
        /// </summary>
        public FloatValue weight;

        /// <summary>
        /// Validates all the values of the Functions
        /// </summary>
        /// <returns>A list of validation results.</returns>
        public List<ValidationResult> Validate()
        {
            List<ValidationResult> results = new List<ValidationResult>();

            // These names must match the public field names exactly, since ValidateField looks
            // them up through reflection.
            results.AddRange(ValidateField("bundleName"));
            results.AddRange(ValidateField("attachmentName"));
            results.AddRange(ValidateField("weight"));

            return results;
        }

        /// <summary>
        /// Validates a field that is an IValidatable. Called automatically.
        /// </summary>
        /// <param name="fieldName">The name of the field in max script</param>
        /// <param name="value">The result of calling ReflectionCache.GetFieldValue</param>
        /// <returns>A list of validation results.</returns>
        protected List<ValidationResult> ValidateField(string fieldName, IValidatable value)
        {
            // The component is cleared and each result is renamed to this field, so errors from a
            // nested value are reported under the field that holds it.
            List<ValidationResult> results = value.Validate();
            for (int i = 0; i < results.Count; i++)
            {
                results[i].component = null;
                results[i].name = fieldName;
            }
            return results;
        }

        /// <summary>
        /// Validates a field that needs to meet an expectation beyond the defaults.
        /// </summary>
        /// <param name="fieldName">The name of the field in max script</param>
        /// <returns>A list of validation results.</returns>
        protected List<ValidationResult> ValidateField(string fieldName)
        {
            // GetField without binding flags finds only public instance fields, so private or
            // misspelled names quietly return no results.
            System.Reflection.FieldInfo field = this.GetType().GetField(fieldName);
            if (field == null)
            {
                return new List<ValidationResult>();
            }

            object value = field.GetValue(this);
            if (value == null)
            {
                // An unassigned field is not treated as a validation error.
                return new List<ValidationResult>();
            }

            IValidatable valu = value as IValidatable;
            if (valu != null)
            {
                return ValidateField(fieldName, valu);
            }

            // A public field that exists but is not IValidatable counts as a programming error and
            // throws, rather than being skipped.
            throw new ArgumentException("Field '" + fieldName + "' is not IValidatable for '" + this + "'");
        }
    }
}
