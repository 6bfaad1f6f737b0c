namespace ContentWriter
{
    static class TerrainData
    {
        public static void Write(Output output, string dataFolder)
        {
        }
    }
}
