/*
 * Spanish message texts that SaciTokenManagment passes to SaciTokenException for missing, invalid
 * or unverifiable tokens.
 */
namespace SaciTokenUtils.Constants
{
    public static class ErrorMessages
    {
        public const string MSG_TOKEN_NO_PROPORCIONADO = "El Token no fue proporcionado.";
        public const string MSG_TOKEN_INVALIDO = "El Token es inválido o ha expirado.";
        public const string MSG_TOKEN_ERROR_SERVICIO = "Error con el servicio de validación de Token.";
    }
}
