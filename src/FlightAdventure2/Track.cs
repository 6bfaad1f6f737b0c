/*
 * Keeps the per-race state of a two-player gate race (gate progress, finish, give-up and win
 * flags, race time) and tells the renderer which gate lights to show and which collision
 * coordinate set to test. Each subclass fixes one course: its gate count, its slice of the shared
 * light and collision-set index space, its start position and a camera path for the preview. A
 * race goes through InitRace to clear the flags, StartRace to light the first gate, then
 * GateCleared and GateClearedOpponent once per gate until IsFinished is true. Per-frame callers
 * feed Update with the elapsed time and read the light range, collision set and camera frame back.
 */
using System;
using Microsoft.Xna.Framework;

namespace FlightAdventure2
{
    public class Track
    {
        /// <summary>
        /// Gates each player must clear; a gate counter reaching this value ends that player's
        /// race. Subclasses set it in their constructors.
        /// </summary>
        public int numGates = 0;
        
        /// <summary>
        /// First light-pair index drawn. The courses use consecutive slices of one index space
        /// (0–12, 13–23, 24–30, 31–37), so this is an absolute index, not a gate number.
        /// </summary>
        internal int lightBase = 0;
        /// <summary>
        /// How many pairs from lightBase are drawn: 1 while racing, so only the next gate is lit,
        /// and the course's full count in preview or after the local finish.
        /// </summary>
        internal int numLightPairs = 1;        
        /// <summary>
        /// Offset added to the gate counter to pick a collision coordinate set; it matches the
        /// course's light base, so gate n of a course uses set base + n.
        /// </summary>
        internal int CollisionObjectCoordinateSetBase = 0;
        /// <summary>
        /// Gates cleared by the local player, which is also the index of the gate being flown
        /// toward.
        /// </summary>
        public int currentGate = 0;
        public int currentOpponentGate = 0;

        internal bool started = false;

        /// <summary>
        /// Race time in ticks; GetCentiSeconds treats 30 ticks as one second.
        /// </summary>
        public int currentTime = 0; //while a race is running, this is the total time of the current race
        public bool Go = false;
        public bool lastCountdownSecond = false;
        public bool localPlayerWins = false;
        public bool remotePlayerWins = false;
        public bool localPlayerFinishes = false;
        public bool remotePlayerFinishes = false;
        public bool localPlayerGaveUp = false;
        public bool remotePlayerGaveUp = false;

        /// <summary>
        /// Where the planes are placed for this course; subclasses overwrite the default.
        /// </summary>
        public PlaneStartPositions trackStartPosition = PlaneStartPositions.rw15;

        public Track()
        {

        }

        /// <summary>
        /// Clears progress and outcome flags so the same instance can run another race. Lights,
        /// currentTime and the camera frame are left alone; lights are set again by StartRace in
        /// the subclasses.
        /// </summary>
        public void InitRace()
        {
            started = false;
            currentGate = 0;
            currentOpponentGate = 0;
            localPlayerGaveUp = false;
            remotePlayerGaveUp = false;
            localPlayerWins = false;
            remotePlayerWins = false;
            localPlayerFinishes = false;
            remotePlayerFinishes = false;
        }

        /// <summary>
        /// Stores the time as given; the track does not count time itself.
        /// </summary>
        public void Update(int time)
        {
            currentTime = time;
        }

        /// <summary>
        /// Converts ticks to hundredths of a second: 90 ticks gives 90 * 100 / 30 = 300, and 1 tick
        /// gives 3.33, which Convert.ToInt32 rounds to 3 (halves round to even).
        /// </summary>
        public int GetCentiSeconds()
        {
            return Convert.ToInt32(Convert.ToDouble(currentTime) * 100.0 / 30.0);
        }

        /// <summary>
        /// Zero pairs means no gate light is drawn at all, unlike StartRace, which leaves one lit.
        /// </summary>
        public void ResetLightInfo()
        {
            lightBase = 0;
            numLightPairs = 0;
        }

