/*
 * Abstracts the remote token check so SaciTokenManagment can take a substitute.
 */
using LicensingTokenValidator.Client.LicensingTokenValidatorReference;

namespace SaciTokenUtils
{
    public interface ITokenServiceWrapper
    {
        ValidateTokenResult ValidarToken(string token);
    }
}
