namespace ContentWriter
{
    static class Xact
    {
        public static void Write(Output output)
        {
        }
    }
}
