namespace ContentWriter
{
    static class Models
    {
        public static void Write(Output output)
        {
        }
    }
}
