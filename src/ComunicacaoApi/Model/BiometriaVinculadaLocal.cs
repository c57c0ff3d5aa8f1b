/*
 * Cached link that also keeps the key it was authenticated with and when it was stored.
 */
using System;

namespace GalneLix.Code.ComunicacaoApi.Model
{
    internal class BiometriaVinculadaLocal : BiometriaVinculada
    {
        public string Chave { get; set; }
        public DateTime DataArmazenamento { get; set; }
    }
}