        /// <summary>
        /// The base version only marks the race as started; the subclasses also move the lights to
        /// the first gate.
        /// </summary>
        public virtual void StartRace()
        {
            started = true;
        }

        /// <summary>
        /// Empty in the base, so a plain Track never advances gates or finishes.
        /// </summary>
        public virtual void GateCleared()
        {            
        }

        public virtual void GateClearedOpponent()
        {            
        }

        /// <summary>
        /// The base has no preview path: it returns the origin for both points and false, so a
        /// caller waiting for true to end the preview never gets it.
        /// </summary>
        public virtual bool GetNextCameraFrame(ref Vector3 position, ref Vector3 lookAtPoint)
        {
            position = Vector3.Zero;
            lookAtPoint = Vector3.Zero;
            return false;
        }

        public bool HasStarted()
        {
            return started;
        }

        /// <summary>
        /// True once either player reached the last gate first; give-ups never set a win flag.
        /// </summary>
        public bool HasAWinner()
        {
            if (localPlayerWins || remotePlayerWins)
                return true;
            else
                return false;
        }

        public bool BothHaveFinished()
        {
            if (localPlayerFinishes && remotePlayerFinishes)
                return true;
            else
                return false;
        }

        public bool BothGaveUp()
        {
            if (localPlayerGaveUp && remotePlayerGaveUp)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Accepts any mix of finishing and giving up by both players. GiveUp and RemoteGivesUp
        /// also set the matching finish flag, so a player who gave up already counts as finished
        /// for BothHaveFinished.
        /// </summary>
        public bool IsFinished()
        {
            if (BothHaveFinished())
                return true;
            if (localPlayerFinishes && remotePlayerGaveUp)
                return true;
            if (localPlayerGaveUp && remotePlayerFinishes)
                return true;
            if (BothGaveUp())
                return true;
            return false;
        }

        /// <summary>
        /// Forces both finish flags without touching the win flags, so IsFinished turns true with
        /// HasAWinner still false.
        /// </summary>
        public void BothFinish()
        {
            localPlayerFinishes = true;
            remotePlayerFinishes = true;
        }

        /// <summary>
        /// Marks the local player as finished too, so IsFinished does not wait on a player who
        /// stopped.
        /// </summary>
        public void GiveUp()
        {
            localPlayerFinishes = true;
            localPlayerGaveUp = true;
        }
        public void RemoteGivesUp()
        {
            remotePlayerFinishes = true;
            remotePlayerGaveUp = true;
        }

        public int GetLightBase()
        {
            return lightBase;
        }
        public int GetNumberOfLightPairs()
        {
            return numLightPairs;
        }
        /// <summary>
        /// While gates remain, gives the set for the next local gate, for example base 13 plus gate
        /// 2 gives set 15 on CapeElephant. Once all gates are cleared it falls back to set 0.
        /// </summary>
        public int GetCollisionObjectCoordinateSetNumber()
        {
            if (currentGate < numGates)
                return CollisionObjectCoordinateSetBase + currentGate;
            return 0; //must be a valid coordinate set
        }
        /// <summary>
        /// Same lookup as the local one but driven by the opponent's gate counter, so each plane is
        /// tested against its own next gate.
        /// </summary>
        public int GetOpponentCollisionObjectCoordinateSetNumber()
        {
            if (currentOpponentGate < numGates)
                return CollisionObjectCoordinateSetBase + currentOpponentGate;
            return 0; //must be a valid coordinate set
        }
        /// <summary>
        /// Replaces the light range outright, letting a replay show whatever range was recorded
        /// instead of the one driven by gate progress.
        /// </summary>
        public void SetReplayLightBaseAndNumber(int replayLightBase, int replayLightNumber)
        {
            lightBase = replayLightBase;
            numLightPairs = replayLightNumber;
        }
    }

