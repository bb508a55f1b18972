using static DesktopMeadow.PlatformSpecifics.XPF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;



/// <summary>
///   <para>Where all save data resides in the application.
/// Data is then serialized in json per property-pair.</para>
/// </summary>
namespace DesktopMeadow
{
    /// <summary>
    /// Flat key/value store written as JSON. The key suffixes hint at the stored type (_DT, _I,
    /// _IA, _B, _S). After a JSON round trip, numbers come back as Int64, which is why Check and
    /// Set convert types.
    /// </summary>
    public class SaveData
    {
        public static SaveData instance;

        public const string saveDataRelativePath = "misc/savedata.dat";//just json

        //datas
        public const string LastOpenedDate = "lod_DT";
        /// <summary>
        /// Saved as int on a fresh file, but read back as Int64 after a reload. The day counter
        /// reads it as Int64.
        /// </summary>
        public const string UniqueDaysRun = "udr_I";
        public const string BirdsUnlocked = "bu_IA";
        public const string PlantsUnlocked = "pu_IA";
        public const string HasGottenFirstLetter = "hgfl_B";
        public const string HasShownFirstRunWindow = "hsfrw_B";
        public const string LastLoadedResourcePack = "llrp_S";
        Dictionary<string, object> saveData;

        public SaveData()
        {
            //singleton: a new SaveData simply replaces the old one.
            instance = this;


            ReadFileIntoData(Paths.GetPathToAppData(SaveData.saveDataRelativePath));
        }
        public void CreateNewSaveData()
        {
            saveData = new Dictionary<string, object>();
            saveData[LastOpenedDate] = DateTime.Now;
            saveData[UniqueDaysRun] = 0;

            saveData[BirdsUnlocked] = new int[0];
            saveData[PlantsUnlocked] = new int[0];

            saveData[HasGottenFirstLetter] = false;
            saveData[HasShownFirstRunWindow] = false;
            saveData[LastLoadedResourcePack] = "";
        }






        static object fileLock = new object();

        public static T CheckVal<T>(string key)
        {
            return instance.Check<T>(key);
        }
        public static void SetVal<T>(string key, T value)
        {
            instance.Set<T>(key, value);
        }
        /// <summary>
        /// A missing key returns default(T). When the stored type differs, it tries
        /// Convert.ChangeType. For example, an Int64 value of 5 read as int gives 5. If conversion
        /// fails, it shows a message and returns default(T). A JSON array read back from the file,
        /// such as an unlock list, is converted by Json.NET.
        /// </summary>
        public T Check<T>(string key)
        {
            // Locks on the dictionary object itself. ReadFileIntoData swaps in a new dictionary
            // without taking this lock.
            lock (saveData)
            {
                if (saveData.ContainsKey(key) == false)
                {
                    return default(T);
                }
                // This throws if the stored value is null, because GetType is called on it.
                if (typeof(T) != saveData[key].GetType())
                {
                    try
                    {
                        object newValue = saveData[key] is JToken token ? token.ToObject<T>() : Convert.ChangeType(saveData[key], typeof(T));
                        return (T)newValue;
                    }
                    catch
                    {
                        MessageBox.Show("DESKTOP MEADOW\n" +
                            "Small error checking value - send this to the dev if you can.\n" +
                            "Tried to check value " + key + " but couldn't convert expected type " + typeof(T).ToString()
                            + " to actual type in database " + saveData[key].GetType() + "\n" +
                            "Database length: " + saveData.Count);
                        return default(T);
                    }
                }
                return (T)saveData[key];
            }
        }
        /// <summary>
        /// When the key exists, the new value is converted to the type already stored, so the key
        /// keeps its first type. For example, an int set on an Int64 key is stored as Int64, and an
        /// array set on a key read back from the file as a JSON array is stored as a JSON array.
        /// </summary>
        public void Set<T>(string key, T value)
        {
            lock (saveData)
            {
                try
                {
                    if (saveData.ContainsKey(key) && typeof(T) != saveData[key].GetType())
                    {
                        Type t = saveData[key].GetType();
                        object newValue = saveData[key] is JToken ? JToken.FromObject(value) : Convert.ChangeType(value, t);
                        saveData[key] = newValue;
                        return;
                    }
                    saveData[key] = value;
                }
                catch
                {
                    MessageBox.Show("DESKTOP MEADOW\n" +
                            "Small error checking value - send this to the dev if you can.\n" +
                            "Tried to set value " + key + " but couldn't convert expected type " + typeof(T).ToString()
                            + " to actual type in database " + saveData[key].GetType() + "\n" +
                            "Database length: " + saveData.Count);
                }
            }
        }


        /// <summary>
        /// A missing file creates its folder and a default save. An unreadable or null file is
        /// deleted and replaced by defaults.
        /// </summary>
        public void ReadFileIntoData(string configGivenPath)
        {

            if (!File.Exists(configGivenPath))
            {
                //Prepare a folder
                string folder = Path.GetDirectoryName(configGivenPath);
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                //generate a default
                CreateNewSaveData();
                WriteDataToFile(configGivenPath, saveData);


                return;
            }

            try
            {
                saveData = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(configGivenPath));
                if (saveData == null)
                {
                    throw new Exception("Invalid save data");
                }
            }
            catch
            {
                MessageBox.Show("savedata corrupt! Creating a new one!");
                File.Delete(configGivenPath);

                //generate a default
                CreateNewSaveData();
                WriteDataToFile(configGivenPath, saveData);
            }
        }

        public void WriteDataToFile()
        {
            WriteDataToFile(Paths.GetPathToAppData(saveDataRelativePath), saveData);
        }
        /// <summary>
        /// Locks fileLock first and then saveData, always in that order, so two writers cannot
        /// interleave their output.
        /// </summary>
        void WriteDataToFile(string path, Dictionary<string, object> _data)
        {
            lock (fileLock)
            {
                lock (saveData)
                {
                    using (StreamWriter sw = File.CreateText(path))
                    {
                        sw.Write(JsonConvert.SerializeObject(_data));
                    }
                }
            }
        }
    }
}
