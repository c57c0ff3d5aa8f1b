/*
 * Delegate signatures for callbacks, nested in a generic class so Sucesso can carry a T; the
 * others don't use T.
 */
using GalneLix.Code.Model;


namespace GalneLix.Code.Interface
{
    public class Delegates<T> where T : new()
    {
        public delegate void Sucesso(T xRetorno);
        public delegate void Callback(string xMensagem, TipoCalback xModoMensagem);
        public delegate void BiometriaCargaCadastrada(string xRetorno);
        public delegate void ComunicacaoApi(string xMensagem);
        public delegate void DispositivoConectado();
    }
}
