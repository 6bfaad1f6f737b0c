namespace ContentWriter
{
    static class Textures
    {
        public static void Write(Output output)
        {
        }
    }
}
