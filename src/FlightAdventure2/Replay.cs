/*
 * Records an aircraft frame by frame into fixed-size ring buffers, replays those frames onto an
 * aircraft and race object, and saves or loads a stretch of them on a background thread. Record
 * packs each frame's readings into bit fields and stores damaged parts in two linked rings;
 * SetPlaneForFrame and the Get...ForFrame methods unpack them. Positions move between three levels
 * through the Get_..._With_... methods: region-relative (suffix _NR), normalized from the oldest
 * kept frame, and array index. File threads share byteBuffer, fileProgress and the result flags
 * with the game thread, which polls CheckSavingFinished and CheckLoadingFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using System.Threading;


namespace FlightAdventure2
{
    /// <summary>
    /// Holds one aircraft's recording; a second instance linked through opponentReplay lets saving
    /// and loading carry both aircraft in one file.
    /// </summary>
    public class Replay
    {
        #region Declarations

        /// <summary>
        /// Size of the frames ring and the modulus GetFrameAge works in; at the 1/30 s frame time
        /// set in Init, 50000 frames last about 27.8 minutes.
        /// </summary>
        public const int frameCount = 50000;  // approx. 27 minutes

        /// <summary>
        /// Length of the frameParts ring; a frame whose PlanePartsIndex is not below this value has
        /// no damaged parts, and Init and Record store this value plus one for such frames.
        /// </summary>
        private const int framePartsCount = 10000; // max number of frames where plane parts occurred

        /// <summary>
        /// Its arrays are read and filled directly whenever the opponent flag is set, so it must be
        /// assigned before saving or loading with that flag.
        /// </summary>
        public Replay opponentReplay;

        /// <summary>
        /// Replaced in Init, when clearRecoverData is set, by an object with one damage flag per
        /// structure element for each aircraft.
        /// </summary>
        public ReplayRecoverData replayRecoverData;

        /// <summary>
        /// Container name for the next file action, copied from the GuideInteraction on the game
        /// thread so the background thread reads only this field.
        /// </summary>
        private string storageName;
        /// <summary>
        /// BackgroundSave overwrites this with the descriptions file name once the replay file is
        /// written, so LoadCurrentSlot and SaveInCurrentSlot set it again for each ordinary slot.
        /// </summary>
        private string filename;

        /// <summary>
        /// Ring of recorded frames by array index; Record writes at currentFrame and playback reads
        /// through Get_Final_With_NormalizedRegion.
        /// </summary>
        public ReplayFrame[] frames;
        /// <summary>
        /// Ring of damage bitmasks; each entry's partPositionIndex_Control keeps the
        /// framePartPositions start index in its upper 16 bits and the recording frame's array
        /// index in its lower 16 bits, so playback can tell whether the entry still belongs to the
        /// frame asking for it.
        /// </summary>
        private ReplayFramePlaneParts[] frameParts;
        /// <summary>
        /// Ring of per-part transforms; each damaged element of a frame takes one consecutive
        /// entry, and Control_Age keeps the owning frameParts index in its upper 16 bits and the
        /// frame index in its lower 16 bits.
        /// </summary>
        private ReplayFramePlanePartPositions[] framePartPositions;

        /// <summary>
        /// Parallel arrays of maxCrashes entries; NewCrash writes one slot of each at index
        /// crashPointer - 1.
        /// </summary>
        private Vector3[] crashPositions;
        private Vector2[] crashPositionsWater2;
        private Vector2[] crashPositionsWater3;
        private int[] crashFrames;
        private CrashType[] crashTypes;
        /// <summary>
        /// One-based number of the last written crash slot; zero means no crash has been recorded
        /// since Init or the last file load.
        /// </summary>
        private int crashPointer;
        /// <summary>
        /// One-based slot read by the crash getters; while it is zero they report no crash and
        /// return defaults.
        /// </summary>
        private int crashReplayPointer;

        /// <summary>
        /// Set to 1/30 second by Init.
        /// </summary>
        private TimeSpan frameTime;

        /// <summary>
        /// The first maxFiles entries hold the slot names shown to the player, the next maxFiles
        /// hold one marker per slot: "0" for empty and "2" once SaveInCurrentSlot has used the
        /// slot, which LoadCurrentSlot checks.
        /// </summary>
        public string[] fileDescriptions;

        /// <summary>
        /// Play clears this, and SetNextCurrentReplayFrame sets it again at the end of the region
        /// unless continousReplay is on.
        /// </summary>
        public bool paused = true;
        public bool replayActive = false;  // currently running in replay-mode

        public bool networkReplayRequest = false;  // a server-client replay handshake
        public int networkReplayRequestCounter = 0;

        /// <summary>
        /// Used by the single-frame methods so a frame is assembled whole before it is stored into
        /// frames.
        /// </summary>
        private ReplayFrame tempFrame;  // buffer for getting frames from memory to file or vice versa

        #region Buffers & Structures & Settings for File Saving and Loading

        /// <summary>
        /// True from the start of a save thread until CheckSavingFinished has collected its result.
        /// </summary>
        public bool savingActive = false;  // used for thread control
        /// <summary>
        /// Written last by the background thread in its finally block; volatile so the game thread
        /// polling it sees the write without a lock.
        /// </summary>
        private volatile bool savingFinished = false;  // used for thread control
        /// <summary>
        /// Set false by the background thread on any failure; CheckSavingFinished reads it only
        /// after savingFinished is true.
        /// </summary>
        public bool savingOK = false;  // used for inter-thread info exchange

        public bool loadingActive = false;  // used for thread control
        private volatile bool loadingFinished = false;  // used for thread control
        public bool loadingOK = false;  // used for inter-thread info exchange

        /// <summary>
        /// Shared scratch buffer handed in through Init; one block is filled and written at a time,
        /// so it must hold the largest block, 160 frames of 64 bytes, i.e. 10240 bytes.
        /// </summary>
        private byte[] byteBuffer;

        /// <summary>
        /// Storage device captured on the game thread for the next container open.
        /// </summary>
        private StorageDevice tempFileDevice = null;

        /// <summary>
        /// A new thread is created for each load or save and never joined; completion is signalled
        /// only through the finished flags.
        /// </summary>
        private Thread BackgroundFileAction = null;

        #endregion

        // Display Support & General Parametrization

        public volatile float fileProgress = 0f;  // used for displaying file progress

        /// <summary>
        /// Next slot to fill in frameParts; wraps to 0 after framePartsCount - 1.
        /// </summary>
        public int framePartsIndex = 0;
        /// <summary>
        /// 32000 entries, exactly the 160 blocks of 200 that SaveReplayRegion writes and
        /// ReadReplayRegion reads back.
        /// </summary>
        private int framePartPositionsCount = 16000 * 2;  // 10 seconds of replay with 10 damage elements, then overwrite ring-buffer
        /// <summary>
        /// AddFramePartPositionsFrame jumps this back to 0 when a frame's parts would not fit
        /// before the end, so one frame's entries are never split across the wrap.
        /// </summary>
        public int framePartPositionsIndex = 0;

        /// <summary>
        /// Wraps to 0 after lastPossibleFrame; its value also goes into the lower 16 bits of the
        /// damage control words, which the largest index, 49999, fits.
        /// </summary>
        public int currentFrame = 0;  // the next frame to be recorded into memory
        /// <summary>
        /// Array index of the oldest kept frame, i.e. normalized position 0; it stays 0 until the
        /// ring has been filled once, then follows currentFrame.
        /// </summary>
        public int currentStart = 0;

        /// <summary>
        /// Highest array index written so far; GetLength_Normalized returns this plus one.
        /// </summary>
        public int lastFrame = 0;  // the last recorded frame

        /// <summary>
        /// Record wraps currentFrame to 0 once it passes this index.
        /// </summary>
        public int lastPossibleFrame = 49999;  // 49999 is index of last possible frame to be rea according to actual replay length

        public bool replayRegionDefined = false;  // indicates if replayRegionStart and replayRegionEnd are set
        public bool replayRegionEndDefined = false;  // differentiates between we have ony a start position(defined as key C) or we have a start and end defined (defined as keys C and V)
        public int replayRegionStart = 0;  // carries normalized frame number of start position of the currently runnning replay run
        public int replayRegionEnd = 0;  // carries normalized frame number of end position of the currently runnning replay run; will be set in any case

        public int currentReplayFrame_NR = 0;  // the next frame to prepare for replay, 
        // not the access position of the replayed frame! use Get_Final_With_NormalizedRegion for that

        private float fractionBuffer = 0f;  // accumulates little frame to frame forward/backward jumps during slowed replay, so we do not get jerky replays

        // temporary integers
        private uint aileron = 0;
        /// <summary>
        /// Scratch fields for packing and unpacking; speed also keeps the last unpacked speed that
        /// GetReplayAircraftSpeed returns.
        /// </summary>
        private uint elevator = 0;
        private uint rudder = 0;
        private uint flaps = 0;
        private uint pitch = 0;
        private uint roll = 0;
        private uint speed = 0;
        private uint power = 0;
        private uint trim = 0;
        private uint stall = 0;
        private uint frameParticleCount = 0;
        private uint groundContactRight = 0; 
        private uint groundContactLeft = 0;
        private uint groundContactFront = 0;
        private uint opponentVisible = 0;
        private uint gearUpState = 0;
        private uint leftMainGear = 0;
        private uint rightMainGear = 0;
        private uint frontGear = 0;
        private uint frontGearRotation = 0;
        private uint raceLightBase = 0;
        private uint raceLightNo = 0;
        private uint raceActive = 0;
        private uint crashPointer32 = 0;
        /// <summary>
        /// Single scratch field reused by every unpacking method, so calls running at the same time
        /// would overwrite each other's intermediate value.
        /// </summary>
        private uint decode = 0;

        /// <summary>
        /// Sizes all five crash arrays in Init.
        /// </summary>
        private int maxCrashes = byte.MaxValue;  // only 255 crashes are saved

        /// <summary>
        /// Cleared at the start of each SetPlaneForFrame and set when the damage data for the shown
        /// frame no longer belongs to it: pPMLevel1 for a frameParts mismatch, pPMLevel2 for a
        /// framePartPositions mismatch.
        /// </summary>
        public bool planePartsMismatch = false;
        public bool pPMLevel1 = false;
        public bool pPMLevel2 = false;

        /// <summary>
        /// Offset added to the frame-based value in GetWaterTimer.
        /// </summary>
        public float waterTimer = 0f;



        public bool optionsMenuActive = false;
        public bool replayRegionSetActive = false;
        public bool replayRegionASet = false;
        public bool replayRegionBSet = false;

        public bool replayOptionSelected = false;
        /// <summary>
        /// Cycles through 0..3 via NextReplayOption and PreviousReplayOption.
        /// </summary>
        public int replayOptionsSelection = 0;

        /// <summary>
        /// When set, SetNextCurrentReplayFrame loops from the last region frame back to 0 instead
        /// of stepping back and pausing.
        /// </summary>
        public bool continousReplay = false;

        public bool LoadingFileDescriptionsError = false;

        /// <summary>
        /// Set by PrepareForSaving and PrepareForLoading on every call, whatever the sign-in state
        /// turned out to be.
        /// </summary>
        public bool SignInRequestForSave = false;
        public bool SignInRequestForLoad = false;

        public bool replaySaveScreenActive = false;
        public bool replayLoadScreenActive = false;
        public bool replayInfoAvailable = false;
        /// <summary>
        /// Set by the first SaveInCurrentSlot call, which opens the name prompt; while it is set,
        /// the next call performs the save.
        /// </summary>
        public bool replayNameRequestActive = false;

        /// <summary>
        /// Number of named save slots; the load screen also offers index maxFiles as one extra
        /// slot.
        /// </summary>
        public int maxFiles = 8;
        public int fileSlot = 0;


        /// <summary>
        /// Set when ReadReplayRegion has replaced the frames; StopReplay then reinitialises the
        /// recording.
        /// </summary>
        public bool currentReplayIsFromFile = false;

        public bool lastFrameNoCrash = false;
        public float lastFramePosition = 0f;

        /// <summary>
        /// With testingEnabled, the two trigger flags make SaveReplayRegion or ReadReplayRegion
        /// throw an IOException at part-position block 50, driving the failure path.
        /// </summary>
        public bool testingEnabled = false;
        public bool testingTriggerLoadFail = false;
        public bool testingTriggerSaveFail = false;

        /// <summary>
        /// Length of the damage flag arrays created for replayRecoverData in Init.
        /// </summary>
        public int damagedStructureElementsCount = 28;

        /// <summary>
        /// Record keeps the current damage bitmask and its bit count here between
        /// CalculateFrameParts and AddFramePartsFrame.
        /// </summary>
        uint testFrameParts = 0;
        uint testFramePartsCount = 0;

        /// <summary>
        /// Set by the most recent Get_Normalized_With_NormalizedRegion call when the requested
        /// position had to be wrapped into the region; each later mapping call overwrites it.
        /// </summary>
        private bool indicateRegionOverrun = false;

        /// <summary>
        /// Signed cursor step of the last SetNextCurrentReplayFrame or
        /// SetNextCurrentReplayFrameDirect call, counted across any wrap.
        /// </summary>
        public int lastFrameDelta = 0;






        #endregion


        #region Constructor

        /// <summary>
        /// Fills the slot descriptions with the empty defaults; the recording arrays are created
        /// only by Init, which must run before Record or any playback method.
        /// </summary>
        public Replay()
        {
            fileDescriptions = new string[this.maxFiles * 2];
            for (int c = 0; c < this.maxFiles; c++)
            {
                this.fileDescriptions[c] = Properties.Strings.Empty;
            }
            for (int c = this.maxFiles; c < this.maxFiles * 2; c++)
            {
                this.fileDescriptions[c] = "0";
            }
        }

        #endregion

        #region File Management

        /// <summary>
        /// Writes all 2 × maxFiles description strings in BinaryWriter's length-prefixed string
        /// format; returns false if any write throws, by which point some strings may already be in
        /// the stream.
        /// </summary>
        public bool SaveDescriptions(ref BinaryWriter writer)
        {
            bool ret = false;
            try
            {
                for (int c = 0; c < this.maxFiles * 2; c++)
                {
                    writer.Write(this.fileDescriptions[c]);
                }
            }
            catch (Exception)
            {
                ret = true;
            }
            return !ret;
        }

        /// <summary>
        /// Reads the 16 strings in the order SaveDescriptions writes them; on an exception it
        /// returns false and the array keeps whatever was read up to that point.
        /// </summary>
        public bool ReadDescriptions(ref BinaryReader reader)
        {
            bool exeption = false; 
            try
            {
                for (int c = 0; c < this.maxFiles * 2; c++)
                {
                    this.fileDescriptions[c] = reader.ReadString();
                }
            }
            catch (Exception)
            {
                exeption = true;
            }
            return !exeption;
        }

        /// <summary>
        /// Restores the defaults the constructor sets; ShowLoadScreen and ShowSaveScreen call it
        /// when no descriptions file exists in the container.
        /// </summary>
        public void ResetDescriptions()
        {
            for (int c = 0; c < this.maxFiles; c++)
            {
                this.fileDescriptions[c] = Properties.Strings.Empty;
            }
            for (int c = this.maxFiles; c < this.maxFiles * 2; c++)
            {
                this.fileDescriptions[c] = "0";
            }
        }

        /// <summary>
        /// Packs frameCount frames, starting at region-relative position frameIndex, into
        /// byteBuffer as 16 four-byte fields per frame (64 bytes) in BitConverter's machine byte
        /// order, and returns the byte count. The field order must match
        /// Read_FillByteBufferStandardFrame.
        /// </summary>
        private int Write_FillByteBufferStandardFrame(int frameIndex, int frameCount, bool fromOpponentFrames)
        {
            int writtenBytes= 0;
            ReplayFrame[] arrayToSave;
            if (fromOpponentFrames)
            {
                arrayToSave = this.opponentReplay.frames;
            }
            else
            {
                arrayToSave = this.frames;
            }
            int firstFrame = frameIndex;  // region-relative number of the first frame to write
            // Each position is mapped through the replay whose array is read, but always offset by
            // this instance's replayRegionStart, so both recordings are walked over the same
            // normalized positions. Example: region start 300, firstFrame 160 and c 5 ask
            // Get_Final_With_Normalized for normalized position 465.
            for (int c = 0; c < frameCount; c++)
            {
                // frameIndex + c addresses the ring slot holding region frame firstFrame + c
                frameIndex = (fromOpponentFrames ? this.opponentReplay : this).Get_Final_With_Normalized(firstFrame + c + this.replayRegionStart) - c;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].ArtHorizon).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].ControlSurfaces).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].Flags).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].Gear).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].Instruments).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].Orientation.X).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].Orientation.Y).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].Orientation.Z).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].Orientation.W).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].PlanePartsIndex).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].Position.X).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].Position.Y).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].Position.Z).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].RaceInfo).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].smokeDeltas).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].SpeedGroundContact).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
            }
            return writtenBytes;
        }

        /// <summary>
        /// Packs frameParts entries at raw array indices, with no ring mapping, 8 bytes each: the
        /// bitmask, then the control word.
        /// </summary>
        private int Write_FillByteBufferFramePlaneParts(int frameIndex, int frameCount, bool fromOpponentFrames)
        {
            int writtenBytes = 0;
            ReplayFramePlaneParts[] arrayToSave;
            if (fromOpponentFrames)
            {
                arrayToSave = this.opponentReplay.frameParts;
            }
            else
            {
                arrayToSave = this.frameParts;
            }
            for (int c = 0; c < frameCount; c++)
            {
                BitConverter.GetBytes(arrayToSave[frameIndex + c].parts).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].partPositionIndex_Control).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
            }
            return writtenBytes;
        }

        /// <summary>
        /// Packs framePartPositions entries at raw array indices, 44 bytes each: position,
        /// orientation, centre of gravity, then Control_Age.
        /// </summary>
        private int Write_FillByteBufferFramePlanePartPositions(int frameIndex, int frameCount, bool fromOpponentFrames)
        {
            int writtenBytes = 0;
            ReplayFramePlanePartPositions[] arrayToSave;
            if (fromOpponentFrames)
            {
                arrayToSave = this.opponentReplay.framePartPositions;
            }
            else
            {
                arrayToSave = this.framePartPositions;
            }
            for (int c = 0; c < frameCount; c++)
            {
                BitConverter.GetBytes(arrayToSave[frameIndex + c].Position.X).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].Position.Y).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].Position.Z).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].Orientation.X).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].Orientation.Y).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].Orientation.Z).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].Orientation.W).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].CoG.X).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].CoG.Y).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].CoG.Z).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
                BitConverter.GetBytes(arrayToSave[frameIndex + c].Control_Age).CopyTo(this.byteBuffer, writtenBytes);
                writtenBytes += 4;
            }
            return writtenBytes;
        }

        /// <summary>
        /// Writes the current region, or the whole recording when no region is set, as three
        /// sections each led by its block count: standard frames in blocks of 160, then all 10000
        /// frameParts entries in 8 blocks of 1250, then all 32000 part positions in 160 blocks of
        /// 200. Each block is its entry count, byte count and bytes, followed directly by the
        /// opponent's bytes of the same length when saveOpponentAsWell is set. Any exception ends
        /// writing and returns false, leaving a partial stream.
        /// </summary>
        public bool SaveReplayRegion(ref BinaryWriter writer, bool saveOpponentAsWell)
        {
            bool exeption = false;
            try
            {
                int regionLength = this.GetLength_NormalizedRegion();
                int length = regionLength;
                int frameIndex = 0;
                int bytesWritten = 0;
                int fullSets = 0;
                int overhead = 0;
                int remainder = 0;
                int progressCounter = 0;

                // Example: a region of 1000 frames gives remainder 40 and 6 full blocks, so
                // overhead is 1 and the block count written is 7.
                remainder = length % 160;
                fullSets = (length - remainder) / 160;
                if (remainder > 0)
                {
                    overhead = 1;
                }

                // Header fields, read back in this order by ReadReplayRegion.
                writer.Write(regionLength);  // writes RegionLength
                writer.Write(saveOpponentAsWell);  // writes if this file contains the opponents replay
                writer.Write(fullSets + overhead);  // writes block number

                // fileProgress is reported as blocks handled divided by this count plus 167,
                // covering the standard blocks, the 8 part blocks and 159 of the 160 position
                // blocks.
                int lastProgressCounter = fullSets + overhead;

                for (int c = 0; c < fullSets; c++)  // [fullSets x 160] plane frames "full set"
                {
                    // frameIndex stays region-relative here; Write_FillByteBufferStandardFrame
                    // maps each frame into the ring.
                    bytesWritten = Write_FillByteBufferStandardFrame(frameIndex, 160, false);
                    writer.Write(160);
                    writer.Write(bytesWritten);  // writes entry length
                    writer.Write(this.byteBuffer, 0, bytesWritten);  // writes data
                    // The opponent's bytes get no header of their own; the reader reuses the byte
                    // count of the block just read.
                    if (saveOpponentAsWell)
                    {
                        bytesWritten = Write_FillByteBufferStandardFrame(frameIndex, 160, true);
                        writer.Write(this.byteBuffer, 0, bytesWritten);  // writes data
                    }

                    this.fileProgress = Convert.ToSingle(c) / Convert.ToSingle(lastProgressCounter + 8 + 159);
                    frameIndex += 160;
                    length -= 160;
                }
                if (overhead > 0)  // [< 160] plane frames "rest set"
                {
                    // length has been reduced by 160 per full block, so for the 1000-frame example
                    // this rest block carries 40 frames.
                    bytesWritten = Write_FillByteBufferStandardFrame(frameIndex, length, false);
                    writer.Write(length);
                    writer.Write(bytesWritten);  // writes entry length
                    writer.Write(this.byteBuffer, 0, bytesWritten);  // writes data
                    if (saveOpponentAsWell)
                    {
                        bytesWritten = Write_FillByteBufferStandardFrame(frameIndex, length, true);
                        writer.Write(this.byteBuffer, 0, bytesWritten);  // writes data
                    }
                    this.fileProgress = Convert.ToSingle(fullSets) / Convert.ToSingle(lastProgressCounter + 8 + 159);
                }

                progressCounter = fullSets;  // this is just to save time

                // The damage rings are written whole rather than just the region, so the raw
                // indices kept in the frames still point at the same entries after loading.
                writer.Write(8);  // writes block number

                frameIndex = 0;

                for (int c = 0; c < 8; c++)  // [8 x 1250] frame plane parts frames
                {
                    bytesWritten = Write_FillByteBufferFramePlaneParts(frameIndex, 1250, false);
                    writer.Write(1250);
                    writer.Write(bytesWritten);  // writes entry length
                    writer.Write(this.byteBuffer, 0, bytesWritten);  // writes data
                    if (saveOpponentAsWell)
                    {
                        bytesWritten = Write_FillByteBufferFramePlaneParts(frameIndex, 1250, true);
                        writer.Write(this.byteBuffer, 0, bytesWritten);  // writes data
                    }

                    this.fileProgress = Convert.ToSingle(c + progressCounter) / Convert.ToSingle(lastProgressCounter + 8 + 159);
                    frameIndex += 1250;
                    length -= 1250;
                }

                progressCounter += 8;  // this is just to save time

                writer.Write(160);  // writes block number

                frameIndex = 0;

                // 160 × 200 = 32000 entries, the whole framePartPositions ring.
                for (int c = 0; c < 160; c++)  // [160 x 200] frame plane part position frames
                {
                    if (this.testingEnabled)
                    {
                        if (this.testingTriggerSaveFail)
                        {
                            if (c == 50)
                            {
                                throw new IOException("Test-Exception");
                            }
                        }
                    }
                    bytesWritten = Write_FillByteBufferFramePlanePartPositions(frameIndex, 200, false);
                    writer.Write(200);
                    writer.Write(bytesWritten);  // writes entry length
                    writer.Write(this.byteBuffer, 0, bytesWritten);  // writes data
                    if (saveOpponentAsWell)
                    {
                        bytesWritten = Write_FillByteBufferFramePlanePartPositions(frameIndex, 200, true);
                        writer.Write(this.byteBuffer, 0, bytesWritten);  // writes data
                    }

                    this.fileProgress = Convert.ToSingle(c + progressCounter) / Convert.ToSingle(lastProgressCounter + 8 + 159);
                    frameIndex += 200;
                    length -= 200;
                }
            }
            catch
            {
                // Every exception, whatever its type, becomes a false result.
                exeption = true;
            }
            return !exeption;
        }

        /// <summary>
        /// Unpacks frameCount 64-byte frames from byteBuffer into consecutive slots from
        /// frameIndex, in the order Write_FillByteBufferStandardFrame uses; loaded frames therefore
        /// lie linearly from index 0, not at their old ring positions.
        /// </summary>
        private int Read_FillByteBufferStandardFrame(int frameIndex, int frameCount, int bytesToRead, bool toOpponentFrames)
        {
            int readBytes = 0;
            ReplayFrame[] arrayToFill;
            if (toOpponentFrames)
            {
                arrayToFill = this.opponentReplay.frames;
            }
            else
            {
                arrayToFill = this.frames;
            }
            for (int c = 0; c < frameCount; c++)
            {
                arrayToFill[frameIndex + c].ArtHorizon = BitConverter.ToUInt32(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].ControlSurfaces = BitConverter.ToUInt32(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].Flags = BitConverter.ToUInt32(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].Gear = BitConverter.ToUInt32(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].Instruments = BitConverter.ToUInt32(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].Orientation.X = BitConverter.ToSingle(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].Orientation.Y = BitConverter.ToSingle(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].Orientation.Z = BitConverter.ToSingle(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].Orientation.W = BitConverter.ToSingle(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].PlanePartsIndex = BitConverter.ToUInt32(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].Position.X = BitConverter.ToSingle(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].Position.Y = BitConverter.ToSingle(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].Position.Z = BitConverter.ToSingle(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].RaceInfo = BitConverter.ToUInt32(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].smokeDeltas = BitConverter.ToUInt32(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].SpeedGroundContact = BitConverter.ToUInt32(this.byteBuffer, readBytes);
                readBytes += 4;
            }
            return readBytes;
        }

        /// <summary>
        /// Unpacks 8-byte entries into frameParts at the same raw indices they were saved from.
        /// </summary>
        private int Read_FillByteBufferFramePlaneParts(int frameIndex, int frameCount, int bytesToRead, bool toOpponentFrames)
        {
            int readBytes = 0;
            ReplayFramePlaneParts[] arrayToFill;
            if (toOpponentFrames)
            {
                arrayToFill = this.opponentReplay.frameParts;
            }
            else
            {
                arrayToFill = this.frameParts;
            }
            for (int c = 0; c < frameCount; c++)
            {
                arrayToFill[frameIndex + c].parts = BitConverter.ToUInt32(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].partPositionIndex_Control = BitConverter.ToUInt32(this.byteBuffer, readBytes);
                readBytes += 4;
            }
            return readBytes;
        }

        /// <summary>
        /// Unpacks 44-byte entries into framePartPositions at the same raw indices they were saved
        /// from.
        /// </summary>
        private int Read_FillByteBufferFramePlanePartPositions(int frameIndex, int frameCount, int bytesToRead, bool toOpponentFrames)
        {
            int readBytes = 0;
            ReplayFramePlanePartPositions[] arrayToFill;
            if (toOpponentFrames)
            {
                arrayToFill = this.opponentReplay.framePartPositions;
            }
            else
            {
                arrayToFill = this.framePartPositions;
            }
            for (int c = 0; c < frameCount; c++)
            {
                arrayToFill[frameIndex + c].Position.X = BitConverter.ToSingle(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].Position.Y = BitConverter.ToSingle(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].Position.Z = BitConverter.ToSingle(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].Orientation.X = BitConverter.ToSingle(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].Orientation.Y = BitConverter.ToSingle(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].Orientation.Z = BitConverter.ToSingle(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].Orientation.W = BitConverter.ToSingle(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].CoG.X = BitConverter.ToSingle(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].CoG.Y = BitConverter.ToSingle(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].CoG.Z = BitConverter.ToSingle(this.byteBuffer, readBytes);
                readBytes += 4;
                arrayToFill[frameIndex + c].Control_Age = BitConverter.ToUInt32(this.byteBuffer, readBytes);
                readBytes += 4;
            }
            return readBytes;
        }

        /// <summary>
        /// Reads what SaveReplayRegion writes and rebuilds this replay, and the opponent when
        /// asked, as a fresh recording whose normalized frame 0 is array index 0. A file whose
        /// opponent flag differs from loadOpponentAsWell is rejected before any data is read. The
        /// cursor and region fields below are reset even after a failure, so a failed load leaves
        /// partly filled arrays that still claim regionLength frames until CheckLoadingFinished
        /// calls ResetReplay.
        /// </summary>
        public bool ReadReplayRegion(ref BinaryReader reader, bool loadOpponentAsWell)
        {
            bool exeption = false;
            int regionLength = 0;  // count of normalized frames
            int bytesToRead = 0;  // "head" of each frame-package
            int framesCount = 0;  // "head" of each frame-package
            int frameIndex = 0;
            bool containsOpponentReplay = false;
            int progressCounter = 0;
            try
            {
                regionLength = reader.ReadInt32();  // reads RegionLength
                containsOpponentReplay = reader.ReadBoolean();  // reads if this file contains the opponents replay
                framesCount = reader.ReadInt32();
                // Keeps the first section's block count for progress, since framesCount is reused
                // for the later section headers.
                int maxFrameBlockNumber = framesCount;

                // A file saved with or without the opponent can only be loaded with the same
                // choice, because the byte layout differs.
                if (containsOpponentReplay != loadOpponentAsWell)
                {
                    exeption = true;
                }
                else
                {
                    int frameCount = 0;
                    int i = 0;
                    for (i = 0; i < framesCount; i++)  // reads in standard frames
                    {
                        frameCount = reader.ReadInt32();
                        bytesToRead = reader.ReadInt32();
                        // bytesToRead comes from the block header and must not exceed byteBuffer's
                        // length.
                        reader.Read(this.byteBuffer, 0, bytesToRead);  // reads data
                        this.Read_FillByteBufferStandardFrame(frameIndex, frameCount, bytesToRead, false);
                        if (loadOpponentAsWell)
                        {
                            // The opponent's bytes follow with no header and have the same length
                            // as this block's.
                            reader.Read(this.byteBuffer, 0, bytesToRead);  // reads data
                            this.Read_FillByteBufferStandardFrame(frameIndex, frameCount, bytesToRead, true);
                        }
                        frameIndex += frameCount;

                        this.fileProgress = Convert.ToSingle(i + progressCounter) / Convert.ToSingle(maxFrameBlockNumber + 8 + 159);
                    }
                    progressCounter += framesCount;

                    // The loops below use the fixed 8 and 160 blocks SaveReplayRegion writes; the
                    // section counts read here only advance the stream.
                    framesCount = reader.ReadInt32();
                    frameIndex = 0;
                    for (i = 0; i < 8; i++)  // reads in plane parts
                    {
                        frameCount = reader.ReadInt32();
                        bytesToRead = reader.ReadInt32();
                        reader.Read(this.byteBuffer, 0, bytesToRead);  // reads data
                        this.Read_FillByteBufferFramePlaneParts(frameIndex, frameCount, bytesToRead, false);
                        if (loadOpponentAsWell)
                        {
                            reader.Read(this.byteBuffer, 0, bytesToRead);  // reads data
                            this.Read_FillByteBufferFramePlaneParts(frameIndex, frameCount, bytesToRead, true);
                        }
                        frameIndex += frameCount;

                        this.fileProgress = Convert.ToSingle(i + progressCounter) / Convert.ToSingle(maxFrameBlockNumber + 8 + 159);
                    }
                    progressCounter += 8;

                    framesCount = reader.ReadInt32();
                    frameIndex = 0;
                    for (i = 0; i < 160; i++)  // reads in plane parts' positions
                    {
                        if (this.testingEnabled)
                        {
                            if (this.testingTriggerLoadFail)
                            {
                                if (i == 50)
                                {
                                    throw new IOException("Test-Exception");
                                }
                            }
                        }
                        frameCount = reader.ReadInt32();
                        bytesToRead = reader.ReadInt32();
                        reader.Read(this.byteBuffer, 0, bytesToRead);  // reads data
                        this.Read_FillByteBufferFramePlanePartPositions(frameIndex, frameCount, bytesToRead, false);
                        if (loadOpponentAsWell)
                        {
                            reader.Read(this.byteBuffer, 0, bytesToRead);  // reads data
                            this.Read_FillByteBufferFramePlanePartPositions(frameIndex, frameCount, bytesToRead, true);
                        }
                        frameIndex += frameCount;

                        this.fileProgress = Convert.ToSingle(i + progressCounter) / Convert.ToSingle(maxFrameBlockNumber + 8 + 159);
                    }
                }
                
            }
            catch
            {
                exeption = true;
            }

            // Loaded frames are linear: with regionLength 1000, lastFrame is 999, currentFrame
            // (next write slot) is 1000 and currentStart is 0, so normalized positions equal array
            // indices.
            this.currentFrame = regionLength;
            this.currentReplayFrame_NR = 0;
            this.currentStart = 0;
            this.lastFrame = regionLength - 1;
            // No region stays set, so the whole loaded stretch plays; replayRegionEnd still points
            // at the last loaded frame.
            this.replayRegionDefined = false;
            this.replayRegionStart = 0;
            this.replayRegionEnd = regionLength - 1;
            // Resetting the count means no crash slot counts as recorded for the loaded replay.
            this.crashPointer = 0;
            this.currentReplayIsFromFile = true;
            if (loadOpponentAsWell)
            {
                this.opponentReplay.currentFrame = regionLength;
                this.opponentReplay.currentReplayFrame_NR = 0;
                this.opponentReplay.currentStart = 0;
                this.opponentReplay.lastFrame = regionLength - 1;
                this.opponentReplay.replayRegionDefined = false;
                this.opponentReplay.replayRegionStart = 0;
                this.opponentReplay.replayRegionEnd = regionLength - 1;
                this.opponentReplay.crashPointer = 0;
                this.opponentReplay.currentReplayIsFromFile = true;
            }
            return !exeption;
        }

        #region Old File Management - deprecated

        /// <summary>
        /// Writes one frame in the older per-field format of 14 values, without PlanePartsIndex and
        /// smokeDeltas and in a different order from the block format; ReadReplayFrame reads the
        /// same order.
        /// </summary>
        public void SaveReplayFrame(ref BinaryWriter writer, int frameIndex)
        {
            this.tempFrame = frames[frameIndex];
            writer.Write(this.tempFrame.RaceInfo);
            writer.Write(this.tempFrame.ArtHorizon);
            writer.Write(this.tempFrame.ControlSurfaces);
            writer.Write(this.tempFrame.Flags);
            writer.Write(this.tempFrame.Gear);
            writer.Write(this.tempFrame.Instruments);
            writer.Write(this.tempFrame.SpeedGroundContact);
            writer.Write(this.tempFrame.Orientation.W);
            writer.Write(this.tempFrame.Orientation.X);
            writer.Write(this.tempFrame.Orientation.Y);
            writer.Write(this.tempFrame.Orientation.Z);
            writer.Write(this.tempFrame.Position.X);
            writer.Write(this.tempFrame.Position.Y);
            writer.Write(this.tempFrame.Position.Z);
        }

        /// <summary>
        /// Reads one frame in SaveReplayFrame's order into tempFrame and then stores it at
        /// frames[frameIndex]; fields this format lacks keep what tempFrame held from earlier use.
        /// </summary>
        public void ReadReplayFrame(ref BinaryReader reader, int frameIndex)
        {
            this.tempFrame.RaceInfo = reader.ReadUInt32();
            this.tempFrame.ArtHorizon = reader.ReadUInt32();
            this.tempFrame.ControlSurfaces = reader.ReadUInt32();
            this.tempFrame.Flags = reader.ReadUInt32();
            this.tempFrame.Gear = reader.ReadUInt32();
            this.tempFrame.Instruments = reader.ReadUInt32();
            this.tempFrame.SpeedGroundContact = reader.ReadUInt32();
            this.tempFrame.Orientation.W = reader.ReadSingle();
            this.tempFrame.Orientation.X = reader.ReadSingle();
            this.tempFrame.Orientation.Y = reader.ReadSingle();
            this.tempFrame.Orientation.Z = reader.ReadSingle();
            this.tempFrame.Position.X = reader.ReadSingle();
            this.tempFrame.Position.Y = reader.ReadSingle();
            this.tempFrame.Position.Z = reader.ReadSingle();
            this.frames[frameIndex] = this.tempFrame;
        }

        #endregion

        #endregion

        #region Replay Handling

        /// <summary>
        /// Returns the ON or OFF text with a leading space for the options display.
        /// </summary>
        public string GetContinousReplayStatus(Languages language)
        {
            if (this.continousReplay)
            {
                return " " + Properties.Strings.ON;
            }
            else
            {
                return " " + Properties.Strings.OFF;
            }
        }

        /// <summary>
        /// Resets the slot and region setting, then either queues a one-time sign-in warning,
        /// queues a storage device warning, or asks the guide to ensure both; SignInRequestForSave
        /// is set in every case. The one-time flag saveReplayWarningDisplayed is shared with
        /// PrepareForLoading.
        /// </summary>
        public void PrepareForSaving(GuideInteraction guideInteraction)
        {
            this.replayRegionSetActive = false;
            this.fileSlot = 0;
            if (!guideInteraction.validSignIn)
            {
                this.replayInfoAvailable = false;
                if (!guideInteraction.saveReplayWarningDisplayed)
                {
                    guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, "Saving a Replay", 
                        "Please sign in before saving a replay", MessageBoxIcon.Warning));
                    guideInteraction.saveReplayWarningDisplayed = true;
                }
            }
            else if (!guideInteraction.validDevice)
            {
                this.replayInfoAvailable = false;
                    guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, "Saving a replay", 
                        "Please select a storage device before saving a replay", MessageBoxIcon.Warning));
                    guideInteraction.saveReplayWarningDisplayed = true;
            }
            else
            {
                guideInteraction.EnsureSignIn(new GuideMessageInfo(guideInteraction.playerIndex, "Saving a Replay", 
                    "Please sign in before saving a replay", MessageBoxIcon.Error));
                guideInteraction.EnsureDeviceSelected(new GuideMessageInfo(guideInteraction.playerIndex, "Saving a replay", 
                    "Please select a storage device before saving a replay", MessageBoxIcon.Error));
            }
            this.SignInRequestForSave = true;
        }

        /// <summary>
        /// Same flow as PrepareForSaving with loading texts, ending with SignInRequestForLoad set.
        /// </summary>
        public void PrepareForLoading(GuideInteraction guideInteraction)
        {
            this.replayRegionSetActive = false;
            this.fileSlot = 0;
            if (!guideInteraction.validSignIn)
            {
                this.replayInfoAvailable = false;
                if (!guideInteraction.saveReplayWarningDisplayed)
                {
                    guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, "Loading a Replay", 
                        "Please sign in before loading a replay", MessageBoxIcon.Warning));
                    guideInteraction.saveReplayWarningDisplayed = true;
                }
            }
            else if (!guideInteraction.validDevice)
            {
                this.replayInfoAvailable = false;
                guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, "Loading a replay", 
                    "Please select a storage device before loading a replay", MessageBoxIcon.Warning));
                guideInteraction.saveReplayWarningDisplayed = true;
            }
            else
            {
                guideInteraction.EnsureSignIn(new GuideMessageInfo(guideInteraction.playerIndex, "Loading a Replay", 
                    "Please sign in before loading a replay", MessageBoxIcon.Error));
        
                guideInteraction.EnsureDeviceSelected(new GuideMessageInfo(guideInteraction.playerIndex, "Loading a replay", 
                    "Please select a storage device before loading a replay", MessageBoxIcon.Error));
            }
            this.SignInRequestForLoad = true;
        }

        /// <summary>
        /// Starts a background load of fileSlot when the device is connected and the slot is marked
        /// as saved; the extra slot index maxFiles skips that check and keeps the filename set by
        /// an earlier action. A missing or disconnected device queues an error; an empty slot does
        /// nothing.
        /// </summary>
        public void LoadCurrentSlot(ref GuideInteraction guideInteraction)
        {
            bool showLatestReplay = true;
            if (guideInteraction.storageDevice != null)
            {
                if (guideInteraction.storageDevice.IsConnected)
                {
                    bool isReplayInSlot = false;
                    if (this.fileSlot == this.maxFiles)
                    {
                        isReplayInSlot = true;
                    }
                    else
                    {
                        // showLatestReplay is fixed true, so the slot must carry the "2" marker
                        // that SaveInCurrentSlot writes.
                        string showFiles = (showLatestReplay) ? "2" : "1";
                        this.filename = this.fileSlot.ToString() + "_FileSave";
                        if (this.fileDescriptions[this.fileSlot + this.maxFiles] == showFiles)
                        {
                            isReplayInSlot = true;
                        }
                    }
                    if (isReplayInSlot)
                    {
                        // Device and container name are copied into fields before the thread
                        // starts, because BackgroundLoad reads only these fields.
                        this.tempFileDevice = guideInteraction.storageDevice;
                        this.storageName = guideInteraction.storageName;

                        // The flags are set before Start, so the game thread already sees an
                        // active, unfinished load when this method returns.
                        this.loadingActive = true;

                        loadingFinished = false;
                        loadingOK = true;

                        this.BackgroundFileAction = new Thread(this.BackgroundLoad);
                        this.BackgroundFileAction.Start();
                    }
                }
                else
                {
                    guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, 
                        Properties.Strings.LoadingReplay, Properties.Strings.EnsureStorageConnected, MessageBoxIcon.Error));
                }
            }
            else
            {
                guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, 
                    Properties.Strings.LoadingReplay, Properties.Strings.EnsureStorageConnected, MessageBoxIcon.Error));
            }
        }

        /// <summary>
        /// Thread body: opens the container by blocking on the async handle, reads the file with
        /// the opponent included and records the outcome in loadingOK. Every exception becomes
        /// loadingOK false, and finally sets loadingFinished last so CheckLoadingFinished reads the
        /// final result.
        /// </summary>
        private void BackgroundLoad()
        {
            this.fileProgress = 0f;
            this.loadingOK = true;

            try  // whole block to avoid errors in the fire-and-forget background thread
            {
                IAsyncResult result = this.tempFileDevice.BeginOpenContainer(this.storageName, null, null);
                result.AsyncWaitHandle.WaitOne();
                StorageContainer container = this.tempFileDevice.EndOpenContainer(result);
                result.AsyncWaitHandle.Close();

                Stream stream = container.OpenFile(this.filename, FileMode.Open);
                BinaryReader reader = new BinaryReader(stream);

                // The opponent is always requested, so the load succeeds only for files saved with
                // the opponent and with opponentReplay assigned.
                this.loadingOK = this.ReadReplayRegion(ref reader, true);

                stream.Close();
                container.Dispose();
            }
            catch
            {
                this.loadingOK = false;
            }
            finally
            {
                this.loadingFinished = true;
            }
        }

        /// <summary>
        /// Polled by the game loop; once the thread has finished it clears the flags and progress
        /// exactly once, and on failure reinitialises the recording while keeping recover data,
        /// pauses and queues an error message.
        /// </summary>
        public void CheckLoadingFinished(ref GuideInteraction guideInteraction)
        {
            if (this.loadingFinished)
            {
                fileProgress = 0f;
                this.loadingActive = false;
                this.loadingFinished = false;
                if (!this.loadingOK)
                {
                    ResetReplay(false);
                    Pause();
                    guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, Properties.Strings.LoadingReplay, Properties.Strings.EnsureStorageConnected, MessageBoxIcon.Error));
                }
            }
        }

        /// <summary>
        /// Two-phase: the first call opens a text prompt for the slot name and returns; a later
        /// call, with replayNameRequestActive set, writes the name and marker into memory and
        /// starts BackgroundSave. A null userText falls back to the slot label with number fileSlot
        /// + 1. The in-memory description changes before the save runs, so it stays changed even
        /// when the save fails.
        /// </summary>
        public void SaveInCurrentSlot(GuideInteraction guideInteraction)
        {
            bool showLatestReplay = true;
            if (!this.replayNameRequestActive)
            {
                this.replayNameRequestActive = true;
                guideInteraction.GetTextInput(Properties.Strings.EnterReplayName, Properties.Strings.NameToFindReplay,
                    Properties.Strings.Slot + (this.fileSlot + 1).ToString());
            }
            else
            {
                if (guideInteraction.storageDevice != null)
                {
                    if (guideInteraction.storageDevice.IsConnected)
                    {
                        if (guideInteraction.userText == null)
                        {
                            this.fileDescriptions[this.fileSlot] = Properties.Strings.Slot + (this.fileSlot + 1).ToString();
                        }
                        else
                        {
                            this.fileDescriptions[this.fileSlot] = guideInteraction.userText;
                        }
                        // LoadCurrentSlot checks for this "2" marker before it loads the slot.
                        this.fileDescriptions[this.fileSlot + this.maxFiles] = (showLatestReplay) ? "2" : "1";
                        this.filename = this.fileSlot.ToString() + "_FileSave";
                        this.tempFileDevice = guideInteraction.storageDevice;
                        this.storageName = guideInteraction.storageName;

                        // The flags are reset before Start, so CheckSavingFinished cannot pick up
                        // a finished flag from an earlier save.
                        this.savingActive = true;
                        savingFinished = false;
                        savingOK = true;
                        this.BackgroundFileAction = new Thread(this.BackgroundSave);
                        this.BackgroundFileAction.Start();
                    }
                    else
                    {
                        guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex,
                            Properties.Strings.SavingReplay, Properties.Strings.EnsureStorageConnected, MessageBoxIcon.Error));
                    }
                }
                else
                {
                    guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex,
                        Properties.Strings.SavingReplay, Properties.Strings.EnsureStorageConnected, MessageBoxIcon.Error));
                }
            }
        }

        /// <summary>
        /// Thread body: writes the replay file, then on success the descriptions file into the same
        /// container. savingOK ends false if opening, writing or closing fails, and finally sets
        /// savingFinished for CheckSavingFinished.
        /// </summary>
        private void BackgroundSave()
        {
            fileProgress = 0f;
            this.savingOK = true;
            try  // whole block to avoid errors in the fire-and-forget background thread
            {
                try
                {
                    IAsyncResult result = this.tempFileDevice.BeginOpenContainer(this.storageName, null, null);
                    result.AsyncWaitHandle.WaitOne();
                    StorageContainer container = this.tempFileDevice.EndOpenContainer(result);
                    result.AsyncWaitHandle.Close();

                    Stream stream = container.CreateFile(this.filename);
                    BinaryWriter writer = new BinaryWriter(stream);

                    bool ok = this.SaveReplayRegion(ref writer, true);

                    if (ok)
                    {
                        try  // because the stream can already be closed by SaveReplayRegion
                        {
                            writer.Close();
                            stream.Close();

                            // The descriptions file is rewritten only after the replay file has
                            // been written and closed, so a failed replay write leaves the earlier
                            // descriptions file in place.
                            this.filename = "FileDescriptions";
                            stream = container.CreateFile(this.filename);
                            writer = new BinaryWriter(stream);
                            if (!this.SaveDescriptions(ref writer))
                            {
                                savingOK = false;
                            }
                            writer.Close();
                            stream.Close();
                        }
                        catch
                        {
                            savingOK = false;
                        }
                    }
                    else
                    {
                        savingOK = false;
                        try  // due to the excptions, it can also happen that they were closed in the catch block of SaveReplayRegion and at the same time
                        {
                            writer.Close();
                            stream.Close();
                        }
                        catch
                        {
                            // nothing to do here
                        }
                    }

                    container.Dispose();
                }
                catch
                {
                    this.savingOK = false;
                }

            }
            catch
            {
                // nothing to do here, because it is a fire-and-forget process
            }
            finally
            {
                this.savingFinished = true;
            }
        }

        /// <summary>
        /// Polled by the game loop; collects the result once, resets the flags and progress, and
        /// queues an error message if savingOK is false.
        /// </summary>
        public void CheckSavingFinished(ref GuideInteraction guideInteraction)
        {
            if (this.savingFinished)
            {
                fileProgress = 0f;
                this.savingActive = false;
                this.savingFinished = false;
                if (!this.savingOK)
                {
                    guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex, Properties.Strings.SavingReplay, Properties.Strings.EnsureStorageConnected, MessageBoxIcon.Error));
                }
            }
        }

        /// <summary>
        /// Opens the container synchronously on the calling thread and loads the slot descriptions
        /// for the load screen, or the defaults when the file is absent; any failure queues a
        /// message while the screen stays active.
        /// </summary>
        public void ShowLoadScreen(GuideInteraction guideInteraction)
        {
            if (guideInteraction.storageDevice.IsConnected)
            {
                this.replayLoadScreenActive = true;

                try
                {
                    this.tempFileDevice = guideInteraction.storageDevice;
                    this.storageName = guideInteraction.storageName;

                    IAsyncResult result = this.tempFileDevice.BeginOpenContainer(this.storageName, null, null);
                    result.AsyncWaitHandle.WaitOne();
                    StorageContainer container = this.tempFileDevice.EndOpenContainer(result);
                    result.AsyncWaitHandle.Close();

                    string filename = "FileDescriptions";
                    if (container.FileExists(filename))
                    {
                        Stream stream = container.OpenFile(filename, FileMode.Open);
                        BinaryReader reader = new BinaryReader(stream);
                        if (!this.ReadDescriptions(ref reader))
                        {
                            guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex,
                                Properties.Strings.LoadingReplay, Properties.Strings.EnsureStorageConnected, MessageBoxIcon.Error));
                        }
                        stream.Close();
                        stream = null;
                    }
                    else
                    {
                        this.ResetDescriptions();
                    }
                    container.Dispose();
                    container = null;
                }
                catch
                {
                    guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex,
                        Properties.Strings.LoadingReplay, Properties.Strings.EnsureStorageConnected, MessageBoxIcon.Error));
                }
            }
            else
            {
                guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex,
                    Properties.Strings.LoadingReplay, Properties.Strings.EnsureStorageConnected, MessageBoxIcon.Error));
            }
        }

        /// <summary>
        /// Same as ShowLoadScreen, but for the save screen and with saving texts.
        /// </summary>
        public void ShowSaveScreen(GuideInteraction guideInteraction)
        {
            if (guideInteraction.storageDevice.IsConnected)
            {
                this.replaySaveScreenActive = true;

                try
                {
                    this.tempFileDevice = guideInteraction.storageDevice;
                    this.storageName = guideInteraction.storageName;

                    IAsyncResult result = this.tempFileDevice.BeginOpenContainer(this.storageName, null, null);
                    result.AsyncWaitHandle.WaitOne();
                    StorageContainer container = this.tempFileDevice.EndOpenContainer(result);
                    result.AsyncWaitHandle.Close();

                    string filename = "FileDescriptions";
                    if (container.FileExists(filename))
                    {
                        Stream stream = container.OpenFile(filename, FileMode.Open);
                        BinaryReader reader = new BinaryReader(stream);
                        if (!this.ReadDescriptions(ref reader))
                        {
                            guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex,
                                Properties.Strings.SavingReplay, Properties.Strings.EnsureStorageConnected, MessageBoxIcon.Error));
                        }
                        stream.Close();
                        stream = null;
                    }
                    else
                    {
                        this.ResetDescriptions();
                    }
                    container.Dispose();
                    container = null;
                }
                catch
                {
                    guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex,
                        Properties.Strings.SavingReplay, Properties.Strings.EnsureStorageConnected, MessageBoxIcon.Error));
                }
            }
            else
            {
                guideInteraction.AddMessage(new GuideMessageInfo(guideInteraction.playerIndex,
                    Properties.Strings.SavingReplay, Properties.Strings.EnsureStorageConnected, MessageBoxIcon.Error));
            }
        }

        /// <summary>
        /// Stores the shared byte buffer reference and allocates every recording array fresh, so
        /// all recorded data and ring positions are discarded. Every frame starts with
        /// PlanePartsIndex framePartsCount + 1, which SetPlaneForFrame reads as undamaged. Recover
        /// data is replaced only when clearRecoverData is set.
        /// </summary>
        public void Init(ref byte[] bBuffer, bool clearRecoverData)  // factory default settings for replay recording
        {
            this.byteBuffer = bBuffer;

            this.frames = new ReplayFrame[frameCount];
            for (int c = 0; c < frameCount; c++)
			{
                this.frames[c].PlanePartsIndex = Convert.ToUInt32(framePartsCount + 1);
			}

            this.crashPositions = new Vector3[maxCrashes];
            this.crashPositionsWater2 = new Vector2[maxCrashes];
            this.crashPositionsWater3 = new Vector2[maxCrashes];
            this.crashFrames = new int[maxCrashes];
            this.crashTypes = new CrashType[maxCrashes];
            this.crashPointer = 0;

            this.frameParts = new ReplayFramePlaneParts[framePartsCount];
            this.framePartsIndex = 0;

            this.framePartPositions = new ReplayFramePlanePartPositions[framePartPositionsCount]; // 10 seconds of replay with 10 damage elements, then overwrite ring-buffer
            this.framePartPositionsIndex = 0;

            this.currentFrame = 0;
            this.currentStart = 0;

            this.lastFrame = 0;

            this.lastPossibleFrame = 49999;

            this.replayRegionDefined = false;
            this.replayRegionStart = 0;
            this.replayRegionEnd = 0;
            this.currentReplayFrame_NR = 0;

            this.frameTime = TimeSpan.FromSeconds(1d / 30);  // the original time for a frame in the replay

            if (clearRecoverData)
            {
                this.replayRecoverData = new ReplayRecoverData();
                this.replayRecoverData.damageInfo = new bool[this.damagedStructureElementsCount];
                this.replayRecoverData.damageInfoOpponent = new bool[this.damagedStructureElementsCount];
            }
        }


        /// <summary>
        /// Only a replay loaded from a file is discarded here; a live recording is left as it is.
        /// </summary>
        public void StopReplay()
        {
            if (this.currentReplayIsFromFile)
            {
                this.ResetReplay(false);
                this.currentReplayIsFromFile = false;
            }
        }

        /// <summary>
        /// Keeps the current byteBuffer reference.
        /// </summary>
        public void ResetReplay(bool clearRecoverData)
        {
            Init(ref byteBuffer, clearRecoverData);
        }

        /// <summary>
        /// On the load screen the slot cycles through 0..maxFiles, one more than the save screen's
        /// 0..maxFiles-1; with 8 files the load screen wraps from 8 to 0 and the save screen from 7
        /// to 0.
        /// </summary>
        public void NextFileSlot()
        {
            this.fileSlot++;
            if (this.replayLoadScreenActive)
            {
                if (this.fileSlot >= maxFiles + 1)
                {
                    this.fileSlot = 0;
                }
            }
            else
            {
                if (this.fileSlot >= maxFiles)
                {
                    this.fileSlot = 0;
                }
            }
        }

        /// <summary>
        /// Mirrors NextFileSlot: below 0 it wraps to maxFiles on the load screen, otherwise to
        /// maxFiles - 1.
        /// </summary>
        public void PreviousFileSlot()
        {
            this.fileSlot--;
            if (this.fileSlot < 0)
            {
                if (this.replayLoadScreenActive)
                {
                    this.fileSlot = maxFiles;
                }
                else
                {
                    this.fileSlot = maxFiles - 1;
                }
            }
        }

        /// <summary>
        /// Four options, 0..3, wrapping at both ends.
        /// </summary>
        public void NextReplayOption()
        {
            this.replayOptionsSelection++;
            if (this.replayOptionsSelection > 3)
            {
                this.replayOptionsSelection = 0;
            }
        }

        public void PreviousReplayOption()
        {
            this.replayOptionsSelection--;
            if (this.replayOptionsSelection < 0)
            {
                this.replayOptionsSelection = 3;
            }
        }

        #endregion

        #region Replay Navigation

        /// <summary>
        /// Applies the race state of the frame at the replay cursor.
        /// </summary>
        public void SetRaceForNextReplayFrame(Racing race)
        {
            this.SetRaceForFrame(race, this.currentReplayFrame_NR);
        }

        /// <summary>
        /// Applies the aircraft state of the frame at the replay cursor.
        /// </summary>
        public void SetPlaneForNextReplayFrame(AircraftObject plane, int frameDelta, Terrain terrain)
        {
            this.SetPlaneForFrame(plane, this.currentReplayFrame_NR, terrain);
        }

        /// <summary>
        /// Used for frames whose PlanePartsIndex is a valid frameParts slot. The entry counts only
        /// if its lower 16 bits still hold this frame's array index, since later recording can
        /// reuse the slot; otherwise every element shows undamaged and pPMLevel1 is set. Example:
        /// control word 0x00050123 points to part-position slot 5 for frame index 0x123, i.e. 291.
        /// </summary>
        private void SetPlanePartsForFrame(ref AircraftObject plane, int framePartNumber, int frameNumber)
        {
            plane.showDamagedParts = true;
            int readFrameNumber = Convert.ToInt32(this.frameParts[framePartNumber].partPositionIndex_Control & 0xffff);
            if (readFrameNumber == frameNumber)
            {
                int framePartPositionsNumber = Convert.ToInt32(this.frameParts[framePartNumber].partPositionIndex_Control >> 16);
                this.SetPlanePartPositionsForFrame(ref plane,
                    this.frameParts[framePartNumber].parts, framePartPositionsNumber, framePartNumber, frameNumber);
            }
            else
            {
                this.planePartsMismatch = true;
                this.pPMLevel1 = true;
                for (int c = 0; c < plane.physics.DamagedStructurElements.Length; c++)
                {
                    plane.physics.DamagedStructurElements[c] = false;
                }
            }
        }

        /// <summary>
        /// Applies stored transforms if the positions entry still names this frameParts slot and
        /// frame. Mask bits are scanned from bit 0 and each set bit takes the next consecutive
        /// entry, the order AddFramePartPositionsFrame stored them in; mask 0b101 gives element 0
        /// the first entry and element 2 the second. On a mismatch only the damage flags are set
        /// and damaged parts are hidden.
        /// </summary>
        private void SetPlanePartPositionsForFrame(ref AircraftObject plane, uint calculatedFrameParts,
            int framePartPositionsNumber, int framePartsNumber, int frameNumber)
        {
            bool frameIsOneWhichSavedPositions = false;
            int readFramePartsNumber = Convert.ToInt32(this.framePartPositions[framePartPositionsNumber].Control_Age >> 16);
            uint frameNumberConverter = (this.framePartPositions[framePartPositionsNumber].Control_Age & 0xffff);
            int readFrameNumber = Convert.ToInt32(frameNumberConverter);
            if (readFramePartsNumber == framePartsNumber && readFrameNumber == frameNumber)
            {
                frameIsOneWhichSavedPositions = true;
            }
            int framePartTickCount = 0;
            if (frameIsOneWhichSavedPositions)
            {
                for (int c = 0; c < plane.physics.DamagedStructurElements.Length; c++)
                {
                    if ((calculatedFrameParts & 0x00000001) != 0)
                    {
                        plane.physics.DamagedStructurElements[c] = true;

                        plane.physics.DSEPositions_wd[c] =
                            this.framePartPositions[framePartPositionsNumber + framePartTickCount].Position;
                        plane.physics.DSECentersOfGravity_pe[c] =
                            this.framePartPositions[framePartPositionsNumber + framePartTickCount].CoG;
                        plane.physics.DSEOrientations_wd[c] =
                            this.framePartPositions[framePartPositionsNumber + framePartTickCount].Orientation;

                        framePartTickCount++;
                    }
                    else
                    {
                        plane.physics.DamagedStructurElements[c] = false;
                    }
                    calculatedFrameParts >>= 1;
                }
            }
            else
            {
                this.planePartsMismatch = true;
                this.pPMLevel2 = true;
                plane.showDamagedParts = false;
                for (int c = 0; c < plane.physics.DamagedStructurElements.Length; c++)
                {
                    if ((calculatedFrameParts & 0x00000001) != 0)
                    {
                        plane.physics.DamagedStructurElements[c] = true;
                    }
                    else
                    {
                        plane.physics.DamagedStructurElements[c] = false;
                    }
                    calculatedFrameParts >>= 1;
                }
            }
        }

        /// <summary>
        /// Marks every element undamaged, for frames recorded without damage.
        /// </summary>
        private void ResetDamageModel(ref AircraftObject plane)
        {
            for (int c = 0; c < plane.physics.DamagedStructurElements.Length; c++)
            {
                plane.physics.DamagedStructurElements[c] = false;
            }
        }

        /// <summary>
        /// Unpacks RaceInfo as Record packs it: bits 9-16 hold the light base, bits 1-8 the light
        /// pair count and bit 0 whether the race is active.
        /// </summary>
        public void SetRaceForFrame(Racing race, int frameNumber_NR)
        {
            int frameNumber = this.Get_Final_With_NormalizedRegion(frameNumber_NR);
            this.decode = this.frames[frameNumber].RaceInfo;
            this.decode >>= 9;
            this.decode &= 0xff;
            this.raceLightBase = this.decode;
            this.decode = this.frames[frameNumber].RaceInfo;
            this.decode >>= 1;
            this.decode &= 0xff;
            race.SetReplayLightBaseAndNumber(Convert.ToInt32(this.raceLightBase), Convert.ToInt32(this.decode));
            this.decode = this.frames[frameNumber].RaceInfo;
            this.decode &= 0x00000001;
            race.raceActive = Convert.ToBoolean(this.decode);
        }

        /// <summary>
        /// Moves the aircraft to a region-relative frame and unpacks every packed field, reversing
        /// Record. The index is computed first because that call also sets indicateRegionOverrun,
        /// which here triggers a smoke rebuild and a terrain surface reset after a wrap.
        /// </summary>
        public void SetPlaneForFrame(AircraftObject plane, int frameNumber_NR, Terrain terrain)
        {
            int frameNumber = this.Get_Final_With_NormalizedRegion(frameNumber_NR);
            if (this.indicateRegionOverrun)
            {
                plane.forceSmokeRebuild = true;
                terrain.surface.Reset();
            }
            plane.position = frames[frameNumber].Position;
            plane.orientation = frames[frameNumber].Orientation;
            this.planePartsMismatch = false;
            pPMLevel1 = false;
            pPMLevel2 = false;
            // Record stores framePartsCount + 1 for undamaged frames, so only indices below
            // framePartsCount are looked up.
            if (frames[frameNumber].PlanePartsIndex < framePartsCount)
            {
                this.SetPlanePartsForFrame(ref plane, Convert.ToInt32(frames[frameNumber].PlanePartsIndex), frameNumber);
            }
            else
            {
                this.ResetDamageModel(ref plane);
            }
            // Gear holds the left wheel in bits 24-31, right in 16-23, front in 8-15 and front
            // wheel rotation in 0-7; a stored byte of 178 decodes to (178 - 128) / 100 = 0.5.
            this.decode = frames[frameNumber].Gear;
            this.decode >>= 16;
            this.decode >>= 8;
            this.decode &= 0xff;
            plane.leftWheelImpression = (float)this.decode;
            plane.leftWheelImpression -= 128f;
            plane.leftWheelImpression /= 100f;
            this.decode = frames[frameNumber].Gear;
            this.decode >>= 16;
            this.decode &= 0xff;
            plane.rightWheelImpression = (float)this.decode;
            plane.rightWheelImpression -= 128f;
            plane.rightWheelImpression /= 100f;
            this.decode = frames[frameNumber].Gear;
            this.decode >>= 8;
            this.decode &= 0xff;
            plane.frontWheelImpression = (float)this.decode;
            plane.frontWheelImpression -= 128f;
            plane.frontWheelImpression /= 100f;
            this.decode = frames[frameNumber].Gear;
            this.decode &= 0xff;
            plane.frontWheelRotation = (float)this.decode;
            plane.frontWheelRotation -= 128f;
            // Pitch is in the upper 16 bits and roll in the lower, each offset by 32768; a stored
            // 32778 decodes to 10.
            this.decode = frames[frameNumber].ArtHorizon;
            this.decode >>= 16;
            this.decode &= 0xffff;
            plane.pitch = (float)this.decode;
            plane.pitch -= 32768f;
            this.decode = frames[frameNumber].ArtHorizon;
            this.decode &= 0xffff;
            plane.roll = (float)this.decode;
            plane.roll -= 32768f;
            // The top byte holds flags, with 0x8 the opponent-visible bit; the lower 24 bits are
            // speed × 100, so 12345 decodes to 123.45.
            this.decode = frames[frameNumber].SpeedGroundContact;
            this.decode >>= 16;
            this.decode >>= 8;
            plane.opponentVisible = Convert.ToBoolean((this.decode & 0x8) / 8);
            this.decode = frames[frameNumber].SpeedGroundContact;
            this.decode &= 0x00ffffff;
            plane.speed =  (float)this.decode;
            plane.speed /= 100f;
            // Kept for GetReplayAircraftSpeed.
            this.speed = Convert.ToUInt32(plane.speed);
            // Instruments holds gear × 137 in bits 24-31, power × 100 in 16-23, trim + 128 in 8-15
            // and stall in 0-7; a gear byte of 137 decodes to 1.
            this.decode = frames[frameNumber].Instruments;
            this.decode >>= 16;
            this.decode >>= 8;
            this.decode &= 0xff;
            this.gearUpState = this.decode;
            plane.gear = (float)this.gearUpState;
            plane.gear /= 137f;
            this.decode = frames[frameNumber].Instruments;
            this.decode >>= 16;
            this.decode &= 0xff;
            plane.powerPercentage = (float)this.decode;
            plane.powerPercentage /= 100f;
            this.decode = frames[frameNumber].Instruments;
            this.decode >>= 8;
            this.decode &= 0xff;
            plane.trim = (float)this.decode;
            plane.trim -= 128f;
            this.decode = frames[frameNumber].Instruments;
            this.decode &= 0xff;
            plane.stall = Convert.ToBoolean(this.decode);
            // Bit 3 (0x8) of Flags is the aircraft smoke flag Record sets.
            this.decode = frames[frameNumber].Flags;
            this.decode &= 0x0008;
            plane.smoke = Convert.ToInt32(this.decode) > 0;
            // ControlSurfaces holds aileron, elevator, rudder and flaps in descending bytes, each
            // offset by 128.
            this.decode = frames[frameNumber].ControlSurfaces;
            this.decode >>= 16;
            this.decode >>= 8;
            this.decode &= 0xff;
            plane.aileron = (float)this.decode;
            plane.aileron -= 128f;
            this.decode = frames[frameNumber].ControlSurfaces;
            this.decode >>= 16;
            this.decode &= 0xff;
            plane.elevator = (float)this.decode;
            plane.elevator -= 128f;
            this.decode = frames[frameNumber].ControlSurfaces;
            this.decode >>= 8;
            this.decode &= 0xff;
            plane.rudder = (float)this.decode;
            plane.rudder -= 128f;
            this.decode = frames[frameNumber].ControlSurfaces;
            this.decode &= 0xff;
            plane.flaps = (float)this.decode;
            plane.flaps -= 128f;
            // Bit 4 (0x10) of Flags is the crash flag.
            this.decode = frames[frameNumber].Flags;
            this.decode &= 0x0010;
            plane.crash = Convert.ToInt32(this.decode) > 0;
        }

        /// <summary>
        /// True once crashReplayPointer is positive.
        /// </summary>
        public bool IsReplayCrashVisible()
        {
            bool crashVisible = false;
            if (this.crashReplayPointer > 0)
            {
                crashVisible = true;
            }
            return crashVisible;
        }

        /// <summary>
        /// Returns false in every case.
        /// </summary>
        public bool IsReplayCrashPlaneVisible()
        {
            bool crashPlaneVisible = false;
            return crashPlaneVisible;
        }

        /// <summary>
        /// Returns the two lowest Flags bits, smoke1 × 2 + smoke2 as Record packs them (0..3), or 0
        /// right after a region wrap.
        /// </summary>
        public int GetNumberOfParticlesForFrame(int frame_NR)
        {
            this.decode = this.frames[this.Get_Final_With_NormalizedRegion(frame_NR, false)].Flags;
            this.decode &= 0x00000003;
            if (this.indicateRegionOverrun) this.decode = 0;  // swallows "smoke stays fading after overrun" error with a not perfect, but a working solution
            return Convert.ToInt32(this.decode);
        }

        /// <summary>
        /// Bit 2 of Flags is the fire flag from Record; reported false right after a region wrap.
        /// </summary>
        public bool GetFireStateForFrame(int frame_NR)
        {
            this.decode = this.frames[this.Get_Final_With_NormalizedRegion(frame_NR, false)].Flags;
            this.decode >>= 2;
            this.decode &= 0x00000001;
            if (this.indicateRegionOverrun) this.decode = 0;  // swallows "smoke stays fading after overrun" error with a not perfect, but a working solution
            return (this.decode != 0);
        }

        /// <summary>
        /// Returns Flags bits 2-11 as a number; with Record's packing these carry fire, aircraft
        /// smoke and crash as values 1, 2 and 4.
        /// </summary>
        public int GetMaxNumberOfParticlesForFrame(int frame_NR)
        {
            this.decode = this.frames[this.Get_Final_With_NormalizedRegion(frame_NR, false)].Flags;
            this.decode >>= 2;
            this.decode &= 0x000003ff;
            if (this.indicateRegionOverrun) this.decode = 0;  // swallows "smoke stays fading after overrun" error with a not perfect, but a working solution
            return Convert.ToInt32(this.decode);
        }

        /// <summary>
        /// Position of a region-relative frame without unpacking any other field.
        /// </summary>
        public Vector3 GetPositionForFrame(int frame_NR, bool useRegionLength)
        {
            return this.frames[this.Get_Final_With_NormalizedRegion(frame_NR, false)].Position;
        }

        /// <summary>
        /// Lower 24 bits of SpeedGroundContact divided by 100 and rounded by Convert.ToInt32; 12345
        /// gives 123.
        /// </summary>
        public int GetSpeedForFrame(int frame_NR)
        {
            this.decode = this.frames[this.Get_Final_With_NormalizedRegion(frame_NR, false)].SpeedGroundContact;
            this.decode &= 0x00ffffff;
            float val = (float)this.decode;
            val /= 100f;
            return Convert.ToInt32(val);
        }

        /// <summary>
        /// Returns TimeSpan.Zero in every case.
        /// </summary>
        public TimeSpan GetReplayCrashAge()
        {
            TimeSpan age = TimeSpan.Zero;
            return age;
        }

        /// <summary>
        /// Array index of the cursor frame × 0.1 plus waterTimer; index 40000 gives 4000 +
        /// waterTimer. 10000π is 5000 × 2π, so the subtraction leaves the sine and cosine of the
        /// result unchanged.
        /// </summary>
        public float GetWaterTimer()
        {
            float timer = 0f;
            timer = this.Get_Final_With_NormalizedRegion(this.currentReplayFrame_NR);
            timer *= 0.1f;
            timer += this.waterTimer;
            // keeping values in float resolution constant
            if (timer >= 10000f * Math.PI)
            {
                timer -= Convert.ToSingle(10000d * Math.PI);
            }
            return timer;
        }

        /// <summary>
        /// Crash data of slot crashReplayPointer - 1; the water positions are written only when
        /// that pointer is positive, so callers otherwise keep the values they passed in.
        /// </summary>
        public Vector3 GetReplayCrashPosition(ref Vector2 crashPositionWater2, ref Vector2 crashPositionWater3)
        {
            if (this.crashReplayPointer > 0)
            {
                crashPositionWater2 = this.crashPositionsWater2[this.crashReplayPointer - 1];
                crashPositionWater3 = this.crashPositionsWater3[this.crashReplayPointer - 1];
                return this.crashPositions[this.crashReplayPointer - 1];
            }
            else
            {
                return Vector3.Zero;
            }
        }

        /// <summary>
        /// Dirt is returned when no crash slot is selected.
        /// </summary>
        public CrashType GetReplayCrashType()
        {
            if (this.crashReplayPointer > 0)
            {
                return this.crashTypes[this.crashReplayPointer - 1];
            }
            else
            {
                return CrashType.Dirt;
            }
        }

        /// <summary>
        /// Record also writes this field, as speed × 100, so the result depends on whether Record
        /// or SetPlaneForFrame ran last.
        /// </summary>
        public float GetReplayAircraftSpeed()
        {
            return Convert.ToSingle(this.speed);
        }

        /// <summary>
        /// Advances crashPointer and stores the crash with the current recording frame; with 255
        /// slots the 256th crash wraps the pointer to 1 and overwrites slot 0.
        /// </summary>
        public void NewCrash(Vector3 position, CrashType type, Vector2 waterCrashPosition2, Vector2 waterCrashPosition3)
        {
            this.crashPointer++;
            if (this.crashPointer > this.crashPositions.Length)
            {
                this.crashPointer = 1;
            }
            this.crashPositions[this.crashPointer - 1] = position;
            this.crashPositionsWater2[this.crashPointer - 1] = waterCrashPosition2;
            this.crashPositionsWater3[this.crashPointer - 1] = waterCrashPosition3;
            this.crashFrames[this.crashPointer - 1] = this.currentFrame;
            this.crashTypes[this.crashPointer - 1] = type;
        }

        /// <summary>
        /// Counts set bits over all 32 positions of the mask.
        /// </summary>
        private int CalculateFramePartCount(uint frameParts)
        {
            int number = 0;
            for (int c = 0; c < 32; c++)
            {
                if ((frameParts & 0x00000001) != 0)
                {
                    number++;
                }
                frameParts >>= 1;
            }
            return number;
        }

        /// <summary>
        /// Builds the damage bitmask with element c at bit c by walking from the last element down
        /// and shifting left after every step but the last. Example: flags [true, false, true] give
        /// 0b10, then 0b100, then 0b101, with count 2. A uint holds 32 bits, so elements beyond the
        /// 32nd shift out of the mask.
        /// </summary>
        private uint CalculateFrameParts(ref AircraftObject plane, ref uint calculatedFrameParts)
        {
            uint count = 0;
            calculatedFrameParts = 0;
            for (int c = plane.physics.DamagedStructurElements.Length - 1; c >= 0; c--)
            {
                if (plane.physics.DamagedStructurElements[c])
                {
                    calculatedFrameParts++;
                    count++;
                }
                if (c > 0)
                {
                    calculatedFrameParts <<= 1;
                }
            }
            return count;
        }

        /// <summary>
        /// Stores the mask at framePartsIndex, writes the part transforms first so their start
        /// index can go into the upper 16 bits of the control word, and puts the current frame
        /// index in the lower 16 bits. The slot number is returned for the frame's PlanePartsIndex;
        /// the index advances and wraps only afterwards, so the positions entries record the same
        /// slot number.
        /// </summary>
        private uint AddFramePartsFrame(ref AircraftObject plane, uint calculatedFrameParts, uint calculatedFramePartsCount)
        {
            uint framePartsNumber = 0;
            this.frameParts[this.framePartsIndex].parts = calculatedFrameParts;

            uint framePartPositionsNumber = this.AddFramePartPositionsFrame(ref plane,
                calculatedFrameParts, calculatedFramePartsCount);
            this.frameParts[this.framePartsIndex].partPositionIndex_Control = framePartPositionsNumber;
            this.frameParts[this.framePartsIndex].partPositionIndex_Control <<= 16;
            this.frameParts[this.framePartsIndex].partPositionIndex_Control |= Convert.ToUInt32(this.currentFrame);

            framePartsNumber = Convert.ToUInt32(this.framePartsIndex);
            this.framePartsIndex++;
            if (this.framePartsIndex >= framePartsCount)
            {
                this.framePartsIndex = 0;
            }
            return framePartsNumber;
        }

        /// <summary>
        /// Writes one positions entry per damaged element in element order, starting at
        /// framePartPositionsIndex, and returns that start. Example: at index 31998 a frame with 3
        /// parts would need entries up to 32000, so writing restarts at 0.
        /// </summary>
        private uint AddFramePartPositionsFrame(ref AircraftObject plane, uint calculatedFrameParts,
            uint calculatedFramePartsCount)
        {
            uint framePartPositionNumber = 0;
            if (framePartPositionsIndex + Convert.ToInt32(calculatedFramePartsCount) > this.framePartPositions.Length)
            {
                framePartPositionsIndex = 0;
            }
            int framePositionCount = 0;
            for (int c = 0; c < plane.physics.DamagedStructurElements.Length; c++)
            {
                if (plane.physics.DamagedStructurElements[c])
                {
                    this.framePartPositions[framePartPositionsIndex + framePositionCount].Position =
                        plane.physics.DSEPositions_wd[c];
                    this.framePartPositions[framePartPositionsIndex + framePositionCount].CoG =
                        plane.physics.DSECentersOfGravity_pe[c];
                    this.framePartPositions[framePartPositionsIndex + framePositionCount].Orientation =
                        plane.physics.DSEOrientations_wd[c];
                    this.framePartPositions[framePartPositionsIndex + framePositionCount].Control_Age =
                        Convert.ToUInt32(this.framePartsIndex);
                    this.framePartPositions[framePartPositionsIndex + framePositionCount].Control_Age <<= 16;
                    this.framePartPositions[framePartPositionsIndex + framePositionCount].Control_Age |=
                        Convert.ToUInt32(this.currentFrame);

                    framePositionCount++;
                }
            }
            framePartPositionNumber = Convert.ToUInt32(this.framePartPositionsIndex);
            // Advanced by the mask's bit count, which equals the entries written because both come
            // from the same element flags.
            this.framePartPositionsIndex += Convert.ToInt32(calculatedFramePartsCount);
            return framePartPositionNumber;
        }

        /// <summary>
        /// Records one frame at currentFrame: position and orientation as they are, damage through
        /// the parts rings, everything else packed into 32-bit fields that SetPlaneForFrame
        /// reverses. Each value must fit its field after offsetting (0..255 for byte fields,
        /// 0..65535 for pitch and roll, below 2^24 for speed × 100): Convert.ToUInt32 throws below
        /// -0.5 and larger values spill into the neighbouring field. Then the ring advances.
        /// </summary>
        public void Record(AircraftObject plane, Racing race, ReplayInfo info)
        {
            this.frames[this.currentFrame].Position = plane.position;
            this.frames[this.currentFrame].Orientation = plane.orientation;

            this.testFramePartsCount = this.CalculateFrameParts(ref plane, ref this.testFrameParts);
            if (this.testFramePartsCount != 0)
            {
                this.frames[this.currentFrame].PlanePartsIndex = this.AddFramePartsFrame(ref plane, this.testFrameParts,
                    this.testFramePartsCount);
            }
            else
            {
                this.frames[this.currentFrame].PlanePartsIndex = Convert.ToUInt32(framePartsCount + 1);
            }
            this.frames[this.currentFrame].Gear = 0;
            // Convert.ToUInt32 throws on NaN, so NaN wheel impressions are recorded as 0.
            if (Single.IsNaN(plane.leftWheelImpression)) plane.leftWheelImpression = 0f;
            if (Single.IsNaN(plane.rightWheelImpression)) plane.rightWheelImpression = 0f;
            if (Single.IsNaN(plane.frontWheelImpression)) plane.frontWheelImpression = 0f;
            // Example: impression 0.5 becomes 0.5 × 100 + 128 = 178.
            this.leftMainGear = Convert.ToUInt32(plane.leftWheelImpression * 100f + 128f);
            this.rightMainGear = Convert.ToUInt32(plane.rightWheelImpression * 100f + 128f);
            this.frontGear = Convert.ToUInt32(plane.frontWheelImpression * 100f + 128f);
            this.frontGearRotation = Convert.ToUInt32(plane.frontWheelRotation + 128f);
            this.frames[this.currentFrame].Gear = 0;
            this.frames[this.currentFrame].Gear |= this.leftMainGear;
            this.frames[this.currentFrame].Gear <<= 8;
            this.frames[this.currentFrame].Gear |= this.rightMainGear;
            this.frames[this.currentFrame].Gear <<= 8;
            this.frames[this.currentFrame].Gear |= this.frontGear;
            this.frames[this.currentFrame].Gear <<= 8;
            this.frames[this.currentFrame].Gear |= this.frontGearRotation;
            // speed × 100 fills the lower 24 bits under the flag byte.
            this.speed = Convert.ToUInt32(info.speed * 100f);
            this.opponentVisible = Convert.ToUInt32(plane.opponentVisible) * 0x8;
            this.frames[this.currentFrame].SpeedGroundContact = 0;
            this.frames[this.currentFrame].SpeedGroundContact |= (this.groundContactFront | this.groundContactLeft |
                this.groundContactRight | this.opponentVisible);
            this.frames[this.currentFrame].SpeedGroundContact <<= 24;
            this.frames[this.currentFrame].SpeedGroundContact |= this.speed;
            // Light base goes to bits 9 and up, light pair count to bits 1-8 and race active to
            // bit 0.
            this.frames[this.currentFrame].RaceInfo = 0;
            this.raceLightBase = Convert.ToUInt32(race.GetLightBase());
            this.raceLightNo = Convert.ToUInt32(race.GetNumberOfLightPairs());
            this.raceActive = Convert.ToUInt32(race.raceActive);
            this.frames[this.currentFrame].RaceInfo |= this.raceLightBase;
            this.frames[this.currentFrame].RaceInfo <<= 8;
            this.frames[this.currentFrame].RaceInfo |= this.raceLightNo;
            this.frames[this.currentFrame].RaceInfo <<= 1;
            this.frames[this.currentFrame].RaceInfo |= this.raceActive;
            this.frames[this.currentFrame].Instruments = 0;
            // A gear value of 1 becomes 137.
            this.gearUpState = Convert.ToUInt32(plane.gear * 137f);
            this.power = Convert.ToUInt32(plane.powerPercentage * 100f);
            this.trim = Convert.ToUInt32(plane.trim + 128f);
            this.stall = Convert.ToUInt32(plane.stall);
            this.frames[this.currentFrame].Instruments |= this.gearUpState;
            this.frames[this.currentFrame].Instruments <<= 8;
            this.frames[this.currentFrame].Instruments |= this.power;
            this.frames[this.currentFrame].Instruments <<= 8;
            this.frames[this.currentFrame].Instruments |= this.trim;
            this.frames[this.currentFrame].Instruments <<= 8;
            this.frames[this.currentFrame].Instruments |= this.stall;
            this.frames[this.currentFrame].ArtHorizon = 0;
            this.pitch = Convert.ToUInt32(plane.pitch + 32768f);
            this.roll = Convert.ToUInt32(plane.roll + 32768f);
            this.frames[this.currentFrame].ArtHorizon |= this.pitch;
            this.frames[this.currentFrame].ArtHorizon <<= 16;
            this.frames[this.currentFrame].ArtHorizon |= this.roll;
            // Each flag is OR'ed in and then shifted left before the next, so crash, the first,
            // ends at bit 4 and smoke2, the last, at bit 0.
            this.frames[this.currentFrame].Flags = 0;
            if ((bool)plane.crash)
            {
                this.frames[this.currentFrame].Flags |= 0x00000001;
            }
            this.frames[this.currentFrame].Flags <<= 1;
            if ((bool)plane.smoke)
            {
                this.frames[this.currentFrame].Flags |= 0x00000001;
            }
            this.frames[this.currentFrame].Flags <<= 1;
            if ((bool)info.fire)
            {
                this.frames[this.currentFrame].Flags |= 0x00000001;
            }
            this.frames[this.currentFrame].Flags <<= 1;
            if ((bool)info.smoke1)
            {
                this.frames[this.currentFrame].Flags |= 0x00000001;
            }
            this.frames[this.currentFrame].Flags <<= 1;
            if ((bool)info.smoke2)
            {
                this.frames[this.currentFrame].Flags |= 0x00000001;
            }
            this.frames[this.currentFrame].ControlSurfaces = 0;
            this.aileron = Convert.ToUInt32(plane.aileron + 128f);
            this.elevator = Convert.ToUInt32(plane.elevator + 128f);
            this.rudder = Convert.ToUInt32(plane.rudder + 128f);
            this.flaps = Convert.ToUInt32(plane.flaps + 128f);
            this.frames[this.currentFrame].ControlSurfaces |= this.aileron;
            this.frames[this.currentFrame].ControlSurfaces <<= 8;
            this.frames[this.currentFrame].ControlSurfaces |= this.elevator;
            this.frames[this.currentFrame].ControlSurfaces <<= 8;
            this.frames[this.currentFrame].ControlSurfaces |= this.rudder;
            this.frames[this.currentFrame].ControlSurfaces <<= 8;
            this.frames[this.currentFrame].ControlSurfaces |= this.flaps;

            // lastFrame only grows until the ring is full; while no region is set, the region end
            // follows the newest frame.
            if (this.currentFrame > this.lastFrame)
            {
                this.lastFrame = this.currentFrame;
                if (!this.replayRegionDefined)
                {
                    this.replayRegionEnd = this.GetLength_Normalized() - 1;
                }
            }
            // After index 49999 writing continues at 0; once lastFrame is 49999, currentStart
            // follows currentFrame, which is then the oldest frame and the next to be overwritten.
            // Example: after 50001 records both are 1.
            this.currentFrame++;
            if (this.currentFrame > lastPossibleFrame)
            {
                this.currentFrame = 0;
            }
            if (this.lastFrame == this.lastPossibleFrame)
            {
                this.currentStart = this.currentFrame;
            }
            // While recording, the cursor follows the newest frame.
            currentReplayFrame_NR = this.GetLength_Normalized() - 1;
        }

        /// <summary>
        /// Number of kept frames; already 1 right after Init, since lastFrame starts at 0.
        /// </summary>
        public int GetLength_Normalized()
        {
            return lastFrame + 1;
        }

        /// <summary>
        /// Maps a normalized position (0 is the oldest kept frame) to an array index: wraps it into
        /// 0..length-1, adds currentStart and wraps once more. With a full ring and currentStart 1,
        /// position 0 maps to index 1 and 49999 to index 0, the newest frame.
        /// </summary>
        public int Get_Final_With_Normalized(int pos)
        {
            int length = GetLength_Normalized();
            while (pos >= length)
            {
                pos -= length;
            }
            while (pos < 0)
            {
                pos += length;
            }

            pos += currentStart;
            if (pos >= length)
            {
                pos -= length;
            }

            return pos;
        }

        /// <summary>
        /// Frame count of the region, both ends included, or of the whole recording when no region
        /// is set.
        /// </summary>
        public int GetLength_NormalizedRegion()
        {
            int length = 0;
            if (this.replayRegionDefined)
            {
                length = this.replayRegionEnd - this.replayRegionStart + 1;
            }
            else
            {
                length = this.GetLength_Normalized();
            }
            return length;
        }

        public int Get_Final_With_NormalizedRegion(int pos)
        {
            return this.Get_Final_With_NormalizedRegion(pos, true);
        }

        /// <summary>
        /// Two steps: region-relative to normalized, then normalized to array index.
        /// </summary>
        public int Get_Final_With_NormalizedRegion(int pos_NR, bool useRegion)
        {
            int pos = 0;
            pos = this.Get_Normalized_With_NormalizedRegion(pos_NR, useRegion);
            return this.Get_Final_With_Normalized(pos);
        }

        public int Get_Normalized_With_NormalizedRegion(int pos_NR)
        {
            return this.Get_Normalized_With_NormalizedRegion(pos_NR, true);
        }

        /// <summary>
        /// Wraps a region-relative position into the region, adds replayRegionStart and wraps once
        /// more at the recording length, giving a normalized position. Example: recording length
        /// 1000, region start 900, region length 200: position 250 becomes 50 (overrun flagged) and
        /// then 950; position 150 becomes 1050 and then 50.
        /// </summary>
        public int Get_Normalized_With_NormalizedRegion(int pos_NR, bool useRegion)
        {
            // Cleared on every call, so the flag describes only the latest mapping.
            this.indicateRegionOverrun = false;
            int length = 0;
            useRegion = true;
            if (useRegion)
            {
                length = this.GetLength_NormalizedRegion();
                while (pos_NR >= length)
                {
                    pos_NR -= length;
                    this.indicateRegionOverrun = true;
                }
                while (pos_NR < 0)
                {
                    pos_NR += length;
                    this.indicateRegionOverrun = true;
                }
            }
            int pos = pos_NR + this.replayRegionStart;
            if (useRegion)
            {
                if (pos >= this.GetLength_Normalized())
                {
                    pos -= this.GetLength_Normalized();
                }
            }
            return pos;
        }

        /// <summary>
        /// Returns how many frames frame lies before referenceFrame, measuring both from
        /// currentStart around the 50000-frame ring. Example: currentStart 100, reference 50 and
        /// frame 49990 give 49950 - 49890 = 60; the result is negative when frame is the later one.
        /// </summary>
        public int GetFrameAge(int referenceFrame, int frame)
        {
            int frameDifference = 0;
            referenceFrame -= currentStart;
            referenceFrame += frameCount;
            referenceFrame %= frameCount;
            frame -= currentStart;
            frame += frameCount;
            frame %= frameCount;
            frameDifference = referenceFrame - frame;
            return frameDifference;
        }

        public float GetDisplay_ReplayRegionStartPosition()
        {
            return GetDisplay_ReplayPosition(this.replayRegionStart);
        }

        public float GetDisplay_ReplayRegionEndPosition()
        {
            return GetDisplay_ReplayPosition(this.replayRegionEnd);
        }

        /// <summary>
        /// Returns pos_N as a fraction of the recording, pos / (length - 1); length is raised to 2
        /// for recordings of 0 or 1 frames so the divisor is never zero. Example: length 1001 and
        /// position 500 give 0.5.
        /// </summary>
        public float GetDisplay_ReplayPosition(int pos_N)
        {
            int length = GetLength_Normalized();
            float progress = 0;

            if (length <= 1)
                length = 2;

            progress = pos_N;
            progress /= length - 1;

            return progress;
        }

        /// <summary>
        /// The cursor is region-relative, so it is converted to a normalized position first.
        /// </summary>
        public float GetDisplay_CurrentReplayPosition()
        {
            return GetDisplay_ReplayPosition(Get_Normalized_With_NormalizedRegion(currentReplayFrame_NR));
        }

        /// <summary>
        /// Sets the region start in normalized frames and keeps the region at least two frames
        /// long: a start on the last frame moves back by one, and an end not after the start moves
        /// to start + 1. Example: length 100 and position 99 give start 98 and, if the end was at
        /// most 98, end 99. The cursor restarts at the region start.
        /// </summary>
        public void SetReplayRegionStart(int posNormalized)
        {
            int length = GetLength_Normalized();

            this.replayRegionDefined = true;
            this.replayRegionStart = posNormalized;
            if (this.replayRegionStart >= length - 1)
            {
                this.replayRegionStart--;
            }
            if (this.replayRegionStart >= this.replayRegionEnd)
            {
                this.replayRegionEnd = this.replayRegionStart + 1;
            }
            this.currentReplayFrame_NR = 0;
        }

        /// <summary>
        /// posNormalized is added to replayRegionStart, so it is measured from the region start;
        /// the end is kept at least 1, and the start is pulled back to end - 1 when it is not
        /// before the end.
        /// </summary>
        public void SetReplayRegionEnd(int posNormalized)
        {
            this.replayRegionDefined = true;
            this.replayRegionEndDefined = true;
            this.replayRegionEnd = posNormalized + this.replayRegionStart;
            if (this.replayRegionEnd <= 0)
            {
                this.replayRegionEnd = 1;
            }
            if (this.replayRegionStart >= this.replayRegionEnd)
            {
                this.replayRegionStart = this.replayRegionEnd - 1;
            }
        }

        /// <summary>
        /// The cursor is converted while the old region is still set, so playback stays on the same
        /// frame once the region is cleared; doing it after the reset would read the cursor against
        /// region start 0.
        /// </summary>
        public void ResetReplayRegion()
        {
            this.currentReplayFrame_NR = this.Get_Normalized_With_NormalizedRegion(this.currentReplayFrame_NR);
            this.replayRegionDefined = false;
            this.replayRegionEndDefined = false;
            this.replayRegionStart = 0;
            this.replayRegionEnd = this.GetLength_Normalized() - 1;
        }

        /// <summary>
        /// A cursor within the last two frames of the region restarts at 0, since
        /// SetNextCurrentReplayFrame stops one frame before the region's last frame.
        /// </summary>
        public void Play()
        {
            if (this.currentReplayFrame_NR >= GetLength_NormalizedRegion() - 2)
            {
                this.currentReplayFrame_NR = 0;
            }
            this.paused = false;
        }

        public void Pause()
        {
            this.paused = true;
        }

        /// <summary>
        /// replayFactor × 10 accumulates in fractionBuffer and whole frames are taken once it
        /// passes ±1 (Convert.ToInt32 rounds), plus one frame when not paused. Example: factor 0.12
        /// adds 1.2, so one frame is jumped and about 0.2 carried. Landing on the region's last
        /// frame either loops to 0 with continousReplay or steps back one and pauses. Returns the
        /// wrapped step from GetFrameDelta.
        /// </summary>
        public int SetNextCurrentReplayFrame(float replayFactor)
        {
            int frameDelta = 0;
            float jumpFrames = 10f;
            bool sign = replayFactor >= 0;
            int lastCurrentReplayFrame = currentReplayFrame_NR;
            this.fractionBuffer += replayFactor * jumpFrames;
            if (this.fractionBuffer > 1f)
            {
                currentReplayFrame_NR += Convert.ToInt32(this.fractionBuffer);
                this.fractionBuffer %= 1f;
            }
            else if (this.fractionBuffer < -1f)
            {
                currentReplayFrame_NR += Convert.ToInt32(this.fractionBuffer);
                // The remainder keeps the sign of the buffer, so backward steps accumulate the
                // same way: -1.2 jumps -1 and keeps -0.2.
                this.fractionBuffer %= -1f;
            }

            if (!this.paused)
            {
                currentReplayFrame_NR++;
            }
            
            if (currentReplayFrame_NR == GetLength_NormalizedRegion() - 1)
            {
                if (this.continousReplay)
                {
                    currentReplayFrame_NR = 0;
                }
                else
                {
                    currentReplayFrame_NR--;
                    paused = true;
                }
            }

            frameDelta = this.GetFrameDelta(lastCurrentReplayFrame);

            return frameDelta;
        }

        /// <summary>
        /// Jumps the cursor to a region-relative frame and returns the wrapped step.
        /// </summary>
        public int SetNextCurrentReplayFrameDirect(int frame)
        {
            int frameDelta = 0;
            int lastCurrentReplayFrame = this.currentReplayFrame_NR;

            this.currentReplayFrame_NR = frame;
            frameDelta = GetFrameDelta(lastCurrentReplayFrame);

            return frameDelta;
        }

        /// <summary>
        /// Brings the cursor back into the region and returns the step from the previous position
        /// counted across the wrap. Example: region length 200, previous 198 and cursor 201 give
        /// cursor 0 and delta 200 - 198 = 2; previous 1 and cursor -1 give cursor 199 and delta -2.
        /// </summary>
        private int GetFrameDelta(int lastCurrentReplayFrame)
        {
            int frameDelta = this.currentReplayFrame_NR - lastCurrentReplayFrame;

            if (this.currentReplayFrame_NR < 0)
            {
                this.currentReplayFrame_NR = this.GetLength_NormalizedRegion() - 1;
                frameDelta = -lastCurrentReplayFrame - 1;
            }
            if (this.currentReplayFrame_NR >= this.GetLength_NormalizedRegion())
            {
                this.currentReplayFrame_NR = 0;
                frameDelta = this.GetLength_NormalizedRegion() - lastCurrentReplayFrame;
            }
            this.lastFrameDelta = frameDelta;
            return frameDelta;
        }



        #endregion



    }
}
