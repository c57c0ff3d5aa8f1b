/*
 * Runs the same enrolment, verification and deletion flows on a DigitalPersona reader, with the
 * DPFP_DEDO variable setting the finger. Enrolment here uses four samples, and a failed
 * verification adds "tente novamente" to its message. With the server down, deleting and enrolling
 * end in different kinds of error and then go back to capturing. Several tests sleep past the
 * reader's own timers to check which events come after a job has ended. The last test checks that
 * the parameterless constructor picks the plugged reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GalneLix.Code.Model;
using Xunit;

namespace GalneLix.Code.Tests
{
    public class DigitalPersonaTests
    {
        [Fact]
        public void Cadastrar_QuatroAmostrasVinculamAChave_EVerificarDevolveAsCredenciais()
        {
            using (Ambiente xAmbiente = new Ambiente())
            {
                Ambiente.Dedo("DPFP_DEDO", "ana");
                BiometriaDevice<BiometriaZenlenex> xDevice = new BiometriaDevice<BiometriaZenlenex>(Dispositivo.DigitalPersona);
                List<int> xVezes = new List<int>();
                xDevice.OnDispositivoConectado += () => xVezes.Add(xDevice.VezesNecessariasParaCadastro);
                // Set before the job starts, so the first connection already sees 4.
                xDevice.VezesNecessariasParaCadastro = 4;

                Assert.Equal("Sucesso", Eventos.Executar(xDevice, x => x.LigarCadastro("R", Eventos.CredenciaisAna), out _));

                // Four samples give five connections, the count falling from 4 to 0.
                Assert.Equal(new[] { 4, 3, 2, 1, 0 }, xVezes);
                Assert.Single(xAmbiente.ChavesNoServidor("R"));
                // The file for DigitalPersona must hold the same single key as the server.
                Assert.Equal(xAmbiente.ChavesNoServidor("R"), xAmbiente.ChavesNoArquivo(Dispositivo.DigitalPersona));

                Assert.Equal("Sucesso", Eventos.Executar(Dispositivo.DigitalPersona, x => x.LigarVerificao("R"), out Eventos xVerificacao));
                Assert.Equal("ana", xVerificacao.Sucesso.Login);
                // During verification the reader reports its search as a plain CALLBACK, which
                // does not end the job.
                Assert.Contains("CALLBACK: Buscando Biometria...", xVerificacao.Lista);
            }
        }

        [Fact]
        public void Verificar_DedoNuncaCadastrado_NaoIdentifica_EDesligarThreadCalaOLeitor()
        {
            using (new Ambiente())
            {
                Eventos.CadastrarAna(Dispositivo.DigitalPersona);
                Ambiente.Dedo("DPFP_DEDO", "bia");

                Assert.Equal("ERROR_INLINE: Biometria não identificada, tente novamente",
                    Eventos.Executar(Dispositivo.DigitalPersona, x => x.LigarVerificao("R"), out Eventos xEventos));
                // Counted after DesligarThread; the count must not grow during the wait below.
                int xQuantos = xEventos.Lista.Count;
                // Past the five seconds after which the "device ready" notice would come.
                Thread.Sleep(5500);

                Assert.Equal(xQuantos, xEventos.Lista.Count);
            }
        }

        [Fact]
        public void Deletar_RemoveOVinculoEAChave()
        {
            using (Ambiente xAmbiente = new Ambiente())
            {
                Eventos.CadastrarAna(Dispositivo.DigitalPersona);

                Assert.Equal("Sucesso", Eventos.Executar(Dispositivo.DigitalPersona, x => x.LigaDeletar("R"), out _));

                Assert.Empty(xAmbiente.ChavesNoServidor("R"));
                Assert.Empty(xAmbiente.ChavesNoArquivo(Dispositivo.DigitalPersona));
                // StartsWith because this reader adds ", tente novamente" to the message.
                Assert.StartsWith("ERROR_INLINE: Biometria não identificada",
                    Eventos.Executar(Dispositivo.DigitalPersona, x => x.LigarVerificao("R"), out _));
            }
        }

        [Fact]
        public void ServidorParado_DeletarECadastrar_AvisamEVoltamACapturar()
        {
            using (Ambiente xAmbiente = new Ambiente())
            {
                Eventos.CadastrarAna(Dispositivo.DigitalPersona);
                xAmbiente.PararServidor();
                // The job, the error it ends with, an event of the capture that follows, and how long to wait for it:
                // enrolment keeps its error on screen five seconds, and its four new samples end after 6.2 s.
                var xCasos = new (Action<BiometriaDevice<BiometriaZenlenex>> Job, string Erro, string Depois, int Espera)[]
                {
                    (x => x.LigaDeletar("R"), "ERROR_MESSAGEBOX: Sem resposta do Servidor", "CALLBACK: Buscando Biometria...", 1000),
                    (x => x.LigarCadastro("R", Eventos.CredenciaisAna), "ERROR_INLINE: Sem resposta do Servidor", "Conectado", 5600)
                };

                // Each case uses a new device, so capture that carries on from the previous case
                // cannot mix into this one.
                foreach (var xCaso in xCasos)
                {
                    BiometriaDevice<BiometriaZenlenex> xDevice = new BiometriaDevice<BiometriaZenlenex>(Dispositivo.DigitalPersona);
                    Eventos xEventos = new Eventos(xDevice);
                    xCaso.Job(xDevice);

                    // Deleting ends in ERROR_MESSAGEBOX and enrolling in ERROR_INLINE, both with
                    // the same server message.
                    Assert.Equal(xCaso.Erro, xEventos.AguardarFim());
                    int xQuantos = xEventos.Lista.Count;
                    Thread.Sleep(xCaso.Espera);
                    xDevice.DesligarThread();
                    // Only events after the error are searched, which shows the reader went back
                    // to capturing by itself before DesligarThread.
                    Assert.Contains(xCaso.Depois, xEventos.Lista.Skip(xQuantos));
                }
            }
        }

        [Fact]
        public void ConstrutorSemParametro_EscolheOLeitorPlugado_ControlIdPrimeiro()
        {
            using (new Ambiente())
            {
                Ambiente.Dedo("DPFP_DEDO", "ana");
                Ambiente.Dedo("CIDBIO_DEDO", "ana");
                // With both readers plugged, ControlId is chosen.
                Assert.Equal(Dispositivo.ControlId, new BiometriaDevice<BiometriaZenlenex>().Dispositivo);

                Ambiente.Dedo("CIDBIO_DEDO", null);
                BiometriaDevice<BiometriaZenlenex> xDevice = new BiometriaDevice<BiometriaZenlenex>();
                // With only DPFP_DEDO set, the parameterless constructor picks DigitalPersona, and
                // DispositivoPlugado confirms it.
                Assert.Equal(Dispositivo.DigitalPersona, xDevice.Dispositivo);
                Assert.True(xDevice.DispositivoPlugado());

                Ambiente.Dedo("DPFP_DEDO", null);
                // With neither variable set, the constructor still builds a device, but
                // DispositivoPlugado reports false.
                Assert.False(new BiometriaDevice<BiometriaZenlenex>().DispositivoPlugado());
            }
        }
    }
}
