/*
 * Builds an HttpClient bound to one base URI and adds default headers to it, reporting each step
 * as a tuple of value, message and success flag instead of throwing. Registro_GerarHttpCliente
 * sets TLS 1.2 and certificate checking, then returns a client that asks for JSON, and the two
 * header methods then add headers to that client.
 */
using GalneLix.Code.ComunicacaoApi;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;

namespace GalneLix.Code.ComunicacaoApi {
    internal class ComunicacaoApi {
        public ComunicacaoApi(Uri ApiUrl) {
            this.ApiUrl = ApiUrl;
        }
        private readonly Uri ApiUrl;
        /// <summary>
        /// Accepts a server certificate only when the platform found no policy errors, such as a
        /// name mismatch, a bad chain or a missing certificate.
        /// </summary>
        private static bool ValidarCertificado(
  object sender,
  X509Certificate certificate,
  X509Chain chain,
  System.Net.Security.SslPolicyErrors policyErrors) {
            return policyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        public (HttpClient HttpClientDefault, string, bool) Registro_GerarHttpCliente() {
            try {
                // Both ServicePointManager settings are static, so they affect every connection in
                // the process, and the handler is appended again on each call.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback += ValidarCertificado;
                HttpClient Cliente = new HttpClient {
                    BaseAddress = ApiUrl
                };
                Cliente.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                return (Cliente, "Sucesso", true);
            } catch (Exception e) {
                return (null, "Houve um Problema Para gera o HttpClient Motivo: " + e.Message, false);
            }
        }
        public (bool, string) Registro_InserirAuthorization(ref HttpClient HttpCliente, string Name = "Authorization", string Value = "") {
            try {
                // TryAddWithoutValidation skips header-format checks, so a value such as a scheme
                // plus token goes in as given.
                HttpCliente.DefaultRequestHeaders.TryAddWithoutValidation(Name, Value);
                return (true, "Sucesso");
            } catch (Exception E) {
                return (false, E.Message);
            }
        }
        public (bool, string) Registro_InserirHeader(ref HttpClient HttpCliente, string Name, string Value) {
            try {
                // Add checks the header name and value and throws on a bad format or a
                // content-only header; the exception message is returned instead.
                HttpCliente.DefaultRequestHeaders.Add(Name, Value);
                return (true, "Sucesso");
            } catch (Exception e) {
                return (false, e.Message);
            }
        }


    }
}
