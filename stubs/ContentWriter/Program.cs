// Stand-in for the content tools (XNA's content pipeline, XACT) that can't run here: writes blank
// placeholder art in the formats MonoGame's readers take, and turns the plain data tables under
// src/FlightAdventure2/Data into the binary files the game opens.
// Usage: ContentWriter <output folder> <data folder>; the output folder stands for the folder of the
// game's executable: content goes to its Content/, the raw data files the game opens with
// TitleContainer (TerrainData/, Collision/) beside it.
using System;
using System.IO;

namespace ContentWriter
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ContentWriter <output folder> <data folder>");
                return 2;
            }
            Output output = new Output(Path.Combine(args[0], "Content"));
            Output titleFolder = new Output(args[0]);
            string dataFolder = args[1];

            Textures.Write(output);
            Models.Write(output);
            Effects.Write(output);
            Xact.Write(output);
            PhysicsData.Write(output, dataFolder);
            TerrainData.Write(titleFolder, dataFolder);
            CollisionData.Write(titleFolder, dataFolder);
            return 0;
        }
    }

    /// <summary>Writes files under the content folder, leaving those whose bytes are unchanged.</summary>
    class Output
    {
        readonly string root;

        public Output(string root)
        {
            this.root = root;
        }

        public void Write(string relativePath, byte[] bytes)
        {
            string path = Path.Combine(root, relativePath.Replace('\\', '/'));
            if (File.Exists(path) && new FileInfo(path).Length == bytes.Length && File.ReadAllBytes(path).AsSpan().SequenceEqual(bytes))
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }
    }
}
