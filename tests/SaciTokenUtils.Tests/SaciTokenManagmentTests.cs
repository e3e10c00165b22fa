/*
 * Tests the token manager's validate-and-store behaviour using a fake licensing service and a
 * clock that the tests set by hand. The service counts its calls, which shows when a stored token
 * answers instead of the service. The tests move the clock to drive expiry. They check the refusal
 * codes for blank tokens, for service rejections and for service failures, and check that a new
 * token replaces the stored one. Two tests use the real `Instance`: one for its refusals and one
 * for its time source.
 */
using DSLCommon.ErrorHandling;
using LicensingTokenValidator.Client.LicensingTokenValidatorReference;
using SaciEntities.Sessions;
using System;
using Xunit;

// Instance is static: one test at a time, each disposing its manager.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SaciTokenUtils.Tests
{
    public class SaciTokenManagmentTests
    {
        /// <summary>
        /// Every test validates and reads back under this one type, so the stored token is looked
        /// up under the same key each time.
        /// </summary>
        private static readonly SaciEntities.Sessions.Type Tipo = (SaciEntities.Sessions.Type)1;

        private class Reloj : ISaciDateProvider
        {
            /// <summary>
            /// This fixed start is only a baseline: the expiry test moves it forward by assigning
            /// `Ahora` directly.
            /// </summary>
            public DateTime Ahora = new DateTime(2026, 1, 1, 8, 0, 0);
            public DateTime GetInternetDate() { return Ahora; }
        }

        private class Servicio : ITokenServiceWrapper
        {
            public int Llamadas;
            public Exception Error;
            public ValidateTokenResult ValidarToken(string token)
            {
                Llamadas++;
                if (Error != null) throw Error;
                // Each accepted token is valid for 60 minutes. The expiry test counts down from
                // this value.
                return new ValidateTokenResult { IsValid = true, ExpirationTime = 60, Serial = "S-1" };
            }
        }

        /// <summary>
        /// Returns the code of the thrown `SaciTokenException`. The test fails if the action throws
        /// nothing or throws another type.
        /// </summary>
        private static string Codigo(Action accion)
        {
            return Assert.Throws<SaciTokenException>(accion).Code;
        }

        [Fact]
        public void ValidarToken_ComoLaAplicacion_RechazaSinTokenYConElServicioDeLicencias()
        {
            using (SaciTokenManagment manager = SaciTokenManagment.Instance)
            {
                Assert.Equal("310", Codigo(() => manager.ValidarToken(Tipo, " ")));
                Assert.Equal("310", Codigo(() => manager.ValidarToken(Tipo, "SIN INFORMACIÓN")));

                // A non-blank token reaches the licensing service, which refuses it. That refusal
                // comes back as "311" and keeps the service's message.
                SaciTokenException ex = Assert.Throws<SaciTokenException>(() => manager.ValidarToken(Tipo, "ABC123"));
                Assert.Equal("311", ex.Code);
                Assert.Contains("rechazado", ex.Message);

                // A new session with the same type reads back the refused token, stored as
                // invalid.
                SaciToken saciToken = new Session { aplication = new Aplication { type = Tipo } }.GetSaciToken();
                Assert.Equal("ABC123", saciToken.TokenId);
                Assert.False(saciToken.IsValid);
            }
        }

        [Fact]
        public void ValidarToken_UsaElTokenGuardadoYLoReemplazaConOtroToken()
        {
            Servicio servicio = new Servicio();
            using (SaciTokenManagment manager = new SaciTokenManagment(servicio, new Reloj()))
            {
                manager.ValidarToken(Tipo, "A");
                // The repeated token is answered from the stored result, so the call count stays
                // at 1.
                manager.ValidarToken(Tipo, "A");
                Assert.Equal(1, servicio.Llamadas);

                // A different token goes back to the service and replaces the stored one.
                manager.ValidarToken(Tipo, "B");
                Assert.Equal(2, servicio.Llamadas);
                Assert.Equal("B", manager.GetSaciToken(Tipo).TokenId);
            }
        }

        [Theory]
        [InlineData("Error al desencriptar el token", "311")]
        [InlineData("Servicio no disponible", "312")]
        public void ValidarToken_FallaDelServicio_DaSuCodigoYGuardaElTokenComoInvalido(string mensaje, string codigo)
        {
            Servicio servicio = new Servicio { Error = new Exception(mensaje) };
            using (SaciTokenManagment manager = new SaciTokenManagment(servicio, new Reloj()))
            {
                Assert.Equal(codigo, Codigo(() => manager.ValidarToken(Tipo, "A")));
                // The failed token was stored as invalid, so repeating it returns "311" and the
                // service is not called again.
                Assert.Equal("311", Codigo(() => manager.ValidarToken(Tipo, "A")));
                Assert.Equal(1, servicio.Llamadas);
            }
        }

        [Fact]
        public void ValidarToken_TokenGuardado_ExpiraAlPasarSusMinutos()
        {
            // Checked every 10 minutes, then every 30 seconds: accepted until 60 minutes have passed.
            foreach (int segundos in new[] { 600, 30 })
            {
                Servicio servicio = new Servicio();
                Reloj reloj = new Reloj();
                using (SaciTokenManagment manager = new SaciTokenManagment(servicio, reloj))
                {
                    DateTime inicio = reloj.Ahora;
                    for (int t = 0; t < 3600; t += segundos)
                    {
                        reloj.Ahora = inicio.AddSeconds(t);
                        manager.ValidarToken(Tipo, "A");
                        // Remaining minutes equal 60 minus whole elapsed minutes. For example,
                        // t=90 leaves 58.5, which rounds up to 59, and t=30 leaves 59.5, which
                        // rounds up to 60.
                        Assert.Equal(60 - t / 60, manager.GetSaciToken(Tipo).ExpirationTime);
                    }
                    // After exactly 60 minutes nothing remains, so the stored token is refused
                    // without another service call.
                    reloj.Ahora = inicio.AddMinutes(60);
                    Assert.Equal("311", Codigo(() => manager.ValidarToken(Tipo, "A")));
                    Assert.Equal(1, servicio.Llamadas);
                }
            }
        }

        [Fact]
        public void SaciToken_Reduce_RedondeaHaciaArribaYExpiraEnCero()
        {
            using (new SaciTokenManagment(new Servicio(), new Reloj()))
            {
                SaciToken saciToken = new SaciToken(Tipo, "A", new ValidateTokenResult { IsValid = true, ExpirationTime = 10 });
                // 10 − 2.5 = 7.5 rounds up to 8, so the token stays valid. Reducing by 8 more
                // reaches 0 and makes it invalid.
                saciToken.Reduce(2.5);
                Assert.Equal(8, saciToken.ExpirationTime);
                Assert.True(saciToken.IsValid);
                saciToken.Reduce(8);
                Assert.False(saciToken.IsValid);
            }
        }

        [Fact]
        public void GetNistTime_SinSaltoDelReloj_DaLaHoraLocal()
        {
            using (SaciTokenManagment manager = SaciTokenManagment.Instance)
            {
                // With the real clock and no jump in time, the result lies within five seconds of
                // the local time.
                Assert.InRange(manager.GetNistTime(), DateTime.Now.AddSeconds(-5), DateTime.Now.AddSeconds(5));
            }
        }
    }
}
