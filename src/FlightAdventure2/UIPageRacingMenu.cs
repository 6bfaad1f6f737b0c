/*
 * A racing menu page that is updated and drawn once per frame. Update runs the shared page logic,
 * then does nothing more until loadingRaceInfoDone is set; after that it copies the local and
 * remote gamertags into the Racing object, jumps to the multiplayer lobby if acceptedOnlineRace is
 * set, and otherwise handles navigation over a one-entry list. Pressing A on entry 0 resets the
 * terrain surface, builds a track instance for the index held by the select-track page, and
 * requests that page. Draw shows a wait message until loading is done, then the menu, with text
 * that depends on whether a multiplayer session exists.
 */
using Microsoft.Xna.Framework ;
using Microsoft.Xna.Framework.Audio ;
using Microsoft.Xna.Framework.Graphics ;
using Microsoft.Xna.Framework.GamerServices ;
using Microsoft.Xna.Framework.Input ;
using Microsoft.Xna.Framework.Media ;

namespace FlightAdventure2
{
    public class UIPageRacingMenu : UIPage
    {
        /// <summary>
        /// Highlighted entry; Draw puts the selector arrow at mainMenuYs[index + 1], so index 0
        /// sits beside "Select Track".
        /// </summary>
        public int settingsMenuRacingIndex = 0;
        /// <summary>
        /// Entry count handed to NextOption as the range the index moves within.
        /// </summary>
        int settingsMenuRacingEntries = 1;

        public UserSettings settings;
        public Multiplayer multiplayer;
        public Racing racing;

        /// <summary>
        /// When set, the first Update after loading sends the page to the multiplayer lobby before
        /// any button is read.
        /// </summary>
        public bool acceptedOnlineRace = false;
        /// <summary>
        /// Gates both Update and Draw; InitVariables clears it and this class never sets it true,
        /// so it has to be set from outside before the menu responds.
        /// </summary>
        public bool loadingRaceInfoDone = false;

        public GuideInteraction guideObject;

        public Terrain terrain;
        public Camera camera;

        public override void InitVariables()
        {
            //Called at the end of constructor, implement in derived UIPage
            loadingRaceInfoDone = false;
        }

        public override void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
            //Get input and act with
            //call base new
            base.Update(gameTime, gamepad, pageContainer);

            redrawRequired = true;

            //Skip this is loadingRaceinfoDone is false
            if (loadingRaceInfoDone == false) return;

            // In a session the local name comes from the session gamer when present, otherwise
            // from the signed-in guide gamer; a missing remote gamer gets a placeholder name.
            if (multiplayer.SessionExists())
            {
                if (multiplayer.thisGamer != null)
                {
                    racing.localPlayerName = multiplayer.thisGamer.Gamertag;
                }
                else
                {
                    racing.localPlayerName = this.guideObject.gamer.Gamertag;
                }

                if (multiplayer.remoteGamer != null)
                {
                    racing.remotePlayerName = multiplayer.remoteGamer.Gamertag;
                }
                else
                {
                    racing.remotePlayerName = "Mr. NotSignedIn"; 
                }
            }
            else
            {
                // Outside a session only the local name is written; remotePlayerName keeps
                // whatever value it already had.
                if (this.guideObject.gamer != null)
                {
                    racing.localPlayerName = this.guideObject.gamer.Gamertag;
                }
                else
                {
                    racing.localPlayerName = "Mr. NotSignedIn"; 
                }
            }

            // Checked before the sign-in check and input, so an accepted race wins over any button
            // pressed in the same frame.
            if (acceptedOnlineRace)
            {
                this.nextUIPage = pageContainer.UIPageRacingMultiplayerLobbyStart;
                this.nextPageRequest = true;
                this.turnLeft = true;
                return;
            }

            //Check validity of sign in, reconnect
            CheckValidSignIn_ValidDevice(racing, this.guideObject, pageContainer);

