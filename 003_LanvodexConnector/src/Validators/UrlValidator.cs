using Sitecore.Data.Validators;
using System;
using System.Runtime.Serialization;
using System.Web;

namespace Lanvodex.Connector.Validators
{
    /// <summary>
    /// Validator for url fields
    /// </summary>
    [Serializable]
    public class UrlValidator : StandardValidator
    {
        public UrlValidator(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public UrlValidator()
        {
           
        }

        /// <summary>
        /// Gets the name of the validator.
        /// </summary>
        /// <value>The name.</value>
        public override string Name
        {
            get
            {
                return "Url Validator";
            }
        }

        /// <summary>
        /// When overridden in a derived class, executes the validation.
        /// </summary>
        /// <returns>
        /// The result of the validation.
        /// </returns>
        protected override ValidatorResult Evaluate()
        {
            return Evaluate(base.ControlValidationValue);
        }

        /// <summary>
        /// Evaluates the specified control value.
        /// </summary>
        /// <param name="value">The value to be validated</param>
        /// <returns>
        /// The result of the evaluation.
        /// </returns>
        public ValidatorResult Evaluate(string value)
        {
            Uri uriResult;
            if ((Uri.TryCreate(value, UriKind.Absolute, out uriResult))
                    && (uriResult.Scheme == "http" || uriResult.Scheme == "https"))
            {
                return ValidatorResult.Valid;
            }
            if (string.IsNullOrEmpty(value))
            {
                return ValidatorResult.Valid;
            }
            return GetFailedResult(ValidatorResult.CriticalError);
        }

        /// <summary>
        /// Gets the max validator result.
        /// </summary>
        /// <returns></returns>
        protected override ValidatorResult GetMaxValidatorResult()
        {
            return GetFailedResult(ValidatorResult.CriticalError);
        }
    }
}
