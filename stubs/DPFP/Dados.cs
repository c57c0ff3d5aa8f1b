// Stand-in for the DigitalPersona SDK's data types (namespace DPFP): a sample, a feature set and a template,
// each of one finger, as the DPFP_DEDO variable named it.
using System.Text;

namespace DPFP
{
    public class Sample
    {
        internal Sample(string xDedo)
        {
            Dedo = xDedo;
        }

        internal string Dedo { get; }
    }

    public class FeatureSet
    {
        internal string Dedo { get; set; }
    }

    public class Template
    {
        public Template() { }

        internal Template(string xDedo)
        {
            Dedo = xDedo;
        }

        internal string Dedo { get; private set; }

        public byte[] Bytes => Encoding.UTF8.GetBytes(Dedo ?? string.Empty);

        public void DeSerialize(byte[] xBytes)
        {
            Dedo = Encoding.UTF8.GetString(xBytes);
        }
    }
}
