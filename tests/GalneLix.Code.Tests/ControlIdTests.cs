/*
 * Drives a ControlId reader, through BiometriaDevice and directly through ControlIdBiometria. The
 * CIDBIO_DEDO environment variable sets what is on the reader: a name for a finger, a blank for a
 * reader with no finger on it, and unset for no reader at all. The tests cover enrolment with
 * credentials, verification online and from the local file, deleting a link and its key, clearing
 * a reference, and stopping a load or a thread midway. They also cover the reader's own template
 * memory. Each test opens its own Ambiente, so the server and ControlId.txt start empty.
 */
using System.Collections.Generic;
using System.Threading;
using GalneLix.Code.ComunicacaoApi;
using GalneLix.Code.Model;
using Xunit;

namespace GalneLix.Code.Tests
{
    public class ControlIdTests
    {
        [Fact]
        public void Cadastrar_VinculaAsCredenciais_EVerificarDevolveElas()
        {
            using (Ambiente xAmbiente = new Ambiente())
            {
                Ambiente.Dedo("CIDBIO_DEDO", "ana");
                BiometriaDevice<BiometriaZenlenex> xDevice = new BiometriaDevice<BiometriaZenlenex>(Dispositivo.ControlId);
                List<int> xVezes = new List<int>();
                // OnDispositivoConectado fires before each capture, so recording the count there
                // shows how it falls from one sample to the next.
                xDevice.OnDispositivoConectado += () => xVezes.Add(xDevice.VezesNecessariasParaCadastro);

                Assert.Equal("Sucesso", Eventos.Executar(xDevice, x => x.LigarCadastro("R", Eventos.CredenciaisAna), out Eventos xCadastro));

                // With VezesNecessariasParaCadastro left unset, the reader connects four times and
                // the count drops by one per sample, from 3 to 0.
                Assert.Equal(new[] { 3, 2, 1, 0 }, xVezes);
                Assert.Equal("Ana", xCadastro.Sucesso.Nome);
                // The server and the local file must hold the same key for R, and exactly one.
                Assert.Equal(xAmbiente.ChavesNoServidor("R"), xAmbiente.ChavesNoArquivo(Dispositivo.ControlId));
                Assert.Single(xAmbiente.ChavesNoArquivo(Dispositivo.ControlId));

                // Verification runs on a new device, so the credentials can only come back through
                // the server or the file, not from state left on xDevice.
                Assert.Equal("Sucesso", Eventos.Executar(Dispositivo.ControlId, x => x.LigarVerificao("R"), out Eventos xVerificacao));
                // CredenciaisAna sends IdLoja as the string "1", which is expected to come back as
                // the number 1.
                Assert.Equal(1, xVerificacao.Sucesso.IdLoja);
                Assert.Equal("ana", xVerificacao.Sucesso.Login);
            }
        }

        [Fact]
        public void Verificar_DedoNuncaCadastrado_NaoIdentifica()
        {
            using (new Ambiente())
            {
                Eventos.CadastrarAna(Dispositivo.ControlId);
                // A different finger that was never enrolled anywhere.
                Ambiente.Dedo("CIDBIO_DEDO", "bia");

                Assert.Equal("ERROR_INLINE: Biometria não identificada", Eventos.Executar(Dispositivo.ControlId, x => x.LigarVerificao("R"), out _));
            }
        }

        [Fact]
        public void Verificar_SemDedoNoLeitor_AvisaTimeout()
        {
            using (new Ambiente())
            {
                // A blank value: .NET deletes a variable set to the empty string.
                Ambiente.Dedo("CIDBIO_DEDO", " ");

                // A reader is present but nothing is captured, so the job ends with TIMEOUT
                // instead of a missing-device error.
                Assert.Equal("TIMEOUT: Tempo de captura expirado", Eventos.Executar(Dispositivo.ControlId, x => x.LigarVerificao("R"), out _));
            }
        }

        [Fact]
        public void Verificar_ServidorParado_RespondePeloCacheLocal()
        {
            using (Ambiente xAmbiente = new Ambiente())
            {
                Eventos.CadastrarAna(Dispositivo.ControlId);
                Assert.Equal("Sucesso", Eventos.Executar(Dispositivo.ControlId, x => x.LigarVerificao("R"), out _));
                // One online verification first, then the server is stopped; the next verification
                // must still identify ana from the local file.
                xAmbiente.PararServidor();

                Assert.Equal("Sucesso", Eventos.Executar(Dispositivo.ControlId, x => x.LigarVerificao("R"), out Eventos xOffline));
                Assert.Equal("ana", xOffline.Sucesso.Login);
            }
        }

        [Fact]
        public void Deletar_RemoveOVinculoEAChave()
        {
            using (Ambiente xAmbiente = new Ambiente())
            {
                Eventos.CadastrarAna(Dispositivo.ControlId);

                // CIDBIO_DEDO is still "ana" from CadastrarAna when LigaDeletar runs.
                Assert.Equal("Sucesso", Eventos.Executar(Dispositivo.ControlId, x => x.LigaDeletar("R"), out Eventos xDeletar));
                Assert.NotNull(xDeletar.Sucesso);

                Assert.Empty(xAmbiente.ChavesNoServidor("R"));
                Assert.Empty(xAmbiente.ChavesNoArquivo(Dispositivo.ControlId));
                // After the deletion, the same finger must no longer be identified for R.
                Assert.Equal("ERROR_INLINE: Biometria não identificada", Eventos.Executar(Dispositivo.ControlId, x => x.LigarVerificao("R"), out _));
            }
        }

