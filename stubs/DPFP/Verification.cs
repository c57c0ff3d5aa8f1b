// Stand-in for the DigitalPersona SDK's verification (namespace DPFP.Verification): a feature set is verified
// against a template only when both are of one finger.
namespace DPFP.Verification
{
    public class Verification
    {
        public class Result
        {
            public bool Verified { get; internal set; }
        }

        public void Verify(FeatureSet FeatureSet, Template Template, ref Result Result)
        {
            Result.Verified = !string.IsNullOrEmpty(FeatureSet?.Dedo) && FeatureSet.Dedo == Template?.Dedo;
        }
    }
}