            // Down steps forward and up steps backward through the entries.
            if (gamepad.downSingle) settingsMenuRacingIndex = this.NextOption(true, settingsMenuRacingIndex, settingsMenuRacingEntries);
            if (gamepad.upSingle) settingsMenuRacingIndex = this.NextOption(false, settingsMenuRacingIndex, settingsMenuRacingEntries);

            if (gamepad.StartSingle)
            {
                exitMenus = true;
            }

            // B goes back to the main page with turnLeft false, while the forward moves on this
            // page use true.
            if(gamepad.BSingle)
            {
                nextUIPage = pageContainer.UIPageMain;
                nextPageRequest = true;
                turnLeft = false;
            }

            if(gamepad.ASingle)
            {
                switch (settingsMenuRacingIndex)
                {
                    case 0:
                        terrain.surface.Reset();
                        // In the demo version the select-track page's index is forced to 2 before
                        // the track instance is built from it.
                        if (isDemoVersion) pageContainer.UIPageRacingMenuSelectTrack.settingsMenuRacingIndex = 2;
                        // The current camera mode is stored on the select-track page as
                        // previousMode before insideAircraft is cleared below.
                        pageContainer.UIPageRacingMenuSelectTrack.previousMode = camera.cameraMode;

                        camera.insideAircraft = false;

                        // The track is built from the select-track page's current index, so its
                        // last selection (or the demo override) is the one prepared.
                        racing.CreateNewTrackInstance(pageContainer.UIPageRacingMenuSelectTrack.settingsMenuRacingIndex);
                        nextUIPage = pageContainer.UIPageRacingMenuSelectTrack;
                        nextPageRequest = true;
                        turnLeft = true;
                        break;
                    default:
                        break;
                }
                
            }
        }

        public override void Draw()
        {
            // Left edge of the menu text; the selector arrow is drawn 35 px left of it and the
            // multiplayer hint 120 px left.
            int x = 200;

            device.Clear(Color.DarkOliveGreen);
            DrawMainBackground();
            // Until loading is done only a title and a wait message are drawn; the Select/Back
            // hints and the selector arrow are skipped.
            if (loadingRaceInfoDone == false)
            {
                if (multiplayer.SessionExists())
                {
                    
                    spriteBatch.DrawString(spriteFont, "Multiplayer Racing Menu", new Vector2(10f, 10f), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                }
                else
                {
                    spriteBatch.DrawString(spriteFont, "Singleplayer Racing Menu", new Vector2(10f, 10f), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                }

                spriteBatch.DrawString(spriteFont, "...please wait...", new Vector2(x, 200), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                return;
            }
            
            DrawSelectAndBack();

            if (multiplayer.SessionExists())
            {
                spriteBatch.DrawString(spriteFont, "Multiplayer Racing Menu", new Vector2(10f, 10f), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                spriteBatch.DrawString(spriteFont, "Select Track", new Vector2(x, UIPage.mainMenuYs[1]), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
            }
            else
            {
                spriteBatch.DrawString(spriteFont, "SinglePlayer Racing Menu", new Vector2(10f, 10f), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                spriteBatch.DrawString(spriteFont, "Select Track", new Vector2(x, UIPage.mainMenuYs[1]), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);

                spriteBatch.DrawString(spriteFont, "For multiplayer racing please start", new Vector2(x - 120, 228), Color.Goldenrod, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
                spriteBatch.DrawString(spriteFont, "    a multiplayer session first", new Vector2(x - 120, 264), Color.Goldenrod, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
            }


            //Selector arrow
            Rectangle dest = new Rectangle(x - 35, UIPage.mainMenuYs[settingsMenuRacingIndex + 1] + 4, 30, 30);
            // For index 0 the arrow is a 30x30 square at x = 165, y = mainMenuYs[1] + 4, beside
            // the "Select Track" line.
            spriteBatch.Draw(texture, dest, UIPage.ReplayArrowGreen, Color.White, 0f, new Vector2(0, 0), SpriteEffects.None, 0f);
        }
    }
}
