/*
 * Draws two debug overlays, one for racing over a network session and one for aircraft damage, as
 * rows of text in the HUD font through the shared spriteBatch. Each row reads a live value from
 * multiplayerObject, its multiplayerInfo, racing, its countdown, gameStatus or the two aircraft,
 * and turns it into text with ToString, so the overlay shows the state at the moment of the draw.
 * Rows are placed at fixed pixel positions in columns starting at x = 10, 200, 400, 700 and 1000.
 * Both methods call SpriteBatch.DrawString, which XNA only accepts between spriteBatch.Begin and
 * End, so callers must already be inside a sprite batch pass.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using ObroNex;

namespace FlightAdventure2
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class FAGame : Game
    {
        #region debug drawing functions

        /// <summary>
        /// Every row uses the same form: black text, no rotation, origin at the top-left, scale 0.5
        /// so the font draws at half size, and layer depth 0.1, which only changes draw order when
        /// the batch was begun with a depth-sorting mode.
        /// </summary>
        void DrawDebugMultiplayerRacing(GameTime gameTime)
        {
            // The session and host rows sit at the same positions as the first two rows of
            // DrawDebugMultiplayer, so both overlays start with the same header at the top-left.
            spriteBatch.DrawString(hud.spriteFont, "Session: " + multiplayerObject.SessionExists().ToString(), new Vector2(10, 10), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Host: " + multiplayerObject.Host.ToString(), new Vector2(10, 30), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            // The countdown group fills rows 80 to 140 of the first column and shows the
            // countdown's time, its active flag and its start and end signals.
            spriteBatch.DrawString(hud.spriteFont, "Ctd Time: " + racing.countdown.currentTime.ToString(), new Vector2(10, 80), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Ctd Active: " + racing.countdown.countdownActive.ToString(), new Vector2(10, 100), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Ctd SignalStart: " + racing.countdown.signalStart.ToString(), new Vector2(10, 120), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Ctd SignalEnd: " + racing.countdown.signalEnd.ToString(), new Vector2(10, 140), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            // The last-sent packet type goes at y = 60, in the gap between the host row at 30 and
            // the countdown group at 80, even though it is written after that group.
            spriteBatch.DrawString(hud.spriteFont, "packet type send: " + multiplayerObject.lastSend.ToString(), new Vector2(10, 60), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            // multiplayer transfer data to see what's arriving
            spriteBatch.DrawString(hud.spriteFont, "Rem Accept: " + multiplayerObject.multiplayerInfo.RemoteRaceAccept.ToString(), new Vector2(10, 160), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Rem Track: " + multiplayerObject.multiplayerInfo.hostTime.ToString(), new Vector2(10, 180), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            // The local request, the local response, the remote acceptance and the racing time
            // fill rows 220 to 280; y = 200 is left empty in this column.
            spriteBatch.DrawString(hud.spriteFont, "loc race request: " + racing.multiplayer_LocalRacingRequest.ToString(), new Vector2(10, 220), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "loc race response: " + racing.multiplayer_LocalRacingRequestResponse.ToString(), new Vector2(10, 240), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "race mult acc: " + racing.multiplayer_RemoteRacingRequestAccepted.ToString(), new Vector2(10, 260), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "race track: " + racing.multiplayer_Time.ToString(), new Vector2(10, 280), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            // The second column, at x = 200, puts the racing object's current time next to
            // FAGame's raceTime and the hostTime received through multiplayerInfo, so the three
            // clocks can be compared on one screen.
            spriteBatch.DrawString(hud.spriteFont, "race currTime: " + racing.GetCurrentTime().ToString(), new Vector2(200, 10), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "raceTime: " + raceTime.ToString(), new Vector2(200, 30), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "hostTime: " + multiplayerObject.multiplayerInfo.hostTime.ToString(), new Vector2(200, 50), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            // These rows repeat the countdown time, active flag and start signal already drawn in
            // the first column, this time with the full "Countdown" labels.
            spriteBatch.DrawString(hud.spriteFont, "Countdown Time: " + racing.countdown.currentTime.ToString(), new Vector2(200, 80), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Countdown Active: " + racing.countdown.countdownActive.ToString(), new Vector2(200, 100), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Countdown SignalStart: " + racing.countdown.signalStart.ToString(), new Vector2(200, 120), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            // currentTrack is formatted with ToString, so this row shows whatever that type's
            // ToString produces.
            spriteBatch.DrawString(hud.spriteFont, "Racing Track: " + racing.currentTrack.ToString(), new Vector2(200, 150), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            // The host and client gate values come from multiplayerInfo, the data moved between
            // the two machines, rather than from the racing object.
            spriteBatch.DrawString(hud.spriteFont, "Racing HostGate: " + multiplayerObject.multiplayerInfo.currentHostGate.ToString(), new Vector2(200, 170), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            spriteBatch.DrawString(hud.spriteFont, "Racing ClientGate: " + multiplayerObject.multiplayerInfo.currentClientGate.ToString(), new Vector2(200, 190), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            // The previous gates held by the racing object are drawn under the current gates from
            // multiplayerInfo, so a change in either can be seen against the other.
            spriteBatch.DrawString(hud.spriteFont, "Client previous Gate: " + racing.multiplayer_clientPreviousGate.ToString(), new Vector2(200, 220), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            spriteBatch.DrawString(hud.spriteFont, "Host previous Gate: " + racing.multiplayer_hostPreviousGate.ToString(), new Vector2(200, 240), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);


            // multiplayer give up
            spriteBatch.DrawString(hud.spriteFont, "Host gave up: " + multiplayerObject.multiplayerInfo.HostGivesUp.ToString(), new Vector2(400, 10), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            // The host and client give-up flags share the third column at x = 400, at rows 10 and
            // 30.
            spriteBatch.DrawString(hud.spriteFont, "Client gave up: " + multiplayerObject.multiplayerInfo.ClientGivesUp.ToString(), new Vector2(400, 30), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            // physics
            spriteBatch.DrawString(hud.spriteFont, "Local Physics: " + debugPhysicsCalcLocal.ToString(), new Vector2(400, 50), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            // debugPhysicsCalcLocal and debugPhysicsCalcRemote are FAGame fields. They are only
            // read here.
            spriteBatch.DrawString(hud.spriteFont, "Remote Physics: " + debugPhysicsCalcRemote.ToString(), new Vector2(400, 70), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            // These rows draw the same currentClientGate and currentHostGate as the second column,
            // lower down at x = 400.
            spriteBatch.DrawString(hud.spriteFont, "curr MultiRec Client Gate: " + multiplayerObject.multiplayerInfo.currentClientGate.ToString(), new Vector2(400, 100), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "curr MultiRec Host Gate: " + multiplayerObject.multiplayerInfo.currentHostGate.ToString(), new Vector2(400, 130), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            // game states
            spriteBatch.DrawString(hud.spriteFont, "Race Status: " + gameStatus.RaceStatus.ToString(), new Vector2(700, 10), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            // race numGates
            spriteBatch.DrawString(hud.spriteFont, "Track NumGates: " + racing.numberOfGates().ToString(), new Vector2(1000, 10), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            // The rightmost column starts at x = 1000, so it only shows when the back buffer is
            // wider than that. Its gate values come from racing accessor calls, which run on every
            // draw of this overlay.
            spriteBatch.DrawString(hud.spriteFont, "curr Gate: " + racing.currentGate().ToString(), new Vector2(1000, 30), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "curr Opp Gate: " + racing.currentOpponentGate().ToString(), new Vector2(1000, 50), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            // race local win
            spriteBatch.DrawString(hud.spriteFont, "local finished: " + racing.localPlayerFinishes().ToString(), new Vector2(1000, 70), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            // Finishing and winning are shown in separate rows, so a player who has finished but
            // not won shows True for finished and False for win.
            spriteBatch.DrawString(hud.spriteFont, "local win: " + racing.localPlayerWins().ToString(), new Vector2(1000, 90), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            // race remote win
            spriteBatch.DrawString(hud.spriteFont, "remote finished: " + racing.remotePlayerFinishes().ToString(), new Vector2(1000, 110), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "remote win: " + racing.remotePlayerWins().ToString(), new Vector2(1000, 130), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            // race time report
            spriteBatch.DrawString(hud.spriteFont, "First Time: " + racing.firstPlaceTime.ToString(), new Vector2(1000, 160), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            // The place times are read straight from racing's firstPlaceTime and SecondPlaceTime
            // and formatted with their own ToString.
            spriteBatch.DrawString(hud.spriteFont, "Second Time: " + racing.SecondPlaceTime.ToString(), new Vector2(1000, 180), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            // The racing object's transfer-needed and received flags for the first and second
            // place times fill rows 200 to 260, so each place's send state and receive state can
            // be watched.
            spriteBatch.DrawString(hud.spriteFont, "needToTransfer 1: " + racing.mu_needToTransferFirstPlace.ToString(), new Vector2(1000, 200), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "needToTransfer 2: " + racing.mu_needToTransferSecondPlace.ToString(), new Vector2(1000, 220), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "1 received: " + racing.mu_receivedFirstPlace.ToString(), new Vector2(1000, 240), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "2 received: " + racing.mu_receivedSecondPlace.ToString(), new Vector2(1000, 260), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            // The SendingFirstTime and SendingSecondTime values from multiplayerInfo are drawn
            // directly below the local needToTransfer rows, so the local and received values for
            // the same place can be read side by side.
            spriteBatch.DrawString(hud.spriteFont, "rec needToTransfer 1: " + multiplayerObject.multiplayerInfo.SendingFirstTime.ToString(), new Vector2(1000, 280), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "rec needToTransfer 2: " + multiplayerObject.multiplayerInfo.SendingSecondTime.ToString(), new Vector2(1000, 300), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);




        }

        /// <summary>
        /// Draws the session header, then each aircraft's damage in several forms, then the fubar
        /// state of both aircraft. Damage rows are red and placed near the bottom-left, at y = 560
        /// to 630, apart from the black rows higher up.
        /// </summary>
        void DrawDebugMultiplayer(GameTime gameTime)
        {
            spriteBatch.DrawString(hud.spriteFont, "Session: " + multiplayerObject.SessionExists().ToString(), new Vector2(10, 10), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
            spriteBatch.DrawString(hud.spriteFont, "Host: " + multiplayerObject.Host.ToString(), new Vector2(10, 30), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);


            // PackDamage returns each aircraft's damage as one packed value, which is cast through
            // int to Aircraft1.EStructureElements. Enum.ToString then prints the member name or
            // names the value maps to, or the bare number when none match.
            ObroNex.Aircraft1.EStructureElements localDamage = (ObroNex.Aircraft1.EStructureElements)(int)multiplayerObject.PackDamage(aircraft);
            // The opponent's aircraft goes through the same PackDamage call, so the two rows use
            // the same packing and can be compared directly.
            ObroNex.Aircraft1.EStructureElements remoteDamage = (ObroNex.Aircraft1.EStructureElements)(int)multiplayerObject.PackDamage(aircraftOpponent);
            spriteBatch.DrawString(hud.spriteFont, "Aircraft damage: " + localDamage.ToString(), new Vector2(10, 560), Color.Red,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            spriteBatch.DrawString(hud.spriteFont, "AircraftOpp damage: " + remoteDamage.ToString(), new Vector2(10, 580), Color.Red,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            // These two rows show the damage carried in the received client and host poses, cast
            // the same way as above. Comparing them with the locally packed rows shows whether the
            // damage value survived the transfer.
            spriteBatch.DrawString(hud.spriteFont, "received Client damage: " + ((ObroNex.Aircraft1.EStructureElements)(int)multiplayerObject.ClientAircraftPose.damage).ToString(), new Vector2(10, 610), Color.Red,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            spriteBatch.DrawString(hud.spriteFont, "received Host damage: " + ((ObroNex.Aircraft1.EStructureElements)(int)multiplayerObject.HostAircraftPose.damage).ToString(), new Vector2(10, 630), Color.Red,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);


            // The fubar rows show the physics fubar state of each aircraft, drawn next to the
            // damage text.
            spriteBatch.DrawString(hud.spriteFont, "Aircraft fubar: " + aircraft.physics.fubar.ToString(), new Vector2(10, 150), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            // lasteSEDamage is joined to the label by string concatenation, which uses its
            // ToString; a null value adds an empty string rather than throwing.
            spriteBatch.DrawString(hud.spriteFont, "last eseDamage: " + lasteSEDamage, new Vector2(10, 170), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            // This row reads physics.fubar from aircraftOpponent instead of the local aircraft.
            spriteBatch.DrawString(hud.spriteFont, "AircraftOpp fubar: " + aircraftOpponent.physics.fubar.ToString(), new Vector2(10, 190), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);

            spriteBatch.DrawString(hud.spriteFont, "lastOpp eseDamage: " + lasteSEDamage, new Vector2(10, 210), Color.Black,
                0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.1f);
        }
         

        #endregion
    }
}
