/*
 * Runs RealizarCarga on a ControlId device against the server that Ambiente starts. Each test
 * checks ControlId.txt in the test folder and the events that Eventos records. A full load
 * replaces the file with the keys linked to the requested reference. A partial load asks only for
 * links made since the last load and merges them into the file. An unreachable server raises an
 * error event and leaves the file as it was.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using GalneLix.Code.Model;
using Xunit;

namespace GalneLix.Code.Tests
{
    public class CargaTests
    {
        [Fact]
        public void CargaCompleta_SubstituiOArquivoPelasChavesDaReferencia()
        {
            using (Ambiente xAmbiente = new Ambiente())
            {
                xAmbiente.Vincular("R", "QQ==");
                xAmbiente.Vincular("R", "Qg==");
                // This key is linked to another reference, so it must not reach the file or the
                // progress count.
                xAmbiente.Vincular("OUTRA", "Qw==");
                // A stale key that the full load must drop.
                File.WriteAllText(Path.Combine(xAmbiente.Pasta, "ControlId.txt"), "[{\"Chave\":\"VELHA\"}]");
                BiometriaDevice<BiometriaZenlenex> xDevice = new BiometriaDevice<BiometriaZenlenex>(Dispositivo.ControlId);
                Eventos xEventos = new Eventos(xDevice);

                xDevice.RealizarCarga("R", true, false);

                // The event list is read as soon as RealizarCarga returns, so this test expects
                // the load to have finished by then.
                Assert.Equal(new[] { "QQ==", "Qg==" }, xAmbiente.ChavesNoArquivo(Dispositivo.ControlId));
                // Only the TLS 1.0, 1.1 and 1.2 bits are kept by the mask, so after the load TLS
                // 1.2 must be the only one of those three still enabled.
                Assert.Equal(SecurityProtocolType.Tls12, ServicePointManager.SecurityProtocol & (SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12));
                // One API notice comes first, then one Carga event per key counting "n de 2", then
                // Sucesso. The total is 2 because the key linked to OUTRA is not counted.
                Assert.Equal(new[]
                {
                    "Api: Buscando biometrias no servidor",
                    "Carga: 1 de 2 Biometrias cadastradas",
                    "Carga: 2 de 2 Biometrias cadastradas",
                    "Sucesso"
                }, xEventos.Lista);
            }
        }

        [Fact]
        public void CargaParcial_PedeSoOQueMudouDesdeAUltimaCargaEMescla()
        {
            using (Ambiente xAmbiente = new Ambiente())
            {
                xAmbiente.Vincular("R", "QQ==");
                xAmbiente.Vincular("R", "Qg==");
                // DataUltimaCarga keeps whole seconds: the full load must come in a later second than these links.
                Thread.Sleep(1100);
                BiometriaDevice<BiometriaZenlenex> xDevice = new BiometriaDevice<BiometriaZenlenex>(Dispositivo.ControlId);
                xDevice.RealizarCarga("R", true, false);
                // This link is made after the full load, so it is the only one the partial load
                // should fetch.
                xAmbiente.Vincular("R", "Qw==");
                Eventos xEventos = new Eventos(xDevice);

                xDevice.RealizarCarga("R", false, false);

                Assert.Equal(new[] { "QQ==", "Qg==", "Qw==" }, xAmbiente.ChavesNoArquivo(Dispositivo.ControlId));
                // Only the Carga events are compared; "1 de 1" shows that just the new link was
                // fetched, while the file still ends up with all three keys.
                Assert.Equal(new[] { "Carga: 1 de 1 Biometrias cadastradas" }, xEventos.Lista.Where(x => x.StartsWith("Carga")));
                Assert.Equal("Sucesso", xEventos.AguardarFim());
            }
        }

        [Fact]
        public void Carga_ServidorSemResposta_AvisaEDeixaOArquivo()
        {
            using (Ambiente xAmbiente = new Ambiente())
            {
                File.WriteAllText(Path.Combine(xAmbiente.Pasta, "ControlId.txt"), "[{\"Chave\":\"QQ==\"}]");
                // The server is stopped before the load, so its request gets no answer and the
                // file written just above must stay as it is.
                xAmbiente.PararServidor();
                BiometriaDevice<BiometriaZenlenex> xDevice = new BiometriaDevice<BiometriaZenlenex>(Dispositivo.ControlId);
                Eventos xEventos = new Eventos(xDevice);

                xDevice.RealizarCarga("R", true, false);

                Assert.Equal("ERROR_MESSAGEBOX: Sem resposta do Servidor", xEventos.AguardarFim());
                Assert.DoesNotContain("Sucesso", xEventos.Lista);
                Assert.Equal(new[] { "QQ==" }, xAmbiente.ChavesNoArquivo(Dispositivo.ControlId));
            }
        }
    }
}
