using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Button = FlightAdventure2.Tests.VirtualPad.Button;

namespace FlightAdventure2.Tests
{
    /// <summary>
    /// Two-player sessions and races over the in-process network stand-in. One side is a player
    /// with the game's own Multiplayer, GuideInteraction, menu pages, Racing and two P-51s; the
    /// other is either a second such player or the running game itself. The second player's
    /// profile, "Player 2", is signed in on pad two by the test.
    /// </summary>
    public class MultiplayerTests
    {
        /// <summary>
        /// One side of a session as the game joins its parts: the multiplayer page, the racing
        /// pages and, per frame, what FAGame calls in flight, in menus and in a race.
        /// </summary>
        class Player
        {
            public readonly GuideInteraction guide = new GuideInteraction();
            public readonly Multiplayer mp = new Multiplayer();
            public readonly UIPageContainer pages = new UIPageContainer();
            public readonly FAGamePadState pad = new FAGamePadState(new GamePadState());
            public readonly P51Mustang aircraft = new P51Mustang(), opponent = new P51Mustang();
            public readonly Racing racing = new Racing();
            public readonly GameState state = new GameState();
            UserSettings settings = new UserSettings();
            readonly StatusMessage status = new StatusMessage();
            readonly Camera camera = new Camera();
            readonly StringWriter shown = new StringWriter();
            public UIPage page;
            readonly bool flies;
            public GameTime time = new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1 / 30.0));

            /// <summary>Without a game the aircraft get no graphics and the race clock no screen.</summary>
            public Player(PlayerIndex index, GameRunner game = null)
            {
                guide.playerIndex = index;
                guide.validPlayerIndex = true;
                guide.gamer = Gamer.SignedInGamers[index];
                mp.Init(guide);
                pages.UIPageMain = new UIPageMainMenu();
                pages.UIPageMultiplayer = new UIPageMultiplayer { multiplayerObject = mp, guideObject = guide, isDemoVersion = false };
                pages.UIPageRacingMenu = new UIPageRacingMenu();
                pages.UIPageRacingMultiplayerLobbyStart = new UIPageRacingMultiplayerLobbyStart { settings = settings, multiplayer = mp, racing = racing };
                byte[] buffer = new byte[1024 * 10];
                foreach (P51Mustang plane in new[] { aircraft, opponent })
                {
                    plane.physics = TestContent.NewAircraft();
                    plane.Init(game == null ? null : game.game.GraphicsDevice, ref buffer);
                    if (game != null)
                        plane.LoadContent(game.game.Content);
                }
                aircraft.replay.opponentReplay = opponent.replay;
                if (game != null)
                {
                    racing.Init(game.game.GraphicsDevice);
                    Terrain previewTerrain = new Terrain();
                    previewTerrain.Init(game.game.GraphicsDevice);
                    pages.UIPageRacingMenuSelectTrack = new UIPageRacingMenuSelectTrack { settings = settings, multiplayer = mp, racing = racing, pylons = new Pylons(), terrain = previewTerrain, camera = camera, guide = guide, isDemoVersion = false };
                }
                else
                    racing.countdown = new Countdown();
                page = pages.UIPageMultiplayer;
                state.GeneralStatus = GameStati.MenusActive;
                flies = game != null;
            }

            /// <summary>The multiplayer page as the player opens it from the main menu.</summary>
            public void OpenMultiplayerPage()
            {
                page = pages.UIPageMultiplayer;
                pages.UIPageMultiplayer.state = UIPageMultiplayer.UIState.Menu;
                state.GeneralStatus = GameStati.MenusActive;
            }

            /// <summary>One update of the page shown; the page switches as the menu cube switches them.</summary>
            public void Menu()
            {
                page.Update(time, pad, pages);
                if (page.nextPageRequest)
                    page = page.nextUIPage;
                if (page.resetBothAircraft && flies)
                {
                    // FAGame's ResetFlight of both aircraft when a session starts
                    aircraft.ResetPhysics(ref settings, true, mp.Host, false, true, PlaneStartPositions.rw15, ResetPhysicsOrigin.hREsetBothAircraftNotHost);
                    opponent.ResetPhysics(ref settings, true, !mp.Host, false, true, PlaneStartPositions.rw15, ResetPhysicsOrigin.hREsetBothAircraft);
                }
                if (page.resetBothAircraft || page.exitMenus)
                    state.GeneralStatus = GameStati.SimulationRunning;
                if (page.startRace)
                {
                    state.GeneralStatus = GameStati.RaceActive;
                    state.RaceStatus = RaceStati.RaceCountdown;
                }
                pad.ResetButtons();
            }

