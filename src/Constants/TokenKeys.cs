/*
 * Declares a single string constant, SACI_SESSION_TOKEN_KEY, for shared use.
 */
namespace SaciTokenUtils.Constants
{
    public static class TokenKeys
    {
        public const string SACI_SESSION_TOKEN_KEY = "SEC_LIC_TOKEN";
    }
}
