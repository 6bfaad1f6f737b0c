/*
 * Runs a two-player XNA network session for the flight game. It creates, finds or joins a session,
 * learns the local and remote gamer from join events, and then exchanges one packet on every
 * second update call. Before play, TestNetworkSessionPart1 and Part2 swap handshake packets that
 * carry version, joiner and host-choice data, and their arrival gaps feed frame statistics. During
 * play, UpdateNetworkSession packs the local aircraft's controls, motion, damage and race data
 * into 32-bit words, and ReadIncomingPackets unpacks the peer's words into the Host* or Client*
 * control, pose and race fields. The low 3 bits of each packet's first word give its type, which
 * tells the reader which fields follow, and Host decides which of the two game layouts a side
 * writes and expects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using System.Threading;

namespace FlightAdventure2
{
    /// <summary>
    /// Most fields are public and are read or set by callers outside this class; the methods below
    /// move session state forward one step per call and leave the polling to the caller.
    /// </summary>
    public class Multiplayer
    {
        /// <summary>
        /// Values 0..6 travel in 3 bits of the control word, so at most 8 types can exist. The
        /// first two and the last are handshake packets; Game to GameRaceDamage are game packets.
        /// </summary>
        public enum NetworkPackageType
        {
            TestNetworkSessionPart1,
            CreateSession,
            /// <summary>
            /// Game packets share a common start; the Race variants append one racing word and the
            /// Damage variants add two damage words, and when both apply the damage words come
            /// before the racing word.
            /// </summary>
            Game,
            GameRace,
            GameDamage,
            GameRaceDamage,
            TestNetworkSessionPart2
        }

        /// <summary>
        /// Only picks the wording of the refusal message in JoinInvitedSession.
        /// </summary>
        public bool demoVersion = false;
        /// <summary>
        /// Session phase; IsBusy and IsActive read it, the create and join methods move it forward,
        /// and EndSession puts it back to inActive.
        /// </summary>
        private networkState state;
        public NetworkSession networkSession;
        private string localGamerTag;
        public bool invitationHandled = false;
        /// <summary>
        /// One writer and one reader are reused for every packet sent and received by all send and
        /// read paths.
        /// </summary>
        private PacketWriter packetWriter = new PacketWriter();
        private PacketReader packetReader = new PacketReader();
        /// <summary>
        /// Filled only by ReadIncomingTestPackets, with one sample for each packet that arrives
        /// during the handshake.
        /// </summary>
        public RollingAverage networkTimeToNextPackageAverage = new RollingAverage(20);
        public RollingAverage networkFramesBetweenPackageAverage = new RollingAverage(20);
        /// <summary>
        /// Both are set from GamerJoined events; no send path writes anything until thisGamer
        /// exists, and IsActive needs remoteGamer.
        /// </summary>
        public NetworkGamer thisGamer;
        public NetworkGamer remoteGamer;
        /// <summary>
        /// Drawn in the range 0 to 1 when a session is created or a normal join starts.
        /// </summary>
        public float randomBase = 0;
        public bool AddRandomBase = false;
        /// <summary>
        /// Copied from the frame-gap average before each handshake send; only the Part 2 packet
        /// writes it out.
        /// </summary>
        public float HostDeterminationValueToSend = 0;
        public float HostDeterminationValueReceived = 0;
        /// <summary>
        /// Chooses which game layout this side writes and which it expects to read, so the two
        /// peers must hold opposite values or each reader misreads the other's words.
        /// </summary>
        public bool Host = false;
        public bool FrameDelayTestFlagSend = false;
        public bool FrameDelayTestFlagReceive = true;
        public RollingAverage frameDelay = new RollingAverage(30);
        private int frameDelayCounter = 0;
        /// <summary>
        /// Peer data lands here: the host decodes into the Client pair and the client into the Host
        /// pair; the client also gets its own aircraft's motion from the host in
        /// ClientAircraftPose.
        /// </summary>
        public AircraftControlSettings HostAircraftControls = new AircraftControlSettings();
        public AircraftControlSettings ClientAircraftControls = new AircraftControlSettings();
        public AircraftPose HostAircraftPose = new AircraftPose();
        public AircraftPose ClientAircraftPose = new AircraftPose();
        /// <summary>
        /// Race, readiness and miss data decoded from the peer; the Reset methods clear chosen
        /// parts of it between races.
        /// </summary>
        public MultiplayerInfo multiplayerInfo = new MultiplayerInfo();
        private int framesBetweenPackets = 2;       // number of Frames between network packages
        /// <summary>
        /// Shared by both handshake methods and the game update, so the every-second-call send
        /// rhythm carries on across a change from one phase to the next.
        /// </summary>
        private int framesSinceLastSend;

        // session handling
        public bool inviteAccepted = false;

        public bool createSessionError = false;

        /// <summary>
        /// Progress flags for the asynchronous find and join; the methods below raise them, and
        /// ResetJoinSessionFlags is what clears all of them together.
        /// </summary>
        public bool joinSessionInProgress = false;
        public bool findSessionInProgress = false;
        public bool checkSessionInProgress = false;
        public bool joinInvitedSessionInProgress = false;

        public bool joinSessionError = false;
        public bool joinSessionCompleted = false;

        /// <summary>
        /// JoinInvitedSession refuses any invite unless this is true.
        /// </summary>
        public bool invitationAcceptPossible = false;
        /// <summary>
        /// readyToStart goes out in every handshake packet, and the peer's copy arrives in
        /// readyToStartReceived.
        /// </summary>
        public bool readyToStart = false;
        public bool readyToStartReceived = false;

        /// <summary>
        /// Sent only in CreateSession handshake packets; opponentVersion therefore stays 0 while
        /// the peer sends only Part 1 packets.
        /// </summary>
        public int myVersion = 2;
        public int opponentVersion = 0;

        public int versionCheckTimer = 0;
        /// <summary>
        /// Chooses the handshake format this side sends: true sends the Part 1 layout with
        /// bandwidth figures, false the CreateSession layout; ReadIncomingTestPackets sets it to
        /// match whichever layout the peer sent last.
        /// </summary>
        public bool compatibilityMode = false;

        public bool testPacketReceived = false;     // compatibility
        public int BytesPerSecondUpStream = 0;   // compatibility
        public int BytesPerSecondDownStream = 0; // compatibility
        public int Opponent_BytesPerSecondUpStream = 0;   // compatibility
        public int Opponent_BytesPerSecondDownStream = 0; // compatibility

        /// <summary>
        /// The joiner's role and its choice of which side hosts; the Opponent_ fields hold the
        /// peer's values from its CreateSession packets.
        /// </summary>
        public bool JoinerIsHost = false;
        public bool IAmTheJoiner = false;

        public bool JoinerDecisionFinal = false;

        public bool Opponent_JoinerIsHost = false;
        public bool Opponent_IAmTheJoiner = false;
        public bool Opponent_JoinerDecisionFinal = false;

        /// <summary>
        /// Raised by EndSession and never lowered by it, so the caller can notice the end after the
        /// fact.
        /// </summary>
        public bool sessionEnded = false;

        GuideInteraction guideObject;
        /// <summary>
        /// Handles of the pending BeginFind and BeginJoin calls, checked by the Update*Session
        /// methods for completion.
        /// </summary>
        IAsyncResult findResult;
        IAsyncResult joinResult;
        /// <summary>
        /// Stored by UpdateNetworkSession; JoinInvitedSession and UpdateCheckSession seed their
        /// Random from it, so it has to be set before either of them runs.
        /// </summary>
        public GameTime cachedGameTime;

        enum NetworkQuality
        {
            Typical,
            Poor,
            Perfect
        }

        /// <summary>
        /// Half the sender's round-trip time, refreshed for each remote packet read.
        /// </summary>
        TimeSpan networkLatency = TimeSpan.Zero;
        /// <summary>
        /// elapsedTime and networkFrameCounter grow on each call without a counted packet and
        /// restart when one arrives; maxElapsedTime keeps the last gap including the frame of
        /// arrival.
        /// </summary>
        TimeSpan elapsedTime = TimeSpan.Zero;
        TimeSpan maxElapsedTime = TimeSpan.Zero;
        int networkFrameCounter = 0;

        public string networkError;

        /// <summary>
        /// First session of the last successful search; UpdateCheckSession joins this one.
        /// </summary>
        AvailableNetworkSession availableSession;

        /// <summary>
        /// All-zero filler written into handshake packets in the places where game packets carry
        /// vectors; the reader reads it into local dummies and drops it.
        /// </summary>
        Quaternion testQuaternion = new Quaternion();
        Vector3 testVector3 = new Vector3();
        /// <summary>
        /// networkActive lets NetworkWorker do its locked passes; newDataAvailable is raised by the
        /// worker after each such pass.
        /// </summary>
        public volatile bool networkActive = false;
        public NetworkMultithreadingData networkData;
        private readonly object networkDataLock = new object();
        private volatile bool newDataAvailable = false;
        public bool dataUpdateAvailable = false;
        Thread CommunicationThread;
        public bool testConnection = false;
        /// <summary>
        /// Type of the last game packet built here and of the last packet type decoded by
        /// ReadIncomingPackets.
        /// </summary>
        public NetworkPackageType lastSend = new NetworkPackageType();
        public NetworkPackageType lastRec = new NetworkPackageType();

        /// <summary>
        /// Receives the sender from ReceiveData in ReadIncomingPackets; ReadIncomingTestPackets
        /// uses its own local instead.
        /// </summary>
        private NetworkGamer sender;

        /// <summary>
        /// The s_ fields are for sending and the r_ fields are for receiving. The worker thread
        /// guards this struct with networkDataLock through Monitor.
        /// </summary>
        public struct NetworkMultithreadingData
        {
            public bool newDataReceived;

            //communication for network decisions
            public int s_BytesPerSecondUpStream;
            public int s_BytesPerSecondDownStream;
            public int r_BytesPerSecondUpStream;
            public int r_BytesPerSecondDownStream;

            public NetworkPackageType packageTypeToSend;
            public NetworkPackageType packageTypeReceived;

            public RaceStati raceStatus;
            public GameStati generalStatus;

            // race requests content
            public bool s_race_LocalRacingRequest;
            public bool s_race_LocalRacingRequestResponse;
            public bool s_race_LocalRacingRequestAccepted;
            public bool s_race_LocalRacingRequestDenied;
            public bool r_race_LocalRacingRequest;
            public bool r_race_LocalRacingRequestResponse;
            public bool r_race_LocalRacingRequestAccepted;
            public bool r_race_LocalRacingRequestDenied;
            public UInt32 s_racingInfo;
            public UInt32 r_racingInfo;

            // controls
            public AircraftControlSettings HostAircraftControls;
            public AircraftControlSettings ClientAircraftControls;

            // attitude synchronization
            public AircraftPose HostAircraftPose;
            public AircraftPose ClientAircraftPose;
            public MultiplayerInfo multiplayerInfoReceived;

            // pack information
            // Host packages
            public UInt32 Host_powerTrimContact;
            public UInt32 Host_controlSurfaces; // plus future info
            // Client packages
            public UInt32 Client_powerTrimContact;
            public UInt32 Client_controlSurfaces; // plus future info

            // Attitude synchronization
            public Vector3 aircraft_Velocity;
            public Vector3 aircraft_AngularVelocity;
            public Vector3 aircraft_Position;
            public Quaternion aircraft_Quaternion;

            public Vector3 opponentAircraft_Velocity;
            public Vector3 opponentAircraft_AngularVelocity;
            public Vector3 opponentAircraft_Position;
            public Quaternion opponentAircraft_Quaternion;
        }

        /// <summary>
        /// Subscribes to invites first, then sets both control and pose sets to zero motion,
        /// identity orientation and gear 1, so fields read before the first packet hold defined
        /// values.
        /// </summary>
        public Multiplayer()
        {
            // InviteAccepted is a static event, so each instance built adds its own handler, and
            // the event keeps that instance referenced.
            NetworkSession.InviteAccepted += new EventHandler<Microsoft.Xna.Framework.GamerServices.InviteAcceptedEventArgs>(NetworkSession_InviteAccepted);

            // initializations
            networkError = "No Error";

            testQuaternion = new Quaternion();
            testVector3 = new Vector3();

            HostAircraftPose.groundContactRight = false;
            HostAircraftPose.startAngVelocity = Vector3.Zero;
            HostAircraftPose.startOrientation = Quaternion.Identity;
            HostAircraftPose.startPosition = Vector3.Zero;
            HostAircraftPose.startVelocity = Vector3.Zero;
            HostAircraftPose.damage = 0;
            HostAircraftPose.vaDamage = 0;

            HostAircraftControls.aileron = 0;
            HostAircraftControls.elevator = 0;
            HostAircraftControls.flaps = 0;
            HostAircraftControls.powerPercentage = 0;
            HostAircraftControls.rudder = 0;
            HostAircraftControls.trim = 0;
            HostAircraftControls.gear = 1;
            HostAircraftControls.replayRequest = false;
            HostAircraftControls.resetRequest = false;
            HostAircraftControls.pause = false;

            ClientAircraftPose.groundContactRight = false;
            ClientAircraftPose.startAngVelocity = Vector3.Zero;
            ClientAircraftPose.startOrientation = Quaternion.Identity;
            ClientAircraftPose.startPosition = Vector3.Zero;
            ClientAircraftPose.startVelocity = Vector3.Zero;
            ClientAircraftPose.damage = 0;
            ClientAircraftPose.vaDamage = 0;

            ClientAircraftControls.aileron = 0;
            ClientAircraftControls.elevator = 0;
            ClientAircraftControls.flaps = 0;
            ClientAircraftControls.powerPercentage = 0;
            ClientAircraftControls.rudder = 0;
            ClientAircraftControls.trim = 0;
            ClientAircraftControls.gear = 1;
            ClientAircraftControls.replayRequest = false;
            ClientAircraftControls.resetRequest = false;
            ClientAircraftControls.pause = false;

            multiplayerInfo.clientMisses = 0;
            multiplayerInfo.clientMissesLarge = 0;
        }

        void NetworkSession_InviteAccepted(object sender, Microsoft.Xna.Framework.GamerServices.InviteAcceptedEventArgs e)
        {
            // An invite accepted during a running session drops that session first, unless the
            // invite is for that session.
            if ((networkSession != null) && (!networkSession.IsDisposed) && (!e.IsCurrentSession))
            {
                // if there is a multiplayer session already in place .... end it
                networkSession.Dispose();
                networkSession = null;
            }

            // An invite for the session already joined needs no action; any other one starts the
            // invited join, which relies on Init having supplied the guide object.
            if (!e.IsCurrentSession)
            {
                JoinInvitedSession();
            }
        }

        /// <summary>
        /// Must run before any method that checks sign-in or shows a message, since all of those
        /// use guideObject.
        /// </summary>
        public void Init(GuideInteraction guideO)
        {
            guideObject = guideO;
        }

        /// <summary>
        /// Clears race time, gates and give-up flags and then the start handshake; readiness is
        /// left alone and is cleared by ResetRacingReadinessInfo.
        /// </summary>
        public void ResetRacingInfo()
        {
            multiplayerInfo.hostTime = 0;
            multiplayerInfo.currentHostGate = 0;
            multiplayerInfo.currentClientGate = 0;
            multiplayerInfo.HostGivesUp = false;
            multiplayerInfo.ClientGivesUp = false;
            ResetRacingStartInfo();
        }

        /// <summary>
        /// Clears both meanings of racing bits 5 to 2: the request, response, accept and decline
        /// flags and the place-time transfer flags.
        /// </summary>
        public void ResetRacingStartInfo()
        {
            multiplayerInfo.RemoteRaceRequest = false;
            multiplayerInfo.RemoteRaceResponse = false;
            multiplayerInfo.RemoteRaceAccept = false;
            multiplayerInfo.RemoteRaceDecline = false;
            multiplayerInfo.SendingFirstTime = false;
            multiplayerInfo.SendingSecondTime = false;
            multiplayerInfo.FirstTimeReceived = false;
            multiplayerInfo.SecondTimeReceived = false;
        }

        public void ResetRacingReadinessInfo()
        {
            multiplayerInfo.HostReady = false;
            multiplayerInfo.ClientReady = false;
        }

        public void ResetRacingInfoTime()
        {
            multiplayerInfo.hostTime = 0;
        }

        public bool SessionExists()
        {
            return (networkSession != null);
        }
        public bool RemoteGamerValid()
        {
            return (remoteGamer != null);
        }
        /// <summary>
        /// True only after SetActiveState and while a remote gamer is known; EndSession clears both
        /// conditions.
        /// </summary>
        public bool IsActive()
        {
            return ((remoteGamer != null) && (state == networkState.active));
        }
        /// <summary>
        /// True for any phase other than inActive and active, such as the creating, waiting and
        /// joining phases set below.
        /// </summary>
        public bool IsBusy()
        {
            return ((state == networkState.inActive) ||
                (state == networkState.active)) ? false : true;
        }

        public void SetActiveState()
        {
            state = networkState.active;
        }

        /// <summary>
        /// Clears the handshake state, draws randomBase, then creates either a System Link session
        /// or, for a signed-in gamer with online privileges, a player-match session, each for one
        /// local and two total gamers. The creator keeps IAmTheJoiner false and leaves the host
        /// choice to the joiner. On success the session events are hooked and the phase moves to
        /// waiting for players; an exception only stores its message in networkError.
        /// </summary>
        public void CreateSession(GameTime gameTime, string gamerTag, bool SystemLink)
        {
            createSessionError = false;
            BytesPerSecondUpStream = 0;
            BytesPerSecondDownStream = 0;
            Opponent_BytesPerSecondUpStream = 0;
            Opponent_BytesPerSecondDownStream = 0;
            compatibilityMode = false;
            testPacketReceived = false;
            versionCheckTimer = 0;
            JoinerIsHost = false;
            IAmTheJoiner = false;
            JoinerDecisionFinal = false;
            Opponent_IAmTheJoiner = false;
            Opponent_JoinerIsHost = false;
            Opponent_JoinerDecisionFinal = false;
            readyToStart = false;
            readyToStartReceived = false;
            testConnection = true;

            state = networkState.creatingSession;

            // The seed is the millisecond part of total game time, so only 1000 different seeds
            // occur.
            Random random = new Random(gameTime.TotalGameTime.Milliseconds);
            randomBase = (float)Convert.ToSingle( random.NextDouble() );

            localGamerTag = gamerTag;

            try
            {
                if (SystemLink == true)
                {
                    networkSession = NetworkSession.Create(NetworkSessionType.SystemLink, 1, 2);
                }
                else
                {
                    if (guideObject.validSignIn == true)
                    {
                        if (guideObject.gamer.Privileges.AllowOnlineSessions == true)
                        {
                            networkSession = NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, 2);
                        }
                        else
                        {
                            createSessionError = true;
                            guideObject.AddMessage(new GuideMessageInfo(guideObject.playerIndex, "Joining Session", "Please sign in with a gold account",
                                MessageBoxIcon.Error));
                        }
                    }
                    else
                    {
                        createSessionError = true;
                        guideObject.AddMessage(new GuideMessageInfo(guideObject.playerIndex, "Joining Session", "Please sign in with a gold account",
                                MessageBoxIcon.Error));                    
                    }
                }
                HookSessionEvents();
                state = networkState.waitingforPlayers;
            }
            catch (Exception e)
            {
                networkError = e.Message;
            }
        }

        /// <summary>
        /// Starts an asynchronous System Link search for the guide's gamer without checking
        /// sign-in. The result is not awaited here: UpdateFindSession picks it up,
        /// UpdateCheckSession begins the join and UpdateJoinSession finishes it. A search that
        /// fails to start is shown through the guide.
        /// </summary>
        public void JoinSession(GameTime gameTime, string gamerTag, GuideInteraction guide)
        {
            BytesPerSecondUpStream = 0;
            BytesPerSecondDownStream = 0;
            Opponent_BytesPerSecondUpStream = 0;
            Opponent_BytesPerSecondDownStream = 0;
            compatibilityMode = false;
            testPacketReceived = false;
            versionCheckTimer = 0;
            // The joiner role is fixed here; the side that hosts is chosen later by the joiner in
            // UpdateCheckSession.
            IAmTheJoiner = true;
            JoinerIsHost = false;
            JoinerDecisionFinal = false;
            Opponent_IAmTheJoiner = false;
            Opponent_JoinerIsHost = false;
            Opponent_JoinerDecisionFinal = false;
            readyToStart = false;
            readyToStartReceived = false;
            testConnection = true;
            ResetJoinSessionFlags();

            state = networkState.joiningSession;

            Random random = new Random(gameTime.TotalGameTime.Milliseconds);
            randomBase = (float)Convert.ToSingle( random.NextDouble() );

            localGamerTag = gamerTag;

            List<SignedInGamer> gamerList = new List<SignedInGamer>();
            gamerList.Add(guide.gamer);

            try
            {
                findSessionInProgress = true;
                findResult =
                    NetworkSession.BeginFind(NetworkSessionType.SystemLink, gamerList, null, null, null);
            }
            catch (Exception e)
            {
                networkError = e.Message;
                guide.AddMessage(new GuideMessageInfo(guide.playerIndex, "Joining Session", networkError,
                    MessageBoxIcon.Error));
            }
        }

        /// <summary>
        /// Same steps as JoinSession but searches player-match sessions, and only for a signed-in
        /// gamer allowed online sessions; otherwise it raises joinSessionError and shows a message
        /// without searching.
        /// </summary>
        public void JoinXBoxLIVESession(GameTime gameTime, string gamerTag, GuideInteraction guide)
        {
            BytesPerSecondUpStream = 0;
            BytesPerSecondDownStream = 0;
            Opponent_BytesPerSecondUpStream = 0;
            Opponent_BytesPerSecondDownStream = 0;
            compatibilityMode = false;
            testPacketReceived = false;
            versionCheckTimer = 0;
            IAmTheJoiner = true;
            JoinerIsHost = false;
            JoinerDecisionFinal = false;
            Opponent_IAmTheJoiner = false;
            Opponent_JoinerIsHost = false;
            Opponent_JoinerDecisionFinal = false;
            readyToStart = false;
            readyToStartReceived = false;
            testConnection = true;
            ResetJoinSessionFlags();

            state = networkState.joiningSession;

            Random random = new Random(gameTime.TotalGameTime.Milliseconds);
            randomBase = (float)Convert.ToSingle( random.NextDouble() );

            localGamerTag = gamerTag;

            List<SignedInGamer> gamerList = new List<SignedInGamer>();

            if (guide.validSignIn == true)
            {
                if (guide.gamer.Privileges.AllowOnlineSessions == true)
                {
                    gamerList.Add(guide.gamer);

                    try
                    {
                        findSessionInProgress = true;
                        findResult =
                            NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, gamerList, null, null, null);
                    }
                    catch (Exception e)
                    {
                        networkError = e.Message;
                        guide.AddMessage(new GuideMessageInfo(guide.playerIndex, "Joining Session", networkError,
                            MessageBoxIcon.Error));
                    }
                }
                else
                {
                    joinSessionError = true;
                    guide.AddMessage(new GuideMessageInfo(guide.playerIndex, "Joining Session", "Please sign in with a gold account",
                        MessageBoxIcon.Error));
                }
            }
            else
            {
                joinSessionError = true;
                guide.AddMessage(new GuideMessageInfo(guide.playerIndex, "Joining Session", "Please sign in with a gold account",
                    MessageBoxIcon.Error));
            }
        }

        /// <summary>
        /// Runs before every join attempt and after a refused invite, so error or completion flags
        /// from an earlier attempt cannot leak into the next.
        /// </summary>
        public void ResetJoinSessionFlags()
        {
            joinSessionInProgress = false;
            findSessionInProgress = false;
            checkSessionInProgress = false;
            joinInvitedSessionInProgress = false;
            joinSessionError = false;
            joinSessionCompleted = false;
        }

        /// <summary>
        /// Joins the session of an accepted invite in one asynchronous call while
        /// invitationAcceptPossible allows it. A signed-in gamer with online privileges gets the
        /// same handshake reset as a normal join, picks the host side at once and raises all four
        /// progress flags together; UpdateJoinSessionInvited then finishes the join. Without
        /// sign-in or privileges nothing happens at all. When invites are not possible a message
        /// chosen by demoVersion is shown and the invite flags are cleared.
        /// </summary>
        public void JoinInvitedSession()
        {
            List<SignedInGamer> gamerList = new List<SignedInGamer>();
            if (invitationAcceptPossible == true)
            {
                // do not allow accept invitation with a trial version
                if (guideObject.validSignIn == true)
                {
                    if (guideObject.gamer.Privileges.AllowOnlineSessions == true)
                    {
                        inviteAccepted = true;

                        gamerList.Add(guideObject.gamer);

                        BytesPerSecondUpStream = 0;
                        BytesPerSecondDownStream = 0;
                        Opponent_BytesPerSecondUpStream = 0;
                        Opponent_BytesPerSecondDownStream = 0;
                        compatibilityMode = false;
                        testPacketReceived = false;
                        versionCheckTimer = 0;
                        IAmTheJoiner = true;
                        JoinerIsHost = false;
                        JoinerDecisionFinal = false;
                        Opponent_IAmTheJoiner = false;
                        Opponent_JoinerIsHost = false;
                        Opponent_JoinerDecisionFinal = false;
                        readyToStart = false;
                        readyToStartReceived = false;
                        testConnection = true;
                        ResetJoinSessionFlags();

                        state = networkState.joiningSession;
                        localGamerTag = guideObject.gamer.Gamertag;
                        // The seed is the seconds part of game time, 0 to 59. Next(9) gives 0 to
                        // 8, and 5 to 8 make the joiner the host, four of nine values; a draw of
                        // 6, for example, sets JoinerIsHost.
                        Random random = new Random(cachedGameTime.TotalGameTime.Seconds);
                        int randomValue = random.Next(9);
                        if (randomValue > 4)
                        {
                            JoinerIsHost = true;
                        }
                        else
                        {
                            JoinerIsHost = false;
                        }
                        JoinerDecisionFinal = true;
                        BytesPerSecondUpStream = 0;
                        BytesPerSecondDownStream = 0;
                        findSessionInProgress = true;
                        checkSessionInProgress = true;
                        joinSessionInProgress = true;
                        joinInvitedSessionInProgress = true;
                        // cachedGameTime above has to be set by UpdateNetworkSession beforehand,
                        // or the seed line throws before this call is reached.
                        joinResult = NetworkSession.BeginJoinInvited(gamerList, null, null);
                    }
                }
            }
            else
            {
                if (demoVersion)
                {
                    guideObject.AddMessage(new GuideMessageInfo(guideObject.playerIndex, "Accept Invitation not possible", "You can not accept Invitations with a trial version of Flight Adventure 2.",
                        MessageBoxIcon.Error));
                }
                else
                {
                    guideObject.AddMessage(new GuideMessageInfo(guideObject.playerIndex, "Accept Invitation not possible", "At this point you can not accept this game invite. Please go into free flight mode and ask your friend to send the invitation again.",
                        MessageBoxIcon.Error));
                }
                inviteAccepted = false;
                invitationHandled = false;
                ResetJoinSessionFlags();
            }
        }

        /// <summary>
        /// Polled until the search completes and needs findResult from one of the join calls. If an
        /// error is already flagged, EndFind is skipped. Otherwise an empty result becomes an error
        /// with a message, and a non-empty one keeps only the first session and raises
        /// checkSessionInProgress for UpdateCheckSession.
        /// </summary>
        public void UpdateFindSession()
        {
            if (findResult.IsCompleted)
            {
                // finding session completed
                if (!joinSessionError)
                {
                    // if there were no errors
                    try
                    {
                        AvailableNetworkSessionCollection availableSessions =
                            NetworkSession.EndFind(findResult);

                        if (availableSessions.Count == 0)
                        {
                            joinSessionError = true;
                            networkError = "No network sessions found.";

                            guideObject.AddMessage(new GuideMessageInfo(guideObject.playerIndex, "Finding Session", networkError, MessageBoxIcon.Error));
                        }
                        else
                        {
                            checkSessionInProgress = true;
                            availableSession = availableSessions[0];
                        }
                    }
                    catch (Exception e)
                    {
                        joinSessionError = true;
                        networkError = e.Message;
                        guideObject.AddMessage(new GuideMessageInfo(guideObject.playerIndex, "Finding Session", networkError, MessageBoxIcon.Error));
                    }
                }
            }
        }

        /// <summary>
        /// Makes the joiner's host choice the same way as JoinInvitedSession and marks it final, so
        /// the CreateSession handshake packets report a settled choice, then begins joining
        /// availableSession. A failure to start the join raises joinSessionError and is shown.
        /// </summary>
        public void UpdateCheckSession()
        {
            IAmTheJoiner = true;
            Random random = new Random(cachedGameTime.TotalGameTime.Seconds);
            int randomValue = random.Next(9);
            if (randomValue > 4)
            {
                JoinerIsHost = true;
            }
            else
            {
                JoinerIsHost = false;
            }
            JoinerDecisionFinal = true;
            BytesPerSecondUpStream = 0;
            BytesPerSecondDownStream = 0;

            try
            {
                joinSessionInProgress = true;
                joinResult = NetworkSession.BeginJoin(availableSession, null, null);
            }
            catch (Exception e)
            {
                joinSessionError = true;
                networkError = e.Message;
                guideObject.AddMessage(new GuideMessageInfo(guideObject.playerIndex, "Checking Session", networkError, MessageBoxIcon.Error));
            }
        }

        /// <summary>
        /// Does nothing while joinResult is null or still pending. On completion without an earlier
        /// error it takes the session, hooks its events and flags completion; an EndJoin failure is
        /// flagged and shown.
        /// </summary>
        public void UpdateJoinSession()           // only called from network
        {
            if (joinResult != null)
            {
                // make sure the result isn't null
                if (joinResult.IsCompleted)
                {
                    // join session completed, no errors
                    if (!joinSessionError)
                    {
                        // if there were no errors
                        try
                        {
                            networkSession = NetworkSession.EndJoin(joinResult);
                            HookSessionEvents();
                            joinSessionCompleted = true;
                        }
                        catch (Exception e)
                        {
                            joinSessionError = true;
                            networkError = e.Message;
                            guideObject.AddMessage(new GuideMessageInfo(guideObject.playerIndex, "Joining Session", networkError, MessageBoxIcon.Error));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same as UpdateJoinSession for the invited path but with no null check, so it may only
        /// run after JoinInvitedSession has started BeginJoinInvited.
        /// </summary>
        public void UpdateJoinSessionInvited()           // only called from network
        {
            if (joinResult.IsCompleted)
            {
                // join session completed, no errors
                if (!joinSessionError)
                {
                    // if there were no errors
                    try
                    {
                        networkSession = NetworkSession.EndJoinInvited(joinResult);
                        HookSessionEvents();
                        joinSessionCompleted = true;
                    }
                    catch (Exception e)
                    {
                        joinSessionError = true;
                        networkError = e.Message;
                        guideObject.AddMessage(new GuideMessageInfo(guideObject.playerIndex, "Joining to invited Session", networkError,
                            MessageBoxIcon.Error));
                    }
                }
            }           
        }

        /// <summary>
        /// Has to run once for each new session object; CreateSession, UpdateJoinSession and
        /// UpdateJoinSessionInvited each call it right after getting their session, and a second
        /// call on the same session would attach every handler twice.
        /// </summary>
        public void HookSessionEvents()
        {
            networkSession.GamerJoined += GamerJoinedEventHandler;
            networkSession.SessionEnded += SessionEndedEventHandler;
            networkSession.GamerLeft += networkSession_GamerLeft;
        }

        /// <summary>
        /// With at most two gamers in a session, any departure ends the match for this side too.
        /// </summary>
        void networkSession_GamerLeft(object sender, GamerLeftEventArgs e)
        {
            EndSession();
            return;
        }

        /// <summary>
        /// The local gamer is recognised by gamertag and becomes thisGamer, which every send path
        /// needs; any other gamer found among RemoteGamers becomes remoteGamer, replacing an
        /// earlier one.
        /// </summary>
        public void GamerJoinedEventHandler(object sender, GamerJoinedEventArgs e)
        {
            if (e.Gamer.Gamertag == localGamerTag)
            {
                thisGamer = e.Gamer;
            }
            else
            {
                int remoteGamerIndex =
                        networkSession.RemoteGamers.IndexOf(e.Gamer);

                if (remoteGamerIndex >= 0)
                {
                    remoteGamer = e.Gamer;
                }
            }
        }

        public void SessionEndedEventHandler(object sender,
            NetworkSessionEndedEventArgs e)
        {
            // The end reason is stored before EndSession, which leaves networkError as it is.
            networkError = e.EndReason.ToString();
            EndSession();
        }

        /// <summary>
        /// May run more than once: the message and Dispose happen only while a session is held,
        /// while the invite flags, networkActive, remoteGamer, phase and sessionEnded are set every
        /// time.
        /// </summary>
        public void EndSession()
        {
            inviteAccepted = false;
            invitationHandled = false;

            networkActive = false;

            if (networkSession != null)
            {
                guideObject.AddMessage(new GuideMessageInfo(guideObject.playerIndex, "Multiplayer Session", "Multiplayer session ended.", MessageBoxIcon.Warning));
                networkSession.Dispose();
                networkSession = null;
            }

            remoteGamer = null;
            state = networkState.inActive;
            sessionEnded = true;
        }

        /// <summary>
        /// Handshake step called each frame before play. On every second call it sends one
        /// handshake packet, then pumps the session and reads all waiting packets with
        /// ReadIncomingTestPackets. The Part 1 format carries the bandwidth figures, the
        /// CreateSession format the joiner decision and myVersion, and both carry readyToStart and
        /// filler. Receiving continues even while thisGamer is unknown and nothing is sent.
        /// </summary>
        public void TestNetworkSessionPart1(GameTime gameTime)
        {
            if (networkSession != null)
            {
                if (!networkSession.IsDisposed)
                {
                    bool sendTestPacket = false;

                    framesSinceLastSend += 1;
                    // With framesBetweenPackets at 2 the counter goes 1, then 2, which sends and
                    // resets it, so every second call sends.
                    if (framesSinceLastSend >= framesBetweenPackets)
                    {
                        sendTestPacket = true;
                        framesSinceLastSend = 0;
                    }

                    if (sendTestPacket == true)
                    {
                        if (thisGamer != null)
                        {
                            if (compatibilityMode == true)
                            {
                                packetWriter.Write((UInt32)NetworkPackageType.TestNetworkSessionPart1);
                                packetWriter.Write(BytesPerSecondUpStream);
                                packetWriter.Write(BytesPerSecondDownStream);
                                packetWriter.Write(readyToStart);
                                packetWriter.Write(testVector3);
                                packetWriter.Write(testVector3);
                                packetWriter.Write(testVector3);
                                packetWriter.Write(testQuaternion);

                                HostDeterminationValueToSend = networkFramesBetweenPackageAverage.AverageValue;
                                LocalNetworkGamer localGamer = thisGamer as LocalNetworkGamer;
                                // InOrder keeps packets in order without promising delivery, so a
                                // lost handshake packet is simply followed by the next one two
                                // calls later.
                                localGamer.SendData(packetWriter, Microsoft.Xna.Framework.Net.SendDataOptions.InOrder);
                            }
                            else
                            {
                                packetWriter.Write((UInt32)NetworkPackageType.CreateSession);
                                packetWriter.Write(JoinerIsHost);
                                packetWriter.Write(IAmTheJoiner);
                                packetWriter.Write(JoinerDecisionFinal);
                                packetWriter.Write(myVersion);
                                packetWriter.Write(readyToStart);
                                packetWriter.Write(testVector3);
                                packetWriter.Write(testVector3);
                                packetWriter.Write(testVector3);
                                packetWriter.Write(testQuaternion);

                                HostDeterminationValueToSend = networkFramesBetweenPackageAverage.AverageValue;

                                LocalNetworkGamer localGamer = thisGamer as LocalNetworkGamer;
                                localGamer.SendData(packetWriter, Microsoft.Xna.Framework.Net.SendDataOptions.InOrder);
                            }
                        }
                    }

                    // Update the network session.
                    try
                    {
                        // Update raises the session events, so GamerLeft or SessionEnded can run
                        // EndSession inside this call; the null check below covers that case as
                        // well as the catch.
                        networkSession.Update();
                    }
                    catch (Exception e)
                    {
                        networkError = e.Message;
                        EndSession();
                    }

                    if (networkSession == null)
                    {
                        return;
                    }

                    // Drain all waiting network packets and update the game
                    // state according to their contents.

                    foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                    {
                        // Every local gamer's queue is drained, so no handshake packet stays
                        // waiting into the next frame.
                        ReadIncomingTestPackets(gamer, gameTime);
                    }
                }
            }
        }

        /// <summary>
        /// Part 2 sends only from the host, a test vector set plus the frame-gap average. A client
        /// call sends nothing.
        /// </summary>
        public void TestNetworkSessionPart2(GameTime gameTime, AircraftObject aircraft, AircraftObject opponentAircraft)
        {
            // Same rhythm as Part 1, but only the host builds a packet; the client just pumps the
            // session and reads.
            if (networkSession != null)
            {
                bool sendTestPacket = false;

                framesSinceLastSend += 1;
                if (framesSinceLastSend >= framesBetweenPackets)
                {
                    sendTestPacket = true;
                    framesSinceLastSend = 0;
                }

                if (sendTestPacket == true)
                {
                    if (thisGamer != null)
                    {
                        if (Host == true)
                        {
                            packetWriter.Write((UInt32)NetworkPackageType.TestNetworkSessionPart2);
                            packetWriter.Write(testVector3);
                            packetWriter.Write(testVector3);
                            packetWriter.Write(testVector3);
                            packetWriter.Write(testQuaternion);

                            HostDeterminationValueToSend = networkFramesBetweenPackageAverage.AverageValue;
                            // After the filler come the frame-gap average as a float and an int
                            // zero; ReadIncomingTestPackets decodes only the leading type word of
                            // this packet.
                            packetWriter.Write(HostDeterminationValueToSend);
                            packetWriter.Write(0);

                            LocalNetworkGamer localGamer = thisGamer as LocalNetworkGamer;
                            localGamer.SendData(packetWriter, Microsoft.Xna.Framework.Net.SendDataOptions.InOrder);
                        }
                        else
                        {

                        }
                    }
                }

                // Update the network session.
                try
                {
                    networkSession.Update();
                }
                catch (Exception e)
                {
                    // A failed Update here disposes the session directly instead of calling
                    // EndSession, so phase, remoteGamer, flags and the message stay as they were.
                    networkError = e.Message;
                    networkSession.Dispose();
                    networkSession = null;
                }

                if (networkSession == null)
                {
                    return;
                }

                // Drain all waiting network packets and update the game
                // state according to their contents.

                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                {
                    ReadIncomingTestPackets(gamer, gameTime);
                }
            }
        }

        UInt32 tempInt;
        private bool pulsator = false;

        /// <summary>
        /// Endless loop meant for a background thread, pinned to hardware thread 5 with the Xbox
        /// 360 affinity call. While networkActive is set it tries the lock without waiting, so a
        /// pass is skipped rather than blocked when another thread holds it, and it raises
        /// newDataAvailable after each locked pass. It sleeps 30 ms every round, active or not, so
        /// it makes at most about 33 passes a second.
        /// </summary>
        public void NetworkWorker()
        {
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 5 });

            while (true)
            {
                if (networkActive == true)
                {
                    try
                    {
                        bool gotLock = false;
                        try
                        {
                            gotLock = Monitor.TryEnter(networkDataLock);        // try to get the lock
                            if (gotLock == true)
                            {
                                // we have the lock
                                MultiThreaded_UpdateNetworkSession();
                                // The barrier orders the writes made under the lock before the
                                // flag store as seen from other threads.
                                Thread.MemoryBarrier();
                                newDataAvailable = true;
                            }
                        }
                        finally
                        {
                            // make sure we release the lock!
                            if (gotLock == true)
                            {
                                Monitor.Exit(networkDataLock);
                            }
                        }
                    }
                    catch (SynchronizationLockException SyncEx)
                    {
                        string syncMess = SyncEx.Message.ToString();
                    }
                }
                Thread.Sleep(30);
            }
        }

        /// <summary>
        /// Builds a mask with element i of DamagedStructurElements at bit i, walking from the last
        /// index down and shifting after every step but the final one. For three elements true,
        /// false, true the value goes 1, 2, 4, 5, which is binary 101. Only 32 elements fit;
        /// further ones are shifted out of the top.
        /// </summary>
        public uint PackDamage(AircraftObject plane)
        {
            uint packedDamage = 0;

            for (int i = plane.physics.DamagedStructurElements.Length - 1; i >= 0; i--)
            {
                if (plane.physics.DamagedStructurElements[i] == true)
                {
                    packedDamage++;
                }

                if (i > 0)
                {
                    packedDamage <<= 1;
                }
            }

            return packedDamage;
        }

        /// <summary>
        /// Reverses PackDamage with bit 0 into element 0; every element is overwritten, so an unset
        /// bit clears damage, and bits beyond the array length are not read.
        /// </summary>
        private void UnpackDamage(AircraftObject plane, uint damage)
        {
            for (int i = 0; i < plane.physics.DamagedStructurElements.Length; i++)
            {
                if ((damage & 0x1) > 0)
                {
                    plane.physics.DamagedStructurElements[i] = true;
                }
                else
                {
                    plane.physics.DamagedStructurElements[i] = false;
                }

                damage >>= 1;
            }
        }

        /// <summary>
        /// Per-frame game exchange. It packs both aircraft's damage, picks the packet type, sends
        /// one packet on every second call in the host or client layout, pumps the session and then
        /// reads all waiting packets with ReadIncomingPackets. The host writes its own and the
        /// opponent's full motion state; the client writes only its controls, miss averages and,
        /// when racing, its racing word.
        /// </summary>
        public void UpdateNetworkSession(GameTime gameTime, GameState gameState, AircraftObject aircraft, AircraftObject opponentAircraft, bool pauseLocalPlayer, Racing race, bool ignoreIncomingDamage)
        {
            // cache gametime for multithreaded operation
            cachedGameTime = gameTime;

            uint packedDamage = 0;
            uint packedDamageOpponent = 0;

            // damaging together -> counting damage
            if (aircraft.replay.replayActive == false)
            {
                packedDamage = PackDamage(aircraft);
                if (packedDamage != 0)
                {
                    // Bit 29 is cleared and bit 31 carries the collision signal, which is set only
                    // when some damage bit is already present; structure elements at those two
                    // positions therefore cannot travel.
                    packedDamage = packedDamage & 0xDFFFFFFF;

                    if (aircraft.signalAircraftAircraftCollision == true)
                    {
                        // flag it
                        packedDamage = packedDamage | 0x80000000;
                    }
                }

                packedDamageOpponent = PackDamage(opponentAircraft);

                if (packedDamageOpponent != 0)
                {
                    packedDamageOpponent = packedDamageOpponent & 0xDFFFFFFF;

                    if (opponentAircraft.signalAircraftAircraftCollision == true)
                    {
                        packedDamageOpponent = packedDamageOpponent | 0x80000000;
                    }
                }
            }

            if (networkSession != null)
            {
                if (!networkSession.IsDisposed)
                {
                    bool sendTestPacket = false;

                    framesSinceLastSend += 1;
                    if (framesSinceLastSend >= framesBetweenPackets)
                    {
                        sendTestPacket = true;
                        framesSinceLastSend = 0;
                    }

                    if (sendTestPacket == true)
                    {
                        if (thisGamer != null)
                        {
                            NetworkPackageType packageType = NetworkPackageType.Game;

                            // Only the host sends damage types, and either damage word being
                            // nonzero is enough. A countdown, an active race or a pending local
                            // race request or response then switches to the race variant; a host
                            // with damage during a countdown, for example, sends GameRaceDamage.
                            if (Host)
                            {
                                // host
                                if ((packedDamage > 0) || (packedDamageOpponent != 0))
                                {
                                    packageType = NetworkPackageType.GameDamage;
                                }
                            }

                            if ((gameState.RaceStatus == RaceStati.RaceCountdown) || (gameState.RaceStatus == RaceStati.RaceActive) || (race.multiplayer_LocalRacingRequest == true) || (race.multiplayer_LocalRacingRequestResponse == true))
                            {
                                if (packageType == NetworkPackageType.GameDamage)
                                {
                                    packageType = NetworkPackageType.GameRaceDamage;
                                }
                                else
                                {
                                    packageType = NetworkPackageType.GameRace;
                                }
                            }

                            lastSend = packageType;
                            
                            if (Host == true)
                            {
                                // Host layout: type word, control word, own velocity, angular
                                // velocity, position and orientation, the same four for the
                                // opponent, the opponent's Va damage word, then the two damage
                                // words for damage types. The client's reader consumes them in
                                // exactly this order.
                                packetWriter.Write(PackPowerTrimContactType(aircraft, packageType, pauseLocalPlayer));
                                packetWriter.Write(PackControlSurfaces(aircraft));
                                packetWriter.Write(aircraft.physics.Velocity_ac);
                                packetWriter.Write(aircraft.physics.AngularVelocity_ac);
                                packetWriter.Write(aircraft.physics.Position_wd);
                                packetWriter.Write(aircraft.physics.PECAircraft.qOrientation_pe2wd);
                                packetWriter.Write(opponentAircraft.physics.Velocity_ac);
                                packetWriter.Write(opponentAircraft.physics.AngularVelocity_ac);
                                packetWriter.Write(opponentAircraft.physics.Position_wd);
                                packetWriter.Write(opponentAircraft.physics.PECAircraft.qOrientation_pe2wd);

                                // packedDamage

                                packetWriter.Write(PackVaDamage(opponentAircraft));
                                if (packageType == NetworkPackageType.GameDamage || packageType == NetworkPackageType.GameRaceDamage)
                                {
                                    packetWriter.Write(packedDamage);
                                    packetWriter.Write(packedDamageOpponent);
                                }
                            }
                            else
                            {
                                // Client layout: type word, control word and miss-average word,
                                // which is all the host's reader expects before an optional racing
                                // word.
                                packetWriter.Write(PackPowerTrimContactType(aircraft, packageType, pauseLocalPlayer));
                                packetWriter.Write(PackControlSurfaces(aircraft));
                                packetWriter.Write(PackClientMisses(aircraft));
                            }

                            if (packageType == NetworkPackageType.GameRace || packageType == NetworkPackageType.GameRaceDamage)
                            {
                                // The racing word is always written last, after every other field
                                // of either layout.
                                packetWriter.Write(PackRacingInfo(race, gameState, Host));
                            }

                            LocalNetworkGamer localGamer = thisGamer as LocalNetworkGamer;
                            localGamer.SendData(packetWriter, Microsoft.Xna.Framework.Net.SendDataOptions.InOrder);
                        }
                    }

                    // Update the network session.
                    try
                    {
                        // As in the handshake, session events can end the session during this
                        // call, hence the null check that follows.
                        networkSession.Update();
                    }
                    catch (Exception e)
                    {
                        networkError = e.Message;
                        EndSession();
                    }

                    if (networkSession == null)
                    {
                        return;
                    }

                    // Drain all waiting network packets and update the game
                    // state according to their contents.

                    foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                    {
                        // raceActive tells the reader whether racing bits 5 to 2 mean place-time
                        // transfer or race requests; it comes from this side's race status, not
                        // the sender's.
                        ReadIncomingPackets(gamer, gameTime, aircraft, opponentAircraft, gameState.RaceStatus == RaceStati.RaceActive, ignoreIncomingDamage);
                    }
                }
            }
        }

        public void MultiThreaded_Update(GameTime gameTime, GameState gameState, AircraftObject aircraft, AircraftObject opponentAircraft, bool pauseLocalPlayer, Racing race)
        {
        }

        private void MultiThreaded_UpdateNetworkSession()
        {
        }

        public bool networkDataAvailable = false;
        /// <summary>
        /// Scratch shared by all unpack helpers, as boolValue, intValue and tempInt are by the pack
        /// helpers; none of these helpers may run on two threads at once.
        /// </summary>
        private UInt32 decode;

        private uint aileron = 0;
        private uint elevator = 0;
        private uint rudder = 0;
        private uint flaps = 0;
        private uint brakeLeft = 0;
        private uint brakeRight = 0;
        private uint vaDamage = 0;
        private uint vaDamageStatus = 0;
        private uint clientMisses = 0;
        private uint clientMissesLarge = 0;
        private uint power = 0;
        private uint trim = 0;

        /// <summary>
        /// Packs aileron, elevator and rudder offset by 30 and flaps offset by 60, each cut to 6
        /// bits, then two 4-bit brakes, into bits 26-31, 20-25, 14-19, 8-13, 4-7 and 0-3. Only
        /// offset sums of 0 to 63 come back unchanged, so aileron, elevator and rudder keep -30 to
        /// 33; aileron -12 becomes 18 and UnpackControlSurfaces restores -12.
        /// </summary>
        private uint PackControlSurfaces(AircraftObject aircraft)
        {
            uint packedInfo = 0;

            // Convert.ToUInt32 rounds to the nearest whole number and throws OverflowException
            // below its range, so the offset has to keep each sum from going negative.
            aileron = Convert.ToUInt32(aircraft.aileron + 30);
            aileron = aileron & 0x3f;
            elevator = Convert.ToUInt32(aircraft.elevator + 30);
            elevator = elevator & 0x3f;
            rudder = Convert.ToUInt32(aircraft.rudder + 30);
            rudder = rudder & 0x3f;
            flaps = Convert.ToUInt32(aircraft.flaps + 60);
            flaps = flaps & 0x3f;

            // Brakes travel in steps of 6.7: 50 becomes 7 and decodes to 47, and 15 steps reach
            // about 100; larger results are cut to 4 bits.
            brakeLeft = Convert.ToUInt32(Convert.ToSingle(aircraft.brakeLeft) / 6.7f);
            brakeRight = Convert.ToUInt32(Convert.ToSingle(aircraft.brakeRight) / 6.7f);

            brakeLeft = brakeLeft & 0xf;
            brakeRight = brakeRight & 0xf;

            packedInfo = packedInfo | aileron;
            packedInfo <<= 6;
            packedInfo = packedInfo | elevator;
            packedInfo <<= 6;
            packedInfo = packedInfo | rudder;
            packedInfo <<= 6;
            packedInfo = packedInfo | flaps;
            packedInfo <<= 4;
            packedInfo = packedInfo | brakeLeft;
            packedInfo <<= 4;
            packedInfo = packedInfo | brakeRight;

            return packedInfo;
        }

        /// <summary>
        /// Bit 6 is the control-surface damage flag and bits 0-5 hold VaWarning times 50, sent only
        /// while the flag is set; 0.5 sends 25 and UnpackVaDamage returns 0.5, and values above
        /// 1.26 lose their upper bits.
        /// </summary>
        private uint PackVaDamage(AircraftObject aircraft)
        {
            uint packedInfo = 0;

            vaDamageStatus = Convert.ToUInt32(aircraft.physics.DamageControlSurfaces);

            packedInfo = packedInfo | vaDamageStatus;
            packedInfo <<= 6;

            if (aircraft.physics.DamageControlSurfaces == true)
            {
                vaDamage = Convert.ToUInt32(aircraft.physics.VaWarning * 50);
                vaDamage = vaDamage & 0x3f;
                packedInfo = packedInfo | vaDamage;
            }

            return packedInfo;
        }

        /// <summary>
        /// Both miss averages are scaled by 100 and capped at 255, then placed in bits 8-15 and
        /// 0-7; averages of 0.37 and 3.0 send 37 and 255 and decode to 0.37 and 2.55.
        /// </summary>
        private uint PackClientMisses(AircraftObject aircraft)
        {
            uint clientMisses = 0;
            uint clientMissesLarge = 0;

            clientMisses = Convert.ToUInt32(aircraft.averageClientMisses.AverageValue * 100.0f);
            clientMisses = Math.Min(clientMisses, 255);         // make sure we not exceed 2.55
            clientMisses = clientMisses & 0xFF;      

            clientMissesLarge = Convert.ToUInt32(aircraft.averageClientMissesLarge.AverageValue * 100.0f);
            clientMissesLarge = Math.Min(clientMissesLarge, 255);         // make sure we not exceed 2.55
            clientMissesLarge = clientMissesLarge & 0xFF;   

            clientMisses <<= 8;
            clientMisses = clientMisses | clientMissesLarge;

            return clientMisses;
        }

        /// <summary>
        /// Layout from the top: power in bits 24-31, trim plus 128 in 16-23, then replay, pause,
        /// reset, smoke, fire and reset-acknowledge flags in bits 15 down to 10, gear in 3-9 and
        /// the packet type in 0-2. UnpackPowerTrimContact reads the same positions. Power and trim
        /// are not masked, so they rely on staying within 0 to 255 after scaling; power 0.75 sends
        /// 75 and decodes to 0.75.
        /// </summary>
        private uint PackPowerTrimContactType(AircraftObject aircraft, NetworkPackageType packageType, bool pauseLocalPlayer)
        {
            uint packedInfo = 0;

            power = Convert.ToUInt32(aircraft.powerPercentage * 100);
            trim = Convert.ToUInt32(aircraft.trim + 128);

            packedInfo = packedInfo | power;
            packedInfo <<= 8;
            packedInfo = packedInfo | trim;
            packedInfo <<= 1;

            // The host sends whether its replay is running, the client its replay request; either
            // lands in the peer's replayRequest field.
            if (Host)
            {
                boolValue = Convert.ToUInt32(aircraft.replay.replayActive);
            }
            else
            {
                boolValue = Convert.ToUInt32(aircraft.replay.networkReplayRequest);
            }
            packedInfo = packedInfo | boolValue;
            packedInfo <<= 1;

            // pause
            boolValue = Convert.ToUInt32(pauseLocalPlayer);
            packedInfo = packedInfo | boolValue;
            packedInfo <<= 1;

            boolValue = Convert.ToUInt32(aircraft.resetFlightRequest);
            packedInfo = packedInfo | boolValue;
            packedInfo <<= 1;

            boolValue = Convert.ToUInt32(aircraft.smoke);
            packedInfo = packedInfo | boolValue;
            packedInfo <<= 1;

            boolValue = Convert.ToUInt32(aircraft.fire);
            packedInfo = packedInfo | boolValue;
            packedInfo <<= 1;

            boolValue = Convert.ToUInt32(aircraft.resetFlightRequestAccSend);
            packedInfo = packedInfo | boolValue;
            packedInfo <<= 7;

            // Gear from 0 to 1 maps onto 0 to 127 and is divided back by 127 on receipt; 0.5 gives
            // 63.5, which rounds to 64 and returns about 0.504.
            boolValue = Convert.ToUInt32( aircraft.gear * 127.0f );
            packedInfo = packedInfo | boolValue;
            packedInfo <<= 3;

            // The package type takes the low 3 bits. All seven enum values (0..6) fit, so an
            // eighth type still fits, but no more.
            boolValue = Convert.ToUInt32(packageType);
            packedInfo = packedInfo | boolValue;

            return packedInfo;
        }

        /// <summary>
        /// Returns the type as its plain number with no other bits set.
        /// </summary>
        private uint PackPackageTypeType(NetworkPackageType packageType)
        {
            uint packedInfo = 0;

            intValue = Convert.ToUInt32(packageType);
            packedInfo = packedInfo | intValue;

            return packedInfo;
        }

        /// <summary>
        /// Builds the racing word: time in bits 16-31, host and client gate in 12-15 and 8-11, host
        /// and client give-up in bits 7 and 6, four request or transfer bits in 5 down to 2, and
        /// host and client ready in bits 1 and 0. UnpackRacingInfo reads the same positions. Gate
        /// numbers are not masked and must stay 0 to 15; time above 65535 loses its upper bits.
        /// </summary>
        private uint PackRacingInfo(Racing race, GameState gameState, bool iAmHost)
        {
            // pulsator flips on every race packet built, so a pending place time goes out in every
            // second race packet and the running race time in the others.
            pulsator = !pulsator;


            uint packedInfo = 0;

            // 16 bit -> 0 ... 65535 s
            if ((race.mu_needToTransferFirstPlace == true) && (pulsator == true))
            {
                tempInt = Convert.ToUInt32(race.firstPlaceTime);
            }
            else if ((race.mu_needToTransferSecondPlace == true) && (pulsator == true))
            {
                tempInt = Convert.ToUInt32(race.SecondPlaceTime);
            }
            else
            {
                tempInt = Convert.ToUInt32(race.multiplayer_Time);
            }
            packedInfo = packedInfo | tempInt;
            packedInfo <<= 4;

            // 4 bit 0 -> 9 count information for gates
            tempInt = Convert.ToUInt32(race.multiplayer_currentHostGate);
            packedInfo = packedInfo | tempInt;
            packedInfo <<= 4;
            tempInt = Convert.ToUInt32(race.multiplayer_currentClientGate);
            packedInfo = packedInfo | tempInt;
            packedInfo <<= 1;

            // 1  bit
            boolValue = Convert.ToUInt32(race.multiplayer_HostGivesUp);
            packedInfo = packedInfo | boolValue;
            packedInfo <<= 1;
            boolValue = Convert.ToUInt32(race.multiplayer_ClientGivesUp);
            packedInfo = packedInfo | boolValue;

            // 1  bit
            if ((race.mu_needToTransferFirstPlace == true) && (pulsator == true))
            {
                boolValue = Convert.ToUInt32(true);
            }
            else
            {
                boolValue = Convert.ToUInt32(race.multiplayer_LocalRacingRequest);
            }
            
            packedInfo <<= 1;
            packedInfo = packedInfo | boolValue;

            // 1  bit          
            if ((race.mu_needToTransferSecondPlace == true) && (pulsator == true))
            {
                boolValue = Convert.ToUInt32(true);
            }
            else
            {
                boolValue = Convert.ToUInt32(race.multiplayer_LocalRacingRequestResponse);
            }
            
            packedInfo <<= 1;
            packedInfo = packedInfo | boolValue;

            // 1  bit
            if (race.mu_receivedFirstPlace == true)
            {
                boolValue = Convert.ToUInt32(true);
            }
            else
            {
                boolValue = Convert.ToUInt32(race.multiplayer_LocalRacingRequestAccepted);
            }
                        
            packedInfo <<= 1;
            packedInfo = packedInfo | boolValue;

            // 1  bit
            if (race.mu_receivedSecondPlace == true)
            {
                boolValue = Convert.ToUInt32(true);
            }
            else
            {
                boolValue = Convert.ToUInt32(race.multiplayer_LocalRacingRequestDenied);
            }
                        
            packedInfo <<= 1;
            packedInfo = packedInfo | boolValue;

            // send special information for Host


            if ((iAmHost == true) && (race.countdown.signalLastMinute == true) && (gameState.GeneralStatus == GameStati.MenusActive))
            {
                boolValue = Convert.ToUInt32(true);
            }
            else
            {
                boolValue = Convert.ToUInt32(race.multiplayer_HostReady);
            }
            packedInfo <<= 1;
            packedInfo = packedInfo | boolValue;

            // 1  bit
            if ((iAmHost == false) && (race.countdown.signalLastMinute == true) && (gameState.GeneralStatus == GameStati.MenusActive))
            {
                boolValue = Convert.ToUInt32(true);
            }
            else
            {
                boolValue = Convert.ToUInt32(race.multiplayer_ClientReady);
            }
            packedInfo <<= 1;
            packedInfo = packedInfo | boolValue;

            return packedInfo;
        }

        /// <summary>
        /// Reverses PackVaDamage; with the flag clear the value bits arrive as zero, so vaDamage
        /// reads 0.
        /// </summary>
        private void UnpackVaDamage(ref AircraftPose aircraftPose, uint vaDamageInformation)
        {
            // bit 6
            decode = vaDamageInformation;
            decode >>= 6;
            decode &= 1;

            aircraftPose.vaDamageHostStatus = Convert.ToBoolean(decode);

            // bit 0 - 5
            decode = vaDamageInformation;
            decode &= 0x3f;
            aircraftPose.vaDamage = Convert.ToSingle(decode);
            aircraftPose.vaDamage = aircraftPose.vaDamage / 50.0f;
        }

        /// <summary>
        /// Reverses PackClientMisses, giving two values from 0 to 2.55 in steps of 0.01.
        /// </summary>
        private void UnpackClientMisses(ref MultiplayerInfo multiplayerInfo, uint receivedClientMisses)
        {
            decode = receivedClientMisses;
            decode >>= 8;
            decode &= 0xFF;
            multiplayerInfo.clientMisses = Convert.ToSingle(decode) / 100.0f;

            decode = receivedClientMisses;
            decode &= 0xFF;
            multiplayerInfo.clientMissesLarge = Convert.ToSingle(decode) / 100.0f;
        }

        /// <summary>
        /// Each side takes from the peer's word only the fields the peer owns: the client takes the
        /// gates and the host's give-up and ready bits, the host takes the client's give-up and
        /// ready bits, and both take the time and bits 5 to 2. raceActive decides whether those
        /// four bits fill the transfer flags or the request flags; the other set keeps its previous
        /// values.
        /// </summary>
        private void UnpackRacingInfo(ref MultiplayerInfo multiplayerInfo, uint receivedRacingInfo, bool iAmHost, bool raceActive)
        {
            // 16 bit -> 0 ... 65535 s
            decode = receivedRacingInfo;
            decode >>= 16;
            decode &= 0xFFFF;
            multiplayerInfo.hostTime = Convert.ToInt32(decode);

            if (!iAmHost)
            {
                // 4 bit 0 -> 9 count information for gates
                decode = receivedRacingInfo;
                decode >>= 12;
                decode &= 0xF;
                multiplayerInfo.currentHostGate = Convert.ToInt32(decode);

                decode = receivedRacingInfo;
                decode >>= 8;
                decode &= 0xF;
                multiplayerInfo.currentClientGate = Convert.ToInt32(decode);

                // 1  bit
                decode = receivedRacingInfo;
                decode >>= 7;
                decode &= 1;
                multiplayerInfo.HostGivesUp = Convert.ToBoolean(decode);
            }

            if (iAmHost)
            {
                // 1  bit
                decode = receivedRacingInfo;
                decode >>= 6;
                decode &= 1;
                multiplayerInfo.ClientGivesUp = Convert.ToBoolean(decode);

            }

            // 1  bit 
            decode = receivedRacingInfo;
            decode >>= 5;
            decode &= 1;
            if (raceActive)
            {
                multiplayerInfo.SendingFirstTime = Convert.ToBoolean(decode);
            }
            else
            {
                multiplayerInfo.RemoteRaceRequest = Convert.ToBoolean(decode);
            }

            // 1  bit
            decode = receivedRacingInfo;
            decode >>= 4;
            decode &= 1;
            if (raceActive)
            {
                multiplayerInfo.SendingSecondTime = Convert.ToBoolean(decode);
            }
            else
            {
                multiplayerInfo.RemoteRaceResponse = Convert.ToBoolean(decode);
            }

            // 1  bit

            decode = receivedRacingInfo;
            decode >>= 3;
            decode &= 1;
            if (raceActive)
            {
                multiplayerInfo.FirstTimeReceived = Convert.ToBoolean(decode);
            }
            else
            {
                multiplayerInfo.RemoteRaceAccept = Convert.ToBoolean(decode);
            }
            
            // 1  bit
            decode = receivedRacingInfo;
            decode >>= 2;
            decode &= 1;
            if (raceActive)
            {
                multiplayerInfo.SecondTimeReceived = Convert.ToBoolean(decode);
            }
            else
            {
                multiplayerInfo.RemoteRaceDecline = Convert.ToBoolean(decode);
            }                       

            if (!iAmHost)
            {
                // 1 bit
                decode = receivedRacingInfo;
                decode >>= 1;
                decode &= 1;
                multiplayerInfo.HostReady = Convert.ToBoolean(decode);
            }

            if (iAmHost)
            {
                // 1  bit
                decode = receivedRacingInfo;
                decode &= 1;
                multiplayerInfo.ClientReady = Convert.ToBoolean(decode);
            }
        }

        private void UnpackControlSurfaces(ref AircraftControlSettings aircraftControls, uint ControlSurfaces)
        {
            decode = ControlSurfaces;
            // Shifts of 26, 20, 14 and 8 bring each 6-bit field to the bottom before the mask and
            // offset are removed.
            decode >>= 32 - 6;   // only aileron
            decode &= 0x3f;
            aircraftControls.aileron = Convert.ToSingle(decode);
            aircraftControls.aileron -= 30.0f;

            decode = ControlSurfaces;
            decode >>= 32 - 6 * 2;   // only elevator
            decode &= 0x3f;
            aircraftControls.elevator = Convert.ToSingle(decode);
            aircraftControls.elevator -= 30.0f;

            decode = ControlSurfaces;
            decode >>= 32 - 3 * 6;   // only rudder
            decode &= 0x3f;
            aircraftControls.rudder = Convert.ToSingle(decode);
            aircraftControls.rudder -= 30.0f;

            decode = ControlSurfaces;
            decode >>= 32 - 4 * 6;
            decode &= 0x3f;
            aircraftControls.flaps = Convert.ToSingle(decode);
            aircraftControls.flaps -= 60.0f;

            decode = ControlSurfaces;
            decode >>= 4;
            decode &= 0xf;
            aircraftControls.brakeLeft = Convert.ToInt32(Convert.ToSingle(decode) * 6.7f);

            decode = ControlSurfaces;
            decode &= 0xf;
            aircraftControls.brakeRight = Convert.ToInt32(Convert.ToSingle(decode) * 6.7f);
        }

        /// <summary>
        /// Reads the low 3 bits of a packet's first word; a 7 casts to a number outside the enum,
        /// which matches no branch of either reader.
        /// </summary>
        private NetworkPackageType GetPackageType(uint PowerTrimContact)
        {
            decode = PowerTrimContact;
            decode &= 0x7;
            return ((NetworkPackageType)decode);
        }

        /// <summary>
        /// Reverses PackPowerTrimContactType apart from the type bits, which GetPackageType reads
        /// instead.
        /// </summary>
        private void UnpackPowerTrimContact(ref AircraftPose aircraftPose, ref AircraftControlSettings aircraftControlSettings, uint PowerTrimContact)
        {
            // power
            decode = PowerTrimContact; 
            decode >>= 32 - 8;   // only power
            decode &= 0xff;
            aircraftControlSettings.powerPercentage = Convert.ToSingle(decode);
            aircraftControlSettings.powerPercentage = aircraftControlSettings.powerPercentage / 100;

            // trim
            decode = PowerTrimContact;
            decode >>= 32 - 16;   // only trim
            decode &= 0xff;
            aircraftControlSettings.trim = Convert.ToSingle(decode);
            aircraftControlSettings.trim = aircraftControlSettings.trim - 128.0f;

            // replayRequest
            decode = PowerTrimContact;
            decode >>= 32 - 17;   // only replayRequest
            decode &= 1;
            aircraftControlSettings.replayRequest = Convert.ToBoolean(decode);

            // pause
            decode = PowerTrimContact;
            decode >>= 32 - 18;   // only pause
            decode &= 1;
            aircraftControlSettings.pause = Convert.ToBoolean(decode);

            // resetRequest
            decode = PowerTrimContact;
            decode >>= 32 - 19;   // only resetRequest
            decode &= 1;
            aircraftControlSettings.resetRequest = Convert.ToBoolean(decode);

            decode = PowerTrimContact;
            decode >>= 32 - 20;   // only smoke
            decode &= 1;
            aircraftControlSettings.smoke = Convert.ToBoolean(decode);

            // fire
            decode = PowerTrimContact;
            decode >>= 32 - 21;   // only fire
            decode &= 1;
            aircraftControlSettings.fire = Convert.ToBoolean(decode);

            // resetRequestAcc
            decode = PowerTrimContact;
            decode >>= 32 - 22;   // only resetRequestAcc
            decode &= 1;
            aircraftControlSettings.resetRequestAcc = Convert.ToBoolean(decode);

            decode = PowerTrimContact;
            decode >>= 3;   // only gear
            decode &= 127;
            aircraftControlSettings.gear = Convert.ToSingle(decode) / 127.0f;
        }

        private void MultiThreaded_ReadIncomingPackets(LocalNetworkGamer gamer)
        {
        }

        UInt32 boolValue;
        UInt32 intValue;

        /// <summary>
        /// Drains every packet waiting for this gamer. Local packets are skipped; for a remote one
        /// the type in its first word decides whether it is a game packet, and only game packets
        /// are decoded, in the peer's layout, and counted for timing. Any other packet is left
        /// after its first word. If no game packet arrived in this call, elapsed time and the frame
        /// counter grow.
        /// </summary>
        private void ReadIncomingPackets(LocalNetworkGamer gamer, GameTime gameTime, AircraftObject aircraft, AircraftObject opponentAircraft, bool raceActive, bool ignoreIncomingDamage)
        {
            networkDataAvailable = false;

            while (gamer.IsDataAvailable)
            {
                bool packageModeChange = false;

                // ReceiveData loads the next packet into the shared reader and names its sender.
                gamer.ReceiveData(packetReader, out sender);

                if (sender.IsLocal)
                {
                    // Discard packets sent locally.
                    continue;
                }
                else
                {
                    // Latency is taken as half the round trip; an 80 ms round trip gives 40 ms.
                    networkLatency = System.TimeSpan.FromTicks( sender.RoundtripTime.Ticks / 2 );
                }                

                if (Host == true)
                {
                    uint powerTrimContact = 0;
                    uint controlSurfaces = 0;
                    NetworkPackageType packageType;

                    {
                        powerTrimContact = packetReader.ReadUInt32();

                        packageType = GetPackageType(powerTrimContact);
                        lastRec = packageType;
                        if ((packageType == NetworkPackageType.Game) || (packageType == NetworkPackageType.GameRace) || (packageType == NetworkPackageType.GameDamage) || (packageType == NetworkPackageType.GameRaceDamage))
                        {
                            UnpackPowerTrimContact(ref ClientAircraftPose, ref ClientAircraftControls, powerTrimContact);

                            controlSurfaces = packetReader.ReadUInt32();
                            UnpackControlSurfaces(ref ClientAircraftControls, controlSurfaces);

                            UnpackClientMisses(ref multiplayerInfo, packetReader.ReadUInt32());

                            if (packageType == NetworkPackageType.GameRace || packageType == NetworkPackageType.GameRaceDamage)
                            {
                                UnpackRacingInfo(ref multiplayerInfo, packetReader.ReadUInt32(), true, raceActive);
                            }
                            else
                            {
                                // A game packet without a racing word clears the four request
                                // flags, so on the host a request stays set only while the client
                                // keeps sending race packets.
                                multiplayerInfo.RemoteRaceAccept = false;
                                multiplayerInfo.RemoteRaceDecline = false;
                                multiplayerInfo.RemoteRaceRequest = false;
                                multiplayerInfo.RemoteRaceResponse = false;
                            }
                        }
                        else
                        {
                            packageModeChange = true;
                        }
                    }
                }
                else
                {
                    uint powerTrimContact = 0;
                    uint controlSurfaces = 0;
                    NetworkPackageType packageType;

                    {
                        powerTrimContact = packetReader.ReadUInt32();
                        controlSurfaces = 0;
                        packageType = GetPackageType(powerTrimContact);
                        lastRec = packageType;
                        if ((packageType == NetworkPackageType.Game) || (packageType == NetworkPackageType.GameRace) || (packageType == NetworkPackageType.GameDamage) || (packageType == NetworkPackageType.GameRaceDamage))
                        {
                            UnpackPowerTrimContact(ref HostAircraftPose, ref HostAircraftControls, powerTrimContact);

                            controlSurfaces = packetReader.ReadUInt32();
                            UnpackControlSurfaces(ref HostAircraftControls, controlSurfaces);

                            HostAircraftPose.startVelocity = packetReader.ReadVector3();
                            HostAircraftPose.startAngVelocity = packetReader.ReadVector3();
                            HostAircraftPose.startPosition = packetReader.ReadVector3();
                            HostAircraftPose.startOrientation = packetReader.ReadQuaternion();

                            ClientAircraftPose.startVelocity = packetReader.ReadVector3();
                            ClientAircraftPose.startAngVelocity = packetReader.ReadVector3();
                            ClientAircraftPose.startPosition = packetReader.ReadVector3();
                            ClientAircraftPose.startOrientation = packetReader.ReadQuaternion();

                            UnpackVaDamage(ref ClientAircraftPose, packetReader.ReadUInt32());

                            // The first damage word is the host aircraft's and the second the
                            // client's; a zero word clears the matching damage array, which on the
                            // client is opponentAircraft for the host and aircraft for itself.
                            if (packageType == NetworkPackageType.GameDamage || packageType == NetworkPackageType.GameRaceDamage)
                            {
                                HostAircraftPose.damage = packetReader.ReadUInt32();
                                ClientAircraftPose.damage = packetReader.ReadUInt32();

                                if (HostAircraftPose.damage == 0)
                                {
                                    opponentAircraft.ResetPhysicsBoolArray();
                                }

                                if (ClientAircraftPose.damage == 0)
                                {
                                    aircraft.ResetPhysicsBoolArray();
                                }

                                // Ignoring damage zeroes the stored words only after the reset
                                // checks, so a zero word still clears the arrays.
                                if (ignoreIncomingDamage == true)
                                {
                                    HostAircraftPose.damage = 0;
                                    ClientAircraftPose.damage = 0;
                                }
                            }
                            else
                            {
                                // The host sends no damage words when both are zero or its replay
                                // is running, and the client then clears both arrays and words.
                                aircraft.ResetPhysicsBoolArray();
                                opponentAircraft.ResetPhysicsBoolArray();
                                HostAircraftPose.damage = 0;
                                ClientAircraftPose.damage = 0;
                            }

                            if (packageType == NetworkPackageType.GameRace || packageType == NetworkPackageType.GameRaceDamage)
                            {
                                UnpackRacingInfo(ref multiplayerInfo, packetReader.ReadUInt32(), false, raceActive);
                            }
                        }
                        else
                        {
                            packageModeChange = true;
                        }
                    }
                }

                // Only a decoded game packet restarts the gap timing; maxElapsedTime gets the time
                // since the last one including this frame.
                if (packageModeChange == false)
                {
                    // set up statistic for time till new packet arrival
                    networkDataAvailable = true;
                    maxElapsedTime = elapsedTime + gameTime.ElapsedGameTime;
                    elapsedTime = TimeSpan.Zero;
                    networkFrameCounter = 0;
                }
            }

            if (networkDataAvailable == false)
            {
                elapsedTime += gameTime.ElapsedGameTime;
                networkFrameCounter += 1;
            }
        }

        // Handles receiving data packets while waiting for user input.
        private void ReadIncomingTestPackets(LocalNetworkGamer gamer, GameTime gameTime)
        {
            // Raised once any remote packet arrives in this call, so the frame counter and elapsed
            // time grow only on calls that receive none.
            bool packageModeChange = false;

            while (gamer.IsDataAvailable)
            {
                NetworkGamer sender;

                gamer.ReceiveData(packetReader, out sender);

                if (sender.IsLocal)
                {
                    // Discard packets sent locally.
                    continue;
                }
                else
                {
                    networkLatency = System.TimeSpan.FromTicks( sender.RoundtripTime.Ticks / 2 );
                }

                uint test;
                Vector3 dummyVelocity; Vector3 dummyAngularVelocity; Vector3 dummyPosition; Quaternion dummyOrientation;
                // Only the two handshake formats are decoded further; any other type, such as a
                // Part 2 or game packet, stops after the type word but still counts for the timing
                // below.
                test = packetReader.ReadUInt32();
                if (GetPackageType(test) == NetworkPackageType.TestNetworkSessionPart1)
                {
                    // A Part 1 packet switches this side into compatibility mode too, so the next
                    // handshake it sends uses the same older format.
                    compatibilityMode = true;
                    testPacketReceived = true;

                    Opponent_BytesPerSecondUpStream = packetReader.ReadInt32();
                    Opponent_BytesPerSecondDownStream = packetReader.ReadInt32();
                    readyToStartReceived = packetReader.ReadBoolean();
                    dummyVelocity = packetReader.ReadVector3();
                    dummyAngularVelocity = packetReader.ReadVector3();
                    dummyPosition = packetReader.ReadVector3();
                    dummyOrientation = packetReader.ReadQuaternion();
                }
                else if (GetPackageType(test) == NetworkPackageType.CreateSession)
                {
                    // A CreateSession packet switches back to the newer format and brings the
                    // peer's joiner decision, version and readiness.
                    compatibilityMode = false;
                    testPacketReceived = true;

                    Opponent_JoinerIsHost = packetReader.ReadBoolean();
                    Opponent_IAmTheJoiner = packetReader.ReadBoolean();
                    Opponent_JoinerDecisionFinal = packetReader.ReadBoolean();
                    opponentVersion = packetReader.ReadInt32();
                    readyToStartReceived = packetReader.ReadBoolean();
                    dummyVelocity = packetReader.ReadVector3();
                    dummyAngularVelocity = packetReader.ReadVector3();
                    dummyPosition = packetReader.ReadVector3();
                    dummyOrientation = packetReader.ReadQuaternion();
                }

                packageModeChange = true;
                maxElapsedTime = elapsedTime + gameTime.ElapsedGameTime;
                networkTimeToNextPackageAverage.AddValue(maxElapsedTime.Milliseconds);
                // The recorded gap counts the arrival frame: with packets every second frame the
                // counter stands at 1 on arrival and 2 is added; a second packet in the same call
                // adds 1.
                networkFramesBetweenPackageAverage.AddValue(networkFrameCounter+1);
                elapsedTime = TimeSpan.Zero;
                networkFrameCounter = 0;
            }

            if (packageModeChange == false)
            {
                elapsedTime += gameTime.ElapsedGameTime;
                networkFrameCounter += 1;
            }
        }
    }
}
