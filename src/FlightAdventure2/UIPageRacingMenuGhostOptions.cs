#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace FlightAdventure2
{
    /// <summary>
    /// Presents the menu options for ghost options on tracks.
    /// </summary>
    public class UIPageRacingMenuGhostOptions : UIPage
    {
        public int settingsMenuRacingIndex = 0;
        /// <summary>
        /// Two rows: row 0 toggles ghost collision and row 1 starts the race.
        /// </summary>
        private int settingsMenuRacingEntries = 2;

        public UserSettings settings;

        public Multiplayer multiplayer;

        public GuideInteraction guide;

        public AircraftObject opponentAircraft;

        public Racing racing;

        public override bool SwitchToMultiplayerPossible()
        {
            return false;
        }

        /// <summary>
        /// Allows the page to update itself, process interaction, and draw itself
        /// </summary>
        /// <param name="gameTime">A time slice</param>
        /// <param name="gamepad">Gamepad state and interaction object</param>
        /// <param name="pageContainer">The page container to which this page belongs</param>
        public override void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);

            CheckValidSignIn_ValidDevice(racing, guide, pageContainer);

            // ---- menu navigation -----------------
            // down
            if (gamepad.downSingle)
            { settingsMenuRacingIndex = NextOption(true, settingsMenuRacingIndex, settingsMenuRacingEntries); }
            // up
            if (gamepad.upSingle)
            { settingsMenuRacingIndex = NextOption(false, settingsMenuRacingIndex, settingsMenuRacingEntries); }

            // ---- go back to system menus -----------
            // start
            if (gamepad.StartSingle)
            {
                exitMenus = true;
            }
            // back
            if (gamepad.BSingle)
            {
                // Going back returns to the ghost menu. The ghost already loaded stays enabled,
                // since nothing here clears it.
                nextUIPage = pageContainer.UIPageRacingMenuGhost;
                nextPageRequest = true;
                turnLeft = false;
            }

            // ---- select option -----------
            // A
            if (gamepad.ASingle)
            {
                switch (settingsMenuRacingIndex)
                {
                    // Toggles at once; the label is redrawn from settings each frame.
                    case 0: settings.ghostSolid = !settings.ghostSolid; break;
                    case 1:
                        // The ghost stays enabled from the successful load, so this race runs
                        // against it.
                        racing.NewRace();                 // just reset all the race relevant variables
                        startRace = true;
                        break;
                }
            }

            // Redraw every frame so the toggled collision state appears immediately.
            redrawRequired = true;
        }

        /// <summary>
        /// Draws the page on the fly - FAST
        /// </summary>
        public override void Draw()
        {
            int spacing = 150;

            device.Clear(Color.DarkOliveGreen);

            DrawMainBackground();

            DrawSelectAndBack();

            // title
            spriteBatch.DrawString(spriteFont, "Ghost Racing Options", new Vector2(10.0f, 10.0f), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);

            // option lines
            spriteBatch.DrawString(spriteFont, "Ghost can collide: " + settings.GetGhostSolidStatus(), new Vector2(spacing, UIPage.mainMenuYs[1]), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
            spriteBatch.DrawString(spriteFont, "START RACE", new Vector2(spacing, UIPage.mainMenuYs[2]), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);

            // menu cursor arrow
            Rectangle pos = new Rectangle(spacing - 35, UIPage.mainMenuYs[settingsMenuRacingIndex + 1] + 4, 30, 30);
            spriteBatch.Draw(texture, pos, UIPage.ReplayArrowGreen, Color.White, 0.0f, new Vector2(0, 0), SpriteEffects.None, 0.0f);
        }
    }
}
