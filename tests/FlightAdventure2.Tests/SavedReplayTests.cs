/*
 * Tests saving flights to replay slots and loading them back through Guide storage. The opponent's
 * replay is linked to the player's and is checked to be saved and loaded with it. Other tests
 * cover a flight longer than the recording, a slot whose file is gone, and the trial lock on the
 * replay menu. Saves and loads run in the background and are polled until they finish, and Guide
 * message boxes are caught from the console to check what the player is shown.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace FlightAdventure2.Tests
{
    public class SavedReplayTests
    {
        /// <summary>An aircraft with physics and a replay, as P51Mustang.Init sets them up.</summary>
        static AircraftObject NewAircraft(byte[] buffer)
        {
            AircraftObject plane = new AircraftObject();
            plane.physics = TestContent.NewAircraft();
            plane.replay = new Replay();
            plane.replay.Init(ref buffer, true);
            return plane;
        }

        /// <summary>The player and the opponent, the player's replay holding the opponent's, as FAGame wires them.</summary>
        static AircraftObject[] NewPair()
        {
            byte[] buffer = new byte[1024 * 10];
            AircraftObject plane = NewAircraft(buffer), opponent = NewAircraft(buffer);
            // Linking the opponent's replay to the player's is what lets one save and one load
            // carry both flights: later only fresh[0] is loaded, yet fresh[1]'s frames are
            // compared too.
            plane.replay.opponentReplay = opponent.replay;
            return new AircraftObject[] { plane, opponent };
        }

        static void WaitFor(Func<bool> done)
        {
            // Polls every 10 ms for up to 30 seconds and fails with the message if the background
            // action never ends.
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "the background file action did not finish");
                Thread.Sleep(10);
            }
        }

        /// <summary>What the Guide shows (the stand-in writes its message boxes to the console) while it updates.</summary>
        static string GuideShows(GuideInteraction guide)
        {
            TextWriter console = Console.Out;
            StringWriter shown = new StringWriter();
            // Console output is caught while the Guide updates five times and is restored in
            // finally even if an update throws, so later tests write to the real console again.
            Console.SetOut(shown);
            try
            {
                for (int i = 0; i < 5; i++)
                    guide.Update();
            }
            finally
            {
                Console.SetOut(console);
            }
            return shown.ToString();
        }

        static void Save(AircraftObject plane, GuideInteraction guide, int slot)
        {
            // The slot is set before both save calls, so the name prompt and the write use the
            // same slot.
            plane.replay.fileSlot = slot;
            plane.replay.SaveInCurrentSlot(guide);      // asks the Guide keyboard for a name
            guide.Update();                             // the keyboard returns its default text
            plane.replay.SaveInCurrentSlot(guide);      // writes in the background
            WaitFor(() => { plane.replay.CheckSavingFinished(ref guide); return !plane.replay.savingActive; });
        }

        static void Load(AircraftObject plane, GuideInteraction guide, int slot)
        {
            plane.replay.ShowLoadScreen(guide);
            plane.replay.fileSlot = slot;
            plane.replay.LoadCurrentSlot(ref guide);
            // The load runs in the background; CheckLoadingFinished is polled until loadingActive
            // drops, and loadingOK then holds the result.
            WaitFor(() => { plane.replay.CheckLoadingFinished(ref guide); return !plane.replay.loadingActive; });
        }

        [Fact]
        public void AFlightSavedToASlotLoadsIntoFreshAircraftAndPlays()
        {
            Racing race = new Racing();
            race.CreateNewTrackInstance(2);
            AircraftObject[] flown = NewPair();
            ReplayInfo info = new ReplayInfo();
            for (int i = 0; i < 200; i++)
            {
                flown[0].position = new Vector3(5377f + i, 26f + 0.1f * i, -3779f - i);
                flown[0].orientation = Quaternion.CreateFromYawPitchRoll(0.01f * i, 0, 0);
                // Power 0.8 is recorded in every frame, so the fresh aircraft's live 0.3 can show
                // that playback applies the recorded value and StopReplay brings back the live
                // one.
                flown[0].powerPercentage = 0.8f;
                flown[1].position = flown[0].position + new Vector3(0, 0, 3);
                flown[1].orientation = flown[0].orientation;
                flown[0].replay.Record(flown[0], race, info);
                flown[1].replay.Record(flown[1], race, info);
            }
            GuideInteraction guide = TestStorage.SignedInGuide();
            Save(flown[0], guide, 2);
            Assert.True(flown[0].replay.savingOK);

            AircraftObject[] fresh = NewPair();
            fresh[0].powerPercentage = 0.3f;
            Load(fresh[0], guide, 2);
            Assert.True(fresh[0].replay.loadingOK);
            // Slot index 2 is described as number 3, so the descriptions count slots from one.
            Assert.Equal(Properties.Strings.Slot + "3", fresh[0].replay.fileDescriptions[2]);
            Assert.Equal(200, fresh[0].replay.GetLength_NormalizedRegion());
            for (int i = 0; i < 200; i++)
            {
                Assert.Equal(flown[0].replay.frames[i].Position, fresh[0].replay.frames[i].Position);
                Assert.Equal(flown[1].replay.frames[i].Position, fresh[1].replay.frames[i].Position);
            }

            // A plays the loaded replay from its start (FAGame: StartReplay), the opponent follows
            // the same frame; Back ends it and gives back the live settings.
            fresh[0].StartReplay(0, race, fresh[1]);
            fresh[0].replay.Play();
            for (int i = 0; i < 50; i++)
            {
                // The player moves one frame per step and the opponent is set directly to the
                // player's current frame, so after 50 steps both stand at frame 50.
                fresh[0].replay.SetPlaneForNextReplayFrame(fresh[0], fresh[0].replay.SetNextCurrentReplayFrame(0), null);
                fresh[1].replay.SetPlaneForNextReplayFrame(fresh[1], fresh[1].replay.SetNextCurrentReplayFrameDirect(fresh[0].replay.currentReplayFrame_NR), null);
            }
            Assert.Equal(flown[0].replay.frames[50].Position, fresh[0].position);
            Assert.Equal(flown[1].replay.frames[50].Position, fresh[1].position);
            Assert.Equal(0.8f, fresh[0].powerPercentage);

            fresh[0].StopReplay(new Camera(), race, fresh[1]);
            Assert.Equal(0.3f, fresh[0].powerPercentage);
            Assert.False(fresh[0].replay.replayActive);
        }

        [Fact]
        public void AFlightLongerThanTheRecordingIsSavedFromItsOldestFrame()
        {
            Racing race = new Racing();
            race.CreateNewTrackInstance(2);
            AircraftObject[] flown = NewPair();
            ReplayInfo info = new ReplayInfo();
            // frameCount + 100 frames overrun the recording by 100, so the oldest 100 are not
            // kept.
            for (int i = 0; i < Replay.frameCount + 100; i++)
            {
                flown[0].position = new Vector3(i, 26f, 0);
                flown[1].position = new Vector3(i, 26f, 3);
                flown[0].replay.Record(flown[0], race, info);
                flown[1].replay.Record(flown[1], race, info);
            }
            GuideInteraction guide = TestStorage.SignedInGuide();
            Save(flown[0], guide, 3);

            AircraftObject[] fresh = NewPair();
            Load(fresh[0], guide, 3);
            Assert.True(fresh[0].replay.loadingOK);
            // Frame 0 of the loaded replay is the oldest frame kept, recorded at i = 100; the last
            // frame, index frameCount − 1, holds the opponent's position from i = frameCount + 99.
            Assert.Equal(new Vector3(100, 26f, 0), fresh[0].replay.frames[0].Position);
            Assert.Equal(new Vector3(Replay.frameCount + 99, 26f, 3), fresh[1].replay.frames[Replay.frameCount - 1].Position);
        }

        [Fact]
        public void ASlotThatCannotBeReadIsReportedAsFailed()
        {
            GuideInteraction guide = TestStorage.SignedInGuide();
            AircraftObject[] flown = NewPair();
            Save(flown[0], guide, 5);
            // The slot's file is in the local application data folder, under SavedGames and the
            // Guide's storage name.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SavedGames", guide.storageName);
            File.Delete(Path.Combine(folder, "5_FileSave"));

            AircraftObject[] fresh = NewPair();
            Load(fresh[0], guide, 5);
            Assert.False(fresh[0].replay.loadingOK);
            // The failed load is reported through the Guide with the LoadingReplay message.
            Assert.Contains(Properties.Strings.LoadingReplay, GuideShows(guide));
        }

        [Fact]
        public void TheTrialRefusesLoadingAndSavingWithItsMessage()
        {
            UIPageContainer pages = new UIPageContainer();
            pages.UIPageReplayMenuLoad = new UIPageReplayMenuLoad();
            pages.UIPageReplayMenuSave = new UIPageReplayMenuSave();
            UIPageReplayMenu menu = new UIPageReplayMenu();
            menu.guideObject = TestStorage.SignedInGuide();
            menu.aircraft = NewPair()[0];
            // A pad with A pressed once, the press that opens the load page when it is allowed.
            FAGamePadState pad = new FAGamePadState(new GamePadState());
            pad.ASingle = true;

            // Trial mode is on at first, so the press is refused with a message and no page is
            // requested.
            menu.isDemoVersion = Guide.IsTrialMode;
            menu.Update(new GameTime(), pad, pages);
            Assert.False(menu.nextPageRequest);
            Assert.Contains("Full Version Feature", GuideShows(menu.guideObject));

            // Trial mode is turned off only for this part and turned back on in finally, so other
            // tests still run as the trial.
            Guide.SimulateTrialMode = false;
            try
            {
                menu.isDemoVersion = Guide.IsTrialMode;
                menu.Update(new GameTime(), pad, pages);
                Assert.True(menu.nextPageRequest);
                Assert.Same(pages.UIPageReplayMenuLoad, menu.nextUIPage);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }
    }
}
