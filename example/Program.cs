namespace GalneLix.Code.Example
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using Newtonsoft.Json;
  using GalneLix.Code.Model;

  /// <summary>
  /// How a host program uses the library: one job on one reader, every event printed as it comes.
  /// mono GalneLix.Code.Example.exe &lt;device&gt; &lt;command&gt; &lt;reference&gt; [Key=Value ...]
  /// </summary>
  internal static class Program
  {
    private const string Uso = "uso: GalneLix.Code.Example.exe <ControlId|DigitalPersona|auto> <carga|carga-parcial|cadastrar|verificar|deletar|limpar|data|plugado> <referencia> [Chave=Valor ...]";

    private static readonly ManualResetEventSlim xFim = new ManualResetEventSlim();
    private static bool xSucesso;
    private static BiometriaZenlenex xRetorno;

    private static int Main(string[] args)
    {
      if (args.Length < 2)
      {
        Console.Error.WriteLine(Uso);
        return 2;
      }

      string xRef = args.Length > 2 ? args[2] : string.Empty;
      Dictionary<string, string> xCred = args.Skip(3)
        .Select(x => x.Split(new[] { '=' }, 2))
        .ToDictionary(x => x[0], x => x.Length > 1 ? x[1] : string.Empty);

      BiometriaDevice<BiometriaZenlenex> xDevice = args[0] == "auto"
        ? new BiometriaDevice<BiometriaZenlenex>()
        : new BiometriaDevice<BiometriaZenlenex>((Dispositivo)Enum.Parse(typeof(Dispositivo), args[0], true));

      #region Eventos

      xDevice.OnSucesso += xBio =>
      {
        Console.WriteLine("OnSucesso");
        xRetorno = xBio;
        xSucesso = true;
        xFim.Set();
      };
      xDevice.OnCallback += (xMensagem, xTipo) =>
      {
        Console.WriteLine("OnCallback [" + xTipo + "] " + xMensagem);
        if (xTipo != TipoCalback.CALLBACK) xFim.Set();
      };
      xDevice.OnDispositivoConectado += () => Console.WriteLine("OnDispositivoConectado (faltam " + xDevice.VezesNecessariasParaCadastro + ")");
      xDevice.OnBiometriaCargaCadastrada += xMensagem => Console.WriteLine("OnBiometriaCargaCadastrada " + xMensagem);
      xDevice.OnComunicacaoApi += xMensagem => Console.WriteLine("OnComunicacaoApi " + xMensagem);

      #endregion

      #region Comando

      switch (args[1])
      {
        case "carga":
          xDevice.RealizarCarga(xRef, true);
          break;
        case "carga-parcial":
          xDevice.RealizarCarga(xRef, false);
          break;
        case "cadastrar":
          xDevice.LigarCadastro(xRef, xCred);
          break;
        case "verificar":
          xDevice.LigarVerificao(xRef);
          break;
        case "deletar":
          xDevice.LigaDeletar(xRef);
          break;
        case "limpar":
          xDevice.LimparBiometrias(xRef);
          break;
        case "data":
          Console.WriteLine(xDevice.DataUltimaCarga());
          return 0;
        case "plugado":
          Console.WriteLine(xDevice.Dispositivo + " " + xDevice.DispositivoPlugado());
          return 0;
        default:
          Console.Error.WriteLine(Uso);
          return 2;
      }

      #endregion

      if (!xFim.Wait(TimeSpan.FromSeconds(30))) Console.WriteLine("Tempo esgotado");
      xDevice.DesligarThread();
      Console.WriteLine(JsonConvert.SerializeObject(xRetorno));
      return xSucesso ? 0 : 1;
    }
  }
}
