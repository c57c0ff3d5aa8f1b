using System;

namespace GalneLix.Code.ClassesDispositivos
{
    /// <summary>
    /// Identifies the scanned finger against the local DigitalPersona templates and reports the
    /// first matching key.
    /// </summary>
    public class DigitalPersonaVerifyHandler : CapturerHandler
    {
        public delegate void OnVerifyEventHandler(bool status, string chave);

        public event OnVerifyEventHandler OnVerify;

        private DPFP.Verification.Verification Verificator;

        public DigitalPersonaVerifyHandler() : base()
        {
            Init();
        }

        protected override void Init()
        {
            base.Init();
            Verificator = new DPFP.Verification.Verification();
        }

        //FUNÇÃO DISPARA O EVENTO DOS LEITORES DA DIGITAL PERSONA QUANDO O MESMO É LIDO
        protected override void Process(DPFP.Sample Sample)
        {
            base.Process(Sample);

            // Process the sample and create a feature set for the verification purpose.
            DPFP.FeatureSet features = ExtractFeatures(Sample, DPFP.Processing.DataPurpose.Verification);

            // Check quality of the sample and start verification if it's good
            if (features != null)
            {
                // Compare the feature set with our template
                var xBiometrias = ReadBiometriasFile(Enum.GetName(typeof(GalneLix.Code.Model.Dispositivo), GalneLix.Code.Model.Dispositivo.DigitalPersona));

                // Stops at the first verified template, so file order decides which key wins when
                // several match. A Verify call that throws leaves result unverified and the loop
                // goes on.
                foreach (var item in xBiometrias)
                {
                    DPFP.Verification.Verification.Result result = new DPFP.Verification.Verification.Result();
                    DPFP.Template refTemplate = new DPFP.Template();
                    refTemplate.DeSerialize(item.GetBytes());
                    try
                    {
                        Verificator.Verify(features, refTemplate, ref result);
                    }
                    catch (Exception)
                    {
                    }

                    if (result.Verified)
                    {
                        OnVerify?.Invoke(true, item.Chave);
                        return;
                    }
                }

                // Reached only when no template matched, and the key is then empty. A sample of
                // poor quality raises no event at all.
                OnVerify?.Invoke(false, "");
            }
        }
    }
}
