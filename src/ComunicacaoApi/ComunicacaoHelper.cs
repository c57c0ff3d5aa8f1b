/*
 * Adds blocking HTTP verb helpers to HttpClient that return one six-part tuple: parsed success
 * body, parsed error body, status code, raw response, a success flag and a message. Each verb
 * waits on the async call with .Result, then hands the response to Registro_RetornaResultado,
 * which reads the body and picks the Response or Error type by status code. Request bodies come
 * from Registro_GerarContent, which turns an object into UTF-8 JSON through Registro_Serialize. A
 * thrown exception, such as a network failure, becomes InternalServerError with a null response
 * and the exception message, so no real HTTP reply stands behind that status.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Text;

namespace GalneLix.Code.ComunicacaoApi
{
    static class ComunicacaoHelper
    {

        public static (Response Data, Error ExceptionCustom, System.Net.HttpStatusCode statusCode, HttpResponseMessage mensagem, bool succYesno, string mensagemErro)
            Get<Response, Error>(this HttpClient HttpCliente, string EndPoint)
            where Response : class
            where Error : class
        {
            try
            {
                // .Result blocks the calling thread until the reply arrives, and failures surface
                // wrapped in an AggregateException, so mensagemErro holds the wrapper's message
                // rather than the inner one's.
                HttpResponseMessage HttpResponse = HttpCliente.GetAsync(EndPoint).Result;

                return Registro_RetornaResultado<Response, Error>(HttpResponse);

            }
            catch (Exception ex)
            {
                return (null, null, HttpStatusCode.InternalServerError, null, false, ex.Message);
            }

        }
        public static (Response Data, Error ExceptionCustom, System.Net.HttpStatusCode statusCode, HttpResponseMessage mensagem, bool succYesno, string mensagemErro)
            Post<Response, Error>(this HttpClient HttpCliente, string EndPoint, object Objeto)
            where Response : class
            where Error : class
        {
            try
            {


                HttpResponseMessage HttpResponse;

                HttpContent HttpContente = null;

                // A null Objeto posts with no content at all, and an HttpContent is sent as is so
                // callers can post form or binary bodies; anything else is serialized to JSON.
                if (Objeto != null)
                {
                    try
                    {

                        if (Objeto is HttpContent)
                        {
                            HttpContente = (HttpContent)Objeto;
                        }
                        else
                        {
                            var xRetornoContent = Registro_GerarContent(Objeto);
                            // A failed serialization returns before any request is sent.
                            if (!xRetornoContent.SucYesNo)
                                return (null, null, HttpStatusCode.InternalServerError, null, false, xRetornoContent.mensagemErro);
                            HttpContente = xRetornoContent.content;
                        }
                    }
                    catch
                    {
                        HttpContente = Registro_GerarContent(Objeto).content;
                    }
                }

                HttpResponse = HttpCliente.PostAsync(EndPoint, HttpContente).Result;

                return Registro_RetornaResultado<Response, Error>(HttpResponse);


            }
            catch (Exception ex)
            {
                return (null, null, HttpStatusCode.InternalServerError, null, false, ex.Message);
            }
        }
        public static (Response Response, Error error, System.Net.HttpStatusCode statusCode, HttpResponseMessage mensagem, bool succYesno, string mensagemErro)
          Put<Response, Error>(this HttpClient HttpCliente, string EndPoint, object Objeto)
          where Response : class
          where Error : class
        {
            try
            {
                (StringContent content, bool SucYesNo, string mensagemErro) retornocontent = Registro_GerarContent(Objeto);
                var content = retornocontent.content;
                var succYesno = retornocontent.SucYesNo;
                var mensagemErro = retornocontent.mensagemErro;

                // A failed serialization sends nothing and returns its message.
                if (!succYesno)
                    return (null, null, HttpStatusCode.InternalServerError, null, false, mensagemErro);

                var response = HttpCliente.PutAsync(EndPoint, content).Result;

                return Registro_RetornaResultado<Response, Error>(response);

            }
            catch (Exception ex)
            {
                return (null, null, HttpStatusCode.InternalServerError, null, false, ex.Message);
            }
        }
        public static (Response Response, Error error, System.Net.HttpStatusCode statusCode, HttpResponseMessage mensagem, bool succYesno, string mensagemErro)
          Patch<Response, Error>(this HttpClient HttpCliente, string EndPoint, object Objeto)
          where Response : class
          where Error : class
        {
            try
            {
                // PATCH gets its own request with an absolute URI made by plain string joining: a
                // BaseAddress ending in a slash plus a relative EndPoint gives the full path, and
                // with no BaseAddress the EndPoint alone must be absolute or the Uri constructor
                // throws into the catch.
                HttpRequestMessage r = new HttpRequestMessage(new HttpMethod("PATCH"), new Uri(HttpCliente.BaseAddress?.ToString() + EndPoint));
                if (Objeto != null)
                {
                    var content = Registro_GerarContent(Objeto);
                    // If serialization fails, the PATCH still goes out with no body rather than
                    // returning the error.
                    if (content.SucYesNo)
                        r.Content = content.content;
                }
                var x = HttpCliente.SendAsync(r).Result;
                return Registro_RetornaResultado<Response, Error>(x);

            }
            catch (Exception ex)
            {
                return (null, null, HttpStatusCode.InternalServerError, null, false, ex.Message);
            }
        }

        public static (Response Data, Error ExceptionCustom, System.Net.HttpStatusCode statusCode, HttpResponseMessage mensagem, bool succYesno, string mensagemErro)
         Delete<Response, Error>(this HttpClient HttpCliente, string EndPoint)
         where Response : class
         where Error : class
        {
            try
            {


                var response = HttpCliente.DeleteAsync(EndPoint).Result;

                return Registro_RetornaResultado<Response, Error>(response);

            }
            catch (Exception ex)
            {
                return (null, null, HttpStatusCode.InternalServerError, null, false, ex.Message);
            }
        }
        /// <summary>
        /// On success the same client comes back for chaining; a header that Add rejects gives null
        /// instead of the client.
        /// </summary>
        public static HttpClient Registro_InserirHeader(this HttpClient HttpCliente, string Name, string Value)
        {
            try
            {
                HttpCliente.DefaultRequestHeaders.Add(Name, Value);

                return HttpCliente;

            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// TryAddWithoutValidation does not check the format and its bool result is not used, so
        /// the same client is returned on every path.
        /// </summary>
        public static HttpClient Registro_InserirAuthorization(this HttpClient HttpCliente, string Name = "Authorization", string Value = "")
        {
            try
            {
                HttpCliente.DefaultRequestHeaders.TryAddWithoutValidation(Name, Value);
                return HttpCliente;
            }
            catch (Exception ex)
            {
                return HttpCliente;
            }
        }

        /// <summary>
        /// The first element carries the JSON. It is null on failure.
        /// </summary>
        internal static (string json, bool SucYesNo, string _mensagem) Registro_Serialize(object Objeto)
        {
            try
            {
                string json = JsonConvert.SerializeObject(Objeto);
                return (json, true, "Sucesso");
            }
            catch (Exception ex)
            {
                return (null, false, ex.Message);
            }
        }

        /// <summary>
        /// Returns the parsed object with true, or null with false and the parser's message when
        /// the text is not valid JSON for T.
        /// </summary>
        internal static (T resultado, bool SucYesNo, string _mensagem) Registro_Deserialize<T>(string Text) where T : class
        {
            try
            {
                T obj = JsonConvert.DeserializeObject<T>(Text);
                return (obj, true, "Sucesso");
            }
            catch (Exception ex)
            {
                return (null, false, ex.Message);
            }
        }

        internal static (StringContent content, bool SucYesNo, string mensagemErro) Registro_GerarContent(object Objeto)
        {
            try
            {
                StringContent content;

                // Non-null objects become UTF-8 JSON with an application/json content type; null
                // becomes an empty StringContent with the default text content type.
                if (Objeto != null)
                {
                    // If Registro_Serialize fails, json is null and the StringContent constructor
                    // throws, which lands in the catch and reports failure with that exception's
                    // message.
                    string json = Registro_Serialize(Objeto).json;
                    content = new StringContent(json, Encoding.UTF8, "application/json");
                }
                else
                {
                    content = new StringContent("");
                }

                return (content, true, "Sucesso");
            }
            catch (Exception ex)
            {
                return (null, false, ex.Message);
            }


        }

        /// <summary>
        /// The HttpResponseMessage itself is returned as the fourth element, so callers can read
        /// headers or the reason phrase; it is not disposed here.
        /// </summary>
        internal static (Response Response, Error error, System.Net.HttpStatusCode statusCode, HttpResponseMessage mensagem, bool succYesno, string mensagemErro) Registro_RetornaResultado<Response, Error>(HttpResponseMessage HttpResponse)
            where Response : class
            where Error : class
        {
            // IsSuccessStatusCode covers 200 through 299; the body is read either way so error
            // replies can still be parsed.
            if (HttpResponse.IsSuccessStatusCode)
            {
                var body = HttpResponse.Content.ReadAsStringAsync().Result;

                (Response t, bool SucYesNo, string _mensagem) resultado;
                resultado = Registro_Deserialize<Response>(body);

                // Here succYesno and the message come from parsing, so a 2xx reply whose body is
                // not valid JSON for Response returns false with the parser's message.
                return (resultado.t, null, HttpResponse.StatusCode, HttpResponse, resultado.SucYesNo, resultado._mensagem);
            }
            else
            {
                var body = HttpResponse.Content.ReadAsStringAsync().Result;
                (Error t, bool SucYesNo, string _mensagem) resultado;
                resultado = Registro_Deserialize<Error>(body);

                // On a non-2xx reply succYesno is always false and the message is the Error parse
                // result: a 404 whose body parses as Error gives a filled Error, false and
                // "Sucesso".
                return (null, resultado.t, HttpResponse.StatusCode, HttpResponse, false, resultado._mensagem);
            }
        }
    }
}
