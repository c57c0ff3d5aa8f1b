// Stand-in for the DigitalPersona SDK's processing (namespace DPFP.Processing): feature extraction and an
// enrolment of four feature sets of one finger.
using System.Collections.Generic;
using System.Linq;

namespace DPFP.Processing
{
    public enum DataPurpose
    {
        Enrollment,
        Verification
    }

    public class FeatureExtraction
    {
        public void CreateFeatureSet(Sample Sample, DataPurpose Purpose, ref Capture.CaptureFeedback Feedback, ref FeatureSet Features)
        {
            if (Sample == null || string.IsNullOrEmpty(Sample.Dedo))
            {
                Feedback = Capture.CaptureFeedback.None;
                return;
            }
            if (Features == null) Features = new FeatureSet();
            Features.Dedo = Sample.Dedo;
            Feedback = Capture.CaptureFeedback.Good;
        }
    }

    public class Enrollment
    {
        private const uint FeaturesPorTemplate = 4;
        private readonly List<string> xDedos = new List<string>();

        public enum Status
        {
            Insufficient,
            Ready,
            Failed
        }

        public Enrollment()
        {
            Clear();
        }

        public uint FeaturesNeeded { get; private set; }
        public Status TemplateStatus { get; private set; }
        public Template Template { get; private set; }

        public void AddFeatures(FeatureSet Features)
        {
            if (FeaturesNeeded == 0) return;
            xDedos.Add(Features.Dedo);
            FeaturesNeeded--;
            if (FeaturesNeeded > 0) return;
            if (xDedos.Distinct().Count() == 1)
            {
                Template = new Template(xDedos[0]);
                TemplateStatus = Status.Ready;
            }
            else
            {
                TemplateStatus = Status.Failed;
            }
        }

        public void Clear()
        {
            xDedos.Clear();
            FeaturesNeeded = FeaturesPorTemplate;
            TemplateStatus = Status.Insufficient;
            Template = null;
        }
    }
}
