/*
 * Feeds good-quality samples into a DigitalPersona enrollment until it yields a template or fails,
 * and then reports the result through OnTemplate. A template is passed on success and null on
 * failure. The enrollment is cleared after each outcome, so the next samples start a new one.
 */
namespace GalneLix.Code.ClassesDispositivos
{
    public class DigitalPersonaEnrollHandler : CapturerHandler
    {
        public delegate void OnTemplateEventHandler(DPFP.Template template);

        public event OnTemplateEventHandler OnTemplate;

        public DPFP.Processing.Enrollment Enroller;

        /// <summary>
        /// The overridden Init builds both the capture object and the Enroller.
        /// </summary>
        public DigitalPersonaEnrollHandler() : base()
        {
            Init();
        }

        protected override void Init()
        {
            base.Init();
            Enroller = new DPFP.Processing.Enrollment();
        }

        protected override void Process(DPFP.Sample Sample)
        {
            base.Process(Sample);

            DPFP.FeatureSet features = ExtractFeatures(Sample, DPFP.Processing.DataPurpose.Enrollment);

            // Poor samples are ignored and never reach the enrollment or the status check.
            if (features != null)
                try
                {
                    Enroller.AddFeatures(features);
                }
                finally
                {
                    // Raises OnReaderConnected after every feature attempt, even one that throws.
                    RaiseEventConnected();
                    // Any other status means more samples are still needed, so the enrollment is
                    // kept.
                    switch (Enroller.TemplateStatus)
                    {
                        case DPFP.Processing.Enrollment.Status.Ready:
                            // The template is passed on before Clear, because Clear resets the
                            // enrollment that holds it.
                            OnTemplate(Enroller.Template);
                            Enroller.Clear();
                            break;

                        case DPFP.Processing.Enrollment.Status.Failed:
                            Enroller.Clear();
                            OnTemplate(null);
                            break;
                    }
                }
        }
    }
}
