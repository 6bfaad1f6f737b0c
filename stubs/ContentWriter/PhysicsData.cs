namespace ContentWriter
{
    static class PhysicsData
    {
        public static void Write(Output output, string dataFolder)
        {
        }
    }
}
