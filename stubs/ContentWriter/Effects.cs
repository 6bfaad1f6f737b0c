namespace ContentWriter
{
    static class Effects
    {
        public static void Write(Output output)
        {
        }
    }
}
