// Stand-in for the DigitalPersona SDK's capture (namespace DPFP.Capture), a device. The reader is the environment
// variable DPFP_DEDO: unset, no reader; set, one reader with that finger on it (empty or blank: none).
using System.Drawing;
using System.Threading;

namespace DPFP.Capture
{
    public enum CaptureFeedback
    {
        None,
        Good
    }

    public interface EventHandler
    {
        void OnComplete(object Capture, string ReaderSerialNumber, Sample Sample);
        void OnFingerGone(object Capture, string ReaderSerialNumber);
        void OnFingerTouch(object Capture, string ReaderSerialNumber);
        void OnReaderConnect(object Capture, string ReaderSerialNumber);
        void OnReaderDisconnect(object Capture, string ReaderSerialNumber);
        void OnSampleQuality(object Capture, string ReaderSerialNumber, CaptureFeedback CaptureFeedback);
    }

    public class ReadersCollection
    {
        internal static string Dedo => System.Environment.GetEnvironmentVariable("DPFP_DEDO");

        public int Count => Dedo == null ? 0 : 1;
    }

    public class Capture
    {
        private const string NumeroSerie = "STAND-IN-0001";
        private readonly object xTrava = new object();
        private Execucao xAtual;
        private Thread xThread;

        public EventHandler EventHandler { get; set; }

        /// <summary>
        /// Starts a background thread that tells the EventHandler the reader connected, then, every 300 ms while a
        /// finger is on the reader, a touch and a complete sample of it.
        /// </summary>
        public void StartCapture()
        {
            lock (xTrava)
            {
                if (xAtual != null && xAtual.Ativa) return;
                Execucao xExecucao = new Execucao();
                xAtual = xExecucao;
                xThread = new Thread(() => Capturar(xExecucao)) { IsBackground = true };
                xThread.Start();
            }
        }

        /// <summary>
        /// Ends the capture. From another thread it waits until the capture thread is done, so no event comes after
        /// it; from inside an event it only marks the capture as ended.
        /// </summary>
        public void StopCapture()
        {
            Thread xCaptura;
            lock (xTrava)
            {
                if (xAtual != null) xAtual.Ativa = false;
                xCaptura = xThread;
            }
            if (xCaptura != null && xCaptura != Thread.CurrentThread) xCaptura.Join();
        }

        private void Capturar(Execucao xExecucao)
        {
            bool xConectado = false;
            while (xExecucao.Ativa)
            {
                string xDedo = ReadersCollection.Dedo;
                if (xDedo != null && !xConectado)
                {
                    xConectado = true;
                    EventHandler?.OnReaderConnect(this, NumeroSerie);
                }
                Thread.Sleep(300);
                if (!xExecucao.Ativa) break;
                xDedo = ReadersCollection.Dedo;
                if (!string.IsNullOrWhiteSpace(xDedo))
                {
                    EventHandler?.OnFingerTouch(this, NumeroSerie);
                    if (!xExecucao.Ativa) break;
                    EventHandler?.OnComplete(this, NumeroSerie, new Sample(xDedo));
                }
            }
        }

        private class Execucao
        {
            public volatile bool Ativa = true;
        }
    }

    public class SampleConversion
    {
        public void ConvertToPicture(Sample Sample, ref Bitmap Bitmap)
        {
            Bitmap = new Bitmap(8, 8);
        }
    }
}
