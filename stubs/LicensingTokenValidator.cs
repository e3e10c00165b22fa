// Stand-in for the client of the licensing validation service (a licence server, not rebuilt here).
// It always refuses: no token, setting or date makes it accept.
namespace LicensingTokenValidator.Client.LicensingTokenValidatorReference
{
    public class ValidateTokenResult
    {
        public bool IsValid { get; set; }
        public double ExpirationTime { get; set; }
        public string Message { get; set; }
        public string Serial { get; set; }
        public int ValidationType { get; set; }
    }

    public class ValidateLicensingTokenClient
    {
        public ValidateTokenResult ValidateToken(string token)
        {
            return new ValidateTokenResult { IsValid = false, ExpirationTime = 0, Message = "Token rechazado por el servicio de licencias." };
        }
    }
}
