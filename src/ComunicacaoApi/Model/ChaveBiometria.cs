/*
 * Base request body that carries only the biometric key string.
 */
namespace GalneLix.Code.ComunicacaoApi.Model
{
    internal class ChaveBiometria
    {
        public string Chave { get; set; }
    }
}
