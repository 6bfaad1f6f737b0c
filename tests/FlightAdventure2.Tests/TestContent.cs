using System;
using System.IO;

namespace FlightAdventure2.Tests
{
    /// <summary>Reads the game's built content the way the game sees it, for tests that need no screen.</summary>
    static class TestContent
    {
        public static string ContentFolder
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Content"); }
        }

        /// <summary>
        /// The physics records from Aircraft\VDData_12.xnb, as AircraftObject.GetTextureBytes hands
        /// them to Aircraft1.Init: each pixel's B, G, R, A bytes in row-major order.
        /// </summary>
        public static byte[] PhysicsBytes()
        {
            using (BinaryReader r = new BinaryReader(File.OpenRead(Path.Combine(ContentFolder, "Aircraft", "VDData_12.xnb"))))
            {
                r.ReadBytes(10);                       // "XNBd", version, flags, file size
                int readers = r.Read7BitEncodedInt();
                for (int i = 0; i < readers; i++)
                {
                    r.ReadString();
                    r.ReadInt32();
                }
                r.Read7BitEncodedInt();                // shared resources
                r.Read7BitEncodedInt();                // object's reader
                r.ReadInt32();                         // surface format
                int width = r.ReadInt32(), height = r.ReadInt32();
                r.ReadInt32();                         // levels
                byte[] rgba = r.ReadBytes(r.ReadInt32());
                byte[] bgra = new byte[width * height * 4];
                for (int i = 0; i < bgra.Length; i += 4)
                {
                    bgra[i] = rgba[i + 2];
                    bgra[i + 1] = rgba[i + 1];
                    bgra[i + 2] = rgba[i];
                    bgra[i + 3] = rgba[i + 3];
                }
                return bgra;
            }
        }

        public static ObroNex.Aircraft1 NewAircraft()
        {
            byte[] data = PhysicsBytes();
            ObroNex.Aircraft1 aircraft = new ObroNex.Aircraft1();
            aircraft.Init(ref data, 0);
            return aircraft;
        }
    }
}
