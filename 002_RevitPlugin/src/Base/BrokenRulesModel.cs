/*
 * Holds one broken rule: a message and an error type, both fixed when the object is constructed.
 */
namespace RevitPlugin.Base
{
    internal class BrokenRulesModel
    {
        private ErrorTypeEnums _ErrorType { get; set; }
        public ErrorTypeEnums? ErrorType
        {
            get
            {
                return _ErrorType;
            }
            private set
            {
                // The constructor always passes a non-null value, so the General fallback only
                // covers the nullable setter signature, and the getter never returns null.
                if (value == null)
                    _ErrorType = ErrorTypeEnums.General;
                else
                    _ErrorType = value.Value;
            }
        }
        public string Message
        {
            get; private set;
        }

        public BrokenRulesModel(ErrorTypeEnums ErrorType, string Message)
        {
            this.Message = Message;
            this.ErrorType = ErrorType;
        }
    }
}
