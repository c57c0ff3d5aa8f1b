/*
 * Drives a fingerprint sensor through background threads and reports every outcome through events
 * instead of return values or exceptions. A Ligar call records the reference, the mode and any
 * credentials, then starts ReadDevice, which retries the connection until it succeeds and then
 * starts ReadFinger. ReadFinger configures the buzzer and timeout, captures a finger, and then
 * verifies, enrolls or deletes against the locally stored template list and the remote API. The
 * threads coordinate through the shared flags ThreadLigada, VerificarDevice and Executing, and
 * through whether WaitDevice and WaitFinger still hold the running thread. Carga copies templates
 * from the API into the local file and stops when CargaLigada is cleared.
 */
namespace GalneLix.Code
{
  using System;
  using System.Threading;
  using System.Collections.Generic;
  using System.Linq;
  using Newtonsoft.Json;
  using GalneLix.Code.Model;
  using GalneLix.Code.Util;
  using GalneLix.Code.Interface;
  using GalneLix.Code.ComunicacaoApi.Model;
  using GalneLix.Code.ComunicacaoApi;
  using Zenlenex_Framework.Util;
  using ControliD;

  /// <summary>
  ///Métodos Para use do Control Id 
  ///BiometriaControlID<t></t></summary>
  /// <typeparam name="T">
  ///</typeparam>
  public class BiometriaControlID<T> : AbstractBiometria, IBiometria<T>
  where T : new()
  {
    public event Delegates<T>.Sucesso OnSucesso;
    public event Delegates<T>.Callback OnCallback;
    public event Delegates<T>.DispositivoConectado OnDispositivoConectado;
    public event Delegates<T>.BiometriaCargaCadastrada OnBiometriaCargaCadastrada;
    public event Delegates<T>.ComunicacaoApi OnComunicacaoApi;

    /// <summary>
    /// The explicit interface events add and remove handlers on the public events under objectLock,
    /// so subscribing through IBiometria&lt;T&gt; or through the class reaches the same handler
    /// list.
    /// </summary>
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

    /// <summary>
    /// ReadFinger keeps looping only while this field still holds its own thread, so replacing it
    /// or setting it to null ends that loop at its next check.
    /// </summary>
    private Thread WaitFinger;
    private Thread WaitDevice;
    private Thread ThreadCarga;
    private ComunicacaoAPIBiometria xApi = new ComunicacaoAPIBiometria();
    object objectLock = new object();

    private ControlIdBiometria xControlId = new ControlIdBiometria();

    /// <summary>
    /// Gates the ReadFinger loop: ReadDevice sets it true when it starts, and a successful action
    /// sets it false, so each Ligar call completes at most one action.
    /// </summary>
    private bool ThreadLigada;
    private bool VerificarDevice;
    private bool Executing;//Flag Boolean que verifica se a Thread está em execução, essa flag serve para fechar as threads de forma correta quando estamos no modo Cadastro e Exclusão.

    /// <summary>
    /// Counts the captures still needed during enrollment: LigarCadastro sets it to 3, AddBiometria
    /// lowers it after each capture (3, 2, 1, 0), and ReadFinger's error handlers put it back to 3.
    /// </summary>
    private int _VezesNecessariasParaCadastro;

    public bool CargaLigada { get; set; }
    public int VezesNecessariasParaCadastro 
    { 
      get => _VezesNecessariasParaCadastro;
      set => _VezesNecessariasParaCadastro = value; 
    }
    public string Referencia { get; set; }
    public Dictionary<string, string> Credenciais { get; set; }
    public Operacao Modo { get; set; }
    public Dispositivo Dispositivo => Dispositivo.ControlId;

    /// <summary>
    /// Creates WaitDevice without starting it, because each Ligar call replaces it with a fresh
    /// thread; messages from the API client are forwarded to OnComunicacaoApi.
    /// </summary>
    public BiometriaControlID()
    {
      WaitDevice = new Thread(ReadDevice);
      ThreadLigada = true;

      xApi.OnComunicacaoApi += InicioComunicacaoApi;
    }

    #region MetodosInterface
    /// <summary>
    ///Busca informações relativas ao Sensor de digitais da ControlID:Configurar modo de Funcionamento
    ///SwitchConfigs</summary>
    /// <returns>
    ///void</returns>
    private void SwitchConfigs()
    {
      // Verification gets a shorter timeout value than enrollment and deletion. Any other mode
      // leaves the buzzer and timeout unchanged.
      switch (Modo)
      {
        case Operacao.VERIFICAR:
          Buzzer(true);
          Timeout("3000");
          break;
        case Operacao.CADASTRAR:
          Buzzer(true);
          Timeout("5000");
          break;
        case Operacao.DELETAR:
          Buzzer(true);
          Timeout("5000");
          break;
      }
    }

    /// <summary>
    /// Carga checks this flag after adding each item, so the running load saves what it has
    /// gathered so far and returns false.
    /// </summary>
    public void DesligarCarga()
    {
      CargaLigada = false;
    }

    /// <summary>
    /// With IsOnBackground false the caller blocks until the load ends. In both cases the result
    /// arrives only as OnSucesso or OnCallback.
    /// </summary>
    public void RealizarCarga(string xRef, bool xCargaCompleta, bool IsOnBackground = true)
    {
      if (IsOnBackground)
      {
        ThreadCarga = new Thread(() => CargaThread(xRef, xCargaCompleta));//chama a Thread de Carga
        ThreadCarga.Start();
      }
      else
      {
        CargaThread(xRef, xCargaCompleta);
      }
    }

    /// <summary>
    /// Clears the reference on the API side first and then overwrites the local file with an empty
    /// list. A device-not-found error is dropped without any event. The disconnect runs after
    /// either catch.
    /// </summary>
    public void LimparBiometrias(string xRef)
    {
      try
      {
        xApi.LimparBiometriasReferencia(xRef);
        List<BiometriaFileJson> xListBioFile = new List<BiometriaFileJson>();

        SaveBiometriasFile(xListBioFile, Enum.GetName(typeof(Dispositivo),Dispositivo), true);
        OnSucesso?.Invoke(new T());
      }
      catch (ExceptionDispositivoControlId xDispositivo)
      {
        if (xDispositivo.TipoExceptionDispositivo != (int)RetCode.RetCodeDeviceNotFound)
          OnCallback?.Invoke(xDispositivo.Message, TipoCalback.ERROR_INLINE);

      }
      catch (Exception ex)
      {
        OnCallback?.Invoke(ex.Message, TipoCalback.ERROR_MESSAGEBOX);
      }
      Desconectar();
    }

    /// <summary>
    /// Works like LimparBiometrias: any exception becomes an OnCallback, except device-not-found,
    /// which is silent.
    /// </summary>
    private void CargaThread(string xRef, bool xCargaCompleta)
    {
      try
      {
        Carga(xApi.RealizarCargaBiometria(xRef, xCargaCompleta), xCargaCompleta);
        OnSucesso?.Invoke(new T());
      }
      catch (ExceptionDispositivoControlId xDispositivo)
      {
        if (xDispositivo.TipoExceptionDispositivo != (int)RetCode.RetCodeDeviceNotFound)
          OnCallback?.Invoke(xDispositivo.Message, TipoCalback.ERROR_INLINE);
      }
      catch (Exception ex)
      {
        OnCallback?.Invoke(ex.Message, TipoCalback.ERROR_MESSAGEBOX);
      }
      Desconectar();
    }

    /// <summary>
    /// The state is set before Start so that the new thread reads this call's reference and mode.
    /// Replacing WaitDevice also ends the loop of any earlier ReadDevice.
    /// </summary>
    public void LigarVerificao(string xRef)
    {
      Referencia = xRef;
      Modo = Operacao.VERIFICAR;
      WaitDevice = new Thread(ReadDevice);
      VerificarDevice = true;
      WaitDevice.Start();
    }

    public void LigarCadastro(string xRef, Dictionary<string,string> xCred)
    {
      Referencia = xRef;
      Credenciais = xCred;
      Modo = Operacao.CADASTRAR;
      VerificarDevice = true;
      // Resets the counter so that the enrollment starts from three required captures.
      VezesNecessariasParaCadastro = 3;
      WaitDevice = new Thread(ReadDevice);
      WaitDevice.Start();
    }

    public void LigaDeletar(string xRef)
    {
      Referencia = xRef;
      Modo = Operacao.DELETAR;
      WaitDevice = new Thread(ReadDevice);
      VerificarDevice = true;
      WaitDevice.Start();
    }

    /// <summary>
    /// Blocks the caller, polling every 100 and logging each wait, until the running action clears
    /// Executing, so no capture is cut off midway.
    /// </summary>
    public void DesligarThread()
    {
      ThreadLigada = false;
      VerificarDevice = false;
      // The running loops end at their next check, even when a later Ligar call sets the flags
      // again: each loop runs only while it is still the thread that the last Ligar started.
      WaitDevice = null;
      WaitFinger = null;
      Log.HabilitarLog = true;
      Log.SalvarLogDia("Digital", "Parada Solicitada - " + Executing);
      if (Executing)
      {
        while (Executing)
        {
          Thread.Sleep(100);
          Log.SalvarLogDia("Digital", "Aguardando Fim - " + Executing);
        }
      }
    }
    #endregion MetodosInterface

    #region Threads
    /// <summary>
    ///Thread principal, aqui é onde temos a Thread principal, dependendo das configurações enviada pelo developer e variavél Modo(Operação) o carrega de uma forma diferente.
    ///ReadFinger</summary>
    /// <returns>
    ///void</returns>
    private void ReadFinger()
    {
      string xRetornoJson = string.Empty;
      // The buzzer and timeout are set before the plug check. If the device is not plugged in, the
      // thread ends with no event and no disconnect.
      SwitchConfigs();
      if (DispositivoPlugado())
      {
        // An exception does not end the loop, so the same action is retried after 100 until it
        // succeeds or the thread is stopped or replaced.
        while (ThreadLigada && WaitFinger == Thread.CurrentThread)
        {
          try
          {
            Log.SalvarLogDia("Digital", "Inicio Acao: " + Modo.ToString());
            Executing = true;

            //Busca o Sensor da Digital 
            Conectar();
            switch (Modo)
            {
              #region MetodoVerificar
              case Operacao.VERIFICAR:
                Executing = true;
                // VerifyFinger returns the stored key that matched the captured finger. The API
                // then authenticates that key for the reference and returns the linked
                // credentials.
                string xChaveEncontrada = VerifyFinger();
                BiometriaVinculada xBioVerificada = xApi.AutenticarChave(Referencia, xChaveEncontrada);
                xRetornoJson = JsonConvert.SerializeObject(xBioVerificada.Credenciais);
                break;
              #endregion MetodoVerificar

              #region MetodoCadastro
              case Operacao.CADASTRAR:
                Executing = true;
                string xChaveCriada = AddBiometria();
                // The merged template is linked on the API, and then a partial load for the same
                // reference rewrites the local file so that the new template can be matched later.
                BiometriaVinculada xBioCadastrada = xApi.VincularBiometria(Referencia, Credenciais, xChaveCriada);
                Carga(xApi.RealizarCargaBiometria(Referencia, false), false);
                xRetornoJson = JsonConvert.SerializeObject(xBioCadastrada.Credenciais);
                break;
              #endregion MetodoCadastro

              #region MetodoDeletar
              case Operacao.DELETAR:
                Executing = true;
                // The finger is identified first, and then every stored template that matches the
                // identified key is removed.
                string xChaveDeletar = VerifyFinger();
                DeleteFinger(xChaveDeletar);
                xRetornoJson = JsonConvert.SerializeObject(new T());
                break;
              #endregion MetodoDeletar
            }

            // DELETAR has no credentials to return, so it sends a fresh T.
            OnSucesso?.Invoke(JsonConvert.DeserializeObject<T>(xRetornoJson));
            // Clearing the flag ends the loop after one success. Another action needs another
            // Ligar call.
            ThreadLigada = false;
            Executing = false;
            Log.SalvarLogDia("Digital", "Fim Acao");
          }
          catch (ExceptionDispositivoControlId xDispositivo)
          {
            // Resets the capture counter so that the next attempt asks for three captures again.
            VezesNecessariasParaCadastro = 3;
            Executing = false;
            Log.SalvarLogDia("Digital", "Fim Acao - Catch Disp");
            // Timeouts have their own callback type so that the caller can tell them apart from
            // other device errors.
            if (xDispositivo.TipoExceptionDispositivo == (int)RetCode.RetCodeTimeout)
            {
              OnCallback?.Invoke(xDispositivo.Message, TipoCalback.TIMEOUT);
            }
            else
            {
              OnCallback?.Invoke(xDispositivo.Message, TipoCalback.ERROR_INLINE);
            }
          }
          catch (Exception e)
          {
            Executing = false;
            Log.SalvarLogDia("Digital", "Fim Acao - Catch");
            OnCallback?.Invoke(e.Message, TipoCalback.ERROR_MESSAGEBOX);
            VezesNecessariasParaCadastro = 3;
          }
          Thread.Sleep(100);

        }
        Log.SalvarLogDia("Digital", "Comando Desconectar");
        Desconectar();//Método fecha conexão
      }
    }

    private void ReadDevice()
    {
      // This becomes true only after a successful Conectar, so the finger thread is never started
      // if the loop was ended by DesligarThread or by a newer Ligar call.
      bool xCarregar = false;
      // Re-arms the finger loop, which a previous success or DesligarThread left false.
      ThreadLigada = true;
      // This retries the connection every 100 ms until it succeeds, or until a later Ligar call
      // replaces this thread. Only a successful connection starts the finger-reading thread.
      while (VerificarDevice && WaitDevice == Thread.CurrentThread)
      {
        try
        {
          Conectar();
          // Subscribers are told that the sensor is ready before the finger thread begins
          // capturing.
          OnDispositivoConectado?.Invoke();
          VerificarDevice = false;
          xCarregar = true;
        }
        catch (ExceptionDispositivoControlId e)
        {
          OnCallback?.Invoke(e.Message, TipoCalback.ERROR_INLINE);
        }
        catch (Exception e)
        {
          OnCallback?.Invoke(e.Message, TipoCalback.ERROR_MESSAGEBOX);
        }
        Thread.Sleep(100);
      }
      if (xCarregar)
      {
        WaitFinger = new Thread(ReadFinger);//chama a Thread de leitura da Biometria
        WaitFinger.Start();
      }
    }
    #endregion Threads

    #region Delegates API

    public void InicioComunicacaoApi(string xMensagem)
    {
      OnComunicacaoApi?.Invoke(xMensagem);
    }

    #endregion


    #region MetodosIsolados
    /// <summary>
    /// Any exception means not plugged in. On success the connection opened here is not closed.
    /// </summary>
    public bool DispositivoPlugado()
    {
      try
      {
        xControlId.Conectar();
        return true;
      }
      catch (Exception)
      {
        return false;
      }

    }

    /// <summary>
    /// Both catches rethrow, so callers still receive ExceptionDispositivoControlId as a separate
    /// type and can read its TipoExceptionDispositivo.
    /// </summary>
    public void Conectar()
    {
      try
      {
        xControlId.Conectar();
      }
      catch (ExceptionDispositivoControlId xDispositivo)
      {
        throw xDispositivo;
      }
      catch (Exception e)
      {
        throw e;
      }
    }

    public void Desconectar()
    {
      try
      {
        // Returns early when the device reports success. Otherwise the method ends at the same
        // point, so the returned value has no further effect.
        if(xControlId.Desconectar())
          return;
      }
      catch (ExceptionDispositivoControlId xDispositivo)
      {
        throw xDispositivo;
      }
      catch (Exception e)
      {
        throw e;
      }
    }

    /// <summary>
    /// Captures one template and compares it with every stored key. The loop does not stop at a
    /// match, so the last match wins: if keys A, B and C are stored and B and C match, C is
    /// returned. Match errors on one entry are ignored. If nothing matches, the method throws a
    /// device exception, which ReadFinger reports through OnCallback.
    /// </summary>
    private string VerifyFinger()
    {
      string xRetorno = string.Empty;
      try
      {
        Conectar();
        string xBioCapturada = xControlId.CapturarTemplate();

        List<BiometriaFileJson> xListBio = ReadBiometriasFile(Enum.GetName(typeof(Dispositivo), Dispositivo.ControlId));

        foreach (BiometriaFileJson xBioJson in xListBio)
        {
          try
          {
            bool xEncontrado = xControlId.MatchTemplate(xBioJson.Chave, xBioCapturada);
            if (xEncontrado)
            {
              xRetorno = xBioJson.Chave;
            }
          }catch{ }
        }

        if (string.IsNullOrEmpty(xRetorno))
        {
          throw new ExceptionDispositivoControlId("Biometria não identificada");
        }
      }
      catch (ExceptionDispositivoControlId xDispositivo)
      {
        throw xDispositivo;
      }
      catch (Exception e)
      {
        throw e;
      }

      return xRetorno;
    }

    /// <summary>
    /// Takes three captures and merges them into one template. After each capture it lowers the
    /// counter and raises OnDispositivoConectado, so a listener can prompt for the next touch. A
    /// failed capture leaves the counter partly lowered until ReadFinger's catch resets it.
    /// </summary>
    private string AddBiometria()
    {
      string template = string.Empty;
      try
      {
        Conectar();
        //Captura e cria Template 1
        string template1 = xControlId.CapturarTemplate();
        VezesNecessariasParaCadastro -= 1;
        OnDispositivoConectado?.Invoke();
        //Captura e cria Template 2
        string template2 = xControlId.CapturarTemplate();
        VezesNecessariasParaCadastro -= 1;
        OnDispositivoConectado?.Invoke();
        //Captura e cria Template 3
        string template3 = xControlId.CapturarTemplate();
        VezesNecessariasParaCadastro -= 1;
        OnDispositivoConectado?.Invoke();
        //Cria Template para Funcionario.
        template = xControlId.MergeTemplate(template1, template2, template3);
      }
      catch (ExceptionDispositivoControlId xDispositivo)
      {
        throw xDispositivo;
      }
      catch (Exception e)
      {
        throw e;
      }

      return template;
    }

    /// <summary>
    /// Gathers every stored key that matches the given template, then removes all entries with
    /// those keys from the list. For keys X, Y and Z where X and Z match, the API links for X and Z
    /// are deleted and the saved list is [Y].
    /// </summary>
    private void DeleteFinger(string template)
    {
      try
      {
        List<BiometriaFileJson> xListBio = ReadBiometriasFile(Enum.GetName(typeof(Dispositivo), Dispositivo.ControlId));
        List<string> xListFileToDelete = new List<string>();
        foreach (BiometriaFileJson xBioJson in xListBio)
        {
          try
          {
            if (xControlId.MatchTemplate(template, xBioJson.Chave))
            {
              xListFileToDelete.Add(xBioJson.Chave);
            }
          }
          catch (Exception) { }
        }

        foreach (var item in xListFileToDelete)
        {
          xListBio.RemoveAll(x => x.Chave == item);
        }

        // With no match, neither the API nor the local file is touched.
        if (xListFileToDelete.Count > 0)
        {
          foreach (var item in xListFileToDelete)
          {
            xApi.DeletarVinculo(Referencia, item, true);
          }
          SaveBiometriasFile(xListBio, Enum.GetName(typeof(Dispositivo), Dispositivo.ControlId), true);
        }
      }
      catch (ExceptionDispositivoControlId xDispositivo)
      {
        throw xDispositivo;
      }
      catch (Exception e)
      {
        throw e;
      }
    }

    /// <summary>
    /// CargaLigada is set true at the start, so an earlier DesligarCarga does not stop a new load.
    /// The stop check runs after the current item is added, so a load stopped while handling item 3
    /// saves three entries. The progress messages run from "1 de N" to "N de N".
    /// </summary>
    private bool Carga(IList<Biometria> xBios, bool xCargaCompleta)
    {
      int xCount = 1;
      CargaLigada = true;
      List<BiometriaFileJson> xListaBio = new List<BiometriaFileJson>();
      foreach (Biometria xBio in xBios)
      {
        xListaBio.Add(new BiometriaFileJson { 
          Chave = xBio.Chave
        });
        if (!CargaLigada)
        {
          SaveBiometriasFile(xListaBio, Enum.GetName(typeof(Dispositivo), Dispositivo), xCargaCompleta);
          return false;
        }
        OnBiometriaCargaCadastrada?.Invoke(string.Format("{0} de {1} Biometrias cadastradas", xCount,xBios.Count));
        xCount++;
      }
      SaveBiometriasFile(xListaBio, Enum.GetName(typeof(Dispositivo), Dispositivo), xCargaCompleta);

      return true;
    }

    private void Buzzer(bool xLigado)
    {
      xControlId.Buzzer(xLigado);
    }

    private void Timeout(string xTimeout)
    {
      xControlId.Timeout(xTimeout);
    }

    #endregion MetodosIsolados
  }
}
