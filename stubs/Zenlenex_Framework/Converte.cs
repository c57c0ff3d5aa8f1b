// Stand-in for Zenlenex_Framework.Util.Converte of the maker's Zenlenex_Framework library: only the members that
// GalneLix.Code calls.
namespace Zenlenex_Framework.Util
{
    public static class Converte
    {
        public static int ToInt(bool xValor)
        {
            return xValor ? 1 : 0;
        }
    }
}
