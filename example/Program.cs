/*
 * Runs each command-line argument through the shared token manager under a single application type
 * and prints whether it was accepted or the refusal's code and message. Unless the code is "310",
 * it then prints the token stored for that type, read through a new session.
 */
using DSLCommon.ErrorHandling;
using SaciEntities.Sessions;
using SaciTokenUtils;
using System;

namespace SaciTokenUtils.Example
{
    /// <summary>
    /// Valida cada token de la línea de comandos como lo hace una aplicación.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Session session = new Session { aplication = new Aplication { type = (SaciEntities.Sessions.Type)1 } };
            foreach (string token in args)
            {
                // Stays null when validation succeeds, so the stored token is printed for accepted
                // tokens as well as for refusals other than "310".
                string code = null;
                try
                {
                    SaciTokenManagment.Instance.ValidarToken(session.aplication.type, token);
                    Console.WriteLine("\"{0}\": aceptado", token);
                }
                catch (SaciTokenException ex)
                {
                    code = ex.Code;
                    Console.WriteLine("\"{0}\": {1} {2}", token, code, ex.Message);
                }
                // The tests expect "310" for a blank token or for "SIN INFORMACIÓN", so those
                // arguments get only the refusal line.
                if (code != "310")
                {
                    SaciToken saciToken = session.GetSaciToken();
                    Console.WriteLine("  guardado: IsValid={0}, ExpirationTime={1}, Serial={2}, Message={3}", saciToken.IsValid, saciToken.ExpirationTime, saciToken.Serial, saciToken.Message);
                }
            }
        }
    }
}
