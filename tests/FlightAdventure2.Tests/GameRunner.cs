using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

// Games run one at a time on one thread, and the trial switch is global: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FlightAdventure2.Tests
{
    /// <summary>
    /// Runs the real game (FAGame.Run, as Program does) on one thread kept for all games of the
    /// test run, since MonoGame binds its graphics to the thread that first used it. A script
    /// sees the game after each of its updates and presses the virtual pad.
    /// </summary>
    class GameRunner : GameComponent
    {
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static GameRunner()
        {
            Thread thread = new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Starts a game and calls script after every update with the frame count until it returns
        /// true; fails if that takes more than maxFrames or the game throws. The game runs as the
        /// trial, as the Guide stand-in has it, unless fullVersion is set. With gameExits the game
        /// must end by itself after the script is done (e.g. through its Exit Game item). testingEnabled
        /// switches the scripted test mode on, as FAGame's author does in its source.
        /// </summary>
        public static void Play(int maxFrames, Func<GameRunner, int, bool> script, bool fullVersion = false, bool gameExits = false, bool testingEnabled = false)
        {
            Exception failure = null;
            bool done = false;
            OnGameThread(() =>
            {
                Guide.SimulateTrialMode = !fullVersion;
                FAGame game = new FAGame();
                typeof(FAGame).GetField("testingEnabled", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, testingEnabled);
                try
                {
                    GameRunner runner = new GameRunner(game, maxFrames, script);
                    runner.gameExits = gameExits;
                    game.Components.Add(runner);
                    game.Run();
                    done = runner.scriptDone && runner.frame < maxFrames;
                    failure = runner.failure;
                }
                finally
                {
                    Dispose(game);
                    Guide.SimulateTrialMode = true;
                }
            });
            if (failure != null)
                throw new Exception("The game failed", failure);
            Assert.True(done, "The script did not finish within " + maxFrames + " frames");
        }

        /// <summary>Runs an action on the games' thread and waits for it; what it throws is thrown here.</summary>
        public static void OnGameThread(Action action)
        {
            Exception failure = null;
            ManualResetEventSlim finished = new ManualResetEventSlim();
            work.Add(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    failure = e;
                }
                finished.Set();
            });
            finished.Wait();
            if (failure != null)
                throw new Exception("The game failed", failure);
        }

        /// <summary>
        /// MonoGame is made for one game a process. It can't start its sound again once a disposed
        /// game has shut it down: the games of a test run share it, marked as not started while one
        /// is disposed. And it would delete the disposed game's GL context in the next game, after
        /// SDL has closed its display: that context is left to the process's end.
        /// </summary>
        public static void Dispose(Game game)
        {
            FieldInfo sound = typeof(SoundEffect).GetField("_systemState", BindingFlags.Static | BindingFlags.NonPublic);
            object started = sound.GetValue(null);
            sound.SetValue(null, 0);
            game.Dispose();
            sound.SetValue(null, started);
            ((List<IntPtr>)typeof(GraphicsDevice).GetField("_disposeContexts", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        }

        public readonly FAGame game;
        public VirtualPad pad;
        readonly int maxFrames;
        readonly Func<GameRunner, int, bool> script;
        int frame;
        bool scriptDone;
        bool gameExits;
        Exception failure;

        GameRunner(FAGame game, int maxFrames, Func<GameRunner, int, bool> script) : base(game)
        {
            this.game = game;
            this.maxFrames = maxFrames;
            this.script = script;
        }

        public override void Update(GameTime gameTime)
        {
            try
            {
                if (pad == null)
                    pad = new VirtualPad();
                ++frame;
                if (!scriptDone)
                    scriptDone = script(this, frame);
            }
            catch (Exception e)
            {
                failure = e;
            }
            if ((scriptDone && !gameExits) || failure != null || frame >= maxFrames)
                game.Exit();
        }

        /// <summary>One of the game's own fields, e.g. Field&lt;GameState&gt;("gameStatus").</summary>
        public T Field<T>(string name)
        {
            return (T)typeof(FAGame).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(game);
        }

        /// <summary>The text the game's status message shows, or showed last.</summary>
        public string StatusText()
        {
            StatusMessage message = Field<StatusMessage>("statusMessage");
            return (string)typeof(StatusMessage).GetField("text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(message);
        }

        /// <summary>Holds a button down from frame `from` for two frames.</summary>
        public void Press(VirtualPad.Button button, int at, int from)
        {
            if (at == from)
                pad.Set(button, true);
            if (at == from + 2)
                pad.Set(button, false);
        }
    }
}