    /// <summary>
    /// Three-gate course with a hand-keyed preview path; its 16 pairs shown at the start overlap
    /// IslandHopper's slice from index 0.
    /// </summary>
    public class Track_Test : Track
    {
        /// <summary>
        /// Path for the preview camera, keyed by a frame-like value from 0 up to the last key.
        /// </summary>
        Curve3D trackPreviewCurve;
        /// <summary>
        /// Preview position along the curve; it lives on the instance, so the preview resumes where
        /// it stopped.
        /// </summary>
        float currentCameraFrame = 0.0f;

        public Track_Test()
            : base()
        {
            trackStartPosition = PlaneStartPositions.rw15;
            numGates = 3;

            lightBase = 0;
            numLightPairs = 16;

            CollisionObjectCoordinateSetBase = 0;

            // Points are keyed 100 apart, 0 to 1000, so the camera reaches the next point every
            // 100 calls.
            trackPreviewCurve = new Curve3D();
            trackPreviewCurve.AddPoint(new Vector3(5410f, 38f, -3741f), 0f);
            trackPreviewCurve.AddPoint(new Vector3(5438f, 35f, -3699f), 100f);
            trackPreviewCurve.AddPoint(new Vector3(5471f, 38f, -3661f), 200f);
            trackPreviewCurve.AddPoint(new Vector3(5503f, 46f, -3623f), 300f);
            trackPreviewCurve.AddPoint(new Vector3(5551f, 38f, -3616f), 400f);
            trackPreviewCurve.AddPoint(new Vector3(5577f, 49f, -3657f), 500f);
            trackPreviewCurve.AddPoint(new Vector3(5589f, 56f, -3706f), 600f);
            trackPreviewCurve.AddPoint(new Vector3(5600f, 61f, -3756f), 700f);
            trackPreviewCurve.AddPoint(new Vector3(5608f, 61f, -3805f), 800f);
            trackPreviewCurve.AddPoint(new Vector3(5620f, 64f, -3854f), 900f);
            trackPreviewCurve.AddPoint(new Vector3(5609f, 58f, -3904f), 1000f);

            // Called after the last AddPoint, once the full point list is known.
            trackPreviewCurve.SetTangents();
        }

        /// <summary>
        /// Each call steps the camera one key unit. After frame 900 the next call wraps to 0 and
        /// returns true to signal one pass done. The look-at point runs 100 units ahead (at most
        /// 900 + 100 = 1000, the last key), and the eye is lifted 20 units above the path.
        /// </summary>
        public override bool GetNextCameraFrame(ref Vector3 position, ref Vector3 lookAtPoint)
        {
            bool cycleCompleted = false;

            currentCameraFrame++;
            if (currentCameraFrame > 900.0f)
            {
                currentCameraFrame = 0.0f;
                cycleCompleted = true;
            }
            position = trackPreviewCurve.GetPointOnCurve(currentCameraFrame);
            lookAtPoint = trackPreviewCurve.GetPointOnCurve(currentCameraFrame + 100.0f);
            position.Y += 20.0f;

            return cycleCompleted;
        }

        /// <summary>
        /// Shows a single light at the start of the course's slice, the first gate.
        /// </summary>
        public override void StartRace()
        {
            lightBase = 0;
            numLightPairs = 1;
            started = true;
        }

        /// <summary>
        /// The light moves with the counter, so gate n lights pair lightBase + n. On the last gate
        /// the whole course is lit again and the local player finishes. The local player wins only
        /// if the remote one has not already won, so the first to finish wins and both win flags
        /// never end up true together.
        /// </summary>
        public override void GateCleared()
        {
            currentGate++;
            lightBase++;

            if (currentGate >= numGates)
            {
                lightBase = 0;
                numLightPairs = 3;
                localPlayerFinishes = true;
                if (!remotePlayerWins) localPlayerWins = true;
            }
        }

