using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace FlightAdventure2.Tests
{
    public class CrashScreenTests
    {
        /// <summary>
        /// Looks at the crash screen after it has drawn a few frames (the exception line begins at
        /// 100, 230), then presses Back.
        /// </summary>
        class Probe : DrawableGameComponent
        {
            readonly string message;
            VirtualPad pad;
            public int frames;
            /// <summary>
            /// lineEnd stays -1 until a frame has been measured. Update presses Back only once it
            /// is 0 or more, so Back comes only after the check has its data.
            /// </summary>
            public float lineEnd = -1, textEnd;

            public Probe(Game game, string message) : base(game)
            {
                this.message = message;
            }

            public override void Update(GameTime gameTime)
            {
                if (pad == null)
                    pad = new VirtualPad();
                pad.Set(VirtualPad.Button.Back, lineEnd >= 0);
                // Ends the crash screen after 300 updates even if Back does nothing, so the test
                // cannot hang; the frames assertion then fails.
                if (++frames > 300)
                    Game.Exit();
            }

            public override void Draw(GameTime gameTime)
            {
                if (frames < 5 || lineEnd >= 0)
                    return;
                int width = GraphicsDevice.PresentationParameters.BackBufferWidth;
                Color[] line = new Color[width * 20];
                GraphicsDevice.GetBackBufferData(new Rectangle(0, 230, width, 20), line, 0, line.Length);
                // A pixel with red above 128 gives its column (i % width) and any other pixel
                // gives -1. The maximum is the rightmost lit column across the 20 rows. If nothing
                // is lit it stays -1, so the next frame measures again and Back stays released.
                lineEnd = line.Select((c, i) => c.R > 128 ? i % width : -1).Max();
                // The text's expected end is its start at x = 100 plus the width ScreenFont gives
                // for "Exception: " followed by the message.
                textEnd = 100 + Game.Content.Load<SpriteFont>("ScreenFont").MeasureString("Exception: " + message).X;
            }
        }

        /// <summary>
        /// As Program runs it: the game fails for real (a content file is missing), the crash screen
        /// shows that exception's message in its line, and Back on pad one ends it.
        /// </summary>
        [Fact]
        public void TheCrashScreenShowsTheMessageOfTheGamesFailureAndBackEndsIt()
        {
            string instruments = Path.Combine(TestContent.ContentFolder, "Instruments_P51_6.xnb");
            // With the instrument file renamed, loading it fails inside Run. The finally below
            // puts it back whatever happens, so later tests find it.
            File.Move(instruments, instruments + ".away");
            try
            {
                GameRunner.OnGameThread(() =>
                {
                    Exception failure = Assert.ThrowsAny<Exception>(() => new FAGame().Run());
                    Assert.Contains("Instruments_P51_6", failure.Message);
                    CrashDebugGame crash = new CrashDebugGame(failure);
                    Probe probe = new Probe(crash, failure.Message);
                    crash.Components.Add(probe);
                    try
                    {
                        crash.Run();
                    }
                    finally
                    {
                        GameRunner.Dispose(crash);
                    }
                    // The last lit column must lie within the final 10 pixels of the measured
                    // width: the whole message was drawn, and nothing lit lies past it.
                    Assert.InRange(probe.lineEnd, probe.textEnd - 10, probe.textEnd);
                    Assert.True(probe.frames < 300, "Back ends the crash screen");
                });
            }
            finally
            {
                File.Move(instruments + ".away", instruments);
            }
        }
    }
}
