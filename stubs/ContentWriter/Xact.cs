// Writes blank placeholder art for the game, a stand-in for the content tools (here XACT): the
// global settings, sound banks and wave banks under Content/Sound, in the layout MonoGame's
// AudioEngine, SoundBank and WaveBank read. Every cue the game asks for plays half a second of
// silence; the categories and the engine cues' RPM variable are the ones the code uses.
using System.IO;
using System.Text;

namespace ContentWriter
{
    static class Xact
    {
        static readonly string[] Categories = { "Engine", "Music", "FX" };

        public static void Write(Output output)
        {
            output.Write("Sound/FA2_008.xgs", Settings());
            output.Write("Sound/Engine.xsb", SoundBank("Engine", 0, "EngineStartnRun", "EngineRunning", "StallWarning", "StartEngine"));
            output.Write("Sound/Engine.xwb", WaveBank("Engine", false));
            output.Write("Sound/Music.xsb", SoundBank("Music", 1, "Victory", "TrailerShort"));
            output.Write("Sound/Music.xwb", WaveBank("Music", true));
            output.Write("Sound/FX.xsb", SoundBank("FX", 2, "Explo1", "BigExplo_01", "StructureDamageLight", "StructureDamageSevere"));
            output.Write("Sound/FX.xwb", WaveBank("FX", false));
        }

        /// <summary>
        /// The .xgs: the categories, and the cue instance variables: RPM (public, set by the
        /// engine sound) and the ones Cue.Apply3D sets.
        /// </summary>
        static byte[] Settings()
        {
            // name, flags (1 public, 4 cue instance, 8 reserved), initial, minimum, maximum
            object[][] variables =
            {
                new object[] { "RPM", 0x05, 0f, 0f, 5000f },
                new object[] { "Distance", 0x0D, 0f, 0f, float.MaxValue },
                new object[] { "OrientationAngle", 0x0D, 0f, -180f, 180f },
                new object[] { "DopplerPitchScalar", 0x0D, 1f, 0f, 4f },
            };
            const int header = 77;
            int categoriesOffset = header;
            int variablesOffset = categoriesOffset + Categories.Length * 10;
            int categoryNamesOffset = variablesOffset + variables.Length * 13;
            int variableNamesOffset = categoryNamesOffset;
            foreach (string name in Categories)
                variableNamesOffset += name.Length + 1;

            MemoryStream file = new MemoryStream();
            BinaryWriter w = new BinaryWriter(file);
            w.Write(Encoding.ASCII.GetBytes("XGSF"));
            w.Write((ushort)46);               // tool version
            w.Write((ushort)42);               // format version
            w.Write((ushort)0);                // crc
            w.Write(0L);                       // last modified
            w.Write((byte)1);                  // platform
            w.Write((ushort)Categories.Length);
            w.Write((ushort)variables.Length);
            w.Write((ushort)0);
            w.Write((ushort)0);
            w.Write((ushort)0);                // RPC curves
            w.Write((ushort)0);                // DSP presets
            w.Write((ushort)0);                // DSP parameters
            w.Write(categoriesOffset);
            w.Write(variablesOffset);
            w.Write(0);
            w.Write(0);                        // category name index
            w.Write(0);
            w.Write(0);                        // variable name index
            w.Write(categoryNamesOffset);
            w.Write(variableNamesOffset);
            w.Write(0);                        // RPC curves
            w.Write(0);                        // DSP presets
            w.Write(0);                        // DSP parameters

            foreach (string name in Categories)
            {
                w.Write((byte)0xFF);           // no instance limit
                w.Write((ushort)0);            // fade in, ms
                w.Write((ushort)0);            // fade out, ms
                w.Write((byte)0);              // instance behaviour
                w.Write((ushort)0xFFFF);       // parent
                w.Write((byte)0xB4);           // volume 0 dB
                w.Write((byte)(name == "Music" ? 0x03 : 0x02));  // public (and background music)
            }
            foreach (object[] v in variables)
            {
                w.Write((byte)(int)v[1]);
                w.Write((float)v[2]);
                w.Write((float)v[3]);
                w.Write((float)v[4]);
            }
            foreach (string name in Categories)
                WriteNullTerminated(w, name);
            foreach (object[] v in variables)
                WriteNullTerminated(w, (string)v[0]);
            return file.ToArray();
        }

