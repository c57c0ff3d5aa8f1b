/*
 * How a message reaches the user: dialog, inline, timeout or status.
 */
namespace GalneLix.Code.Model
{
    public enum TipoCalback
    {
        ERROR_MESSAGEBOX,
        ERROR_INLINE,
        TIMEOUT,
        CALLBACK
    }
}
