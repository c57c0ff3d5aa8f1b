/*
 * The server's link between a biometric and a reference. Id is the target of DeleteVinculo and
 * BiometriaId the target of DeleteBiometria.
 */
using System;
using System.Collections.Generic;

namespace GalneLix.Code.ComunicacaoApi.Model
{
    internal class BiometriaVinculada
    {
        public Guid Id { get; set; }
        public string Referencia { get; set; }
        public Dictionary<string, string> Credenciais { get; set; }
        public virtual Guid BiometriaId { get; set; }
        public DateTime DInsert { get; set; }
        public DateTime? DUpdate { get; set; }
    }
}