            /// <summary>
            /// What FAGame.UpdateGameAircrafts does in a session: send, receive, fly both aircraft
            /// (without terrain, only send and receive).
            /// </summary>
            public void Fly(Terrain terrain, bool paused)
            {
                mp.UpdateNetworkSession(time, state, aircraft, opponent, paused, racing, false);
                if (terrain == null)
                    return;
                aircraft.UpdateWithNetworkData(pad, camera, settings, terrain, racing, mp, false, null, paused, status, state, 0);
                opponent.UpdateWithNetworkData(pad, camera, settings, terrain, racing, mp, true, aircraft, paused, status, state, 0);
            }

            /// <summary>The client's part of FAGame's race update (UpdateRaceTiming, UpdateRacing).</summary>
            public void Race()
            {
                if (state.RaceStatus == RaceStati.RaceCountdown)
                {
                    state.RaceStatus = RaceStati.RaceActive;
                    racing.StartRace();
                    return;
                }
                if (!mp.multiplayerInfo.SendingFirstTime && !mp.multiplayerInfo.SendingSecondTime)
                    raceTime = mp.multiplayerInfo.hostTime;
                racing.Update(raceTime, mp);
                racing.countdown.Update(racing.GetCurrentTime());
                if (!racing.countdown.signalStart)
                {
                    racing.ResetMultiplayerFlags();
                    mp.ResetRacingStartInfo();
                }
                if (racing.BothHaveFinished())
                    return;
                if (mp.multiplayerInfo.HostGivesUp)
                    racing.RemoteGivesUp();
                if (mp.multiplayerInfo.currentHostGate > racing.multiplayer_hostPreviousGate)
                {
                    racing.GateClearedOpponent(mp.Host);
                    racing.multiplayer_hostPreviousGate = mp.multiplayerInfo.currentHostGate;
                }
                if (mp.multiplayerInfo.currentClientGate > racing.multiplayer_clientPreviousGate)
                {
                    racing.GateCleared(mp.Host);
                    racing.multiplayer_clientPreviousGate = mp.multiplayerInfo.currentClientGate;
                }
            }
            int raceTime;

            /// <summary>A frame of this player in whatever state it is in, with the game's terrain under the aircraft.</summary>
            public void Frame(Terrain terrain)
            {
                time = new GameTime(time.TotalGameTime + TimeSpan.FromSeconds(1 / 30.0), TimeSpan.FromSeconds(1 / 30.0));
                mp.cachedGameTime = time;
                TextWriter console = Console.Out;
                Console.SetOut(shown);
                try
                {
                    guide.Update();
                }
                finally
                {
                    Console.SetOut(console);
                }
                switch (state.GeneralStatus)
                {
                    case GameStati.MenusActive:
                        Menu();
                        if (mp.SessionExists() && mp.IsActive())
                            Fly(terrain, true);
                        break;
                    case GameStati.SimulationRunning:
                        Fly(terrain, false);
                        break;
                    case GameStati.RaceActive:
                        Race();
                        Fly(terrain, false);
                        break;
                }
            }

