/*
 * Keeps lists of base64 keys as JSON in a text file named fileName plus .txt under a base
 * directory. ReadBiometriasFile returns an empty list when the file is missing or unparseable, and
 * SaveBiometriasFile either replaces the file or merges new entries into it. BiometriaFileJson
 * converts between bytes and its base64 Chave, and BiometriaFileJsonComparer makes two entries
 * equal when their Chave strings are equal, which is what the merge deduplicates on.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GalneLix.Code.Util
{
    public abstract class AbstractBiometria
    {
        /// <summary>
        /// Captured when the instance is created, so a later change of working directory doesn't
        /// move the files; being public, it can be set to another folder.
        /// </summary>
        public string path = System.Environment.CurrentDirectory;

        #region biometria file

        public List<BiometriaFileJson> ReadBiometriasFile(string fileName)
        {
            try
            {
                List<BiometriaFileJson> biometrias = new List<BiometriaFileJson>();
                if (File.Exists(Path.Combine(path, fileName + ".txt")))
                {
                    string bio = File.ReadAllText(Path.Combine(path, fileName + ".txt"));
                    try
                    {
                        // A file holding the JSON literal null deserializes to null, which is
                        // returned as is.
                        biometrias = JsonConvert.DeserializeObject<List<BiometriaFileJson>>(bio);
                    }
                    catch
                    {

                    }
                }
                return biometrias;
            }
            catch (Exception ex)
            {
                throw;
            }
            
        }

        public bool SaveBiometriasFile(List<BiometriaFileJson> biometrias,string fileName,bool isCargaCompleta)
        {
            // Creating an empty file first lets the merge branch read it.
            if (!File.Exists(Path.Combine(path, fileName + ".txt"))) File.Create(Path.Combine(path, fileName + ".txt")).Close();
            List<BiometriaFileJson> bios = new List<BiometriaFileJson>();
            if (isCargaCompleta)
            {
                try
                {
                    File.WriteAllText(Path.Combine(path, fileName + ".txt"), JsonConvert.SerializeObject(biometrias));
                    return true;
                }
                catch (Exception)
                {

                    return false;
                }
            }
            else
            {
                try
                {
                    var texto = File.ReadAllText(Path.Combine(path, fileName + ".txt"));
                    try
                    {
                        bios = JsonConvert.DeserializeObject<List<BiometriaFileJson>>(texto);
                    }
                    catch
                    {

                    }
                    if (bios == null) bios = new List<BiometriaFileJson>();
                    // Union keeps existing entries first, then adds incoming ones whose Chave is
                    // new and drops repeats within either list: file A, B plus incoming B, C saves
                    // A, B, C.
                    File.WriteAllText(Path.Combine(path, fileName + ".txt"), JsonConvert.SerializeObject(bios.Union(biometrias, new BiometriaFileJsonComparer()).ToList()));
                    return true;
                }
                catch (Exception)
                {

                    return false;
                }
            }
        }
        #endregion

    }

    public class BiometriaFileJson
    {
        public BiometriaFileJson() { }

        /// <summary>
        /// Null bytes make ToBase64String throw, giving an empty Chave.
        /// </summary>
        public BiometriaFileJson(byte[] bytes)
        {
            try
            {
                this.Chave = Convert.ToBase64String(bytes);
            }
            catch (Exception)
            {
                this.Chave = "";
            }
        }

        public string Chave { get; set; }

        public byte[] GetBytes()
        {
            try
            {
                // A null or non-base64 Chave gives a one-byte zero array instead of an exception.
                return Convert.FromBase64String(this.Chave);
            }
            catch (Exception)
            {
                return new byte[1];
            }
        }

    }

    public class BiometriaFileJsonComparer : IEqualityComparer<BiometriaFileJson>
    {
        public bool Equals(BiometriaFileJson bio1, BiometriaFileJson bio2)
        {
            if (bio1.Chave == bio2.Chave)
                return true;
            else
                return false;
        }

        public int GetHashCode(BiometriaFileJson obj)
        {
            // A constant hash puts every entry in one bucket, so Union decides equality by Equals
            // on Chave alone.
            return 0;
        }
    }
}
