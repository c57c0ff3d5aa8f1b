/*
 * Checks how AbstractBiometria keeps biometric keys in a file named after the device, inside a new
 * random temp folder. A save with true replaces the whole file and a save with false merges into
 * it. A file that is not valid JSON reads back as an empty list, and the next partial save
 * overwrites it. Lista turns bare keys into records that carry only Chave.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalneLix.Code.Model;
using GalneLix.Code.Util;
using Xunit;

namespace GalneLix.Code.Tests
{
    public class AbstractBiometriaTests
    {
        private static List<BiometriaFileJson> Lista(params string[] xChaves)
        {
            return xChaves.Select(x => new BiometriaFileJson { Chave = x }).ToList();
        }

        [Fact]
        public void ArquivoDeBiometrias_SubstituiNaCargaCompletaEMesclaNaParcial()
        {
            AbstractBiometria xBiometria = new BiometriaControlID<BiometriaZenlenex>();
            xBiometria.path = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

            // The folder is new, so the file does not exist yet and reading it must give an empty
            // list, not throw.
            Assert.Empty(xBiometria.ReadBiometriasFile("ControlId"));

            Assert.True(xBiometria.SaveBiometriasFile(Lista("A", "B"), "ControlId", true));
            Assert.True(xBiometria.SaveBiometriasFile(Lista("C"), "ControlId", true));
            Assert.Equal(new[] { "C" }, xBiometria.ReadBiometriasFile("ControlId").Select(x => x.Chave));

            // C is already in the file, so merging C and D is expected to keep a single C.
            Assert.True(xBiometria.SaveBiometriasFile(Lista("C", "D"), "ControlId", false));
            Assert.Equal(new[] { "C", "D" }, xBiometria.ReadBiometriasFile("ControlId").Select(x => x.Chave));

            File.WriteAllText(Path.Combine(xBiometria.path, "ControlId.txt"), "{ não é json");
            Assert.Empty(xBiometria.ReadBiometriasFile("ControlId"));
            // The broken file reads as empty, so the merge starts from nothing and leaves only E.
            Assert.True(xBiometria.SaveBiometriasFile(Lista("E"), "ControlId", false));
            Assert.Equal(new[] { "E" }, xBiometria.ReadBiometriasFile("ControlId").Select(x => x.Chave));
        }
    }
}
