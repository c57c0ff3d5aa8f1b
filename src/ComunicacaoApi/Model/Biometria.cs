/*
 * Server biometric record, deserialized as the list returned by the carga.
 */
using System;

namespace GalneLix.Code.ComunicacaoApi.Model
{

    internal class Biometria
    {
        public Guid Id { get; set; }
        public string Chave { get; set; }
    }
}
