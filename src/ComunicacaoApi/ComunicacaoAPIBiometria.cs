/*
 * Talks to the biometric HTTP API and keeps a local JSON cache of authenticated links. Each
 * request method first pushes a status message through OnComunicacaoApi. It then builds a new
 * HttpClient from the configured base URL, adds the Authorization header and sends its request
 * through ComunicacaoHelper. It returns the data, or throws a message chosen by whether the helper
 * reported an error or nothing came back. A successful carga stores its request time in
 * application settings so later loads can be incremental. Authentication results are cached in
 * biometriaLocal.json so that a failed server call can fall back to a recent copy.
 */
using Newtonsoft.Json;
using GalneLix.Code.ComunicacaoApi.Model;
using GalneLix.Code.Properties;
using Zenlenex_Framework.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace GalneLix.Code.ComunicacaoApi
{
    internal class ComunicacaoAPIBiometria
    {
        public delegate void InicioComunicacaoApi(string Mensagem);

        /// <summary>
        /// Raised with a short status text at the start of each server operation, and handlers run
        /// on the calling thread before the request goes out.
        /// </summary>
        public event InicioComunicacaoApi OnComunicacaoApi;

        /// <summary>
        /// The time is stored as text in the current culture's default format and saved at once, so
        /// GetDateUltimaCarga must parse it under the same culture.
        /// </summary>
        private void SetDateUltimaCarga(DateTime data)
        {
            Settings.Default.DataUltimaCarga = data.ToString();

            Settings.Default.Save();
        }

        public DateTime GetDateUltimaCarga()
        {
            DateTime.TryParse(Settings.Default.DataUltimaCarga, out DateTime result);

            // A missing or unparsable setting leaves result at DateTime.MinValue. That value
            // becomes now minus 50 years, so a first load asks for everything.
            if (result == default)
            {
                result = DateTime.Now.AddYears(-50);
            }

            return result;
        }

        /// <summary>
        /// Downloads the biometrics of a reference that changed since a start time. The start is 50
        /// years back when xCargaCompleta is true, and otherwise the last saved carga time.
        /// </summary>
        public IList<Biometria> RealizarCargaBiometria(string xReferencia, bool xCargaCompleta)
        {
            try
            {
                DateTime DataInicial = xCargaCompleta ? DateTime.Now.AddYears(-50) : GetDateUltimaCarga();
                // The time is taken before the request, so the next incremental load starts from
                // when this one was sent and covers records changed while it ran.
                DateTime xDataRequisicao = DateTime.Now;

                OnComunicacaoApi?.Invoke("Buscando biometrias no servidor");

                ComunicacaoApi api = new ComunicacaoApi(new Uri(Urls.Url_API));

                var Request = api.Registro_GerarHttpCliente();

                HttpClient HttpClientDefault = Request.HttpClientDefault;

                ComunicacaoHelper.Registro_InserirAuthorization(HttpClientDefault, "Authorization", Urls.Auth());

                var xResposta = ComunicacaoHelper.Get<IList<Biometria>, object>(HttpClientDefault, Urls.Carga(xReferencia, DataInicial));

                if (xResposta.Data != null)
                {
                    // Only a response with data moves the saved time forward. On failure the old
                    // start is kept, so the next load repeats the same window.
                    SetDateUltimaCarga(xDataRequisicao);

                    return xResposta.Data;
                }
                else
                {
                    // A set ExceptionCustom means the server answered with an error; otherwise
                    // nothing came back and the timeout message is used.
                    throw new Exception(xResposta.ExceptionCustom != null ? Exceptions.ExceptionCarga() : Exceptions.ExceptionTimeout());
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        #region Biometria Local

        /// <summary>
        /// A missing file gives an empty cache with the default window, and nothing is written.
        /// </summary>
        private BiometriaLocal RetornaBiometriasLocais()
        {
            if (!File.Exists(Path.Combine(Funcoes.CurrentDirectory, "biometriaLocal.json")))
            {
                return new BiometriaLocal();
            }

            var bios = JsonConvert.DeserializeObject<BiometriaLocal>(
                File.ReadAllText(Path.Combine(Funcoes.CurrentDirectory, "biometriaLocal.json")));
            // Expired entries are dropped on every read. For example, with HorasLocais 168, an
            // entry stored 170 hours ago is removed.
            bios.Biometrias
                .RemoveAll(x => x.DataArmazenamento < DateTime.Now.AddHours(bios.HorasLocais * -1));

            // The pruned list is written back at once, so every read also rewrites the file.
            SalvarListBiometriaLocal(bios);

            return bios;
        }

        /// <summary>
        /// Returns the first unexpired cached entry with this key, or null if there is none.
        /// </summary>
        private BiometriaVinculadaLocal RetornaBiometriaLocal(string xChave)
        {
            var bios = RetornaBiometriasLocais();

            var result = bios.Biometrias.Where(x => x.Chave == xChave);

            if (result.Count() == 0)
                return null;

            return result.FirstOrDefault();
        }

        private void SalvarBiometriaLocal(BiometriaVinculada biometria, string xChave)
        {
            var bios = RetornaBiometriasLocais();

            // Any older entry with the same key is replaced, so the cache holds at most one entry
            // per key.
            if (bios.Biometrias.Exists(x => x.Chave == xChave))
            {
                bios.Biometrias.RemoveAll(x => x.Chave == xChave);
            }

            // A JSON round trip copies every BiometriaVinculada property into a new instance of
            // the local subclass.
            var xBiometriaLocal = JsonConvert.DeserializeObject<BiometriaVinculadaLocal>(
                JsonConvert.SerializeObject(biometria));

            xBiometriaLocal.Chave = xChave;
            // This timestamp is what RetornaBiometriasLocais measures expiry against.
            xBiometriaLocal.DataArmazenamento = DateTime.Now;

            bios.Biometrias.Add(xBiometriaLocal);

            SalvarListBiometriaLocal(bios);
        }

        private void SalvarListBiometriaLocal(BiometriaLocal bio)
        {
            // Each save overwrites the whole file with the serialized cache.
            string path = Path.Combine(Funcoes.CurrentDirectory, "biometriaLocal.json");

            File.WriteAllText(path, JsonConvert.SerializeObject(bio));
        }

        #endregion Biometria Local
        #region Métodos Usados em Clientes de Produção

        /// <summary>
        /// Asks the server which link the scanned key belongs to for this reference. A success
        /// refreshes the local cache. A null result falls back to an entry cached within the last
        /// HorasLocais hours before throwing.
        /// </summary>
        public BiometriaVinculada AutenticarChave(string xReferencia, string xRetFinger)
        {
            try
            {
                OnComunicacaoApi?.Invoke("Autenticando Biometria");

                var api = new ComunicacaoApi(new Uri(Urls.Url_API));

                var Request = api.Registro_GerarHttpCliente();

                HttpClient HttpClientDefault = Request.HttpClientDefault;

                ComunicacaoHelper.Registro_InserirAuthorization(HttpClientDefault, "Authorization", Urls.Auth());

                var xResposta = ComunicacaoHelper.Post<BiometriaVinculada, object>(HttpClientDefault, Urls.AutenticarChave(),
                    new ParametrosAutenticar() { Chave = xRetFinger, Referencia = xReferencia });

                if (xResposta.Data != null)
                {
                    SalvarBiometriaLocal(xResposta.Data, xRetFinger);
                    return xResposta.Data;
                }
                else
                {
                    BiometriaVinculadaLocal biometricResult = RetornaBiometriaLocal(xRetFinger);

                    if (biometricResult != null)
                        return biometricResult;
                    else
                        throw new Exception(xResposta.ExceptionCustom != null ? Exceptions.ExceptionAutenticar() : Exceptions.ExceptionTimeout());
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Links the scanned key to the reference with the given credentials, and the URL sets
        /// allowCreate=true. There is no caching and no fallback, so null data always throws.
        /// </summary>
        public BiometriaVinculada VincularBiometria(string xReferencia, Dictionary<string, string> xAuth, string xRetFinger)
        {
            try
            {
                OnComunicacaoApi?.Invoke("Vinculando biometria ao cadastro");

                var api = new ComunicacaoApi(new Uri(Urls.Url_API));

                var Request = api.Registro_GerarHttpCliente();

                HttpClient HttpClientDefault = Request.HttpClientDefault;

                ComunicacaoHelper.Registro_InserirAuthorization(HttpClientDefault, "Authorization", Urls.Auth());

                var xResposta = ComunicacaoHelper.Post<BiometriaVinculada, object>(HttpClientDefault, Urls.VincularBiometria(),
                    new ParametrosVincularBiometria() { ChaveBiometria = xRetFinger, Credenciais = xAuth, Referencia = xReferencia });

                if (xResposta.Data != null)
                {
                    return xResposta.Data;
                }
                else
                {
                    throw new Exception(xResposta.ExceptionCustom != null ? Exceptions.ExceptionVincular() : Exceptions.ExceptionTimeout());
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Works in two steps. It first authenticates the key against the reference to find its
        /// link. It then deletes either the biometric by BiometriaId (the default) or only the link
        /// by Id. It returns true or throws, so false is never returned.
        /// </summary>
        public bool DeletarVinculo(string xReferencia, string xRetFinger, bool xDeletarBiometria = true)
        {
            try
            {
                OnComunicacaoApi?.Invoke("Deletando biometria no servidor");

                var api = new ComunicacaoApi(new Uri(Urls.Url_API));

                var Request = api.Registro_GerarHttpCliente();

                HttpClient HttpClientDefault = Request.HttpClientDefault;

                ComunicacaoHelper.Registro_InserirAuthorization(HttpClientDefault, "Authorization", Urls.Auth());

                var xResposta = ComunicacaoHelper.Post<BiometriaVinculada, object>(HttpClientDefault, Urls.AutenticarChave(),
                    new ParametrosAutenticar() { Chave = xRetFinger, Referencia = xReferencia });

                if (xResposta.Data != null)
                {
                    try
                    {
                        var xRespostaDelete = ComunicacaoHelper.Delete<string, object>(HttpClientDefault,
                            xDeletarBiometria ? Urls.DeleteBiometria(xResposta.Data.BiometriaId) : Urls.DeleteVinculo(xResposta.Data.Id));

                        // The delete response body is ignored, and only an error reported by the
                        // helper counts.
                        if (xRespostaDelete.ExceptionCustom != null)
                        {
                            throw new Exception(Exceptions.ExceptionDeletar());
                        }
                    }
                    catch (Exception exc)
                    {
                        throw exc;
                    }

                    return true;
                }
                else
                {
                    // Reached when the key could not be resolved to a link, so nothing was
                    // deleted.
                    throw new Exception(xResposta.ExceptionCustom != null ? Exceptions.ExceptionDeletar() : Exceptions.ExceptionTimeout());
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Sends one DELETE to the given endpoint on a client that is already authorized, and
        /// throws the deletion message if the helper reports an error.
        /// </summary>
        private void DeletarBiometriaOuVinculo(HttpClient xHttpClient, string endpoint)
        {
            try
            {
                var xResposta = ComunicacaoHelper.Delete<string, object>(xHttpClient, endpoint);

                if (xResposta.ExceptionCustom != null)
                {
                    throw new Exception(Exceptions.ExceptionDeletar());
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Sends one DELETE to the link endpoint filtered by Referencia. Like DeletarVinculo, it
        /// returns true or throws.
        /// </summary>
        public bool LimparBiometriasReferencia(string xReferencia)
        {
            try
            {
                OnComunicacaoApi?.Invoke("Limpando biometrias no servidor");

                var api = new ComunicacaoApi(new Uri(Urls.Url_API));

                var Request = api.Registro_GerarHttpCliente();

                HttpClient HttpClientDefault = Request.HttpClientDefault;

                ComunicacaoHelper.Registro_InserirAuthorization(HttpClientDefault, "Authorization", Urls.Auth());

                var xResposta = ComunicacaoHelper.Delete<string, object>(HttpClientDefault, Urls.LimparBiometriasVinculadasReferencia(xReferencia));

                if (xResposta.ExceptionCustom != null)
                {
                    throw new Exception(Exceptions.ExceptionDeletar());
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }

            return true;
        }

        #endregion Métodos Usados em Clientes de Produção

        /// <summary>
        /// Relative endpoints, resolved against the base URL from settings. Referencia values are
        /// placed into query strings as they are.
        /// </summary>
        private struct Urls
        {
            /// <summary>
            /// Read from settings on every access, so a changed setting applies from the next
            /// request.
            /// </summary>
            public static string Url_API => Settings.Default.UrlApi;

            public static string Carga(string xReferencia, DateTime DataInicial)
            {
                return $"api/biometria/cadastro?Referencia={xReferencia}&DataInicial={DataInicial.ToString("yyyy-MM-dd HH:mm:ss")}";
            }

            public static string AutenticarChave()
            {
                return $"api/biometria/sistema";
            }

            public static string DeleteBiometria(Guid Id)
            {
                return $"api/biometria/cadastro/{Id}";
            }

            public static string DeleteVinculo(Guid Id)
            {
                return $"api/biometria/cadastro/sistema/{Id}";
            }

            public static string VincularBiometria()
            {
                return $"api/biometria/cadastro/sistema?allowCreate=true";
            }

            public static string LimparBiometriasVinculadasReferencia(string Referencia)
            {
                return $"api/biometria/cadastro/sistema?Referencia={Referencia}";
            }

            /// <summary>
            /// Builds "@" followed by the Base64 of a fixed string's ISO-8859-1 bytes, and
            /// recomputes it on each call.
            /// </summary>
            public static string Auth()
            {
                return $"@{Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes("API_TOKEN_PLACEHOLDER"))}";
            }
        }

        /// <summary>
        /// User-facing messages thrown by the request methods. The deletion and authentication
        /// messages tell the user to run a carga to resync.
        /// </summary>
        private struct Exceptions
        {
            public static string ExceptionDeletar()
            {
                return $"Ocorreu um Erro ao Deletar, tente realizar uma carga para sincronizar as biometrias";
            }

            public static string ExceptionVincular()
            {
                return $"Ocorreu um Erro ao Vincular Biometria, tente novamente mais tarde";
            }

            public static string ExceptionAutenticar()
            {
                return $"Ocorreu um Erro ao realizar a verificação da biometria, tente realizar uma carga para sincronizar as biometrias";
            }

            public static string ExceptionCarga()
            {
                return $"Ocorreu um Erro ao realizar a carga das biometrias, tente novamente mais tarde";
            }

            public static string ExceptionTimeout()
            {
                return $"Sem resposta do Servidor";
            }
        }
    }
}
