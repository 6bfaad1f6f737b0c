/*
 * Lobby page shown after a race request, driven by readyRoom and raceDecline. While readyRoom is
 * false, Update keeps readiness cleared and watches the shared multiplayerInfo for the other
 * side's response, entering the ready room on accept or a declined state on decline. In the ready
 * room A toggles this machine's ready flag, as host or client, and mirrors it into
 * multiplayerInfo; once HostReady and ClientReady both hold, a new race is created and startRace
 * is set. Losing the session resets the racing and multiplayer state and requests the main page,
 * and after a decline B returns to track selection. Draw picks the waiting, declined or ready-room
 * view from the same flags.
 */
using System.Linq;
using Microsoft.Xna.Framework ;
using Microsoft.Xna.Framework.Audio ;
using Microsoft.Xna.Framework.Graphics ;
using Microsoft.Xna.Framework.GamerServices ;
using Microsoft.Xna.Framework.Input ;
using Microsoft.Xna.Framework.Media ;

namespace FlightAdventure2
{
    public class UIPageRacingMultiplayerLobbyStart : UIPage
    {
        /// <summary>
        /// Moved by up/down in Update, though Draw on this page never reads it.
        /// </summary>
        public int settingsMenuRacingIndex = 0;
        int settingsMenuRacingEntries = 1;

        public UserSettings settings;
        public Multiplayer multiplayer;
        public Racing racing;

        /// <summary>
        /// False while waiting for the response to a race request; set true only in Update when an
        /// accept arrives, and cleared by ResetFlags.
        /// </summary>
        public bool readyRoom = false;
        /// <summary>
        /// Set when a decline arrives; cleared only when B is pressed in the declined state.
        /// </summary>
        public bool raceDecline = false;

        /// <summary>
        /// Clears readyRoom only; raceDecline is left as it is.
        /// </summary>
        public void ResetFlags()
        {
            readyRoom = false;
        }

        /// <summary>
        /// Always reports false for this page.
        /// </summary>
        public override bool SwitchToMultiplayerPossible()
        {
            return false;
        }

        /// <summary>
        /// Suffixes appended to a gamertag in the ready-room player list.
        /// </summary>
        string notReady = " in pre-flight check";
        string Ready = " is ready";

        public override void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
            //Get input and act with
            //call base new
            base.Update(gameTime, gamepad, pageContainer);

            redrawRequired = true;

            // While waiting, readiness is cleared every frame, so neither side can carry a ready
            // flag into the ready room.
            if (readyRoom == false)
            {
                racing.ResetMultiplayerReadiness();
                multiplayer.ResetRacingReadinessInfo();

                //Host waits for an accept/decline from the Server
                if (multiplayer.multiplayerInfo.RemoteRaceResponse == true)
                {
                    // Accept and decline are tested separately; if both are set in one response,
                    // readyRoom and raceDecline both end up true and Draw shows the ready room.
                    if (multiplayer.multiplayerInfo.RemoteRaceAccept == true)
                    {
                        readyRoom = true;
                    }

                    if (multiplayer.multiplayerInfo.RemoteRaceDecline == true)
                    {
                        raceDecline = true;

                        //Reset flags
                        racing.ResetMultiplayerRacingRequestFlags();
                    }
                }
            }
            else
            {
                // Inside the ready room the race and info timers are reset every frame until both
                // sides are ready.
                racing.ResetMultiplayerTime();
                multiplayer.ResetRacingInfoTime();
                
                // The local flag reaches multiplayerInfo through the A toggle below; the other
                // side's flag is read only from multiplayerInfo.
                if (multiplayer.multiplayerInfo.HostReady && multiplayer.multiplayerInfo.ClientReady)
                {
                    // NewRace and startRace run on every frame in which both flags hold.
                    racing.NewRace();

                    startRace = true;    
                }
            }

            if (gamepad.downSingle) settingsMenuRacingIndex = this.NextOption(true, settingsMenuRacingIndex, settingsMenuRacingEntries);
            if (gamepad.upSingle) settingsMenuRacingIndex = this.NextOption(false, settingsMenuRacingIndex, settingsMenuRacingEntries);

            // Runs after the readiness logic in the same frame; without a session every race,
            // readiness, request and timing flag is cleared and the countdown and lights are reset
            // before going back to the main page.
            if (!multiplayer.SessionExists())
            {
                ResetFlags();
                racing.ResetWinningTimes();
                racing.ResetMultiplayerFlags();
                racing.ResetMultiplayerGiveUpFlags();
                racing.ResetMultiplayerReadiness();
                racing.ResetMultiplayerRacingRequestFlags();

                racing.countdown.Reset();
                multiplayer.ResetRacingInfo();
                // The multiplayer race time is zeroed directly rather than through a reset method.
                racing.multiplayer_Time = 0;
                racing.ResetLights();
                
                //Get back to main and reset server
                nextUIPage = pageContainer.UIPageMain;
                nextPageRequest = true;
                turnLeft = false;
            }

            if (gamepad.ASingle)
            {
                // A does nothing while waiting; in the ready room it toggles rather than sets, so
                // a second press withdraws readiness, e.g. HostReady false, A, true, A, false.
                if (readyRoom)
                {
                    // Only this machine's own role flag is changed, and the value is copied into
                    // multiplayerInfo so the start check above sees it.
                    if (multiplayer.Host)
                    {
                        racing.multiplayer_HostReady = !racing.multiplayer_HostReady;
                        multiplayer.multiplayerInfo.HostReady = racing.multiplayer_HostReady;
                    }
                    else
                    {
                        racing.multiplayer_ClientReady = !racing.multiplayer_ClientReady;
                        multiplayer.multiplayerInfo.ClientReady = racing.multiplayer_ClientReady;
                    }
                } 
            }

