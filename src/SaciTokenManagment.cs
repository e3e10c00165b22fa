/*
 * Validates license tokens and caches one result per application type in memory. ValidarToken
 * rejects empty input and reuses a cached token with the same id while it is still valid.
 * Otherwise it calls the token service and stores the outcome, failures included, then throws
 * SaciTokenException with code 310, 311 or 312 when the token is refused. Instance gives shared
 * access.
 */
using DSLCommon.ErrorHandling;
using LicensingTokenValidator.Client.LicensingTokenValidatorReference;
using SaciEntities.Sessions;
using SaciTokenUtils.Constants;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SaciTokenUtils
{
    public class SaciTokenManagment : IDisposable
    {
        private static volatile SaciTokenManagment _instance;
        private static object syncLock = new object();

        public static SaciTokenManagment Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SaciTokenManagment(new TokenClientWrapper(), new SaciDateProvider());
                }
                return _instance;
            }
        }
       
        private Dictionary<SaciEntities.Sessions.Type, SaciToken> appToken;
        private ISaciDateProvider dateProvider;
        
        private object tokesnLock = new object();
        private ITokenServiceWrapper tokenService;

        public SaciTokenManagment(ITokenServiceWrapper _tokenService, ISaciDateProvider _dateProvider)
        {
            lock (syncLock)
            {
                dateProvider = _dateProvider;
                tokenService = _tokenService;
                appToken = new Dictionary<SaciEntities.Sessions.Type, SaciToken>();
                // Only the first instance built becomes the shared Instance; later instances leave
                // it unchanged.
                _instance = _instance ?? this;
            }
           
        }

        public void ValidarToken(SaciEntities.Sessions.Type appType, string token)
        {
            // Tokens that are blank, or that contain 'sin informac' in any case, are refused with
            // code 310 before any lookup.
            if (string.IsNullOrWhiteSpace(token) || token.ToLower().Contains("sin informac"))
            {
                throw new SaciTokenException(ErrorMessages.MSG_TOKEN_NO_PROPORCIONADO, "310");
            }
            // A cached entry counts only if its TokenId matches; checking validity also ages the
            // entry through IsAppByTokenValid.
            if (GetSaciToken(appType, token) != null && IsAppByTokenValid(appType))
            {
                return; // no se revalida
            }

            SaciToken saciToken = GetSaciToken(appType, token);
            if (saciToken == null)
            {
                ValidateTokenResult serviceResult = null;
                try
                {
                    serviceResult = tokenService.ValidarToken(token);
                }
                catch (Exception ex)
                {
                    // A message containing 'desencrip' maps to code 311; any other failure maps to
                    // 312.
                    if (ex.Message.Contains("desencrip"))
                   {
                        Console.WriteLine("{0}: {1}", "Error en validación de token", "311", ex.Message);
                        // Set before throwing because the finally block builds and caches a token
                        // from serviceResult. That cached invalid token has ExpirationTime 0, so
                        // later calls with the same id fail with 311 without calling the service.
                        serviceResult = new ValidateTokenResult { IsValid = false, ExpirationTime = 0 };
                        throw new SaciTokenException(ErrorMessages.MSG_TOKEN_INVALIDO, "311", ex);
                    }
                    else
                    {
                        Console.WriteLine("{0}: {1}", "Error con el servicio de validación", ex.Message);
                        serviceResult = new ValidateTokenResult { IsValid = false, ExpirationTime = 0 };
                        throw new SaciTokenException(ErrorMessages.MSG_TOKEN_ERROR_SERVICIO, "312", ex);
                    }
                }
                finally
                {
                    saciToken = new SaciToken(appType, token, serviceResult);
                    SaveSaciToken(appType, saciToken);
                    Console.WriteLine("{0}: {1}, serial: {2}, msg: {3}", "Guardando token", saciToken.IsValid ? "válido" : "inválido", serviceResult.Serial, serviceResult.Message);
                }
            }
            else if (saciToken.IsValid)
            {
                Console.WriteLine("usando token válido guardado");
            }
            // Reached with a fresh service result or with a cached token that failed the check;
            // either way, an invalid token is reported with its stored message.
            if (!saciToken.IsValid)
            {
                throw new SaciTokenException(ErrorMessages.MSG_TOKEN_INVALIDO + " " + saciToken.Message , "311");
            }
        }

        public SaciToken GetSaciToken(SaciEntities.Sessions.Type appType)
        {
            // The indexer throws KeyNotFoundException when nothing is stored for the type.
            return appToken[appType];
        }

        private void SaveSaciToken(SaciEntities.Sessions.Type appType, SaciToken saciToken)
        {
            lock (tokesnLock)
            {
                if (appToken.ContainsKey(appType))
                {
                    // A null token removes an existing entry instead of storing null.
                    if (saciToken == null) { 
                        appToken.Remove(appType);
                        return;
                    }
                    appToken[appType] = saciToken;
                }
                else
                {
                    appToken.Add(appType, saciToken);
                }
            }
        }

        public DateTime GetNistTime()
        {
            return dateProvider.GetInternetDate();
        }

        private SaciToken GetSaciToken(SaciEntities.Sessions.Type appType, string tokenId)
        {
            lock (tokesnLock)
            {
                // Returns the stored token only when its TokenId equals the given string exactly.
                if (appToken.ContainsKey(appType) && appToken[appType].TokenId == tokenId)
                {
                    return appToken[appType];
                }
            }
            return null;
        }

        private bool IsAppByTokenValid(SaciEntities.Sessions.Type appType)
        {
            if (appToken.ContainsKey(appType))
            {
                // Time is measured from CreatedOn; only the whole minutes not yet taken off are
                // subtracted, so the token runs out as real time passes, however often it is checked.
                TimeSpan timeDiff = SaciTokenManagment.Instance.GetNistTime().Subtract(appToken[appType].CreatedOn);
                // Example: created at 12:00, now 12:07:30, with 5 minutes already taken off, gives
                // 7 - 5 = 2 more minutes removed, and MinutosDescontados becomes 7.
                double minutos = Math.Floor(timeDiff.TotalMinutes) - appToken[appType].MinutosDescontados;
                appToken[appType].Reduce(minutos);
                appToken[appType].MinutosDescontados += minutos;
                return appToken[appType].IsValid;
            }
            return false;
        }

        public void Dispose()
        {
            // Only clears the shared reference, so the next Instance access builds a fresh manager
            // with new dependencies.
            _instance = null;
        }
    }
}
