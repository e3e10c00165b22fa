// Stand-in for the common error library: the exception that carries a refusal's code beside its message.
using System;

namespace DSLCommon.ErrorHandling
{
    public class SaciTokenException : Exception
    {
        public SaciTokenException(string message, string code) : this(message, code, null)
        {
        }

        public SaciTokenException(string message, string code, Exception innerException) : base(message, innerException)
        {
            Code = code;
        }

        public string Code { get; private set; }
    }
}
