/*
 * Walks the menu pages with scripted pad presses and checks the settings they change, that those
 * settings are saved to storage, and that a later game loads them back. Navigation depends on each
 * page's item order, so the Press counts and the asserts after them must be kept in step with the
 * menus. The settings file is deleted before, during and after each test: a file found afterwards
 * can only have been written by the step under test, and no test leaves a file behind for another.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;
using Button = FlightAdventure2.Tests.VirtualPad.Button;

namespace FlightAdventure2.Tests
{
    /// <summary>
    /// Page reads the current page from the menu cube, and the asserts use it to check where the
    /// presses have led.
    /// </summary>
    public class MenuTests
    {
        static UIPage Page(GameRunner game)
        {
            return game.Field<MenuCube>("menuCube").GetCurrentPage();
        }

        /// <summary>
        /// Options, aircraft and sound pages each change what they name; the settings are saved when
        /// the game is left through Exit Game, and the next game loads and applies them.
        /// </summary>
        [Fact]
        public void SettingsChangedOnTheOptionPagesAreKeptByTheNextGame()
        {
            // Starts from default settings so the toggles below flip from known values.
            TestStorage.DeleteSettings();
            // The finally block deletes the settings file even when an assert fails partway
            // through.
            try
            {
                // Filled in by the first script and compared with what the second game loads.
                UserSettings s = null;
                Vector3 head = Vector3.Zero;
                // The chosen volumes; the exact float values are compared after reloading.
                float fx = 0, music = 0;
                // In the trial, pressing B on the aircraft page sets the start position back from
                // dirt to rw15, so two more A presses are needed to reach rw33.
                PadScript pages = new PadScript()
                    .StartFreeFlight()
                    .Do(game => s = game.Field<UserSettings>("settings"))
                    .Press(Button.Start).Press(Button.Down, 2).Press(Button.A)        // Main → Instructions / Options
                    .Press(Button.Down, 2).Press(Button.A)                           // → OPTIONS
                    .Do(game => Assert.IsType<UIPageOptionsMenu>(Page(game)))
                    .Press(Button.Down, 2).Press(Button.A)                           // show instructions on screen
                    .Do(game => Assert.True(s.hideOnScreenInstructions))
                    .Press(Button.Down).Press(Button.A)
                    .Do(game => Assert.True(s.InvertYView))
                    .Press(Button.Down).Press(Button.A)
                    .Do(game => Assert.False(game.Field<Pylons>("pylons").lightsOn))
                    .Press(Button.Down).Press(Button.A)
                    .Do(game => Assert.True(s.rumbleEnabled))
                    .Press(Button.Down).Press(Button.A)
                    .Do(game => Assert.False(s.IsFreeFlightVaDamageStatusON()))
                    .Press(Button.Up, 6).Press(Button.A)                             // → AIRCRAFT
                    .Do(game => Assert.IsType<UIPageAircraftMenu>(Page(game)))
                    .Press(Button.A, 4)                                              // rw33, hangar1, hangar2, dirt
                    .Do(game => Assert.Equal(PlaneStartPositions.dirt, s.planeStartPosition))
                    .Press(Button.B)                                                 // the trial can't keep the dirt strip
                    .Do(game => Assert.Equal(PlaneStartPositions.rw15, s.planeStartPosition))
                    .Press(Button.A).Press(Button.A)                                 // back in, rw33
                    .Press(Button.Down).Press(Button.A)
                    .Do(game => Assert.Equal(InstrumentDisplay.Small, s.instrumentDisplay))
                    .Press(Button.Down).Press(Button.A)
                    .Do(game => Assert.Equal(StickLayout.RightFlyer, s.stickLayout))
                    .Press(Button.Down).Press(Button.A)
                    .Do(game => Assert.True(s.InvertYElevator))
                    .Press(Button.Down).Press(Button.A)
                    .Do(game => Assert.True(s.swapPowerControls))
                    .Press(Button.Down).Press(Button.A)                              // adjust seat
                    .Do(game => Assert.IsType<UIPageAircraftMenuSeat>(Page(game)))
                    .Hold(Button.LeftShoulder, 10).Hold(Button.Down, 10).Press(Button.A)
                    .Do(game => { head = s.headPosition; Assert.True(head.X < 4.2f && head.Y < 0.68f && head.Z == 0, "moved front and down"); })
                    .Press(Button.Down).Press(Button.A)                              // aircraft visibility
                    .Hold(Button.Left, 10).Press(Button.A)
                    .Do(game => Assert.True(s.planeVisibility < 1))
                    .Press(Button.B).Press(Button.Down).Press(Button.A)              // OPTIONS → SOUND
                    .Do(game => Assert.IsType<UIPageSoundMenu>(Page(game)))
                    .Press(Button.A).Hold(Button.Right, 10).Press(Button.A)          // effects volume
                    .Do(game => { fx = s.volumeFX; Assert.True(fx > 0.5f); })
                    .Press(Button.Down).Press(Button.A).Hold(Button.Left, 10).Press(Button.A)
                    .Do(game => { music = s.volumeMusic; Assert.True(music < 0.5f); })
                    .Press(Button.Down).Press(Button.A)                              // music track
                    .Do(game => Assert.Equal(musicTitles.Track2, s.music))
                    .Press(Button.Start)                                             // leave the menus: saved
                    .WaitFor(game => game.Field<GameState>("gameStatus").GeneralStatus == GameStati.SimulationRunning)
                    .Do(game => Assert.True(File.Exists(TestStorage.SettingsFile)))
                    .Press(Button.Start).Press(Button.A).Press(Button.Down, 4)       // Instructions / Options: EXIT Game
                    .Do(game => TestStorage.DeleteSettings())
                    .Do(game => game.pad.Set(Button.A, true));                     // the game ends itself
                // gameExits: true lets the run finish when the game closes itself after Exit Game
                // is chosen.
                GameRunner.Play(30 * 150, (game, frame) => pages.Run(game, frame), gameExits: true);
                // The script deleted the file written on leaving the menus, so a file here can
                // only come from Exit Game.
                Assert.True(File.Exists(TestStorage.SettingsFile), "Exit Game saves the settings");

                // A second game started fresh must read the stored file and apply it.
                PadScript next = new PadScript()
                    .StartFreeFlight()
                    .Do(game =>
                    {
                        UserSettings loaded = game.Field<UserSettings>("settings");
                        // rw33 is the start chosen after the trial pushed the dirt strip back to
                        // rw15.
                        Assert.Equal(PlaneStartPositions.rw33, loaded.planeStartPosition);
                        Assert.Equal(StickLayout.RightFlyer, loaded.stickLayout);
                        Assert.True(loaded.InvertYElevator && loaded.swapPowerControls && loaded.InvertYView && loaded.rumbleEnabled);
                        Assert.Equal(music, loaded.volumeMusic);
                        Assert.Equal(musicTitles.Track2, loaded.music);
                        AircraftObject aircraft = game.Field<AircraftObject>("aircraft");
                        // The seat adjustment has to reach the pilot head position as well as the
                        // settings object.
                        Assert.Equal(head, aircraft.Pilot1HeadOriginalPosition);
                        Vector3 at = aircraft.physics.Position_wd / 10;      // drawn from the next frame on
                        // The aircraft must start within 5 horizontal units of (5443, -3690), the
                        // same point that Reset Flight is checked against below.
                        Assert.InRange(Vector3.Distance(at, new Vector3(5443, at.Y, -3690)), 0, 5);
                        // The effects volume is checked on the audio object, which shows it was
                        // applied and not only loaded.
                        Assert.Equal(fx, game.Field<VDAudioFX>("vDAudioFX").Volume);
                    });
                // Runs without the full version, like the first game.
                GameRunner.Play(30 * 120, (game, frame) => next.Run(game, frame));
            }
            finally
            {
                TestStorage.DeleteSettings();
            }
        }

        /// <summary>
        /// Instructions / Options (in the full version, whose start positions are all open): the
        /// instruction pictures are paged through and the credits open; the tips go on with A;
        /// choosing the storage device again reads the settings from it; Reset Flight saves the
        /// settings and puts the aircraft at the start they name.
        /// </summary>
        [Fact]
        public void InstructionsTipsStorageDeviceAndResetFlightDoWhatTheyName()
        {
            // Removes any settings file so that the existence checks below prove a fresh save.
            TestStorage.DeleteSettings();
            // The page container, captured so the instruction index and the private currentTip can
            // be read.
            UIPageContainer pages = null;
            UserSettings settings = null;
            // Runs with the full version, where every start position is open, so rw33 is kept.
            PadScript script = new PadScript()
                .StartFreeFlight()
                .Do(game => pages = game.Field<MenuCube>("menuCube").pageContainer)
                .Do(game => settings = game.Field<UserSettings>("settings"))
                .Press(Button.Start).Press(Button.Down, 2).Press(Button.A)        // Main → Instructions / Options
                .Press(Button.A).Press(Button.Down, 3).Press(Button.A)            // Instructions / Credits → Speed Warning
                .Do(game => Assert.IsType<UIPageInstructions>(Page(game)))
                .Do(game => Assert.Equal(3, pages.UIPageInstructions.settingsMenuSelectionIndex))
                .Press(Button.Right).Press(Button.A)                              // two pictures on: Racing
                .Do(game => Assert.Equal(5, pages.UIPageInstructions.settingsMenuSelectionIndex))
                .Press(Button.B).Press(Button.Down, 3).Press(Button.A)            // Credits
                .Do(game => Assert.IsType<UIPageCredits>(Page(game)))
                .Press(Button.B).Press(Button.B).Press(Button.Down).Press(Button.A)   // Tips
                .Do(game => Assert.IsType<UIPageTips>(Page(game)))
                .Press(Button.A)
                .Do(game => Assert.Equal(1, typeof(UIPageTips).GetField("currentTip", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pages.UIPageTips)))
                .Do(game => settings.planeStartPosition = PlaneStartPositions.rw33)
                .Press(Button.Start)                                              // leave the menus: saved
                .WaitFor(game => game.Field<GameState>("gameStatus").GeneralStatus == GameStati.SimulationRunning)
                .Do(game => Assert.True(File.Exists(TestStorage.SettingsFile)))
                .Do(game => settings.planeStartPosition = PlaneStartPositions.rw15)
                .Press(Button.Start).Press(Button.A).Press(Button.Down, 3).Press(Button.A)   // Select storage device
                .WaitFor(game => settings.planeStartPosition == PlaneStartPositions.rw33)   // read from it
                .Do(game => TestStorage.DeleteSettings())
                .Do(game =>                                                       // somewhere in the air
                {
                    // Physics units: 500 along X and 300 up is 50 and 30 terrain units; the
                    // orientation is kept and the speed is set to 50.
                    ObroNex.Aircraft1 physics = game.Field<AircraftObject>("aircraft").physics;
                    physics.UpdateSimulation(new Vector3(-50, 0, 0), Vector3.Zero, physics.Position_wd + new Vector3(500, 300, 0), physics.PECAircraft.qOrientation_pe2wd);
                })
                .Press(Button.Down).Press(Button.A)                               // Reset Flight
                .WaitFor(game => game.Field<GameState>("gameStatus").GeneralStatus == GameStati.SimulationRunning)
                .Do(game =>
                {
                    // After Reset Flight, the aircraft must be back at the rw33 start that was
                    // read back from storage.
                    Vector3 at = game.Field<AircraftObject>("aircraft").physics.Position_wd / 10;
                    Assert.InRange(Vector3.Distance(at, new Vector3(5443, at.Y, -3690)), 0, 5);
                    // The file was deleted just before, so it exists again only if Reset Flight
                    // saved it.
                    Assert.True(File.Exists(TestStorage.SettingsFile), "saved before the reset");
                });
            try
            {
                // 4500 frames; the finally block below removes whatever settings the run saved.
                GameRunner.Play(30 * 150, script.Run, fullVersion: true);
            }
            finally
            {
                TestStorage.DeleteSettings();
            }
        }
    }
}
