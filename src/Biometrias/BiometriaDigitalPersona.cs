/*
 * Drives a DigitalPersona fingerprint reader through three handlers (enroll, verify, delete) and
 * reports results through events typed by T. A start method stops every handler, clears
 * ParadaSolicitada and starts one handler, which later calls back into Template, Verified or
 * Deleted. Those callbacks call the remote API through xApi, then raise OnSucesso, or raise
 * OnCallback and retry after a pause. ParadaSolicitada is the shared state that retry paths check
 * before restarting capture, and DesligarThread is what sets it. Carga fetches print keys from the
 * API and passes them to SaveBiometriasFile, inherited from AbstractBiometria, with CargaLigada
 * acting as a cancel switch.
 */
using Newtonsoft.Json;
using GalneLix.Code.ClassesDispositivos;
using GalneLix.Code.ComunicacaoApi;
using GalneLix.Code.Interface;
using GalneLix.Code.Model;
using GalneLix.Code.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GalneLix.Code.Biometrias
{
    public class BiometriaDigitalPersona<T> : AbstractBiometria, IBiometria<T> where T : new()
    {
        #region Variaveis

        /// <summary>
        /// Each handler is built once in the constructor and reused. Every start method calls
        /// DesligarThread first, so only one handler is started at a time.
        /// </summary>
        private readonly DigitalPersonaEnrollHandler HandlerEnroll;
        private readonly DigitalPersonaVerifyHandler HandlerVerify;
        private readonly DigitalPersonaDeleteHandler HandlerDelete;
        /// <summary>
        /// Every remote call goes through this one instance. Its OnComunicacaoApi is forwarded to
        /// this class's event in the constructor.
        /// </summary>
        private ComunicacaoAPIBiometria xApi = new ComunicacaoAPIBiometria();
        /// <summary>
        /// Serializes subscribe and unsubscribe calls made through the explicit IBiometria&lt;T&gt;
        /// event accessors below.
        /// </summary>
        object objectLock = new object();

        #endregion

        #region Eventos

        /// <summary>
        /// These public events hold the delegate lists. The explicit interface accessors below add
        /// to and remove from the same fields, so a handler subscribed through either the class or
        /// the interface is invoked.
        /// </summary>
        public event Delegates<T>.Sucesso OnSucesso;
        public event Delegates<T>.Callback OnCallback;
        public event Delegates<T>.DispositivoConectado OnDispositivoConectado;
        public event Delegates<T>.BiometriaCargaCadastrada OnBiometriaCargaCadastrada;
        public event Delegates<T>.ComunicacaoApi OnComunicacaoApi;

        event Delegates<T>.Sucesso IBiometria<T>.OnSucesso
        {
            add
            {
                lock (objectLock)
                {
                    OnSucesso += value;
                }
            }

            remove
            {
                lock (objectLock)
                {
                    OnSucesso -= value;
                }
            }
        }

        event Delegates<T>.Callback IBiometria<T>.OnCallback
        {
            add
            {
                lock (objectLock)
                {
                    OnCallback += value;
                }
            }

            remove
            {
                lock (objectLock)
                {
                    OnCallback -= value;
                }
            }
        }

        event Delegates<T>.DispositivoConectado IBiometria<T>.OnDispositivoConectado
        {
            add
            {
                lock (objectLock)
                {
                    OnDispositivoConectado += value;
                }
            }

            remove
            {
                lock (objectLock)
                {
                    OnDispositivoConectado -= value;
                }
            }
        }

        event Delegates<T>.BiometriaCargaCadastrada IBiometria<T>.OnBiometriaCargaCadastrada
        {
            add
            {
                lock (objectLock)
                {
                    OnBiometriaCargaCadastrada += value;
                }
            }

            remove
            {
                lock (objectLock)
                {
                    OnBiometriaCargaCadastrada -= value;
                }
            }
        }

        event Delegates<T>.ComunicacaoApi IBiometria<T>.OnComunicacaoApi
        {
            add
            {
                lock (objectLock)
                {
                    OnComunicacaoApi += value;
                }
            }

            remove
            {
                lock (objectLock)
                {
                    OnComunicacaoApi -= value;
                }
            }
        }

        #endregion

        #region Propriedade

        public string Referencia { get; set; }
        public System.Collections.Generic.Dictionary<string, string> Credenciais { get; set; }
        public Model.Operacao Modo { get; set; }
        /// <summary>
        /// Always DigitalPersona. Enum.GetName on this value is the name passed to
        /// SaveBiometriasFile.
        /// </summary>
        public Dispositivo Dispositivo { get => Dispositivo.DigitalPersona; }
        public bool CargaLigada { get; set; }
        /// <summary>
        /// The count is the enroller's own, so a write changes nothing.
        /// </summary>
        public int VezesNecessariasParaCadastro { get => (int)HandlerEnroll.Enroller.FeaturesNeeded; set { } }
        /// <summary>
        /// Set to true by DesligarThread and to false by each start method. Retry paths read it
        /// after their 5-second waits, so a stop requested during a wait is honoured.
        /// </summary>
        private bool ParadaSolicitada { get; set; }

        #endregion

        /// <summary>
        /// Wires every handler callback to this class. Only the delete and verify handlers forward
        /// finger touches, so enrollment never shows the "Buscando Biometria..." status.
        /// </summary>
        public BiometriaDigitalPersona() : base()
        {
            HandlerEnroll = new DigitalPersonaEnrollHandler();
            HandlerVerify = new DigitalPersonaVerifyHandler();
            HandlerDelete = new DigitalPersonaDeleteHandler();

            xApi.OnComunicacaoApi += new ComunicacaoAPIBiometria.InicioComunicacaoApi(InicioComunicacaoApi);
            HandlerEnroll.OnTemplate += new DigitalPersonaEnrollHandler.OnTemplateEventHandler(Template);
            HandlerVerify.OnVerify += new DigitalPersonaVerifyHandler.OnVerifyEventHandler(Verified);
            HandlerDelete.OnDelete += new DigitalPersonaDeleteHandler.OnDeleteHandler(Deleted);

            HandlerEnroll.OnReaderConnected += new CapturerHandler.ReaderConnected(DispositivoConectado);
            HandlerVerify.OnReaderConnected += new CapturerHandler.ReaderConnected(DispositivoConectado);
            HandlerDelete.OnReaderConnected += new CapturerHandler.ReaderConnected(DispositivoConectado);

            HandlerDelete.OnFingerTouched += new CapturerHandler.FingerTouched(FingerTouched);
            HandlerVerify.OnFingerTouched += new CapturerHandler.FingerTouched(FingerTouched);
        }

        #region Retornos

        /// <summary>
        /// Called by the enroll handler with the captured template, or with null. On success it
        /// links the new key to Referencia and Credenciais, reloads the partial key list, stops all
        /// handlers and reports a new T. On null or on an exception it blocks the calling thread
        /// for 5 seconds, then restarts enrollment unless a stop was requested.
        /// </summary>
        private void Template(DPFP.Template template)
        {
            try
            {
                if (template != null)
                {
                    // Capture is stopped before the remote calls, so the reader is not still
                    // enrolling while the print is linked and the local file is reloaded. The
                    // stop flag is set only once they succeed, so a failure can restart capture.
                    HandlerEnroll.Stop();
                    // The key sent to the API comes from this object, which is built from the raw
                    // template bytes.
                    BiometriaFileJson bioFile = new BiometriaFileJson(template.Bytes);
                    xApi.VincularBiometria(Referencia, Credenciais, bioFile.Chave);
                    // False requests a partial load. Carga's return value is ignored, so a
                    // DesligarCarga call during this reload still ends in OnSucesso.
                    Carga(xApi.RealizarCargaBiometria(Referencia, false), false);
                    DesligarThread();
                    OnSucesso?.Invoke(new T());
                }
                else
                {
                    HandlerEnroll.Stop();
                    OnCallback?.Invoke("Error ao capturar, tente novamente", TipoCalback.ERROR_INLINE);
                    Thread.Sleep(5000);
                    if (!ParadaSolicitada) HandlerEnroll.Start();
                }
            }
            catch (Exception ex)
            {
                OnCallback?.Invoke(ex.Message, TipoCalback.ERROR_INLINE);
                HandlerEnroll.Stop();
                Thread.Sleep(5000);
                if (!ParadaSolicitada)
                {
                    HandlerEnroll.Start();
                    // Only the exception path raises OnDispositivoConectado after a restart; the
                    // null-template path does not.
                    OnDispositivoConectado?.Invoke();
                }
            }
        }

        /// <summary>
        /// Called by the verify handler. False means no match; true means chave matched. The
        /// credentials returned by the API are serialized to JSON and deserialized into T, so T's
        /// properties must line up with those JSON names. On failure this method neither stops nor
        /// restarts the verify handler; DelayMessage only raises a signal later.
        /// </summary>
        private void Verified(bool status, string chave)
        {
            try
            {
                if (status)
                {
                    var xVinculo = xApi.AutenticarChave(Referencia, chave);
                    OnSucesso?.Invoke(JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(xVinculo.Credenciais)));
                    // Runs after OnSucesso, so subscribers are notified before capture is stopped
                    // here.
                    DesligarThread();
                }
                else
                {
                    OnCallback?.Invoke("Biometria não identificada, tente novamente", TipoCalback.ERROR_INLINE);
                    DelayMessage();
                }
            }
            catch (Exception ex)
            {
                OnCallback?.Invoke(ex.Message, TipoCalback.ERROR_INLINE);
                DelayMessage();
            }
        }

        /// <summary>
        /// Called by the delete handler with the matched keys; an empty list means no match. Each
        /// key is deleted remotely one at a time. If a deletion throws, the earlier deletions stay
        /// done and the handler restarts at once, with no 5-second wait.
        /// </summary>
        private void Deleted(List<string> chaves)
        {
            try
            {
                if (chaves.Count > 0)
                {
                    HandlerDelete.Stop();
                    foreach (var chave in chaves)
                    {
                        xApi.DeletarVinculo(Referencia, chave, true);
                    }
                    DesligarThread();
                    OnSucesso?.Invoke(new T());
                }
                else
                {
                    OnCallback?.Invoke("Biometria não identificada, tente novamente", TipoCalback.ERROR_INLINE);
                    DelayMessage();
                }
            }
            catch (Exception ex)
            {
                OnCallback?.Invoke(ex.Message, TipoCalback.ERROR_MESSAGEBOX);
                if (!ParadaSolicitada) HandlerDelete.Start();
                // Raised whether or not the handler was restarted.
                OnDispositivoConectado?.Invoke();
            }
        }

        private void DispositivoConectado()
        {
            OnDispositivoConectado?.Invoke();
        }

        private void FingerTouched()
        {
            OnCallback?.Invoke("Buscando Biometria...", TipoCalback.CALLBACK);
        }

        #endregion

        #region Metodos

        /// <summary>
        /// Does nothing. The reader is only used through the handlers started by the start methods.
        /// </summary>
        public void Conectar()
        {
        }

        public void Desconectar()
        {
            DesligarThread();
        }

        public void DesligarCarga()
        {
            CargaLigada = false;
        }

        /// <summary>
        /// The flag is set before the handlers stop, so a retry path that checks it after its wait
        /// will not restart capture.
        /// </summary>
        public void DesligarThread()
        {
            ParadaSolicitada = true;
            HandlerEnroll.Stop();
            HandlerDelete.Stop();
            HandlerVerify.Stop();
        }

        /// <summary>
        /// Builds a new reader collection on each call. Any exception from the SDK is reported as
        /// no reader.
        /// </summary>
        public bool DispositivoPlugado()
        {
            try
            {
                var dispositivos = new DPFP.Capture.ReadersCollection();
                return dispositivos.Count > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Each start method follows the same order: store the inputs, stop everything (which sets
        /// the stop flag), clear the flag, then start one handler. If the flag were not cleared
        /// after DesligarThread, the retry paths would never restart capture.
        /// </summary>
        public void LigaDeletar(string xRef)
        {
            Referencia = xRef;
            DesligarThread();
            ParadaSolicitada = false;
            HandlerDelete.Start();
        }

        public void LigarCadastro(string xRef, System.Collections.Generic.Dictionary<string, string> xCred)
        {
            Referencia = xRef;
            Credenciais = xCred;
            DesligarThread();
            ParadaSolicitada = false;
            HandlerEnroll.Start();
        }

        public void LigarVerificao(string xRef)
        {
            Referencia = xRef;
            DesligarThread();
            ParadaSolicitada = false;
            HandlerVerify.Start();
        }

        /// <summary>
        /// Clears the remote prints for xRef, then saves an empty list as a complete load,
        /// replacing the local list. Runs on the caller's thread.
        /// </summary>
        public void LimparBiometrias(string xRef)
        {
            try
            {
                xApi.LimparBiometriasReferencia(xRef);
                SaveBiometriasFile(new List<BiometriaFileJson>(), Enum.GetName(typeof(Dispositivo), Dispositivo), true);
                OnSucesso?.Invoke(new T());

            }
            catch (Exception ex)
            {
                OnCallback?.Invoke(ex.Message, TipoCalback.ERROR_INLINE);
            }
        }

        /// <summary>
        /// When IsOnBackground is true, the load runs on a new Thread whose IsBackground keeps its
        /// default of false, so it can keep the process alive until it finishes.
        /// </summary>
        public void RealizarCarga(string xRef, bool xCargaCompleta, bool IsOnBackground = true)
        {
            if (IsOnBackground)
            {
                Thread thread = new Thread(() => CargaThread(xRef, xCargaCompleta));
                thread.Start();
            }
            else
            {
                CargaThread(xRef, xCargaCompleta);
            }
        }

        /// <summary>
        /// Raises OnSucesso even when Carga stopped early because of DesligarCarga.
        /// </summary>
        private void CargaThread(string xRef, bool xCargaCompleta)
        {
            try
            {
                Carga(xApi.RealizarCargaBiometria(xRef, xCargaCompleta), xCargaCompleta);
                OnSucesso?.Invoke(new T());
            }
            catch (Exception ex)
            {
                OnCallback?.Invoke(ex.Message, TipoCalback.ERROR_MESSAGEBOX);
            }
        }

        /// <summary>
        /// Sets CargaLigada to true on entry, so a DesligarCarga call made before the load starts
        /// has no effect. Only Chave is copied from each item. Example with 5 keys, cancelled after
        /// "2 de 5" is raised: key 3 is added, the check fails, 3 keys are saved and false is
        /// returned. An empty input raises no progress, saves an empty list and returns true.
        /// </summary>
        private bool Carga(IList<GalneLix.Code.ComunicacaoApi.Model.Biometria> xBios, bool xCargaCompleta)
        {
            int xContador = 1;
            CargaLigada = true;

            var lsBiometria = new List<BiometriaFileJson>();
            foreach (var xBio in xBios)
            {
                lsBiometria.Add(new BiometriaFileJson() { Chave = xBio.Chave });
                if (!CargaLigada)
                {
                    SaveBiometriasFile(lsBiometria, Enum.GetName(typeof(Dispositivo), Dispositivo), xCargaCompleta);
                    return false;
                }
                OnBiometriaCargaCadastrada?.Invoke(string.Format("{0} de {1} Biometrias cadastradas", xContador, xBios.Count));
                xContador++;
            }

            SaveBiometriasFile(lsBiometria, Enum.GetName(typeof(Dispositivo), Dispositivo), xCargaCompleta);
            return true;
        }

        /// <summary>
        /// Public so xApi's event can be bound to it; it relays the message unchanged.
        /// </summary>
        public void InicioComunicacaoApi(string xMensagem)
        {
            OnComunicacaoApi?.Invoke(xMensagem);
        }

        /// <summary>
        /// Runs on the thread pool and is not awaited, so the calling callback returns at once.
        /// After 5 seconds it raises OnDispositivoConectado unless a stop was requested.
        /// </summary>
        private void DelayMessage()
        {
            Task task = Task.Run(async () =>
            {
                await Task.Delay(5000);
                if (!ParadaSolicitada) OnDispositivoConectado?.Invoke();
            });
        }

        #endregion
    }
}
