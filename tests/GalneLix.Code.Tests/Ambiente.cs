using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ApiBiometria;
using GalneLix.Code.Interface;
using GalneLix.Code.Model;
using GalneLix.Code.Properties;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalneLix.Code.Tests
{
    /// <summary>
    /// One test's world: a folder of its own as the current directory, the stand-in server on a loopback port of its
    /// own with UrlApi pointed at it, and no reader plugged until the test sets CIDBIO_DEDO or DPFP_DEDO.
    /// </summary>
    public sealed class Ambiente : IDisposable
    {
        private readonly string xDiretorioAnterior = Environment.CurrentDirectory;
        private ServidorApiBiometria xServidor;

        public Ambiente()
        {
            Pasta = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            Environment.CurrentDirectory = Pasta;
            Dedo("CIDBIO_DEDO", null);
            Dedo("DPFP_DEDO", null);

            TcpListener xPortaLivre = new TcpListener(IPAddress.Loopback, 0);
            xPortaLivre.Start();
            int xPorta = ((IPEndPoint)xPortaLivre.LocalEndpoint).Port;
            xPortaLivre.Stop();
            xServidor = new ServidorApiBiometria(xPorta);
            xServidor.Iniciar();
            Settings.Default["UrlApi"] = xServidor.Url;
        }

        public string Pasta { get; }

        public static void Dedo(string xVariavel, string xDedo)
        {
            Environment.SetEnvironmentVariable(xVariavel, xDedo);
        }

        public void PararServidor()
        {
            xServidor?.Dispose();
            xServidor = null;
        }

        public void Dispose()
        {
            PararServidor();
            Dedo("CIDBIO_DEDO", null);
            Dedo("DPFP_DEDO", null);
            Environment.CurrentDirectory = xDiretorioAnterior;
        }

        #region Servidor

        private HttpClient Cliente()
        {
            HttpClient xCliente = new HttpClient { BaseAddress = new Uri(Settings.Default.UrlApi) };
            xCliente.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "teste");
            return xCliente;
        }

        public void Vincular(string xRef, string xChave, Dictionary<string, string> xCred = null)
        {
            string xCorpo = JsonConvert.SerializeObject(new { ChaveBiometria = xChave, Referencia = xRef, Credenciais = xCred });
            using (HttpClient xCliente = Cliente())
            {
                HttpResponseMessage xResposta = xCliente.PostAsync("api/biometria/cadastro/sistema?allowCreate=true",
                    new StringContent(xCorpo, Encoding.UTF8, "application/json")).Result;
                Assert.True(xResposta.IsSuccessStatusCode);
            }
        }

        public List<string> ChavesNoServidor(string xRef)
        {
            using (HttpClient xCliente = Cliente())
            {
                string xCorpo = xCliente.GetStringAsync("api/biometria/cadastro?Referencia=" + xRef + "&DataInicial=2000-01-01 00:00:00").Result;
                return JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(xCorpo).Select(x => x["Chave"]).ToList();
            }
        }

        #endregion

        public List<string> ChavesNoArquivo(Dispositivo xDispositivo)
        {
            string xArquivo = Path.Combine(Pasta, xDispositivo + ".txt");
            return JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(File.ReadAllText(xArquivo)).Select(x => x["Chave"]).ToList();
        }
    }

    /// <summary>
    /// Records every event of a reader, in order, and waits for the end of a job: OnSucesso, or a callback of kind
    /// ERROR_MESSAGEBOX, ERROR_INLINE or TIMEOUT.
    /// </summary>
    public sealed class Eventos
    {
        private readonly object xTrava = new object();
        private readonly List<string> xLista = new List<string>();
        private readonly ManualResetEventSlim xFim = new ManualResetEventSlim();
        private string xEventoFinal;

        public Eventos(IBiometria<BiometriaZenlenex> xBiometria)
        {
            xBiometria.OnSucesso += x => { Sucesso = x; Anotar("Sucesso", true); };
            xBiometria.OnCallback += (xMensagem, xTipo) => Anotar(xTipo + ": " + xMensagem, xTipo != TipoCalback.CALLBACK);
            xBiometria.OnDispositivoConectado += () => Anotar("Conectado", false);
            xBiometria.OnBiometriaCargaCadastrada += x => Anotar("Carga: " + x, false);
            xBiometria.OnComunicacaoApi += x => Anotar("Api: " + x, false);
        }

        public static readonly Dictionary<string, string> CredenciaisAna =
            new Dictionary<string, string> { { "IdLoja", "1" }, { "Login", "ana" }, { "Nome", "Ana" } };

        public BiometriaZenlenex Sucesso { get; private set; }

        /// <summary>
        /// Enrols the finger "ana" in reference R on that reader, with CredenciaisAna.
        /// </summary>
        public static void CadastrarAna(Dispositivo xDispositivo)
        {
            Ambiente.Dedo(xDispositivo == Dispositivo.ControlId ? "CIDBIO_DEDO" : "DPFP_DEDO", "ana");
            Assert.Equal("Sucesso", Executar(xDispositivo, x => x.LigarCadastro("R", CredenciaisAna), out _));
        }

        /// <summary>
        /// Runs one job on a reader of its own, as the example does.
        /// </summary>
        public static string Executar(Dispositivo xDispositivo, Action<BiometriaDevice<BiometriaZenlenex>> xJob, out Eventos xEventos)
        {
            return Executar(new BiometriaDevice<BiometriaZenlenex>(xDispositivo), xJob, out xEventos);
        }

        /// <summary>
        /// Runs the job, waits for its end, calls DesligarThread and gives the event that ended it.
        /// </summary>
        public static string Executar(BiometriaDevice<BiometriaZenlenex> xDevice, Action<BiometriaDevice<BiometriaZenlenex>> xJob, out Eventos xEventos)
        {
            xEventos = new Eventos(xDevice);
            xJob(xDevice);
            string xFim = xEventos.AguardarFim();
            xDevice.DesligarThread();
            return xFim;
        }

        public List<string> Lista
        {
            get { lock (xTrava) return xLista.ToList(); }
        }

        private void Anotar(string xEvento, bool xTermina)
        {
            lock (xTrava)
            {
                xLista.Add(xEvento);
                if (xTermina && xEventoFinal == null) xEventoFinal = xEvento;
            }
            if (xTermina) xFim.Set();
        }

        /// <summary>
        /// Waits (at most 30 s) for the end of the job and gives the event that ended it.
        /// </summary>
        public string AguardarFim()
        {
            Assert.True(xFim.Wait(TimeSpan.FromSeconds(30)), "o trabalho não terminou: " + string.Join(" | ", Lista));
            lock (xTrava) return xEventoFinal;
        }
    }
}
