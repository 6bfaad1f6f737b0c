// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices (the console's sign-in and Guide
// service), which MonoGame does not have. A plain stand-in, not the service: one local profile is
// signed in on PlayerIndex.One (a test may sign in another), not signed in to LIVE, with no
// online-session or purchase privileges. A message box writes its title and text to the console and closes as dismissed, the
// on-screen keyboard returns the default text it was given, and sign-in, marketplace and invites
// open nothing. The game runs as its trial: Guide.IsTrialMode answers true unless a test sets
// Guide.SimulateTrialMode to false.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None, Error, Warning, Alert }

    public class GuideAlreadyVisibleException : Exception
    {
    }

    /// <summary>An IAsyncResult that is complete when it is made, carrying what End... returns.</summary>
    internal class CompletedResult : IAsyncResult
    {
        public readonly object Result;

        public CompletedResult(object result, object state)
        {
            Result = result;
            AsyncState = state;
        }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }

        public static IAsyncResult Complete(object result, AsyncCallback callback, object state)
        {
            CompletedResult r = new CompletedResult(result, state);
            if (callback != null)
                callback(r);
            return r;
        }
    }

    public static class Guide
    {
        /// <summary>Only a test's own call sets this to false; the game itself never does.</summary>
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode { get { return SimulateTrialMode; } }

        /// <summary>No guide ever stays open: each one is over when its Begin call returns.</summary>
        public static bool IsVisible { get { return false; } }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text,
            IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine("[Guide] " + title + ": " + text);
            return CompletedResult.Complete(null, callback, state);
        }

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description,
            string defaultText, AsyncCallback callback, object state)
        {
            return CompletedResult.Complete(defaultText, callback, state);
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return (string)((CompletedResult)result).Result;
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
        }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }

    public class GamerPrivileges
    {
        public bool AllowOnlineSessions { get { return false; } }
        public bool AllowPurchaseContent { get { return false; } }
    }

    public class GameDefaults
    {
        public bool InvertYAxis { get { return false; } }
        public bool MoveWithRightThumbStick { get { return false; } }
    }

    public abstract class Gamer
    {
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        public string Gamertag { get; protected set; }

        public static SignedInGamerCollection SignedInGamers { get { return signedInGamers; } }

        public override string ToString()
        {
            return Gamertag;
        }
    }

    public class SignedInGamer : Gamer
    {
        public SignedInGamer(string gamertag, PlayerIndex playerIndex)
        {
            Gamertag = gamertag;
            PlayerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsSignedInToLive { get { return false; } }
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
        public GameDefaults GameDefaults { get; } = new GameDefaults();
    }

    /// <summary>The local profiles, by the pad they are signed in on.</summary>
    public class SignedInGamerCollection
    {
        readonly SignedInGamer[] gamers = { new SignedInGamer("Player", PlayerIndex.One), null, null, null };

        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers[(int)index]; }
        }

        /// <summary>
        /// For a test that needs a second player: signs a profile in on a pad (null signs it out).
        /// It has the same privileges as every profile here, i.e. none.
        /// </summary>
        public void SignIn(PlayerIndex index, string gamertag)
        {
            gamers[(int)index] = gamertag == null ? null : new SignedInGamer(gamertag, index);
        }
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
        public bool IsCurrentSession { get; set; }
    }
}
