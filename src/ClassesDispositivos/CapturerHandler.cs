/*
 * Drives a DigitalPersona capture operation and turns its callbacks into this class's events and
 * overridable hooks. Init creates the capture object and registers this instance as its event
 * handler. Start and Stop then turn capture on and off, and both do nothing if Init failed.
 * Finger-touch and reader-connect callbacks raise the matching public events. Each completed
 * sample goes to the virtual Process, which subclasses override to enroll, verify or delete using
 * ExtractFeatures. The base constructor never calls Init, so each subclass's constructor must call
 * it.
 */
using System;
using System.Drawing;

namespace GalneLix.Code.ClassesDispositivos
{
    public class CapturerHandler : GalneLix.Code.Util.AbstractBiometria, DPFP.Capture.EventHandler
    {
        public delegate void FingerTouched();

        public delegate void ReaderConnected();

        //EVENTOS DA CONEXÃO DOS LEITORES E CONEXÃO DO DEDO NO LEITOR
        public event ReaderConnected OnReaderConnected;

        public event FingerTouched OnFingerTouched;

        /// <summary>
        /// Stays null when Init was never called or the construction failed; Start and Stop check
        /// this.
        /// </summary>
        private DPFP.Capture.Capture Capturer;

        /// <summary>
        /// Any error while creating the capture object is swallowed, which leaves Capturer null and
        /// turns capture into a no-op.
        /// </summary>
        protected virtual void Init()
        {
            try
            {
                Capturer = new DPFP.Capture.Capture();				// Create a capture operation.
                if (null != Capturer)
                    Capturer.EventHandler = this;					// Subscribe for capturing events.
            }
            catch
            {
            }
        }

        /// <summary>
        /// The bitmap is made from the sample and disposed right after DrawPicture returns.
        /// Overrides call this first, then do their own matching.
        /// </summary>
        protected virtual void Process(DPFP.Sample Sample)
        {
            using (Bitmap xBitmap = ConvertSampleToBitmap(Sample))
                DrawPicture(xBitmap);
        }

        /// <summary>
        /// Lets subclasses raise OnReaderConnected outside the reader-connect callback.
        /// </summary>
        protected virtual void RaiseEventConnected()
        {
            OnReaderConnected?.Invoke();
        }

        /// <summary>
        /// Errors from the device are swallowed, so a failed start shows only as no callbacks
        /// arriving.
        /// </summary>
        public void Start()
        {
            if (null != Capturer)
            {
                try
                {
                    Capturer.StartCapture();
                }
                catch (Exception)
                {
                }
            }
        }

        public void Stop()
        {
            if (null != Capturer)
            {
                try
                {
                    Capturer.StopCapture();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Called by the capture object each time a full sample is read. All per-sample work runs
        /// through the virtual Process.
        /// </summary>
        public void OnComplete(object Capture, string ReaderSerialNumber, DPFP.Sample Sample)
        {
            Process(Sample);
        }

        /// <summary>
        /// Required by the capture event interface. This callback and the other two empty ones take
        /// no action.
        /// </summary>
        public void OnFingerGone(object Capture, string ReaderSerialNumber)
        {

        }

        public void OnFingerTouch(object Capture, string ReaderSerialNumber)
        {
            OnFingerTouched?.Invoke();
        }

        public void OnReaderConnect(object Capture, string ReaderSerialNumber)
        {
            OnReaderConnected?.Invoke();
        }

        public void OnReaderDisconnect(object Capture, string ReaderSerialNumber)
        {

        }

        public void OnSampleQuality(object Capture, string ReaderSerialNumber, DPFP.Capture.CaptureFeedback CaptureFeedback)
        {

        }

        /// <summary>
        /// The converter fills the bitmap through the ref argument. The caller owns the returned
        /// Bitmap and must dispose it.
        /// </summary>
        protected Bitmap ConvertSampleToBitmap(DPFP.Sample Sample)
        {
            DPFP.Capture.SampleConversion Convertor = new DPFP.Capture.SampleConversion();	// Create a sample convertor.
            Bitmap bitmap = null;
            Convertor.ConvertToPicture(Sample, ref bitmap);
            return bitmap;
        }

        /// <summary>
        /// Purpose chooses between enrollment and verification features.
        /// </summary>
        protected DPFP.FeatureSet ExtractFeatures(DPFP.Sample Sample, DPFP.Processing.DataPurpose Purpose)
        {
            DPFP.Processing.FeatureExtraction Extractor = new DPFP.Processing.FeatureExtraction();    // Create a feature extractor
            DPFP.Capture.CaptureFeedback feedback = DPFP.Capture.CaptureFeedback.None;
            DPFP.FeatureSet features = new DPFP.FeatureSet();

            Extractor.CreateFeatureSet(Sample, Purpose, ref feedback, ref features);

            // Returns null for any quality feedback other than Good, and callers skip the sample
            // on null.
            return feedback == DPFP.Capture.CaptureFeedback.Good ? features : null;
        }

        private void DrawPicture(Bitmap bitmap)
        {
        }
    }
}
