/*
 * Draws diagnostic text overlays with the shared sprite batch and HUD font, each method reading
 * live state from other game objects: sign-in and storage flags, tree quad coordinates,
 * multiplayer reset handshakes, collision results, camera vectors and replay counters. The methods
 * only issue DrawString calls and never call Begin or End, so a caller must invoke them inside an
 * open spriteBatch Begin/End pair. All text uses rotation 0, a zero origin, scale 0.5 and layer
 * depth 0.1, and rows step down from the top-left corner about 20 pixels apart. Several methods
 * start at the same screen position (10, 10), so drawing more than one in a frame makes their
 * lines overlap.
 */
#region Using Statements
using System.Linq;

using System.Threading; //für threads *********************

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;

#endregion

namespace FlightAdventure2
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class FAGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Shows the sign-in, storage-device and gamer-change flags held by guideInteraction,
        /// followed by the replay test triggers for both aircraft, in red text down the left edge.
        /// Rows run from y=10 to y=220, with a wider gap before the gamer-switch block at y=100.
        /// </summary>
        void DrawDebugGuide()
        {
            // A layer depth of 0.1 only changes draw order when Begin is called with a
            // depth-sorting mode; in deferred or immediate mode, text is simply drawn in call
            // order.
            spriteBatch.DrawString(hud.spriteFont, "Valid SignIn: " + guideInteraction.validSignIn.ToString(), new Vector2(10, 10), Color.Red,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);

            spriteBatch.DrawString(hud.spriteFont, "Valid Device: " + guideInteraction.validDevice.ToString(), new Vector2(10, 30), Color.Red,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
            // The gamertag row is drawn only when a gamer is present. Otherwise y=50 stays blank
            // and the rows below keep their positions.
            if (guideInteraction.gamer != null)
            {
                spriteBatch.DrawString(hud.spriteFont, "Gamer: " + guideInteraction.gamer.Gamertag.ToString(), new Vector2(10, 50), Color.Red,
                    0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
            }

            spriteBatch.DrawString(hud.spriteFont, "last valid gamer: " + settings.lastValidGamer.ToString(), new Vector2(10, 70), Color.Red,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);

            // Starts a second group 30 pixels below the previous row, not 20, so the gamer-change
            // flags read as a separate block.
            spriteBatch.DrawString(hud.spriteFont, "Gamer Switch: " + guideInteraction.gamerSwitch.ToString(), new Vector2(10, 100), Color.Red,
                    0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
            spriteBatch.DrawString(hud.spriteFont, "Gamer newSignIn: " + guideInteraction.gamerNewSignIn.ToString(), new Vector2(10, 120), Color.Red,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);

            spriteBatch.DrawString(hud.spriteFont, "Gamer signedOff: " + guideInteraction.gamerSignedOff.ToString(), new Vector2(10, 140), Color.Red,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);

            //test trigger
            spriteBatch.DrawString(hud.spriteFont, "replay LoadFail: " + aircraft.replay.testingTriggerLoadFail.ToString(), new Vector2(10, 160), Color.Red,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);

            // The local aircraft's replay triggers sit at y=160 and 180. The opponent's matching
            // pair follows at 200 and 220, in the same order.
            spriteBatch.DrawString(hud.spriteFont, "replay SaveFail: " + aircraft.replay.testingTriggerSaveFail.ToString(), new Vector2(10, 180), Color.Red,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);

            spriteBatch.DrawString(hud.spriteFont, "Opp replay LoadFail: " + aircraftOpponent.replay.testingTriggerLoadFail.ToString(), new Vector2(10, 200), Color.Red,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);

            spriteBatch.DrawString(hud.spriteFont, "Opp replay SaveFail: " + aircraftOpponent.replay.testingTriggerSaveFail.ToString(), new Vector2(10, 220), Color.Red,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);

        }

        /// <summary>
        /// Shows the global tree quad indices X and Y in yellow-green, at the same top-left rows
        /// used by the other overlays.
        /// </summary>
        void DrawDebugTrees(GameTime gameTime)
        {
            spriteBatch.DrawString(hud.spriteFont, "X: " + trees.xQuadGlobal.ToString(), new Vector2(10, 10), Color.YellowGreen,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
            spriteBatch.DrawString(hud.spriteFont, "Y: " + trees.yQuadGlobal.ToString(), new Vector2(10, 30), Color.YellowGreen,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);

        }

        /// <summary>
        /// Traces the multiplayer flight-reset handshake. It shows whether a session exists and
        /// whether this machine is host, then the local request and acknowledgement flags, then the
        /// acknowledgement values received from the host and from the client.
        /// </summary>
        void DrawDebugMultiplayerCollision(GameTime gameTime)
        {
            // SessionExists is called on every draw, so the row shows the state at render time
            // rather than a cached value.
            spriteBatch.DrawString(hud.spriteFont, "Session: " + multiplayerObject.SessionExists().ToString(), new Vector2(10, 10), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
            spriteBatch.DrawString(hud.spriteFont, "Host: " + multiplayerObject.Host.ToString(), new Vector2(10, 30), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);

            spriteBatch.DrawString(hud.spriteFont, "Local ResetReques: " + aircraft.resetFlightRequest.ToString(), new Vector2(10, 60), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);

            spriteBatch.DrawString(hud.spriteFont, "Local ResetRequestAcc: " + aircraft.resetFlightRequestAccSend.ToString(), new Vector2(10, 80), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);

            // The last two rows read resetRequestAcc from both the host and client control
            // objects. Lined up beside the local rows, they show which side of the exchange has
            // answered.
            spriteBatch.DrawString(hud.spriteFont, "Received Acc from Host: " + multiplayerObject.HostAircraftControls.resetRequestAcc.ToString(), new Vector2(10, 100), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);

            spriteBatch.DrawString(hud.spriteFont, "Received Acc from Client: " + multiplayerObject.ClientAircraftControls.resetRequestAcc.ToString(), new Vector2(10, 120), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
        }

        /// <summary>
        /// Combines the collision results for both aircraft with replay frame and part-index
        /// counters, then flags tree collisions with large "TC" markers.
        /// </summary>
        void DrawDebugCollision(GameTime gameTime)
        {
            spriteBatch.DrawString(hud.spriteFont, "MyCollision: " + P51CollisionObject.MyResult.ToString(), new Vector2(10, 10), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
            spriteBatch.DrawString(hud.spriteFont, "OpponentCollision: " + P51CollisionObject.OpponentResult.ToString(), new Vector2(10, 30), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);

            // Only this row is red among the black collision rows, so a replay part mismatch
            // stands out.
            spriteBatch.DrawString(hud.spriteFont, "R PartMismatch: " + aircraft.replay.planePartsMismatch.ToString(), new Vector2(10, 50), Color.Red,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);

            // These two frame counters also appear in DrawDebugReplay at y=10 and 30. Here they
            // are shifted down to y=70 and 90, below the collision rows.
            spriteBatch.DrawString(hud.spriteFont, "currentFrame (NR): " + aircraft.replay.currentFrame.ToString(), new Vector2(10, 70), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
            spriteBatch.DrawString(hud.spriteFont, "currentReplayFrame (NR): " + aircraft.replay.currentReplayFrame_NR.ToString(), new Vector2(10, 90), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);

            spriteBatch.DrawString(hud.spriteFont, "framePartsIndex: " + aircraft.replay.framePartsIndex.ToString(), new Vector2(10, 120), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
            spriteBatch.DrawString(hud.spriteFont, "framePartsPosIndex: " + aircraft.replay.framePartPositionsIndex.ToString(), new Vector2(10, 140), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);

            // The markers use scale 2.5 instead of 0.5, five times the size of the other text. The
            // host marker is red at y=200 and the client marker yellow at y=250. The 50-pixel
            // offset lets both appear at once without covering each other.
            if (treeCollHost == true)
            {
                spriteBatch.DrawString(hud.spriteFont, "TC", new Vector2(200, 200), Color.Red,
                    0, new Vector2(0, 0), 2.5f, SpriteEffects.None, .1f);
            }
            if (treeCollClient == true)
            {
                spriteBatch.DrawString(hud.spriteFont, "TC", new Vector2(200, 250), Color.Yellow,
                    0, new Vector2(0, 0), 2.5f, SpriteEffects.None, .1f);
            }

        }

        /// <summary>
        /// Prints the three components of camera.cameraPosition starting at y=60. The first two
        /// rows are left free, where other overlays begin.
        /// </summary>
        void DrawDebugCam(GameTime gameTime)
        {
            spriteBatch.DrawString(hud.spriteFont, "Cam X " + camera.cameraPosition.X.ToString(), new Vector2(10, 60), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
            spriteBatch.DrawString(hud.spriteFont, "Cam Y " + camera.cameraPosition.Y.ToString(), new Vector2(10, 80), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
            spriteBatch.DrawString(hud.spriteFont, "Cam Z " + camera.cameraPosition.Z.ToString(), new Vector2(10, 100), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
        }

        /// <summary>
        /// Shows the camera's aircraft Y and Z values at y=10 and 30, then the cockpit aircraft
        /// vector's X, Y and Z at y=60, 80 and 100.
        /// </summary>
        void DrawOpponentView(GameTime gameTime)
        {
            spriteBatch.DrawString(hud.spriteFont, "AircraftY " + camera.AircraftY.ToString(), new Vector2(10, 10), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
            spriteBatch.DrawString(hud.spriteFont, "AircraftZ " + camera.AircraftZ.ToString(), new Vector2(10, 30), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);

            spriteBatch.DrawString(hud.spriteFont, "AircraftVector X " + camera.aircraftVectorCockpit.X.ToString(), new Vector2(10, 60), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
            spriteBatch.DrawString(hud.spriteFont, "AircraftVector Y " + camera.aircraftVectorCockpit.Y.ToString(), new Vector2(10, 80), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
            spriteBatch.DrawString(hud.spriteFont, "AircraftVector Z " + camera.aircraftVectorCockpit.Z.ToString(), new Vector2(10, 100), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
        }

        /// <summary>
        /// Shows replay progress in two columns. Local aircraft values are at x=10 and opponent
        /// values at x=300, with the frame delta and smoke start/end rows on matching y positions
        /// so each pair can be read across.
        /// </summary>
        void DrawDebugReplay(GameTime gameTime)
        {
            spriteBatch.DrawString(hud.spriteFont, "currentFrame (NR): " + aircraft.replay.currentFrame.ToString(), new Vector2(10, 10), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
            spriteBatch.DrawString(hud.spriteFont, "currentReplayFrame (NR): " + aircraft.replay.currentReplayFrame_NR.ToString(), new Vector2(10, 30), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);

            // Both lookups are evaluated at draw time with the same currentReplayFrame_NR shown on
            // the row above, so the normalized and final values can be compared against that
            // frame.
            spriteBatch.DrawString(hud.spriteFont, "GetNormalized: " + aircraft.replay.Get_Normalized_With_NormalizedRegion(aircraft.replay.currentReplayFrame_NR).ToString(), new Vector2(10, 50), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
            spriteBatch.DrawString(hud.spriteFont, "GetFinal: " + aircraft.replay.Get_Final_With_NormalizedRegion(aircraft.replay.currentReplayFrame_NR).ToString(), new Vector2(10, 70), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
            spriteBatch.DrawString(hud.spriteFont, "FrameDelta: " + aircraft.replay.lastFrameDelta.ToString(), new Vector2(10, 90), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
            // The smoke fields are reached by casting the aircraft to P51Mustang. If aircraft
            // holds any other type, the cast throws InvalidCastException, so this overlay requires
            // both aircraft to be P51Mustang instances.
            spriteBatch.DrawString(hud.spriteFont, "smokeStart: " + ((P51Mustang)aircraft).smokeStart.ToString(), new Vector2(10, 110), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
            spriteBatch.DrawString(hud.spriteFont, "smokeEnd: " + ((P51Mustang)aircraft).smokeEnd.ToString(), new Vector2(10, 130), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);

            // This row repeats the local frame-delta label for the opponent at x=300. The column
            // position is the only thing that tells the two values apart.
            spriteBatch.DrawString(hud.spriteFont, "FrameDelta: " + aircraftOpponent.replay.lastFrameDelta.ToString(), new Vector2(300, 90), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
            spriteBatch.DrawString(hud.spriteFont, "smokeStart: " + ((P51Mustang)aircraftOpponent).smokeStart.ToString(), new Vector2(300, 110), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
            spriteBatch.DrawString(hud.spriteFont, "smokeEnd: " + ((P51Mustang)aircraftOpponent).smokeEnd.ToString(), new Vector2(300, 130), Color.Black,
                0, new Vector2(0, 0), .5f, SpriteEffects.None, .1f);
        }
    }
}