        [Fact]
        public void DeletarVinculo_SemApagarABiometria_SoTiraOVinculoDaReferencia()
        {
            using (Ambiente xAmbiente = new Ambiente())
            {
                xAmbiente.Vincular("R", "QQ==");
                // The same key is linked to two references, so removing one link can be told apart
                // from deleting the key.
                xAmbiente.Vincular("OUTRA", "QQ==");

                // With false as the third argument, only the link to R goes; OUTRA must keep the
                // same key.
                Assert.True(new ComunicacaoAPIBiometria().DeletarVinculo("R", "QQ==", false));

                Assert.Empty(xAmbiente.ChavesNoServidor("R"));
                Assert.Equal(new[] { "QQ==" }, xAmbiente.ChavesNoServidor("OUTRA"));
            }
        }

        [Fact]
        public void Limpar_NaoDeixaVinculoNemChave()
        {
            using (Ambiente xAmbiente = new Ambiente())
            {
                xAmbiente.Vincular("R", "QQ==");
                xAmbiente.Vincular("R", "Qg==");
                BiometriaDevice<BiometriaZenlenex> xDevice = new BiometriaDevice<BiometriaZenlenex>(Dispositivo.ControlId);
                // A full load first, so both keys are in the file before LimparBiometrias empties
                // both the server and the file.
                xDevice.RealizarCarga("R", true, false);

                Assert.Equal("Sucesso", Eventos.Executar(xDevice, x => x.LimparBiometrias("R"), out _));

                Assert.Empty(xAmbiente.ChavesNoServidor("R"));
                Assert.Empty(xAmbiente.ChavesNoArquivo(Dispositivo.ControlId));
            }
        }

        [Fact]
        public void DesligarCarga_NoMeioDaCarga_GuardaSoOQueJaVeio()
        {
            using (Ambiente xAmbiente = new Ambiente())
            {
                xAmbiente.Vincular("R", "QQ==");
                xAmbiente.Vincular("R", "Qg==");
                xAmbiente.Vincular("R", "Qw==");
                BiometriaDevice<BiometriaZenlenex> xDevice = new BiometriaDevice<BiometriaZenlenex>(Dispositivo.ControlId);
                // DesligarCarga is called from the handler of the first progress event of three.
                xDevice.OnBiometriaCargaCadastrada += x => { if (x.StartsWith("1 de")) xDevice.DesligarCarga(); };

                xDevice.RealizarCarga("R", true, false);

                // Two keys are expected, not one, so the load stops one key after the stop is
                // asked for.
                Assert.Equal(new[] { "QQ==", "Qg==" }, xAmbiente.ChavesNoArquivo(Dispositivo.ControlId));
            }
        }

        [Fact]
        public void DesligarThread_SemLeitor_EncerraAsTentativas()
        {
            using (new Ambiente())
            {
                // With CIDBIO_DEDO unset no reader is found; Executar then calls DesligarThread.
                Assert.Equal("ERROR_INLINE: Dispositivo não encontrado", Eventos.Executar(Dispositivo.ControlId, x => x.LigarVerificao("R"), out Eventos xEventos));
                // The first wait lets events already on their way arrive; if the second wait adds
                // any event, connection attempts are still running after DesligarThread.
                Thread.Sleep(300);
                int xQuantos = xEventos.Lista.Count;
                Thread.Sleep(500);

                Assert.Equal(xQuantos, xEventos.Lista.Count);
            }
        }

        [Fact]
        public void DesligarThread_SemLeitor_ENovaVerificacao_SoUmaTentativaConecta()
        {
            using (new Ambiente())
            {
                BiometriaDevice<BiometriaZenlenex> xDevice = new BiometriaDevice<BiometriaZenlenex>(Dispositivo.ControlId);
                // xEventos stays subscribed to xDevice, so it also records the second verification
                // below.
                Assert.Equal("ERROR_INLINE: Dispositivo não encontrado", Eventos.Executar(xDevice, x => x.LigarVerificao("R"), out Eventos xEventos));
                // As a screen that takes a moment to show the reader ready.
                xDevice.OnDispositivoConectado += () => Thread.Sleep(300);
                // The reader is plugged only after this new verification has started, so both this
                // job and any attempt left over from the first one could find it.
                xDevice.LigarVerificao("R");
                Ambiente.Dedo("CIDBIO_DEDO", "ana");
                Thread.Sleep(800);
                xDevice.DesligarThread();

                // Exactly one Conectado is expected: no attempt left over from the first job may
                // connect as well.
                Assert.Single(xEventos.Lista, x => x == "Conectado");
            }
        }

        [Fact]
        public void MemoriaDoLeitor_ApagaOTemplateDoPrimeiroId_ERecusaGravacaoECapturaQueFalham()
        {
            using (new Ambiente())
            {
                Ambiente.Dedo("CIDBIO_DEDO", "ana");
                // Uses the reader directly: LimparTemplates empties its memory, then GerarId gives
                // an id for the captured template.
                ControlIdBiometria xLeitor = new ControlIdBiometria();
                xLeitor.Conectar();
                xLeitor.LimparTemplates();
                long xId = xLeitor.GerarId();
                string xTemplate = xLeitor.CapturarTemplate();
                xLeitor.AdicionarTemplate(xId, xTemplate);

                // The template is deleted by its content, and the id it was stored under must then
                // be free.
                Assert.True(xLeitor.DeletarTemplate(xTemplate));
                Assert.False(xLeitor.VerificarID(xId));
                // Storing an empty template must throw ExceptionDispositivoControlId.
                Assert.Throws<ExceptionDispositivoControlId>(() => xLeitor.AdicionarTemplate(xLeitor.GerarId(), ""));
                // With a blank finger, ReadTemplate must throw instead of returning an empty
                // result.
                Ambiente.Dedo("CIDBIO_DEDO", " ");
                Assert.Throws<ExceptionDispositivoControlId>(() => xLeitor.ReadTemplate());
                xLeitor.Desconectar();
            }
        }
    }
}