        /// <summary>
        /// A .xsb of simple cues, each with its own simple sound in the given category playing
        /// wave 0 of the named wave bank.
        /// </summary>
        static byte[] SoundBank(string bankName, int category, params string[] cues)
        {
            const int header = 74 + 64;
            int waveBankNamesOffset = header;
            int cuesOffset = waveBankNamesOffset + 64;
            int soundsOffset = cuesOffset + cues.Length * 5;
            int cueNamesOffset = soundsOffset + cues.Length * 12;
            int cueNamesLength = 0;
            foreach (string cue in cues)
                cueNamesLength += cue.Length + 1;

            MemoryStream file = new MemoryStream();
            BinaryWriter w = new BinaryWriter(file);
            w.Write(Encoding.ASCII.GetBytes("SDBK"));
            w.Write((ushort)46);               // tool version
            w.Write((ushort)43);               // format version
            w.Write((ushort)0);                // crc
            w.Write(0L);                       // last modified
            w.Write((byte)1);                  // platform
            w.Write((ushort)cues.Length);      // simple cues
            w.Write((ushort)0);                // complex cues
            w.Write((ushort)0);
            w.Write((ushort)cues.Length);      // all cues
            w.Write((byte)1);                  // wave banks
            w.Write((ushort)cues.Length);      // sounds
            w.Write((ushort)cueNamesLength);
            w.Write((ushort)0);
            w.Write(cuesOffset);
            w.Write(-1);                       // complex cues: none
            w.Write(cueNamesOffset);
            w.Write(-1);
            w.Write(-1);                       // variation tables: none
            w.Write(-1);
            w.Write(waveBankNamesOffset);
            w.Write(-1);                       // cue name hash table: none
            w.Write(-1);
            w.Write(soundsOffset);
            WriteFixed(w, bankName, 64);

            WriteFixed(w, bankName, 64);       // the one wave bank, by its name
            for (int i = 0; i < cues.Length; i++)
            {
                w.Write((byte)0);              // flags
                w.Write(soundsOffset + i * 12);
            }
            foreach (string cue in cues)
            {
                w.Write((byte)0);              // simple sound: one wave, no RPC curves or DSP
                w.Write((ushort)category);
                w.Write((byte)0xB4);           // volume 0 dB
                w.Write((short)0);             // pitch
                w.Write((byte)0);              // priority
                w.Write((ushort)0);
                w.Write((ushort)0);            // track
                w.Write((byte)0);              // wave bank
            }
            foreach (string cue in cues)
                WriteNullTerminated(w, cue);
            return file.ToArray();
        }

        /// <summary>
        /// A .xwb (version 46) with one wave: half a second of silence, 16-bit mono PCM at 22050 Hz.
        /// A streaming bank only differs in its flag and alignment.
        /// </summary>
        static byte[] WaveBank(string bankName, bool streaming)
        {
            const int rate = 22050, samples = rate / 2;
            int alignment = streaming ? 2048 : 4;
            const int bankDataOffset = 52, bankDataLength = 96;
            const int metaDataOffset = bankDataOffset + bankDataLength, metaDataLength = 24;
            int waveDataOffset = (metaDataOffset + metaDataLength + alignment - 1) / alignment * alignment;
            int waveDataLength = samples * 2;

            MemoryStream file = new MemoryStream();
            BinaryWriter w = new BinaryWriter(file);
            w.Write(Encoding.ASCII.GetBytes("WBND"));
            w.Write(46);                       // version
            w.Write(44);                       // header version
            w.Write(bankDataOffset); w.Write(bankDataLength);
            w.Write(metaDataOffset); w.Write(metaDataLength);
            w.Write(0); w.Write(0);            // seek tables
            w.Write(0); w.Write(0);            // entry names
            w.Write(waveDataOffset); w.Write(waveDataLength);

            w.Write(streaming ? 1 : 0);        // flags: bank type
            w.Write(1);                        // entries
            WriteFixed(w, bankName, 64);
            w.Write(metaDataLength);
            w.Write(64);                       // entry name size
            w.Write(alignment);
            w.Write(0);                        // compact format
            w.Write(0L);                       // build time

            w.Write(samples << 4);             // duration and flags
            w.Write((1 << 31) | (2 << 23) | (rate << 5) | (1 << 2));  // 16-bit, block align 2, rate, mono, PCM
            w.Write(0);                        // offset in the wave data
            w.Write(waveDataLength);
            w.Write(0);                        // loop start
            w.Write(0);                        // loop length

            w.Write(new byte[waveDataOffset - (int)file.Length]);
            w.Write(new byte[waveDataLength]);
            return file.ToArray();
        }

        static void WriteFixed(BinaryWriter w, string text, int length)
        {
            byte[] bytes = new byte[length];
            Encoding.ASCII.GetBytes(text, 0, text.Length, bytes, 0);
            w.Write(bytes);
        }

        static void WriteNullTerminated(BinaryWriter w, string text)
        {
            w.Write(Encoding.ASCII.GetBytes(text));
            w.Write((byte)0);
        }
    }
}
