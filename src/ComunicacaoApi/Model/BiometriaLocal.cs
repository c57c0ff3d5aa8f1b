/*
 * Root of biometriaLocal.json: the retention window in hours and the cached linked biometrics.
 */
using System.Collections.Generic;

namespace GalneLix.Code.ComunicacaoApi.Model
{
    internal class BiometriaLocal
    {
        public int HorasLocais { get; set; } = 168; //Uma Semana
        public List<BiometriaVinculadaLocal> Biometrias { get; set; } = new List<BiometriaVinculadaLocal>();
    }
}
