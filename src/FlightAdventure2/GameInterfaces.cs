/*
 * Declares the delegates, enums and field-only structs that many parts of the game pass between
 * each other. No type here has methods or logic. Every rule about the values lives in the code
 * that fills and reads these types. Because the structs are value types, assigning one copies its
 * fields. Array fields, such as the damage lists in ReplayRecoverData, are the exception: both
 * copies still share the same arrays.
 */
using System;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;

namespace FlightAdventure2
{
    /// <summary>
    /// Callback shape that takes a Task and an Exception and returns nothing. What a null error
    /// means is settled by the code that raises and handles it.
    /// </summary>
    public delegate void TaskComplete(Task task, Exception error);

    /// <summary>
    /// Parameterless work item with no result, for code that only needs something to call.
    /// </summary>
    public delegate void TaskFunction();

    public enum GuideInterActionCommand
    {

        /// <summary>
        /// None is the zero value, so a default or never-assigned command means no pending action.
        /// </summary>
        None,
        TryLoadSettings,

    }

    /// <summary>
    /// A default ReplayInfo has speed 0 and every flag false.
    /// </summary>
    public struct ReplayInfo
    {
        public float speed;
        public Boolean crashVisible;
        public Boolean crashPlaneVisible;
        
        public Boolean smoke1;
        public Boolean smoke2;
        public Boolean fire;
    }

    public struct ReplayFramePlanePartPositions
    {
        public Vector3 Position;
        public Quaternion Orientation;
        public Vector3 CoG;
        public UInt32 Control_Age;
    }

    public struct ReplayFramePlaneParts
    {
        public UInt32 parts;
        public UInt32 partPositionIndex_Control;
    }

    /// <summary>
    /// Apart from the pose, each state group is a single UInt32, so whatever encoding is stored in
    /// one of these fields must fit in 32 bits.
    /// </summary>
    public struct ReplayFrame
    {
        public Vector3 Position;
        public Quaternion Orientation;
        public UInt32 Instruments;
        public UInt32 ArtHorizon;
        public UInt32 ControlSurfaces;
        public UInt32 Gear;
        public UInt32 SpeedGroundContact;
        public UInt32 RaceInfo;
        public UInt32 smokeDeltas;
        public UInt32 Flags;
        public UInt32 PlanePartsIndex;
    }

    public struct ReplayRecoverData
    {
        public Boolean crash;
        public Boolean crashActive;
        public Boolean impactActive;

        public TimeSpan crashTime;
        public Vector3 crashPosition;

        public float powerSetting;

        public float flapsSetting;
        public float trimSetting;
        public float gearSetting;

        public int replayLightBase;
        public int replayLightNumber;

        public Boolean smoke;

        /// <summary>
        /// These arrays are references. Copying a ReplayRecoverData copies only the reference, so
        /// both copies see the same entries. In a default value both arrays are null and must be
        /// created before indexing.
        /// </summary>
        public Boolean[] damageInfo;
        public Boolean[] damageInfoOpponent;
    }

    public enum CrashType
    {
        Dirt,
        Water
    }

    /// <summary>
    /// FlagsAttribute makes ToString print combined values as names, for example 3 prints as
    /// "FuselageMotor, FuselageCockpit".
    /// </summary>
    [FlagsAttribute]
    public enum EStructureElements
    {
        /// <summary>
        /// empty is zero and holds no bits, so (x &amp; empty) != 0 is never true. Test for no
        /// parts with equality instead.
        /// </summary>
        empty = 0,
        /// <summary>
        /// Each following member is a distinct power of two, one bit per structural part. Parts
        /// combine with | and are tested with &amp;. For example, WingRightFlap | WingRightAileron
        /// is 256 + 512 = 768.
        /// </summary>
        FuselageMotor = 1,
        FuselageCockpit = 2,
        FuselageTailStart = 4,
        FuselageTailEnd = 8,
        WingRightFuselageSection = 16,
        WingRightFlapSection = 32,
        WingRightAileronSection = 64,
        WingRightTipSection = 128,
        WingRightFlap = 256,
        WingRightAileron = 512,
        WingLeftFuselageSection = 1024,
        WingLeftFlapSection = 2048,
        WingLeftAileronSection = 4096,
        WingLeftTipSection = 8192,
        WingLeftFlap = 16384,
        WingLeftAileron = 32768,
        RudderTipSection = 65536,
        RudderFuselageSection = 131072,
        Rudder = 262144,
        ElevatorRightFuselageSection = 524288,
        ElevatorRightTipSection = 1048576,
        ElevatorLeftFuselageSection = 2097152,
        ElevatorLeftTipSection = 4194304,
        /// <summary>
        /// Elevator is bit 23, the highest member, so any combination fits in the low 24 bits of a
        /// 32-bit value.
        /// </summary>
        Elevator = 8388608
    }

    public struct AircraftControlSettings
    {
        public float aileron;
        public float rudder;
        public float elevator;
        public float flaps;
        public float powerPercentage;

        public float trim;

        public float gear;
        public int brakeLeft;
        public int brakeRight;

        public Boolean smoke;
        public Boolean fire;
        public Boolean replayRequest;
        public Boolean resetRequest;
        public Boolean pause;
        public Boolean resetRequestAcc;
    }

