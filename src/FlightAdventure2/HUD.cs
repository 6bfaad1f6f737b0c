/*
 * Draws the in-flight overlay: dial and lever instruments cut from one sprite sheet, controller
 * button hints, replay and race indicators, a multiplayer connection warning and a demo-area
 * border warning. Init builds the speed-needle curve and every source and destination rectangle,
 * LoadContent loads the font, and SetInstrumentPosition later rebuilds the destination rectangles
 * for the chosen size and layout. Update keeps a one-second frame-rate window and copies the
 * aircraft's heading, pitch, roll and ADF bearing into fields through SetPlaneOrientation. Draw
 * reads those fields in a single SpriteBatch pass, so Init and LoadContent must run before the
 * first Draw, and Update should run before each Draw.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FlightAdventure2
{
    public class HUD
    {
        /// <summary>
        /// Created in Init from the device passed there; Draw opens and closes it once per call.
        /// </summary>
        public SpriteBatch spriteBatch;
        /// <summary>
        /// Loaded by LoadContent; every text call in Draw and DrawRacingTimes depends on it being
        /// set first.
        /// </summary>
        public SpriteFont spriteFont;

        /// <summary>
        /// frameRate is latched by Update once per second from frameCounter, which DrawRacingTimes
        /// increments; elapsedTime keeps whatever is left over past each full second.
        /// </summary>
        int frameRate = 0;
        int frameCounter = 0;
        TimeSpan elapsedTime = TimeSpan.Zero;

        MenuResult result = new MenuResult();

        /// <summary>
        /// When true, Draw covers the screen with a background tile and a reconnect or continue
        /// prompt, and skips the other HUD branches.
        /// </summary>
        public bool showConnectionScreen = false;
        /// <summary>
        /// When true, Draw shows the race invitation, naming the track chosen by
        /// multiplayerInfo.hostTime.
        /// </summary>
        public bool showRaceRequestMessage = false;

        /// <summary>
        /// Random source for the instrument shake offsets in Draw; created in Init.
        /// </summary>
        Random r;
        /// <summary>
        /// Kept from Init so Draw can set the rasterizer state before it begins the sprite batch.
        /// </summary>
        GraphicsDevice device;

        #region Rectangles

        /// <summary>
        /// Each instrument group pairs a screen destination rectangle with an "Origin" source
        /// rectangle in the Instruments sheet; the Offset pair is the group's top-left corner on
        /// screen, used when the destinations are built.
        /// </summary>
        Rectangle speedBase;
        Rectangle speedBaseOrigin;
        Rectangle speedDigit;
        Rectangle speedDigitOrigin;
        Rectangle speedWarning;
        /// <summary>
        /// Maps airspeed to needle angle in degrees; it is built in Init and evaluated in Draw.
        /// </summary>
        Curve speedCurve = null;
        int speedOffsetX = 0;
        int speedOffsetY = 0;

        /// <summary>
        /// AltDigitH is drawn turning a full circle every 1000 scaled altitude units and AltDigitT
        /// every 10000; both share one destination.
        /// </summary>
        Rectangle AltBase;
        Rectangle AltBaseOrigin;
        Rectangle AltDigitH;
        Rectangle AltDigitOriginH;
        Rectangle AltDigitT;
        Rectangle AltDigitOriginT;
        int AltOffsetX = 0;
        int AltOffsetY = 0;

        /// <summary>
        /// The Lever rectangle is drawn over the base with a vertical origin shift taken from the
        /// aircraft's power value.
        /// </summary>
        Rectangle PowerBase;
        Rectangle PowerBaseOrigin;
        Rectangle PowerLever;
        Rectangle PowerLeverOrigin;
        int PowerOffsetX = 0;
        int PowerOffsetY = 0;

        Rectangle FlapsBase;
        Rectangle FlapsBaseOrigin;
        Rectangle FlapsLever;
        Rectangle FlapsLeverOrigin;
        int FlapsOffsetX = 0;
        int FlapsOffsetY = 0;

        Rectangle TrimBase;
        Rectangle TrimBaseOrigin;
        Rectangle TrimLever;
        Rectangle TrimLeverOrigin;
        int TrimOffsetX = 0;
        int TrimOffsetY = 0;

        /// <summary>
        /// For stall, gear and smoke, the Lever rectangle has the same destination as the base:
        /// Draw shows one face or the other, not both.
        /// </summary>
        Rectangle StallBase;
        Rectangle StallBaseOrigin;
        Rectangle StallLever;
        Rectangle StallLeverOrigin;
        int StallOffsetX = 0;
        int StallOffsetY = 0;

        Rectangle GearBase;
        Rectangle GearBaseOrigin;
        Rectangle GearLever;
        Rectangle GearLeverOrigin;
        int GearOffsetX = 0;
        int GearOffsetY = 0;

        Rectangle SmokeBase;
        Rectangle SmokeBaseOrigin;
        Rectangle SmokeLever;
        Rectangle SmokeLeverOrigin;
        int SmokeOffsetX = 0;
        int SmokeOffsetY = 0;

        /// <summary>
        /// HeadingDigit turns with the negated yaw, HeadingDigit2 with the ADF bearing, and
        /// HeadingTop is an unrotated cover drawn in front of both.
        /// </summary>
        Rectangle HeadingBase;
        Rectangle HeadingBaseOrigin;
        Rectangle HeadingDigit;
        Rectangle HeadingDigitOrigin;
        Rectangle HeadingDigit2;
        Rectangle HeadingDigitOrigin2;
        Rectangle HeadingTop;
        Rectangle HeadingTopOrigin;
        int HeadingOffsetX = 0;
        int HeadingOffsetY = 0;

        /// <summary>
        /// HorizonBackOffset starts as a copy of HorizonBackOrigin; Draw moves its Y by the clamped
        /// pitch every frame so the sampled strip scrolls, while HorizonCircle turns with roll.
        /// </summary>
        Rectangle HorizonBack;
        Rectangle HorizonBackOrigin;
        Rectangle HorizonBackOffset;
        Rectangle HorizonCircle;
        Rectangle HorizonCircleOrigin;
        Rectangle HorizonTop;
        Rectangle HorizonTopOrigin;
        int HorizonOffsetX = 0;
        int HorizonOffsetY = 0;

        /// <summary>
        /// Public values written only by SetCorrectionValues.
        /// </summary>
        public int Xcorr = 0;
        public int Ycorr = 0;
        public int Zcorr = 0;

        /// <summary>
        /// Timer for the pulsing replay "R"; replayActiveLastFrame detects the first frame of a
        /// replay so the pulse restarts from zero.
        /// </summary>
        TimeSpan replayActiveBlink = new TimeSpan();
        bool replayActiveLastFrame = false;

        /// <summary>
        /// Source rectangles of controller button and stick icons inside the Instruments sheet;
        /// Draw scales them down, mostly to 0.3 or 0.5.
        /// </summary>
        Rectangle Controller;
        Rectangle A;
        Rectangle B;
        Rectangle X;
        Rectangle Y;
        Rectangle Line;
        Rectangle ArrowLeft;
        Rectangle ArrowRight;
        Rectangle ArrowUp;
        Rectangle ArrowDown;
        Rectangle FastForward;
        Rectangle FastBackward;
        Rectangle DigitalPad;
        Rectangle LeftBumper;
        Rectangle RightBumper;
        Rectangle Start;
        Rectangle Back;
        Rectangle LeftTrigger;
        Rectangle RightTrigger;
        Rectangle LeftStick;

        /// <summary>
        /// Destinations for the Start and Back icons at half their source size.
        /// </summary>
        Rectangle StartDest;
        Rectangle BackDest;

        /// <summary>
        /// Pause icons in their on and off states, plus destinations for the replay indicator row.
        /// </summary>
        Rectangle replayPauseOn;
        Rectangle replayPauseOff;
        Rectangle replayPauseDest;
        Rectangle replayADest;
        Rectangle XReplayOptionDest;
        Rectangle AReplayOptionSelectDest;
        Rectangle BReplayOptionBackDest;

        /// <summary>
        /// Widgets for the replay-options and replay-region screens; the four option rectangles set
        /// in Init have zero size, so they carry only a position.
        /// </summary>
        Rectangle ReplayOptionPointer;
        Rectangle ReplayOptionPointerDest;
        Rectangle ReplayRegionGrey;
        Rectangle ReplayRegionGreen;
        Rectangle ReplayRegionArrowGreen;
        Rectangle ReplayRegionArrowRed;
        Rectangle ReplayRegionPointer;
        Rectangle ReplayRegionSetStartDest;
        Rectangle ReplayRegionSetEndDest;
        Rectangle ReplayRegionResetDest;
        Rectangle ReplayRegionBackDest;
        Rectangle ReplayOptionSetReplayRegion;
        Rectangle ReplayOptionContinousReplay;
        Rectangle ReplayOptionSaveReplay;
        Rectangle ReplayOptionLoadReplay;
        Rectangle ReplayBaseLightGray;
        Rectangle ReplayBaseDarkGray;
        Rectangle ReplayArrowGreen;
        Rectangle ReplayArrowRed;

        /// <summary>
        /// Tiles for menu backgrounds; MainMenuBackground2 is stretched over the full 1280x720
        /// screen by the connection screen.
        /// </summary>
        Rectangle MainMenuBackground;
        Rectangle MainMenuBackground2;
        Rectangle MainMenuBackgroundPlane;
        Rectangle AMainMenuSelectDest;
        Rectangle BMainMenuBackDest;

        /// <summary>
        /// Vertical positions 50 pixels apart, with a 60-pixel step between 350 and 410.
        /// </summary>
        int[] mainMenuYs = { 200, 250, 300, 350, 410, 460, 510 };


        #endregion


        /// <summary>
        /// Sets up the default layout, a single row at y 550, which SetInstrumentPosition later
        /// overwrites; source rectangles set here are never changed by the shown code, except that
        /// Draw moves HorizonBackOffset.Y.
        /// </summary>
        public void Init(GraphicsDevice Device)
        {
            r = new Random();

            device = Device;
            spriteBatch = new SpriteBatch(device);

            #region Speed

            // Keys are speed to needle degrees, since Draw feeds the result to ToRadians. Up to
            // 300 the slope is about 0.72 degrees per unit (100 gives 72.2); above 300 it drops to
            // about 0.29 per unit (400 gives 245).
            speedCurve = new Curve();
            speedCurve.Keys.Add(new CurveKey(0.0f, 0.0f));
            speedCurve.Keys.Add(new CurveKey(50.0f, 36.6f));
            speedCurve.Keys.Add(new CurveKey(100.0f, 72.2f));
            speedCurve.Keys.Add(new CurveKey(150.0f, 107.9f));
            speedCurve.Keys.Add(new CurveKey(200.0f, 144.0f));
            speedCurve.Keys.Add(new CurveKey(250.0f, 180.0f));
            speedCurve.Keys.Add(new CurveKey(300.0f, 216.6f));
            speedCurve.Keys.Add(new CurveKey(400.0f, 245.0f));
            speedCurve.Keys.Add(new CurveKey(500.0f, 274.5f));
            speedCurve.Keys.Add(new CurveKey(600.0f, 304.2f));
            speedCurve.Keys.Add(new CurveKey(700.0f, 332.4f));

            // For 11 keys this runs 9 times and gives keys 1 to 9 tangents from their neighbours;
            // the first and last keys keep their default tangents. CurveKey is a class, so setting
            // tangents through these locals changes the keys held by the curve.
            for (int i = 0; i < speedCurve.Keys.Count - 2; i++)
            {
                CurveKey prev = speedCurve.Keys[i];
                CurveKey cur = speedCurve.Keys[i + 1];
                CurveKey next = speedCurve.Keys[i + 2];

                SetCurveKeyTangent(ref prev, ref cur, ref next);
            }

            speedOffsetX = 30;
            speedOffsetY = 550;

            // The 178x178 source is drawn into 150x150, a scale of about 0.84.
            speedBase = new Rectangle(speedOffsetX, speedOffsetY, 150, 150);
            speedBaseOrigin = new Rectangle(0, 176, 178, 178);//150x150
            // The needle is drawn rotated about source point (86,88), so this rectangle's X and Y
            // mark where that pivot lands: 30+73=103 and 550+75=625, near the middle of the
            // 150-pixel dial.
            speedDigit = new Rectangle(73 + speedOffsetX, 75 + speedOffsetY, 150, 150);
            speedDigitOrigin = new Rectangle(180, 176, 178, 178);//150x150
            // The warning glow extends 20 pixels past the dial on each side, so 150+2*20 gives
            // 190.
            speedWarning = new Rectangle(speedOffsetX - 20, speedOffsetY - 20, 190, 190);
            #endregion

            #region Altimeter

            AltOffsetX = 200;
            AltOffsetY = 550;

            AltBase = new Rectangle(AltOffsetX, AltOffsetY, 150, 150);
            AltBaseOrigin = new Rectangle(0, 0, 178, 178);
            AltDigitH = new Rectangle(75 + AltOffsetX, 73 + AltOffsetY, 150, 150);
            AltDigitOriginH = new Rectangle(180, 0, 178, 178);
            AltDigitT = new Rectangle(75 + AltOffsetX, 73 + AltOffsetY, 150, 150);
            AltDigitOriginT = new Rectangle(360, 0, 178, 178);
            #endregion

            #region Horizon

            HorizonOffsetX = 930;
            HorizonOffsetY = 550;

            // The height keeps the 178x90 source's aspect ratio at a width of 150: 150*90/178 is
            // 75.8427, which rounds to 76.
            HorizonBack = new Rectangle(75 + HorizonOffsetX, 75 + HorizonOffsetY, 150, Convert.ToInt32(75.8427f));
            HorizonBackOrigin = new Rectangle(360, 400, 178, 90);
            // Same as the origin at first; only its Y changes later, in Draw.
            HorizonBackOffset = new Rectangle(360, 400, 178, 90);
            HorizonCircle = new Rectangle(75 + HorizonOffsetX, 75 + HorizonOffsetY, 150, 150);
            HorizonCircleOrigin = new Rectangle(180, 356, 178, 178);
            HorizonTop = new Rectangle(1 + HorizonOffsetX, 4 + HorizonOffsetY, 150, 150);
            HorizonTopOrigin = new Rectangle(0, 356, 178, 178);

            #endregion

            #region Heading

            HeadingOffsetX = 1100;
            HeadingOffsetY = 550;

            // Init sizes the heading dial at 75x75, half the other dials, while
            // SetInstrumentPosition sizes it at 150*k like the rest.
            HeadingBase = new Rectangle(HeadingOffsetX, HeadingOffsetY, 75, 75);
            HeadingBaseOrigin = new Rectangle(0, 534, 178, 178);
            HeadingDigit = new Rectangle(76 + HeadingOffsetX, 75 + HeadingOffsetY, 75, 75);
            HeadingDigitOrigin = new Rectangle(180, 534, 178, 178);
            HeadingDigit2 = new Rectangle(76 + HeadingOffsetX, 75 + HeadingOffsetY, 75, 75);
            HeadingDigitOrigin2 = new Rectangle(360, 176, 178, 178);
            HeadingTop = new Rectangle(3 + HeadingOffsetX, -1 + HeadingOffsetY, 75, 75);
            HeadingTopOrigin = new Rectangle(360, 534, 178, 178);
            #endregion

            #region Power/Flaps/Trim

            PowerOffsetX = 200;
            PowerOffsetY = 550;

            // Lever panels draw a 100x200 source into 75x150, a 0.75 scale; the lever sprite sits
            // 22 and 7 pixels inside the panel.
            PowerBase = new Rectangle(PowerOffsetX, PowerOffsetY, 75, 150);
            PowerBaseOrigin = new Rectangle(550, 200, 100, 200);
            PowerLever = new Rectangle(22 + PowerOffsetX, 7 + PowerOffsetY, 46, 16);
            PowerLeverOrigin = new Rectangle(654, 207, 62, 22);

            FlapsOffsetX = 270;
            FlapsOffsetY = 550;

            FlapsBase = new Rectangle(FlapsOffsetX, FlapsOffsetY, 75, 150);
            FlapsBaseOrigin = new Rectangle(550, 0, 100, 200);
            FlapsLever = new Rectangle(22 + FlapsOffsetX, 7 + FlapsOffsetY, 46, 16);
            FlapsLeverOrigin = new Rectangle(655, 2, 44, 24);

            TrimOffsetX = 340;
            TrimOffsetY = 550;

            TrimBase = new Rectangle(TrimOffsetX, TrimOffsetY, 75, 150);
            TrimBaseOrigin = new Rectangle(550, 400, 100, 200);
            TrimLever = new Rectangle(24 + TrimOffsetX, 68 + TrimOffsetY, 28, 13);
            TrimLeverOrigin = new Rectangle(655, 409, 38, 18);

            StallOffsetX = 410;
            StallOffsetY = 550;

            StallBase = new Rectangle(StallOffsetX, StallOffsetY, 75, 150);
            StallBaseOrigin = new Rectangle(550, 600, 100, 200);
            StallLever = new Rectangle(StallOffsetX, StallOffsetY, 75, 150);
            StallLeverOrigin = new Rectangle(650, 600, 100, 200);

            GearOffsetX = 480;
            GearOffsetY = 550;

            GearBase = new Rectangle(GearOffsetX, GearOffsetY, 75, 150);
            GearBaseOrigin = new Rectangle(824, 200, 100, 200);
            GearLever = new Rectangle(GearOffsetX, GearOffsetY, 75, 150);
            GearLeverOrigin = new Rectangle(924, 200, 100, 200);

            SmokeOffsetX = 550;
            SmokeOffsetY = 550;

            SmokeBase = new Rectangle(SmokeOffsetX, SmokeOffsetY, 75, 150);
            SmokeBaseOrigin = new Rectangle(824, 0, 100, 200);
            SmokeLever = new Rectangle(SmokeOffsetX, SmokeOffsetY, 75, 150);
            SmokeLeverOrigin = new Rectangle(924, 0, 100, 200);
            #endregion

            #region Leavers etc

            // Icon source rectangles; the letter-named ones are the face buttons that Draw places
            // beside hint text.
            Controller = new Rectangle(775, 0, 249, 402);
            A = new Rectangle(81, 890, 78, 80);
            B = new Rectangle(241, 890, 78, 80);
            X = new Rectangle(1, 890, 78, 80);
            Y = new Rectangle(161, 890, 78, 80);
            Line = new Rectangle(781, 404, 70, 7);
            ArrowUp = new Rectangle(832, 902, 26, 41);
            ArrowDown = new Rectangle(832, 974, 26, 41);
            ArrowLeft = new Rectangle(787, 947, 44, 25);
            ArrowRight = new Rectangle(859, 947, 44, 25);
            Start = new Rectangle(404, 879, 84, 79);
            Back = new Rectangle(321, 879, 81, 79);
            LeftTrigger = new Rectangle(578, 845, 86, 169);
            RightTrigger = new Rectangle(490, 845, 86, 169);
            LeftStick = new Rectangle(924, 917, 80, 82);
            FastBackward = new Rectangle(317, 729, 31, 32);
            FastForward = new Rectangle(364, 729, 31, 32);
            ReplayOptionPointer = new Rectangle(114, 730, 30, 31);
            ReplayRegionGrey = new Rectangle(23, 734, 24, 24);
            ReplayRegionGreen = new Rectangle(23, 780, 24, 24);
            ReplayRegionArrowGreen = new Rectangle(68, 733, 32, 30);
            ReplayRegionArrowRed = new Rectangle(68, 775, 32, 30);
            ReplayRegionPointer = new Rectangle(156, 726, 9, 42);

            // The icons are scaled to 30 percent: A at 78x80 gives 23.4 and 24.0, which round to
            // 23x24.
            XReplayOptionDest = new Rectangle(990, 480, Convert.ToInt32(Convert.ToSingle(X.Width) * 0.3f), Convert.ToInt32(Convert.ToSingle(X.Height) * 0.3f));
            AReplayOptionSelectDest = new Rectangle(540, 500, Convert.ToInt32(Convert.ToSingle(A.Width) * 0.3f), Convert.ToInt32(Convert.ToSingle(A.Height) * 0.3f));
            BReplayOptionBackDest = new Rectangle(720, 500, Convert.ToInt32(Convert.ToSingle(B.Width) * 0.3f), Convert.ToInt32(Convert.ToSingle(B.Height) * 0.3f));

            // Convert.ToInt32 rounds halves to even: Back's 81x79 at half scale gives 40.5 and
            // 39.5, which both become 40.
            BackDest = new Rectangle(990, 29, Convert.ToInt32(Convert.ToSingle(Back.Width) * 0.5f), Convert.ToInt32(Convert.ToSingle(Back.Height) * 0.5f));
            StartDest = new Rectangle(990, 430, Convert.ToInt32(Convert.ToSingle(Start.Width) * 0.5f), Convert.ToInt32(Convert.ToSingle(Start.Height) * 0.5f));

            ReplayRegionSetStartDest = new Rectangle(300, 500, Convert.ToInt32(Convert.ToSingle(A.Width) * 0.3f), Convert.ToInt32(Convert.ToSingle(A.Height) * 0.3f));
            ReplayRegionSetEndDest = new Rectangle(500, 500, Convert.ToInt32(Convert.ToSingle(A.Width) * 0.3f), Convert.ToInt32(Convert.ToSingle(A.Height) * 0.3f));
            ReplayRegionResetDest = new Rectangle(700, 500, Convert.ToInt32(Convert.ToSingle(A.Width) * 0.3f), Convert.ToInt32(Convert.ToSingle(A.Height) * 0.3f));
            ReplayRegionBackDest = new Rectangle(900, 500, Convert.ToInt32(Convert.ToSingle(A.Width) * 0.3f), Convert.ToInt32(Convert.ToSingle(A.Height) * 0.3f));

            // The option rows are 40 pixels apart, from 300 to 420.
            ReplayOptionSetReplayRegion = new Rectangle(600, 300, 0, 0);
            ReplayOptionContinousReplay = new Rectangle(600, 340, 0, 0);
            ReplayOptionSaveReplay = new Rectangle(600, 380, 0, 0);
            ReplayOptionLoadReplay = new Rectangle(600, 420, 0, 0);

            // The pointer starts 50 pixels left of the first option row and 5 pixels above it.
            ReplayOptionPointerDest = new Rectangle(550, 295, 30, 31);

            replayPauseOff = new Rectangle(110, 771, 30, 30);
            replayPauseOn = new Rectangle(142, 770, 32, 32);
            replayPauseDest = new Rectangle(1068, 77, 26, 26);
            replayADest = new Rectangle(1004, 79, Convert.ToInt32(Convert.ToSingle(A.Width) * 0.3f), Convert.ToInt32(Convert.ToSingle(A.Height) * 0.3f));

            ReplayBaseLightGray = new Rectangle(186, 731, 34, 34);
            ReplayBaseDarkGray = new Rectangle(186, 776, 34, 34);
            ReplayArrowGreen = new Rectangle(235, 724, 50, 46);
            ReplayArrowRed = new Rectangle(235, 771, 50, 46);

            MainMenuBackground = new Rectangle(770, 555, 50, 50);
            MainMenuBackground2 = new Rectangle(890, 555, 50, 50);
            MainMenuBackgroundPlane = new Rectangle(769, 674, 234, 98);
            AMainMenuSelectDest = new Rectangle(500, 580, Convert.ToInt32(Convert.ToSingle(A.Width) * 0.3f), Convert.ToInt32(Convert.ToSingle(A.Height) * 0.3f));
            BMainMenuBackDest = new Rectangle(680, 580, Convert.ToInt32(Convert.ToSingle(B.Width) * 0.3f), Convert.ToInt32(Convert.ToSingle(B.Height) * 0.3f));
            #endregion

            #region Controller

            DigitalPad = new Rectangle(677, 921, 95, 95);
            LeftBumper = new Rectangle(785, 846, 112, 48);
            RightBumper = new Rectangle(674, 846, 112, 48);
            #endregion
        }

        /// <summary>
        /// Must run before Draw, which uses the font for all of its text.
        /// </summary>
        public void LoadContent(ContentManager Content)
        {
            spriteFont = Content.Load<SpriteFont>("FontTest2");
        }

        /// <summary>
        /// Gives the middle key a smooth tangent from its two neighbours. dt and dv span from prev
        /// to next; each tangent takes the overall change dv in proportion to the length of its own
        /// side. With keys 250/180, 300/216.6 and 400/245: dt is 150 and dv is 65, so TangentIn is
        /// 65*50/150, about 21.7, and TangentOut is 65*100/150, about 43.3.
        /// </summary>
        void SetCurveKeyTangent(ref CurveKey prev, ref CurveKey cur, ref CurveKey next)
        {
            float dt = next.Position - prev.Position;
            float dv = next.Value - prev.Value;

            //If the curve is constant
            if (Math.Abs(dv) < float.Epsilon)
            {
                // When both neighbours hold the same value, flat tangents keep the curve from
                // overshooting between them.
                cur.TangentIn = 0;
                cur.TangentOut = 0;
            }
            //Otherwise, use a smoothing algorithm to compute the tangent.
            else
            {
                cur.TangentIn = dv * (cur.Position - prev.Position) / dt;
                cur.TangentOut = dv * (next.Position - cur.Position) / dt;
            }
        }

        /// <summary>
        /// Chooses top-left corners for every instrument from the display size and from whether the
        /// groups are split apart, then rebuilds all destination rectangles scaled by k. Source
        /// rectangles are untouched, so only the on-screen size changes.
        /// </summary>
        public void SetInstrumentPosition(bool appart, UserSettings settings)
        {
            // Large gives k 1, Medium 0.75 and Small 0.5; any other value leaves k at 1. add moves
            // the left group right and the right group left by 100, and offset is the row y used
            // by Large.
            float k = 1.0f;
            int add = 100;
            int offset = 500;

            switch (settings.instrumentDisplay)
            {
                case InstrumentDisplay.Large:
                    k = 1.0f;
                    break;
                case InstrumentDisplay.Medium:
                    k = 0.75f;
                    break;
                case InstrumentDisplay.Small:
                    k = 0.5f;
                    break;
            }

            if (appart)
            {
                // Split layout: levers, speed and horizon sit on the left; altimeter, heading and
                // the stall, gear and smoke panels sit on the right. For Large, Power lands at x
                // 120 and Smoke at x 1090.
                switch (settings.instrumentDisplay)
                {
                    // The default label sends any unlisted size through the Large positions.
                    case InstrumentDisplay.Large:
                    default:
                        PowerOffsetX = 20 + add;
                        PowerOffsetY = offset;
                        FlapsOffsetX = 90 + add;
                        FlapsOffsetY = offset;
                        TrimOffsetX = 160 + add;
                        TrimOffsetY = offset;
                        speedOffsetX = 240 + add;
                        speedOffsetY = offset;
                        HorizonOffsetX = 390 + add;
                        HorizonOffsetY = offset;

                        AltOffsetX = 740 - add;
                        AltOffsetY = offset;
                        HeadingOffsetX = 890 - add;
                        HeadingOffsetY = offset;
                        StallOffsetX = 1050 - add;
                        StallOffsetY = offset;
                        GearOffsetX = 1120 - add;
                        GearOffsetY = offset;
                        SmokeOffsetX = 1190 - add;
                        SmokeOffsetY = offset;
                        break;
                    case InstrumentDisplay.Medium:
                        PowerOffsetX = 20 + add;
                        PowerOffsetY = 550;
                        FlapsOffsetX = 72 + add;
                        FlapsOffsetY = 550;
                        TrimOffsetX = 124 + add;
                        TrimOffsetY = 550;
                        speedOffsetX = 191 + add;
                        speedOffsetY = 550;
                        HorizonOffsetX = 306 + add;
                        HorizonOffsetY = 550;

                        AltOffsetX = 840 - add;
                        AltOffsetY = 550;
                        HeadingOffsetX = 955 - add;
                        HeadingOffsetY = 550;
                        StallOffsetX = 1080 - add;
                        StallOffsetY = 550;
                        GearOffsetX = 1135 - add;
                        GearOffsetY = 550;
                        SmokeOffsetX = 1190 - add;
                        SmokeOffsetY = 550;
                        break;
                    case InstrumentDisplay.Small:
                        PowerOffsetX = 20 + add;
                        PowerOffsetY = 550;
                        FlapsOffsetX = 57 + add;
                        FlapsOffsetY = 550;
                        TrimOffsetX = 94 + add;
                        TrimOffsetY = 550;
                        speedOffsetX = 141 + add;
                        speedOffsetY = 550;
                        HorizonOffsetX = 219 + add;
                        HorizonOffsetY = 550;

                        AltOffsetX = 962 - add;
                        AltOffsetY = 550;
                        HeadingOffsetX = 1039 - add;
                        HeadingOffsetY = 550;
                        StallOffsetX = 1120 - add;
                        StallOffsetY = 550;
                        GearOffsetX = 1155 - add;
                        GearOffsetY = 550;
                        SmokeOffsetX = 1190 - add;
                        SmokeOffsetY = 550;
                        break;
                }
            }
            else
            {
                // Without the split, Large uses the same positions as the split layout, while
                // Medium and Small put the dials in a centred row with the levers and the heading
                // dial in a row below.
                switch (settings.instrumentDisplay)
                {
                    case InstrumentDisplay.Large:
                    default:
                        PowerOffsetX = 20 + add;
                        PowerOffsetY = offset;
                        FlapsOffsetX = 90 + add;
                        FlapsOffsetY = offset;
                        TrimOffsetX = 160 + add;
                        TrimOffsetY = offset;
                        speedOffsetX = 240 + add;
                        speedOffsetY = offset;
                        HorizonOffsetX = 390 + add;
                        HorizonOffsetY = offset;

                        AltOffsetX = 740 - add;
                        AltOffsetY = offset;
                        HeadingOffsetX = 890 - add;
                        HeadingOffsetY = offset;
                        StallOffsetX = 1050 - add;
                        StallOffsetY = offset;
                        GearOffsetX = 1120 - add;
                        GearOffsetY = offset;
                        SmokeOffsetX = 1190 - add;
                        SmokeOffsetY = offset;
                        break;
                    case InstrumentDisplay.Medium:
                        speedOffsetX = 460;
                        speedOffsetY = 450;
                        HorizonOffsetX = 582;
                        HorizonOffsetY = 450;
                        AltOffsetX = 704;
                        AltOffsetY = 450;
                        HeadingOffsetX = 582;
                        HeadingOffsetY = 570;
                        PowerOffsetX = 399;
                        PowerOffsetY = 564;
                        FlapsOffsetX = 454;
                        FlapsOffsetY = 564;
                        TrimOffsetX = 508;
                        TrimOffsetY = 564;
                        StallOffsetX = 710;
                        StallOffsetY = 564;
                        GearOffsetX = 765;
                        GearOffsetY = 564;
                        SmokeOffsetX = 820;
                        SmokeOffsetY = 564;
                        break;
                    case InstrumentDisplay.Small:
                        speedOffsetX = 519;
                        speedOffsetY = 505;
                        HorizonOffsetX = 601;
                        HorizonOffsetY = 504;
                        AltOffsetX = 683;
                        AltOffsetY = 505;
                        HeadingOffsetX = 602;
                        HeadingOffsetY = 589;
                        PowerOffsetX = 480;
                        PowerOffsetY = 589;
                        FlapsOffsetX = 517;
                        FlapsOffsetY = 589;
                        TrimOffsetX = 554;
                        TrimOffsetY = 589;
                        StallOffsetX = 687;
                        StallOffsetY = 589;
                        GearOffsetX = 722;
                        GearOffsetY = 589;
                        SmokeOffsetX = 757;
                        SmokeOffsetY = 589;
                        break;
                }
            }
            
            // Each size and inner offset is multiplied by k and rounded half to even: at Medium,
            // 75*0.75 is 56.25, giving 56, and 150*0.75 is 112.5, giving 112.
            PowerBase = new Rectangle(PowerOffsetX, PowerOffsetY, Convert.ToInt32(75 * k), Convert.ToInt32(150 * k));
            PowerLever = new Rectangle(Convert.ToInt32(22 * k) + PowerOffsetX, Convert.ToInt32(7 * k) + PowerOffsetY, Convert.ToInt32(46 * k), Convert.ToInt32(16 * k));
            FlapsBase = new Rectangle(FlapsOffsetX, FlapsOffsetY, Convert.ToInt32(75 * k), Convert.ToInt32(150 * k));
            FlapsLever = new Rectangle(Convert.ToInt32(22 * k) + FlapsOffsetX, Convert.ToInt32(7 * k) + FlapsOffsetY, Convert.ToInt32(46 * k), Convert.ToInt32(16 * k));
            TrimBase = new Rectangle(TrimOffsetX, TrimOffsetY, Convert.ToInt32(75 * k), Convert.ToInt32(150 * k));
            TrimLever = new Rectangle(Convert.ToInt32(24 * k) + TrimOffsetX, Convert.ToInt32(68 * k) + TrimOffsetY, Convert.ToInt32(28 * k), Convert.ToInt32(13 * k));

            StallBase = new Rectangle(StallOffsetX, StallOffsetY, Convert.ToInt32(75 * k), Convert.ToInt32(150 * k));
            StallLever = new Rectangle(StallOffsetX, StallOffsetY, Convert.ToInt32(75 * k), Convert.ToInt32(150 * k));
            GearBase = new Rectangle(GearOffsetX, GearOffsetY, Convert.ToInt32(75 * k), Convert.ToInt32(150 * k));
            GearLever = new Rectangle(GearOffsetX, GearOffsetY, Convert.ToInt32(75 * k), Convert.ToInt32(150 * k));
            SmokeBase = new Rectangle(SmokeOffsetX, SmokeOffsetY, Convert.ToInt32(75 * k), Convert.ToInt32(150 * k));
            SmokeLever = new Rectangle(SmokeOffsetX, SmokeOffsetY, Convert.ToInt32(75 * k), Convert.ToInt32(150 * k));

            speedBase = new Rectangle(speedOffsetX, speedOffsetY, Convert.ToInt32(150 * k), Convert.ToInt32(150 * k));
            speedDigit = new Rectangle(Convert.ToInt32(73 * k) + speedOffsetX, Convert.ToInt32(75 * k) + speedOffsetY, Convert.ToInt32(150 * k), Convert.ToInt32(150 * k));
            speedWarning = new Rectangle(speedOffsetX - Convert.ToInt32(20 * k), speedOffsetY - Convert.ToInt32(20 * k), Convert.ToInt32(190 * k), Convert.ToInt32(190 * k));
            // The height keeps the horizon strip's source aspect ratio at every scale, as in Init.
            HorizonBack = new Rectangle(Convert.ToInt32(75 * k) + HorizonOffsetX, Convert.ToInt32(75 * k) + HorizonOffsetY, Convert.ToInt32(150 * k), Convert.ToInt32(75.8427f * k));
            HorizonCircle = new Rectangle(Convert.ToInt32(75 * k) + HorizonOffsetX, Convert.ToInt32(75 * k) + HorizonOffsetY, Convert.ToInt32(150 * k), Convert.ToInt32(150 * k));
            HorizonTop = new Rectangle(Convert.ToInt32(1 * k) + HorizonOffsetX, Convert.ToInt32(4 * k) + HorizonOffsetY, Convert.ToInt32(150 * k), Convert.ToInt32(150 * k));
            AltBase = new Rectangle(AltOffsetX, AltOffsetY, Convert.ToInt32(150 * k), Convert.ToInt32(150 * k));
            AltDigitH = new Rectangle(Convert.ToInt32(75 * k) + AltOffsetX, Convert.ToInt32(73 * k) + AltOffsetY, Convert.ToInt32(150 * k), Convert.ToInt32(150 * k));
            AltDigitT = new Rectangle(Convert.ToInt32(75 * k) + AltOffsetX, Convert.ToInt32(73 * k) + AltOffsetY, Convert.ToInt32(150 * k), Convert.ToInt32(150 * k));
            HeadingBase = new Rectangle(HeadingOffsetX, HeadingOffsetY, Convert.ToInt32(150 * k), Convert.ToInt32(150 * k));
            HeadingDigit = new Rectangle(Convert.ToInt32(76 * k) + HeadingOffsetX, Convert.ToInt32(75 * k) + HeadingOffsetY, Convert.ToInt32(150 * k), Convert.ToInt32(150 * k));
            HeadingDigit2 = new Rectangle(Convert.ToInt32(76 * k) + HeadingOffsetX, Convert.ToInt32(75 * k) + HeadingOffsetY, Convert.ToInt32(150 * k), Convert.ToInt32(150 * k));
            // The -1 offset moves the heading cover up by k rounded; at Small, -0.5 rounds to 0.
            HeadingTop = new Rectangle(Convert.ToInt32(3 * k) + HeadingOffsetX, Convert.ToInt32(-1 * k) + HeadingOffsetY, Convert.ToInt32(150 * k), Convert.ToInt32(150 * k));
        }

        /// <summary>
        /// Must run once per frame before Draw so the dial angles are current.
        /// </summary>
        public void Update(GameTime gameTime, AircraftObject aircraft, bool trackADF, Vector3 ADFTarget)
        {
            elapsedTime += gameTime.ElapsedGameTime;

            // Uses a strict comparison, so a window ends only once the total passes one second;
            // subtracting one second rather than zeroing keeps the overshoot for the next window.
            if (elapsedTime > TimeSpan.FromSeconds(1))
            {
                elapsedTime -= TimeSpan.FromSeconds(1);
                // The count comes from DrawRacingTimes, so frames drawn while menus are active are
                // not counted.
                frameRate = frameCounter;
                frameCounter = 0;
            }

            SetPlaneOrientation(aircraft, trackADF, ADFTarget);
        }

        /// <summary>
        /// Every element is drawn in one BackToFront batch, so layer depth 1 is drawn first and 0
        /// last, on top. Text is drawn twice, a black copy at depth 0.5 offset by 2 pixels and the
        /// coloured copy at 0 in front of it.
        /// </summary>
        public void Draw(GameTime gameTime, Texture2D Instruments, AircraftObject aircraft, AircraftObject aircraftOpponent, Camera camera, UserSettings settings, Racing racing, Multiplayer multiplayer, GameStati gameStatus, bool trialMode, MenuCube menu, bool mapVisible, bool menuCubeVisible, FAGamePadState gamePadState, bool demoMode, int testNumber, int testNumber2, int testNumber3)
        {
            device.RasterizerState = RasterizerState.CullNone;
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied);

            if (gameStatus != GameStati.MenusActive)
            {
                DrawRacingTimes(aircraft, racing);
            }

            // Both distances use the object's own Y, so only the horizontal distance to the fixed
            // point counts; the larger of camera and aircraft decides.
            if (demoMode)
            {
                float distFromPoint1 = Vector3.Distance(camera.cameraPosition, new Vector3(5644.129f, camera.cameraPosition.Y, -3370.77f));
                float distFromPoint2 = Vector3.Distance(aircraft.position, new Vector3(5644.129f, aircraft.position.Y, -3370.77f));

                float distance = Math.Max(distFromPoint1, distFromPoint2);

                if (distance > 600.0f)
                {
                    // && binds tighter than ||, so the warning shows outside menus, or inside
                    // menus when the current page is neither the sales page nor the track
                    // selection page.
                    if (gameStatus != GameStati.MenusActive || !(menu.GetCurrentPage() is UIPageSalesMenu) && !(menu.GetCurrentPage() is UIPageRacingMenuSelectTrack))
                    {
                        // Alpha rises linearly from 0 at 600 to 1 at 800 and stays at 1 beyond: a
                        // distance of 700 gives 0.5.
                        float fcal = (MathHelper.Clamp(distance, 600.0f, 800.0f) - 600.0f) / 200.0f;

                        spriteBatch.DrawString(spriteFont, "WARNING", new Vector2(559.0f, 210.0f), new Color(0, 0, 0, fcal), 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                        spriteBatch.DrawString(spriteFont, "WARNING", new Vector2(557.0f, 208.0f), new Color(1.0f, 0, 0, fcal), 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                        spriteBatch.DrawString(spriteFont, "You are close to the border of the demo area.", new Vector2(259.0f, 250.0f), new Color(0, 0, 0, fcal), 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                        spriteBatch.DrawString(spriteFont, "You are close to the border of the demo area.", new Vector2(257.0f, 248.0f), new Color(1.0f, 1.0f, 1.0f, fcal), 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                        spriteBatch.DrawString(spriteFont, "Check your position on the map.", new Vector2(399.0f, 295.0f), new Color(0, 0, 0, fcal), 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                        spriteBatch.DrawString(spriteFont, "Check your position on the map.", new Vector2(397.0f, 293.0f), new Color(1.0f, 1.0f, 1.0f, fcal), 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                    }
                }
            }

            if (multiplayer.SessionExists())
            {
                float badConnection = 0.0f;
                float bigMiss = 0.0f;
                
                // The host reads miss counts from multiplayerInfo; a client reads averaged values
                // kept on its aircraft.
                if (multiplayer.Host)
                {
                    badConnection = multiplayer.multiplayerInfo.clientMisses;
                    bigMiss = multiplayer.multiplayerInfo.clientMissesLarge;
                }
                else
                {
                    badConnection = aircraft.averageClientMisses.AverageValue;
                    bigMiss = aircraft.averageClientMissesLarge.AverageValue;
                }
                    
                float red = 1.0f;
                float g = 1.0f;
                float b = 0.0f;
                float a = 1.0f;

                // Green falls from 1 at 1.6 misses to 0.01 at 2.5, shifting yellow toward red.
                // Alpha rises from 0 at 1.4 to 0.6 at 1.65: a value of 2.0 gives green 0.56 and
                // alpha 0.6. The icon is drawn at 0.7 of that alpha.
                g = 1.0f - (MathHelper.Clamp(badConnection, 1.6f, 2.5f) - 1.6f) * 1.1f;
                b = 0.0f;
                a = (MathHelper.Clamp(badConnection, 1.4f, 1.65f) - 1.4f) * 4.0f * 0.6f;

                spriteBatch.Draw(Instruments, new Rectangle(975, 120, 75, 66), new Rectangle(665, 243, 150, 132), new Color(red, g, b, a * 0.7f), 0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.None, 1.0f);

                // The "Bad Connection" text uses the large-miss value with the same ramps.
                g = 1.0f - (MathHelper.Clamp(bigMiss, 1.6f, 2.5f) - 1.6f) * 1.1f;
                b = 0.0f;
                a = (MathHelper.Clamp(bigMiss, 1.4f, 1.65f) - 1.4f) * 4.0f * 0.6f;

                spriteBatch.DrawString(spriteFont, "Bad Connection", new Vector2(950, 190), new Color(red, g, b, a), 0.0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0.5f);
            }

            // These branches are exclusive: the connection screen wins, and while a replay or race
            // is being saved or loaded, nothing below is drawn.
            if (showConnectionScreen)
            {
                spriteBatch.Draw(Instruments, new Rectangle(0, 0, 1280, 720), new Rectangle(MainMenuBackground2.X, MainMenuBackground2.Y, MainMenuBackground2.Width, MainMenuBackground2.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.None, 1.0f);

                // With no controller connected, the prompt asks for reconnection instead of
                // showing the A button.
                if (gamePadState.State.IsConnected == false)
                {
                    spriteBatch.DrawString(spriteFont, "Please reconnect your controller.", new Vector2(374, 340), Color.Black, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                    spriteBatch.DrawString(spriteFont, "Please reconnect your controller.", new Vector2(372, 338), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                }
                else
                {
                    spriteBatch.DrawString(spriteFont, "Press 'A' to continue", new Vector2(474, 340), Color.Black, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                    spriteBatch.DrawString(spriteFont, "Press 'A' to continue", new Vector2(472, 338), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                    spriteBatch.Draw(Instruments, new Vector2(434, 342), new Rectangle(A.X, A.Y, A.Width, A.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.3f, SpriteEffects.None, 0.0f);
                }
            }
            else if (aircraft.replay.savingActive || aircraft.replay.loadingActive)
            {
            }
            else if (racing.loadingActive || racing.savingActive)
            {
            }
            else
            {
                if (showRaceRequestMessage)
                {
                    // Shifts the whole invitation 200 pixels up from its base coordinates.
                    int raceAddY = 200;

                    spriteBatch.DrawString(spriteFont, "Do you want to enter a multiplayer race?", new Vector2(325, 425 - raceAddY), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);

                    // Values 0 to 5 name a track; any other value leaves out the track line but
                    // still shows Accept and Decline.
                    switch(multiplayer.multiplayerInfo.hostTime)
                    {
                        case 0:
                            spriteBatch.DrawString(spriteFont, "Race track: Island Hopper", new Vector2(325, 455 - raceAddY), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                            break;
                        case 1:
                            spriteBatch.DrawString(spriteFont, "Race track: Cape Elephant", new Vector2(325, 455 - raceAddY), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                            break;
                        case 2:
                            spriteBatch.DrawString(spriteFont, "Race track: Home Run", new Vector2(325, 455 - raceAddY), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                            break;
                        case 3:
                            spriteBatch.DrawString(spriteFont, "Race track: Desert Trail", new Vector2(325, 455 - raceAddY), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                            break;
                        case 4:
                            spriteBatch.DrawString(spriteFont, "Race track: West Coast", new Vector2(325, 455 - raceAddY), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                            break;
                        case 5:
                            spriteBatch.DrawString(spriteFont, "Race track: Death Valley", new Vector2(325, 455 - raceAddY), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                            break;
                    }
                    
                    spriteBatch.DrawString(spriteFont, "Accept", new Vector2(515, 493 - raceAddY), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                    spriteBatch.Draw(Instruments, new Vector2(485, 500 - raceAddY), new Rectangle(A.X, A.Y, A.Width, A.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.3f, SpriteEffects.None, 0.0f);

                    spriteBatch.DrawString(spriteFont, "Decline", new Vector2(705, 493 - raceAddY), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                    spriteBatch.Draw(Instruments, new Vector2(673, 500 - raceAddY), new Rectangle(B.X, B.Y, B.Width, B.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.3f, SpriteEffects.None, 0.0f);
                }

                // Control hints appear only when the settings allow them, the menu cube is hidden
                // and the replay options menu is closed.
                if (settings.hideOnScreenInstructions == false && !menuCubeVisible)
                {
                    if (!aircraft.replay.optionsMenuActive)
                    {
                        int yAdd2 = 393;
                        
                        spriteBatch.DrawString(spriteFont, "Menu", new Vector2(1043, 411), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                        spriteBatch.Draw(Instruments, new Vector2(991, 403), new Rectangle(Start.X, Start.Y, Start.Width, Start.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.5f, SpriteEffects.None, 0.0f);

                        if (!mapVisible)
                        {
                            // yAdd2 - 4 - 23 places the text at y 366, and the Y icon at 374
                            // beside it.
                            spriteBatch.DrawString(spriteFont, "Camera", new Vector2(177, yAdd2 - 4 - 23), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                            spriteBatch.Draw(Instruments, new Vector2(146, yAdd2 + 4 - 23), new Rectangle(Y.X, Y.Y, Y.Width, Y.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.3f, SpriteEffects.None, 0.0f);
                            spriteBatch.Draw(Instruments, new Vector2(146, 412), new Rectangle(LeftStick.X, LeftStick.Y, LeftStick.Width, LeftStick.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.3f, SpriteEffects.None, 0.5f);
                            spriteBatch.DrawString(spriteFont, "Click for map", new Vector2(177, 406), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);

                            // The distance hint, B together with either bumper, appears only in
                            // the four follow-camera modes.
                            if (camera.cameraMode == CameraMode.FollowAircraftDynamicCam || camera.cameraMode == CameraMode.FollowAircraftDynamicCamStableHorizon || camera.cameraMode == CameraMode.FollowAircraftStaticCam || camera.cameraMode == CameraMode.FollowAircraftStaticCamStableHorizon)
                            {
                                spriteBatch.Draw(Instruments, new Vector2(146, 460), new Rectangle(B.X, B.Y, B.Width, B.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.3f, SpriteEffects.None, 0.0f);
                                spriteBatch.DrawString(spriteFont, "+", new Vector2(177, 452), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);

                                spriteBatch.Draw(Instruments, new Vector2(200, 449), new Rectangle(LeftBumper.X, LeftBumper.Y, LeftBumper.Width, LeftBumper.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.5f, SpriteEffects.None, 0.0f);
                                spriteBatch.Draw(Instruments, new Vector2(200, 475), new Rectangle(RightBumper.X, RightBumper.Y, RightBumper.Width, RightBumper.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.5f, SpriteEffects.None, 0.0f);
                                spriteBatch.DrawString(spriteFont, "Distance", new Vector2(265, 452), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                            }
                            if (camera.cameraMode == CameraMode.Free)
                            {
                                // Replay-only zoom hints are drawn in free-look mode when a replay
                                // is running.
                                if (camera.freeCamLookAtAircraft)
                                {
                                    spriteBatch.DrawString(spriteFont, "Free look", new Vector2(177, 446), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);

                                    if (aircraft.replay.replayActive)
                                    {
                                        spriteBatch.DrawString(spriteFont, FlightAdventure2.Properties.Strings.Zoom, new Vector2(220, 152), Color.Black, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                                        spriteBatch.DrawString(spriteFont, FlightAdventure2.Properties.Strings.Zoom, new Vector2(218, 150), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);

                                        spriteBatch.Draw(Instruments, new Vector2(165, 142), new Rectangle(DigitalPad.X, DigitalPad.Y, DigitalPad.Width, DigitalPad.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.5f, SpriteEffects.None, 0.5f);
                                        spriteBatch.Draw(Instruments, new Vector2(183, 139), new Rectangle(ArrowUp.X, ArrowUp.Y, ArrowUp.Width, ArrowUp.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.5f, SpriteEffects.None, 0.0f);
                                        spriteBatch.Draw(Instruments, new Vector2(183, 171), new Rectangle(ArrowDown.X, ArrowDown.Y, ArrowDown.Width, ArrowDown.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.5f, SpriteEffects.None, 0.0f);
                                    }

                                }
                                else
                                {
                                    spriteBatch.DrawString(spriteFont, "Look at aircraft", new Vector2(177, 446), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                                }
                                spriteBatch.Draw(Instruments, new Vector2(146, 454), new Rectangle(B.X, B.Y, B.Width, B.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.3f, SpriteEffects.None, 0.0f);
                            }
                        }
                        else
                        {
                            spriteBatch.Draw(Instruments, new Vector2(146, 412), new Rectangle(LeftStick.X, LeftStick.Y, LeftStick.Width, LeftStick.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.3f, SpriteEffects.None, 0.5f);
                            spriteBatch.DrawString(spriteFont, "Click to exit map", new Vector2(177, 406), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                        }
                    }
                }

                // The reset prompt appears only outside replays, when the physics flag fubar is
                // set.
                if (aircraft.replay.replayActive == false)
                {
                    if (aircraft.physics.fubar)
                    {
                        int resetFlightAddY = 150;

                        spriteBatch.DrawString(spriteFont, "Reset Flight", new Vector2(516, 59 + resetFlightAddY), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                        spriteBatch.Draw(Instruments, new Vector2(485, 67 + resetFlightAddY), new Rectangle(A.X, A.Y, A.Width, A.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.3f, SpriteEffects.None, 0.0f);
                    }

                }

                if (!settings.settingsMenuActive)
                {
                    if (aircraft.replay.replayActive)
                    {
                        // On the first frame of a replay the pulse restarts at zero.
                        if (replayActiveLastFrame == false)
                        {
                            replayActiveBlink = TimeSpan.Zero;
                        }
                        // Advances a fixed 1/30 second per Draw call rather than by the game time
                        // passed in.
                        replayActiveBlink += TimeSpan.FromSeconds(1.0 / 30.0);
                        // For the first second the "R" is steady; during the second, its scale is
                        // 2 minus the elapsed seconds, shrinking from 1 toward 0 around origin
                        // (10,12). At 2 seconds the timer resets, and no "R" is drawn on that
                        // frame.
                        if (replayActiveBlink < TimeSpan.FromSeconds(1))
                        {
                            spriteBatch.DrawString(spriteFont, "R", new Vector2(1073, 70), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                        }
                        else if(replayActiveBlink < TimeSpan.FromSeconds(2))
                        {
                            float scale2 = 2.0f - Convert.ToSingle(replayActiveBlink.TotalSeconds);
                            spriteBatch.DrawString(spriteFont, "R", new Vector2(1083, 82), Color.White, 0.0f, new Vector2(10.0f, 12.0f), scale2, SpriteEffects.None, 0.0f);
                        }
                        else
                        {
                            replayActiveBlink = TimeSpan.Zero;
                        }
                        if (aircraft.replay.paused)
                        {
                            spriteBatch.Draw(Instruments, new Vector2(1039, 74), new Rectangle(replayPauseOn.X, replayPauseOn.Y, replayPauseOn.Width, replayPauseOn.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 1.0f, SpriteEffects.None, 1.0f);
                        }
                        else
                        {
                            spriteBatch.Draw(Instruments, new Vector2(1039, 74), new Rectangle(replayPauseOff.X, replayPauseOff.Y, replayPauseOff.Width, replayPauseOff.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 1.0f, SpriteEffects.None, 1.0f);
                        }

                        if (settings.hideOnScreenInstructions == false && !menuCubeVisible)
                        {
                            spriteBatch.Draw(Instruments, new Vector2(1003, 79), new Rectangle(A.X, A.Y, A.Width, A.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.3f, SpriteEffects.None, 0.0f);

                            // The missing-parts hint appears if either this aircraft's replay or
                            // the opponent's reports a parts mismatch.
                            if (aircraft.replay.planePartsMismatch || aircraftOpponent.replay.planePartsMismatch)
                            {
                                spriteBatch.DrawString(spriteFont, "Missing parts info", new Vector2(851, 452), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                                spriteBatch.Draw(Instruments, new Vector2(814, 458), new Rectangle(X.X, X.Y, X.Width, X.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.3f, SpriteEffects.None, 1.0f);
                            }

                            spriteBatch.Draw(Instruments, new Vector2(192, 76), new Rectangle(LeftTrigger.X, LeftTrigger.Y, LeftTrigger.Width, LeftTrigger.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.3f, SpriteEffects.None, 1.0f);
                            spriteBatch.Draw(Instruments, new Vector2(225, 76), new Rectangle(RightTrigger.X, RightTrigger.Y, RightTrigger.Width, RightTrigger.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.3f, SpriteEffects.None, 1.0f);
                            spriteBatch.Draw(Instruments, new Vector2(159, 86), new Rectangle(FastBackward.X, FastBackward.Y, FastBackward.Width, FastBackward.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 1.0f, SpriteEffects.None, 1.0f);
                            spriteBatch.Draw(Instruments, new Vector2(255, 86), new Rectangle(FastForward.X, FastForward.Y, FastForward.Width, FastForward.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 1.0f, SpriteEffects.None, 1.0f);
                            spriteBatch.DrawString(spriteFont, "End Replay", new Vector2(1043, 29), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                            spriteBatch.Draw(Instruments, new Vector2(990, 23), new Rectangle(Back.X, Back.Y, Back.Width, Back.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.5f, SpriteEffects.None, 0.0f);
                        }
                        replayActiveLastFrame = true;
                    }
                    else
                    {
                        // Outside a replay, the Back hint reads "Replay", but not during a race.
                        if (settings.hideOnScreenInstructions == false && !menuCubeVisible && !racing.raceActive)
                        {
                            spriteBatch.DrawString(spriteFont, "Replay", new Vector2(1043, 29), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                            spriteBatch.Draw(Instruments, new Vector2(990, 23), new Rectangle(Back.X, Back.Y, Back.Width, Back.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.5f, SpriteEffects.None, 0.0f);
                        }
                        replayActiveLastFrame = false;
                    }
                }

                // Instruments are drawn during the simulation or a race, or in menus whose current
                // page reports instruments visible, unless the display setting is None.
                if (gameStatus == GameStati.SimulationRunning || gameStatus == GameStati.RaceActive || (gameStatus == GameStati.MenusActive && menu.InstrumentsVisible()))
                {
                    if (settings.instrumentDisplay != InstrumentDisplay.None)
                    {
                        bool manualControl = false;

                        // The stick that counts as manual input depends on the stick layout;
                        // either that stick or either trigger past 0.05 counts.
                        if (settings.stickLayout == StickLayout.LeftFlyer)
                        {
                            manualControl = Math.Max(gamePadState.LeftStick.Length(), Math.Max(gamePadState.State.Triggers.Left, gamePadState.State.Triggers.Right)) > 0.05f;
                        }
                        else
                        {
                            manualControl = Math.Max(gamePadState.RightStick.Length(), Math.Max(gamePadState.State.Triggers.Left, gamePadState.State.Triggers.Right)) > 0.05f;
                        }

                        float vaWarning = aircraft.physics.VaWarning;

                        float xShake = 0;
                        int yAdd = 0;
                        int zAdd = 0;

                        // The panel shakes only when control-surface damage is on, VaWarning is
                        // positive, speed exceeds 252, the camera is not free, no replay is
                        // running and the player is giving input.
                        if (aircraft.physics.DamageControlSurfaces)
                        {
                            if (vaWarning > 0 && aircraft.speed > 252 && camera.cameraMode != CameraMode.Free && aircraft.replay.replayActive == false)
                            {
                                if (manualControl == true)
                                {
                                    xShake = vaWarning;
                                    // Offsets fall in [-3v, 3v) after rounding: with vaWarning 1,
                                    // Next(6) minus 3 gives -3 to 2 pixels. Every instrument's
                                    // destination is moved by the same pair, so the whole panel
                                    // shakes together.
                                    yAdd = r.Next(Convert.ToInt32(vaWarning * 6)) - Convert.ToInt32(vaWarning * 3);
                                    zAdd = r.Next(Convert.ToInt32(vaWarning * 6)) - Convert.ToInt32(vaWarning * 3);
                                }
                            }
                        }
                        float speedtmp2 = 0;

                        // Speeds of 700 or more skip the curve and use 700 directly as the angle
                        // in degrees.
                        if (aircraft.speed < 700)
                        {
                            speedtmp2 = speedCurve.Evaluate(aircraft.speed);
                        }
                        else
                        {
                            speedtmp2 = 700;
                        }

                        spriteBatch.Draw(Instruments, new Rectangle(speedBase.X + yAdd, speedBase.Y + zAdd, speedBase.Width, speedBase.Height), new Rectangle(speedBaseOrigin.X, speedBaseOrigin.Y, speedBaseOrigin.Width, speedBaseOrigin.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.None, 0.9f);
                        // The needle turns about source point (86,88) by the curve's angle; at
                        // speed 100 that is 72.2 degrees.
                        spriteBatch.Draw(Instruments, new Rectangle(speedDigit.X + yAdd, speedDigit.Y + zAdd, speedDigit.Width, speedDigit.Height), new Rectangle(speedDigitOrigin.X, speedDigitOrigin.Y, speedDigitOrigin.Width, speedDigitOrigin.Height), Color.White, MathHelper.ToRadians(speedtmp2), new Vector2(86, 88), SpriteEffects.None, 0.0f);

                        // The glow steps down 0.05 per Draw call and jumps back to 1 once it drops
                        // below 0.6, about eight steps per cycle. It is multiplied by xShake, so
                        // it stays invisible unless the panel is shaking.
                        WarningGlow -= 0.05f;
                        if (WarningGlow < 0.6)
                            WarningGlow = 1.0f;

                        // The shake offsets are added to the glow's source rectangle here, not to
                        // its destination.
                        spriteBatch.Draw(Instruments, speedWarning, new Rectangle(908+yAdd, 786+zAdd, 114, 114), new Color(1.0f, 1.0f, 1.0f, WarningGlow * xShake), 0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.None, 1.0f);

                        // Altitude minus 0.13 is scaled by 3.281 and by 10, then wrapped: at Y
                        // 100.13 the value is 3281, so the hand on the 1000 cycle turns 281*0.36,
                        // about 101 degrees, and the hand on the 10000 cycle turns about 118
                        // degrees. C# % keeps the sign, so below 0.13 both hands turn negative.
                        float alttmp1 = (aircraft.position.Y - 0.13f) * 3.281f * 10 % 1000 * 360 / 1000;
                        float alttmp2 = (aircraft.position.Y - 0.13f) * 3.281f * 10 % 10000 * 360 / 10000;

                        spriteBatch.Draw(Instruments, new Rectangle(AltBase.X+yAdd, AltBase.Y+zAdd, AltBase.Width, AltBase.Height), new Rectangle(AltBaseOrigin.X, AltBaseOrigin.Y, AltBaseOrigin.Width, AltBaseOrigin.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.None, 1.0f);
                        spriteBatch.Draw(Instruments, new Rectangle(AltDigitT.X+yAdd, AltDigitT.Y+zAdd, AltDigitT.Width, AltDigitT.Height), new Rectangle(AltDigitOriginT.X, AltDigitOriginT.Y, AltDigitOriginT.Width, AltDigitOriginT.Height), Color.White, MathHelper.ToRadians(alttmp2), new Vector2(82, 87), SpriteEffects.None, 0.5f);
                        spriteBatch.Draw(Instruments, new Rectangle(AltDigitH.X+yAdd, AltDigitH.Y+zAdd, AltDigitH.Width, AltDigitH.Height), new Rectangle(AltDigitOriginH.X, AltDigitOriginH.Y, AltDigitOriginH.Width, AltDigitOriginH.Height), Color.White, MathHelper.ToRadians(alttmp1), new Vector2(85, 86), SpriteEffects.None, 0.0f);
                        
                        spriteBatch.Draw(Instruments, new Rectangle(HeadingBase.X+yAdd, HeadingBase.Y+zAdd, HeadingBase.Width, HeadingBase.Height), new Rectangle(HeadingBaseOrigin.X, HeadingBaseOrigin.Y, HeadingBaseOrigin.Width, HeadingBaseOrigin.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.None, 1.0f);
                        // The compass card turns by -yaw and the ADF needle by adf; both come from
                        // SetPlaneOrientation, so Update must have run.
                        spriteBatch.Draw(Instruments, new Rectangle(HeadingDigit.X+yAdd, HeadingDigit.Y+zAdd, HeadingDigit.Width, HeadingDigit.Height), new Rectangle(HeadingDigitOrigin.X, HeadingDigitOrigin.Y, HeadingDigitOrigin.Width, HeadingDigitOrigin.Height), Color.White, MathHelper.ToRadians(-yaw), new Vector2(89, 90), SpriteEffects.None, 0.5f);
                        spriteBatch.Draw(Instruments, new Rectangle(HeadingDigit2.X+yAdd, HeadingDigit2.Y+zAdd, HeadingDigit2.Width, HeadingDigit2.Height), new Rectangle(HeadingDigitOrigin2.X, HeadingDigitOrigin2.Y, HeadingDigitOrigin2.Width, HeadingDigitOrigin2.Height), Color.White, MathHelper.ToRadians(adf), new Vector2(89, 90), SpriteEffects.None, 0.4f);
                        spriteBatch.Draw(Instruments, new Rectangle(HeadingTop.X+yAdd, HeadingTop.Y+zAdd, HeadingTop.Width, HeadingTop.Height), new Rectangle(HeadingTopOrigin.X, HeadingTopOrigin.Y, HeadingTopOrigin.Width, HeadingTopOrigin.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.None, 0.0f);

                        // Pitch is clamped to plus or minus 40 so the moving source window stays
                        // within 40 pixels of its starting row in the sheet.
                        float tmpPitch = pitch;

                        if (pitch > 40)
                        {
                            tmpPitch = 40;
                        }
                        if (pitch < -40)
                        {
                            tmpPitch = -40;
                        }

                        // A pitch of 10 moves the sampled strip from row 400 to row 390; the value
                        // is rounded to whole pixels.
                        HorizonBackOffset.Y = HorizonBackOrigin.Y - Convert.ToInt32(tmpPitch);
                        // The strip and the ring turn about their own source centres by roll; the
                        // cover drawn at depth 0 stays fixed.
                        spriteBatch.Draw(Instruments, new Rectangle(HorizonBack.X+yAdd, HorizonBack.Y+zAdd, HorizonBack.Width, HorizonBack.Height), new Rectangle(HorizonBackOffset.X, HorizonBackOffset.Y, HorizonBackOffset.Width, HorizonBackOffset.Height), Color.White, MathHelper.ToRadians(roll), new Vector2(87, 42), SpriteEffects.None, 1.0f);
                        spriteBatch.Draw(Instruments, new Rectangle(HorizonCircle.X+yAdd, HorizonCircle.Y+zAdd, HorizonCircle.Width, HorizonCircle.Height), new Rectangle(HorizonCircleOrigin.X, HorizonCircleOrigin.Y, HorizonCircleOrigin.Width, HorizonCircleOrigin.Height), Color.White, MathHelper.ToRadians(roll), new Vector2(87, 86), SpriteEffects.None, 0.5f);
                        spriteBatch.Draw(Instruments, new Rectangle(HorizonTop.X+yAdd, HorizonTop.Y+zAdd, HorizonTop.Width, HorizonTop.Height), new Rectangle(HorizonTopOrigin.X, HorizonTopOrigin.Y, HorizonTopOrigin.Width, HorizonTopOrigin.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.None, 0.0f);

                        spriteBatch.Draw(Instruments, new Rectangle(PowerBase.X+yAdd, PowerBase.Y+zAdd, PowerBase.Width, PowerBase.Height), new Rectangle(PowerBaseOrigin.X, PowerBaseOrigin.Y, PowerBaseOrigin.Width, PowerBaseOrigin.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.None, 1.0f);
                        // The origin Y is 0 at full power and -169 at zero power; a negative
                        // origin draws the lever lower, in source pixels.
                        spriteBatch.Draw(Instruments, new Rectangle(PowerLever.X+yAdd, PowerLever.Y+zAdd, PowerLever.Width, PowerLever.Height), new Rectangle(PowerLeverOrigin.X, PowerLeverOrigin.Y, PowerLeverOrigin.Width, PowerLeverOrigin.Height), Color.White, 0.0f, new Vector2(0.0f, aircraft.powerPercentage * 169 - 169), SpriteEffects.None, 0.5f);
                        spriteBatch.Draw(Instruments, new Rectangle(FlapsBase.X+yAdd, FlapsBase.Y+zAdd, FlapsBase.Width, FlapsBase.Height), new Rectangle(FlapsBaseOrigin.X, FlapsBaseOrigin.Y, FlapsBaseOrigin.Width, FlapsBaseOrigin.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.None, 1.0f);
                        // Flaps and trim move their levers through the origin the same way: flaps
                        // / 60 * 185 and trim * 85 / 5, so a trim of 5 gives 85.
                        spriteBatch.Draw(Instruments, new Rectangle(FlapsLever.X+yAdd, FlapsLever.Y+zAdd, FlapsLever.Width, FlapsLever.Height), new Rectangle(FlapsLeverOrigin.X, FlapsLeverOrigin.Y, FlapsLeverOrigin.Width, FlapsLeverOrigin.Height), Color.White, 0.0f, new Vector2(0.0f, aircraft.flaps / 60 * 185), SpriteEffects.None, 0.5f);
                        spriteBatch.Draw(Instruments, new Rectangle(TrimBase.X+yAdd, TrimBase.Y+zAdd, TrimBase.Width, TrimBase.Height), new Rectangle(TrimBaseOrigin.X, TrimBaseOrigin.Y, TrimBaseOrigin.Width, TrimBaseOrigin.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.None, 1.0f);
                        spriteBatch.Draw(Instruments, new Rectangle(TrimLever.X+yAdd, TrimLever.Y+zAdd, TrimLever.Width, TrimLever.Height), new Rectangle(TrimLeverOrigin.X, TrimLeverOrigin.Y, TrimLeverOrigin.Width, TrimLeverOrigin.Height), Color.White, 0.0f, new Vector2(0.0f, aircraft.trim * 85 / 5), SpriteEffects.None, 0.5f);
                        // The stall panel shows its base face normally and the lever face while
                        // the aircraft is stalled.
                        if (aircraft.stall == false)
                        {
                            spriteBatch.Draw(Instruments, new Rectangle(StallBase.X+yAdd, StallBase.Y+zAdd, StallBase.Width, StallBase.Height), new Rectangle(StallBaseOrigin.X, StallBaseOrigin.Y, StallBaseOrigin.Width, StallBaseOrigin.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.None, 0.8f);
                        }
                        else
                        {
                            spriteBatch.Draw(Instruments, new Rectangle(StallLever.X+yAdd, StallLever.Y+zAdd, StallLever.Width, StallLever.Height), new Rectangle(StallLeverOrigin.X, StallLeverOrigin.Y, StallLeverOrigin.Width, StallLeverOrigin.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.None, 0.8f);
                        }
                        // The smoke panel shows its lever face only while smoke is on and no fire
                        // is set.
                        if (aircraft.smoke == false || aircraft.fire == true)
                        {
                            spriteBatch.Draw(Instruments, new Rectangle(SmokeBase.X+yAdd, SmokeBase.Y+zAdd, SmokeBase.Width, SmokeBase.Height), new Rectangle(SmokeBaseOrigin.X, SmokeBaseOrigin.Y, SmokeBaseOrigin.Width, SmokeBaseOrigin.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.None, 1.0f);
                        }
                        else
                        {
                            spriteBatch.Draw(Instruments, new Rectangle(SmokeLever.X+yAdd, SmokeLever.Y+zAdd, SmokeLever.Width, SmokeLever.Height), new Rectangle(SmokeLeverOrigin.X, SmokeLeverOrigin.Y, SmokeLeverOrigin.Width, SmokeLeverOrigin.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.None, 0.9f);
                        }
                        // The gear face switches once the gear value reaches 0.8.
                        if (aircraft.gear < 0.8f)
                        {
                            spriteBatch.Draw(Instruments, new Rectangle(GearBase.X+yAdd, GearBase.Y+zAdd, GearBase.Width, GearBase.Height), new Rectangle(GearBaseOrigin.X, GearBaseOrigin.Y, GearBaseOrigin.Width, GearBaseOrigin.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.None, 0.95f);
                        }
                        else
                        {
                            spriteBatch.Draw(Instruments, new Rectangle(GearLever.X+yAdd, GearLever.Y+zAdd, GearLever.Width, GearLever.Height), new Rectangle(GearLeverOrigin.X, GearLeverOrigin.Y, GearLeverOrigin.Width, GearLeverOrigin.Height), Color.White, 0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.None, 0.6f);
                        }
                    }
                }
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Draws race clocks during a race. Live clocks show when no replay is running; in a
        /// replay, a clock rebuilt from the frame number shows instead. It also counts frames for
        /// Update's frame rate, so it must be called once per Draw.
        /// </summary>
        private void DrawRacingTimes(AircraftObject aircraft, Racing racing)
        {
            int currentCentiFirst, currentCentiSecond;
            int currentCenti = racing.countdown.centiSeconds;
            int currentCentiWarning = racing.countdown.centiSecondsLastMinute;

            currentCentiFirst = racing.countdown.centiSecondsFirst;
            currentCentiSecond = racing.countdown.centiSecondsSecond;

            // Replay frames are turned into centiseconds at 30 per second, minus the countdown's
            // offset: frame 300 gives 1000 before the offset.
            int currentCentiReplay = Convert.ToInt32(Convert.ToDouble(aircraft.replay.currentReplayFrame_NR) * 100.0 / 30.0) - racing.countdown.centiSecondsOffset;

            frameCounter++;

            if (racing.raceActive)
            {
                if (!aircraft.replay.replayActive)
                {
                    spriteBatch.DrawTime(spriteFont, currentCenti, new Vector2(580.0f, 68.0f), Color.White);
                    // The red last-minute clock, the gold first time and the silver second time
                    // each appear only when their flag or value calls for them; a time of zero is
                    // treated as not yet set.
                    if (racing.countdown.signalLastMinute)
                    {
                        spriteBatch.DrawTime(spriteFont, currentCentiWarning, new Vector2(580.0f, 98.0f), Color.Red);
                    }
                    if (currentCentiFirst > 0)
                    {
                        spriteBatch.DrawTime(spriteFont, currentCentiFirst, new Vector2(780.0f, 68.0f), Color.Gold);
                    }
                    if (currentCentiSecond > 0)
                    {
                        spriteBatch.DrawTime(spriteFont, currentCentiSecond, new Vector2(780.0f, 98.0f), Color.Silver);
                    }
                }
                else
                {
                    // The replay clock is drawn only when the race has at least one light pair.
                    if (aircraft.replay.replayActive && racing.GetNumberOfLightPairs() > 0)
                        spriteBatch.DrawTime(spriteFont, currentCentiReplay, new Vector2(580.0f, 68.0f), Color.White);
                }
            }
        }

        public void SetCorrectionValues(int X, int Y, int Z)
        {
            Xcorr = X;
            Ycorr = Y;
            Zcorr = Z;
        }

        /// <summary>
        /// Written by SetPlaneOrientation each Update; Draw reads roll, pitch, yaw and adf as
        /// degrees.
        /// </summary>
        Vector3 planeOrientation = Vector3.UnitX;

        float roll = 0.0f;
        float pitch = 0.0f;
        float yaw = 0.0f;

        float adf = 0.0f;

        /// <summary>
        /// Derives a compass yaw from the aircraft's look direction, copies pitch and roll, and
        /// optionally computes the ADF bearing to a target relative to that yaw.
        /// </summary>
        public void SetPlaneOrientation(AircraftObject aircraft, bool setADF, Vector3 ADFPos)
        {
            planeOrientation = Vector3.Normalize(aircraft.lookAt);

            // A look direction with no horizontal part, straight up or down, has no heading, so
            // the previous yaw is kept.
            if (planeOrientation.X != 0 || planeOrientation.Z != 0)
            {
                // 360 - (180 + atan2(x, z)) gives 180 minus the atan2 angle, in [0, 360): looking
                // along +Z gives 180, and along +X gives 90.
                yaw = 360f - (180f + MathHelper.ToDegrees(Convert.ToSingle(Math.Atan2(Convert.ToDouble(planeOrientation.X), Convert.ToDouble(planeOrientation.Z)))));
            }

            pitch = aircraft.pitch;

            roll = aircraft.roll;

            if (setADF)
            {
                Vector3 adfVec = ADFPos - aircraft.position;

                // A target directly above or below keeps the previous bearing.
                if (adfVec.X != 0 || adfVec.Z != 0)
                {
                    // Same formula as yaw, applied to the direction to the target, then made
                    // relative by subtracting yaw; the result can be anywhere from -360 to 360,
                    // and the sprite rotation handles that range. A target at 90 with yaw 180
                    // gives -90.
                    adf = 360 - (180f + MathHelper.ToDegrees(Convert.ToSingle(Math.Atan2(Convert.ToDouble(adfVec.X), Convert.ToDouble(adfVec.Z)))));
                    adf -= yaw;
                }
            }
            else
            {
                // Without tracking, the ADF needle rests at zero.
                adf = 0.0f;
            }
        }

        float start = 0.0f;
        float end = 0.0f;

        int i = 0;

        int loadingAngle = 0;

        int oldDisp = 0;

        /// <summary>
        /// Pulse factor for the speed warning glow, stepped down and reset in Draw.
        /// </summary>
        float WarningGlow = 1.0f;
    }
}
