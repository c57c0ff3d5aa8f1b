/*
 * The three reader operations: matching, enrolling and deleting prints.
 */
namespace GalneLix.Code.Model
{
    public enum Operacao
    {
        VERIFICAR,
        CADASTRAR,
        DELETAR
    }
}
