/*
 * Holds one validation result, which SaciTokenManagment keeps per application type and a caller
 * can fetch for a session. Validity needs both the service flag and an ExpirationTime above zero.
 * SaciTokenManagment wears ExpirationTime down through Reduce as minutes pass since CreatedOn.
 */
using LicensingTokenValidator.Client.LicensingTokenValidatorReference;
using SaciEntities.Sessions;
using SaciTokenUtils.Constants;
using System;

namespace SaciTokenUtils
{
    [Serializable]
    public class SaciToken
    {
        public DateTime CreatedOn;
        /// <summary>
        /// Minutes already taken off ExpirationTime; SaciTokenManagment adds to it so that only
        /// newly elapsed minutes are subtracted.
        /// </summary>
        internal double MinutosDescontados;
        private bool _IsValid;

        public SaciToken(SaciEntities.Sessions.Type appType, string tokenId, ValidateTokenResult tokenResult)
        {
            _IsValid = tokenResult.IsValid;
            ExpirationTime = tokenResult.ExpirationTime;
            // Reads the time through the singleton, so building a token creates
            // SaciTokenManagment.Instance if none exists.
            CreatedOn = SaciTokenManagment.Instance.GetNistTime();
            Message = tokenResult.Message;
            Serial = tokenResult.Serial;
            ValidationType = (TokenValidatioType)tokenResult.ValidationType;
            AppType = appType;
            TokenId = tokenId;
        }

        public SaciEntities.Sessions.Type AppType { get; private set; }
        public bool IsValid
        {
            get
            {
                return _IsValid && ExpirationTime > 0;
            }
        }
        public double ExpirationTime { get; private set; }
        public string TokenId { get; private set; }
        public string Message { get; private set; }
        public string Serial { get; private set; }
        public TokenValidatioType ValidationType{ get; private set; }

        public void Reduce(double minutos = 1)
        {
            ExpirationTime -= minutos;
            // Rounds up after subtracting: 10.5 minus 1 gives 9.5, which is stored as 10.
            ExpirationTime = Math.Ceiling(ExpirationTime);
        }

    }


    public static class Extensions
    {
/// <summary>
/// Obtenes el token de una sesión dada
/// </summary>
/// <param name="session">sesion</param>
/// <returns>SaciToken</returns>
/// <exemple>var test = session.GetSaciToken();</exemple>
        public static SaciToken GetSaciToken(this Session session)
        {
            return SaciTokenManagment.Instance.GetSaciToken(session.aplication.type);
        }
    }

    public enum TokenValidatioType
    {
        Servicio = 0,
        Caché = 1,
        ByPass = 2,
        Error = 3
    }
}
