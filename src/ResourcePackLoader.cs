/*
 * Loads a zip resource pack into the shared instance. packinfo.json at the archive root gives the
 * format version. For version 1, named entries supply the nature spritesheet texture, the
 * stationery image and the letter font. After loading, the pack's path is stored in SaveData.
 * SerializeResourcePackInfo writes a manifest in the same JSON shape.
 */
using AutoUpdaterDotNET;
using DesktopMeadow.EhDependencies;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using static DesktopMeadow.PlatformSpecifics.XPF;

namespace DesktopMeadow
{
    class ResourcePackLoader
    {
        public static ResourcePackLoader instance;


        //current loaded data
        public Texture2D natureSpritesheet;
        public Image forms_stationery;
        public Font forms_letterFont;



        /// <summary>
        /// A second construction shows an error, then still replaces instance.
        /// </summary>
        public ResourcePackLoader()
        {
            if (instance != null)
            {
                Alert.ShowTerminalError("AHHHHH", "AHHH");
            }
            instance = this;
        }

        public void SerializeResourcePackInfo(ResourcePackInfo packInfoStruct, string path)
        {
            using (StreamWriter sw = File.CreateText(path))
            {
                sw.Write(JsonConvert.SerializeObject(packInfoStruct));
            }
        }
        public void LoadResourcePack(string fullPath)
        {
            // FileMode.Open throws when the file is missing. Update mode needs a writable stream,
            // so a read-only pack file fails here.
            using (FileStream fs = new FileStream(fullPath, FileMode.Open))
            {
                using (System.IO.Compression.ZipArchive zip = new System.IO.Compression.ZipArchive(fs, ZipArchiveMode.Update))
                {

                    // GetEntry matches the full entry path, so a manifest inside a folder is not
                    // found.
                    ZipArchiveEntry dataEntry = zip.GetEntry("packinfo.json");
                    if (dataEntry == null)
                    {
                        //what the crap bro!?!?
                        Alert.ShowTerminalError("Error loading resource pack", "Couldn't find 'packinfo.json' file - are your files in the top level of the .zip file [right!], or in a folder inside the zip file [wrong!]?");
                        return;
                    }
                    else
                    {
                        StreamReader sr = new StreamReader(dataEntry.Open(), System.Text.Encoding.Default);
                        string manifest = sr.ReadToEnd();

                        // Read first with pack as a plain object just to learn the version. A
                        // manifest without versionNumber keeps the default 1. A version with no
                        // case loads nothing, but the path is still saved below.
                        var packInfo = JsonConvert.DeserializeObject<ResourcePackInfo>(manifest);
                        switch (packInfo.versionNumber)
                        {
                            case 1:
                                {
                                    // Read again with the typed pack; filenames the manifest
                                    // leaves out keep the defaults set in ResourcePackV1.
                                    var packInfoV1 = JsonConvert.DeserializeObject<ResourcePackInfoV1>(manifest);
                                    LoadResourcesV1(packInfoV1.pack, zip);
                                    break;
                                }
                        }
                    }
                }
            }
            // Reached after the archive is closed. A missing manifest returns earlier, so that
            // pack is not recorded.
            SaveData.SetVal<string>(SaveData.LastLoadedResourcePack, fullPath);
        }

        private void LoadResourcesV1(ResourcePackLoader.ResourcePackInfoV1.ResourcePackV1 header, System.IO.Compression.ZipArchive archive)
        {
            //spritesheet
            Stream SpritesheetStream = GetStreamForFileInArchive(header.spritesheetFilename, archive);
            // A missing entry keeps the previously loaded spritesheet. FromStream needs Game1's
            // graphics device to exist.
            if (SpritesheetStream != null)
            {
                natureSpritesheet = Texture2D.FromStream(Game1.instance.GraphicsDevice, SpritesheetStream);
            }

            //forms stationery
            Stream FormsStationeryStream = GetStreamForFileInArchive(header.formsStationeryImageFilename, archive);
            if (FormsStationeryStream != null)
            {
                forms_stationery = Image.FromStream(FormsStationeryStream);
            }

            //Letter typeset
            int letterSize = 13;
            // Reset to Arial 13 first, so a pack without a usable font file ends with Arial even
            // if an earlier pack set another font.
            forms_letterFont = new Font("Arial", letterSize, FontStyle.Regular);
            Stream FontTTF = GetStreamForFileInArchive(header.formsLetterFontFilename, archive);
            if (FontTTF != null)
            {
                // Length works because entry streams opened in Update mode are seekable; in Read
                // mode they don't support it.
                int fontStreamLength = (int)FontTTF.Length;

                IntPtr fontdata = Marshal.AllocCoTaskMem(fontStreamLength);
                byte[] fontBytes = new byte[fontStreamLength];

                FontTTF.Read(fontBytes, 0, fontStreamLength);
                Marshal.Copy(fontBytes, 0, fontdata, fontStreamLength);

                // The font data is copied into unmanaged memory because AddMemoryFont takes a
                // pointer. The memory stays allocated, since the static collection reads the font
                // from it for the rest of the run.
                formFonts.AddMemoryFont(fontdata, fontStreamLength);

                // The family name must match the name stored in the font file. The FontFamily
                // constructor throws when the collection has no such family.
                FontFamily letterFontFamily = new FontFamily(header.formsLetterFontFamilyName, formFonts);
                forms_letterFont = new Font(letterFontFamily, letterSize);

                // Only a font loaded from the pack is passed to FlexibleMessageBox.
                FlexibleMessageBox.FONT = forms_letterFont;
            }
            else
            {
                Alert.ShowTerminalError("Couldn't load letter font", "Whoops!");
            }
        }
        private Stream GetStreamForFileInArchive(string filename, System.IO.Compression.ZipArchive archive)
        {
            var entry = archive.GetEntry(filename);
            if (entry == null)
            {
                // Returning null lets each loader skip a file the pack doesn't contain.
                return null;
            }
            return entry.Open();
        }





        /// <summary>
        /// It is static, so fonts from every pack loaded during the run accumulate in one
        /// collection.
        /// </summary>
        static PrivateFontCollection formFonts = new PrivateFontCollection();

        public class ResourcePackInfo
        {
            public object pack;

            public int versionNumber = 1;

        }
        public class ResourcePackInfoV1
        {
            public ResourcePackV1 pack;

            public int versionNumber = 1;//, don't change me

            public class ResourcePackV1
            {
                public string spritesheetFilename = "natureSpritesheet.png";


                public string formsStationeryImageFilename = "stationery.png";


                public string formsLetterFontFilename = "OpenDyslexic3-Regular.ttf";

                public string formsLetterFontFamilyName = "OpenDyslexic 3";
            }
        }
    }
}
