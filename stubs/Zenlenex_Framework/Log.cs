// Stand-in for Zenlenex_Framework.Util.Log of the maker's Zenlenex_Framework library: only the members that
// GalneLix.Code calls.
using System;
using System.IO;

namespace Zenlenex_Framework.Util
{
    public static class Log
    {
        private static readonly object xTrava = new object();

        public static bool HabilitarLog { get; set; }

        #region Metodos

        /// <summary>
        /// Appends a time-stamped line to "&lt;xNome&gt;_yyyyMMdd.log" in the current directory, while HabilitarLog is on.
        /// </summary>
        public static void SalvarLogDia(string xNome, string xTexto)
        {
            if (!HabilitarLog) return;
            lock (xTrava)
            {
                string xArquivo = Path.Combine(Funcoes.CurrentDirectory, xNome + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
                File.AppendAllText(xArquivo, DateTime.Now.ToString("HH:mm:ss.fff") + " " + xTexto + Environment.NewLine);
            }
        }

        #endregion
    }
}
