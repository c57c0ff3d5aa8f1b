// Stand-in for the Control iD iDBio SDK's CIDBio (a device): only the calls that GalneLix.Code makes.
// The finger on the reader is the environment variable CIDBIO_DEDO, read at each call: unset, no reader;
// empty or blank, a reader with no finger (a capture times out at once); any other value, that finger.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ControliD
{
    public class CIDBio
    {
        #region Variaveis

        private static readonly object xTrava = new object();
        private static bool xIniciado;
        /// <summary>
        /// The reader's template memory: id to template.
        /// </summary>
        private static readonly SortedDictionary<long, string> xMemoria = new SortedDictionary<long, string>();
        private readonly Dictionary<ConfigParam, string> xParametros = new Dictionary<ConfigParam, string>();

        #endregion

        #region Leitor

        private static string Dedo => Environment.GetEnvironmentVariable("CIDBIO_DEDO");

        private static bool Plugado => Dedo != null;

        public static RetCode Init()
        {
            lock (xTrava)
            {
                if (!Plugado) return RetCode.RetCodeDeviceNotFound;
                if (xIniciado) return RetCode.RetCodeLibAlreadyInitialized;
                xIniciado = true;
                return RetCode.RetCodeSuccess;
            }
        }

        public static RetCode Terminate()
        {
            lock (xTrava)
            {
                xIniciado = false;
                return Plugado ? RetCode.RetCodeSuccess : RetCode.RetCodeDeviceNotFound;
            }
        }

        public RetCode SetParameter(ConfigParam xParametro, string xValor)
        {
            if (!Plugado) return RetCode.RetCodeDeviceNotFound;
            xParametros[xParametro] = xValor;
            return RetCode.RetCodeSuccess;
        }

        #endregion

        #region Templates

        /// <summary>
        /// A template is the Base64 of a digest of the finger, so two templates match only when they are of one finger.
        /// </summary>
        private static string GerarTemplate(string xDedo)
        {
            using (SHA256 xSha = SHA256.Create())
            {
                return Convert.ToBase64String(xSha.ComputeHash(Encoding.UTF8.GetBytes(xDedo)));
            }
        }

        private static bool TemplateValido(string xTemplate)
        {
            try
            {
                return !string.IsNullOrEmpty(xTemplate) && Convert.FromBase64String(xTemplate).Length > 0;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static RetCode Capturar(out string xTemplate)
        {
            xTemplate = string.Empty;
            string xDedo = Dedo;
            if (xDedo == null) return RetCode.RetCodeDeviceNotFound;
            if (string.IsNullOrWhiteSpace(xDedo)) return RetCode.RetCodeTimeout;
            xTemplate = GerarTemplate(xDedo);
            return RetCode.RetCodeSuccess;
        }

        public RetCode CaptureImageAndTemplate(out string template, out byte[] image, out uint width, out uint height, out int quality)
        {
            image = new byte[0];
            width = 0;
            height = 0;
            RetCode xRet = Capturar(out template);
            quality = xRet == RetCode.RetCodeSuccess ? 100 : 0;
            return xRet;
        }

        public RetCode MatchTemplates(string t1, string t2, out int score)
        {
            score = 0;
            if (!Plugado) return RetCode.RetCodeDeviceNotFound;
            if (!TemplateValido(t1) || !TemplateValido(t2)) return RetCode.RetCodeInvalidParameters;
            if (t1 != t2) return RetCode.RetCodeMatchingError;
            score = 100;
            return RetCode.RetCodeSuccess;
        }

        public RetCode MergeTemplates(string t1, string t2, string t3, out string template)
        {
            template = string.Empty;
            if (!Plugado) return RetCode.RetCodeDeviceNotFound;
            if (!TemplateValido(t1) || t1 != t2 || t1 != t3) return RetCode.RetCodeMergeError;
            template = t1;
            return RetCode.RetCodeSuccess;
        }

        #endregion

        #region Memoria

        public RetCode SaveTemplate(long id, string template)
        {
            if (!Plugado) return RetCode.RetCodeDeviceNotFound;
            if (!TemplateValido(template)) return RetCode.RetCodeInvalidParameters;
            lock (xTrava)
            {
                bool xExistia = xMemoria.ContainsKey(id);
                xMemoria[id] = template;
                return xExistia ? RetCode.RetCodeTemplateOverwritten : RetCode.RetCodeSuccess;
            }
        }

        public RetCode GetTemplateIDs(out long[] ids)
        {
            lock (xTrava)
            {
                ids = Plugado ? xMemoria.Keys.ToArray() : new long[0];
            }
            if (!Plugado) return RetCode.RetCodeDeviceNotFound;
            return ids.Length == 0 ? RetCode.RetCodeTemplateListEmpty : RetCode.RetCodeSuccess;
        }

        public RetCode GetTemplate(long id, out string template)
        {
            template = string.Empty;
            if (!Plugado) return RetCode.RetCodeDeviceNotFound;
            lock (xTrava)
            {
                return xMemoria.TryGetValue(id, out template) ? RetCode.RetCodeSuccess : RetCode.RetCodeNotFound;
            }
        }

        public RetCode DeleteTemplate(long id)
        {
            if (!Plugado) return RetCode.RetCodeDeviceNotFound;
            lock (xTrava)
            {
                return xMemoria.Remove(id) ? RetCode.RetCodeSuccess : RetCode.RetCodeNotFound;
            }
        }

        public RetCode DeleteAllTemplates()
        {
            if (!Plugado) return RetCode.RetCodeDeviceNotFound;
            lock (xTrava)
            {
                xMemoria.Clear();
            }
            return RetCode.RetCodeSuccess;
        }

        public RetCode MatchTemplateByID(long id, string template, out int score)
        {
            score = 0;
            if (GetTemplate(id, out string xGuardado) != RetCode.RetCodeSuccess) return RetCode.RetCodeNotFound;
            return MatchTemplates(xGuardado, template, out score);
        }

        public RetCode CaptureAndIdentify(out long id, out int score, out int quality)
        {
            id = 0;
            score = 0;
            quality = 0;
            RetCode xRet = Capturar(out string xTemplate);
            if (xRet < RetCode.RetCodeSuccess) return xRet;
            quality = 100;
            lock (xTrava)
            {
                foreach (KeyValuePair<long, string> xItem in xMemoria)
                {
                    if (xItem.Value == xTemplate)
                    {
                        id = xItem.Key;
                        score = 100;
                        return RetCode.RetCodeSuccess;
                    }
                }
            }
            return RetCode.RetCodeIdNotIdentified;
        }

        #endregion
    }
}
