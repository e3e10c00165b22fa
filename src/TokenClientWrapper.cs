/*
 * Forwards token checks to the generated licensing client, one client per wrapper; the explicit
 * interface method is callable only through ITokenServiceWrapper.
 */
using LicensingTokenValidator.Client;
using LicensingTokenValidator.Client.LicensingTokenValidatorReference;
using System;

namespace SaciTokenUtils
{
    public class TokenClientWrapper : ITokenServiceWrapper
    {
        public TokenClientWrapper()
        {
        }
        ValidateLicensingTokenClient tokenClient = new ValidateLicensingTokenClient();
        ValidateTokenResult ITokenServiceWrapper.ValidarToken(string token)
        {
            Console.WriteLine("enviando token: ", token);
            return tokenClient.ValidateToken(token);
        }
    }
}
