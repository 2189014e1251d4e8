// Stand-in for the host CMS's field validators: the host sets the value, Validate runs Evaluate.
using System.Runtime.Serialization;

namespace Sitecore.Data.Validators
{
    /// <summary>
    /// Only Valid and CriticalError exist in this stub; the host's ValidatorResult also has further
    /// levels, such as Warning and Error.
    /// </summary>
    public enum ValidatorResult
    {
        Valid,
        CriticalError
    }

    public abstract class BaseValidator
    {
        protected BaseValidator()
        {
        }

        protected BaseValidator(SerializationInfo info, StreamingContext context)
        {
        }

        public abstract string Name { get; }

        public string ControlValidationValue { get; set; }

        public ValidatorResult Validate()
        {
            return this.Evaluate();
        }

        protected abstract ValidatorResult Evaluate();

        protected abstract ValidatorResult GetMaxValidatorResult();

        protected ValidatorResult GetFailedResult(ValidatorResult result)
        {
            return result;
        }
    }

    public abstract class StandardValidator : BaseValidator
    {
        protected StandardValidator()
        {
        }

        protected StandardValidator(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
