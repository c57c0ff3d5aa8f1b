/*
 * Drives a fingerprint reader through the ControliD CIDBio library: starting and stopping the
 * library, storing, deleting and matching templates by numeric ID, capturing fingers and setting
 * device parameters. Most calls check the RetCode, treat values below RetCodeSuccess as errors and
 * anything at or above it as success, and turn errors into ExceptionDispositivoControlId carrying
 * the Portuguese text from TranslateRetCode and the numeric code. Conectar and Desconectar use the
 * static CIDBio methods, while template work goes through the single CIDBio instance made in the
 * constructor. ID 0 serves as the no-match value, so GerarId starts from 1.
 */
using ControliD;
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading.Tasks;

namespace GalneLix.Code
{
    class ControlIdBiometria
    {
        /// <summary>
        /// One library handle shared by every template, capture and parameter call of this
        /// instance.
        /// </summary>
        private CIDBio idbio { get; set; }
        private string TemplateRetornado;

        public ControlIdBiometria()
        {
            idbio = new CIDBio();
            TemplateRetornado = "";
        }

        public bool Conectar()
        {
            bool retorno = false;
            var ret  = CIDBio.Init();
            // Codes at or above RetCodeSuccess count as connected; any lower code throws rather
            // than returning false, so false is never returned.
            if(ret >= RetCode.RetCodeSuccess)
            {
                retorno = true;
            }
            else
            {
                throw new ExceptionDispositivoControlId(TranslateRetCode(ret),(int) ret);
            }

            return retorno;
        }

        public bool Desconectar()
        {
            bool retorno = false;
            var res = CIDBio.Terminate();

            // Success and higher codes give true; every code below success leaves retorno false,
            // whether or not it is RetCodeDeviceNotFound.
            if(res == RetCode.RetCodeSuccess)
            {
                retorno = true;
            }
            else if(res < RetCode.RetCodeSuccess)
            {
                if (res == RetCode.RetCodeDeviceNotFound)
                {
                    retorno = false;
                }
            }
            else
            {
                retorno = true;
            }

            return retorno;
        }

        /// <summary>
        /// Stores xTemplate under the given ID on the device; a code below success throws.
        /// </summary>
        public void AdicionarTemplate(long xIdTemplate, string xTemplate)
        {
            RetCode x = idbio.SaveTemplate(xIdTemplate, xTemplate);
            if (x < RetCode.RetCodeSuccess)
            {
                throw new ExceptionDispositivoControlId(TranslateRetCode(x), (int)x);
            }
        }

        /// <summary>
        /// Removes every stored template and throws on failure, whereas LimparMemoria reports a
        /// failure as text.
        /// </summary>
        public void LimparTemplates()
        {
            RetCode x =  idbio.DeleteAllTemplates();
            if (x < RetCode.RetCodeSuccess)
            {
                throw new ExceptionDispositivoControlId(TranslateRetCode(x),(int) x);
            }
        }

        public void DeletarTemplate(long xIdTemplate)
        {
            RetCode x = idbio.DeleteTemplate(xIdTemplate);
            if (x < RetCode.RetCodeSuccess)
            {
                throw new ExceptionDispositivoControlId(TranslateRetCode(x), (int)x);
            }
        }

        public bool DeletarTemplate(string xTemplate)
        {
            bool xRetorno = false;
            idbio.GetTemplateIDs(out long[] idArray);

            // Matches xTemplate against each stored ID in list order and takes the first
            // successful match; FirstOrDefault gives 0 when none match, which is why 0 means
            // nothing found.
            long id = idArray.Where(i => (idbio.MatchTemplateByID(i, xTemplate, out int Score) == RetCode.RetCodeSuccess)).FirstOrDefault();
            if(id != 0)
            {
                // True only when the device removed the matched entry.
                xRetorno = idbio.DeleteTemplate(id) >= RetCode.RetCodeSuccess;
            }

            return xRetorno;
        }