            if(gamepad.BSingle)
            {
                // B is ignored unless the request was declined; clearing raceDecline means the
                // page shows the waiting view again the next time it is entered while readyRoom is
                // false.
                if (raceDecline)
                {
                    //Back to track select again
                    nextUIPage = pageContainer.UIPageRacingMenuSelectTrack;
                    nextPageRequest = true;
                    turnLeft = false;

                    raceDecline = false;
                }
            }
        }

        public override void Draw()
        {
            int x = 200;

            device.Clear(Color.DarkOliveGreen);
            DrawMainBackground();


            // Three views: declined (with a cancel hint), waiting for a response, or the ready
            // room with player readiness.
            if (readyRoom == false)
            {
                if (raceDecline == true)
                {
                    // Only the declined view draws the cancel hint, matching the only state in
                    // which B does anything.
                    DrawCancel();

                    spriteBatch.DrawString(spriteFont, "Multiplayer preflight lobby", new Vector2(10f, 10f), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                    spriteBatch.DrawString(spriteFont, "Race request was declined.", new Vector2(x - 100, UIPage.mainMenuYs[3]), Color.Goldenrod, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);

                }
                else
                {
                    spriteBatch.DrawString(spriteFont, "Multiplayer preflight lobby", new Vector2(10f, 10f), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                    spriteBatch.DrawString(spriteFont, "Race request sent.", new Vector2(x, UIPage.mainMenuYs[3]), Color.Goldenrod, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(spriteFont, "Standing by...", new Vector2(x, UIPage.mainMenuYs[4]), Color.Goldenrod, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
                }            
            }
            else
            {
                spriteBatch.DrawString(spriteFont, "Multiplayer preflight lobby", new Vector2(10f, 10f), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);

                // The A button is drawn only in the ready room; its label names what pressing it
                // would do, so it reads "Not ready" once this side is ready.
                spriteBatch.Draw(texture, UIPage.AMainMenuSelectDest, UIPage.A, Color.White, 0f, new Vector2(0, 0), SpriteEffects.None, 0f);

                //Host
                if (multiplayer.Host)
                {
                    //Button
                    if (multiplayer.multiplayerInfo.HostReady == true)
                    {
                        spriteBatch.DrawString(spriteFont, "Not ready", new Vector2(UIPage.AMainMenuSelectDest.Left + 40, UIPage.AMainMenuSelectDest.Top - 6), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                    }
                    else
                    {
                        spriteBatch.DrawString(spriteFont, "Ready", new Vector2(UIPage.AMainMenuSelectDest.Left + 40, UIPage.AMainMenuSelectDest.Top - 6), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                    }

                    //Text
                    if (multiplayer.multiplayerInfo.HostReady == false) spriteBatch.DrawString(spriteFont, multiplayer.thisGamer.Gamertag + notReady, new Vector2(x - 150, UIPage.mainMenuYs[3]), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
                    else spriteBatch.DrawString(spriteFont, multiplayer.thisGamer.Gamertag + Ready, new Vector2(x - 150, UIPage.mainMenuYs[3]), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
                    
                    // On the host, the host is listed on row 3 and the remote gamer on row 4; the
                    // remote line is drawn only when a remote gamer exists.
                    if (multiplayer.remoteGamer != null)
                    {
                        if (multiplayer.multiplayerInfo.ClientReady == false) spriteBatch.DrawString(spriteFont, multiplayer.remoteGamer.Gamertag + notReady, new Vector2(x - 150, UIPage.mainMenuYs[4]), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
                        else spriteBatch.DrawString(spriteFont, multiplayer.remoteGamer.Gamertag + Ready, new Vector2(x - 150, UIPage.mainMenuYs[4]), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
                    }
                }
                else //Client or single player
                {
                    //Button
                    if (multiplayer.multiplayerInfo.ClientReady == true)
                    {
                        spriteBatch.DrawString(spriteFont, "Not ready", new Vector2(UIPage.AMainMenuSelectDest.Left + 40, UIPage.AMainMenuSelectDest.Top - 6), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                    }
                    else
                    {
                        spriteBatch.DrawString(spriteFont, "Ready", new Vector2(UIPage.AMainMenuSelectDest.Left + 40, UIPage.AMainMenuSelectDest.Top - 6), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                    }

                    //Text
                    if (multiplayer.remoteGamer != null)
                    {
                        // On the client the rows are swapped relative to itself: the remote host
                        // goes on row 3 and this gamer on row 4, so on both machines the host's
                        // line is row 3.
                        if (multiplayer.multiplayerInfo.HostReady == false) spriteBatch.DrawString(spriteFont, multiplayer.remoteGamer.Gamertag + notReady, new Vector2(x - 150, UIPage.mainMenuYs[3]), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
                        else spriteBatch.DrawString(spriteFont, multiplayer.remoteGamer.Gamertag + Ready, new Vector2(x - 150, UIPage.mainMenuYs[3]), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
                    } 

                    // This gamer's line is always drawn, using its ClientReady flag.
                    if (multiplayer.multiplayerInfo.ClientReady == false) spriteBatch.DrawString(spriteFont, multiplayer.thisGamer.Gamertag + notReady, new Vector2(x - 150, UIPage.mainMenuYs[4]), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
                    else spriteBatch.DrawString(spriteFont, multiplayer.thisGamer.Gamertag + Ready, new Vector2(x - 150, UIPage.mainMenuYs[4]), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
                }                
            }
        }
    }
}