            /// <summary>The Guide's message boxes shown so far, as the stand-in writes them.</summary>
            public string Shown
            {
                get { return shown.ToString(); }
            }
        }

        /// <summary>Runs two players without a game until done, at most 20 s of frames.</summary>
        static void Run(Player a, Player b, Func<int, bool> frame)
        {
            for (int f = 0; f < 600; f++)
            {
                if (frame(f))
                    return;
                a.Frame(null);
                b.Frame(null);
            }
            Assert.Fail("not done within 600 frames");
        }

        static void WithSecondPlayer(Action test)
        {
            Gamer.SignedInGamers.SignIn(PlayerIndex.Two, "Player 2");
            try
            {
                test();
            }
            finally
            {
                Gamer.SignedInGamers.SignIn(PlayerIndex.Two, null);
            }
        }

        /// <summary>
        /// A joiner decides the host from the seconds of its clock (Next(9) above 4); this finds a
        /// second that makes the creator the host.
        /// </summary>
        static TimeSpan CreatorHostsAt()
        {
            int s = 0;
            while (new Random(s).Next(9) > 4)
                s++;
            return TimeSpan.FromSeconds(s);
        }

        /// <summary>Brings a and b into a session through their multiplayer pages: a creates, b joins.</summary>
        static void Connect(Player a, Player b, TimeSpan joinerClock)
        {
            b.time = new GameTime(joinerClock, TimeSpan.FromSeconds(1 / 30.0));
            a.pad.ASingle = true;                          // Create new system link session
            b.pad.downSingle = true;                       // Join system link session
            bool aStarted = false, bStarted = false;
            Run(a, b, f =>
            {
                if (f == 1)
                    b.pad.ASingle = true;
                aStarted |= a.page.resetBothAircraft;
                bStarted |= b.page.resetBothAircraft;
                return aStarted && bStarted;
            });
        }

        /// <summary>
        /// Start → Multiplayer: one player creates a system-link session, the other finds and joins
        /// it; after the connection test both start the shared flight, each knows the other by
        /// gamertag, and the host is the one the joiner's decision names, once on each side. The
        /// second connection test's packets, sent by the host only, are read on the other side.
        /// </summary>
        [Fact]
        public void ASessionCreatedByOneSideIsFoundAndJoinedByTheOtherAndEachSeesTheOthersGamertag()
        {
            WithSecondPlayer(() =>
            {
                foreach (bool joinerHosts in new[] { false, true })
                {
                    Player a = new Player(PlayerIndex.One), b = new Player(PlayerIndex.Two);
                    TimeSpan clock = CreatorHostsAt();
                    if (joinerHosts)
                        while (new Random(clock.Seconds).Next(9) <= 4)
                            clock += TimeSpan.FromSeconds(1);
                    Connect(a, b, clock);

                    Assert.True(a.mp.IsActive() && b.mp.IsActive());
                    Assert.Equal("Player 2", a.mp.remoteGamer.Gamertag);
                    Assert.Equal("Player", b.mp.remoteGamer.Gamertag);
                    Assert.Equal("Player", a.mp.thisGamer.Gamertag);
                    Assert.Equal(joinerHosts, b.mp.Host);
                    Assert.Equal(!joinerHosts, a.mp.Host);
                    for (int f = 0; f < 4; f++)             // the second connection test: the host's packets reach the client
                    {
                        a.mp.TestNetworkSessionPart2(a.time, a.aircraft, a.opponent);
                        b.mp.TestNetworkSessionPart2(b.time, b.aircraft, b.opponent);
                    }
                    Assert.True(a.mp.SessionExists() && b.mp.SessionExists());
                    Assert.False(a.mp.compatibilityMode || b.mp.compatibilityMode);
                    a.mp.EndSession();
                    b.mp.EndSession();
                }
            });
        }

        /// <summary>
        /// Multiplayer → End existing session on one side: the other side's session update raises
        /// SessionEnded (the host left) or GamerLeft (the client left), and that side ends its
        /// session too and tells its player.
        /// </summary>
        [Fact]
        public void EndingTheSessionOnOneSideEndsItOnTheOther()
        {
            WithSecondPlayer(() =>
            {
                foreach (bool hostEnds in new[] { true, false })
                {
                    Player a = new Player(PlayerIndex.One), b = new Player(PlayerIndex.Two);
                    Connect(a, b, CreatorHostsAt());
                    Player ender = hostEnds ? a : b, other = hostEnds ? b : a;
                    Run(a, b, f => other.mp.SessionExists());       // both in flight
                    ender.OpenMultiplayerPage();
                    Run(a, b, f =>
                    {
                        if (ender.pages.UIPageMultiplayer.Index != 5)
                            ender.pad.downSingle = true;               // to End existing session
                        else if (ender.mp.SessionExists())
                            ender.pad.ASingle = true;
                        return !other.mp.SessionExists();
                    });

                    Assert.False(ender.mp.SessionExists());
                    Assert.Null(other.mp.remoteGamer);
                    Assert.False(other.mp.IsActive());
                    Assert.True(other.mp.sessionEnded);
                    if (hostEnds)
                        Assert.Equal("HostEndedSession", other.mp.networkError);
                    Run(a, b, f => f == 2);
                    Assert.Contains("Multiplayer Session: Multiplayer session ended.", other.Shown);
                }
            });
        }

        static GameStati Status(GameRunner game)
        {
            return game.Field<GameState>("gameStatus").GeneralStatus;
        }

        /// <summary>
        /// The running game creates a system-link session from its menu; a second player joins and
        /// the game hosts. The second player's power reaches the game's opponent aircraft, whose
        /// pose comes back to that player, and the game's aircraft is that player's opponent. The
        /// second player asks for a race on Home Run, the game accepts with A, both get ready in
        /// the lobby, the game flies through the gates first, and both have that result.
        /// </summary>
        [Fact]
        public void TheJoinersPoseGoesRoundTheHostAndAnAcceptedRaceEndsWithOneResultForBoth()
        {
            WithSecondPlayer(() =>
            {
                Player peer = null;
                Racing racing = null;
                PadScript script = new PadScript()
                    .StartFreeFlight()
                    .Press(Button.Start).Press(Button.Down).Press(Button.A).Press(Button.A)   // Multiplayer: Create system link
                    .WaitFor(game => game.Field<MenuCube>("menuCube").pageContainer.UIPageMultiplayer.state == UIPageMultiplayer.UIState.waitingForPlayers)
                    .Do(game =>
                    {
                        peer = new Player(PlayerIndex.Two, game);
                        peer.time = new GameTime(CreatorHostsAt(), TimeSpan.FromSeconds(1 / 30.0));
                        peer.pad.downSingle = true;                          // Join system link session
                        racing = game.Field<Racing>("racing");
                    })
                    .Step((game, t) =>
                    {
                        peer.pad.ASingle = t == 1;
                        peer.Frame(game.Field<Terrain>("terrain"));
                        return peer.state.GeneralStatus == GameStati.SimulationRunning && Status(game) == GameStati.SimulationRunning;
                    })
                    .Do(game =>
                    {
                        Assert.True(game.Field<Multiplayer>("multiplayerObject").Host);
                        Assert.False(peer.mp.Host);
                        peer.pad.State = new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(), new GamePadDPad(ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released));
                        peer.pad.flightControlActive = true;               // power up
                    })
                    .Step((game, t) => { peer.Frame(game.Field<Terrain>("terrain")); return t > 150; })
                    .Do(game =>
                    {
                        AircraftObject hostsOpponent = game.Field<AircraftObject>("aircraftOpponent");
                        Assert.True(hostsOpponent.powerPercentage > 0.5f, "the joiner's power reaches the host");
                        Assert.InRange(Vector3.Distance(peer.aircraft.position, hostsOpponent.position), 0, 0.5f);
                        Assert.True(Vector3.Distance(peer.aircraft.position, new Vector3(5368.68f, 25.136f, -3788.896f)) > 1, "rolls");
                        Assert.InRange(Vector3.Distance(peer.opponent.position, game.Field<AircraftObject>("aircraft").position), 0, 0.5f);
                        peer.pad.State = new GamePadState();
                        peer.page = peer.pages.UIPageRacingMenuSelectTrack;
                        peer.pages.UIPageRacingMenuSelectTrack.settingsMenuRacingIndex = 2;
                        peer.state.GeneralStatus = GameStati.MenusActive;
                        peer.pad.ASingle = true;                           // race request on Home Run
                    })
                    .Step((game, t) => { peer.Frame(game.Field<Terrain>("terrain")); return game.Field<HUD>("hud").showRaceRequestMessage; })
                    .Step((game, t) =>                                     // A accepts, A in the lobby is ready
                    {
                        peer.pad.ASingle = t == 60;
                        peer.Frame(game.Field<Terrain>("terrain"));
                        game.pad.Set(Button.A, t % 40 < 6 && !racing.multiplayer_HostReady);
                        return Status(game) == GameStati.RaceActive && peer.state.GeneralStatus == GameStati.RaceActive;
                    })
                    .Do(game => Assert.Equal(2, racing.currentTrack))
                    .Step((game, t) =>
                    {
                        game.pad.Set(Button.A, false);
                        peer.Frame(game.Field<Terrain>("terrain"));
                        if (racing.countdown.signalStart && !racing.localPlayerFinishes())
                            game.Field<AircraftObject>("aircraft").physics.Position_wd = game.Field<Vector3>("adfTarget") * 10f;
                        return racing.localPlayerFinishes() && peer.racing.remotePlayerFinishes();
                    })
                    .Do(game =>
                    {
                        Assert.True(racing.localPlayerWins() && !racing.remotePlayerWins());
                        Assert.True(peer.racing.remotePlayerWins() && !peer.racing.localPlayerWins());
                        Assert.Equal(racing.currentGate(), peer.racing.currentOpponentGate());
                    });
                GameRunner.Play(30 * 200, script.Run, fullVersion: true);
            });
        }

        /// <summary>
        /// What the player may not use is refused by the game's own checks with its message and
        /// starts no session: the trial refuses the whole page; Xbox LIVE create, join and invite
        /// need the online privilege, which no profile here has.
        /// </summary>
        [Fact]
        public void MultiplayerOptionsThePlayerMayNotUseAreRefusedWithTheGamesMessage()
        {
            Player trial = new Player(PlayerIndex.One);
            trial.pages.UIPageMultiplayer.isDemoVersion = true;
            trial.pad.ASingle = true;
            trial.Frame(null);
            trial.Frame(null);
            Assert.Contains("Full Version Feature: For multiplayer, please purchase the full version on the marketplace.", trial.Shown);
            Assert.False(trial.mp.SessionExists());

            for (int index = 2; index <= 4; index++)            // create LIVE, join LIVE, invite a friend
            {
                Player player = new Player(PlayerIndex.One);
                for (int i = 0; i < index; i++)
                {
                    player.pad.downSingle = true;
                    player.Frame(null);
                }
                player.pad.ASingle = true;
                player.Frame(null);
                player.Frame(null);
                Assert.Contains("Multiplayer: Please sign in with a gold account for this multiplayer option.", player.Shown);
                Assert.False(player.mp.SessionExists());
                Assert.Equal(UIPageMultiplayer.UIState.Menu, player.pages.UIPageMultiplayer.state);
            }
        }
    }
}
