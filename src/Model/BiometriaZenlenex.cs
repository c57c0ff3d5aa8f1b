/*
 * Plain data class with IdLoja, Login and Nome and no logic.
 */
namespace GalneLix.Code.Model
{
    public class BiometriaZenlenex
    {
        public int IdLoja { get; set; }
        public string Login { get; set; }
        public string Nome { get; set; }
    }
}
