// Stand-in for the Control iD iDBio SDK's ConfigParam: the parameters that GalneLix.Code sets.
namespace ControliD
{
    public enum ConfigParam
    {
        BeepOn,
        LiveFingerTimeout
    }
}
