/*
 * Runs scripted test sequences for the racing game by faking controller presses and one-Update
 * trigger flags instead of a player. Update takes the current GameState on each call and does four
 * things in order: it clears the trigger flags raised on the previous call, counts down Wait, lets
 * an A press end a pause, and then, if no wait or pause is pending, runs one step of the test
 * chosen by currentBatch and testCase. Each test method is a switch on TestCaseStage. A case
 * either sets an input or trigger, loads Wait with a delay counted in Update calls and moves to
 * another stage, or polls a game flag and advances only once that flag is true. A test ends by
 * setting testFinished, and Update then moves testCase on and rewinds TestCaseStage. Init must run
 * before the first active Update, because every step dereferences the references it stores.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace FlightAdventure2
{
    /// <summary>
    /// All test state lives in public fields. The five trigger flags and the two status strings are
    /// only written here, never read back. testActive, currentBatch and firstMultiplayer are only
    /// read here, except that Update clears testActive at the end of a batch.
    /// </summary>
    public class Testing
    {
        /// <summary>
        /// Supplies the countdown's start signal and BothHaveFinished to the race scripts. The
        /// single-player time-limit scripts also write race.countdown.maxTime through this
        /// reference.
        /// </summary>
        Racing race;
        /// <summary>
        /// Every multiplayer race script reads multiplayer.Host on each step to choose between its
        /// host and client branches. The client branches also poll
        /// multiplayerInfo.RemoteRaceRequest here.
        /// </summary>
        Multiplayer multiplayer;
        /// <summary>
        /// Shared controller state. A step sets one of its ...Single flags to inject a single
        /// press. Update itself writes to it only to clear ASingle when an A press ends a pause.
        /// </summary>
        FAGamePadState gamePad;
        /// <summary>
        /// Three page flags are read through this reference: readyRoom on the multiplayer lobby
        /// start page, loadingGhostDone on the ghost page and savingGhostDone on the end-race ghost
        /// options page.
        /// </summary>
        MenuCube menu;
        /// <summary>
        /// The local aircraft. The damage tests pass its physics object to the damage model, and
        /// the multiplayer client scripts poll its physics.fubar flag to learn that a crash has
        /// happened.
        /// </summary>
        AircraftObject aircraft;
        /// <summary>
        /// The other aircraft. The multiplayer host polls its physics.fubar flag, first for true
        /// and then for false. Physics_LeftWingToRightWing passes it as the second party in a
        /// collision.
        /// </summary>
        AircraftObject aircraftOpponent;
        /// <summary>
        /// Only the two physics tests call into this object, and they pass one structure element
        /// per aircraft per call.
        /// </summary>
        ObroNex.DamageModel damageModel;

        /// <summary>
        /// Display text for the step in progress. Most stages overwrite it, and every inactive
        /// Update sets it as well. Nothing in this class reads it back.
        /// </summary>
        public string currentActivity;
        /// <summary>
        /// Set by Update on every dispatched step, just before the test method is called. During
        /// waits and pauses it keeps the name of the last dispatched case.
        /// </summary>
        public string currentTest;

        /// <summary>
        /// Stores the seven collaborators and resets the two status strings. It leaves testCase,
        /// TestCaseStage, Wait, pause and all flags untouched, so a second call in the middle of a
        /// run keeps the current test position.
        /// </summary>
        public void Init(Racing r, Multiplayer m, FAGamePadState g, MenuCube me, AircraftObject a, AircraftObject aO, ObroNex.DamageModel dm)
        {
            race = r;
            multiplayer = m;
            gamePad = g;
            menu = me;
            aircraft = a;
            aircraftOpponent = aO;
            damageModel = dm;
            currentActivity = "Initialized";
            currentTest = "-";
        }

        #region STARTER

        /// <summary>
        /// Master switch checked on every Update. While it is false no step runs. Trigger clearing,
        /// the Wait countdown and pause release still happen, because Update does them before this
        /// check.
        /// </summary>
        public bool testActive = false;
        /// <summary>
        /// Index into the current batch's case list. Update adds one after each finished test, so
        /// cases run in numeric order starting from whatever value this holds when testActive turns
        /// true.
        /// </summary>
        public int testCase = 0;
        /// <summary>
        /// Stage pointer inside the running test method. Many stages add one, but some jump to
        /// labels such as 100-103 or 110 and later return. The stage numbers are therefore labels,
        /// not a count of completed steps. ResetTest sets it to 0.
        /// </summary>
        public int TestCaseStage = 0;
        /// <summary>
        /// Chooses the case list Update dispatches from: 0 for single-player races, 1 for
        /// multiplayer races, 2 for single-aircraft damage steps and 3 for two-aircraft damage
        /// steps. Any other value matches no case, so no step runs. The default is the multiplayer
        /// list.
        /// </summary>
        public int currentBatch = 1;
        /// <summary>
        /// Read only when batch 1 runs case 0. True selects MultiPlayer_EstablishSession_First and
        /// false selects MultiPlayer_EstablishSession_Second. It is read again on every dispatched
        /// step, not fixed once per case.
        /// </summary>
        public bool firstMultiplayer = false;        
        /// <summary>
        /// Set by the final stage of a test. The next Update handles it before any dispatch, which
        /// advances testCase and sets a 90-call Wait, so the final stage of a test executes exactly
        /// once.
        /// </summary>
        public bool testFinished = false;
        /// <summary>
        /// Set by the terminating case of each case list. Update deactivates testing only when this
        /// and testFinished are both true at the start of a call. Nothing in this class sets it
        /// back to false.
        /// </summary>
        public bool batchFinished = false;

        /// <summary>
        /// One-call trigger flags read by the race code. A step raises one during Update N, and the
        /// clearing at the top of Update N+1 lowers it. A reader therefore sees true only between
        /// those two calls. What a gate or crash means is decided by that reader.
        /// </summary>
        public bool triggerLocalGate = false;
        public bool triggerRemoteGate = false;
        public bool triggerLocalCrash = false;
        public bool triggerRemoteCrash = false;
        /// <summary>
        /// Raised by Update when it moves to the next test case, not by a step. It is set after
        /// that call's clearing has already run, so it stays true until the start of the following
        /// Update.
        /// </summary>
        public bool triggerResetMenuPointers = false;

        /// <summary>
        /// Delay counter measured in Update calls. A step that sets Wait = n runs its successor on
        /// the n-th following call. For example, Wait = 60 set on call N drops to 59 on call N+1
        /// and reaches 0 on call N+60, and the next step runs in that same call. A value of 0 or 1
        /// lets the next step run on the very next call.
        /// </summary>
        public int Wait = 0;
        /// <summary>
        /// Holds test steps until an A press, with no timeout. Wait keeps counting down while
        /// paused, so if the pause outlasts the pending Wait, the next step runs on the same Update
        /// that ends the pause.
        /// </summary>
        public bool pause = false;
        /// <summary>
        /// When true at the start of an Update, the previous call's trigger flags are not cleared
        /// and this flag resets itself. One true value gives exactly one extra call, and it applies
        /// to all five flags at once, not to one chosen flag.
        /// </summary>
        public bool keepFlagsOnce = false;

        /// <summary>
        /// Rewinds the current test case to stage 0 and clears testFinished. It leaves testCase,
        /// Wait and pause as they are, so a reset made while paused still waits for an A press.
        /// </summary>
        public void ResetTest()
        {
            testFinished = false;
            TestCaseStage = 0;
        }

        /// <summary>
        /// The GameState passed to the most recent Update call. Only the two session-establishing
        /// scripts read it, and only for GeneralStatus.
        /// </summary>
        private GameState status;
        /// <summary>
        /// The order inside this method matters. Flags are cleared first, so a trigger raised by
        /// the previous step lasts exactly one call. Wait is decremented before the dispatch check,
        /// so a delay of n runs the next step on the n-th call. Finished-test handling comes before
        /// dispatch, so the 90-call Wait it sets also blocks the new case on the call that starts
        /// it.
        /// </summary>
        public void Update(GameState s)
        {
            // Stored before any dispatch, so a step that polls status later in this same call sees
            // the state passed in now, not the one from the previous call.
            status = s;
            if (!keepFlagsOnce)
            {
                triggerLocalGate = false;
                triggerRemoteGate = false;
                triggerLocalCrash = false;
                triggerRemoteCrash = false;
                triggerResetMenuPointers = false;
            }
            else
            {
                keepFlagsOnce = false;
            }

            // Only positive values are decremented, so this line never takes Wait below 0. It runs
            // whether or not testing is active or paused.
            if (Wait > 0)
            {
                Wait--;
            }

            // An A press ends a pause and clears ASingle, which consumes that press. If Wait has
            // already reached 0, the next step of the test runs later in this same call. An A that
            // a step injects together with pause = true is checked here on the following call if
            // it is still set at that point.
            if (pause && gamePad.ASingle)
            {
                pause = false;
                gamePad.ASingle = false;
            }

            if (!testActive)
            {
                // Rewritten on every inactive call, so the last text a finished batch left there
                // is replaced on the next Update.
                currentActivity = "not Active";
            }
            else
            {
                // Handled before the dispatch below, so the stage that set testFinished is not run
                // a second time on this call.
                if (testFinished)
                {
                    // Reached only when testFinished and batchFinished are both true at the start
                    // of a call. testActive then stays false until something outside this class
                    // sets it true again.
                    if (batchFinished)
                    {
                        testActive = false;
                    }
                    else
                    {
                        // Raised after this call's clearing at the top of Update, so it remains
                        // true until the next Update begins.
                        triggerResetMenuPointers = true;
                        testFinished = false;
                        // Cases are chosen by position in the switch below, not by name.
                        // Reordering or inserting cases changes which script runs at each index.
                        testCase++;
                        ResetTest();
                        // A 90-call gap between tests. Wait is checked immediately below, so stage
                        // 0 of the new case first runs on the 90th following call, not on this
                        // one.
                        Wait = 90;
                    }
                }

                // The only gate in front of a step. A polling step that does not advance leaves
                // Wait at 0, so it runs again on every following call until its condition is met.
                if (Wait <= 0 && !pause)
                {
                    // A batch number with no matching case runs nothing, so no test can finish and
                    // testCase never changes.
                    switch (currentBatch)
                    {
                        case 0:
                            #region Single Player

                            // Cases 0 to 14 are fifteen scripted races, and case 15 ends the
                            // batch. Cases 7 and 13 dispatch the same method, so that script runs
                            // twice in each pass through the batch.
                            switch (testCase)
                            {
                                case 0:
                                    // Cases 0 and 1 are the two no-ghost runs: 0 clears gates 1 to
                                    // 10 under a 6500 maxTime, and 1 clears all 13 gates.
                                    currentTest = "SinglePlayerRace_noGhost_OutOfTime_saveGhost_IslandHopper";
                                    SinglePlayerRace_noGhost_OutOfTime_saveGhost_IslandHopper();
                                    break;
                                case 1:
                                    currentTest = "SinglePlayerRace_noGhost_Finish_saveGhost_IslandHopper";
                                    SinglePlayerRace_noGhost_Finish_saveGhost_IslandHopper();
                                    break;
                                    

                                case 2:
                                    // The give-up scripts: case 2 holds 1000 calls after gate 3
                                    // before giving up, and case 3 holds 60 calls. Case 4 jumps
                                    // past the crash and gives up after gate 2, and case 5 holds
                                    // 500 calls after gate 3.
                                    currentTest = "SinglePlayerRace_Ghost_GiveUpAfterGhostWins_NOsaveGhost_IslandHopper";
                                    SinglePlayerRace_Ghost_GiveUpAfterGhostWins_NOsaveGhost_IslandHopper();
                                    break;
                                case 3:
                                    currentTest = "SinglePlayerRace_Ghost_GiveUpBeforeGhostWins_saveGhost_IslandHopper";
                                    SinglePlayerRace_Ghost_GiveUpBeforeGhostWins_saveGhost_IslandHopper();
                                    break;
                                case 4:
                                    currentTest = "SinglePlayerRace_Ghost_GiveUpBeforeGhostDissappears_saveGhost_IslandHopper";
                                    SinglePlayerRace_Ghost_GiveUpBeforeGhostDissappears_saveGhost_IslandHopper();
                                    break;
                                case 5:
                                    currentTest = "SinglePlayerRace_Ghost_GiveUpAfterGhostDissappears_saveGhost_IslandHopper";
                                    SinglePlayerRace_Ghost_GiveUpAfterGhostDissappears_saveGhost_IslandHopper();
                                    break;

                                case 6:
                                    // Cases 6 to 8 finish all 13 gates with a ghost loaded. Case 6
                                    // takes the crash path and sends no save inputs. Case 7 skips
                                    // the crash and saves. Case 8 skips the crash, spaces gates 40
                                    // calls apart and saves.
                                    currentTest = "SinglePlayerRace_Ghost_WinAfterGhostDissappears_NOsaveGhost_IslandHopper";
                                    SinglePlayerRace_Ghost_WinAfterGhostDissappears_NOsaveGhost_IslandHopper();
                                    break;
                                case 7:
                                    currentTest = "SinglePlayerRace_Ghost_WinBeforeGhostDissappears_saveGhost_IslandHopper";
                                    SinglePlayerRace_Ghost_WinBeforeGhostDissappears_saveGhost_IslandHopper();
                                    break;

                                case 8:
                                    currentTest = "SinglePlayerRace_Ghost_WinBeforeGhostFinishes_saveGhost_IslandHopper";
                                    SinglePlayerRace_Ghost_WinBeforeGhostFinishes_saveGhost_IslandHopper();
                                    break;
                                case 9:
                                    // Cases 9 and 10 finish with a ghost and send no save inputs.
                                    // Their scripts differ only in the gaps after gates 8 to 11:
                                    // 40 calls in case 9 and 70 calls in case 10.
                                    currentTest = "SinglePlayerRace_Ghost_LooseAfterGhostFinishes_MenuBeforeDissappear_NOsaveGhost_IslandHopper";
                                    SinglePlayerRace_Ghost_LooseAfterGhostFinishes_MenuBeforeDissappear_NOsaveGhost_IslandHopper();
                                    break;
                                case 10:
                                    currentTest = "SinglePlayerRace_Ghost_LooseAfterGhostFinishes_MenuAfterDissappear_NOsaveGhost_IslandHopper";
                                    SinglePlayerRace_Ghost_LooseAfterGhostFinishes_MenuAfterDissappear_NOsaveGhost_IslandHopper();
                                    break;
                                case 11:
                                    // Cases 11, 12 and 14 run three methods whose inputs, delays
                                    // and 3000 maxTime are stage for stage identical.
                                    currentTest = "SinglePlayerRace_Ghost_RunOutOfTime_AfterGhostDissappear_saveGhost_IslandHopper";
                                    SinglePlayerRace_Ghost_RunOutOfTime_AfterGhostDissappear_saveGhost_IslandHopper();
                                    break;
                                case 12:
                                    currentTest = "SinglePlayerRace_Ghost_RunOutOfTime_WithGhost_saveGhost_IslandHopper";
                                    SinglePlayerRace_Ghost_RunOutOfTime_WithGhost_saveGhost_IslandHopper();
                                    break;
                                case 13:
                                    currentTest = "SinglePlayerRace_Ghost_WinBeforeGhostDissappears_saveGhost_IslandHopper";
                                    SinglePlayerRace_Ghost_WinBeforeGhostDissappears_saveGhost_IslandHopper();
                                    break;
                                case 14:
                                    currentTest = "SinglePlayerRace_Ghost_RunOutOfTime_AfterGhostWins_saveGhost_IslandHopper";
                                    SinglePlayerRace_Ghost_RunOutOfTime_AfterGhostWins_saveGhost_IslandHopper();
                                    break;

                                case 15:
                                    // No test method runs here and testFinished stays false. This
                                    // case is therefore selected again on every later step call
                                    // while testActive remains true.
                                    batchFinished = true;
                                    break;
                            }


                            #endregion
                            break;
                        case 1:
                            #region Multiplayer Race
                            // Case 0 sets up the network session. Each race case then branches on
                            // multiplayer.Host inside its method, so the same index runs the host
                            // script on one machine and the client script on the other.
                            switch (testCase)
                            {
                                case 0:
                                    // Evaluated again on every dispatched step. Changing
                                    // firstMultiplayer in the middle of case 0 switches to the
                                    // other script at the current TestCaseStage, whose stages
                                    // differ from stage 5 on.
                                    if (firstMultiplayer)
                                    {
                                        currentTest = "MultiPlayer_EstablishSession_First";
                                        MultiPlayer_EstablishSession_First();
                                    }
                                    else
                                    {
                                        currentTest = "MultiPlayer_EstablishSession_Second";
                                        MultiPlayer_EstablishSession_Second();
                                    }                                    
                                    break;
                                case 1:
                                    // Case 1 is the only race here in which the client never gives
                                    // up. In cases 2 to 4 the client presses Start at stage 13 and
                                    // A at stage 14 to quit.
                                    currentTest = "MultiPlayerRace_Host_Wins_Client_Second_Desert";
                                    MultiPlayerRace_Host_Wins_Client_Second_Desert();
                                    break;
                                case 2:
                                    currentTest = "MultiPlayerRace_Host_GiveUp_Client_GiveUp_Desert";
                                    MultiPlayerRace_Host_GiveUp_Client_GiveUp_Desert();
                                    break;
                                case 3:
                                    currentTest = "MultiPlayerRace_Host_Wins_Client_GiveUpBeforeWin_Desert";
                                    MultiPlayerRace_Host_Wins_Client_GiveUpBeforeWin_Desert();
                                    break;
                                case 4:
                                    currentTest = "MultiPlayerRace_Host_Wins_Client_GiveUpAfterWin_Desert";
                                    MultiPlayerRace_Host_Wins_Client_GiveUpAfterWin_Desert();
                                    break;
                                
                                case 5:
                                    batchFinished = true;
                                    break;
                            }
                            #endregion
                            break;
                        case 2:
                            #region PhysicsTest Single
                            // One case that hits four structure elements of the local aircraft
                            // against a static obstacle, with a pause for an A press after each
                            // hit.
                            switch (testCase)
                            {
                                case 0:
                                    currentTest = "Physics_LeftWing";
                                    Physics_LeftWing();
                                    break;
                                case 1:
                                    batchFinished = true;
                                    break;
                            }
                            #endregion
                            break;
                        case 3:
                            #region PhysicsTest Multi
                            // One case that collides the two aircraft twice, with a pause for an A
                            // press after each collision.
                            switch (testCase)
                            {
                                case 0:
                                    currentTest = "Physics_LeftWingToRightWing";
                                    Physics_LeftWingToRightWing();
                                    break;
                                case 1:
                                    batchFinished = true;
                                    break;
                            }
                            #endregion
                            break;
                    }
                }
            }
        }

        #endregion

        #region Physics Tests

        /// <summary>
        /// Even stages set a 90-call delay. Odd stages pass a left-wing element of the local
        /// aircraft and the matching right-wing element of the opponent to the damage model, then
        /// pause. Stage 4 is reached only after two A presses, one after each collision.
        /// </summary>
        public void Physics_LeftWingToRightWing()
        {
            switch (TestCaseStage)
            {
                // This text stays on screen for the 90-call wait, because no step runs until the
                // wait is over.
                case 0:
                    currentActivity = "waiting for wing tips";
                    Wait = 90;
                    TestCaseStage++;
                    break;
                case 1:
                    // Stage 1 pairs wing tip sections and stage 3 pairs aileron sections. The
                    // local aircraft is always the left side and the opponent the right side.
                    damageModel.CalculateDamageAircrafts(
                        aircraft.physics, ObroNex.Aircraft1.EStructureElements.WingLeftTipSection,
                        aircraftOpponent.physics, ObroNex.Aircraft1.EStructureElements.WingRightTipSection);
                    // Without this pause the next 90-call wait would begin on the following call.
                    // With it, stage 2 runs on the first call on which A ends the pause, since
                    // Wait is already 0.
                    pause = true;
                    TestCaseStage++;
                    break;
                case 2:
                    currentActivity = "waiting for wing aileron sections";
                    Wait = 90;
                    TestCaseStage++;
                    break;
                case 3:
                    damageModel.CalculateDamageAircrafts(
                        aircraft.physics, ObroNex.Aircraft1.EStructureElements.WingLeftAileronSection,
                        aircraftOpponent.physics, ObroNex.Aircraft1.EStructureElements.WingRightAileronSection);
                    pause = true;
                    TestCaseStage++;
                    break;

                // The finishing stage is reached only after the second pause ends, and Update then
                // applies its 90-call gap before the next case.
                case 4:
                    currentActivity = "Test finished";
                    testFinished = true;
                    break;

            }
        }

        /// <summary>
        /// Same wait, hit and pause rhythm as the two-aircraft test, but against a static obstacle.
        /// It moves inward from the left wing tip through the aileron and fuselage wing sections to
        /// the cockpit, which makes four hits and four A presses, and it finishes at stage 8.
        /// </summary>
        public void Physics_LeftWing()
        {
            switch (TestCaseStage)
            {
                // The first hit comes 90 calls after this stage. Each later hit comes 90 calls
                // after the A press that released the previous pause.
                case 0:
                    currentActivity = "waiting for left wing tip";
                    Wait = 90;
                    TestCaseStage++;
                    break;                    
                case 1:
                    // The third argument is false for all four elements in this test.
                    damageModel.CalculateDamageStaticObstacle(aircraft.physics,
                        ObroNex.Aircraft1.EStructureElements.WingLeftTipSection, false);
                    // Pausing right after each hit lets the damage from one element be seen before
                    // the next element is hit.
                    pause = true;
                    TestCaseStage++;
                    break;
                case 2:
                    currentActivity = "waiting for left wing aileron section";
                    Wait = 90;
                    TestCaseStage++;
                    break;
                case 3:
                    damageModel.CalculateDamageStaticObstacle(aircraft.physics,
                        ObroNex.Aircraft1.EStructureElements.WingLeftAileronSection, false);
                    pause = true;
                    TestCaseStage++;
                    break;
                case 4:
                    currentActivity = "waiting for left wing fuselage section";
                    Wait = 90;
                    TestCaseStage++;
                    break;
                case 5:
                    damageModel.CalculateDamageStaticObstacle(aircraft.physics,
                        ObroNex.Aircraft1.EStructureElements.WingLeftFuselageSection, false);
                    pause = true;
                    TestCaseStage++;
                    break;
                case 6:
                    currentActivity = "waiting for cockpit section";
                    Wait = 90;
                    TestCaseStage++;
                    break;
                case 7:
                    damageModel.CalculateDamageStaticObstacle(aircraft.physics,
                        ObroNex.Aircraft1.EStructureElements.FuselageCockpit, false);
                    pause = true;
                    TestCaseStage++;
                    break;

                // Reached on the call that consumes the fourth A press, because stage 7 left Wait
                // at 0.
                case 8:
                    currentActivity = "Test finished";
                    testFinished = true;
                    break;

            }
        }

        #endregion

        #region Multiplayer Tests

        /// <summary>
        /// Creating side of the session. Sends Start, one Down and two A presses, then polls with
        /// no time limit until the game reports SimulationRunning, so it waits as long as the
        /// joining machine takes.
        /// </summary>
        public void MultiPlayer_EstablishSession_First()
        {
            switch (TestCaseStage)
            {
                // Trace from this stage: Start at +60 calls, Down at +120, an idle step at +135, A
                // at +150, a second A at +180, and polling from +210.
                case 0:
                    currentActivity = "Starting Session";                    
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 1:
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;                
                //ReqCreateGameSession - select VS Simulation - "Down"
                case 2:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                // Main menu: one Down from Racing is Multiplayer; a second Down would reach
                // Instructions / Options.
                case 3:
                    // No press at all; this step only adds 15 more calls, so the A of stage 4
                    // comes 30 calls after the Down.
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 4:
                    //OKAY
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 5:
                    //OKAY
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 6:
                    currentActivity = "waiting for someone joining";
                    // status holds the GameState stored at the top of this same Update, so the
                    // step advances on the first call that reports SimulationRunning.
                    if (status.GeneralStatus == GameStati.SimulationRunning)
                    {
                        TestCaseStage++;
                    }
                    break;
                case 7:
                    currentActivity = "Session established";
                    // Ends without a Wait. Update then applies its 90-call gap before the first
                    // race case of the batch.
                    testFinished = true;
                    break;

            }
        }

        /// <summary>
        /// The joining side. Its first three presses and its idle step match the creating side.
        /// After the first A it presses Down, then A at stage 6 without a Wait, so polling at stage
        /// 7 starts on the very next call.
        /// </summary>
        public void MultiPlayer_EstablishSession_Second()
        {
            switch (TestCaseStage)
            {
                // Trace: Start at +60 calls, Down at +120, idle at +135, A at +150, Down at +180,
                // A at +195, polling from +196.
                case 0:
                    currentActivity = "Starting Session";                    
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 1:
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 2:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                // Main menu: one Down from Racing is Multiplayer.
                case 3:
                    Wait = 15;
                    TestCaseStage++;
                    break;
                    
                case 4:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 5:
                    // Where the creating side presses A twice, this side presses A, then Down,
                    // then A.
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;

                //"InvMultiplayerModeRace"
                case 6:
                    // No Wait is set, so stage 7's poll begins on the next call.
                    currentActivity = "trying to join";
                    gamePad.ASingle = true;
                    TestCaseStage++;
                    break;
                case 7:
                    // Same exit as the creating side. The script ends only when this machine's own
                    // GameState reports SimulationRunning, and there is no timeout.
                    if (status.GeneralStatus == GameStati.SimulationRunning)
                    {
                        TestCaseStage++;
                    }
                    break;
                case 8:
                    currentActivity = "Session established";
                    testFinished = true;
                    break;

            }
        }


        
        #region Host Wins

        /// <summary>
        /// Both machines run this method at the same testCase index, and each follows its own
        /// branch with its own TestCaseStage. The branches share no fields; they move together only
        /// through game flags. The host waits for the lobby's readyRoom, the client waits for
        /// RemoteRaceRequest, and both wait for the countdown start.
        /// </summary>
        public void MultiPlayerRace_Host_GiveUp_Client_GiveUp_Desert()
        {
            #region Host
            // Read on every step, so the branch is chosen per call, not once per test.
            if (multiplayer.Host)
            {
                switch (TestCaseStage)
                {
                    #region Preparation
                    case 0:
                        currentActivity = "starting race";
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 1:
                        // Host trace: Start at +60 calls, Downs at +120, +135 and +150, A at +165
                        // and +195, three more Downs at +225, +240 and +255, A at +270, and
                        // readyRoom polling from +300.
                        gamePad.StartSingle = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    //ReqStartRace - select GeneralModeRace - "Down"
                    case 2:
                        // None of these presses checks which menu is showing. The sequence reaches
                        // the intended item only if every menu opens with its cursor where the
                        // script expects; a different starting position sends the later presses to
                        // other items.
                        gamePad.downSingle = true;
                        Wait = 15;
                        TestCaseStage++;
                        break;
                    //Race - select MultiRace (instead of MultiRaceMoon)
                    case 3:
                        gamePad.downSingle = true;
                        Wait = 15;
                        TestCaseStage++;
                        break;
                    //PREPART
                    case 4:
                        gamePad.downSingle = true;
                        Wait = 15;
                        TestCaseStage++;
                        break;
                    case 5:
                        gamePad.ASingle = true;
                        Wait = 30;
                        TestCaseStage++;
                        break;
                    case 6:
                        gamePad.ASingle = true;
                        Wait = 30;
                        // Leaves the main numbering for the inserted labels 100 to 102, which add
                        // three Downs. Stage 102 then returns to 7.
                        TestCaseStage = 100;
                        break;
                    case 100:
                        #region Desert Selection
                        gamePad.downSingle = true;
                        Wait = 15;
                        TestCaseStage++;
                        break;
                    case 101:
                        gamePad.downSingle = true;
                        Wait = 15;
                        TestCaseStage++;
                        break;
                    case 102:
                        gamePad.downSingle = true;
                        Wait = 15;
                        // Returns to 7 for the A that confirms the selection reached by the six
                        // Downs so far.
                        TestCaseStage = 7;
                        break;
                        //END Desert
                        #endregion
                    case 7:
                        gamePad.ASingle = true;
                        Wait = 30;
                        TestCaseStage++;
                        break;
                    case 8:
                        currentActivity = "waiting for client to answer";
                        // Polled every call with no timeout. Once readyRoom is true, a 100-call
                        // wait passes before the A at label 110.
                        if (menu.pageContainer.UIPageRacingMultiplayerLobbyStart.readyRoom)
                        {
                            Wait = 100;
                            // 110 is another out-of-order label. It advances to 9, not to 111.
                            TestCaseStage = 110;
                        }
                        break;
                    // Presses A without setting Wait, so stage 9 starts polling on the next call.
                    case 110:
                        gamePad.ASingle = true;
                        TestCaseStage = 9;
                        break;
                    case 9:
                        currentActivity = "waiting for race to start";
                        // Polled until signalStart is true. From here on the host uses only fixed
                        // delays, except for the opponent crash checks in stages 17 and 18.
                        if (race.countdown.signalStart)
                        {
                            TestCaseStage++;
                        }
                        break;
                    #endregion
                    #region RACE
                    // Worked timing from this stage at call t: local gate 1 at t+60, remote gate 1
                    // at t+130, local crash at t+200, reset A at t+320, local gate 2 at t+380,
                    // remote crash at t+500, and the first fubar check at t+510.
                    case 10:
                        currentActivity = "racing...";
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 11:
                        currentActivity = "Host cleared Gate 1...";
                        // The local and remote gate flags each last one call. What counts as a
                        // cleared gate depends on the code that reads them.
                        triggerLocalGate = true;
                        Wait = 70;
                        TestCaseStage++;
                        break;
                    case 12:
                        currentActivity = "Client cleared Gate 1...";
                        triggerRemoteGate = true;
                        Wait = 70;
                        TestCaseStage++;
                        break;
                    case 13:
                        currentActivity = "Host crashing...";
                        // The reset A at stage 14 comes 120 calls after this crash trigger.
                        triggerLocalCrash = true;
                        Wait = 120;
                        TestCaseStage++;
                        break;
                    case 14:
                        currentActivity = "reset...";
                        // This A is injected while the race is running, and stage 15 raises the
                        // next gate 60 calls later.
                        gamePad.ASingle = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 15:
                        currentActivity = "Host cleared Gate 2...";
                        // A 120-call wait after gate 2 before the remote crash is triggered.
                        triggerLocalGate = true;
                        Wait = 120;
                        TestCaseStage++;
                        break;
                    case 16:
                        currentActivity = "Client crashing...";
                        // The host triggers the client's crash and then follows its result instead
                        // of waiting a fixed time. Stage 17 waits for the opponent's fubar to
                        // become true and stage 18 waits for it to become false, neither with a
                        // timeout.
                        triggerRemoteCrash = true;
                        Wait = 10;
                        TestCaseStage++;
                        break;
                    case 17:
                        currentActivity = "wait for client crash";
                        // A polling step. The 10-call delay is set only once fubar is seen.
                        if (aircraftOpponent.physics.fubar)
                        {
                            Wait = 10;
                            TestCaseStage++;
                        }
                        break;
                    case 18:
                        currentActivity = "wait for client to reset";
                        // Waits for the opponent's fubar to clear, then 30 calls before giving up.
                        if (!aircraftOpponent.physics.fubar)
                        {
                            Wait = 30;
                            TestCaseStage++;
                        }
                        break;
                    #endregion
                    #region end pre-race menu and exit race
                    case 19:
                        currentActivity = "give up...";
                        // Give-up sequence: Start, then A 60 calls later, then a pause. The A at
                        // stage 21 runs only after the pause ends and the 60-call Wait has passed.
                        gamePad.StartSingle = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 20:
                        gamePad.ASingle = true;
                        Wait = 60;
                        TestCaseStage++;
                        // Set in the same step as an injected A. Update ends a pause when ASingle
                        // is true at the start of a call, so this pause lasts only if that flag is
                        // clear by then.
                        pause = true;
                        break;
                    case 21:
                        currentActivity = "exiting Race";                        
                        // Exits the race 30 calls before the test is marked finished.
                        gamePad.ASingle = true;
                        Wait = 30;
                        TestCaseStage++;
                        break;
                    case 22:
                        currentActivity = "Test finished";
                        testFinished = true;
                        break;
                        #endregion
                }
            }
            #endregion
            #region Client
            else
            {
                // The client numbering jumps from 2 to 9, so the host's setup stages 3 to 8 and
                // labels 100 to 110 have no counterpart here.
                switch (TestCaseStage)
                {
                    case 0:
                        currentActivity = "waiting for race invitation";
                        // Polled every call with no timeout. This is the only step that starts the
                        // client script, so the client's pace follows the host's menu steps.
                        if (multiplayer.multiplayerInfo.RemoteRaceRequest)
                        {
                            Wait = 60;
                            TestCaseStage++;
                        }
                        break;
                    #region Preparation
                    // A at +60 calls after the request, a second A at +120, and countdown polling
                    // from the next call.
                    case 1:
                        currentActivity = "race accepted";
                        gamePad.ASingle = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 2:
                        currentActivity = "signal ready";
                        gamePad.ASingle = true;
                        // Jumps to 9, the label the host also uses for its countdown wait, and
                        // sets no Wait.
                        TestCaseStage = 9;
                        break;
                    case 9:
                        currentActivity = "waiting for race to start";
                        if (race.countdown.signalStart)
                        {
                            TestCaseStage++;
                        }
                        break;
                    #endregion
                    #region RACE
                    case 10:
                        // The client raises no trigger of its own in any of its steps.
                        currentActivity = "racing...";
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 11:
                        currentActivity = "Waiting for crash";
                        // Advances only once the local aircraft reports fubar. In this branch that
                        // depends entirely on an event outside the client's own steps.
                        if (aircraft.physics.fubar)
                        {
                            Wait = 60;
                            TestCaseStage++;
                        }
                        break;
                    case 12:
                        currentActivity = "reseting...";
                        // The reset A comes 60 calls after the crash is seen. Then 70 calls pass
                        // before giving up.
                        gamePad.ASingle = true;
                        Wait = 70;
                        TestCaseStage++;
                        break;
                    #endregion
                    #region end pre-race menu and exit race
                    case 13:
                        currentActivity = "give up...";
                        // Start at stage 13, then A at stage 14 after 60 calls, then polling at
                        // stage 15 from 60 calls later.
                        gamePad.StartSingle = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;

                    case 14:
                        gamePad.ASingle = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 15:
                        currentActivity = "exiting Race";

                        //NETWORK PAUSING
                        if (race.BothHaveFinished())
                        {
                            pause = true;
                            Wait = 30;
                            TestCaseStage++;
                        }
                        break;
                    case 16:
                        // The exit A and testFinished are set in the same step, so Update's
                        // 90-call gap starts right after this press.
                        gamePad.ASingle = true;
                        currentActivity = "Test finished";
                        testFinished = true;
                        break;

                        #endregion
                }
            }
            #endregion
        }

        /// <summary>
        /// Same setup and crash exchange as the give-up test up to stage 18. From stage 19 the host
        /// alternates local and remote gates: local gates 3 to 7 and remote gates 2 to 4. It then
        /// waits for both racers to finish. The client gives up after 300 calls that start at its
        /// reset A.
        /// </summary>
        public void MultiPlayerRace_Host_Wins_Client_GiveUpBeforeWin_Desert()
        {
            #region Host
            // Both machines must be at this testCase index, each in its own branch, as in the
            // give-up test.
            if (multiplayer.Host)
            {
                switch (TestCaseStage)
                {
                    #region Preparation
                    case 0:
                        currentActivity = "starting race";
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 1:
                        gamePad.StartSingle = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    //ReqStartRace - select GeneralModeRace - "Down"
                    case 2:
                        gamePad.downSingle = true;
                        Wait = 15;
                        TestCaseStage++;
                        break;
                    //Race - select MultiRace (instead of MultiRaceMoon)
                    case 3:
                        gamePad.downSingle = true;
                        Wait = 15;
                        TestCaseStage++;
                        break;
                    //PREPART
                    case 4:
                        gamePad.downSingle = true;
                        Wait = 15;
                        TestCaseStage++;
                        break;
                    case 5:
                        gamePad.ASingle = true;
                        Wait = 30;
                        TestCaseStage++;
                        break;
                    case 6:
                        gamePad.ASingle = true;
                        Wait = 30;
                        TestCaseStage = 100;
                        break;
                    case 100:
                        #region Desert Selection
                        gamePad.downSingle = true;
                        Wait = 15;
                        TestCaseStage++;
                        break;
                    case 101:
                        gamePad.downSingle = true;
                        Wait = 15;
                        TestCaseStage++;
                        break;
                    case 102:
                        gamePad.downSingle = true;
                        Wait = 15;
                        TestCaseStage = 7;
                        break;
                        //END Desert
                        #endregion
                    case 7:
                        gamePad.ASingle = true;
                        Wait = 30;
                        TestCaseStage++;
                        break;
                    case 8:
                        currentActivity = "waiting for client to answer";
                        if (menu.pageContainer.UIPageRacingMultiplayerLobbyStart.readyRoom)
                        {
                            Wait = 100;
                            TestCaseStage = 110;
                        }
                        break;
                    case 110:
                        gamePad.ASingle = true;
                        TestCaseStage = 9;
                        break;
                    case 9:
                        currentActivity = "waiting for race to start";
                        if (race.countdown.signalStart)
                        {
                            TestCaseStage++;
                        }
                        break;
                    #endregion
                    #region RACE
                    case 10:
                        currentActivity = "racing...";
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 11:
                        currentActivity = "Host cleared Gate 1...";
                        triggerLocalGate = true;
                        Wait = 70;
                        TestCaseStage++;
                        break;
                    case 12:
                        currentActivity = "Client cleared Gate 1...";
                        triggerRemoteGate = true;
                        Wait = 70;
                        TestCaseStage++;
                        break;
                    case 13:
                        currentActivity = "Host crashing...";
                        triggerLocalCrash = true;
                        Wait = 120;
                        TestCaseStage++;
                        break;
                    case 14:
                        currentActivity = "reset...";
                        gamePad.ASingle = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 15:
                        currentActivity = "Host cleared Gate 2...";
                        triggerLocalGate = true;
                        Wait = 120;
                        TestCaseStage++;
                        break;
                    case 16:
                        currentActivity = "Client crashing...";
                        triggerRemoteCrash = true;
                        Wait = 10;
                        TestCaseStage++;
                        break;
                    case 17:
                        currentActivity = "wait for client crash";
                        if (aircraftOpponent.physics.fubar)
                        {
                            Wait = 10;
                            TestCaseStage++;
                        }
                        break;
                    case 18:
                        currentActivity = "wait for client to reset";
                        if (!aircraftOpponent.physics.fubar)
                        {
                            Wait = 30;
                            TestCaseStage++;
                        }
                        break;
                    // Gaps: local 3, then 10 calls to remote 2, 60 to local 4, 10 to remote 3, 60
                    // to local 5, 60 to remote 4, 150 to local 6, 150 to local 7, and 300 calls to
                    // the finish check.
                    case 19:
                        currentActivity = "Host cleared Gate 3...";
                        triggerLocalGate = true;
                        // The 10-call gaps after local gates 3 and 4 bring each following remote
                        // gate within 10 calls of them.
                        Wait = 10;
                        TestCaseStage++;
                        break;
                    case 20:
                        currentActivity = "Client cleared Gate 2...";
                        triggerRemoteGate = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 21:
                        currentActivity = "Host cleared Gate 4...";
                        triggerLocalGate = true;
                        Wait = 10;
                        TestCaseStage++;
                        break;
                    case 22:
                        currentActivity = "Client cleared Gate 3...";
                        triggerRemoteGate = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 23:
                        currentActivity = "Host cleared Gate 5...";
                        triggerLocalGate = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 24:
                        currentActivity = "Client cleared Gate 4...";
                        triggerRemoteGate = true;
                        Wait = 150;
                        TestCaseStage++;
                        break;
                    case 25:
                        currentActivity = "Host cleared Gate 6...";
                        triggerLocalGate = true;
                        Wait = 150;
                        TestCaseStage++;
                        break;
                    case 26:
                        currentActivity = "Host cleared Gate 7...";
                        triggerLocalGate = true;
                        // 300 calls after local gate 7 before stage 27 starts polling, which has
                        // no timeout.
                        Wait = 300;
                        TestCaseStage++;
                        break;
                    #endregion
                    #region end pre-race menu and exit race
                    case 27:
                        // The exit A is pressed only once both racers count as finished. No pause
                        // is set on the host side in this test.
                        if (race.BothHaveFinished())
                        {
                            currentActivity = "exiting Race";
                            
                            gamePad.ASingle = true;
                            Wait = 30;
                            TestCaseStage++;
                        }
                        break;
                    case 28:
                        currentActivity = "Test finished";
                        testFinished = true;
                        break;
                        #endregion
                }
            }
            #endregion
            #region Client
            else
            {
                // Client trace matches the give-up test until the reset, except for the 300-call
                // delay that follows it.
                switch (TestCaseStage)
                {
                    case 0:
                        currentActivity = "waiting for race invitation";
                        if (multiplayer.multiplayerInfo.RemoteRaceRequest)
                        {
                            Wait = 60;
                            TestCaseStage++;
                        }
                        break;
                    #region Preparation
                    case 1:
                        currentActivity = "race accepted";
                        gamePad.ASingle = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 2:
                        currentActivity = "signal ready";
                        gamePad.ASingle = true;
                        TestCaseStage = 9;
                        break;
                    case 9:
                        currentActivity = "waiting for race to start";
                        if (race.countdown.signalStart)
                        {
                            TestCaseStage++;
                        }
                        break;
                    #endregion
                    #region RACE
                    case 10:
                        currentActivity = "racing...";
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 11:
                        currentActivity = "Waiting for crash";
                        // Polls the local aircraft's fubar with no timeout, as in the other client
                        // scripts.
                        if (aircraft.physics.fubar)
                        {
                            Wait = 60;
                            TestCaseStage++;
                        }
                        break;
                    case 12:
                        currentActivity = "reseting...";
                        gamePad.ASingle = true;
                        // 300 calls here, compared with 70 in
                        // MultiPlayerRace_Host_GiveUp_Client_GiveUp_Desert, before the give-up
                        // Start.
                        Wait = 300;
                        TestCaseStage++;
                        break;
                    #endregion
                    #region end pre-race menu and exit race
                    // Start, then A 60 calls later. The client sends no gate triggers of its own
                    // at any point.
                    case 13:
                        currentActivity = "give up...";
                        gamePad.StartSingle = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;

                    case 14:
                        gamePad.ASingle = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 15:
                        currentActivity = "exiting Race";

                        //NETWORK PAUSING
                        if (race.BothHaveFinished())
                        {
                            // No pause follows BothHaveFinished here. A 300-call Wait passes
                            // before the final A instead.
                            Wait = 300;
                            TestCaseStage++;
                        }
                        break;
                    case 16:
                        // The final A and testFinished are set together, as in the other client
                        // endings.
                        gamePad.ASingle = true;
                        currentActivity = "Test finished";
                        testFinished = true;
                        break;

                        #endregion
                }
            }
            #endregion
        }

        /// <summary>
        /// Differs from the give-up-before-win test only in its delays. The host waits 70 calls
        /// after remote gate 4 and local gate 6 and pauses after local gate 7. The client waits 650
        /// calls after its reset before giving up, then pauses after confirming.
        /// </summary>
        public void MultiPlayerRace_Host_Wins_Client_GiveUpAfterWin_Desert()
        {
            #region Host
            // As in the other race tests, each machine takes its branch on every call from
            // multiplayer.Host.
            if (multiplayer.Host)
            {
                switch (TestCaseStage)
                {
                    #region Preparation
                    case 0:
                        currentActivity = "starting race";
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 1:
                        gamePad.StartSingle = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    //ReqStartRace - select GeneralModeRace - "Down"
                    case 2:
                        gamePad.downSingle = true;
                        Wait = 15;
                        TestCaseStage++;
                        break;
                    //Race - select MultiRace (instead of MultiRaceMoon)
                    case 3:
                        gamePad.downSingle = true;
                        Wait = 15;
                        TestCaseStage++;
                        break;
                    //PREPART
                    case 4:
                        gamePad.downSingle = true;
                        Wait = 15;
                        TestCaseStage++;
                        break;
                    case 5:
                        gamePad.ASingle = true;
                        Wait = 30;
                        TestCaseStage++;
                        break;
                    case 6:
                        gamePad.ASingle = true;
                        Wait = 30;
                        TestCaseStage = 100;
                        break;
                    case 100:
                        #region Desert Selection
                        gamePad.downSingle = true;
                        Wait = 15;
                        TestCaseStage++;
                        break;
                    case 101:
                        gamePad.downSingle = true;
                        Wait = 15;
                        TestCaseStage++;
                        break;
                    case 102:
                        gamePad.downSingle = true;
                        Wait = 15;
                        TestCaseStage = 7;
                        break;
                        //END Desert
                        #endregion
                    case 7:
                        gamePad.ASingle = true;
                        Wait = 30;
                        TestCaseStage++;
                        break;
                    case 8:
                        currentActivity = "waiting for client to answer";
                        if (menu.pageContainer.UIPageRacingMultiplayerLobbyStart.readyRoom)
                        {
                            Wait = 100;
                            TestCaseStage = 110;
                        }
                        break;
                    case 110:
                        gamePad.ASingle = true;
                        TestCaseStage = 9;
                        break;
                    case 9:
                        currentActivity = "waiting for race to start";
                        if (race.countdown.signalStart)
                        {
                            TestCaseStage++;
                        }
                        break;
                    #endregion
                    #region RACE
                    case 10:
                        currentActivity = "racing...";
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 11:
                        currentActivity = "Host cleared Gate 1...";
                        triggerLocalGate = true;
                        Wait = 70;
                        TestCaseStage++;
                        break;
                    case 12:
                        currentActivity = "Client cleared Gate 1...";
                        triggerRemoteGate = true;
                        Wait = 70;
                        TestCaseStage++;
                        break;
                    case 13:
                        currentActivity = "Host crashing...";
                        triggerLocalCrash = true;
                        Wait = 120;
                        TestCaseStage++;
                        break;
                    case 14:
                        currentActivity = "reset...";
                        gamePad.ASingle = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 15:
                        currentActivity = "Host cleared Gate 2...";
                        triggerLocalGate = true;
                        Wait = 120;
                        TestCaseStage++;
                        break;
                    case 16:
                        currentActivity = "Client crashing...";
                        triggerRemoteCrash = true;
                        Wait = 10;
                        TestCaseStage++;
                        break;
                    case 17:
                        currentActivity = "wait for client crash";
                        if (aircraftOpponent.physics.fubar)
                        {
                            Wait = 10;
                            TestCaseStage++;
                        }
                        break;
                    case 18:
                        currentActivity = "wait for client to reset";
                        if (!aircraftOpponent.physics.fubar)
                        {
                            Wait = 30;
                            TestCaseStage++;
                        }
                        break;
                    case 19:
                        currentActivity = "Host cleared Gate 3...";
                        triggerLocalGate = true;
                        Wait = 10;
                        TestCaseStage++;
                        break;
                    case 20:
                        currentActivity = "Client cleared Gate 2...";
                        triggerRemoteGate = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 21:
                        currentActivity = "Host cleared Gate 4...";
                        triggerLocalGate = true;
                        Wait = 10;
                        TestCaseStage++;
                        break;
                    case 22:
                        currentActivity = "Client cleared Gate 3...";
                        triggerRemoteGate = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 23:
                        currentActivity = "Host cleared Gate 5...";
                        triggerLocalGate = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 24:
                        currentActivity = "Client cleared Gate 4...";
                        triggerRemoteGate = true;
                        // 70 calls here and after local gate 6, compared with 150 in the
                        // give-up-before-win test.
                        Wait = 70;
                        TestCaseStage++;
                        break;
                    case 25:
                        currentActivity = "Host cleared Gate 6...";
                        triggerLocalGate = true;
                        Wait = 70;
                        TestCaseStage++;
                        break;
                    case 26:
                        currentActivity = "Host cleared Gate 7...";
                        triggerLocalGate = true;
                        Wait = 300;
                        TestCaseStage++;
                        // The host halts after its last gate until an A press. The
                        // BothHaveFinished poll of stage 27 then runs once the 300-call Wait has
                        // also passed.
                        pause = true;
                        break;
                    #endregion
                    #region end race
                    case 27:
                        // The exit A is pressed only when both racers count as finished, with no
                        // timeout.
                        if (race.BothHaveFinished())
                        {
                            currentActivity = "exiting Race";
                            
                            gamePad.ASingle = true;
                            Wait = 30;
                            TestCaseStage++;
                        }
                        break;
                    case 28:
                        currentActivity = "Test finished";
                        testFinished = true;
                        break;
                        #endregion
                }
            }
            #endregion
            #region Client
            else
            {
                // The client branch runs the same stages as the other give-up clients, with
                // different delay values.
                switch (TestCaseStage)
                {
                    case 0:
                        currentActivity = "waiting for race invitation";
                        if (multiplayer.multiplayerInfo.RemoteRaceRequest)
                        {
                            Wait = 60;
                            TestCaseStage++;
                        }
                        break;
                    #region Preparation
                    case 1:
                        currentActivity = "race accepted";
                        gamePad.ASingle = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 2:
                        currentActivity = "signal ready";
                        gamePad.ASingle = true;
                        TestCaseStage = 9;
                        break;
                    case 9:
                        currentActivity = "waiting for race to start";
                        if (race.countdown.signalStart)
                        {
                            TestCaseStage++;
                        }
                        break;
                    #endregion
                    #region RACE
                    case 10:
                        currentActivity = "racing...";
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 11:
                        currentActivity = "Waiting for crash";
                        // The same crash poll as the other clients: it advances when the local
                        // aircraft's fubar is true.
                        if (aircraft.physics.fubar)
                        {
                            Wait = 60;
                            TestCaseStage++;
                        }
                        break;
                    case 12:
                        currentActivity = "reseting...";
                        gamePad.ASingle = true;
                        // 650 calls, the longest fixed delay in the multiplayer scripts, pass
                        // before the client gives up.
                        Wait = 650;
                        TestCaseStage++;
                        break;
                    #endregion
                    #region end race
                    case 13:
                        currentActivity = "give up...";
                        gamePad.StartSingle = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;

                    case 14:
                        gamePad.ASingle = true;
                        Wait = 60;
                        TestCaseStage++;
                        // Pauses after the give-up confirmation. Stage 15's BothHaveFinished poll
                        // begins only after an A press and the 60-call Wait.
                        pause = true;
                        break;
                    case 15:
                        currentActivity = "exiting Race";

                        //NETWORK PAUSING
                        if (race.BothHaveFinished())
                        {
                            // 60 calls after both racers count as finished, then the final A.
                            Wait = 60;
                            TestCaseStage++;
                        }
                        break;
                    case 16:
                        gamePad.ASingle = true;
                        currentActivity = "Test finished";
                        testFinished = true;
                        break;

                        #endregion
                }
            }
            #endregion
        }

        /// <summary>
        /// Both racers reach the end. The host raises local gates 1 to 7 and remote gates 1 to 7,
        /// crashing each aircraft once along the way, then waits for BothHaveFinished and pauses
        /// before exiting. The client never gives up; after its reset it only polls for the end of
        /// the race.
        /// </summary>
        public void MultiPlayerRace_Host_Wins_Client_Second_Desert()
        {          
            #region Host
            // Same per-call choice of branch as the other race tests.
            if (multiplayer.Host)
            {
                switch (TestCaseStage)
                {
                    #region Preparation
                    case 0:
                        currentActivity = "starting race";
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 1:
                        gamePad.StartSingle = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    //ReqStartRace - select GeneralModeRace - "Down"
                    case 2:
                        gamePad.downSingle = true;
                        Wait = 15;
                        TestCaseStage++;
                        break;
                    //Race - select MultiRace (instead of MultiRaceMoon)
                    case 3:
                        gamePad.downSingle = true;
                        Wait = 15;
                        TestCaseStage++;
                        break;
                    //PREPART
                    case 4:
                        gamePad.downSingle = true;
                        Wait = 15;
                        TestCaseStage++;
                        break;
                    case 5:
                        gamePad.ASingle = true;
                        Wait = 30;
                        TestCaseStage++;
                        break;
                    case 6:
                        gamePad.ASingle = true;
                        Wait = 30;
                        TestCaseStage = 100;
                        break;
                    case 100:
                        #region Desert Selection
                        gamePad.downSingle = true;
                        Wait = 15;
                        TestCaseStage++;
                        break;
                    case 101:
                        gamePad.downSingle = true;
                        Wait = 15;
                        TestCaseStage++;
                        break;
                    case 102:
                        gamePad.downSingle = true;
                        Wait = 15;
                        TestCaseStage = 7;
                        break;
                    //END Desert
                        #endregion
                    case 7:
                        gamePad.ASingle = true;
                        Wait = 30;
                        TestCaseStage++;
                        break;
                    case 8:
                        currentActivity = "waiting for client to answer";
                        if (menu.pageContainer.UIPageRacingMultiplayerLobbyStart.readyRoom)
                        {
                            Wait = 100;
                            TestCaseStage = 110;
                        }
                        break;
                    case 110:
                        gamePad.ASingle = true;
                        TestCaseStage = 9;
                        break;
                    case 9:
                        currentActivity = "waiting for race to start";
                        if (race.countdown.signalStart)
                        {
                            TestCaseStage++;
                        }
                        break;
                    #endregion
                    #region RACE
                    // From this stage, local gate 1 comes at +60 calls and remote gate 1 at +130.
                    // The crash exchange runs as in the give-up test until stage 18.
                    case 10:
                        currentActivity = "racing...";
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 11:
                        currentActivity = "Host cleared Gate 1...";
                        triggerLocalGate = true;
                        Wait = 70;
                        TestCaseStage++;
                        break;
                    case 12:
                        currentActivity = "Client cleared Gate 1...";
                        triggerRemoteGate = true;
                        Wait = 70;
                        TestCaseStage++;
                        break;
                    case 13:
                        currentActivity = "Host crashing...";
                        triggerLocalCrash = true;
                        Wait = 120;
                        TestCaseStage++;
                        break;
                    case 14:
                        currentActivity = "reset...";
                        gamePad.ASingle = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 15:
                        currentActivity = "Host cleared Gate 2...";
                        triggerLocalGate = true;
                        Wait = 120;
                        TestCaseStage++;
                        break;
                    case 16:
                        currentActivity = "Client crashing...";
                        triggerRemoteCrash = true;
                        Wait = 10;
                        TestCaseStage++;
                        break;
                    case 17:
                        currentActivity = "wait for client crash";
                        if (aircraftOpponent.physics.fubar)
                        {
                            Wait = 10;
                            TestCaseStage++;
                        }
                        break;
                    case 18:
                        currentActivity = "wait for client to reset";
                        if (!aircraftOpponent.physics.fubar)
                        {
                            Wait = 30;
                            TestCaseStage++;
                        }
                        break;
                    // From stage 19: local 3, then 10 calls to remote 2, 70 calls to an idle step,
                    // 10 calls to remote 3, 60 to local 4, 60 to remote 4, 10 to local 5, 70 to
                    // remote 5, 10 to local 6, 70 to remote 6, 10 to local 7, 70 to remote 7, and
                    // 10 calls to the finish poll.
                    case 19:
                        currentActivity = "Host cleared Gate 3...";
                        triggerLocalGate = true;
                        Wait = 10;
                        TestCaseStage++;
                        break;
                    case 20:
                        currentActivity = "Client cleared Gate 2...";
                        triggerRemoteGate = true;
                        Wait = 70;
                        TestCaseStage++;
                        break;
                    case 21:
                        // Raises nothing and only adds 10 calls, so the remote triggers of stages
                        // 20 and 22 follow each other with no local gate between them.
                        Wait = 10;
                        TestCaseStage++;
                        break;
                    case 22:
                        currentActivity = "Client cleared Gate 3...";
                        triggerRemoteGate = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 23:
                        currentActivity = "Host cleared Gate 4...";
                        triggerLocalGate = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 24:
                        currentActivity = "Client cleared Gate 4...";
                        triggerRemoteGate = true;
                        Wait = 10;
                        TestCaseStage++;
                        break;
                    case 25:
                        currentActivity = "Host cleared Gate 5...";
                        triggerLocalGate = true;
                        Wait = 70;
                        TestCaseStage++;
                        break;
                    case 26:
                        currentActivity = "Host cleared Gate 5...";
                        // Stages 26, 28 and 30 raise triggerRemoteGate, whatever their status text
                        // says.
                        triggerRemoteGate = true;
                        Wait = 10;
                        TestCaseStage++;
                        break;
                    case 27:
                        currentActivity = "Host cleared Gate 6...";
                        triggerLocalGate = true;
                        Wait = 70;
                        TestCaseStage++;
                        break;
                    case 28:
                        currentActivity = "Host cleared Gate 6...";
                        triggerRemoteGate = true;
                        Wait = 10;
                        TestCaseStage++;
                        break;
                    case 29:
                        // The seventh local gate. Remote gate 7 follows 70 calls later at stage
                        // 30.
                        currentActivity = "Host cleared Gate 7...";
                        triggerLocalGate = true;
                        Wait = 70;
                        TestCaseStage++;
                        break;
                    case 30:
                        currentActivity = "Host cleared Gate 7...";
                        triggerRemoteGate = true;
                        Wait = 10;
                        TestCaseStage++;
                        break;
                    #endregion
                    #region end pre-race menu and exit race
                    case 31:
                        // Polled with no timeout. Pause and advance happen together with no Wait,
                        // so stage 32's exit A runs on the call on which an A press ends the
                        // pause.
                        if (race.BothHaveFinished())
                        {
                            pause = true;
                            TestCaseStage++;
                        }
                        break;
                    case 32:
                        currentActivity = "exiting Race";
                        
                        // A 30-call wait follows the exit A before the test is marked finished.
                        gamePad.ASingle = true;
                        Wait = 30;
                        TestCaseStage++;
                        break;
                    case 33:
                        currentActivity = "Test finished";
                        testFinished = true;
                        break;
                        #endregion
                }
            }
            #endregion
            #region Client
            else
            {
                // Client branch without any give-up: wait for the request, accept, signal ready,
                // wait for the countdown, survive one crash, then wait for the end of the race.
                switch (TestCaseStage)
                {
                    case 0:
                        currentActivity = "waiting for race invitation";
                        if (multiplayer.multiplayerInfo.RemoteRaceRequest)
                        {
                            Wait = 60;
                            TestCaseStage++;
                        }
                        break;
                    #region Preparation
                    case 1:
                        currentActivity = "race accepted";
                        gamePad.ASingle = true;
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 2:
                        currentActivity = "signal ready";
                        gamePad.ASingle = true;
                        TestCaseStage = 9;
                        break;
                    case 9:
                        currentActivity = "waiting for race to start";
                        if (race.countdown.signalStart)
                        {
                            TestCaseStage++;
                        }
                        break;
                    #endregion
                    #region RACE
                    case 10:
                        currentActivity = "racing...";
                        // 10 calls here, compared with 60 in the other client scripts. The next
                        // stage is a poll either way.
                        Wait = 10;
                        TestCaseStage++;
                        break;
                    case 11:
                        currentActivity = "Waiting for crash";
                        // Advances when the local aircraft reports fubar. The reset A then follows
                        // 60 calls later.
                        if (aircraft.physics.fubar)
                        {
                            Wait = 60;
                            TestCaseStage++;
                        }
                        break;
                    case 12:
                        currentActivity = "Reseting...";
                        // Only 10 calls pass before the finish poll begins.
                        gamePad.ASingle = true;
                        Wait = 10;
                        TestCaseStage++;
                        break;
                    case 13:
                        currentActivity = "waiting for finish";
                        //NETWORK PAUSING
                        if (race.BothHaveFinished())
                        {
                            currentActivity = "finished";
                            pause = true;
                            TestCaseStage++;
                        }
                        break;
                    #endregion
                    #region end pre-race menu and exit race
                    case 14:
                        // This exit A comes on the call on which an A press ends the pause,
                        // because no Wait is pending.
                        currentActivity = "exiting Race";
                        
                        gamePad.ASingle = true;                        
                        Wait = 60;
                        TestCaseStage++;
                        break;
                    case 15:
                        currentActivity = "Test finished";
                        testFinished = true;
                        break;
                        #endregion
                }
            }
            #endregion
        }

        #endregion

        #endregion

        #region Single Player Tests

        /// <summary>
        /// Single-player race without a ghost that is given up after gate 3. The ghost is then
        /// saved and the end menus are backed out of. Stages 5 to 8 are four plain A presses with
        /// no ghost-loading labels.
        /// </summary>
        public void SinglePlayerRace_noGhost_GiveUp_saveGhost_IslandHopper()
        {
            switch (TestCaseStage)
            {
                #region Preparation
                // Trace: Start at +60 calls, Downs at +120, +135 and +150, A presses at +165,
                // +195, +225 and +255, and countdown polling from +285.
                case 0:
                    currentActivity = "starting race";
                    Wait = 60;
                    TestCaseStage++;
                    break;                
                case 1:
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                //ReqStartRace - select GeneralModeRace - "Down"
                case 2:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //Race - select SingleRaceMoon (instead of MultiRaceMoon)
                case 3:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //PREPART
                case 4:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 5:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 6:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 7:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 8:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                // Polled with no timeout. Stage 10 starts on the next call after signalStart is
                // true.
                case 9:
                    currentActivity = "waiting for race to start";
                    if (race.countdown.signalStart)
                    {
                        TestCaseStage++;
                    }
                    break;
                #endregion
                #region RACE
                case 10:
                    currentActivity = "racing...";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 11:
                    currentActivity = "cleared Gate 1...";
                    // Gaps during the race: 70 calls after gate 1, 70 after gate 2, 60 after the
                    // crash, 60 after the reset A, and 70 after gate 3 before the give-up Start.
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 12:
                    currentActivity = "cleared Gate 2...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 13:
                    currentActivity = "crashing...";
                    // A local crash trigger. The A of stage 14 comes 60 calls later and is the
                    // only reset input.
                    triggerLocalCrash = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 14:
                    currentActivity = "reset...";
                    gamePad.ASingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 15:
                    currentActivity = "cleared Gate 3...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;                
                #endregion
                #region end pre-race menu and exit race
                case 16:
                    // Start at stage 16, then A 60 calls later, then the save inputs from stage 18
                    // another 60 calls later.
                    currentActivity = "give up...";
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                //Abort Hold Race? - "A"
                case 17:    
                    gamePad.ASingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 18:                   
                    currentActivity = "Saving Ghost";                                        
                    // Two Downs at +0 and +15 calls, A at +30, A at +60, and the savingGhostDone
                    // poll from +90. None of these presses checks the menu position.
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 19:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 20:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 21:
                    //OKAY    
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 22:
                    // Only savingGhostDone lets this step advance. If saving never completes, the
                    // test stays here and testCase does not change.
                    if (menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingGhostDone)
                    {
                        Wait = 30;
                        TestCaseStage++;
                    }
                    break;
                case 23:
                    currentActivity = "exiting Race";

                    //OKAY
                    gamePad.BSingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;

                case 24:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //OKAY
                case 25:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 26:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 27:
                    // Reached 30 calls after the last A. Update then applies its 90-call gap
                    // before the next case.
                    currentActivity = "Test finished";
                    testFinished = true;
                    break;
                #endregion
            }
        }

        /// <summary>
        /// Ghost version of the give-up script. Stage 7 detours through labels 100 to 103 to load a
        /// ghost, then returns to stage 8 for the race start. Gate 3 is followed by 130 calls
        /// instead of 70 before the give-up.
        /// </summary>
        public void SinglePlayerRace_Ghost_GiveUpLate_saveGhost_IslandHopper()
        {
            switch (TestCaseStage)
            {
                #region Preparation
                // Trace up to the ghost load: Start at +60 calls, Downs at +120, +135 and +150, A
                // at +165, +195 and +225, Down at +255, A at +270, and the loadingGhostDone poll
                // from +300.
                case 0:
                    currentActivity = "starting race";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 1:
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                //ReqStartRace - select GeneralModeRace - "Down"
                case 2:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //Race - select SingleRaceMoon (instead of MultiRaceMoon)
                case 3:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //PREPART
                case 4:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 5:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 6:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 7:
                    gamePad.ASingle = true;
                    Wait = 30;
                    // Leaves the main numbering. Label 100 is a Down, 101 an A, 102 the load poll
                    // and 103 a Down, then control returns to 8. The setup presses A three times
                    // (stages 5 to 7) before the detour, and the fourth A comes at stage 8 after
                    // the ghost has loaded.
                    TestCaseStage = 100;
                    break;
                case 100:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 101;
                    break;

                //OKAY
                case 101:
                    gamePad.ASingle = true;
                    Wait = 30;                    
                    TestCaseStage = 102;
                    break;
                //waiting for ghost to load
                case 102:
                    currentActivity = "waiting for ghost to load";
                    // Polled with no Wait and no timeout. Advancing also sets no delay, so the
                    // Down of label 103 comes on the very next call after loading completes.
                    if (menu.pageContainer.UIPageRacingMenuGhost.loadingGhostDone)
                    {                        
                        TestCaseStage = 103;
                    }
                    break;

                //dynamic menu page switching in action... starting race w/ ghost

                //ReqStartRace - select GeneralModeRace - "Down"
                case 103:
                    // A 15-call gap, then the A of stage 8 and the countdown poll 30 calls after
                    // that.
                    currentActivity = "starting race";
                    gamePad.downSingle = true;
                    Wait = 15;
                    // Returning to 8 reuses the final A and countdown wait that the no-ghost
                    // scripts also use.
                    TestCaseStage = 8;
                    break;          

                //OKAY
                case 8:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 9:
                    currentActivity = "waiting for race to start";
                    if (race.countdown.signalStart)
                    {
                        TestCaseStage++;
                    }
                    break;
                #endregion
                #region RACE
                case 10:
                    currentActivity = "racing...";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 11:
                    currentActivity = "cleared Gate 1...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 12:
                    currentActivity = "cleared Gate 2...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 13:
                    currentActivity = "crashing...";
                    triggerLocalCrash = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 14:
                    currentActivity = "reset...";
                    gamePad.ASingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 15:
                    currentActivity = "cleared Gate 3...";
                    triggerLocalGate = true;
                    // 130 calls after gate 3, compared with 70 in the no-ghost give-up, before the
                    // give-up Start.
                    Wait = 130;
                    TestCaseStage++;
                    break;
                #endregion
                #region end pre-race menu and exit race
                case 16:
                    currentActivity = "give up...";
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                //Abort Hold Race? - "A"
                case 17:
                    gamePad.ASingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 18:
                    currentActivity = "Saving Ghost";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 19:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 20:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 21:
                    //OKAY    
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 22:
                    if (menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingGhostDone)
                    {
                        Wait = 30;
                        TestCaseStage++;
                    }
                    break;
                case 23:
                    currentActivity = "exiting Race";

                    //OKAY
                    gamePad.BSingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;

                case 24:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //OKAY
                case 25:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 26:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 27:
                    currentActivity = "Test finished";
                    testFinished = true;
                    break;
                #endregion
            }
        }

        /// <summary>
        /// Same path as the late give-up, except that gate 3 is followed by 60 calls. The give-up
        /// confirmation at stage 17 also pauses, so the save inputs wait for an A press.
        /// </summary>
        public void SinglePlayerRace_Ghost_GiveUpBeforeGhostWins_saveGhost_IslandHopper()
        {
            switch (TestCaseStage)
            {
                #region Preparation
                case 0:
                    currentActivity = "starting race";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 1:
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                //ReqStartRace - select GeneralModeRace - "Down"
                case 2:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //Race - select SingleRaceMoon (instead of MultiRaceMoon)
                case 3:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //PREPART
                case 4:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 5:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 6:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 7:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 100;
                    break;
                case 100:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 101;
                    break;

                //OKAY
                case 101:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 102;
                    break;
                //waiting for ghost to load
                case 102:
                    currentActivity = "waiting for ghost to load";
                    if (menu.pageContainer.UIPageRacingMenuGhost.loadingGhostDone)
                    {
                        TestCaseStage = 103;
                    }
                    break;

                //dynamic menu page switching in action... starting race w/ ghost

                //ReqStartRace - select GeneralModeRace - "Down"
                case 103:
                    currentActivity = "starting race";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 8;
                    break;          

                //OKAY
                case 8:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 9:
                    currentActivity = "waiting for race to start";
                    if (race.countdown.signalStart)
                    {
                        TestCaseStage++;
                    }
                    break;
                #endregion
                #region RACE
                case 10:
                    currentActivity = "racing...";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 11:
                    currentActivity = "cleared Gate 1...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 12:
                    currentActivity = "cleared Gate 2...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 13:
                    currentActivity = "crashing...";
                    triggerLocalCrash = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 14:
                    currentActivity = "reset...";
                    gamePad.ASingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 15:
                    currentActivity = "cleared Gate 3...";
                    triggerLocalGate = true;
                    // 60 calls after gate 3, the shortest gap before a give-up among the ghost
                    // scripts that take the crash path.
                    Wait = 60;
                    TestCaseStage++;
                    break;
                #endregion
                #region end pre-race menu and exit race
                case 16:
                    currentActivity = "give up...";
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                //Abort Hold Race? - "A"
                case 17:
                    gamePad.ASingle = true;
                    // Set in the same step as the confirming A. Stage 18 runs once the 60-call
                    // Wait has passed and the pause has ended.
                    pause = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 18:
                    currentActivity = "Saving Ghost";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 19:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 20:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 21:
                    //OKAY    
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 22:
                    if (menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingGhostDone)
                    {
                        Wait = 30;
                        TestCaseStage++;
                    }
                    break;
                case 23:
                    currentActivity = "exiting Race";

                    //OKAY
                    gamePad.BSingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;

                case 24:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //OKAY
                case 25:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 26:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 27:
                    currentActivity = "Test finished";
                    testFinished = true;
                    break;
                #endregion
            }
        }

        /// <summary>
        /// Gives up early. Gates 1 and 2 come 30 calls apart. Stage 12 jumps to 16, passing over
        /// the crash, reset and third gate. Stage 17 jumps to 26, passing over the save and
        /// menu-exit inputs, so after the pause a single A at 26 ends the test.
        /// </summary>
        public void SinglePlayerRace_Ghost_GiveUpBeforeGhostDissappears_saveGhost_IslandHopper()
        {
            switch (TestCaseStage)
            {
                #region Preparation
                case 0:
                    currentActivity = "starting race";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 1:
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                //ReqStartRace - select GeneralModeRace - "Down"
                case 2:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //Race - select SingleRaceMoon (instead of MultiRaceMoon)
                case 3:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //PREPART
                case 4:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 5:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 6:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 7:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 100;
                    break;
                case 100:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 101;
                    break;

                //OKAY
                case 101:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 102;
                    break;
                //waiting for ghost to load
                case 102:
                    currentActivity = "waiting for ghost to load";
                    if (menu.pageContainer.UIPageRacingMenuGhost.loadingGhostDone)
                    {
                        TestCaseStage = 103;
                    }
                    break;

                //dynamic menu page switching in action... starting race w/ ghost

                //ReqStartRace - select GeneralModeRace - "Down"
                case 103:
                    currentActivity = "starting race";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 8;
                    break;          

                //OKAY
                case 8:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 9:
                    currentActivity = "waiting for race to start";
                    if (race.countdown.signalStart)
                    {
                        TestCaseStage++;
                    }
                    break;
                #endregion
                #region RACE
                case 10:
                    currentActivity = "racing...";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 11:
                    currentActivity = "cleared Gate 1...";
                    triggerLocalGate = true;
                    // 30 calls after gates 1 and 2, compared with 70 in the give-up scripts that
                    // take the crash path.
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 12:
                    currentActivity = "cleared Gate 2...";
                    triggerLocalGate = true;
                    Wait = 30;
                    // The jump to 16 means stages 13 to 15 never run in this script.
                    TestCaseStage = 16;
                    break;
                case 13:
                    currentActivity = "crashing...";
                    triggerLocalCrash = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 14:
                    currentActivity = "reset...";
                    gamePad.ASingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 15:
                    currentActivity = "cleared Gate 3...";
                    triggerLocalGate = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                #endregion
                #region end pre-race menu and exit race
                case 16:
                    currentActivity = "give up...";
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                //Abort Hold Race? - "A"
                case 17:
                    gamePad.ASingle = true;
                    pause = true;
                    Wait = 60;
                    // The jump to 26 means stages 18 to 25 never run. The test ends with the A of
                    // stage 26 once the pause is released and 60 calls have passed.
                    TestCaseStage = 26;
                    break;
                case 18:
                    currentActivity = "Saving Ghost";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 19:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 20:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 21:
                    //OKAY    
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 22:
                    if (menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingGhostDone)
                    {
                        Wait = 30;
                        TestCaseStage++;
                    }
                    break;
                case 23:
                    currentActivity = "exiting Race";

                    //OKAY
                    gamePad.BSingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;

                case 24:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //OKAY
                case 25:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                // The only input after the pause: one A, then testFinished 30 calls later.
                case 26:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 27:
                    currentActivity = "Test finished";
                    testFinished = true;
                    break;
                #endregion
            }
        }

        /// <summary>
        /// Full crash path with 30-call gaps after gates 1 and 2, then a 500-call hold after gate 3
        /// before the give-up Start. Saving follows the common stages 18 to 27 after a pause.
        /// </summary>
        public void SinglePlayerRace_Ghost_GiveUpAfterGhostDissappears_saveGhost_IslandHopper()
        {
            switch (TestCaseStage)
            {
                #region Preparation
                case 0:
                    currentActivity = "starting race";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                
                case 1:
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                //ReqStartRace - select GeneralModeRace - "Down"
                case 2:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //Race - select SingleRaceMoon (instead of MultiRaceMoon)
                case 3:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //PREPART
                case 4:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 5:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 6:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 7:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 100;
                    break;
                case 100:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 101;
                    break;

                //OKAY
                case 101:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 102;
                    break;
                //waiting for ghost to load
                case 102:
                    currentActivity = "waiting for ghost to load";
                    if (menu.pageContainer.UIPageRacingMenuGhost.loadingGhostDone)
                    {
                        TestCaseStage = 103;
                    }
                    break;

                //dynamic menu page switching in action... starting race w/ ghost

                //ReqStartRace - select GeneralModeRace - "Down"
                case 103:
                    currentActivity = "starting race";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 8;
                    break;          

                //OKAY
                case 8:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 9:
                    currentActivity = "waiting for race to start";
                    if (race.countdown.signalStart)
                    {
                        TestCaseStage++;
                    }
                    break;
                #endregion
                #region RACE
                case 10:
                    currentActivity = "racing...";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 11:
                    currentActivity = "cleared Gate 1...";
                    triggerLocalGate = true;
                    // 30 calls here and after gate 2, then 60 after the crash and 60 after the
                    // reset.
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 12:
                    currentActivity = "cleared Gate 2...";
                    triggerLocalGate = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 13:
                    currentActivity = "crashing...";
                    triggerLocalCrash = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 14:
                    currentActivity = "reset...";
                    gamePad.ASingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 15:
                    currentActivity = "cleared Gate 3...";
                    triggerLocalGate = true;
                    //wait for ghost to disappear because of desync (crash)
                    Wait = 500;
                    TestCaseStage++;
                    break;
                #endregion
                #region end pre-race menu and exit race
                case 16:
                    currentActivity = "give up...";
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                //Abort Hold Race? - "A"
                case 17:
                    gamePad.ASingle = true;
                    // Pause set with the confirming A, as in the other ghost give-up scripts. The
                    // save Downs start once A releases it.
                    pause = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 18:
                    currentActivity = "Saving Ghost";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 19:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 20:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 21:
                    //OKAY    
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 22:
                    if (menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingGhostDone)
                    {
                        Wait = 30;
                        TestCaseStage++;
                    }
                    break;
                case 23:
                    currentActivity = "exiting Race";

                    //OKAY
                    gamePad.BSingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;

                case 24:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //OKAY
                case 25:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 26:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 27:
                    currentActivity = "Test finished";
                    testFinished = true;
                    break;
                #endregion
            }
        }

        /// <summary>
        /// Holds 1000 calls after gate 3 before giving up, after the usual 70, 70, 60 and 60-call
        /// gaps. As in the early give-up script, stage 17 pauses and jumps to 26, so no save or
        /// menu-exit inputs are sent.
        /// </summary>
        public void SinglePlayerRace_Ghost_GiveUpAfterGhostWins_NOsaveGhost_IslandHopper()
        {
            switch (TestCaseStage)
            {
                #region Preparation
                case 0:
                    currentActivity = "starting race";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 1:
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                //ReqStartRace - select GeneralModeRace - "Down"
                case 2:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //Race - select SingleRaceMoon (instead of MultiRaceMoon)
                case 3:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //PREPART
                case 4:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 5:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 6:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 7:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 100;
                    break;
                case 100:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 101;
                    break;

                //OKAY
                case 101:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 102;
                    break;
                //waiting for ghost to load
                case 102:
                    currentActivity = "waiting for ghost to load";
                    if (menu.pageContainer.UIPageRacingMenuGhost.loadingGhostDone)
                    {
                        TestCaseStage = 103;
                    }
                    break;

                //dynamic menu page switching in action... starting race w/ ghost

                //ReqStartRace - select GeneralModeRace - "Down"
                case 103:
                    currentActivity = "starting race";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 8;
                    break;          

                //OKAY
                case 8:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 9:
                    currentActivity = "waiting for race to start";
                    if (race.countdown.signalStart)
                    {
                        TestCaseStage++;
                    }
                    break;
                #endregion
                #region RACE
                case 10:
                    currentActivity = "racing...";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 11:
                    currentActivity = "cleared Gate 1...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 12:
                    currentActivity = "cleared Gate 2...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 13:
                    currentActivity = "crashing...";
                    triggerLocalCrash = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 14:
                    currentActivity = "reset...";
                    gamePad.ASingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 15:
                    currentActivity = "cleared Gate 3... waiting for give up";
                    triggerLocalGate = true;
                    // 1000 Update calls. The status text set in this step stays on screen the
                    // whole time, because no step runs in between.
                    Wait = 1000;
                    TestCaseStage++;
                    break;
                #endregion
                #region end pre-race menu and exit race
                case 16:
                    currentActivity = "give up...";
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                //Abort Hold Race? - "A"
                case 17:
                    gamePad.ASingle = true;
                    pause = true;
                    Wait = 60;
                    // The jump to 26 skips stages 18 to 25, so this test ends with one A after the
                    // pause.
                    TestCaseStage = 26;
                    break;
                case 18:
                    currentActivity = "Saving Ghost";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 19:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 20:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 21:
                    //OKAY    
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 22:
                    if (menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingGhostDone)
                    {
                        Wait = 30;
                        TestCaseStage++;
                    }
                    break;
                case 23:
                    currentActivity = "exiting Race";

                    //OKAY
                    gamePad.BSingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;

                case 24:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //OKAY
                case 25:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 26:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 27:
                    currentActivity = "Test finished";
                    testFinished = true;
                    break;
                #endregion
            }
        }

        /// <summary>
        /// All 13 gates without a ghost: gates 1 and 2, a crash, a reset, then gates 3 to 13 at a
        /// steady 70 calls. Start at stage 26 opens the end menu, and the ghost is saved with the
        /// same Down, Down, A, A and savingGhostDone sequence used after a give-up.
        /// </summary>
        public void SinglePlayerRace_noGhost_Finish_saveGhost_IslandHopper()
        {
            switch (TestCaseStage)
            {
                #region Preparation
                case 0:
                    currentActivity = "starting race";
                    Wait = 60;
                    TestCaseStage++;
                    break;                
                case 1:
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                //ReqStartRace - select GeneralModeRace - "Down"
                case 2:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //Race - select SingleRaceMoon (instead of MultiRaceMoon)
                case 3:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //PREPART
                case 4:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 5:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 6:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 7:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 8:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 9:
                    currentActivity = "waiting for race to start";
                    if (race.countdown.signalStart)
                    {
                        TestCaseStage++;
                    }
                    break;
                #endregion
                #region RACE
                case 10:
                    currentActivity = "racing...";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 11:
                    currentActivity = "cleared Gate 1...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 12:
                    currentActivity = "cleared Gate 2...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 13:
                    currentActivity = "crashing...";
                    triggerLocalCrash = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 14:
                    currentActivity = "reset...";
                    gamePad.ASingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 15:
                    currentActivity = "cleared Gate 3...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                // From gate 3 to gate 13 every gap is 70 calls, so gate 13 comes 770 calls after
                // gate 3.
                case 16:
                    currentActivity = "cleared Gate 4...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 17:
                    currentActivity = "cleared Gate 5...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 18:
                    currentActivity = "cleared Gate 6...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 19:
                    currentActivity = "cleared Gate 7...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 20:
                    currentActivity = "cleared Gate 8...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 21:
                    currentActivity = "cleared Gate 9...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 22:
                    currentActivity = "cleared Gate 10...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 23:
                    currentActivity = "cleared Gate 11...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 24:
                    currentActivity = "cleared Gate 12...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 25:
                    // The thirteenth local gate. The next step presses Start 70 calls later
                    // without checking whether the race has ended.
                    currentActivity = "cleared Gate 13... - Finish";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                #endregion
                #region end pre-race menu and exit race
                case 26:
                    currentActivity = "Race End Menu";
                    // Start here stands in for the give-up Start and A pair: stage 27 goes
                    // straight to the save inputs with no A confirmation.
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 27:
                    // Save inputs spaced 15, 15, 30 and 30 calls, then a poll with no timeout.
                    currentActivity = "Saving Ghost";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 28:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 29:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 30:
                    //OKAY    
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                // Advances only on savingGhostDone, then waits 30 calls before backing out.
                case 31:
                    if (menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingGhostDone)
                    {
                        Wait = 30;
                        TestCaseStage++;
                    }
                    break;
                case 32:
                    currentActivity = "exiting Race";

                    //OKAY
                    gamePad.BSingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;

                case 33:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //OKAY
                case 34:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 35:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 36:
                    currentActivity = "Test finished";
                    testFinished = true;
                    break;
                #endregion
            }
        }

        /// <summary>
        /// No-ghost race under a shortened time limit. It clears gates 1 to 10, waits 500 calls
        /// after each of gates 8, 9 and 10, and never presses Start to give up. The save inputs
        /// follow directly, so the end-race ghost menu must already be showing when stage 23 runs.
        /// </summary>
        public void SinglePlayerRace_noGhost_OutOfTime_saveGhost_IslandHopper()
        {
            // Assigned at the top of every step call, before the stage switch. It takes effect
            // from stage 0, and any other write to maxTime is overwritten the next time a step
            // runs.
            race.countdown.maxTime = 6500;
            switch (TestCaseStage)
            {
                #region Preparation
                case 0:
                    currentActivity = "starting race";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 1:
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                //ReqStartRace - select GeneralModeRace - "Down"
                case 2:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //Race - select SingleRaceMoon (instead of MultiRaceMoon)
                case 3:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //PREPART
                case 4:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 5:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 6:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 7:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 8:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 9:
                    currentActivity = "waiting for race to start";
                    if (race.countdown.signalStart)
                    {
                        TestCaseStage++;
                    }
                    break;
                #endregion
                #region RACE
                case 10:
                    currentActivity = "racing...";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 11:
                    currentActivity = "cleared Gate 1...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 12:
                    currentActivity = "cleared Gate 2...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 13:
                    currentActivity = "crashing...";
                    triggerLocalCrash = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 14:
                    currentActivity = "reset...";
                    gamePad.ASingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 15:
                    currentActivity = "cleared Gate 3...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 16:
                    currentActivity = "cleared Gate 4...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 17:
                    currentActivity = "cleared Gate 5...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 18:
                    currentActivity = "cleared Gate 6...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 19:
                    currentActivity = "cleared Gate 7...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 20:
                    currentActivity = "cleared Gate 8...";
                    triggerLocalGate = true;
                    // From gate 8 on, each gate is followed by 500 calls instead of 70. That is
                    // three gaps, so 1500 calls pass between gate 8 and the first save Down.
                    Wait = 500;
                    TestCaseStage++;
                    break;
                case 21:
                    currentActivity = "cleared Gate 9...";
                    triggerLocalGate = true;
                    Wait = 500;
                    TestCaseStage++;
                    break;
                case 22:
                    currentActivity = "cleared Gate 10...";
                    triggerLocalGate = true;
                    Wait = 500;
                    TestCaseStage++;
                    break;
                #endregion
                #region end pre-race menu and exit race
                case 23:
                    // No Start or A comes before these Downs, unlike the give-up and finish
                    // scripts.
                    currentActivity = "Saving Ghost";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 24:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 25:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 26:
                    //OKAY    
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                // The same savingGhostDone poll as the other saving scripts, with no timeout.
                case 27:
                    if (menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingGhostDone)
                    {
                        Wait = 30;
                        TestCaseStage++;
                    }
                    break;
                case 28:
                    currentActivity = "exiting Race";

                    //OKAY
                    gamePad.BSingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;

                case 29:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //OKAY
                case 30:
                    // The pause is set with the second Up, so the A of stage 31 needs both an A
                    // press and the 15-call Wait.
                    pause = true;

                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 31:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 32:
                    currentActivity = "Test finished";
                    testFinished = true;
                    break;
                #endregion
            }
        }

        /// <summary>
        /// Loads a ghost and finishes all 13 gates along the crash path, with 50 calls after gate 2
        /// instead of 70. Start at stage 26 also pauses and jumps to 35, so the save inputs of
        /// stages 27 to 34 are not sent and a single A at 35 exits.
        /// </summary>
        public void SinglePlayerRace_Ghost_WinAfterGhostDissappears_NOsaveGhost_IslandHopper()
        {
            switch (TestCaseStage)
            {
                #region Preparation
                case 0:
                    currentActivity = "starting race";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 1:
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                //ReqStartRace - select GeneralModeRace - "Down"
                case 2:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //Race - select SingleRaceMoon (instead of MultiRaceMoon)
                case 3:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //PREPART
                case 4:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 5:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 6:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 7:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 100;
                    break;
                case 100:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 101;
                    break;

                //OKAY
                case 101:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 102;
                    break;
                //waiting for ghost to load
                case 102:
                    currentActivity = "waiting for ghost to load";
                    if (menu.pageContainer.UIPageRacingMenuGhost.loadingGhostDone)
                    {
                        TestCaseStage = 103;
                    }
                    break;

                //dynamic menu page switching in action... starting race w/ ghost

                //ReqStartRace - select GeneralModeRace - "Down"
                case 103:
                    currentActivity = "starting race";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 8;
                    break;          

                //OKAY
                case 8:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 9:
                    currentActivity = "waiting for race to start";
                    if (race.countdown.signalStart)
                    {
                        TestCaseStage++;
                    }
                    break;
                #endregion
                #region RACE
                case 10:
                    currentActivity = "racing...";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 11:
                    currentActivity = "cleared Gate 1...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 12:
                    currentActivity = "cleared Gate 2...";
                    triggerLocalGate = true;
                    // 50 calls here, compared with 70 in the no-ghost finish script. All other
                    // gaps in this race match that script.
                    Wait = 50;
                    TestCaseStage++;
                    break;
                case 13:
                    currentActivity = "crashing...";
                    triggerLocalCrash = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 14:
                    currentActivity = "reset...";
                    gamePad.ASingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 15:
                    currentActivity = "cleared Gate 3...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 16:
                    currentActivity = "cleared Gate 4...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 17:
                    currentActivity = "cleared Gate 5...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 18:
                    currentActivity = "cleared Gate 6...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 19:
                    currentActivity = "cleared Gate 7...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 20:
                    currentActivity = "cleared Gate 8...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 21:
                    currentActivity = "cleared Gate 9...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 22:
                    currentActivity = "cleared Gate 10...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 23:
                    currentActivity = "cleared Gate 11...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 24:
                    currentActivity = "cleared Gate 12...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 25:
                    currentActivity = "cleared Gate 13... - Finish";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                #endregion
                #region end pre-race menu and exit race
                case 26:
                    currentActivity = "Race End Menu";
                    gamePad.StartSingle = true;
                    // Start and pause in one step. Stage 35's A runs after the 60-call Wait and an
                    // A press.
                    pause = true;
                    Wait = 60;
                    // The jump to 35 skips stages 27 to 34. After the release, stage 35 presses A
                    // and stage 36 finishes.
                    TestCaseStage = 35;
                    break;
                case 27:
                    currentActivity = "Saving Ghost";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 28:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 29:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 30:
                    //OKAY    
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 31:
                    if (menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingGhostDone)
                    {
                        Wait = 30;
                        TestCaseStage++;
                    }
                    break;
                case 32:
                    currentActivity = "exiting Race";

                    //OKAY
                    gamePad.BSingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;

                case 33:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //OKAY
                case 34:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 35:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 36:
                    currentActivity = "Test finished";
                    testFinished = true;
                    break;
                #endregion
            }
        }

        /// <summary>
        /// Skips the crash: stage 12 jumps to 15 after a 50-call delay. Gates 3 to 11 then come 40
        /// calls apart and gates 12 and 13 come 70 apart, before the same Start and save sequence
        /// as the finish script. Update runs this method for two cases in batch 0, 7 and 13.
        /// </summary>
        public void SinglePlayerRace_Ghost_WinBeforeGhostDissappears_saveGhost_IslandHopper()
        {
            switch (TestCaseStage)
            {
                #region Preparation
                case 0:
                    currentActivity = "starting race";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 1:
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                //ReqStartRace - select GeneralModeRace - "Down"
                case 2:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //Race - select SingleRaceMoon (instead of MultiRaceMoon)
                case 3:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //PREPART
                case 4:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 5:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 6:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 7:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 100;
                    break;
                case 100:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 101;
                    break;

                //OKAY
                case 101:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 102;
                    break;
                //waiting for ghost to load
                case 102:
                    currentActivity = "waiting for ghost to load";
                    if (menu.pageContainer.UIPageRacingMenuGhost.loadingGhostDone)
                    {
                        TestCaseStage = 103;
                    }
                    break;

                //dynamic menu page switching in action... starting race w/ ghost

                //ReqStartRace - select GeneralModeRace - "Down"
                case 103:
                    currentActivity = "starting race";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 8;
                    break;          

                //OKAY
                case 8:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 9:
                    currentActivity = "waiting for race to start";
                    if (race.countdown.signalStart)
                    {
                        TestCaseStage++;
                    }
                    break;
                #endregion
                #region RACE
                case 10:
                    currentActivity = "racing...";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 11:
                    currentActivity = "cleared Gate 1...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 12:
                    currentActivity = "cleared Gate 2...";
                    triggerLocalGate = true;
                    // With stage 10 at call t, gate 1 is at t+60, gate 2 at t+130, gate 3 at
                    // t+180, gate 12 at t+540 and gate 13 at t+610.
                    Wait = 50;
                    // The jump to 15 passes over stages 13 and 14, so no crash or reset happens in
                    // this script.
                    TestCaseStage = 15;
                    break;
                case 13:
                    currentActivity = "crashing...";
                    triggerLocalCrash = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 14:
                    currentActivity = "reset...";
                    gamePad.ASingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 15:
                    currentActivity = "cleared Gate 3...";
                    triggerLocalGate = true;
                    // Nine 40-call gaps cover gates 3 to 11, 360 calls in all.
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 16:
                    currentActivity = "cleared Gate 4...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 17:
                    currentActivity = "cleared Gate 5...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 18:
                    currentActivity = "cleared Gate 6...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 19:
                    currentActivity = "cleared Gate 7...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 20:
                    currentActivity = "cleared Gate 8...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 21:
                    currentActivity = "cleared Gate 9...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 22:
                    currentActivity = "cleared Gate 10...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 23:
                    currentActivity = "cleared Gate 11...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 24:
                    currentActivity = "cleared Gate 12...";
                    triggerLocalGate = true;
                    // The gap after gate 12 returns to 70 calls, as does the one after gate 13.
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 25:
                    currentActivity = "cleared Gate 13... - Finish";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                #endregion
                #region end pre-race menu and exit race
                case 26:
                    currentActivity = "Race End Menu";
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 27:
                    currentActivity = "Saving Ghost";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 28:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 29:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 30:
                    //OKAY    
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 31:
                    if (menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingGhostDone)
                    {
                        Wait = 30;
                        TestCaseStage++;
                    }
                    break;
                case 32:
                    currentActivity = "exiting Race";

                    //OKAY
                    gamePad.BSingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;

                case 33:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //OKAY
                case 34:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 35:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 36:
                    currentActivity = "Test finished";
                    testFinished = true;
                    break;
                #endregion
            }
        }

        /// <summary>
        /// The fastest scripted run. Gates 1 to 12 are each followed by 40 calls, stage 12 jumps to
        /// 15 past the crash, and gate 13 is followed by 70, then the same Start and save sequence
        /// as the finish script.
        /// </summary>
        public void SinglePlayerRace_Ghost_WinBeforeGhostFinishes_saveGhost_IslandHopper()
        {
            switch (TestCaseStage)
            {
                #region Preparation
                case 0:
                    currentActivity = "starting race";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 1:
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                //ReqStartRace - select GeneralModeRace - "Down"
                case 2:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //Race - select SingleRaceMoon (instead of MultiRaceMoon)
                case 3:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //PREPART
                case 4:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 5:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 6:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 7:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 100;
                    break;
                case 100:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 101;
                    break;

                //OKAY
                case 101:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 102;
                    break;
                //waiting for ghost to load
                case 102:
                    currentActivity = "waiting for ghost to load";
                    if (menu.pageContainer.UIPageRacingMenuGhost.loadingGhostDone)
                    {
                        TestCaseStage = 103;
                    }
                    break;

                //dynamic menu page switching in action... starting race w/ ghost

                //ReqStartRace - select GeneralModeRace - "Down"
                case 103:
                    currentActivity = "starting race";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 8;
                    break;          

                //OKAY
                case 8:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 9:
                    currentActivity = "waiting for race to start";
                    if (race.countdown.signalStart)
                    {
                        TestCaseStage++;
                    }
                    break;
                #endregion
                #region RACE
                case 10:
                    currentActivity = "racing...";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 11:
                    currentActivity = "cleared Gate 1...";
                    triggerLocalGate = true;
                    // With stage 10 at call t, gate k comes at t+60+40×(k−1), so gate 13 is at
                    // t+540, 70 calls sooner than in WinBeforeGhostDissappears.
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 12:
                    currentActivity = "cleared Gate 2...";
                    triggerLocalGate = true;
                    Wait = 40;
                    // The jump to 15 skips the crash and reset stages, as in the other no-crash
                    // scripts.
                    TestCaseStage = 15;
                    break;
                case 13:
                    currentActivity = "crashing...";
                    triggerLocalCrash = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 14:
                    currentActivity = "reset...";
                    gamePad.ASingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 15:
                    currentActivity = "cleared Gate 3...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 16:
                    currentActivity = "cleared Gate 4...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 17:
                    currentActivity = "cleared Gate 5...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 18:
                    currentActivity = "cleared Gate 6...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 19:
                    currentActivity = "cleared Gate 7...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 20:
                    currentActivity = "cleared Gate 8...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 21:
                    currentActivity = "cleared Gate 9...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 22:
                    currentActivity = "cleared Gate 10...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 23:
                    currentActivity = "cleared Gate 11...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 24:
                    currentActivity = "cleared Gate 12...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 25:
                    currentActivity = "cleared Gate 13... - Finish";
                    triggerLocalGate = true;
                    // Start at stage 26 comes 70 calls after gate 13. No pause is set before the
                    // save inputs.
                    Wait = 70;
                    TestCaseStage++;
                    break;
                #endregion
                #region end pre-race menu and exit race
                case 26:
                    currentActivity = "Race End Menu";
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 27:
                    currentActivity = "Saving Ghost";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 28:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 29:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 30:
                    //OKAY    
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 31:
                    if (menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingGhostDone)
                    {
                        Wait = 30;
                        TestCaseStage++;
                    }
                    break;
                case 32:
                    currentActivity = "exiting Race";

                    //OKAY
                    gamePad.BSingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;

                case 33:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //OKAY
                case 34:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 35:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 36:
                    currentActivity = "Test finished";
                    testFinished = true;
                    break;
                #endregion
            }
        }

        /// <summary>
        /// Same gate timing as WinBeforeGhostFinishes, except that gate 12 is followed by 70 calls
        /// instead of 40. The Start at stage 26 pauses and jumps to 35, so no save inputs are sent.
        /// </summary>
        public void SinglePlayerRace_Ghost_LooseAfterGhostFinishes_MenuBeforeDissappear_NOsaveGhost_IslandHopper()
        {
            switch (TestCaseStage)
            {
                #region Preparation
                case 0:
                    currentActivity = "starting race";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 1:
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                //ReqStartRace - select GeneralModeRace - "Down"
                case 2:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //Race - select SingleRaceMoon (instead of MultiRaceMoon)
                case 3:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //PREPART
                case 4:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 5:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 6:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 7:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 100;
                    break;
                case 100:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 101;
                    break;

                //OKAY
                case 101:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 102;
                    break;
                //waiting for ghost to load
                case 102:
                    currentActivity = "waiting for ghost to load";
                    if (menu.pageContainer.UIPageRacingMenuGhost.loadingGhostDone)
                    {
                        TestCaseStage = 103;
                    }
                    break;

                //dynamic menu page switching in action... starting race w/ ghost

                //ReqStartRace - select GeneralModeRace - "Down"
                case 103:
                    currentActivity = "starting race";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 8;
                    break;          

                //OKAY
                case 8:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 9:
                    currentActivity = "waiting for race to start";
                    if (race.countdown.signalStart)
                    {
                        TestCaseStage++;
                    }
                    break;
                #endregion
                #region RACE
                case 10:
                    currentActivity = "racing...";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 11:
                    currentActivity = "cleared Gate 1...";
                    triggerLocalGate = true;
                    // 40 calls here and after gate 2, then the jump past the crash.
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 12:
                    currentActivity = "cleared Gate 2...";
                    triggerLocalGate = true;
                    Wait = 40;
                    // Stages 13 and 14 never run in this script.
                    TestCaseStage = 15;
                    break;
                case 13:
                    currentActivity = "crashing...";
                    triggerLocalCrash = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 14:
                    currentActivity = "reset...";
                    gamePad.ASingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 15:
                    currentActivity = "cleared Gate 3...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 16:
                    currentActivity = "cleared Gate 4...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 17:
                    currentActivity = "cleared Gate 5...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 18:
                    currentActivity = "cleared Gate 6...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 19:
                    currentActivity = "cleared Gate 7...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 20:
                    currentActivity = "cleared Gate 8...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 21:
                    currentActivity = "cleared Gate 9...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 22:
                    currentActivity = "cleared Gate 10...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 23:
                    currentActivity = "cleared Gate 11...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 24:
                    currentActivity = "cleared Gate 12...";
                    triggerLocalGate = true;
                    // The only gap that differs from WinBeforeGhostFinishes: 70 calls instead of
                    // 40.
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 25:
                    currentActivity = "cleared Gate 13... - Finish";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                #endregion
                #region end pre-race menu and exit race
                case 26:
                    currentActivity = "Race End Menu";
                    gamePad.StartSingle = true;
                    Wait = 60;
                    // Pause set with Start, so stage 35's A waits for an A press as well as the 60
                    // calls.
                    pause = true;
                    // The jump to 35 skips stages 27 to 34, as in WinAfterGhostDissappears.
                    TestCaseStage = 35;
                    break;
                case 27:
                    currentActivity = "Saving Ghost";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 28:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 29:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 30:
                    //OKAY    
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 31:
                    if (menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingGhostDone)
                    {
                        Wait = 30;
                        TestCaseStage++;
                    }
                    break;
                case 32:
                    currentActivity = "exiting Race";

                    //OKAY
                    gamePad.BSingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;

                case 33:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //OKAY
                case 34:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 35:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 36:
                    currentActivity = "Test finished";
                    testFinished = true;
                    break;
                #endregion
            }
        }

        /// <summary>
        /// Gates 1 to 7 come 40 calls apart with the crash skipped, and gates 8 to 13 come 70
        /// apart. Then comes the same paused Start and jump to 35 as the MenuBeforeDissappear
        /// script.
        /// </summary>
        public void SinglePlayerRace_Ghost_LooseAfterGhostFinishes_MenuAfterDissappear_NOsaveGhost_IslandHopper()
        {
            switch (TestCaseStage)
            {
                #region Preparation
                case 0:
                    currentActivity = "starting race";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 1:
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                //ReqStartRace - select GeneralModeRace - "Down"
                case 2:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //Race - select SingleRaceMoon (instead of MultiRaceMoon)
                case 3:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //PREPART
                case 4:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 5:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 6:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 7:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 100;
                    break;
                case 100:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 101;
                    break;

                //OKAY
                case 101:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 102;
                    break;
                //waiting for ghost to load
                case 102:
                    currentActivity = "waiting for ghost to load";
                    if (menu.pageContainer.UIPageRacingMenuGhost.loadingGhostDone)
                    {
                        TestCaseStage = 103;
                    }
                    break;

                //dynamic menu page switching in action... starting race w/ ghost

                //ReqStartRace - select GeneralModeRace - "Down"
                case 103:
                    currentActivity = "starting race";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 8;
                    break;          

                //OKAY
                case 8:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 9:
                    currentActivity = "waiting for race to start";
                    if (race.countdown.signalStart)
                    {
                        TestCaseStage++;
                    }
                    break;
                #endregion
                #region RACE
                case 10:
                    currentActivity = "racing...";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 11:
                    currentActivity = "cleared Gate 1...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 12:
                    currentActivity = "cleared Gate 2...";
                    triggerLocalGate = true;
                    Wait = 40;
                    // The jump to 15 skips the crash and reset stages.
                    TestCaseStage = 15;
                    break;
                case 13:
                    currentActivity = "crashing...";
                    triggerLocalCrash = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 14:
                    currentActivity = "reset...";
                    gamePad.ASingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 15:
                    currentActivity = "cleared Gate 3...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 16:
                    currentActivity = "cleared Gate 4...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 17:
                    currentActivity = "cleared Gate 5...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 18:
                    currentActivity = "cleared Gate 6...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 19:
                    currentActivity = "cleared Gate 7...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 20:
                    currentActivity = "cleared Gate 8...";
                    triggerLocalGate = true;
                    // From gate 8 the gaps grow to 70 calls. The six gates 8 to 13 take 420 calls,
                    // against 240 at 40 calls each.
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 21:
                    currentActivity = "cleared Gate 9...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 22:
                    currentActivity = "cleared Gate 10...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 23:
                    currentActivity = "cleared Gate 11...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 24:
                    currentActivity = "cleared Gate 12...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 25:
                    currentActivity = "cleared Gate 13... - Finish";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                #endregion
                #region end pre-race menu and exit race
                case 26:
                    currentActivity = "Race End Menu";
                    gamePad.StartSingle = true;
                    Wait = 60;
                    pause = true;
                    // Stages 27 to 34 are skipped, so no save or menu-exit inputs are sent.
                    TestCaseStage = 35;
                    break;
                case 27:
                    currentActivity = "Saving Ghost";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 28:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 29:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 30:
                    //OKAY    
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 31:
                    if (menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingGhostDone)
                    {
                        Wait = 30;
                        TestCaseStage++;
                    }
                    break;
                case 32:
                    currentActivity = "exiting Race";

                    //OKAY
                    gamePad.BSingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;

                case 33:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //OKAY
                case 34:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 35:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 36:
                    currentActivity = "Test finished";
                    testFinished = true;
                    break;
                #endregion
            }
        }

        /// <summary>
        /// Loads a ghost under a 3000 maxTime and follows the full crash path with 40-call gate
        /// gaps up to gate 9. Then it waits 450 calls and pauses before the save inputs. As in the
        /// no-ghost time-limit script, no Start or A comes before those inputs.
        /// </summary>
        public void SinglePlayerRace_Ghost_RunOutOfTime_AfterGhostDissappear_saveGhost_IslandHopper()
        {
            // Re-applied on every step call, before the stage switch, as in the other time-limit
            // scripts.
            race.countdown.maxTime = 3000;
            switch (TestCaseStage)
            {
                #region Preparation
                case 0:
                    currentActivity = "starting race";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 1:
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                //ReqStartRace - select GeneralModeRace - "Down"
                case 2:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //Race - select SingleRaceMoon (instead of MultiRaceMoon)
                case 3:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //PREPART
                case 4:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 5:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 6:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 7:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 100;
                    break;
                case 100:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 101;
                    break;

                //OKAY
                case 101:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 102;
                    break;
                //waiting for ghost to load
                case 102:
                    currentActivity = "waiting for ghost to load";
                    if (menu.pageContainer.UIPageRacingMenuGhost.loadingGhostDone)
                    {
                        TestCaseStage = 103;
                    }
                    break;

                //dynamic menu page switching in action... starting race w/ ghost

                //ReqStartRace - select GeneralModeRace - "Down"
                case 103:
                    currentActivity = "starting race";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 8;
                    break;          

                //OKAY
                case 8:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 9:
                    currentActivity = "waiting for race to start";
                    if (race.countdown.signalStart)
                    {
                        TestCaseStage++;
                    }
                    break;
                #endregion
                #region RACE
                case 10:
                    currentActivity = "racing...";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 11:
                    currentActivity = "cleared Gate 1...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 12:
                    currentActivity = "cleared Gate 2...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 13:
                    currentActivity = "crashing...";
                    triggerLocalCrash = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 14:
                    currentActivity = "reset...";
                    gamePad.ASingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 15:
                    currentActivity = "cleared Gate 3...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 16:
                    currentActivity = "cleared Gate 4...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 17:
                    currentActivity = "cleared Gate 5...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 18:
                    currentActivity = "cleared Gate 6...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 19:
                    currentActivity = "cleared Gate 7...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 20:
                    currentActivity = "cleared Gate 8...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 21:
                    currentActivity = "cleared Gate 9...";

                    //later cancel race, cause out of time
                    triggerLocalGate = true;
                    // 450 calls after gate 9 before the pause step. No later gate trigger is sent
                    // in this script.
                    Wait = 450;
                    TestCaseStage++;
                    break;
                case 22:
                    // Pauses with no Wait, so stage 23 runs on the call that consumes the A press.
                    pause = true;
                    TestCaseStage++;
                    break;
                #endregion
                #region end pre-race menu and exit race
                case 23:
                    currentActivity = "Saving Ghost";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 24:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 25:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 26:
                    //OKAY    
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                // Advances only on savingGhostDone, with no timeout.
                case 27:
                    if (menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingGhostDone)
                    {
                        Wait = 30;
                        TestCaseStage++;
                    }
                    break;
                case 28:
                    currentActivity = "exiting Race";

                    //OKAY
                    gamePad.BSingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;

                case 29:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //OKAY
                case 30:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage = 31;
                    break;
                case 31:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++ ;
                    break;
                case 32:
                    currentActivity = "Test finished";
                    testFinished = true;
                    break;
                #endregion
            }
        }

        /// <summary>
        /// Stage for stage the same inputs, delays and 3000 maxTime as
        /// SinglePlayerRace_Ghost_RunOutOfTime_AfterGhostDissappear_saveGhost_IslandHopper. Only
        /// the status texts and comments differ.
        /// </summary>
        public void SinglePlayerRace_Ghost_RunOutOfTime_WithGhost_saveGhost_IslandHopper()
        {
            // Set before the stage switch on every step call, so it is already in force when the
            // race starts at stage 9.
            race.countdown.maxTime = 3000;
            switch (TestCaseStage)
            {
                #region Preparation
                case 0:
                    currentActivity = "starting race";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 1:
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                //ReqStartRace - select GeneralModeRace - "Down"
                case 2:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //Race - select SingleRaceMoon (instead of MultiRaceMoon)
                case 3:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //PREPART
                case 4:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 5:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 6:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 7:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 100;
                    break;
                case 100:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 101;
                    break;

                //OKAY
                case 101:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 102;
                    break;
                //waiting for ghost to load
                case 102:
                    currentActivity = "waiting for ghost to load";
                    if (menu.pageContainer.UIPageRacingMenuGhost.loadingGhostDone)
                    {
                        TestCaseStage = 103;
                    }
                    break;

                //dynamic menu page switching in action... starting race w/ ghost

                //ReqStartRace - select GeneralModeRace - "Down"
                case 103:
                    currentActivity = "starting race";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 8;
                    break;          

                //OKAY
                case 8:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 9:
                    currentActivity = "waiting for race to start";
                    if (race.countdown.signalStart)
                    {
                        TestCaseStage++;
                    }
                    break;
                #endregion
                #region RACE
                case 10:
                    currentActivity = "racing...";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 11:
                    currentActivity = "cleared Gate 1...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 12:
                    currentActivity = "cleared Gate 2...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 13:
                    currentActivity = "crashing...";
                    triggerLocalCrash = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 14:
                    currentActivity = "reset...";
                    gamePad.ASingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 15:
                    currentActivity = "cleared Gate 3...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 16:
                    currentActivity = "cleared Gate 4...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 17:
                    currentActivity = "cleared Gate 5...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 18:
                    currentActivity = "cleared Gate 6...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 19:
                    currentActivity = "cleared Gate 7...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 20:
                    currentActivity = "cleared Gate 8...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 21:
                    currentActivity = "cleared Gate 9...";

                    //later cancel race, cause out of time
                    triggerLocalGate = true;
                    Wait = 450;
                    TestCaseStage++;
                    break;
                //CANCEL RACE because out of time!
                case 22:
                    // Pause with no Wait. The first save Down runs on the call on which A ends it.
                    pause = true;
                    TestCaseStage++;
                    break;
                #endregion
                #region end pre-race menu and exit race
                case 23:
                    currentActivity = "Saving Ghost";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 24:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 25:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 26:
                    //OKAY    
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 27:
                    if (menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingGhostDone)
                    {
                        Wait = 30;
                        TestCaseStage++;
                    }
                    break;
                case 28:
                    currentActivity = "exiting Race";

                    //OKAY
                    gamePad.BSingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;

                case 29:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //OKAY
                case 30:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 31:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++ ;
                    break;
                case 32:
                    currentActivity = "Test finished";
                    testFinished = true;
                    break;
                #endregion
            }
        }

        /// <summary>
        /// A third script with the same inputs, delays and 3000 maxTime as the other two
        /// RunOutOfTime scripts.
        /// </summary>
        public void SinglePlayerRace_Ghost_RunOutOfTime_AfterGhostWins_saveGhost_IslandHopper()
        {
            // Overwrites maxTime on every step call, as in the other time-limit scripts.
            race.countdown.maxTime = 3000;
            switch (TestCaseStage)
            {
                #region Preparation
                case 0:
                    currentActivity = "starting race";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                
                case 1:
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                //ReqStartRace - select GeneralModeRace - "Down"
                case 2:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //Race - select SingleRaceMoon (instead of MultiRaceMoon)
                case 3:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //PREPART
                case 4:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 5:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 6:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 7:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 100;
                    break;
                case 100:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 101;
                    break;

                //OKAY
                case 101:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 102;
                    break;
                //waiting for ghost to load
                case 102:
                    currentActivity = "waiting for ghost to load";
                    if (menu.pageContainer.UIPageRacingMenuGhost.loadingGhostDone)
                    {
                        TestCaseStage = 103;
                    }
                    break;

                //dynamic menu page switching in action... starting race w/ ghost

                //ReqStartRace - select GeneralModeRace - "Down"
                case 103:
                    currentActivity = "starting race";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 8;
                    break;          

                //OKAY
                case 8:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 9:
                    currentActivity = "waiting for race to start";
                    if (race.countdown.signalStart)
                    {
                        TestCaseStage++;
                    }
                    break;
                #endregion
                #region RACE
                case 10:
                    currentActivity = "racing...";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 11:
                    currentActivity = "cleared Gate 1...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 12:
                    currentActivity = "cleared Gate 2...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 13:
                    currentActivity = "crashing...";
                    triggerLocalCrash = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 14:
                    currentActivity = "reset...";
                    gamePad.ASingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 15:
                    currentActivity = "cleared Gate 3...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 16:
                    currentActivity = "cleared Gate 4...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 17:
                    currentActivity = "cleared Gate 5...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 18:
                    currentActivity = "cleared Gate 6...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 19:
                    currentActivity = "cleared Gate 7...";
                    triggerLocalGate = true;
                    Wait = 40;
                    TestCaseStage++;
                    break;
                case 20:
                    currentActivity = "cleared Gate 8...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 21:
                    currentActivity = "cleared Gate 9...";

                    //later cancel race, cause out of time
                    triggerLocalGate = true;
                    Wait = 450;
                    TestCaseStage++;
                    break;
                //CANCEL RACE because out of time!
                case 22:
                    // The same pause as the other time-limit scripts, with no Wait pending.
                    pause = true;
                    TestCaseStage++;
                    break;
                #endregion
                #region end pre-race menu and exit race
                case 23:
                    currentActivity = "Saving Ghost";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 24:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 25:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 26:
                    //OKAY    
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 27:
                    if (menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingGhostDone)
                    {
                        Wait = 30;
                        TestCaseStage++;
                    }
                    break;
                case 28:
                    currentActivity = "exiting Race";

                    //OKAY
                    gamePad.BSingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;

                case 29:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //OKAY
                case 30:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 31:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++ ;
                    break;
                case 32:
                    currentActivity = "Test finished";
                    testFinished = true;
                    break;
                #endregion
            }
        }

        /// <summary>
        /// Loads a ghost and runs all 13 gates along the crash path at 70-call gaps, with 90 calls
        /// after gate 2, followed by the Start and save sequence of the finish script.
        /// </summary>
        public void SinglePlayerRace_Ghost_Loose_saveGhost_IslandHopper()
        {
            switch (TestCaseStage)
            {
                #region Preparation
                case 0:
                    currentActivity = "starting race";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                
                case 1:
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                //ReqStartRace - select GeneralModeRace - "Down"
                case 2:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //Race - select SingleRaceMoon (instead of MultiRaceMoon)
                case 3:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //PREPART
                case 4:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 5:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 6:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 7:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 100;
                    break;
                case 100:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 101;
                    break;

                //OKAY
                case 101:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage = 102;
                    break;
                //waiting for ghost to load
                case 102:
                    currentActivity = "waiting for ghost to load";
                    if (menu.pageContainer.UIPageRacingMenuGhost.loadingGhostDone)
                    {
                        TestCaseStage = 103;
                    }
                    break;

                //dynamic menu page switching in action... starting race w/ ghost

                //ReqStartRace - select GeneralModeRace - "Down"
                case 103:
                    currentActivity = "starting race";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage = 8;
                    break;          

                //OKAY
                case 8:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 9:
                    currentActivity = "waiting for race to start";
                    if (race.countdown.signalStart)
                    {
                        TestCaseStage++;
                    }
                    break;
                #endregion
                #region RACE
                case 10:
                    currentActivity = "racing...";
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 11:
                    currentActivity = "cleared Gate 1...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 12:
                    currentActivity = "cleared Gate 2...";
                    triggerLocalGate = true;
                    // 90 calls here, the only gap in this race that is not 60 or 70.
                    Wait = 90;
                    TestCaseStage++;
                    break;
                case 13:
                    currentActivity = "crashing...";
                    triggerLocalCrash = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 14:
                    currentActivity = "reset...";
                    gamePad.ASingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 15:
                    currentActivity = "cleared Gate 3...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 16:
                    currentActivity = "cleared Gate 4...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 17:
                    currentActivity = "cleared Gate 5...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 18:
                    currentActivity = "cleared Gate 6...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 19:
                    currentActivity = "cleared Gate 7...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 20:
                    currentActivity = "cleared Gate 8...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 21:
                    currentActivity = "cleared Gate 9...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 22:
                    currentActivity = "cleared Gate 10...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 23:
                    currentActivity = "cleared Gate 11...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 24:
                    currentActivity = "cleared Gate 12...";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                case 25:
                    // Gate 13 is raised 900 calls after stage 10: 60, then 70, then 90 and two
                    // 60-call gaps for the crash and reset, then ten gaps of 70.
                    currentActivity = "cleared Gate 13... - Finish";
                    triggerLocalGate = true;
                    Wait = 70;
                    TestCaseStage++;
                    break;
                #endregion
                #region end pre-race menu and exit race
                case 26:
                    currentActivity = "Race End Menu";
                    // Start without a pause, so the save Downs of stage 27 follow 60 calls later.
                    gamePad.StartSingle = true;
                    Wait = 60;
                    TestCaseStage++;
                    break;
                case 27:
                    currentActivity = "Saving Ghost";
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 28:
                    gamePad.downSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 29:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 30:
                    //OKAY    
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 31:
                    if (menu.pageContainer.UIPageRacingMenuEndRaceGhostOptions.savingGhostDone)
                    {
                        Wait = 30;
                        TestCaseStage++;
                    }
                    break;
                case 32:
                    currentActivity = "exiting Race";

                    //OKAY
                    gamePad.BSingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;

                case 33:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                //OKAY
                case 34:
                    gamePad.upSingle = true;
                    Wait = 15;
                    TestCaseStage++;
                    break;
                case 35:
                    gamePad.ASingle = true;
                    Wait = 30;
                    TestCaseStage++;
                    break;
                case 36:
                    currentActivity = "Test finished";
                    testFinished = true;
                    break;
                #endregion
            }
        }
        #endregion

    }
}