        async public Task<(long id, string template)> VerificarBiometriaAsync()
        {
            // Runs the blocking capture on a thread-pool thread so the caller isn't held while the
            // finger is awaited; device errors surface as exceptions from the awaited task.
            return await Task
                .Run(() =>
                {

                    string template = string.Empty;

                    try
                    {
                        var retorno = new IdentifyRet();
                        // The struct's fields are passed directly as out arguments, which works
                        // because retorno is a local variable.
                        retorno.ret = idbio.CaptureAndIdentify(out retorno.id, out retorno.score, out retorno.quality);

                        if (retorno.ret < RetCode.RetCodeSuccess)
                        {
                            throw new ExceptionDispositivoControlId(TranslateRetCode(retorno.ret), (int)retorno.ret);
                        }

                        // Fetches the stored template for the identified ID so the caller gets
                        // both the ID and its template.
                        retorno.ret = idbio.GetTemplate(retorno.id, out template);
                        if (retorno.ret < RetCode.RetCodeSuccess)
                        {
                            throw new ExceptionDispositivoControlId(TranslateRetCode(retorno.ret), (int)retorno.ret);
                        }


                        return (retorno.id, template);
                    }
                    catch (ExceptionDispositivoControlId ex)
                    {
                        throw ex;
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                });
        }

        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public (long id, string template) VerificarBiometria()
        {
            string template = string.Empty;
            var retorno = new IdentifyRet();
            retorno.ret = idbio.CaptureAndIdentify(out retorno.id, out retorno.score, out retorno.quality);
            if (retorno.ret < RetCode.RetCodeSuccess)
            {
                throw new ExceptionDispositivoControlId(TranslateRetCode(retorno.ret), (int)retorno.ret);
            }
            retorno.ret = idbio.GetTemplate(retorno.id, out template);
            if (retorno.ret < RetCode.RetCodeSuccess)
            {
                throw new ExceptionDispositivoControlId(TranslateRetCode(retorno.ret), (int)retorno.ret);
            }

            return (retorno.id, template);
            
        }

        /// <summary>
        /// A failed capture throws, as in CapturarTemplate.
        /// </summary>
        public string ReadTemplate()
        {
            string template = string.Empty;
            var retorno = new IdentifyRet();

            // Only the template is kept; the image, its size and the quality outputs are
            // discarded.
            retorno.ret = idbio.CaptureImageAndTemplate(out template, out byte[] image, out uint w, out uint h, out int iquality);
            if (retorno.ret < RetCode.RetCodeSuccess)
            {
                throw new ExceptionDispositivoControlId(TranslateRetCode(retorno.ret), (int)retorno.ret);
            }

            return template;
        }

        public bool VerificarID(long xIdTemplate)
        {
            // Reads the whole ID list from the device on every call.
            idbio.GetTemplateIDs(out long[] idArray);
            return idArray.Contains(xIdTemplate);
        }

        /// <summary>
        /// Takes the last ID in the device list and counts up until it finds one not in use, so IDs
        /// lower than the last one are never reused. An empty device gives 1, since 0 means no match.
        /// </summary>
        public long GerarId()
        {
            long idMax;
            idbio.GetTemplateIDs(out long[] idArray);
            if (idArray.Length > 0)
            {
                idMax = idArray[idArray.Length - 1];
                // Worked case: stored IDs 3, 7, 8 give idMax 8, then 9 is checked and returned; if
                // the list came back as 8, 3, 9, counting would start from 9 and return 10.
                while (true)
                {
                    idMax++;
                    if (!VerificarID(idMax))
                        return idMax;
                }
            }

            idMax = 1;
            return idMax;
        }

        /// <summary>
        /// Captures one finger and returns its template without storing it; the image outputs are
        /// dropped.
        /// </summary>
        public string CapturarTemplate()
        {
            string templateCapturado = string.Empty;

            var x = idbio.CaptureImageAndTemplate(out templateCapturado, out byte[] image, out uint width, out uint height, out int quality);

                if (x < RetCode.RetCodeSuccess)

                    throw new ExceptionDispositivoControlId(TranslateRetCode(x), (int)x);

            return templateCapturado;
        }

        public string MergeTemplate(string t1, string t2, string t3)
        {
            
            string s;

            // Combines the three templates into one returned in s; a failed merge throws.
            RetCode x = idbio.MergeTemplates(t1, t2, t3, out s);

            if (x < RetCode.RetCodeSuccess)
            {
                throw new ExceptionDispositivoControlId(TranslateRetCode(x), (int)x);
            }

            return s;

        }

        public bool MatchTemplate(string t1,string t2)
        {

            // Any code below success, including a failed match, gives false instead of an
            // exception; the score is not used.
            RetCode retorno = idbio.MatchTemplates(t1, t2, out int Score);
            
            if( retorno < RetCode.RetCodeSuccess)
            {
                return false;
            }
               
            return true;

        }

        /// <summary>
        /// Captures a finger, identifies it, and deletes the matching stored template. A failed
        /// identify throws.
        /// </summary>
        public bool DeletarDigital()
        {

            RetCode x = idbio.CaptureAndIdentify(out long Id, out int Score, out int Quality);
            if (x < RetCode.RetCodeSuccess)
            {
                throw new ExceptionDispositivoControlId(TranslateRetCode(x), (int)x);
            }

            // Deletion goes by template matching through DeletarTemplate(string), so the removed
            // ID is the first stored one whose template matches t, not necessarily Id itself.
            idbio.GetTemplate(Id, out string t);

            bool retorno = DeletarTemplate(t);

            return retorno;
        }

        public (string msg, bool Status) LimparMemoria()
        {
            string msg = string.Empty;
            bool xRetorno = false;

            try
            {
                // Unlike LimparTemplates, errors come back as a message and false rather than an
                // exception; any exception gives the fixed message with false.
                var x = idbio.DeleteAllTemplates();
                if(x < RetCode.RetCodeSuccess)
                {
                    msg = "Erro ao deletar:  " + TranslateRetCode(x);
                }
                else
                {
                    msg = "Todas as digitais foram deletadas do dispositivo.";
                    xRetorno = true;
                }
            }
            catch (Exception ex)
            {
                msg = "Ids não encontrados";
            }

            return (msg, xRetorno);

        }

        public void Buzzer(bool xLigado)
        {
            // The device takes parameters as text, so the flag is sent as the string of the
            // integer Converte.ToInt gives for it.
            idbio.SetParameter(ConfigParam.BeepOn, Zenlenex_Framework.Util.Converte.ToInt(xLigado).ToString());
        }
        public void Timeout(string xTimeout)
        {
            // The string is passed to the device unchanged; no range or format check is made here.
            idbio.SetParameter(ConfigParam.LiveFingerTimeout, xTimeout);
        }

        /// <summary>
        /// Turns a RetCode into Portuguese text for exception and user messages; codes not listed
        /// fall to the same text as RetCodeUnknownError.
        /// </summary>
        public static string TranslateRetCode(RetCode xRetCode)
        {
            switch (xRetCode)
            {
                case RetCode.RetCodeNoFingerDetected:
                    return "Digital não foi detectada";
                case RetCode.RetCodeCanceled:
                    return "Captura foi cancelada";
                case RetCode.RetCodeBusy:
                    return "Dispositivo esta ocupado";
                case RetCode.RetCodeIdNotIdentified:
                    return "Biometria não identificada";
                case RetCode.RetCodeNotAllowed:
                    return "Versão do firmware é anterior à atual";
                case RetCode.RetCodeNotAvailable:
                    return "Funcionalidade não disponível";
                case RetCode.RetCodeInvalidErrorCode:
                    return "Código de erro inválido";
                case RetCode.RetCodeNotFound:
                    return "Template não cadastrado";
                case RetCode.RetCodeNoSpace:
                    return "Espaço no dispositivo esgotado";
                case RetCode.RetCodeFlashInvalidFirmware:
                    return "Arquivo de Firmware inválido";
                case RetCode.RetCodeMatchingError:
                    return "Falha no Match";
                case RetCode.RetCodeMergeError:
                    return "Falha no Merge";
                case RetCode.RetCodeAlreadyExists:
                    return "Template já cadastrado";
                case RetCode.RetCodeHostCommunicationError:
                    return "Erro de comunicação do Host";
                case RetCode.RetCodeUSBCommunicationError:
                    return "Erro de comunicação USB";
                case RetCode.RetCodeTimeout:
                    return "Tempo de captura expirado";
                case RetCode.RetCodeDeviceError:
                    return "Erro durante a captura";
                case RetCode.RetCodeInvalidParameters:
                    return "Argumento inválido";
                case RetCode.RetCodeNullPointerArgument:
                    return "Argumento nulo";
                case RetCode.RetCodeDeviceNotFound:
                    return "Dispositivo não encontrado";
                case RetCode.RetCodeUnknownError:
                    return "Erro desconhecido";
                case RetCode.RetCodeSuccess:
                    return "Operação realizada com sucesso";
                case RetCode.RetCodeLibAlreadyInitialized:
                    return "Biblioteca já inicializada";
                case RetCode.RetCodeTemplateListEmpty:
                    return "Nenhum Template cadastrado";
                case RetCode.RetCodeTemplateOverwritten:
                    return "Template foi sobrescrito";
                default:
                    return "Erro desconhecido";
            }
        }

        /// <summary>
        /// Groups the outputs of CaptureAndIdentify and the latest return code in one local value.
        /// </summary>
        private struct IdentifyRet
        {
            public RetCode ret;
            public long id;
            public int score;
            public int quality;
        }
    }

}
