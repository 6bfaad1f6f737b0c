namespace ContentWriter
{
    static class CollisionData
    {
        public static void Write(Output output, string dataFolder)
        {
        }
    }
}
