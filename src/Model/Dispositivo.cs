/*
 * Identifies the reader type; its name labels the saved print list.
 */
namespace GalneLix.Code.Model
{
    public enum Dispositivo
    {
        ControlId,
        DigitalPersona
    }
}