    /// <summary>
    /// A default pose has zero vectors and a zero quaternion, not the identity rotation, so
    /// startOrientation needs an explicit value before use.
    /// </summary>
    public struct AircraftPose
    {
        public Vector3 startVelocity;
        public Vector3 startAngVelocity;
        public Vector3 startPosition;
        public Quaternion startOrientation;
        public Boolean groundContactRight;
        public UInt32 damage;

        public float vaDamage;
        public Boolean vaDamageHostStatus;
    }

    public enum FreeCamLookAtTarget
    {
        MyAircraft,
        OpponentAircraft,
        Center
    }

    public enum CameraMode
    {
        FollowAircraftDynamicCam,
        FollowAircraftDynamicCamStableHorizon,
        FollowAircraftStaticCam,
        FollowAircraftStaticCamStableHorizon,
        Free,
        InsideAircraft,
        /// <summary>
        /// End has value 6, one past the last named mode InsideAircraft.
        /// </summary>
        End
    }

    /// <summary>
    /// Members take the values 0 to 7 in declaration order, so inserting or reordering them changes
    /// any stored or compared numeric value.
    /// </summary>
    public enum SurfaceQuadStatus
    {
        notReady,
        ready,
        load,
        loadPending,
        loadingFinished,
        transfer1,
        transfer2,
        transfer3
    }

    public enum TreeQuadStatus
    {
        notReady,
        ready,
        loadingP0,
        loadingT0,
        loadingT1,
        loadingT2,
        loadingT3,
        fadeIn,
        requestDecoding
    }

    /// <summary>
    /// A default MultiplayerInfo has every request and ready flag false and all gates, times and
    /// misses at zero.
    /// </summary>
    public struct MultiplayerInfo
    {
        public Boolean RemoteRaceRequest;
        public Boolean RemoteRaceResponse;
        public Boolean RemoteRaceAccept;
        public Boolean RemoteRaceDecline;
        public Boolean SendingFirstTime;
        public Boolean SendingSecondTime;
        public Boolean FirstTimeReceived;
        public Boolean SecondTimeReceived;
        public Boolean HostReady;
        public Boolean ClientReady;
        public Boolean HostGivesUp;
        public Boolean ClientGivesUp;

        public Int32 currentHostGate;
        public Int32 currentClientGate;
        public Int32 hostTime;
        public float clientMisses;
        public float clientMissesLarge;
    }

    public enum networkState
    {
        /// <summary>
        /// inActive is the zero value, so an unassigned networkState reads as inactive.
        /// </summary>
        inActive,
        creatingSession,
        joiningSession,
        waitingforPlayers,
        checkingConnection,
        active
    }

    public enum Languages
    {
        German,
        English
    };

    public enum MenuScreen
    {
        Title,
        Main,
        Options,
        Controller,
        Airplane,
        Graphics,
        SetHeadPosition,
        SetVolumeFX,
        SetVolumeMusic,
        MultiplayerMain,
        MultiplayerCreateSession1,
        MultiplayerCreateSession2,
        MultiplayerJoinSession
    }

    public struct MenuResult
    {
        public Boolean resetFlight;
        public Boolean resetBothAircraft;
        public Boolean exitGame;
        public Boolean exitMenus;
        public Boolean EnterRacingMode;
        public Boolean ExitRacingMode;
        public Boolean StartRace;
        public Boolean StartReplay;
        public Boolean SaveGhost;
        public Boolean SetInstruments;
        public Boolean CreateMultiplayerSession;
        public Boolean JoinMultiplayerSession;
        public Boolean GoToMarketplace;
    }

    public enum GameStati
    {
        /// <summary>
        /// Initializing is 0, so a GameStati field that was never set reads as Initializing.
        /// </summary>
        Initializing,
        StartScreenActive,
        MenusActive,
        LoadingTerrain,
        LoadingReplay,
        SavingReplay,
        ReplayActive,
        SimulationRunning,
        RaceActive,
        InActive,
        WaitForStorageDeviceSelected,
        StorageDeviceSelected
    }

    public enum SimulationStati
    {
        Normal,
        Replay,
        Menu
    }

    public enum SalesScreenTriggerStatus
    {
        /// <summary>
        /// Off is the zero value and therefore the default state.
        /// </summary>
        Off,
        Armed,
        On
    }

    public enum InstrumentDisplay
    {
        Large,
        Medium,
        Small,
        None
    }

    public enum StickLayout
    {
        LeftFlyer,
        RightFlyer
    }

    public enum RaceStati
    {
        RaceCountdown,
        RaceActive
    }

    public enum PlaneStartPositions
    {
        rw15,
        rw33,
        hangar1,
        hangar2,
        dirt,
        hangar3,
        ElephantCup, // 6
        WestCoast // 7
    }

    public enum musicTitles
    {
        /// <summary>
        /// The explicit values make the two tracks 0 and 1 and put Off at 2, directly after them.
        /// </summary>
        Track1 = 0,
        Track2= 1,
        Off = 2
    }

    public enum ResetPhysicsOrigin
    {
        SimulationRunning,
        LoadContent,
        hResetFlightNoMultiplayer,
        hREsetBothAircraft,
        hREsetBothAircraftNotHost,
        hStartRaceNoMultiplayer,
        hStartRaceMultiplayer,
        checkFubarStatus,
        checkMultiplayerResetClientClient,
        checkMultiplayerResetClientHost,
        checkMultiplayerResetHostClient,
        checkMultiplayerResetHostHost,

        ApplySettingsToGame
    }
}
