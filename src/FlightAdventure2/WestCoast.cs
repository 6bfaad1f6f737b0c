/*
 * Defines the West Coast race track with its own start position, ten gates, light and collision
 * offsets, and an eleven-point camera fly-through. The constructor builds the preview curve once;
 * GetNextCameraFrame steps along it per call and signals each completed loop. StartRace lights one
 * light pair, which GateCleared moves gate by gate. GateCleared and GateClearedOpponent share the
 * win flags, so whoever first reaches the gate count wins.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace FlightAdventure2
{
    public class WestCoast : Track
    {
        /// <summary>
        /// Preview path, keyed by scaled cumulative distance instead of time.
        /// </summary>
        Curve3D trackPreviewCurve = null;

        /// <summary>
        /// Current key on the preview curve, incremented once per camera frame.
        /// </summary>
        float currentCameraFrame = 0.0f;

        public WestCoast() 
        {
            trackStartPosition = PlaneStartPositions.WestCoast;

            // Doubles as the finishing gate count for both players.
            numGates = 10;

            lightBase = 47;

            numLightPairs = 10;

            CollisionObjectCoordinateSetBase = 47;

            trackPreviewCurve = new Curve3D();
            Vector3 p0 = new Vector3(3823.3f, 79.3f, -470.6f);
            Vector3 p1 = new Vector3(3850.4f, 67.0f, -690.1f);
            Vector3 p2 = new Vector3(3742.3f, 86.6f, -819.7f);
            Vector3 p3 = new Vector3(3438.2f, 74.2f, -1123.5f);
            Vector3 p4 = new Vector3(3243.9f, 71.8f, -1376.9f);
            Vector3 p5 = new Vector3(3131.9f, 96.7f, -2019.4f);
            Vector3 p6 = new Vector3(2971.1f, 63.7f, -2311.1f);
            Vector3 p7 = new Vector3(2900.1f, 81.8f, -2644.0f);
            Vector3 p8 = new Vector3(2639.5f, 81.57f, -3284.7f);
            Vector3 p9 = new Vector3(2677.4f, 106.0f, -3780.8f);
            Vector3 p10 = new Vector3(2657.6f, 194.9f, -3983.1f);

            float distance = 0.0f;
            // Scales each segment's key length by 0.7. With one key unit per frame, a 200-unit hop
            // takes 140 frames.
            float speedModifier = 0.7f;
            trackPreviewCurve.AddPoint(p0, distance);
            distance += Vector3.Distance(p0, p1) * speedModifier;
            trackPreviewCurve.AddPoint(p1, distance);
            distance += Vector3.Distance(p1, p2) * speedModifier ;
            trackPreviewCurve.AddPoint(p2, distance);
            distance += Vector3.Distance(p2, p3) * speedModifier ;
            trackPreviewCurve.AddPoint(p3, distance);
            distance += Vector3.Distance(p3, p4) * speedModifier ;
            trackPreviewCurve.AddPoint(p4, distance);
            distance += Vector3.Distance(p4, p5) * speedModifier ;
            trackPreviewCurve.AddPoint(p5, distance);
            distance += Vector3.Distance(p5, p6) * speedModifier;
            trackPreviewCurve.AddPoint(p6, distance);
            distance += Vector3.Distance(p6, p7) * speedModifier;
            trackPreviewCurve.AddPoint(p7, distance);
            distance += Vector3.Distance(p7, p8) * speedModifier;
            trackPreviewCurve.AddPoint(p8, distance);
            distance += Vector3.Distance(p8, p9) * speedModifier;
            trackPreviewCurve.AddPoint(p9, distance);
            distance += Vector3.Distance(p9, p10) * speedModifier;
            trackPreviewCurve.AddPoint(p10, distance);
            // Tangents are set only once all eleven points exist.
            trackPreviewCurve.SetTangents();
        }

        public override bool GetNextCameraFrame(ref Vector3 position, ref Vector3 lookAtPoint)
        {
            bool roundIsOver = false;
            currentCameraFrame++;
            // Past frame 2616 the preview restarts from the curve's first key and reports a
            // finished loop.
            if(currentCameraFrame > 2616.0f)
            {
                currentCameraFrame = 0.0f;
                roundIsOver = true;
            }
            position = trackPreviewCurve.GetPointOnCurve(currentCameraFrame);
            // Looking 100 key units ahead keeps the camera pointed along the course.
            lookAtPoint = trackPreviewCurve.GetPointOnCurve(currentCameraFrame + 100.0f);
            // Lifts the camera position 20 units while the look-at point stays on the curve.
            position.Y += 20.0f;
            return roundIsOver;
        }
        public override void StartRace()
        {
            lightBase = 47;

            // The race starts with one lit pair at index 47, down from the 10 pairs set in the
            // constructor.
            numLightPairs = 1;

            started = true;
        }

        public override void GateCleared()
        {
            currentGate++;

            // Shifts the lit pair along with the gate index; from a currentGate of 0, clearing one
            // gate gives gate 1 and light 48.
            lightBase++;

            if (currentGate >= numGates)
            {
                // Reaching 10 gates restores all 10 pairs from index 47, as set in the
                // constructor.
                lightBase = 47;

                numLightPairs = 10;
                localPlayerFinishes = true;
                // Local victory is recorded only if the opponent has not already been declared the
                // winner.
                if (!remotePlayerWins)
                {
                    localPlayerWins = true;
                }
            }
        }
        public override void GateClearedOpponent()
        {
            currentOpponentGate++;

            // Counts opponent gates separately against the same limit, without touching the
            // lights.
            if (currentOpponentGate >= numGates)
            {
                remotePlayerFinishes = true;
                // The remote player wins only if the local player has not already won.
                if (!localPlayerWins)
                {
                    remotePlayerWins = true;
                }
            }
        }
    }
}
