/*
 * Deletes from the local DigitalPersona biometric store every entry whose template matches a
 * scanned finger, then reports the matched keys. Each good-quality sample is checked against every
 * stored template. The matches are removed, the file is saved only if something matched, and
 * OnDelete is raised, even when the list is empty.
 */
using GalneLix.Code.Model;
using GalneLix.Code.Util;
using System;
using System.Collections.Generic;

namespace GalneLix.Code.ClassesDispositivos
{
    public class DigitalPersonaDeleteHandler : CapturerHandler
    {
        public delegate void OnDeleteHandler(List<string> chaves);

        public event OnDeleteHandler OnDelete;

        private DPFP.Verification.Verification Verificator;

        /// <summary>
        /// Calls the overridden Init, which builds the capture object and the verifier.
        /// </summary>
        public DigitalPersonaDeleteHandler() : base()
        {
            Init();
        }

        protected override void Init()
        {
            // Must run first so the capture object exists and reports its samples to this
            // instance.
            base.Init();

            Verificator = new DPFP.Verification.Verification();
        }

        //FUNÇÃO QUE PROCESSA A VERIFICAÇÃO E EXCLUSÃO DA BIOMETRIA MATCHADA NO LEITOR DIGITALPERSONA
        protected override void Process(DPFP.Sample Sample)
        {
            base.Process(Sample);

            DPFP.FeatureSet features = ExtractFeatures(Sample, DPFP.Processing.DataPurpose.Verification);

            // A poor-quality sample raises no event at all, not even with an empty list.
            if (features != null)
            {
                var xBiometrias = ReadBiometriasFile(Enum.GetName(typeof(Dispositivo), Dispositivo.DigitalPersona));
                var xChavesEncontradas = new List<string>();

                foreach (var biometria in xBiometrias)
                {
                    DPFP.Template refTemplate = new DPFP.Template();
                    refTemplate.DeSerialize(biometria.GetBytes());

                    DPFP.Verification.Verification.Result result = new DPFP.Verification.Verification.Result();
                    // A template that fails to verify is skipped rather than stopping the scan.
                    try
                    {
                        Verificator.Verify(features, refTemplate, ref result);

                        if (result.Verified)
                        {
                            // Every matching entry is collected, so one finger can remove more
                            // than one key.
                            xChavesEncontradas.Add(biometria.Chave);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                foreach (var chave in xChavesEncontradas)
                {
                    // Matching is done by key, so every entry that shares a matched key is
                    // removed.
                    xBiometrias.RemoveAll(x => x.Chave == chave);
                }

                // The file is rewritten only when at least one entry was removed.
                if (xChavesEncontradas.Count > 0)
                {
                    SaveBiometriasFile(xBiometrias, Enum.GetName(typeof(Dispositivo), Dispositivo.DigitalPersona), true);
                }

                OnDelete?.Invoke(xChavesEncontradas);
            }
        }
    }
}
