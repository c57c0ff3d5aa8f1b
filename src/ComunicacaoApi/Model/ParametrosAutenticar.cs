/*
 * Authentication request body: the inherited key plus the reference.
 */
namespace GalneLix.Code.ComunicacaoApi.Model
{
    internal class ParametrosAutenticar : ChaveBiometria
    {
        public string Referencia { get; set; }
    }
}
