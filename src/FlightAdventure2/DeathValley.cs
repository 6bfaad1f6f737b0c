/*
 * Defines the Death Valley race track: fixed start position, gate count, light and collision
 * offsets, plus a camera fly-through along ten hand-placed points. The constructor builds the
 * preview curve once; GetNextCameraFrame then walks it one key unit per call and reports when the
 * loop wraps. StartRace lights a single light pair. GateCleared and GateClearedOpponent advance
 * each player's gate counter and decide the finish order through the shared win flags.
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
    public class DeathValley : Track
    {
        /// <summary>
        /// Preview path, keyed by scaled cumulative distance rather than time.
        /// </summary>
        Curve3D trackPreviewCurve = null;

        /// <summary>
        /// Key position on the preview curve, advanced by 1 per camera frame.
        /// </summary>
        float currentCameraFrame = 0.0f;

        public DeathValley() 
        {
            trackStartPosition = PlaneStartPositions.rw33;

            // Also used as the finish threshold in both gate-cleared methods.
            numGates = 9;

            lightBase = 38;

            numLightPairs = 9;

            CollisionObjectCoordinateSetBase = 38;

            trackPreviewCurve = new Curve3D();
            Vector3 p0 = new Vector3(5146.0f, 65.3f, -3818.4f);
            Vector3 p1 = new Vector3(4871.9f, 68.3f, -3915.8f);
            Vector3 p2 = new Vector3(4642.2f, 78.1f, -4261.4f);
            Vector3 p3 = new Vector3(4343.1f, 88.9f, -4247.0f);
            Vector3 p4 = new Vector3(4216.6f, 95.5f, -3981.9f
);
            Vector3 p5 = new Vector3(3955.8f, 125.6f, -4013.9f);
            Vector3 p6 = new Vector3(3841.9f, 112.1f, -3930.6f);
            Vector3 p7 = new Vector3(3747.9f, 112.6f, -3770.9f);
            Vector3 p8 = new Vector3(3697.4f, 158.2f, -3618.2f);
            Vector3 p9 = new Vector3(3545.8f, 209.4f, -3510.3f);

            float distance = 0.0f;
            // Each segment's key length is 0.7 of its real length. Because the camera advances one
            // key unit per frame, this sets the flight speed; for example, a 100-unit segment
            // takes 70 frames.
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
            // Called only after every point is added, so tangents can use the full point list.
            trackPreviewCurve.SetTangents();
        }

        public override bool GetNextCameraFrame(ref Vector3 position, ref Vector3 lookAtPoint)
        {
            bool roundIsOver = false;
            currentCameraFrame++;
            // Wraps back to the start after frame 1475, and flags that one preview loop has
            // finished.
            if(currentCameraFrame > 1475.0f)
            {
                currentCameraFrame = 0.0f;
                roundIsOver = true;
            }
            position = trackPreviewCurve.GetPointOnCurve(currentCameraFrame);
            // Aims at the curve point 100 key units ahead, so the camera faces along the path.
            lookAtPoint = trackPreviewCurve.GetPointOnCurve(currentCameraFrame + 100.0f);
            // Raises only the eye, not the look-at point, so the camera looks slightly downward.
            position.Y += 20.0f;
            return roundIsOver;
        }

        public override void StartRace()
        {
            lightBase = 38;

            // Only one light pair is shown during the race, starting at index 38; this is narrowed
            // from the 9 pairs set in the constructor.
            numLightPairs = 1;

            started = true;
        }

        public override void GateCleared()
        {
            currentGate++;

            // Moves the single lit pair forward to the next gate. Counting from a currentGate of
            // 0, the first clear gives gate 1 and light 39.
            lightBase++;

            if (currentGate >= numGates)
            {
                // After the 9th gate, the constructor's lighting is restored, so all 9 pairs from
                // 38 show again.
                lightBase = 38;

                numLightPairs = 9;
                localPlayerFinishes = true;
                // Only the first player to finish wins: if the opponent's method already set
                // remotePlayerWins, the local player just finishes.
                if (!remotePlayerWins)
                {
                    localPlayerWins = true;
                }
            }
        }
        public override void GateClearedOpponent()
        {
            currentOpponentGate++;

            // Uses the same gate count as the local player but keeps a separate counter, and
            // changes no lights.
            if (currentOpponentGate >= numGates)
            {
                remotePlayerFinishes = true;
                if (!localPlayerWins)
                {
                    remotePlayerWins = true;
                }
            }
        }

    }
}