        /// <summary>
        /// Mirror of GateCleared for the opponent, with no light changes: only the local plane's
        /// next gate is lit.
        /// </summary>
        public override void GateClearedOpponent()
        {
            currentOpponentGate++;
            if (currentOpponentGate >= numGates)
            {
                remotePlayerFinishes = true;
                if (!localPlayerWins) remotePlayerWins = true;
            }
        }
    }
	
	/// <summary>
	/// Thirteen-gate course starting at light and collision index 0.
	/// </summary>
	public class IslandHopper : Track
    {
        Curve3D trackPreviewCurve;
        float currentCameraFrame = 0.0f;

        public IslandHopper()
            : base()
        {
            trackStartPosition = PlaneStartPositions.rw33;
            numGates = 13;
            lightBase = 0;
            numLightPairs = 13;

            CollisionObjectCoordinateSetBase = 0;

            trackPreviewCurve = new Curve3D();
            Vector3 p1 = new Vector3(5302.8f, 91.7f, -3879.2f);
            Vector3 p2 = new Vector3(5210.6f, 62.7f, -4003.8f);
            Vector3 p3 = new Vector3(5088.4f, 55.4f, -4194.1f);
            Vector3 p4 = new Vector3(5026.9f, 53.3f, -4356.8f);
			Vector3 p5 = new Vector3(4796.8f, 57.75f, -4716.8f);
			Vector3 p6 = new Vector3(4821.5f, 62.5f, -4832.3f);
			Vector3 p7 = new Vector3(4947.8f, 55.9f, -4922.6f);
			Vector3 p8 = new Vector3(5424, 55.4f, -4866.5f);
			Vector3 p9 = new Vector3(5655.6f, 42.3f, -4981.8f);
			Vector3 p10 = new Vector3(5890.9f, 61.6f, -4991.3f);
			Vector3 p11 = new Vector3(6251.3f, 43.8f, -5314.3f);
			Vector3 p12 = new Vector3(6461.1f, 78.1f, -5697.8f);
			Vector3 p13 = new Vector3(6599.4f, 79.6f, -5909.1f);
			Vector3 p14 = new Vector3(6583.2f, 41.5f, -6260.9f);
			Vector3 p15 = new Vector3(6502.2f, 49.6f, -6463.1f);
			Vector3 p16 = new Vector3(6333.7f, 72.5f, -6545.9f);
			Vector3 p17 = new Vector3(6301.3f, 71.5f, -6473.5f);
			

            // c is the running key for each point and t scales the straight-line distance between
            // neighbours, so the camera's speed per call depends on how far apart the points lie,
            // not on how many there are.
            float c = 0.0f;
            float t = 0.7f;

            trackPreviewCurve.AddPoint(p1, c);
            // Each key is the previous key plus 0.7 times the gap to the next point, so the keys
            // grow strictly as long as no two neighbours coincide.
            c += Vector3.Distance(p1, p2) * t;
            trackPreviewCurve.AddPoint(p2, c);
            c += Vector3.Distance(p2, p3) * t;
            trackPreviewCurve.AddPoint(p3, c);
            c += Vector3.Distance(p3, p4) * t;
            trackPreviewCurve.AddPoint(p4, c);
            c += Vector3.Distance(p4, p5) * t;
            trackPreviewCurve.AddPoint(p5, c);
            c += Vector3.Distance(p5, p6) * t;
            trackPreviewCurve.AddPoint(p6, c);
            c += Vector3.Distance(p6, p7) * t;
            trackPreviewCurve.AddPoint(p7, c);
            c += Vector3.Distance(p7, p8) * t;
            trackPreviewCurve.AddPoint(p8, c);
            c += Vector3.Distance(p8, p9) * t;
            trackPreviewCurve.AddPoint(p9, c);
            c += Vector3.Distance(p9, p10) * t;
            trackPreviewCurve.AddPoint(p10, c);
            c += Vector3.Distance(p10, p11) * t;
            trackPreviewCurve.AddPoint(p11, c);
            c += Vector3.Distance(p11, p12) * t;
            trackPreviewCurve.AddPoint(p12, c);
            c += Vector3.Distance(p12, p13) * t;
            trackPreviewCurve.AddPoint(p13, c);
            c += Vector3.Distance(p13, p14) * t;
            trackPreviewCurve.AddPoint(p14, c);
            c += Vector3.Distance(p14, p15) * t;
            trackPreviewCurve.AddPoint(p15, c);
            c += Vector3.Distance(p15, p16) * t;
            trackPreviewCurve.AddPoint(p16, c);
            c += Vector3.Distance(p16, p17) * t;
            trackPreviewCurve.AddPoint(p17, c);

            trackPreviewCurve.SetTangents();
        }

