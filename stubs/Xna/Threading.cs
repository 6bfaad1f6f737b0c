// Stand-in for the Xbox 360's Thread.SetProcessorAffinity, which desktop .NET does not have. The
// Xbox pinned a thread to one of its hardware threads; on a PC the operating system places
// threads itself, so the call asks nothing of it.
namespace System.Threading
{
    public static class ThreadProcessorAffinity
    {
        public static void SetProcessorAffinity(this Thread thread, params int[] hardwareThreads)
        {
        }
    }
}
