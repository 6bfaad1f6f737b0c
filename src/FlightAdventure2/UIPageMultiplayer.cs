/*
 * Runs the multiplayer menu page as a per-update state machine over a shared Multiplayer object
 * and GuideInteraction. In Menu state the gamepad moves Index across five or six options, and A
 * starts creating, joining or inviting into a session, depending on sign-in and online privileges.
 * Later updates move the page through several states: waiting for the session or a remote gamer,
 * polling the join phases, exchanging test packets to settle which side is host, and waiting for
 * both sides to signal readiness before the session is activated. Draw reads the same state, Index
 * and startMultiplayerCount to show either the option list or a status line. Start and B act only
 * in Menu, waitingForPlayers, and startMultiplayer after a delay.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace FlightAdventure2
{
    public class UIPageMultiplayer : UIPage
    {
        public Multiplayer multiplayerObject;
        public GuideInteraction guideObject;
        public AircraftObject aircraft;
        public AircraftObject opponentAircraft;
        public Camera camera;

        /// <summary>
        /// Set back to TimeSpan.Zero whenever the page enters testingConnectionTestMacineSpeed.
        /// </summary>
        TimeSpan connectionTestTimer1;
        TimeSpan testing2;

        /// <summary>
        /// Zero-based selected option. Draw places the arrow beside row mainMenuYs[Index + 1], so
        /// option 0 sits on row 1 and option 5 on row 6.
        /// </summary>
        public int Index = 0;
        /// <summary>
        /// Upper bound passed to NextOption for menu navigation. Update sets it again on every
        /// call: 6 while a session exists, which exposes "End existing session", and 5 otherwise.
        /// </summary>
        int Entries = 6;
        bool AddRandomBase = false;

        /// <summary>
        /// Set to 0 when a session is found or a remote gamer becomes valid.
        /// </summary>
        int numberOfTries = 0;

        /// <summary>
        /// Filled with values from 0 to 999 on every A press outside demo mode.
        /// </summary>
        int myRandomValueUp = 0;
        int myRandomValueDown = 0;
        /// <summary>
        /// Counts consecutive startMultiplayer updates in which the opponent's ready flag was seen.
        /// It drops to 0 on any update without that flag, and the session starts only once it
        /// passes 30.
        /// </summary>
        int readinessCounter = 0;

        /// <summary>
        /// Updates spent in startMultiplayer, capped at 1000. The creatingSession,
        /// waitingForPlayers, joiningSession and testingConnectionDefineHost states set it to 0.
        /// Start, B and the back hint in Draw need it above startMultiplayerBackTrigger.
        /// </summary>
        int startMultiplayerCount = 0;
        int startMultiplayerBackTrigger = 200;

        public UIState state;
        /// <summary>
        /// Page states in the order the connection flow normally visits them; any error path
        /// returns to Menu.
        /// </summary>
        public enum UIState
        {
            Menu,
            creatingSession,
            joiningSession,
            waitingForPlayers,
            testingConnectionTestMacineSpeed,
            testingConnectionDefineHost,
            startMultiplayer,
        }
        
        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);

            // Asks for a repaint on every update, so each status line stays current while the
            // state machine runs.
            redrawRequired = true;

            // read gamepad state
            if (state == UIState.Menu)
            {                             
                // Navigation works only in Menu state and wraps within Entries through NextOption.
                // Entries is computed further down, so a change in session existence affects the
                // bound from the next update on.
                if (gamepad.downSingle)
                    Index = NextOption(true, Index, Entries);
                if (gamepad.upSingle)
                    Index = NextOption(false, Index, Entries);

                
            }

            // When a session exists, the sixth option (End existing session) becomes reachable.
            if (multiplayerObject.SessionExists())
            {
                Entries = 6;

                // With a session open but no valid sign-in, the session is ended and the page
                // falls back to Menu.
                if (!guideObject.validSignIn)
                {
                    bool invalid = false;

                    if (!invalid)
                    {
                        state = UIState.Menu;
                        redrawRequired = true;
                        multiplayerObject.EndSession();
                    }
                }
            }
            else
            {
                // Without a session, option 5 is not offered, so an Index left at 5 from an
                // earlier session goes back to 0 before Entries shrinks to 5.
                if (Index == 5)
                {
                    Index = 0;
                }

                Entries = 5;
            }

            

            // Start leaves the menus from Menu, from waitingForPlayers (ending the session first),
            // and from startMultiplayer only after more than startMultiplayerBackTrigger updates.
            // Every other state ignores Start.
            if (gamepad.StartSingle)
            {
                switch (state)
                {
                    case UIState.Menu:
                        exitMenus = true;
                        break;


                    case UIState.waitingForPlayers:
                        multiplayerObject.EndSession();
                        exitMenus = true;
                        break;

                    case UIState.startMultiplayer:
                        if (startMultiplayerCount > startMultiplayerBackTrigger)
                        {
                            exitMenus = true;
                        }
                        break;
                }
            }

            // B returns to the main page under the same state rules as Start, with turnLeft false
            // for the page transition. In waitingForPlayers it ends the session before leaving.
            if (gamepad.BSingle)
            {
                switch (state)
                {
                    case UIState.Menu:
                        nextUIPage = pageContainer.UIPageMain;
                        nextPageRequest = true;
                        turnLeft = false;
                        break;

                    case UIState.waitingForPlayers:
                        multiplayerObject.EndSession();
                        nextUIPage = pageContainer.UIPageMain;
                        nextPageRequest = true;
                        turnLeft = false;
                        break;

                    case UIState.startMultiplayer:
                        if (startMultiplayerCount > startMultiplayerBackTrigger)
                        {
                            nextUIPage = pageContainer.UIPageMain;
                            nextPageRequest = true;
                            turnLeft = false;
                        }
                        break;
                }
            }
            
            if (gamepad.ASingle)
            {
                // In the demo build every A press only queues the purchase message; no session
                // work happens.
                if (isDemoVersion == true)
                {
                    guideObject.AddMessage(new GuideMessageInfo(guideObject.playerIndex, "Full Version Feature", "For multiplayer, please purchase the full version on the marketplace.", MessageBoxIcon.Warning));
                }
                else
                {
                    // The seed is the Seconds component (0–59) of total game time, so presses in
                    // the same second of any minute produce the same pair. Each Next(1000) yields
                    // 0 to 999.
                    Random random = new Random(gameTime.TotalGameTime.Seconds);

                    myRandomValueUp = random.Next(1000);
                    myRandomValueDown = random.Next(1000);

                    switch (state)
                    {
                        // The options match Draw's rows: 0 creates a system link session, 1 joins
                        // one, 2 creates an online session, 3 joins one, 4 invites a friend, 5
                        // ends the session. Options 0–4 do nothing while a session already exists.
                        case UIState.Menu:

                            if (Index == 0)
                            {
                                if (!multiplayerObject.SessionExists())
                                {
                                    if (guideObject.validSignIn)
                                    {
                                        // The state changes before CreateSession, and
                                        // createSessionError is checked right after the call. A
                                        // failure therefore returns to Menu within the same
                                        // update, and the creatingSession case below never sees
                                        // it.
                                        state = UIState.creatingSession;
                                        redrawRequired = true;

                                        // The third argument is true here and false for the online
                                        // and invite options, which is the only difference between
                                        // those create calls.
                                        multiplayerObject.CreateSession(gameTime, guideObject.gamer.Gamertag, true);

                                        if (multiplayerObject.createSessionError)
                                        {
                                            state = UIState.Menu;
                                        }
                                    }
                                    else
                                    {
                                        guideObject.AddMessage(new GuideMessageInfo(guideObject.playerIndex, "Multiplayer", "Please sign in for this multiplayer option.", MessageBoxIcon.Error));
                                    }
                                }
                            }
                            else if (Index == 1)
                            {
                                if (!multiplayerObject.SessionExists())
                                {
                                    if (guideObject.validSignIn)
                                    {
                                        // On an immediate joinSessionError, ResetJoinSessionFlags
                                        // runs before the return to Menu, so the next join attempt
                                        // starts from cleared flags.
                                        state = UIState.joiningSession;
                                        redrawRequired = true;

                                        multiplayerObject.JoinSession(gameTime, guideObject.gamer.Gamertag, guideObject);

                                        if (multiplayerObject.joinSessionError)
                                        {
                                            multiplayerObject.ResetJoinSessionFlags();
                                            state = UIState.Menu;
                                        }
                                    }
                                    else
                                    {
                                        guideObject.AddMessage(new GuideMessageInfo(guideObject.playerIndex, "Multiplayer", "Please sign in for this multiplayer option.", MessageBoxIcon.Error));
                                    }
                                }
                            }
                            else if (Index == 2)
                            {
                                if (!multiplayerObject.SessionExists())
                                {
                                    // Online options also require the signed-in gamer's
                                    // AllowOnlineSessions privilege; otherwise a sign-in error
                                    // message is queued.
                                    if (guideObject.validSignIn && guideObject.gamer.Privileges.AllowOnlineSessions)
                                    {
                                        state = UIState.creatingSession;
                                        redrawRequired = true;
                                        multiplayerObject.CreateSession(gameTime, guideObject.gamer.Gamertag, false);

                                        if (multiplayerObject.createSessionError)
                                        {
                                            state = UIState.Menu;
                                        }
                                    }
                                    else
                                    {
                                        guideObject.AddMessage(new GuideMessageInfo(guideObject.playerIndex, "Multiplayer", "Please sign in with a gold account for this multiplayer option.", MessageBoxIcon.Error));
                                    }
                                }
                            }
                            else if (Index == 3)
                            {
                                if (!multiplayerObject.SessionExists())
                                {
                                    if (guideObject.validSignIn && guideObject.gamer.Privileges.AllowOnlineSessions)
                                    {
                                        state = UIState.joiningSession;
                                        redrawRequired = true;
                                        // Same flow as option 1, but through JoinXBoxLIVESession.
                                        multiplayerObject.JoinXBoxLIVESession(gameTime, guideObject.gamer.Gamertag, guideObject);

                                        if (multiplayerObject.joinSessionError)
                                        {
                                            multiplayerObject.ResetJoinSessionFlags();
                                            state = UIState.Menu;
                                        }
                                    }
                                    else
                                    {
                                        guideObject.AddMessage(new GuideMessageInfo(guideObject.playerIndex, "Multiplayer", "Please sign in with a gold account for this multiplayer option.", MessageBoxIcon.Error));
                                    }
                                }
                            }
                            else if (Index == 4)
                            {
                                if (!multiplayerObject.SessionExists())
                                {
                                    if (guideObject.validSignIn && guideObject.gamer.Privileges.AllowOnlineSessions)
                                    {
                                        redrawRequired = true;
                                        // If ShowPlayerInviteDialog returns false, the page stays
                                        // in Menu. Otherwise an online session is created, just as
                                        // for option 2.
                                        if (guideObject.ShowPlayerInviteDialog() == false)
                                        {
                                            state = UIState.Menu;
                                        }
                                        else
                                        {
                                            state = UIState.creatingSession;
                                            multiplayerObject.CreateSession(gameTime, guideObject.gamer.Gamertag, false);

                                            if (multiplayerObject.createSessionError)
                                            {
                                                state = UIState.Menu;
                                            }
                                        }

                                    }
                                    else
                                    {
                                        guideObject.AddMessage(new GuideMessageInfo(guideObject.playerIndex, "Multiplayer", "Please sign in with a gold account for this multiplayer option.", MessageBoxIcon.Error));
                                    }
                                }
                            }
                            else if (Index == 5)
                            {
                                // Ending the session also resets Index to 0, because the
                                // session-only option 5 disappears on the next update.
                                Index = 0;
                                state = UIState.Menu;
                                redrawRequired = true;
                                multiplayerObject.EndSession();
                            }

                            break;
                        // A has no effect while the machine speed test runs.
                        case UIState.testingConnectionTestMacineSpeed:

                            break;
                    }
                }
            }

            // Runs after input handling, so a state chosen by A on this update is already advanced
            // here.
            switch (state)
            {
                // Waits until SessionExists reports the new session, then waits for players.
                case UIState.creatingSession:
                    startMultiplayerCount = 0;
                    if (multiplayerObject.SessionExists())
                    {
                        state = UIState.waitingForPlayers;
                        redrawRequired = true;
                        numberOfTries = 0;
                    }
                    break;

                case UIState.waitingForPlayers:
                    startMultiplayerCount = 0;
                    // Once a remote gamer is valid, networking is marked active and the connection
                    // test starts. TestNetworkSessionPart1 runs on every update in this state,
                    // before and after a gamer arrives.
                    if (multiplayerObject.RemoteGamerValid())
                    {
                        multiplayerObject.networkActive = true;
                        state = UIState.testingConnectionTestMacineSpeed;
                        connectionTestTimer1 = TimeSpan.Zero;
                        numberOfTries = 0;

                    }

                    redrawRequired = true;

                    multiplayerObject.TestNetworkSessionPart1(gameTime);
                    break;

                case UIState.joiningSession:
                    startMultiplayerCount = 0;
                    // Polls the join phases in fixed priority: completed, join in progress,
                    // session check, then session find. Any joinSessionError raised by a poll
                    // resets the flags and returns to Menu.
                    if (multiplayerObject.joinSessionCompleted)
                    {
                        // A completed join clears inviteAccepted, which selects the invited update
                        // path below. The state moves on only when a remote gamer is valid; until
                        // then the page keeps waiting here.
                        multiplayerObject.inviteAccepted = false;
                        if (multiplayerObject.RemoteGamerValid())
                        {
                            multiplayerObject.networkActive = true;

                            state = UIState.testingConnectionTestMacineSpeed;
                            connectionTestTimer1 = TimeSpan.Zero;
                            numberOfTries = 0;

                            multiplayerObject.ResetJoinSessionFlags();
                        }
                    }
                    else if (multiplayerObject.joinSessionInProgress)
                    {
                        // Joins started by accepting an invite use UpdateJoinSessionInvited; other
                        // joins use UpdateJoinSession.
                        if (multiplayerObject.inviteAccepted)
                        {
                            multiplayerObject.UpdateJoinSessionInvited();
                        }
                        else
                        {
                            multiplayerObject.UpdateJoinSession();
                        }

                        if (multiplayerObject.joinSessionError)
                        {
                            multiplayerObject.ResetJoinSessionFlags();
                            state = UIState.Menu;
                        }

                    }
                    else if (multiplayerObject.checkSessionInProgress)
                    {
                        multiplayerObject.UpdateCheckSession();

                        if (multiplayerObject.joinSessionError)
                        {
                            multiplayerObject.ResetJoinSessionFlags();
                            state = UIState.Menu;
                        }
                    }
                    else if (multiplayerObject.findSessionInProgress)
                    {
                        multiplayerObject.UpdateFindSession();

                        if (multiplayerObject.joinSessionError)
                        {
                            multiplayerObject.ResetJoinSessionFlags();
                            state = UIState.Menu;
                        }
                    }
                    else
                    {
                        // No phase is active and no session exists, so the join ended without a
                        // session; the flags are reset and the menus are left.
                        if (!multiplayerObject.SessionExists())
                        {
                            multiplayerObject.ResetJoinSessionFlags();
                            state = UIState.Menu;
                            exitMenus = true;
                        }
                    }

                    redrawRequired = true;
                    break;

                case UIState.testingConnectionTestMacineSpeed:
                    // Nothing advances until a test packet arrives. In compatibility mode the
                    // joiner makes itself host at once, and the other side waits for
                    // readyToStartReceived, then chooses host from the opponent's measured rates.
                    if (multiplayerObject.testPacketReceived)
                    {
                        if (multiplayerObject.compatibilityMode)
                        {
                            if (multiplayerObject.IAmTheJoiner)
                            {
                                multiplayerObject.Host = true;
                                state = UIState.testingConnectionDefineHost;
                            }
                            else
                            {
                                if (multiplayerObject.readyToStartReceived)
                                {

                                    // An opponent upstream of 0 counts as "host here". Otherwise
                                    // this side hosts when the opponent's upstream is not above
                                    // its downstream. For example, up 2000 and down 5000 gives
                                    // Host true, while up 6000 and down 5000 gives false.
                                    if (multiplayerObject.Opponent_BytesPerSecondUpStream == 0)
                                    {
                                        multiplayerObject.Host = true;
                                    }
                                    else
                                    {
                                        multiplayerObject.Host = multiplayerObject.Opponent_BytesPerSecondUpStream <= multiplayerObject.Opponent_BytesPerSecondDownStream;
                                    }

                                    state = UIState.testingConnectionDefineHost;
                                }
                            }
                        }
                        else
                        {
                            // Outside compatibility mode the joiner moves on at once, and the
                            // other side waits for the joiner's final decision, which
                            // testingConnectionDefineHost then reads.
                            if (multiplayerObject.IAmTheJoiner)
                            {
                                state = UIState.testingConnectionDefineHost;
                            }
                            else
                            {
                                if (multiplayerObject.Opponent_JoinerDecisionFinal)
                                {
                                    state = UIState.testingConnectionDefineHost;
                                }
                            }
                        }
                    }

                    redrawRequired = true;
                    // Test packets continue only while testConnection is set; startMultiplayer
                    // clears it when the session starts.
                    if (multiplayerObject.testConnection)
                    {
                        multiplayerObject.TestNetworkSessionPart1(gameTime);
                    }
                    break;

                case UIState.testingConnectionDefineHost:
                    startMultiplayerCount = 0;
                    bool hostDefinitionValid = true;
                    // In compatibility mode Host was already decided in the previous state, so the
                    // page moves straight on to startMultiplayer.
                    if (multiplayerObject.compatibilityMode)
                    {
                        // nothing to be done here
                    }
                    else
                    {
                        // On a version mismatch, versionCheckTimer grows on each update while
                        // hostDefinitionValid stays false, which holds the page here. Once the
                        // timer passes 60, the error is shown, the session ends and the state
                        // becomes Menu; the false flag keeps that Menu state from being
                        // overwritten below.
                        if (multiplayerObject.myVersion < multiplayerObject.opponentVersion)
                        {
                            multiplayerObject.versionCheckTimer++;
                            if (multiplayerObject.versionCheckTimer > 60)
                            {
                                guideObject.AddMessage(new GuideMessageInfo(guideObject.playerIndex, "Multiplayer Session", "The other side of the connection has a newer version of the game. The session can not be connected.", MessageBoxIcon.Error));
                                multiplayerObject.EndSession();
                                multiplayerObject.ResetJoinSessionFlags();
                                state = UIState.Menu;
                            }

                            hostDefinitionValid = false;
                        }

                        if (multiplayerObject.myVersion > multiplayerObject.opponentVersion)
                        {
                            multiplayerObject.versionCheckTimer++;
                            if (multiplayerObject.versionCheckTimer > 60)
                            {
                                guideObject.AddMessage(new GuideMessageInfo(guideObject.playerIndex, "Multiplayer Session", "The other side of the connection has an older version of the game. The session can not be connected.", MessageBoxIcon.Error));
                                multiplayerObject.EndSession();
                                multiplayerObject.ResetJoinSessionFlags();
                                state = UIState.Menu;
                            }

                            hostDefinitionValid = false;
                        }

                        // Both sides derive Host from the joiner's single decision. The joiner
                        // uses its own JoinerIsHost, and the other side takes the opposite of the
                        // joiner's value as received, so the two sides end up with opposite Host
                        // values.
                        if (multiplayerObject.IAmTheJoiner == false)
                        {
                            if (multiplayerObject.Opponent_JoinerIsHost == true)
                            {
                                multiplayerObject.Host = false;
                            }
                            else
                            {
                                multiplayerObject.Host = true;
                            }
                        }
                        else
                        {
                            if (multiplayerObject.JoinerIsHost == true)
                            {
                                multiplayerObject.Host = true;
                            }
                            else
                            {
                                multiplayerObject.Host = false;
                            }
                        }
                    }
                    

                    // A valid host decision moves the page to startMultiplayer with
                    // readinessCounter cleared, so the 30-update readiness window starts fresh.
                    if (hostDefinitionValid)
                    {
                        state = UIState.startMultiplayer;
                        readinessCounter = 0;
                    }

                    redrawRequired = true;
                    if (multiplayerObject.testConnection)
                    {
                        multiplayerObject.TestNetworkSessionPart1(gameTime);
                    }

                    break;


                case UIState.startMultiplayer:
                    // This side's ready flag is raised on every update in this state.
                    multiplayerObject.readyToStart = true;
                    startMultiplayerCount++;
                    readinessCounter++;

                    // The cap keeps the counter bounded while the page waits here indefinitely; it
                    // only needs to exceed startMultiplayerBackTrigger.
                    if (startMultiplayerCount > 1000) startMultiplayerCount = 1000;

                    if (multiplayerObject.testConnection)
                    {
                        multiplayerObject.TestNetworkSessionPart1(gameTime);
                    }

                    // Readiness must be continuous, and any update without the opponent's flag
                    // restarts the count.
                    if (!multiplayerObject.readyToStartReceived)
                    {
                        readinessCounter = 0;
                    }

                        

                    // With the opponent's flag present from the first update, the counter reaches
                    // 31 on the 31st update and the session is activated. The test traffic stops,
                    // SetActiveState runs, and resetBothAircraft is set.
                    if (readinessCounter > 30 && multiplayerObject.readyToStart && multiplayerObject.readyToStartReceived)
                    {
                        multiplayerObject.testConnection = false;

                        multiplayerObject.SetActiveState();
                        resetBothAircraft = true;
                    }

                    break;
            }


        }


        /// <summary>
        /// Allows the game component to draw itself.
        /// </summary>
        public override void Draw()
        {
            // Left edge of the option text; the selection arrow is drawn 35 pixels to its left.
            int x = 100;

            device.Clear(Color.DarkOliveGreen);

            DrawMainBackground();

            spriteBatch.DrawString(spriteFont, "Multiplayer Menu", new Vector2(10f, 10f), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
            
            switch (state)
            {
                case UIState.Menu:
                    DrawSelectAndBack();

                    // Unavailable options are drawn gray. With a session open, only "End existing
                    // session" is white; without one, options 0–4 are white and the last is gray.
                    if (multiplayerObject.SessionExists())
                    {
                        spriteBatch.DrawString(spriteFont, "Create new system link session", new Vector2(x, mainMenuYs[1]), Color.Gray, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                        spriteBatch.DrawString(spriteFont, "Join system link session", new Vector2(x, mainMenuYs[2]), Color.Gray, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                        spriteBatch.DrawString(spriteFont, "Create new XBox Live session", new Vector2(x, mainMenuYs[3]), Color.Gray, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                        spriteBatch.DrawString(spriteFont, "Join XBox Live session", new Vector2(x, mainMenuYs[4]), Color.Gray, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                        spriteBatch.DrawString(spriteFont, "Invite a friend", new Vector2(x, mainMenuYs[5]), Color.Gray, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                        spriteBatch.DrawString(spriteFont, "End existing session", new Vector2(x, mainMenuYs[6]), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);

                    }
                    else
                    {
                        spriteBatch.DrawString(spriteFont, "Create new system link session", new Vector2(x, mainMenuYs[1]), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                        spriteBatch.DrawString(spriteFont, "Join system link session", new Vector2(x, mainMenuYs[2]), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                        spriteBatch.DrawString(spriteFont, "Create new XBox Live session", new Vector2(x, mainMenuYs[3]), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                        spriteBatch.DrawString(spriteFont, "Join XBox Live session", new Vector2(x, mainMenuYs[4]), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                        spriteBatch.DrawString(spriteFont, "Invite a friend", new Vector2(x, mainMenuYs[5]), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                        spriteBatch.DrawString(spriteFont, "End existing session", new Vector2(x, mainMenuYs[6]), Color.Gray, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.5f);
                    }

                    // A 30×30 arrow beside the selected row, offset 4 pixels down. Index + 1
                    // matches the rows, which start at mainMenuYs[1].
                    Rectangle fromRecOption3 = new Rectangle(x - 35, mainMenuYs[Index + 1] + 4, 30, 30);

                    // The demo build draws an overlay from the shared texture and always shows the
                    // red arrow, since no option works there.
                    if (isDemoVersion)
                    {
                        spriteBatch.Draw(texture, new Rectangle(240, 100, 192, 276), new Rectangle(924, 402, 96, 138), new Color(1f, 1f, 1f, 0.8f));
                        spriteBatch.Draw(texture, fromRecOption3, ReplayArrowRed, Color.White);
                    }
                    else
                    {
                        // The arrow is green when the selected option is available and red when it
                        // is not, matching the white and gray text. With a session, only Index 5
                        // is green; without one, only 0–4 are green.
                        if (multiplayerObject.SessionExists())
                        {
                            // active arrow
                            if (Index >= 0 && Index <= 4)
                            {
                                spriteBatch.Draw(texture, fromRecOption3, ReplayArrowRed, Color.White);
                            }
                            else
                            {
                                spriteBatch.Draw(texture, fromRecOption3, ReplayArrowGreen, Color.White);
                            }
                        }
                        else
                        {
                            // active arrow
                            if (Index >= 0 && Index <= 4)
                            {
                                spriteBatch.Draw(texture, fromRecOption3, ReplayArrowGreen, Color.White);
                            }
                            else
                            {
                                spriteBatch.Draw(texture, fromRecOption3, ReplayArrowRed, Color.White);
                            }
                        }
                    }
                    
                    break;

                case UIState.creatingSession:
                    // Only the transient states without input draw no select/back prompt;
                    // waitingForPlayers shows DrawBack because Start and B work there.
                    spriteBatch.DrawString(spriteFont, "Creating new session...", new Vector2(x, mainMenuYs[4]), Color.Goldenrod);
                    break;

                case UIState.waitingForPlayers:
                    DrawBack();
                    spriteBatch.DrawString(spriteFont, "Stand by for incoming traffic...", new Vector2(100f, mainMenuYs[4]), Color.Goldenrod);
                    break;

                case UIState.joiningSession:
                    // Shows the text for the first active join phase, in the same priority Update
                    // polls them; nothing extra is drawn when none is active.
                    if (multiplayerObject.joinSessionInProgress == true)
                    {
                        spriteBatch.DrawString(spriteFont, "Joining sessions...", new Vector2(100f, mainMenuYs[4]), Color.Goldenrod);
                    }
                    else if (multiplayerObject.checkSessionInProgress == true)
                    {
                        spriteBatch.DrawString(spriteFont, "Checking possible session...", new Vector2(100f, mainMenuYs[4]), Color.Goldenrod);
                    }
                    else if (multiplayerObject.findSessionInProgress == true)
                    {
                        spriteBatch.DrawString(spriteFont, "Looking for sessions...", new Vector2(100f, mainMenuYs[4]), Color.Goldenrod);
                    }
                    break;

                case UIState.testingConnectionTestMacineSpeed:
                    spriteBatch.DrawString(spriteFont, "Testing session...", new Vector2(100f, mainMenuYs[4]), Color.Goldenrod);

                    break;

                case UIState.testingConnectionDefineHost:
                    spriteBatch.DrawString(spriteFont, "Testing session...", new Vector2(100f, mainMenuYs[4]), Color.Goldenrod);



                    break;

                case UIState.startMultiplayer:
                    spriteBatch.DrawString(spriteFont, "Setting up session...", new Vector2(100f, mainMenuYs[4]), Color.Goldenrod);
                    // The back hint appears on the same condition that enables Start and B for
                    // this state in Update.
                    if (startMultiplayerCount > startMultiplayerBackTrigger)
                    {
                        DrawBack();
                    }
                    break;
            }

        }
    }
}