        /// <summary>
        /// Same stepping as the other courses, with the frame wrapping after 2950, a limit tied to
        /// this path's accumulated keys.
        /// </summary>
        public override bool GetNextCameraFrame(ref Vector3 position, ref Vector3 lookAtPoint)
        {
            bool cycleCompleted = false;

            currentCameraFrame++;
            if (currentCameraFrame > 2950.0f)
            {
                currentCameraFrame = 0.0f;
                cycleCompleted = true;
            }
            position = trackPreviewCurve.GetPointOnCurve(currentCameraFrame);
            lookAtPoint = trackPreviewCurve.GetPointOnCurve(currentCameraFrame + 100.0f);
            position.Y += 20.0f;

            return cycleCompleted;
        }

        /// <summary>
        /// Lights only pair 0, the first of this course's 13 pairs.
        /// </summary>
        public override void StartRace()
        {
            lightBase = 0;
            numLightPairs = 1;
            started = true;
        }

        /// <summary>
        /// Counts from 0 to 13; on the 13th gate the 13 pairs from 0 are shown again and the first
        /// finisher takes the win.
        /// </summary>
        public override void GateCleared()
        {
            currentGate++;
            lightBase++;

            if (currentGate >= numGates)
            {
                lightBase = 0;
                numLightPairs = 13;
                localPlayerFinishes = true;
                if (!remotePlayerWins) localPlayerWins = true;
            }
        }

        public override void GateClearedOpponent()
        {
            currentOpponentGate++;
            if (currentOpponentGate >= numGates)
            {
                remotePlayerFinishes = true;
                if (!localPlayerWins) remotePlayerWins = true;
            }
        }
	}
	
	/// <summary>
	/// Eleven-gate course whose lights and collision sets start at 13, just after IslandHopper's
	/// 13.
	/// </summary>
	public class CapeElephant : Track
    {
        Curve3D trackPreviewCurve;
        float currentCameraFrame = 0.0f;

