/*
 * Chooses one concrete fingerprint implementation and exposes it through the same IBiometria<T>
 * interface, forwarding every property and method to it and raising its events again from this
 * object's own events. The parameterless constructor tries each Dispositivo value in enum order
 * and keeps the first instance whose device reports as plugged in. If none does, the last instance
 * created is kept. The forwarders are subscribed only after the choice is made, so handlers must
 * be attached to this object. DataUltimaCarga is the one member with logic of its own, and it
 * queries the API directly.
 */
namespace GalneLix.Code
{
  using Interface;
  using System;
  using System.Collections.Generic;
  using Code.ComunicacaoApi;
  using Biometrias;

  /// <summary>
  ///Classe que simula Métodos Gerais Para ControlId e Corporacional 
  ///BiometriaDevice<t></t></summary>
  /// <typeparam name="T">
  ///</typeparam>
  public class BiometriaDevice<T> : IBiometria<T>
  where T : new()
  {
    /// <summary>
    /// Holds the single inner implementation chosen by the constructor. Every property, method and
    /// event of this class passes through it.
    /// </summary>
    private IBiometria<T> _IBiometria;

    /// <summary>
    /// A separate API client used only by DataUltimaCarga, apart from the one inside the inner
    /// implementation.
    /// </summary>
    private ComunicacaoAPIBiometria xApi = new ComunicacaoAPIBiometria();
    object objectLock = new object();

    /// <summary>
    ///Construtor que verifica Qual device esta disponivel
    ///BiometriaDevice<t></t></summary>
    /// <typeparam name="T">
    ///</typeparam>
    public BiometriaDevice()
    {
      //Iteração que compara com a enum de device e verifica quais estão conectados no momento.
      foreach (Model.Dispositivo xDispositivo in Enum.GetValues(typeof(Model.Dispositivo)))
      {
        // Each loop pass replaces the previous candidate. An enum value with no case in
        // InstanciarBiometria makes the whole constructor throw.
        InstanciarBiometria(xDispositivo);
        if (_IBiometria.DispositivoPlugado())
        {
          break;
        }
      }

      // Only the final instance gets the forwarding handlers. Candidates that were tried and
      // discarded are never subscribed.
      InstanciarEventos();
    }

    /// <summary>
    /// Skips the plug check and uses the given device even if it is not connected.
    /// </summary>
    public BiometriaDevice(Model.Dispositivo dispositivo)
    {
      InstanciarBiometria(dispositivo);

      InstanciarEventos();
    }

    /// <summary>
    /// Connects each inner event to a method that raises the same event on this object, so
    /// subscribers never touch the inner instance.
    /// </summary>
    private void InstanciarEventos()
    {
      _IBiometria.OnSucesso += OnSucessoBio;
      _IBiometria.OnCallback += OnCallbackBio;
      _IBiometria.OnDispositivoConectado += OnDispositivoConectadoBio;
      _IBiometria.OnComunicacaoApi += OnComunicacaoApiBio;
      _IBiometria.OnBiometriaCargaCadastrada += OnBiometriaCargaCadastradaBio;
    }

    private void InstanciarBiometria(Model.Dispositivo dispositivo)
    {
      try
      {
        switch (dispositivo)
        {
          case Model.Dispositivo.ControlId:
            _IBiometria = new BiometriaControlID<T>();//Instancia Biometria do Control Id  
            break;

          case Model.Dispositivo.DigitalPersona:
            _IBiometria = new BiometriaDigitalPersona<T>();//Instância Biometria DigitalPersona
            break;

          default:
            throw new Exception("dispositivo não homologado");
        }
      }
      catch (Exception ex)
      {
        // Every failure, including an unsupported device, is wrapped in a generic Exception whose
        // inner exception carries the cause.
        throw new Exception("Error, motivo:", ex);
      }
    }

    /// <summary>
    /// These properties store nothing here. Reads and writes go straight to the inner
    /// implementation.
    /// </summary>
    public string Referencia
    {
      get => _IBiometria.Referencia;
      set => _IBiometria.Referencia = value;
    }
    public Dictionary<string,string> Credenciais
    {
      get => _IBiometria.Credenciais;
      set => _IBiometria.Credenciais = value;
    }

    public Model.Operacao Modo
    {
      get => _IBiometria.Modo;
      set => _IBiometria.Modo = value;
    }

    public Model.Dispositivo Dispositivo => _IBiometria.Dispositivo;

    public bool CargaLigada
    {
      get => _IBiometria.CargaLigada;
      set => _IBiometria.CargaLigada = value;
    }

    public int VezesNecessariasParaCadastro 
    {
      get => _IBiometria.VezesNecessariasParaCadastro;
      set => _IBiometria.VezesNecessariasParaCadastro = value;
    }

    public event Delegates<T>.Sucesso OnSucesso;
    /// <summary>
    /// The interface events add and remove handlers on the public events under objectLock, so both
    /// kinds of subscription share one handler list.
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
    /// <summary>
    /// With BiometriaControlID as the inner implementation, these calls come from its worker
    /// threads, so handlers attached here run on those threads.
    /// </summary>
    public void OnSucessoBio(T xRetorno)
    {
      OnSucesso?.Invoke(xRetorno);
    }

    public event Delegates<T>.Callback OnCallback;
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
    public void OnCallbackBio(string xMensagem, Model.TipoCalback xModoMensagem)
    {
      OnCallback?.Invoke(xMensagem, xModoMensagem);
    }

    public event Delegates<T>.DispositivoConectado OnDispositivoConectado;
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
    public void OnDispositivoConectadoBio()
    {
      OnDispositivoConectado?.Invoke();
    }

    public event Delegates<T>.BiometriaCargaCadastrada OnBiometriaCargaCadastrada;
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
    public void OnBiometriaCargaCadastradaBio(string xRetorno)
    {
      OnBiometriaCargaCadastrada?.Invoke(xRetorno);
    }

    public event Delegates<T>.ComunicacaoApi OnComunicacaoApi;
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
    public void OnComunicacaoApiBio(string xMensagem)
    {
      OnComunicacaoApi?.Invoke(xMensagem);
    }

    public void Conectar()
    {
      _IBiometria.Conectar();
    }

    /// <summary>
    /// In the custom format, "/" is replaced by the current culture's date separator, so the text
    /// depends on the culture.
    /// </summary>
    public string DataUltimaCarga()
    {
      return xApi.GetDateUltimaCarga().ToString("MM/dd/yyyy HH:mm");
    }

    public void Desconectar()
    {
      _IBiometria.Desconectar();
    }

    public void DesligarCarga()
    {
      _IBiometria.DesligarCarga();
    }

    /// <summary>
    /// With BiometriaControlID as the inner implementation, this blocks until any running capture
    /// action has finished.
    /// </summary>
    public void DesligarThread()
    {
      _IBiometria.DesligarThread();
    }

    public bool DispositivoPlugado()
    {
      return _IBiometria.DispositivoPlugado();
    }

    public void LigaDeletar(string xRef)
    {
      _IBiometria.LigaDeletar(xRef);
    }

    public void LigarCadastro(string xRef, Dictionary<string,string> xCred)
    {
      _IBiometria.LigarCadastro(xRef, xCred);
    }

    public void LigarVerificao(string xRef)
    {
      _IBiometria.LigarVerificao(xRef);
    }

    public void LimparBiometrias(string xRef)
    {
      _IBiometria.LimparBiometrias(xRef);
    }

    /// <summary>
    /// Forwards the background flag unchanged, so the inner implementation decides whether the load
    /// runs on its own thread.
    /// </summary>
    public void RealizarCarga(string xRef, bool xCargaCompleta, bool IsOnBackground = true)
    {
      _IBiometria.RealizarCarga(xRef, xCargaCompleta, IsOnBackground);
    }
  }
}
