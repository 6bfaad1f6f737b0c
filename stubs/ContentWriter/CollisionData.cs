// Turns Data/Collision.txt (with the element positions of Data/P51Mustang.txt) into the sphere trees
// in Content/Collision/*.col that CollisionObject reads; stands in for the missing collision data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ContentWriter
{
    static class CollisionData
    {
        /// <summary>A sphere tree under construction: a root and its leaves.</summary>
        class Tree
        {
            public float[] root;
            public readonly List<float[]> leaves = new List<float[]>();   // x, y, z, radius, id
        }

        public static void Write(Output output, string dataFolder)
        {
            Dictionary<string, float[]> designPoints = new Dictionary<string, float[]>();
            foreach (string[] f in Lines(Path.Combine(dataFolder, "P51Mustang.txt")))
                if (f[0] == "element")
                    designPoints[f[1]] = new[] { Number(f[6]), Number(f[7]), Number(f[8]) };

            Dictionary<string, Tree> trees = new Dictionary<string, Tree>();
            foreach (string[] f in Lines(Path.Combine(dataFolder, "Collision.txt")))
            {
                if (!trees.ContainsKey(f[1]))
                    trees[f[1]] = new Tree();
                Tree tree = trees[f[1]];
                switch (f[0])
                {
                    case "root":
                        tree.root = new[] { Number(f[2]), Number(f[3]), Number(f[4]), Number(f[5]) };
                        break;
                    case "element":
                        float[] p = designPoints[f[2]];
                        tree.leaves.Add(new[] { p[0], p[1], p[2], Number(f[4]), Number(f[3]) });
                        break;
                    case "sphere":
                        tree.leaves.Add(new[] { Number(f[2]), Number(f[3]), Number(f[4]), Number(f[5]), Number(f[6]) });
                        break;
                }
            }

            foreach (KeyValuePair<string, Tree> tree in trees)
                output.Write("Collision/" + tree.Key + ".col", Bytes(tree.Value));
        }

        /// <summary>
        /// indices: node = [offset of x,y,z,r in values, element id, child count, child node offsets];
        /// the root (id 0) first, then the leaves; values: x, y, z, r per node.
        /// </summary>
        static byte[] Bytes(Tree tree)
        {
            List<int> indices = new List<int> { 0, 0, tree.leaves.Count };
            List<float> values = new List<float>(tree.root);
            int firstLeaf = 3 + tree.leaves.Count;
            for (int i = 0; i < tree.leaves.Count; i++)
                indices.Add(firstLeaf + 3 * i);
            foreach (float[] leaf in tree.leaves)
            {
                indices.AddRange(new[] { values.Count, (int)leaf[4], 0 });
                values.AddRange(new[] { leaf[0], leaf[1], leaf[2], leaf[3] });
            }

            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            w.Write(indices.Count);
            w.Write(values.Count);
            indices.ForEach(w.Write);
            values.ForEach(w.Write);
            w.Flush();
            return stream.ToArray();
        }

        static IEnumerable<string[]> Lines(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length > 0 && !fields[0].StartsWith("#"))
                    yield return fields;
            }
        }

        static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