        public CapeElephant()
            : base()
        {
            trackStartPosition = PlaneStartPositions.ElephantCup;
            numGates = 11;
            // Preview shows pairs 13 to 23.
            lightBase = 13;
            numLightPairs = 11;

            // Gate n of this course uses collision set 13 + n.
            CollisionObjectCoordinateSetBase = 13;

            trackPreviewCurve = new Curve3D();
            Vector3 p1 = new Vector3(4742.2f, 78.6f, -2075.4f);
            Vector3 p2 = new Vector3(4880.6f, 80.5f, -1893.8f);
            Vector3 p3 = new Vector3(5023.5f, 71.2f, -1777.6f);
			Vector3 p4 = new Vector3(5157.3f, 67.4f, -1895.8f);
			Vector3 p5 = new Vector3(5454.8f, 77.4f, -1631.7f);
			Vector3 p6 = new Vector3(5607.6f, 72.2f, -1570.1f);
			Vector3 p7 = new Vector3(6002.9f, 84.5f, -1162.2f);
			Vector3 p8 = new Vector3(5619.9f, 69.24f, -1062.7f);
			Vector3 p9 = new Vector3(5210.1f, 66.7f, -744.5f);
			Vector3 p10 = new Vector3(4905.9f, 55.4f, -482.1f);
			Vector3 p11 = new Vector3(4660.2f, 107.8f, -432.0f);
			Vector3 p12 = new Vector3(4490.5f, 203.0f, -441.8f);
			

            // Keys are built the same way as IslandHopper's, from 0.7 times each straight-line
            // gap.
            float c = 0.0f;
            float t = 0.7f;

            trackPreviewCurve.AddPoint(p1, c);
            c += Vector3.Distance(p1, p2) * t;
            trackPreviewCurve.AddPoint(p2, c);
            c += Vector3.Distance(p2, p3) * t;
            trackPreviewCurve.AddPoint(p3, c);
            c += Vector3.Distance(p3, p4) * t;
            trackPreviewCurve.AddPoint(p4, c);
            c += Vector3.Distance(p4, p5) * t;
            trackPreviewCurve.AddPoint(p5, c);
            c += Vector3.Distance(p5, p6) * t;
            trackPreviewCurve.AddPoint(p6, c);
            c += Vector3.Distance(p6, p7) * t;
            trackPreviewCurve.AddPoint(p7, c);
            c += Vector3.Distance(p7, p8) * t;
            trackPreviewCurve.AddPoint(p8, c);
            c += Vector3.Distance(p8, p9) * t;
            trackPreviewCurve.AddPoint(p9, c);
            c += Vector3.Distance(p9, p10) * t;
            trackPreviewCurve.AddPoint(p10, c);
            c += Vector3.Distance(p10, p11) * t;
            trackPreviewCurve.AddPoint(p11, c);
            c += Vector3.Distance(p11, p12) * t;
            trackPreviewCurve.AddPoint(p12, c);
           
            trackPreviewCurve.SetTangents();
        }

        /// <summary>
        /// Wraps after frame 2342, a limit set for this path's keys; otherwise it works like the
        /// other previews.
        /// </summary>
        public override bool GetNextCameraFrame(ref Vector3 position, ref Vector3 lookAtPoint)
        {
            bool cycleCompleted = false;

            currentCameraFrame++;
            if (currentCameraFrame > 2342.0f)
            {
                currentCameraFrame = 0.0f;
                cycleCompleted = true;
            }
            position = trackPreviewCurve.GetPointOnCurve(currentCameraFrame);
            lookAtPoint = trackPreviewCurve.GetPointOnCurve(currentCameraFrame + 100.0f);
            position.Y += 20.0f;

            return cycleCompleted;
        }

        /// <summary>
        /// Lights pair 13 alone, since the light index is absolute across courses.
        /// </summary>
        public override void StartRace()
        {
            lightBase = 13;
            numLightPairs = 1;
            started = true;
        }

        /// <summary>
        /// lightBase goes 13, 14 and on to 24 as the counter reaches 11; it then returns to 13 with
        /// all 11 pairs lit.
        /// </summary>
        public override void GateCleared()
        {
            currentGate++;
            lightBase++;

            if (currentGate >= numGates)
            {
                lightBase = 13;
                numLightPairs = 11;
                localPlayerFinishes = true;
                if (!remotePlayerWins) localPlayerWins = true;
            }
        }

        public override void GateClearedOpponent()
        {
            currentOpponentGate++;
            if (currentOpponentGate >= numGates)
            {
                remotePlayerFinishes = true;
                if (!localPlayerWins) remotePlayerWins = true;
            }
        }
	}
	
	/// <summary>
	/// Seven-gate course using lights and collision sets 24 to 30.
	/// </summary>
	public class DesertTrail : Track
    {
        Curve3D trackPreviewCurve;
        float currentCameraFrame = 0.0f;

