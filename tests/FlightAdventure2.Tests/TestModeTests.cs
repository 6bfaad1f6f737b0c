using Xunit;
using Button = FlightAdventure2.Tests.VirtualPad.Button;
using Elements = ObroNex.Aircraft1.EStructureElements;

namespace FlightAdventure2.Tests
{
    public class TestModeTests
    {
        /// <summary>
        /// The scripted test mode as its author switches it on (testingEnabled): X on the main menu
        /// opens the test page, "Start physics test (static object)" runs batch 2 against the game's
        /// own aircraft and DamageModel, pausing for A after each hit, to its end.
        /// </summary>
        [Fact]
        public void ThePhysicsBatchDamagesTheLeftWingAndTheCockpitAndRunsToItsEnd()
        {
            Testing test = null;
            PadScript script = new PadScript()
                .StartFreeFlight()
                .Do(game => test = game.Field<Testing>("test"))
                .Press(Button.Start).Press(Button.X)
                .Do(game => Assert.IsType<UIPageTesting>(game.Field<MenuCube>("menuCube").GetCurrentPage()))
                .Press(Button.Down, 3).Press(Button.A)
                .Do(game => Assert.True(test.testActive && test.currentBatch == 2))
                .Step((game, t) =>
                {
                    game.pad.Set(Button.A, test.pause && t % 10 < 2);
                    return test.batchFinished;
                })
                .Do(game =>
                {
                    ObroNex.Aircraft1 physics = game.Field<AircraftObject>("aircraft").physics;
                    foreach (Elements hit in new[] { Elements.WingLeftTipSection, Elements.WingLeftAileronSection, Elements.WingLeftFuselageSection, Elements.FuselageCockpit })
                        Assert.True(physics.DamagedStructurElements[physics.MapeSE2Index[hit]], hit.ToString());
                    Assert.True(physics.fubar);
                });
            GameRunner.Play(30 * 150, script.Run, testingEnabled: true);
        }
    }
}
