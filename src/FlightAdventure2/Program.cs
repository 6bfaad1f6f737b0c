using System;

namespace FlightAdventure2
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                // Disposing a game quits MonoGame's SDL, and a game started after that fails: the
                // game is disposed only when it ends normally, so the crash screen can still run.
                FAGame game = new FAGame();
                game.Run();
                game.Dispose();
            }
            catch (Exception e)
            {
                using (CrashDebugGame game = new CrashDebugGame(e))
                {
                    game.Run();
                }
            }
        }
    }
#endif
}