        public DesertTrail()
            : base()
        {
            trackStartPosition = PlaneStartPositions.dirt;
            numGates = 7;
            lightBase = 24;
            numLightPairs = 7;

            CollisionObjectCoordinateSetBase = 24;

            trackPreviewCurve = new Curve3D();
            Vector3 p1 = new Vector3(4532.1f, 149.2f, -3189.7f);
            Vector3 p2 = new Vector3(4318.3f, 109.3f, -2797.9f);
            Vector3 p3 = new Vector3(4201.0f, 110.2f, -2683.4f);
			Vector3 p4 = new Vector3(3923.9f, 113.7f, -2839.2f);
			Vector3 p5 = new Vector3(3878.7f, 125.2f, -3040.2f);
			Vector3 p6 = new Vector3(3777.6f, 135.2f, -3114.0f);
			Vector3 p7 = new Vector3(3720.5f, 161.8f, -3277.3f);
			Vector3 p8 = new Vector3(3723.2f, 213.2f, -3423.1f);
						

            // Worked key: p1 to p2 differ by about (-213.8, -39.9, 391.8), a distance near 448.1,
            // so p2 is keyed near 0.7 * 448.1 = 313.7.
            float c = 0.0f;
            float t = 0.7f;

            trackPreviewCurve.AddPoint(p1, c);
            c += Vector3.Distance(p1, p2) * t;
            trackPreviewCurve.AddPoint(p2, c);
            c += Vector3.Distance(p2, p3) * t;
            trackPreviewCurve.AddPoint(p3, c);
            c += Vector3.Distance(p3, p4) * t;
            trackPreviewCurve.AddPoint(p4, c);
            c += Vector3.Distance(p4, p5) * t;
            trackPreviewCurve.AddPoint(p5, c);
            c += Vector3.Distance(p5, p6) * t;
            trackPreviewCurve.AddPoint(p6, c);
            c += Vector3.Distance(p6, p7) * t;
            trackPreviewCurve.AddPoint(p7, c);
            c += Vector3.Distance(p7, p8) * t;
            trackPreviewCurve.AddPoint(p8, c);
            
            trackPreviewCurve.SetTangents();
        }

        /// <summary>
        /// Wraps after frame 1014, this path's limit; stepping, look-ahead and eye height match the
        /// other courses.
        /// </summary>
        public override bool GetNextCameraFrame(ref Vector3 position, ref Vector3 lookAtPoint)
        {
            bool cycleCompleted = false;

            currentCameraFrame++;
            if (currentCameraFrame > 1014.0f)
            {
                currentCameraFrame = 0.0f;
                cycleCompleted = true;
            }
            position = trackPreviewCurve.GetPointOnCurve(currentCameraFrame);
            lookAtPoint = trackPreviewCurve.GetPointOnCurve(currentCameraFrame + 100.0f);
            position.Y += 20.0f;

            return cycleCompleted;
        }

        /// <summary>
        /// Puts the single lit pair at index 24, the first gate of this course.
        /// </summary>
        public override void StartRace()
        {
            lightBase = 24;
            numLightPairs = 1;
            started = true;
        }

        /// <summary>
        /// At the seventh gate the light resets to 24 and the seven pairs are shown again; the
        /// first finisher wins.
        /// </summary>
        public override void GateCleared()
        {
            currentGate++;
            lightBase++;

            if (currentGate >= numGates)
            {
                lightBase = 24;
                numLightPairs = 7;
                localPlayerFinishes = true;
                if (!remotePlayerWins) localPlayerWins = true;
            }
        }

        /// <summary>
        /// Only the opponent's counter and finish or win flags change here; lights follow the local
        /// player alone.
        /// </summary>
        public override void GateClearedOpponent()
        {
            currentOpponentGate++;
            if (currentOpponentGate >= numGates)
            {
                remotePlayerFinishes = true;
                if (!localPlayerWins) remotePlayerWins = true;
            }
        }
	}
	
	/// <summary>
	/// Seven-gate course using lights and collision sets 31 to 37, right after DesertTrail's slice.
	/// </summary>
	public class FishCourse : Track
    {
        Curve3D trackPreviewCurve;
        float currentCameraFrame = 0.0f;

