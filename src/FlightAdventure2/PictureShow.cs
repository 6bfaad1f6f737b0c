/*
 * Runs the full-screen picture layer behind the game's menus. It covers a start title, a
 * terrain-select screen, a terrain loading screen with a progress bar and spinning dial, and a
 * timed trial-mode slideshow with purchase prompts, and each switch fades from one 1280x720
 * picture to the next. Init must run first, because Update and Draw use the device, sprite batch
 * and font it stores. The Start methods set the public mode flags and request a picture through
 * LoadNextPicture. Update then advances the mode timers and a one-second fade clock each frame.
 * Draw reads that state to layer pictures, texts and UiItems atlas pieces back to front, and on
 * the first Draw after a fade ends it makes the faded-in picture the current one.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace FlightAdventure2
{
    /// <summary>
    /// Holds one outgoing picture (currentPicture) and one incoming picture (newPicture) plus mode
    /// flags. Update and Draw must both be called every frame: Update moves the clocks, and Draw
    /// does the swap from new to current.
    /// </summary>
    public class PictureShow
    {
        /// <summary>
        /// Names each picture slot Draw can show. Draw skips a layer whose choice is empty. Only
        /// the l, s, startScreen and menuScreen values have draw arms in every switch.
        /// </summary>
        public enum textureChoice
        {
            empty,
            l1,
            l2,
            l3,
            l4,
            l5,
            l6,
            obvovan,
            startScreen,
            menuScreen,
            s1,
            s2,
            s3,
            s4,
            s5,
            s6,
            s7,
            s8,
            s9
        }

        /// <summary>
        /// Chooses the loading pictures. StartTerrainSelect and StartTerrainLoading replace it with
        /// a seeded instance, so the same seed gives the same sequence of loading pictures.
        /// </summary>
        private Random random;
        
        private GraphicsDevice device;
        private ContentManager content;
        /// <summary>
        /// Time since the current fade began. Update counts any value under one second as an active
        /// fade, whether or not a new picture was requested, so resetting it to zero replays a
        /// fade.
        /// </summary>
        private TimeSpan TransitionTime;

        public SpriteBatch spriteBatch;
        public SpriteFont spriteFont;
        private bool transitionActive=false;
        /// <summary>
        /// Opacity of the incoming picture, ramping from 0 to 1 over the one-second fade. For
        /// example, 0.25 s into a fade the new picture draws at alpha 0.25 over the old one.
        /// </summary>
        private float transitionFactor = 0.0f;

        /// <summary>
        /// True only while s1..s9 were loaded in trial mode. Every Draw arm for a sales picture
        /// checks it, so the cleared fields are never drawn after UnloadSalesTextures runs.
        /// </summary>
        public bool salesTexturesArmed = false;

        /// <summary>
        /// Start-screen mode is on from construction. StartTerrainSelect and StartTerrainLoading
        /// turn it off.
        /// </summary>
        public bool StartScreenActive = true;
        /// <summary>
        /// Time spent in start-screen mode. It decides when the title picture is first requested.
        /// </summary>
        private TimeSpan StartScreenTimeSpan = TimeSpan.Zero;
        /// <summary>
        /// Set once the title fade has been requested. Together with the end of the fade, it gates
        /// the prompt text on the start screen.
        /// </summary>
        public bool startScreenStageOne = false;
        public bool startScreenStageTwo = false;

        /// <summary>
        /// terrainSelectSmall chooses which of the two map options Draw highlights.
        /// TerrainSelectOtherOption flips it.
        /// </summary>
        public bool terrainSelectActive = false;
        public bool terrainSelectSmall = true;

        public bool terrainLoadingActive = false;
        /// <summary>
        /// Counts toward the next loading picture change. It resets only when it passes ten
        /// seconds.
        /// </summary>
        private TimeSpan TerrainLoadingTimer = TimeSpan.Zero;
        /// <summary>
        /// Fraction of terrain loading done, expected in 0..1, which Draw scales onto a 700-pixel
        /// bar.
        /// </summary>
        public float terrainLoadingPercentage = 0.0f;

        /// <summary>
        /// Rotation of the loading dial's digit in degrees, advanced one degree per Update call
        /// rather than per unit of time.
        /// </summary>
        private float loadingPictureAngle = 0.0f;

        /// <summary>
        /// Destination rectangles for the heading dial's layers. The matching *Origin rectangles
        /// pick their source tiles in the UiItems atlas.
        /// </summary>
        private Rectangle HeadingBase;
        private Rectangle HeadingBase2;
        private int HeadingOffsetX = 0;
        private int HeadingOffsetY = 0;
        private Rectangle HeadingBaseOrigin;
        private Rectangle HeadingDigit;
        private Rectangle HeadingDigitOrigin;
        private Rectangle HeadingTop;
        private Rectangle HeadingTopOrigin;


        /// <summary>
        /// Only this array's Length is read, to bound the random index. The textures themselves are
        /// loaded by path in Init.
        /// </summary>
        private string[] loadingPictures = { "Pictures\\AircraftControls", "Pictures\\Instruments", "Pictures\\Steering", "Pictures\\TakeOffLanding", "Pictures\\Warning", "Pictures\\Racing" };
        public Texture2D l1 = null;
        public Texture2D l2 = null;
        public Texture2D l3 = null;
        public Texture2D l4 = null;
        public Texture2D l5 = null;
        public Texture2D l6 = null;

        private string SalesText1;
        private string SalesText2;
        public Texture2D s1 = null;
        public Texture2D s2 = null;
        public Texture2D s3 = null;
        public Texture2D s4 = null;
        public Texture2D s5 = null;
        public Texture2D s6 = null;
        public Texture2D s7 = null;
        public Texture2D s8 = null;
        public Texture2D s9 = null;

        public Texture2D Obvovan = null;
        public Texture2D startScreen = null;
        public Texture2D menuScreen = null;
        /// <summary>
        /// currentPicture is the picture being faded out or shown steadily. newPicture is the
        /// picture being faded in, and it becomes currentPicture on the first Draw after the fade
        /// ends.
        /// </summary>
        private textureChoice currentPicture = textureChoice.empty;
        private textureChoice newPicture = textureChoice.empty;

        public bool salesScreenActive = false;
        private TimeSpan SalesScreenTimer = TimeSpan.Zero;
        /// <summary>
        /// Position in the nine-picture slideshow. NextSalesPicture wraps it back to 0 after 8.
        /// </summary>
        private int salesScreenIndex = 0;
        /// <summary>
        /// Only its Length (9) is used, as the wrap bound for salesScreenIndex.
        /// </summary>
        private string[] salesPictures = { "Pictures\\IHLanding1", "Pictures\\IHLanding2", "Pictures\\IHLanding3", "Pictures\\IHLandscape1", "Pictures\\IHLandscape2", "Pictures\\IHLandscape3", "Pictures\\IHReplay1", "Pictures\\IHReplay2", "Pictures\\IHReplay3" };
        /// <summary>
        /// Recomputed on every Update. Draw shows the marketplace prompt only while it is true.
        /// </summary>
        private bool showGuideButton = false;
        /// <summary>
        /// Source rectangles in the UiItems atlas for the option arrows and the A and B button
        /// icons.
        /// </summary>
        private Rectangle ReplayArrowGreen;
        private Rectangle ReplayArrowRed;
        private Rectangle A;
        private Rectangle B;
        /// <summary>
        /// Index of the previous loading picture. It starts at -1 so the first random pick is never
        /// re-rolled.
        /// </summary>
        private int lastPic = -1;
        public float xCorr;
        public float yCorr;

        public double CourtesySeconds = 10.0;
        public bool transitionWasActive = false;

        public PictureShow()
        {
            // Unseeded until a Start method replaces it with a seeded generator.
            random = new Random();
        }

        /// <summary>
        /// Stores the device and content manager, creates the sprite batch, loads the font and the
        /// pictures, and lays out the dial. Sales pictures load only when trialMode is true.
        /// </summary>
        public void Init(GraphicsDevice Device, ContentManager Content, bool trialMode )
        {
            device = Device;
            content = Content;
            spriteBatch = new SpriteBatch(device);
            spriteFont = Content.Load<SpriteFont>("FontTest2");
            // Starting at zero means the first second after Init counts as a fade. newPicture is
            // still empty then, so nothing fades in and the start prompt stays hidden.
            TransitionTime = TimeSpan.Zero;

            ReplayArrowGreen = new Rectangle(235, 724, 50, 46);
            ReplayArrowRed = new Rectangle(235, 771, 50, 46);
            A = new Rectangle(81, 890, 78, 80);
            B = new Rectangle(241, 890, 78, 80);

            l1 = Content.Load<Texture2D>("Pictures\\AircraftControls");
            l2 = Content.Load<Texture2D>("Pictures\\Instruments");
            l3 = Content.Load<Texture2D>("Pictures\\Steering");
            l4 = Content.Load<Texture2D>("Pictures\\TakeOffLanding");
            l5 = Content.Load<Texture2D>("Pictures\\Warning");
            l6 = Content.Load<Texture2D>("Pictures\\Racing");
            startScreen = Content.Load<Texture2D>("Pictures\\FlightAdventure2 Title3");
            // In full mode the s fields stay null and salesTexturesArmed stays false, so Draw's
            // sales arms draw nothing.
            if (trialMode)
            {
                salesTexturesArmed = true;
                s1 = Content.Load<Texture2D>("Pictures\\IHLanding1");
                s2 = Content.Load<Texture2D>("Pictures\\IHLanding2");
                s3 = Content.Load<Texture2D>("Pictures\\IHLanding3");
                s4 = Content.Load<Texture2D>("Pictures\\IHLandscape1");
                s5 = Content.Load<Texture2D>("Pictures\\IHLandscape2");
                s6 = Content.Load<Texture2D>("Pictures\\IHLandscape3");
                s7 = Content.Load<Texture2D>("Pictures\\IHReplay1");
                s8 = Content.Load<Texture2D>("Pictures\\IHReplay2");
                s9 = Content.Load<Texture2D>("Pictures\\IHReplay3");
            }


            // Full-size dial layout at (800, 450). The terrain loading path of Draw overwrites all
            // of these every frame with a half-size layout.
            HeadingOffsetX = 800;
            HeadingOffsetY = 450;
            float fac = 1f;
            // The three source tiles lie on one atlas row at y = 534, at x = 0, 180 and 360, each
            // 178 pixels square.
            HeadingBaseOrigin = new Rectangle(0, 178 * 3, 178, 178);
            HeadingDigitOrigin = new Rectangle(180, 178 * 3, 178, 178);
            HeadingTopOrigin = new Rectangle(360, 178 * 3, 178, 178);
            HeadingBase = new Rectangle(HeadingOffsetX, HeadingOffsetY, Convert.ToInt32(150.0f * fac), Convert.ToInt32(150.0f * fac));
            // The shadow copy sits 12 pixels right and down from the base.
            HeadingBase2 = new Rectangle(12 + HeadingOffsetX, 12 + HeadingOffsetY, Convert.ToInt32(150.0f * fac), Convert.ToInt32(150.0f * fac));
            // The digit's position is the dial centre, because Draw rotates it around source point
            // (89, 90), which lands on this position. With fac 1 that is (876, 525).
            HeadingDigit = new Rectangle(Convert.ToInt32(76.0f * fac) + HeadingOffsetX, Convert.ToInt32(0.5f * 150.0f * fac) + HeadingOffsetY, Convert.ToInt32(150.0f * fac), Convert.ToInt32(150.0f * fac));
            HeadingTop = new Rectangle(Convert.ToInt32((1.0f / 50.0f) * 150.0f * fac) + HeadingOffsetX, Convert.ToInt32(-(1.0f / 150.0f) * 150.0f * fac) + HeadingOffsetY, Convert.ToInt32(150.0f * fac), Convert.ToInt32(150.0f * fac));
        }

        /// <summary>
        /// Drops the nine sales texture references once, guarded by salesTexturesArmed. Update
        /// calls it on every frame that trialMode is false, and later calls do nothing.
        /// </summary>
        private void UnloadSalesTextures()
        {
            if (salesTexturesArmed)
            {
                s1 = null;
                s2 = null;
                s3 = null;
                s4 = null;
                s5 = null;
                s6 = null;
                s7 = null;
                s8 = null;
                s9 = null;
                // Runs a garbage collection right away, after the references are cleared, rather
                // than waiting for the next automatic one.
                System.GC.Collect();
                salesTexturesArmed = false;
            }
        }

        /// <summary>
        /// Picks one of the six loading pictures at random and starts a fade to it.
        /// </summary>
        public void NextRandomLoadingTerrainPicture()
        {
            // Random.Next's upper bound is exclusive, so the index is always in 0..5 and maps to
            // l1..l6 below.
            int randomNumber = random.Next(0, loadingPictures.Length);
            // Re-rolls only once, so the same picture can still come twice in a row when the
            // second roll matches lastPic again.
            if (randomNumber == lastPic)
            {
                randomNumber = random.Next(0, loadingPictures.Length);
            }
            textureChoice textempl = textureChoice.l1;
            switch (randomNumber)
            {
                case 0:
                    textempl = textureChoice.l1;
                    break;
                case 1:
                    textempl = textureChoice.l2;
                    break;
                case 2:
                    textempl = textureChoice.l3;
                    break;
                case 3:
                    textempl = textureChoice.l4;
                    break;
                case 4:
                    textempl = textureChoice.l5;
                    break;
                case 5:
                    textempl = textureChoice.l6;
                    break;
                // Not reached for indexes 0..5. It falls back to l1.
                default:
                    textempl = textureChoice.l1;
                    break;
            }
            // Records the index that was actually used, so the next call's repeat check compares
            // against it.
            lastPic = randomNumber;
            LoadNextPicture(textempl);
        }

        /// <summary>
        /// Advances the slideshow one step. It starts a fade to the next sales picture and sets the
        /// two caption strings Draw shows under it.
        /// </summary>
        public void NextSalesPicture()
        {
            textureChoice textempl = textureChoice.obvovan;
            // Indexes 0-2, 3-5 and 6-8 form three groups of three pictures, and each group shares
            // one pair of captions.
            switch (salesScreenIndex)
            {
                case 0:
                    textempl = textureChoice.s1;
                    SalesText1 = Properties.Strings.Landing1;
                    SalesText2 = Properties.Strings.Landing2;
                    break;
                case 1:
                    textempl = textureChoice.s2;
                    SalesText1 = Properties.Strings.Landing1;
                    SalesText2 = Properties.Strings.Landing2;
                    break;
                case 2:
                    textempl = textureChoice.s3;
                    SalesText1 = Properties.Strings.Landing1;
                    SalesText2 = Properties.Strings.Landing2;
                    break;
                case 3:
                    textempl = textureChoice.s4;
                    SalesText1 = Properties.Strings.Landscape1;
                    SalesText2 = Properties.Strings.Landscape2;
                    break;
                case 4:
                    textempl = textureChoice.s5;
                    SalesText1 = Properties.Strings.Landscape1;
                    SalesText2 = Properties.Strings.Landscape2;
                    break;
                case 5:
                    textempl = textureChoice.s6;
                    SalesText1 = Properties.Strings.Landscape1;
                    SalesText2 = Properties.Strings.Landscape2;
                    break;
                case 6:
                    textempl = textureChoice.s7;
                    SalesText1 = Properties.Strings.Replay1;
                    SalesText2 = Properties.Strings.Replay2;
                    break;
                case 7:
                    textempl = textureChoice.s8;
                    SalesText1 = Properties.Strings.Replay1;
                    SalesText2 = Properties.Strings.Replay2;
                    break;
                case 8:
                    textempl = textureChoice.s9;
                    SalesText1 = Properties.Strings.Replay1;
                    SalesText2 = Properties.Strings.Replay2;
                    break;
                // salesScreenIndex always wraps into 0..8, so this arm is a fallback to the first
                // picture.
                default:
                    textempl = textureChoice.s1;
                    SalesText1 = Properties.Strings.Landing1;
                    SalesText2 = Properties.Strings.Landing2;
                    break;
            }
            LoadNextPicture(textempl);
            // The index advances after the picture is requested. For example, after index 8 shows
            // s9 it becomes 9, which wraps to 0, so the next call shows s1.
            salesScreenIndex++;
            if (salesScreenIndex >= salesPictures.Length)
            {
                salesScreenIndex = 0;
            }
        }

        /// <summary>
        /// Requests a fade to nextPicture. It replaces any pending newPicture while leaving
        /// currentPicture alone, so a second call during a fade drops the first request.
        /// </summary>
        public void LoadNextPicture(textureChoice nextPicture)
        {
            newPicture = nextPicture;
            // Setting the flag here means a Draw that runs before the next Update already treats
            // the frame as a fade, with the new picture at alpha 0.
            transitionActive = true;
            TransitionTime = TimeSpan.Zero;
            transitionFactor = 0.0f;
        }
        /// <summary>
        /// Advances all timers by the frame's elapsed time: start screen, loading pictures,
        /// slideshow, and the shared fade clock, which runs last so a fade requested above starts
        /// from zero this frame.
        /// </summary>
        public void Update(GameTime gameTime, ref GuideInteraction guideInteraction, bool trialMode)
        {
            // When not in trial mode, the sales textures are released here.
            if (!trialMode)
            {
                UnloadSalesTextures();
            }
            // startTiming
            if (StartScreenActive)
            {
                // Accumulates only while the start screen is active.
                StartScreenTimeSpan += gameTime.ElapsedGameTime;
                if (StartScreenTimeSpan > TimeSpan.FromSeconds(1.0))
                {
                    // Both stage flags are checked, so the title fade is requested once, on the
                    // first frame after one second.
                    if (!startScreenStageOne && !startScreenStageTwo)
                    {
                        startScreenStageOne = true;
                        LoadNextPicture(textureChoice.startScreen);
                    }
                }

            }

            // terrain loading screen
            if (terrainLoadingActive)
            {
                // Clears this reference on every frame of terrain loading.
                Obvovan = null;
                TerrainLoadingTimer += gameTime.ElapsedGameTime;
                // Every ten seconds of loading a new random picture fades in.
                if (TerrainLoadingTimer > TimeSpan.FromSeconds(10.0))
                {
                    TerrainLoadingTimer = TimeSpan.Zero;
                    NextRandomLoadingTerrainPicture();
                    // Drops the title and menu texture references at the first picture change of a
                    // loading session.
                    startScreen = null;
                    menuScreen = null;
                }
                loadingPictureAngle++;
                if (loadingPictureAngle > 360)
                {
                    // Keeps the angle in (0, 360]. For example, 360 becomes 361 on the next call
                    // and then wraps to 1.
                    loadingPictureAngle -= 360;
                }

            }

            if (salesScreenActive)
            {
                SalesScreenTimer += gameTime.ElapsedGameTime;
                // Each slideshow picture is shown for five seconds, counted from its request,
                // before the next one is requested.
                if (SalesScreenTimer > TimeSpan.FromSeconds(5.0))
                {
                    SalesScreenTimer = TimeSpan.Zero;
                    NextSalesPicture();
                }
            }

            // Cleared every frame and set again only when the sign-in is valid, the gamer is
            // signed in to Live, and the gamer's privileges allow purchasing content.
            showGuideButton = false;
            if (guideInteraction.validSignIn)
            {
                if (guideInteraction.gamer.IsSignedInToLive)
                {
                    if (guideInteraction.gamer.Privileges.AllowPurchaseContent)
                    {
                        showGuideButton = true;
                    }
                }
            }
            // Shared fade clock. It runs on every frame, so after any reset the next second is a
            // fade.
            TransitionTime += gameTime.ElapsedGameTime;
            if (TransitionTime < TimeSpan.FromSeconds(1.0))
            {
                transitionActive = true;
                // TotalSeconds is below 1 here, so the factor stays in [0, 1).
                transitionFactor = Convert.ToSingle(TransitionTime.TotalSeconds);
            }
            else
            {
                // At or past one second the fade is over. Draw then commits newPicture as
                // currentPicture on its next call.
                transitionActive = false;
                transitionFactor = 0.0f;
            }

        }

        /// <summary>
        /// Draws the whole frame in one sprite batch. This covers the mode texts, the loading bar
        /// and dial, and the sales prompts, and then either the fade (old picture behind, new one
        /// at transitionFactor alpha) or the steady current picture.
        /// </summary>
        public void Draw(ref Texture2D UiItems, bool trialMode )
        {

            // Clears to black and sets non-premultiplied blending, no depth test,
            // counter-clockwise culling and clamped linear sampling for the 2D pass.
            device.Clear(Color.Black);
            device.BlendState = BlendState.NonPremultiplied;
            device.DepthStencilState = DepthStencilState.None;
            device.RasterizerState = RasterizerState.CullCounterClockwise;
            device.SamplerStates[0] = SamplerState.LinearClamp;
            // With BackToFront, sprites with higher layer depth are drawn first. Pictures at 0.9-1
            // therefore sit behind the text at 0.5/0.6 and the atlas pieces at 0-0.3.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied);
            // main menu text informations

            if (StartScreenActive)
            {
                // The prompt appears only after the title fade has been requested and has
                // finished.
                if (startScreenStageOne && !transitionActive)
                {
                    // Each text is drawn twice: white at depth 0.5 over a black copy offset 2
                    // pixels right and down at depth 0.6, which gives it a drop shadow.
                    spriteBatch.DrawString(spriteFont, Properties.Strings.StartToBegin, new Vector2(870.0f, 200.0f), Microsoft.Xna.Framework.Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                    spriteBatch.DrawString(spriteFont, Properties.Strings.StartToBegin, new Vector2(872.0f, 202.0f), Microsoft.Xna.Framework.Color.Black, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.6f);
                }
            }
            // The terrain-select texts stay hidden while any fade runs, including the replay
            // started by ShowMapMenuPicture.
            if (terrainSelectActive && !transitionActive)
            {
                spriteBatch.DrawString(spriteFont, Properties.Strings.SelectTerrain, new Vector2(180.0f, 60.0f), Microsoft.Xna.Framework.Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                spriteBatch.DrawString(spriteFont, Properties.Strings.SelectTerrain, new Vector2(182.0f, 62.0f), Microsoft.Xna.Framework.Color.Black, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.6f);
                // The selected option is drawn at scale 1.0 and the other at 0.8. A green arrow at
                // the selected row's height marks the choice.
                if (terrainSelectSmall)
                {
                    spriteBatch.DrawString(spriteFont, Properties.Strings.SmallMap, new Vector2(890.0f, 244.0f), Microsoft.Xna.Framework.Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                    spriteBatch.DrawString(spriteFont, Properties.Strings.SmallMap, new Vector2(892.0f, 246.0f), Microsoft.Xna.Framework.Color.Black, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.6f);
                    // In trial mode the large-map option is drawn grey.
                    if( trialMode)
                    {
                        spriteBatch.DrawString(spriteFont, Properties.Strings.LargeMap, new Vector2(890.0f, 515.0f), Microsoft.Xna.Framework.Color.Gray, 0.0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0.5f);
                        spriteBatch.DrawString(spriteFont, Properties.Strings.LargeMap, new Vector2(892.0f, 517.0f), Microsoft.Xna.Framework.Color.Black, 0.0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0.6f);
                    }
                    else
                    {
                        spriteBatch.DrawString(spriteFont, Properties.Strings.LargeMap, new Vector2(890.0f, 515.0f), Microsoft.Xna.Framework.Color.White, 0.0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0.5f);
                        spriteBatch.DrawString(spriteFont, Properties.Strings.LargeMap, new Vector2(892.0f, 517.0f), Microsoft.Xna.Framework.Color.Black, 0.0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0.6f);
                    }
                    // The 50x46 arrow tile is drawn at half scale, 25x23 pixels, at depth 0, in
                    // front of everything.
                    spriteBatch.Draw(UiItems, new Vector2(855.0f, 249.0f), new Rectangle?(ReplayArrowGreen), Microsoft.Xna.Framework.Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.5f, SpriteEffects.None, 0.0f);
                }
                else
                {
                    spriteBatch.DrawString(spriteFont, Properties.Strings.SmallMap, new Vector2(890.0f, 244.0f), Microsoft.Xna.Framework.Color.White, 0.0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0.5f);
                    spriteBatch.DrawString(spriteFont, Properties.Strings.SmallMap, new Vector2(892.0f, 246.0f), Microsoft.Xna.Framework.Color.Black, 0.0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0.6f);
                    if (trialMode)
                    {
                        spriteBatch.DrawString(spriteFont, Properties.Strings.LargeMap, new Vector2(890.0f, 515.0f), Microsoft.Xna.Framework.Color.Gray, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                        spriteBatch.DrawString(spriteFont, Properties.Strings.LargeMap, new Vector2(892.0f, 517.0f), Microsoft.Xna.Framework.Color.Black, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.6f);
                        // In trial mode, selecting the large map shows the red arrow instead of
                        // the green one.
                        spriteBatch.Draw(UiItems, new Vector2(855.0f, 520.0f), new Rectangle?(ReplayArrowRed), Microsoft.Xna.Framework.Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.5f, SpriteEffects.None, 0.0f);
                    }
                    else
                    {
                        spriteBatch.DrawString(spriteFont, Properties.Strings.LargeMap, new Vector2(890.0f, 515.0f), Microsoft.Xna.Framework.Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                        spriteBatch.DrawString(spriteFont, Properties.Strings.LargeMap, new Vector2(892.0f, 517.0f), Microsoft.Xna.Framework.Color.Black, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.6f);
                        spriteBatch.Draw(UiItems, new Vector2(855.0f, 520.0f), new Rectangle?(ReplayArrowGreen), Microsoft.Xna.Framework.Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.5f, SpriteEffects.None, 0.0f);
                    }
                }
            }

            // loading screen	
            if (terrainLoadingActive)
            {
                // Converts the fraction to bar pixels. For example, 0.25 gives 175: white from x
                // 259 to 434, grey from 434 to 959, and the marker at x 432.
                Int32 temp = Convert.ToInt32(700.0f * terrainLoadingPercentage);
                Rectangle bar = new Rectangle(114, 730, 30, 31);
                Rectangle progressGray = new Rectangle(23, 734, 24, 24);
                Rectangle progressWhite = new Rectangle(23, 780, 24, 24);
                Rectangle limiter = new Rectangle(156, 726, 9, 42);
                // Each segment is skipped when its width would be zero, at 0 percent for the white
                // part and at 100 percent for the grey part.
                if (terrainLoadingPercentage > 0.0f)
                {
                    // White's byte channels, 255, are passed to the float constructor, which
                    // clamps them to 1, giving white at alpha 0.7.
                    spriteBatch.Draw(UiItems, new Rectangle(259, 660, temp, 20), new Rectangle?(progressWhite), new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.White.R, (float)Microsoft.Xna.Framework.Color.White.G, (float)Microsoft.Xna.Framework.Color.White.B, 0.7f), 0, new Vector2(0, 0), SpriteEffects.None, 0.5f);
                }
                if (terrainLoadingPercentage < 1.0f)
                {
                    spriteBatch.Draw(UiItems, new Rectangle(259 + temp, 660, 700 - temp, 20), new Rectangle?(progressGray), new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.White.R, (float)Microsoft.Xna.Framework.Color.White.G, (float)Microsoft.Xna.Framework.Color.White.B, 0.7f), 0, new Vector2(0, 0), SpriteEffects.None, 0.5f);
                }
                // A marker 9 pixels wide and 28 pixels tall (two thirds of 42) sits 2 pixels left
                // of the fill edge, drawn at depth 0 in front of the bar.
                spriteBatch.Draw(UiItems, new Rectangle(259 + temp - 2, 656, limiter.Width, 2 * limiter.Height / 3), new Rectangle?(limiter), new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.White.R, (float)Microsoft.Xna.Framework.Color.White.G, (float)Microsoft.Xna.Framework.Color.White.B, 0.7f), 0, new Vector2(0, 0), SpriteEffects.None, 0);

                // Replaces Init's layout with a half-size dial at (180, 630) on every loading
                // frame. Scaled values pass through Convert.ToInt32, which rounds to nearest.
                HeadingOffsetX = 180;
                HeadingOffsetY = 630;
                float fac = 0.5f;
                HeadingBaseOrigin = new Rectangle(0, 178 * 3, 178, 178);
                HeadingDigitOrigin = new Rectangle(180, 178 * 3, 178, 178);
                HeadingTopOrigin = new Rectangle(360, 178 * 3, 178, 178);
                HeadingBase = new Rectangle(HeadingOffsetX, HeadingOffsetY, Convert.ToInt32(150.0f * fac), Convert.ToInt32(150.0f * fac));
                HeadingBase2 = new Rectangle(2 + HeadingOffsetX, 2 + HeadingOffsetY, Convert.ToInt32(150.0f * fac), Convert.ToInt32(150.0f * fac));
                // With fac 0.5 the digit centre is (180 + 38, 630 + 38) = (218, 668), close to the
                // middle of the 75-pixel base.
                HeadingDigit = new Rectangle(Convert.ToInt32(76.0f * fac) + HeadingOffsetX, Convert.ToInt32(0.5f * 150.0f * fac) + HeadingOffsetY, Convert.ToInt32(150.0f * fac), Convert.ToInt32(150.0f * fac));
                HeadingTop = new Rectangle(Convert.ToInt32((1.0f / 50.0f) * 150.0f * fac) + HeadingOffsetX, Convert.ToInt32(-(1.0f / 150.0f) * 150.0f * fac) + HeadingOffsetY, Convert.ToInt32(150.0f * fac), Convert.ToInt32(150.0f * fac));

                // Translucent black copy of the base, 2 pixels down and right at depth 0.3, so it
                // falls behind the base at depth 0.2.
                spriteBatch.Draw(UiItems, HeadingBase2, new Rectangle?(HeadingBaseOrigin), new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.Black.R, (float)Microsoft.Xna.Framework.Color.Black.G, (float)Microsoft.Xna.Framework.Color.Black.B, 0.3f), 0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.None, 0.3f);
                spriteBatch.Draw(UiItems, HeadingBase, new Rectangle?(HeadingBaseOrigin), new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.White.R, (float)Microsoft.Xna.Framework.Color.White.G, (float)Microsoft.Xna.Framework.Color.White.B, 0.7f), 0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.None, 0.2f);
                // Rotates the digit tile by the negated angle around its source point (89, 90), so
                // it spins as loadingPictureAngle grows.
                spriteBatch.Draw(UiItems, HeadingDigit, new Rectangle?(HeadingDigitOrigin), new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.White.R, (float)Microsoft.Xna.Framework.Color.White.G, (float)Microsoft.Xna.Framework.Color.White.B, 0.7f), MathHelper.ToRadians(-loadingPictureAngle), new Vector2(89.0f, 90.0f), SpriteEffects.None, 0.1f);
                // The top tile has depth 0, so it draws over the rotating digit.
                spriteBatch.Draw(UiItems, HeadingTop, new Rectangle?(HeadingTopOrigin), new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.White.R, (float)Microsoft.Xna.Framework.Color.White.G, (float)Microsoft.Xna.Framework.Color.White.B, 0.7f), 0.0f, new Vector2(0.0f, 0.0f), SpriteEffects.None, 0.0f);

            }


            // sales screen 

            if (salesScreenActive)
            {
                // Slideshow texts: a purchase title, an optional marketplace prompt, a
                // back-to-demo prompt and the current picture's two captions.
                spriteBatch.DrawString(spriteFont, Properties.Strings.BuyFullVersion, new Vector2(290.0f, 100.0f), Microsoft.Xna.Framework.Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                spriteBatch.DrawString(spriteFont, Properties.Strings.BuyFullVersion, new Vector2(292.0f, 102.0f), Microsoft.Xna.Framework.Color.Black, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.6f);

                // The marketplace prompt and its A icon appear only when Update found a signed-in
                // Live gamer who is allowed to purchase content.
                if (showGuideButton)
                {
                    spriteBatch.DrawString(spriteFont, Properties.Strings.ShowMarketplace, new Vector2(320.0f, 630.0f), Microsoft.Xna.Framework.Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                    spriteBatch.DrawString(spriteFont, Properties.Strings.ShowMarketplace, new Vector2(322.0f, 632.0f), Microsoft.Xna.Framework.Color.Black, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.6f);
                    spriteBatch.Draw(UiItems, new Vector2(290.0f, 635.0f), new Rectangle?(A), Microsoft.Xna.Framework.Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.3f, SpriteEffects.None, 0.0f);
                }

                spriteBatch.DrawString(spriteFont, Properties.Strings.BackToDemo, new Vector2(720.0f, 630.0f), Microsoft.Xna.Framework.Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                spriteBatch.DrawString(spriteFont, Properties.Strings.BackToDemo, new Vector2(722.0f, 632.0f), Microsoft.Xna.Framework.Color.Black, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.6f);
                // The B icon is drawn at 0.3 scale, so the 78x80 tile becomes about 23x24 pixels.
                spriteBatch.Draw(UiItems, new Vector2(690.0f, 635.0f), new Rectangle?(B), Microsoft.Xna.Framework.Color.White, 0.0f, new Vector2(0.0f, 0.0f), 0.3f, SpriteEffects.None, 0.0f);

                // NextSalesPicture sets these captions. StartSalesScreen calls it before the
                // slideshow's first Draw.
                spriteBatch.DrawString(spriteFont, SalesText1, new Vector2(320.0f, 490.0f), Microsoft.Xna.Framework.Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                spriteBatch.DrawString(spriteFont, SalesText1, new Vector2(322.0f, 492.0f), Microsoft.Xna.Framework.Color.Black, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.6f);

                spriteBatch.DrawString(spriteFont, SalesText2, new Vector2(390.0f, 540.0f), Microsoft.Xna.Framework.Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                spriteBatch.DrawString(spriteFont, SalesText2, new Vector2(392.0f, 542.0f), Microsoft.Xna.Framework.Color.Black, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.6f);
            }

            // Fade branch: the outgoing picture is drawn opaque at depth 1 and the incoming one at
            // depth 0.9 with transitionFactor alpha, so the new picture covers the old one more
            // with each frame.
            if (transitionActive)
            {
                // Records that a fade was drawn, so the first non-fade Draw afterwards commits
                // newPicture.
                transitionWasActive = true;

                if (currentPicture != textureChoice.empty)
                {
                    switch (currentPicture)
                    {
                        case textureChoice.l1:
                            spriteBatch.Draw(l1, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 1f);
                            break;
                        case textureChoice.l2:
                            spriteBatch.Draw(l2, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 1f);
                            break;
                        case textureChoice.l3:
                            spriteBatch.Draw(l3, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 1f);
                            break;
                        case textureChoice.l4:
                            spriteBatch.Draw(l4, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 1f);
                            break;
                        case textureChoice.l5:
                            spriteBatch.Draw(l5, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 1f);
                            break;
                        case textureChoice.l6:
                            spriteBatch.Draw(l6, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 1f);
                            break;
                        case textureChoice.s1:
                            // The sales arms draw only while the textures are loaded. Otherwise
                            // they leave the layer black.
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s1, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 1f);
                            }
                            break;
                        case textureChoice.s2:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s2, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 1f);
                            }
                            break;
                        case textureChoice.s3:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s3, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 1f);
                            }
                            break;
                        case textureChoice.s4:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s4, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 1f);
                            }
                            break;
                        case textureChoice.s5:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s5, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 1f);
                            }
                            break;
                        case textureChoice.s6:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s6, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 1f);
                            }
                            break;
                        case textureChoice.s7:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s7, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 1f);

                            }
                            break;
                        case textureChoice.s8:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s8, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 1f);
                            }
                            break;
                        case textureChoice.s9:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s9, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 1f);
                            }
                            break;
                        case textureChoice.startScreen:
                            spriteBatch.Draw(startScreen, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 1f);
                            break;
                        case textureChoice.menuScreen:
                            // menuScreen is never loaded in Init, so this arm draws nothing while
                            // the field is null.
                            if (menuScreen != null)
                            {
                                spriteBatch.Draw(menuScreen, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 1f);
                            }
                            break;
                        // Only obvovan reaches the default arm here, and it draws only while that
                        // texture is set.
                        default:
                            if (Obvovan != null)
                            {
                                spriteBatch.Draw(Obvovan, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 1f);
                            }
                            break;
                    }

                }
                // The fade-in layer has no default arm, so obvovan never fades in.
                if (newPicture != textureChoice.empty)
                {
                    // The incoming picture is white-tinted with alpha transitionFactor at depth
                    // 0.9, in front of the outgoing picture at depth 1.
                    switch (newPicture)
                    {
                        case textureChoice.l1:
                            spriteBatch.Draw(l1, new Rectangle(0, 0, 1280, 720), null, new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.White.R, (float)Microsoft.Xna.Framework.Color.White.G, (float)Microsoft.Xna.Framework.Color.White.B, transitionFactor), 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            break;
                        case textureChoice.l2:
                            spriteBatch.Draw(l2, new Rectangle(0, 0, 1280, 720), null, new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.White.R, (float)Microsoft.Xna.Framework.Color.White.G, (float)Microsoft.Xna.Framework.Color.White.B, transitionFactor), 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            break;
                        case textureChoice.l3:
                            spriteBatch.Draw(l3, new Rectangle(0, 0, 1280, 720), null, new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.White.R, (float)Microsoft.Xna.Framework.Color.White.G, (float)Microsoft.Xna.Framework.Color.White.B, transitionFactor), 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            break;
                        case textureChoice.l4:
                            spriteBatch.Draw(l4, new Rectangle(0, 0, 1280, 720), null, new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.White.R, (float)Microsoft.Xna.Framework.Color.White.G, (float)Microsoft.Xna.Framework.Color.White.B, transitionFactor), 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            break;
                        case textureChoice.l5:
                            spriteBatch.Draw(l5, new Rectangle(0, 0, 1280, 720), null, new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.White.R, (float)Microsoft.Xna.Framework.Color.White.G, (float)Microsoft.Xna.Framework.Color.White.B, transitionFactor), 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            break;
                        case textureChoice.l6:
                            spriteBatch.Draw(l6, new Rectangle(0, 0, 1280, 720), null, new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.White.R, (float)Microsoft.Xna.Framework.Color.White.G, (float)Microsoft.Xna.Framework.Color.White.B, transitionFactor), 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            break;
                        case textureChoice.s1:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s1, new Rectangle(0, 0, 1280, 720), null, new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.White.R, (float)Microsoft.Xna.Framework.Color.White.G, (float)Microsoft.Xna.Framework.Color.White.B, transitionFactor), 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            }
                            break;
                        case textureChoice.s2:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s2, new Rectangle(0, 0, 1280, 720), null, new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.White.R, (float)Microsoft.Xna.Framework.Color.White.G, (float)Microsoft.Xna.Framework.Color.White.B, transitionFactor), 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            }
                            break;
                        case textureChoice.s3:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s3, new Rectangle(0, 0, 1280, 720), null, new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.White.R, (float)Microsoft.Xna.Framework.Color.White.G, (float)Microsoft.Xna.Framework.Color.White.B, transitionFactor), 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            }
                            break;
                        case textureChoice.s4:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s4, new Rectangle(0, 0, 1280, 720), null, new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.White.R, (float)Microsoft.Xna.Framework.Color.White.G, (float)Microsoft.Xna.Framework.Color.White.B, transitionFactor), 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            }
                            break;
                        case textureChoice.s5:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s5, new Rectangle(0, 0, 1280, 720), null, new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.White.R, (float)Microsoft.Xna.Framework.Color.White.G, (float)Microsoft.Xna.Framework.Color.White.B, transitionFactor), 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            }
                            break;
                        case textureChoice.s6:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s6, new Rectangle(0, 0, 1280, 720), null, new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.White.R, (float)Microsoft.Xna.Framework.Color.White.G, (float)Microsoft.Xna.Framework.Color.White.B, transitionFactor), 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            }
                            break;
                        case textureChoice.s7:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s7, new Rectangle(0, 0, 1280, 720), null, new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.White.R, (float)Microsoft.Xna.Framework.Color.White.G, (float)Microsoft.Xna.Framework.Color.White.B, transitionFactor), 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);

                            }
                            break;
                        case textureChoice.s8:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s8, new Rectangle(0, 0, 1280, 720), null, new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.White.R, (float)Microsoft.Xna.Framework.Color.White.G, (float)Microsoft.Xna.Framework.Color.White.B, transitionFactor), 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            }
                            break;
                        case textureChoice.s9:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s9, new Rectangle(0, 0, 1280, 720), null, new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.White.R, (float)Microsoft.Xna.Framework.Color.White.G, (float)Microsoft.Xna.Framework.Color.White.B, transitionFactor), 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            }
                            break;
                        case textureChoice.startScreen:
                            spriteBatch.Draw(startScreen, new Rectangle(0, 0, 1280, 720), null, new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.White.R, (float)Microsoft.Xna.Framework.Color.White.G, (float)Microsoft.Xna.Framework.Color.White.B, transitionFactor), 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            break;
                        case textureChoice.menuScreen:
                            if (menuScreen != null)
                            {
                                spriteBatch.Draw(menuScreen, new Rectangle(0, 0, 1280, 720), null, new Microsoft.Xna.Framework.Color((float)Microsoft.Xna.Framework.Color.White.R, (float)Microsoft.Xna.Framework.Color.White.G, (float)Microsoft.Xna.Framework.Color.White.B, transitionFactor), 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            }
                            break;
                    }

                }
            }
            else
            {
                // Commits the faded-in picture once, on the first Draw after a fade. If newPicture
                // was empty, this sets currentPicture to empty and the screen shows black.
                if( transitionWasActive)
                {
                    currentPicture = newPicture;
                }
                // Cleared so later steady frames keep currentPicture even if something sets it
                // directly, as StartSalesScreen and ResetStartPicture do.
                transitionWasActive = false;
                // Steady state: the current picture is drawn fully opaque at depth 0.9, behind all
                // text and atlas pieces.
                if (currentPicture != textureChoice.empty)
                {
                    switch (currentPicture)
                    {
                        case textureChoice.l1:
                            spriteBatch.Draw(l1, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            break;
                        case textureChoice.l2:
                            spriteBatch.Draw(l2, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            break;
                        case textureChoice.l3:
                            spriteBatch.Draw(l3, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            break;
                        case textureChoice.l4:
                            spriteBatch.Draw(l4, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            break;
                        case textureChoice.l5:
                            spriteBatch.Draw(l5, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            break;
                        case textureChoice.l6:
                            spriteBatch.Draw(l6, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            break;
                        case textureChoice.s1:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s1, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            }
                            break;
                        case textureChoice.s2:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s2, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            }
                            break;
                        case textureChoice.s3:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s3, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            }
                            break;
                        case textureChoice.s4:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s4, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            }
                            break;
                        case textureChoice.s5:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s5, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            }
                            break;
                        case textureChoice.s6:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s6, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            }
                            break;
                        case textureChoice.s7:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s7, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);

                            }
                            break;
                        case textureChoice.s8:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s8, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            }
                            break;
                        case textureChoice.s9:
                            if (salesTexturesArmed)
                            {
                                spriteBatch.Draw(s9, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            }
                            break;
                        case textureChoice.startScreen:
                            spriteBatch.Draw(startScreen, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            break;
                        case textureChoice.menuScreen:
                            if (menuScreen != null)
                            {
                                spriteBatch.Draw(menuScreen, new Rectangle(0, 0, 1280, 720), null, Microsoft.Xna.Framework.Color.White, 0f, new Vector2(0f, 0f), SpriteEffects.None, 0.9f);
                            }
                            break;
                    }

                }

            }

            // Sets blending back to opaque and depth testing back to the default, so drawing after
            // this pass does not inherit the 2D settings.
            spriteBatch.End();
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
        }

        /// <summary>
        /// Leaves the start screen, turns on terrain select and fades to the menu picture. The
        /// random generator is reseeded from randomSeed.
        /// </summary>
        public void StartTerrainSelect(int randomSeed)
        {
            random = new Random(randomSeed);
            StartScreenActive = false;
            terrainSelectActive = true;
            LoadNextPicture( textureChoice.menuScreen);
        }

        /// <summary>
        /// Switches to terrain loading with a seeded generator and picks the first loading picture
        /// at once. Update then changes the picture every ten seconds.
        /// </summary>
        public void StartTerrainLoading(int randomSeed)
        {
            random = new Random(randomSeed);
            StartScreenActive = false;
            terrainSelectActive = false;
            terrainLoadingActive = true;
            // Calling this right away means a picture starts fading in on the first frame instead
            // of after ten seconds.
            NextRandomLoadingTerrainPicture();
        }

        /// <summary>
        /// Starts the slideshow from its current index, with its five-second timer reset to zero.
        /// </summary>
        public void StartSalesScreen()
        {
            salesScreenActive = true;
            SalesScreenTimer = TimeSpan.Zero;
            // Clearing the current picture makes the first sales picture fade in over black rather
            // than over the previous screen.
            currentPicture = textureChoice.empty;
            NextSalesPicture();
        }
        /// <summary>
        /// Clears the outgoing picture, so the next fade starts from black. With no pending fade,
        /// the screen stays black.
        /// </summary>
        public void ResetStartPicture()
        {
            currentPicture = textureChoice.empty;
        }
        /// <summary>
        /// Flips between the small and large map options that Draw highlights.
        /// </summary>
        public void TerrainSelectOtherOption()
        {
            terrainSelectSmall = !terrainSelectSmall;
        }

        /// <summary>
        /// Resets only the fade clock, so for the next second Draw replays the fade of newPicture
        /// and hides the start and terrain-select texts.
        /// </summary>
        public void ShowMapMenuPicture()
        {
            TransitionTime = TimeSpan.Zero;
        }
        /// <summary>
        /// Same reset as ShowMapMenuPicture: newPicture fades in again over one second. The
        /// slideshow's captions and prompts are drawn throughout, because they do not check
        /// transitionActive.
        /// </summary>
        public void ShowSalesPicture()
        {
            TransitionTime = TimeSpan.Zero;
        }
    }
}
