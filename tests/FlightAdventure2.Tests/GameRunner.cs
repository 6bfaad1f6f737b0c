using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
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
        /// trial, as the Guide stand-in has it, unless fullVersion is set.
        /// </summary>
        public static void Play(int maxFrames, Func<GameRunner, int, bool> script, bool fullVersion = false)
        {
            Exception failure = null;
            bool done = false;
            ManualResetEventSlim finished = new ManualResetEventSlim();
            work.Add(() =>
            {
                Guide.SimulateTrialMode = !fullVersion;
                try
                {
                    using (FAGame game = new FAGame())
                    {
                        GameRunner runner = new GameRunner(game, maxFrames, script);
                        game.Components.Add(runner);
                        game.Run();
                        done = runner.scriptDone;
                        failure = runner.failure;
                    }
                }
                catch (Exception e)
                {
                    failure = e;
                }
                Guide.SimulateTrialMode = true;
                finished.Set();
            });
            finished.Wait();
            if (failure != null)
                throw new Exception("The game failed", failure);
            Assert.True(done, "The script did not finish within " + maxFrames + " frames");
        }

        public readonly FAGame game;
        public VirtualPad pad;
        readonly int maxFrames;
        readonly Func<GameRunner, int, bool> script;
        int frame;
        bool scriptDone;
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
                scriptDone = script(this, ++frame);
            }
            catch (Exception e)
            {
                failure = e;
            }
            if (scriptDone || failure != null || frame >= maxFrames)
                game.Exit();
        }

        /// <summary>One of the game's own fields, e.g. Field&lt;GameState&gt;("gameStatus").</summary>
        public T Field<T>(string name)
        {
            return (T)typeof(FAGame).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(game);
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
