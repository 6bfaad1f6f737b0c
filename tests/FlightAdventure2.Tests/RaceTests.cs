/*
 * Tests races from clock to record. The first tests build a Racing on Home Run and feed it frames
 * through Frame, which runs the clock and then tests the aircraft's collision spheres against the
 * sphere of the gate that is due. They check gate order, the time limit and when a record is kept
 * or replaced, then save and load records and a ghost through the Guide. The game's
 * CollisionObject is reached by reflection, and background saves and loads are polled with WaitFor
 * until their active flags drop. The last test plays the menus, the race and the saving in a
 * running game with a scripted pad, then starts a second game that races the saved ghost.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;
using Button = FlightAdventure2.Tests.VirtualPad.Button;

namespace FlightAdventure2.Tests
{
    public class RaceTests
    {
        /// <summary>The origin the gate positions are counted from (Pylons.Init).</summary>
        static readonly Vector3 pylonsPosition = new Vector3(5452.0f, 27.1f, -3682.4f);
        /// <summary>
        /// Index of Home Run in the per-track arrays such as trackRecordTime, trackRecordHolder and
        /// ghostName.
        /// </summary>
        const int homeRun = 2;

        /// <summary>
        /// One Multiplayer with nothing set up, shared by every Frame call.
        /// </summary>
        static readonly Multiplayer noSession = new Multiplayer();

        /// <summary>
        /// A race on a track as the ghost pages start it: against time there is no opponent
        /// (RemoteGivesUp), against a ghost the ghost is the opponent.
        /// </summary>
        static Racing NewRace(int track, bool againstGhost = false)
        {
            // The track is set before NewRace, and the opponent is given up or kept before
            // StartRace is called.
            Racing racing = new Racing();
            racing.countdown = new Countdown();
            racing.SetCurrentTrack(track);
            racing.NewRace();
            if (!againstGhost)
                racing.RemoteGivesUp();
            racing.StartRace();
            return racing;
        }

        /// <summary>The game's collision spheres (CollisionObject, internal to the game).</summary>
        class CollisionObject
        {
            static readonly Type type = typeof(Racing).Assembly.GetType("FlightAdventure2.CollisionObject");
            /// <summary>
            /// Activator.CreateInstance with true also accepts a nonpublic parameterless
            /// constructor.
            /// </summary>
            readonly object spheres = Activator.CreateInstance(type, true);

            object Call(string method, params object[] args)
            {
                // The method is found by the runtime types of the arguments, so every argument
                // must have exactly the parameter's type, such as an int for a set number. A null
                // argument throws here before any call is made.
                return type.GetMethod(method, args.Select(a => a.GetType()).ToArray()).Invoke(spheres, args);
            }

            public void Update(Vector3 position, Quaternion orientation, float scale, Vector3 centerOfGravity) { Call("Update", position, orientation, scale, centerOfGravity); }
            public void UseCoordinateSet(Vector3 basePosition, int set) { Call("UseCoordinateSet", basePosition, set); }
            public Vector3 GetADFTarget(Vector3 basePosition, int set) { return (Vector3)Call("GetADFTarget", basePosition, set); }
            /// <summary>
            /// The other wrapper's inner object is passed, so the game compares two instances of
            /// its own type.
            /// </summary>
            public bool CollidesWith(CollisionObject other) { return (bool)Call("CollidesWith", other.spheres); }

            public static CollisionObject Load(string name)
            {
                CollisionObject collision = new CollisionObject();
                // The path is built from the name under the Collision folder with the .col
                // extension, so "P51_3_2" gives Collision\P51_3_2.col.
                collision.Call("LoadContent", @"Collision\" + name + ".col");
                return collision;
            }
        }

        static CollisionObject Load(string name)
        {
            return CollisionObject.Load(name);
        }

        static void WaitFor(Func<bool> done)
        {
            // Polls every 10 ms for up to 30 seconds of wall time and fails the test with the
            // message if the condition never holds; a condition that throws ends the wait at once.
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "the background file action did not finish");
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// One frame of a solo race as FAGame runs it (UpdateRaceTiming, UpdateRacing): the clock,
        /// then the aircraft's spheres against the gate sphere of the gate it has to fly next.
        /// </summary>
        static bool Frame(Racing racing, int time, CollisionObject plane, CollisionObject gate, Vector3 position)
        {
            // The clock is updated after racing.Update and with the race's own current time, so
            // both see the same time in this frame.
            racing.Update(time, noSession);
            racing.countdown.Update(racing.GetCurrentTime());
            plane.Update(position, Quaternion.Identity, 0.1f, Vector3.Zero);
            // The gate object is moved to the coordinate set of the gate that is due, so a hit
            // only counts for that gate.
            gate.UseCoordinateSet(pylonsPosition, racing.GetCollisionObjectCoordinateSetNumber());
            // Once both have finished nothing counts any more; a frame without contact returns
            // false without calling GateCleared.
            if (racing.BothHaveFinished() || !plane.CollidesWith(gate))
                return false;
            racing.GateCleared(true);
            return true;
        }

        [Fact]
        public void GatesCountInOrderThroughTheGateSphereAndTheLastOneStopsTheClock()
        {
            Racing racing = NewRace(homeRun);
            CollisionObject plane = Load("P51_3_2"), gate = Load("Pylon_G_3_1");
            int gates = racing.numberOfGates();
            // Seven gates, one for each offset in Gates.
            Assert.Equal(7, gates);

            int time = 0;
            // The frame at time 0 starts the countdown, and the frame at countdownTicks gives the
            // start signal.
            Frame(racing, time, plane, gate, Vector3.Zero);
            Assert.True(racing.countdown.countdownActive);
            time = Countdown.countdownTicks;
            Frame(racing, time, plane, gate, Vector3.Zero);
            Assert.True(racing.countdown.signalStart);
            for (int n = 0; n < gates; n++)
            {
                // Each gate comes 200 ticks after the one before, so with seven gates the finish
                // is at countdownTicks + 1400.
                time += 200;
                int set = racing.GetCollisionObjectCoordinateSetNumber();
                Vector3 next = gate.GetADFTarget(pylonsPosition, set);
                if (n + 1 < gates)
                    Assert.False(Frame(racing, time, plane, gate, gate.GetADFTarget(pylonsPosition, set + 1)), "a gate out of order");
                // Four units above the target is outside the gate sphere, so passing over a gate
                // does not count.
                Assert.False(Frame(racing, time, plane, gate, next + new Vector3(0, 4, 0)), "over the gate");
                Assert.True(Frame(racing, time, plane, gate, next), "gate " + n);
                Assert.Equal(n + 1, racing.currentGate());
            }
            int finish = time;
            Assert.True(racing.localPlayerWins());
            // firstPlaceTime keeps the absolute finish tick, while centiSecondsFirst counts from
            // the start signal, so countdownTicks is subtracted before the conversion.
            Assert.Equal(finish, racing.firstPlaceTime);
            Assert.Equal(Countdown.ToCentiSeconds(finish - Countdown.countdownTicks), racing.countdown.centiSecondsFirst);
            Assert.True(racing.IsFinished());

            // 300 ticks after the finish the winning time is still the one from the finish, so
            // later clock updates do not move it.
            Frame(racing, time + 300, plane, gate, Vector3.Zero);
            Assert.Equal(Countdown.ToCentiSeconds(finish - Countdown.countdownTicks), racing.countdown.centiSecondsFirst);

            // UpdateRaceInfo stores the win as the record under localPlayerName, which is why the
            // name is set first.
            racing.localPlayerName = "Player";
            racing.UpdateRaceInfo();
            Assert.Equal(finish, racing.trackRecordTime[homeRun]);
            Assert.Equal("Player", racing.trackRecordHolder[homeRun]);
        }

        [Fact]
        public void TheTimeLimitEndsTheRaceWithoutAWinner()
        {
            Racing racing = NewRace(homeRun);
            // A record is stored first so the test can show that a race without a winner leaves it
            // as it is.
            racing.trackRecordTime[homeRun] = 5000;
            racing.trackRecordHolder[homeRun] = "Ace";
            // maxTime counts ticks from the start signal: with 600 the end comes at countdownTicks
            // + 600 and not one tick earlier.
            racing.countdown.maxTime = 600;
            CollisionObject plane = Load("P51_3_2"), gate = Load("Pylon_G_3_1");
            Frame(racing, 0, plane, gate, Vector3.Zero);
            // Clearing the first gate (set 31) shows that the race is running before the limit is
            // reached.
            Assert.True(Frame(racing, Countdown.countdownTicks, plane, gate, gate.GetADFTarget(pylonsPosition, 31)));

            Frame(racing, Countdown.countdownTicks + 599, plane, gate, Vector3.Zero);
            Assert.False(racing.countdown.signalEnd);
            Frame(racing, Countdown.countdownTicks + 600, plane, gate, Vector3.Zero);
            Assert.True(racing.countdown.signalEnd);

            // FAGame, RaceActive: the time-out finishes both, then the end-of-race page opens.
            racing.BothFinish();
            racing.UpdateRaceInfo();
            Assert.True(racing.IsFinished());
            // With no winner on either side, the stored record and its holder stay unchanged.
            Assert.False(racing.localPlayerWins() || racing.remotePlayerWins());
            Assert.Equal(5000, racing.trackRecordTime[homeRun]);
            Assert.Equal("Ace", racing.trackRecordHolder[homeRun]);
        }

        [Fact]
        public void ARecordStandsUntilAFasterOrEqualWinBeatsIt()
        {
            Racing racing = NewRace(homeRun);
            racing.localPlayerName = "Player";
            racing.trackRecordTime[homeRun] = 3000;
            racing.trackRecordHolder[homeRun] = "Ace";
            // A firstPlaceTime faster than the record, set by hand, followed by GiveUp still
            // leaves the 3000 record, so a time without a win is not taken.
            racing.firstPlaceTime = 2000;
            racing.GiveUp();
            racing.UpdateRaceInfo();
            Assert.Equal(3000, racing.trackRecordTime[homeRun]);

            CollisionObject plane = Load("P51_3_2"), gate = Load("Pylon_G_3_1");
            racing = NewRace(homeRun);
            racing.localPlayerName = "Player";
            racing.trackRecordTime[homeRun] = 3000;
            racing.trackRecordHolder[homeRun] = "Ace";
            // Every frame uses time 3100 and aims at the target of the gate that is due, so each
            // call clears one gate and the finish is at 3100, slower than the 3000 record.
            for (int n = 0; n < racing.numberOfGates(); n++)
                Frame(racing, 3100, plane, gate, gate.GetADFTarget(pylonsPosition, racing.GetCollisionObjectCoordinateSetNumber()));
            racing.UpdateRaceInfo();
            Assert.Equal(3000, racing.trackRecordTime[homeRun]);
            Assert.Equal("Ace", racing.trackRecordHolder[homeRun]);

            // With the record lowered to 3100 the same finish equals it, and an equal time takes
            // the record.
            racing.trackRecordTime[homeRun] = 3100;
            racing.UpdateRaceInfo();
            Assert.Equal("Player", racing.trackRecordHolder[homeRun]);
        }

        [Fact]
        public void RecordsAndAGhostAreSavedAndTheNextGameLoadsAndRacesThem()
        {
            GuideInteraction guide = TestStorage.SignedInGuide();
            // A 10 KB scratch array is handed to Replay.Init, and the ghost's replay later gets
            // the same array.
            byte[] buffer = new byte[1024 * 10];
            Racing racing = NewRace(homeRun);
            AircraftObject flown = new AircraftObject();
            flown.physics = TestContent.NewAircraft();
            flown.replay = new Replay();
            flown.replay.Init(ref buffer, true);
            // 300 frames along a straight climbing line give every frame its own position to
            // compare after loading.
            for (int i = 0; i < 300; i++)
            {
                flown.position = new Vector3(5377f + i, 26f + 0.1f * i, -3779f + i);
                flown.replay.Record(flown, racing, new ReplayInfo());
            }
            racing.trackRecordTime[homeRun] = 2900;
            racing.trackRecordHolder[homeRun] = "Player";
            racing.SaveGhost(guide, flown);
            // CheckSavingFinished takes the guide by ref and is called on each poll until
            // savingActive drops; savingOK then tells whether the background write worked.
            WaitFor(() => { racing.CheckSavingFinished(ref guide); return !racing.savingActive; });
            Assert.True(racing.savingOK);
            // The ghost page then stores who flew it and the time, and saves the race info.
            racing.ghostName[homeRun] = "Player";
            racing.ghostWinningTime[homeRun] = 2900;
            Assert.True(racing.SaveRaceInfo(guide));

            Racing next = NewRace(homeRun);
            // A second Racing loads what the first one saved, so the record, the holder and the
            // ghost's availability come from storage.
            Assert.True(next.LoadRaceInfo(guide));
            Assert.Equal(2900, next.trackRecordTime[homeRun]);
            Assert.Equal("Player", next.trackRecordHolder[homeRun]);
            Assert.True(next.IsGhostAvailableForTrack(homeRun));
            // Track 0 had no ghost saved, so none is reported for it.
            Assert.False(next.IsGhostAvailableForTrack(0));

            AircraftObject ghost = new AircraftObject();
            ghost.physics = TestContent.NewAircraft();
            ghost.replay = new Replay();
            ghost.replay.Init(ref buffer, true);
            next.LoadGhost(guide, ghost);
            WaitFor(() => { next.CheckLoadingFinished(ref guide); return !next.loadingActive; });
            Assert.True(next.loadingOK);
            // The name stored with the ghost becomes the remote player's name.
            Assert.Equal("Player", next.remotePlayerName);

            // The ghost follows the race frame by frame (P51Mustang.UpdateOpponentFromReplay) and
            // finishes at its stored time.
            next = NewRace(homeRun, true);
            next.LoadRaceInfo(guide);
            // Jumping straight to frames 1, 150 and 299 puts the ghost exactly where the flown
            // aircraft was recorded in those frames.
            foreach (int frame in new int[] { 1, 150, 299 })
            {
                ghost.replay.SetPlaneForNextReplayFrame(ghost, ghost.replay.SetNextCurrentReplayFrameDirect(frame), null);
                Assert.Equal(flown.replay.frames[frame].Position, ghost.position);
            }
            // At 2899 the ghost has not finished; at 2900, its stored time, it wins and
            // firstPlaceTime becomes 2900.
            next.countdown.Update(0);
            next.countdown.Update(2899);
            next.CheckGhostWinningTime();
            Assert.False(next.remotePlayerFinishes());
            next.countdown.Update(2900);
            next.CheckGhostWinningTime();
            Assert.True(next.remotePlayerWins());
            Assert.Equal(2900, next.firstPlaceTime);
        }

        static UIPage Page(GameRunner game)
        {
            // The page the menu cube shows now, used to check which page a button press opened.
            return game.Field<MenuCube>("menuCube").GetCurrentPage();
        }

        static GameStati Status(GameRunner game)
        {
            return game.Field<GameState>("gameStatus").GeneralStatus;
        }

        /// <summary>
        /// Start → Racing → Select Track → Race against time, as a player of the trial does it:
        /// Home Run is shown and a locked track can't be picked; after the countdown the aircraft
        /// is put into each gate in turn (the direction finder points at it) and the gates count;
        /// Start opens the end of the race with the record, which is saved, the flight is saved as
        /// a ghost and Exit race leads back to free flight. The next game loads the record and
        /// races against the ghost, which flies the saved flight.
        /// </summary>
        [Fact]
        public void AHomeRunRaceEndsWithARecordAndAGhostThatTheNextGameRacesAgainst()
        {
            // The saved record and ghost files are deleted first, so the first game starts without
            // a record or ghost left from an earlier run.
            string saved = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "SavedGames", "FlightAdventure2");
            foreach (string file in new[] { "GhostInfo", homeRun + "_ghost" })
                if (File.Exists(Path.Combine(saved, file)))
                    File.Delete(Path.Combine(saved, file));
            // These locals are filled while the first game runs and checked again in the second
            // game.
            Racing racing = null;
            int record = 0;
            Vector3 flownAt = Vector3.Zero;
            int flownFrame = 0;
            string gateMessages = "";

            PadScript race = new PadScript()
                .StartFreeFlight()
                .Do(game => racing = game.Field<Racing>("racing"))
                .Press(Button.Start).Press(Button.A)                                 // Main → Racing
                .WaitFor(game => game.Field<MenuCube>("menuCube").pageContainer.UIPageRacingMenu.loadingRaceInfoDone)
                .Do(game => Assert.True(racing.RaceInfoAvailable))
                .Press(Button.A)                                                     // Select Track
                .Do(game => Assert.Equal(homeRun, Assert.IsType<UIPageRacingMenuSelectTrack>(Page(game)).settingsMenuRacingIndex))
                .Press(Button.Down).Press(Button.A)                                  // Desert Trail: locked
                .Do(game => Assert.IsType<UIPageRacingMenuSelectTrack>(Page(game)))
                .Press(Button.Up).Press(Button.A)
                .Do(game => Assert.IsType<UIPageRacingMenuGhost>(Page(game)))
                .Press(Button.A)                                                     // Race against time
                .WaitFor(game => Status(game) == GameStati.RaceActive && racing.countdown.countdownActive)
                .Do(game => Assert.Equal(homeRun, racing.currentTrack))
                .Step((game, t) =>
                {
                    // Until the start signal the step leaves the aircraft where it is.
                    if (!racing.countdown.signalStart)
                        return false;
                    AircraftObject aircraft = game.Field<AircraftObject>("aircraft");
                    Vector3 gate = game.Field<Vector3>("adfTarget");
                    // The direction finder turns to the next gate in the frame after a gate counts.
                    Vector3 pylons = game.Field<Pylons>("pylons").position;
                    // With currentGate 2, a finder target equal to pylons + Gates[1] is let
                    // through; any other target has to be pylons + Gates[2].
                    if (racing.currentGate() == 0 || gate != pylons + Gates[racing.currentGate() - 1])
                        Assert.Equal(pylons + Gates[racing.currentGate()], gate);
                    // The aircraft is moved through its physics position, which is set to the
                    // gate's position times ten.
                    aircraft.physics.Position_wd = gate * 10f;
                    // The replay frame and the position at the first frame after the third gate
                    // are kept, so the second game can check that the ghost is there.
                    if (flownFrame == 0 && racing.currentGate() == 3)
                    {
                        flownFrame = aircraft.replay.currentFrame;
                        flownAt = aircraft.position;
                    }
                    // Each "Gate cleared" message adds the current gate number only once, however
                    // many frames it stays on screen.
                    if (game.StatusText() == "Gate cleared" && !gateMessages.EndsWith(racing.currentGate().ToString()))
                        gateMessages += racing.currentGate();
                    return racing.localPlayerFinishes();
                })
                .Do(game =>
                {
                    // Only gates one to six show "Gate cleared"; after the seventh the win message
                    // is shown instead.
                    Assert.Equal("123456", gateMessages);
                    Assert.Equal("You won the race", game.StatusText());
                    Assert.True(racing.localPlayerWins());
                    // firstPlaceTime includes the countdown, and the time shown on the clock is
                    // 300 centiseconds less.
                    Assert.Equal(Countdown.ToCentiSeconds(racing.firstPlaceTime) - 300, racing.countdown.centiSecondsFirst);
                })
                .Press(Button.Start)                                                 // end of the race
                .WaitFor(game => Page(game) is UIPageRacingMenuEndRace page && page.savingDone)
                .Do(game =>
                {
                    // Once the end page reports savingDone, the record belongs to this win and the
                    // GhostInfo file exists.
                    record = racing.firstPlaceTime;
                    Assert.Equal(record, racing.trackRecordTime[homeRun]);
                    Assert.Equal("Player", racing.trackRecordHolder[homeRun]);
                    Assert.True(File.Exists(Path.Combine(saved, "GhostInfo")));
                })
                .Press(Button.Down, 2).Press(Button.A)                               // Ghost Options
                .Press(Button.A)                                                     // Save my flight as ghost
                .WaitFor(game => game.Field<MenuCube>("menuCube").pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingGhostDone)
                .Do(game => Assert.True(racing.savingOK && racing.IsGhostAvailableForTrack(homeRun)))
                .Press(Button.B).Press(Button.Up, 2).Press(Button.A)                 // Exit race
                .WaitFor(game => Status(game) == GameStati.SimulationRunning);
            GameRunner.Play(30 * 300, race.Run);

            PadScript next = new PadScript()
                .StartFreeFlight()
                .Do(game => racing = game.Field<Racing>("racing"))
                .Press(Button.Start).Press(Button.A)
                .WaitFor(game => game.Field<MenuCube>("menuCube").pageContainer.UIPageRacingMenu.loadingRaceInfoDone)
                .Do(game =>
                {
                    // The second game loaded the first game's record, and the ghost's stored time
                    // equals it.
                    Assert.Equal(record, racing.trackRecordTime[homeRun]);
                    Assert.Equal(record, racing.ghostWinningTime[homeRun]);
                })
                .Press(Button.A).Press(Button.A).Press(Button.Down).Press(Button.A)  // Race against ghost
                .WaitFor(game => Page(game) is UIPageRacingMenuGhostOptions)
                .Press(Button.Down).Press(Button.A)                                  // START RACE
                .WaitFor(game => Status(game) == GameStati.RaceActive && game.Field<AircraftObject>("aircraft").replay.currentFrame == flownFrame + 1)
                .Do(game =>
                {
                    // When the player's replay is one frame past the stored frame, the ghost
                    // stands within 0.1 of the place the player had reached at the third gate.
                    Assert.InRange(Vector3.Distance(flownAt, game.Field<AircraftObject>("aircraftOpponent").position), 0, 0.1f);   // at the third gate
                    // Racing against a ghost, the local player starts in position 1.
                    Assert.Equal(1, racing.localPlayerStartPosition);
                });
            GameRunner.Play(30 * 200, next.Run);
        }

        /// <summary>Home Run's gates as offsets from the pylons (CollisionObject.Init, sets 31 to 37).</summary>
        static readonly Vector3[] Gates =
        {
            new Vector3(303.45f, 4.45f, 149.05f), new Vector3(541.23f, 4.05f, 151.55f), new Vector3(647.55f, 68f, 293.8f),
            new Vector3(610.75f, 42.95f, 524.65f), new Vector3(351.35f, 20.34f, 588.8f), new Vector3(18.70f, 6.50f, 575.20f),
            new Vector3(-222.45f, 14.45f, 264.20f),
        };
    }
}
