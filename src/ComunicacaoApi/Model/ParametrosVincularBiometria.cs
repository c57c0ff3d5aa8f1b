/*
 * Request body for linking: key, reference and a credential dictionary sent to the server.
 */
using System.Collections.Generic;

namespace GalneLix.Code.ComunicacaoApi.Model
{
    internal class ParametrosVincularBiometria
    {
        public string ChaveBiometria { get; set; }
        public string Referencia { get; set; }
        public Dictionary<string, string> Credenciais { get; set; }
    }
}
