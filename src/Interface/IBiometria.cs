/*
 * Contract for a fingerprint device that callers can drive without knowing the reader type, with
 * results delivered as T. A caller subscribes to the events, then starts verify, enroll or delete
 * for a reference. Outcomes arrive through OnSucesso or OnCallback; load and clear methods sync
 * the stored prints with the server.
 */
using GalneLix.Code.Model;
using System.Collections.Generic;

namespace GalneLix.Code.Interface
{

    public interface IBiometria<T> where T : new()
    {
        #region Eventos

        event Delegates<T>.Sucesso OnSucesso;
        event Delegates<T>.Callback OnCallback;
        event Delegates<T>.DispositivoConectado OnDispositivoConectado;
        event Delegates<T>.BiometriaCargaCadastrada OnBiometriaCargaCadastrada;
        event Delegates<T>.ComunicacaoApi OnComunicacaoApi;


        #endregion

        #region Propriedade

        string Referencia { get; set; }
        Dictionary<string, string> Credenciais { get; set; }
        Operacao Modo { get; set; }
        Dispositivo Dispositivo { get; }
        bool CargaLigada { get; set; }
        /// <summary>
        /// Implementations may derive this from the reader and ignore writes.
        /// </summary>
        int VezesNecessariasParaCadastro { get; set; }

        #endregion

        #region Metodos

        void DesligarCarga();
        void RealizarCarga(string xRef, bool xCargaCompleta, bool IsOnBackground = true);
        void LimparBiometrias(string xRef);
        void LigarVerificao(string xRef);
        void LigarCadastro(string xRef, Dictionary<string, string> xCred);
        void LigaDeletar(string xRef);
        void DesligarThread();
        bool DispositivoPlugado();
        void Conectar();
        void Desconectar();

        #endregion
    }
}
