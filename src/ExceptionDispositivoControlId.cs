namespace GalneLix.Code
{
  using System;

  /// <summary>
  /// A failure of the Control iD reader. TipoExceptionDispositivo holds the device's RetCode as int.
  /// </summary>
  public class ExceptionDispositivoControlId : Exception
  {
    public int TipoExceptionDispositivo { get; }

    public ExceptionDispositivoControlId(string xMensagem) : base(xMensagem)
    {
    }

    public ExceptionDispositivoControlId(string xMensagem, int xTipo) : base(xMensagem)
    {
      TipoExceptionDispositivo = xTipo;
    }
  }
}