        public FishCourse()
            : base()
        {
            trackStartPosition = PlaneStartPositions.rw15;
            numGates = 7;
            lightBase = 31;
            numLightPairs = 7;

            CollisionObjectCoordinateSetBase = 31;

            trackPreviewCurve = new Curve3D();
            Vector3 p1 = new Vector3(5606.8f, 81.2f, -3540.9f);
            Vector3 p2 = new Vector3(5889.7f, 70.7f, -3591.7f);
            Vector3 p3 = new Vector3(6088.1f, 132.3f, -3514.3f);
			Vector3 p4 = new Vector3(6136.7f, 114.6f, -3246.0f);
			Vector3 p5 = new Vector3(5960.3f, 103.8f, -3098.6f);
			Vector3 p6 = new Vector3(5586.8f, 88.2f, -3039.6f);
			Vector3 p7 = new Vector3(5324.1f, 87.8f, -3342.0f);
			Vector3 p8 = new Vector3(5197.1f, 73.7f, -3526.9f);
						

            // Same distance-based keys as the other courses, at 0.7 times each point-to-point
            // distance.
            float c = 0.0f;
            float t = 0.7f;

            trackPreviewCurve.AddPoint(p1, c);
            c += Vector3.Distance(p1, p2) * t;
            trackPreviewCurve.AddPoint(p2, c);
            c += Vector3.Distance(p2, p3) * t;
            trackPreviewCurve.AddPoint(p3, c);
            c += Vector3.Distance(p3, p4) * t;
            trackPreviewCurve.AddPoint(p4, c);
            c += Vector3.Distance(p4, p5) * t;
            trackPreviewCurve.AddPoint(p5, c);
            c += Vector3.Distance(p5, p6) * t;
            trackPreviewCurve.AddPoint(p6, c);
            c += Vector3.Distance(p6, p7) * t;
            trackPreviewCurve.AddPoint(p7, c);
            c += Vector3.Distance(p7, p8) * t;
            trackPreviewCurve.AddPoint(p8, c);
            
            trackPreviewCurve.SetTangents();
        }

        /// <summary>
        /// Wraps after frame 1311; the look-ahead 100 units on and the 20-unit lift match the other
        /// courses.
        /// </summary>
        public override bool GetNextCameraFrame(ref Vector3 position, ref Vector3 lookAtPoint)
        {
            bool cycleCompleted = false;

            currentCameraFrame++;
            if (currentCameraFrame > 1311.0f)
            {
                currentCameraFrame = 0.0f;
                cycleCompleted = true;
            }
            position = trackPreviewCurve.GetPointOnCurve(currentCameraFrame);
            lookAtPoint = trackPreviewCurve.GetPointOnCurve(currentCameraFrame + 100.0f);
            position.Y += 20.0f;

            return cycleCompleted;
        }

        /// <summary>
        /// Starts with pair 31 alone lit.
        /// </summary>
        public override void StartRace()
        {
            lightBase = 31;
            numLightPairs = 1;
            started = true;
        }

        /// <summary>
        /// After the seventh gate lightBase is 38, so it is put back to 31 before the seven pairs
        /// are shown.
        /// </summary>
        public override void GateCleared()
        {
            currentGate++;
            lightBase++;

            if (currentGate >= numGates)
            {
                lightBase = 31;
                numLightPairs = 7;
                localPlayerFinishes = true;
                if (!remotePlayerWins) localPlayerWins = true;
            }
        }

        /// <summary>
        /// Sets remoteWins only if the local player has not already won.
        /// </summary>
        public override void GateClearedOpponent()
        {
            currentOpponentGate++;
            if (currentOpponentGate >= numGates)
            {
                remotePlayerFinishes = true;
                if (!localPlayerWins) remotePlayerWins = true;
            }
        }
	}

}
