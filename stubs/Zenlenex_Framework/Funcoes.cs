// Stand-in for Zenlenex_Framework.Util.Funcoes of the maker's Zenlenex_Framework library: only the members that
// GalneLix.Code calls.
namespace Zenlenex_Framework.Util
{
    public static class Funcoes
    {
        /// <summary>
        /// The process's current directory, where AbstractBiometria keeps its files too.
        /// </summary>
        public static string CurrentDirectory => System.Environment.CurrentDirectory;
    }
}
