/*
 * Renders one aircraft from a shared model whose meshes are chosen by fixed index, through one
 * cloned shader effect that LoadContent assigns to every mesh part. Init must run first to store
 * the graphics device and the hinge axes, and LoadContent must run next to load the model, both
 * skins and the effect. Each frame Draw renders the opaque body: it calls DrawMovingParts, then
 * DrawWings or DrawWingsDamaged, then DrawFuselage or DrawFuselageDamaged. DrawSeeThrough renders
 * the glass and the translucent propeller disc. All of these share the world field and the
 * effect's parameters, so each part sets Model and ModelViewProj just before it is drawn.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;

namespace FlightAdventure2
{
    /// <summary>
    /// Holds no per-aircraft state beyond a scratch matrix and the wheel compressions of the latest
    /// call. Each draw call takes an AircraftObject and writes scale, mainWorld, dcCOG_wd and
    /// tempCOG back onto it. It also shifts the aircraft's position for the inside view and
    /// restores it before returning, so one instance can draw several aircraft in turn.
    /// </summary>
    public class AircraftModel
    {

        /// <summary>
        /// Set by Init. Draw and DrawSeeThrough set its depth-stencil, rasterizer and blend states
        /// and leave them set when they return, so later drawing by the caller inherits those
        /// states.
        /// </summary>
        public GraphicsDevice device;
        /// <summary>
        /// Scratch transform for the part currently being drawn. Every helper overwrites it, and
        /// DrawFuselageDamaged reads it again in a later branch. Code that draws a part must
        /// therefore assign it before setting the Model parameter from it.
        /// </summary>
        internal Matrix world;

        /// <summary>
        /// RPM threshold that splits the propeller between two meshes. Below it, Draw renders mesh
        /// 44 opaque; at or above it, DrawSeeThrough renders mesh 26 translucent. Changing the
        /// value moves the switch point for both methods together.
        /// </summary>
        private const int propTurnsSeeThrough = 430;
        /// <summary>
        /// Hinge axes in model space for the control surfaces, struts and wheel cases. Init gives
        /// them their values and normalizes them, and DrawMovingParts passes them to
        /// Matrix.CreateFromAxisAngle, which expects a unit axis to build a pure rotation.
        /// </summary>
        private Vector3 rudderAngle;
        private Vector3 elevatorAngle;
        private Vector3 flapsLeftAngle;
        private Vector3 flapsRightAngle;
        private Vector3 aileronLeftAngle;
        private Vector3 aileronRightAngle;
        private Vector3 leftWheelStrutDirection;
        private Vector3 rightWheelStrutDirection;
        private Vector3 leftBackCaseAngle;
        private Vector3 rightBackCaseAngle;
        private Vector3 LeftWheelGearUpAngle;
        private Vector3 RightWheelGearUpAngle;
        /// <summary>
        /// Wheel compression along the strut, scaled down as the gear retracts. Both values are
        /// recomputed at the start of every DrawMovingParts call, so values left from an earlier
        /// aircraft never carry over.
        /// </summary>
        private float effectiveRightWheelImpression;
        private float effectiveLeftWheelImpression;

        // graphics
        public Model model = null;
        /// <summary>
        /// Clone of the loaded shader, assigned to every mesh part by RemapModel. Its parameters
        /// act as shared state: whichever Model, MeshTexture, Glas or Visibility value was set last
        /// applies to the next mesh drawn.
        /// </summary>
        public Effect objectEffect = null;

        /// <summary>
        /// Default skin. DrawSeeThrough uses it for aircraft that are not opponents, and Draw uses
        /// it when redTexture is false.
        /// </summary>
        public Texture2D texture = null;
        /// <summary>
        /// Alternate skin. DrawSeeThrough uses it for opponents, and Draw uses it whenever
        /// redTexture is set.
        /// </summary>
        public Texture2D secondTexture = null;

        /// <summary>
        /// Keeps the ContentManager passed to LoadContent.
        /// </summary>
        private ContentManager content;

       
        /// <summary>
        /// Default Constructor
        /// </summary>
        public  AircraftModel()
        {
        }
        
        /// <summary>
        /// Init the Aircraft Model
        /// </summary>
        public void Init(GraphicsDevice Device)
        {
            // Must be called before either draw method, since both write render states to this
            // device.
            device = Device;

            // Unit axes need no normalizing, but the calls keep every axis set up the same way.
            // The rudder turns about Y and the elevator about Z.
            rudderAngle = Vector3.UnitY;
            rudderAngle.Normalize();
            elevatorAngle = Vector3.UnitZ;
            elevatorAngle.Normalize();
            // The left and right flap axes differ only in the sign of Z, and the aileron pair
            // differs in Z sign plus small rounding. So each pair turns about near mirror-image
            // axes, which DrawMovingParts combines with its own angle signs.
            flapsLeftAngle = new Vector3(-0.466f, 0.251f, 2.788f);
            flapsLeftAngle.Normalize();
            flapsRightAngle = new Vector3(-0.466f, 0.251f, -2.788f);
            flapsRightAngle.Normalize();
            aileronLeftAngle = new Vector3(-0.341f, 0.196f, 2.086f);
            aileronLeftAngle.Normalize();
            aileronRightAngle = new Vector3(-0.340f, 0.191f, -2.087f);
            aileronRightAngle.Normalize();
            // Both strut directions are the same vector. DrawMovingParts moves each main wheel
            // along it by that wheel's effective compression.
            leftWheelStrutDirection = new Vector3(0.041f, 0.198f, 0);
            leftWheelStrutDirection.Normalize();
            rightWheelStrutDirection = new Vector3(0.041f, 0.198f, 0);
            rightWheelStrutDirection.Normalize();
            // Axes for tail case meshes 19 and 18, mirrored in Z, so the two cases swing about
            // mirror-image axes.
            leftBackCaseAngle = new Vector3(0.624f, 0.087f, 0.006f);
            leftBackCaseAngle.Normalize();
            rightBackCaseAngle = new Vector3(0.624f, 0.087f, -0.006f);
            rightBackCaseAngle.Normalize();
            // Gear retraction axes start as UnitX, turn 10 degrees about Y and then -10 degrees
            // about Z. The left axis uses -10 about Y and the right +10, so the two main legs fold
            // about mirrored axes. The Y turn comes first; rotations do not commute, so swapping
            // the two steps would give slightly different axes.
            LeftWheelGearUpAngle = Vector3.UnitX;
            LeftWheelGearUpAngle = Vector3.Transform(LeftWheelGearUpAngle, Matrix.CreateRotationY(MathHelper.ToRadians(-10)));
            LeftWheelGearUpAngle = Vector3.Transform(LeftWheelGearUpAngle, Matrix.CreateRotationZ(MathHelper.ToRadians(-10)));
            RightWheelGearUpAngle = Vector3.UnitX;
            RightWheelGearUpAngle = Vector3.Transform(RightWheelGearUpAngle, Matrix.CreateRotationY(MathHelper.ToRadians(10)));
            RightWheelGearUpAngle = Vector3.Transform(RightWheelGearUpAngle, Matrix.CreateRotationZ(MathHelper.ToRadians(-10)));
        }
        

        /// <summary>
        /// Load Content
        /// </summary>
        /// <param name="Content"></param>
        public void LoadContent(ContentManager Content)
        {
            // Loads the model, both skins and the shader, then prepares the effect. Every draw
            // method needs this call and Init done first.
            content = Content;
            model = Content.Load<Model>(@"Aircraft\Mustang_29_conv");
            texture = Content.Load<Texture2D>(@"Aircraft\P51_8_small");
            secondTexture = Content.Load<Texture2D>(@"Aircraft\P51_8_small_RED");
            Effect effect1 = Content.Load<Effect>(@"Effects\AircraftShader");

            // remap models
            objectEffect = effect1.Clone();
            // RemapModel swaps every mesh part's effect for this one clone, so all meshes share a
            // single parameter set and later parameter changes reach every mesh. Cloning keeps
            // those changes out of the effect instance that the content manager caches under that
            // asset name.
            RemapModel(model, objectEffect);
            // Default technique. Each draw call sets the technique again from its shadow flags
            // before drawing.
            objectEffect.CurrentTechnique = objectEffect.Techniques["SimpleLight"];
        }

        /// <summary>
        /// Draw autonomous and see through
        /// </summary>
        public void DrawSeeThrough(AircraftObject aircraft, RasterizerState rasterizer, bool opponent, 
            Camera camera, Vector3 sunPosition, bool CoarseShadowOnly, bool fineShadow,
            bool insideAircraft, float planeVisibility)
        {
            // An opponent is never drawn in the inside view, whatever the caller passes, so the
            // cockpit shift below never applies to it.
            if (opponent)
            {
                insideAircraft = false;
            }
            // The inside view draws at full scale with the position moved by the pilot offset, and
            // the outside view draws at one tenth scale. The shift is undone at the end of the
            // method, so the caller sees its original position afterwards. Any early return added
            // in between must undo it too.
            if (insideAircraft)
            {
                aircraft.scale = 1.0f;
                aircraft.position = aircraft.position + aircraft.Pilot1PositionCorrection;
            }
            else
            {
                aircraft.scale = 0.1f;
            }

            // Depth testing stays on. Non-premultiplied blending mixes the shader's output alpha
            // with what is already drawn, which the Visibility values rely on.
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = rasterizer;
            device.BlendState = BlendState.NonPremultiplied;
            Vector3 cameraPosition = camera.cameraPosition;
            
            // Either shadow flag switches to opaque blending and the SimpleLightNoZBuffer
            // technique. The same combined flag is also passed to the shader as Shadow below.
            if (CoarseShadowOnly || fineShadow)
            {
                device.BlendState = BlendState.Opaque;
                objectEffect.CurrentTechnique = objectEffect.Techniques["SimpleLightNoZBuffer"];
            }
            else
            {
                    device.BlendState = BlendState.NonPremultiplied;
                    objectEffect.CurrentTechnique = objectEffect.Techniques["SimpleLight"];
            }
            // Both vectors go in with W set to zero. The sun position is passed unchanged as
            // DirectionalLight.
            objectEffect.Parameters["CamPosition"].SetValue(new Vector4(cameraPosition.X, cameraPosition.Y, cameraPosition.Z, 0.0f));
            objectEffect.Parameters["DirectionalLight"].SetValue(new Vector4(sunPosition.X, sunPosition.Y, sunPosition.Z, 0.0f));
            if (opponent)
            {
                objectEffect.Parameters["MeshTexture"].SetValue(secondTexture);
            }
            else
            {
                objectEffect.Parameters["MeshTexture"].SetValue(texture);
            }
            // Cockpit is always 0 in this method, whereas Draw sets it from insideAircraft.
            objectEffect.Parameters["Cockpit"].SetValue(0);
            objectEffect.Parameters["Inside"].SetValue(insideAircraft);
            objectEffect.Parameters["Shadow"].SetValue(CoarseShadowOnly || fineShadow);
            objectEffect.Parameters["Visibility"].SetValue(planeVisibility);

            // The body transform shifts each vertex by dcCOG_wd, turns it by the orientation,
            // shifts it back, scales it and moves it to position minus dcCOG_wd. XNA multiplies
            // row vectors, so the leftmost matrix acts first. Example: centerOfGravity (10,0,0)
            // with identity orientation gives dcCOG_wd (1,0,0). The first three matrices then
            // cancel, so a vertex at the origin lands at position minus (1,0,0).
            aircraft.dcCOG_wd = Vector3.Transform(aircraft.centerOfGravity, aircraft.orientation) / 10;
            aircraft.mainWorld = Matrix.CreateTranslation(aircraft.dcCOG_wd) *
                   Matrix.CreateFromQuaternion(aircraft.orientation) *
                   Matrix.CreateTranslation(-aircraft.dcCOG_wd) *
                   Matrix.CreateScale(aircraft.scale) *
                   Matrix.CreateTranslation(aircraft.position - aircraft.dcCOG_wd);
            // mainWorld is stored on the aircraft. Draw rebuilds it the same way each frame from
            // the scale chosen there.
            objectEffect.Parameters["Model"].SetValue(aircraft.mainWorld);
            objectEffect.Parameters["ModelViewProj"].SetValue(aircraft.mainWorld * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
            // Applying the pass pushes the current parameter values to the device. Each mesh Draw
            // call below applies the effect's passes again as it renders.
            objectEffect.CurrentTechnique.Passes[0].Apply();
            
            // Glass meshes 46 and 53 are drawn only while structure element 1 is intact. Glas is 1
            // only for them and is reset to 0 afterwards, so later draws are not shaded as glass.
            if (!aircraft.physics.DamagedStructurElements[1])
            {
                objectEffect.Parameters["Glas"].SetValue(1);
                objectEffect.CurrentTechnique.Passes[0].Apply();
                model.Meshes[46].Draw();
                model.Meshes[53].Draw();
                objectEffect.Parameters["Glas"].SetValue(0);
            }

            // Element 0 gates the propeller in both draw methods.
            if (!aircraft.physics.DamagedStructurElements[0])
            {
                // The translucent disc is drawn only at or above the threshold and never during a
                // fine shadow pass. It spins about model X by -angle degrees before the body
                // transform, so it turns with the aircraft.
                if (aircraft.RPM >= propTurnsSeeThrough && !fineShadow)
                {
                    world = Matrix.CreateFromAxisAngle(Vector3.UnitX, MathHelper.ToRadians(-aircraft.angle));
                    world = world * aircraft.mainWorld;
                    // Visibility falls linearly with RPM. At 430 it is 0.25; at 1430 it is 0.25 -
                    // 1000/10000 = 0.15; at 2930 it reaches 0.
                    objectEffect.Parameters["Visibility"].SetValue(0.25f - (((float)aircraft.RPM - propTurnsSeeThrough) / 10000));
                    objectEffect.Parameters["Model"].SetValue(world);
                    objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                    objectEffect.CurrentTechnique.Passes[0].Apply();
                    model.Meshes[26].Draw();
                }
            }

           
            // Undoes the pilot offset applied at the start. Scale is left at 1.0 on the aircraft.
            if (insideAircraft)
            {
                aircraft.position = aircraft.position - aircraft.Pilot1PositionCorrection;
            }
        }
        /// <summary>
        /// Draws the opaque aircraft: moving parts, wings, fuselage, mesh 49 and, at low RPM,
        /// propeller mesh 44. It chooses intact or broken meshes from
        /// physics.DamagedStructurElements. For the inside view it clears the depth buffer so
        /// nothing drawn earlier in the frame can hide what follows. When wing or fuselage elements
        /// are damaged, that clear moves to just before the fuselage, so the parts drawn earlier
        /// stay at outside scale.
        /// </summary>
        public void Draw(AircraftObject aircraft, RasterizerState rasterizer, bool opponent, Camera camera, Vector3 sunPosition, bool CoarseShadowOnly, 
                                        bool fineShadow, bool insideAircraft, float planeVisibility, bool redTexture, bool replayActive)
        {
            // As in DrawSeeThrough, an opponent never uses the inside view.
            if (opponent)
            {
                insideAircraft = false;
            }
            // True only when all wing elements 4 to 7 and 10 to 13 are intact. The same set of
            // elements decides between DrawWings and DrawWingsDamaged below.
            bool SpecialInsideCase = !aircraft.physics.DamagedStructurElements[4] &&
                                     !aircraft.physics.DamagedStructurElements[5] &&
                                     !aircraft.physics.DamagedStructurElements[6] &&
                                     !aircraft.physics.DamagedStructurElements[7] &&
                                     !aircraft.physics.DamagedStructurElements[10] &&
                                     !aircraft.physics.DamagedStructurElements[11] &&
                                     !aircraft.physics.DamagedStructurElements[12] &&
                                     !aircraft.physics.DamagedStructurElements[13];

            // needToRedrawFuselage is true only when all of fuselage elements 0 to 3, 16 and 19
            // to 22 are intact.
            bool needToRedrawFuselage = !aircraft.physics.DamagedStructurElements[0] &&
                                        !aircraft.physics.DamagedStructurElements[1] &&
                                        !aircraft.physics.DamagedStructurElements[2] &&
                                        !aircraft.physics.DamagedStructurElements[3] &&
                                        !aircraft.physics.DamagedStructurElements[16] &&
                                        !aircraft.physics.DamagedStructurElements[19] &&
                                        !aircraft.physics.DamagedStructurElements[20] &&
                                        !aircraft.physics.DamagedStructurElements[21] &&
                                        !aircraft.physics.DamagedStructurElements[22];

            // doSpecialInsideCase is true when any wing or fuselage element is damaged. Example:
            // with only element 5 broken, SpecialInsideCase is false, so doSpecialInsideCase is
            // true and the inside view is deferred to the fuselage step. With everything intact it
            // is false, and the whole aircraft switches to the inside view here.
            bool doSpecialInsideCase = !SpecialInsideCase || !needToRedrawFuselage;
            // Full inside view from the start: scale 1, pilot offset added and depth buffer
            // cleared. Moving parts, wings and fuselage then all draw at cockpit scale. The offset
            // is removed at the end of this method. In every other case the body starts at one
            // tenth scale.
            if (!doSpecialInsideCase &&  insideAircraft)
            {
                aircraft.scale = 1.0f;
                aircraft.position = aircraft.position + aircraft.Pilot1PositionCorrection;
                device.Clear(ClearOptions.DepthBuffer, Microsoft.Xna.Framework.Color.Black, 1.0f, 0);
            }
            else
            {
                aircraft.scale = 0.1f;
            }

            // Blend state is set here and again in both branches below. The branch value is the
            // one that takes effect.
            device.DepthStencilState = DepthStencilState.Default;
            device.BlendState = BlendState.NonPremultiplied;
            
            device.RasterizerState = rasterizer;
            Vector3 cameraPosition = camera.cameraPosition;
            if (CoarseShadowOnly || fineShadow)
            {
                device.BlendState = BlendState.Opaque;
                objectEffect.CurrentTechnique = objectEffect.Techniques["SimpleLightNoZBuffer"];
            }
            else
            {
                device.BlendState = BlendState.NonPremultiplied;
                objectEffect.CurrentTechnique = objectEffect.Techniques["SimpleLight"];
            }
            objectEffect.Parameters["CamPosition"].SetValue(new Vector4(cameraPosition.X, cameraPosition.Y, cameraPosition.Z, 0.0f));
            objectEffect.Parameters["DirectionalLight"].SetValue(new Vector4(sunPosition.X, sunPosition.Y, sunPosition.Z, 0.0f));
            // Unlike DrawSeeThrough, the skin here follows redTexture rather than the opponent
            // flag.
            if (redTexture)
            {
                objectEffect.Parameters["MeshTexture"].SetValue(secondTexture);
            }
            else
            {
                objectEffect.Parameters["MeshTexture"].SetValue(texture);
            }
            objectEffect.Parameters["Glas"].SetValue(0);
            // Cockpit takes 1 or 0 and Inside takes the bool, both from insideAircraft after the
            // opponent override.
            objectEffect.Parameters["Cockpit"].SetValue(insideAircraft ? 1 : 0);
            objectEffect.Parameters["Inside"].SetValue(insideAircraft);
            objectEffect.Parameters["Shadow"].SetValue(CoarseShadowOnly || fineShadow);
            // A paused aircraft outside a replay gets a red ambient term and is drawn at
            // visibility 0.8. Otherwise ambient is a neutral 0.2 grey and the caller's visibility
            // is used.
            if (aircraft.pauseLook && !replayActive)
            {
                objectEffect.Parameters["ambient"].SetValue(new Vector3(1, 0, 0));
                objectEffect.Parameters["Visibility"].SetValue(0.8f);
            }
            else
            {
                objectEffect.Parameters["ambient"].SetValue(new Vector3(0.2f, 0.2f, 0.2f));
                objectEffect.Parameters["Visibility"].SetValue(planeVisibility);
            }

            // Same body transform as in DrawSeeThrough, built from the scale and position chosen
            // above.
            aircraft.dcCOG_wd = Vector3.Transform(aircraft.centerOfGravity, aircraft.orientation) / 10;
            aircraft.mainWorld = Matrix.CreateTranslation(aircraft.dcCOG_wd) *
                   Matrix.CreateFromQuaternion(aircraft.orientation) *
                   Matrix.CreateTranslation(-aircraft.dcCOG_wd) *
                   Matrix.CreateScale(aircraft.scale) *
                   Matrix.CreateTranslation(aircraft.position - aircraft.dcCOG_wd);
            objectEffect.Parameters["Model"].SetValue(aircraft.mainWorld);
            objectEffect.Parameters["ModelViewProj"].SetValue(aircraft.mainWorld * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
            objectEffect.CurrentTechnique.Passes[0].Apply();

            // Control surfaces, gear and tail parts are drawn first, each from its own hinge or
            // physics transform based on mainWorld.
            DrawMovingParts(aircraft, camera);
            // DrawMovingParts leaves the matrix of the last part it drew in Model and
            // ModelViewProj. The body transform is therefore rebuilt and applied again here;
            // without this, mesh 49 would follow that part. dcCOG_wd comes out the same as before
            // because orientation and centerOfGravity have not changed.
            aircraft.dcCOG_wd = Vector3.Transform(aircraft.centerOfGravity, aircraft.orientation) / 10;
            aircraft.mainWorld = Matrix.CreateTranslation(aircraft.dcCOG_wd) *
                   Matrix.CreateFromQuaternion(aircraft.orientation) *
                   Matrix.CreateTranslation(-aircraft.dcCOG_wd) *
                   Matrix.CreateScale(aircraft.scale) *
                   Matrix.CreateTranslation(aircraft.position - aircraft.dcCOG_wd);
            objectEffect.Parameters["Model"].SetValue(aircraft.mainWorld);
            objectEffect.Parameters["ModelViewProj"].SetValue(aircraft.mainWorld * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
            objectEffect.CurrentTechnique.Passes[0].Apply();

            // Mesh 49 needs elements 1, 4 and 10 intact. It then shows while the gear is out, or
            // while either main strut element 24 or 25 is broken.
            if (!aircraft.physics.DamagedStructurElements[1] && 
                !aircraft.physics.DamagedStructurElements[4] &&
                !aircraft.physics.DamagedStructurElements[10])
            {
                if (aircraft.gear > 0 || aircraft.physics.DamagedStructurElements[25] 
                              || aircraft.physics.DamagedStructurElements[24])
                {
                    model.Meshes[49].Draw();
                }
            }
            
            // Glas is already 0 from the setup above; setting it again keeps the later meshes from
            // being shaded as glass.
            objectEffect.Parameters["Glas"].SetValue(0);

            // Rotating prop (only rotating disc)
            if (!aircraft.physics.DamagedStructurElements[0] && aircraft.RPM < propTurnsSeeThrough)
            {
                // Below the threshold the opaque propeller mesh 44 is drawn here, turned by -angle
                // degrees about model X. At or above it only DrawSeeThrough draws the translucent
                // mesh 26, so for any one RPM only one of the two meshes is used.
                world = Matrix.CreateFromAxisAngle(Vector3.UnitX, MathHelper.ToRadians(-aircraft.angle));
                world = world * aircraft.mainWorld;
                objectEffect.Parameters["Model"].SetValue(world);
                objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                objectEffect.CurrentTechnique.Passes[0].Apply();
                model.Meshes[44].Draw();
            }

            // Wings
            if (!aircraft.physics.DamagedStructurElements[4] && 
                !aircraft.physics.DamagedStructurElements[5] &&
                !aircraft.physics.DamagedStructurElements[6] &&
                !aircraft.physics.DamagedStructurElements[7] &&
                !aircraft.physics.DamagedStructurElements[10] &&
                !aircraft.physics.DamagedStructurElements[11] &&
                !aircraft.physics.DamagedStructurElements[12] &&
                !aircraft.physics.DamagedStructurElements[13])
            {
            // Intact wings draw as the two combined meshes 47 and 48. Any broken wing element
            // switches to the per-element meshes of DrawWingsDamaged.
            DrawWings(aircraft, camera);
            }
            else
            {
                DrawWingsDamaged(aircraft, camera);
            }

            // FuselageS
            if (needToRedrawFuselage)
            {
                // Deferred inside view: the pieces drawn so far used one tenth scale and no
                // offset. Here scale becomes 1, the pilot offset is added and depth is cleared, so
                // the fuselage draws over them. mainWorld is rebuilt with the existing dcCOG_wd,
                // which does not depend on scale or position.
                if (doSpecialInsideCase && insideAircraft)
                {
                    aircraft.scale = 1.0f;
                    aircraft.position = aircraft.position + aircraft.Pilot1PositionCorrection;
                    device.Clear(ClearOptions.DepthBuffer, Microsoft.Xna.Framework.Color.Black, 1.0f, 0);
                     aircraft.mainWorld = Matrix.CreateTranslation(aircraft.dcCOG_wd) *
                   Matrix.CreateFromQuaternion(aircraft.orientation) *
                   Matrix.CreateTranslation(-aircraft.dcCOG_wd) *
                   Matrix.CreateScale(aircraft.scale) *
                   Matrix.CreateTranslation(aircraft.position - aircraft.dcCOG_wd);
                }
                // DrawFuselage builds its matrices from mainWorld, so it picks up whichever scale
                // and offset are in effect.
                DrawFuselage(aircraft, camera,insideAircraft);

                // Removes the offset added just above. Scale stays at 1.0.
                if (doSpecialInsideCase && insideAircraft)
                {
                    aircraft.position = aircraft.position - aircraft.Pilot1PositionCorrection;
                }
            }
            else
            {
                // With a broken fuselage element, the damaged path draws the loose pieces and the
                // intact ones. It also handles the deferred inside view itself, piece by piece.
                DrawFuselageDamaged(aircraft, camera,insideAircraft,doSpecialInsideCase);
            }
            
            // Removes the offset added at the start for the all-intact inside view, so position
            // returns to the caller's value.
            if (!doSpecialInsideCase && insideAircraft)
            {
                aircraft.position = aircraft.position - aircraft.Pilot1PositionCorrection;
            }
            
            
        }


        /// <summary>
        /// Draws the fuselage when at least one of elements 0 to 3, 16 or 19 to 22 is broken.
        /// Broken elements are drawn at their own physics poses only if showDamagedParts is set;
        /// intact ones are then drawn with the body transform. When doSpecialInsideCase and
        /// insideAircraft are both set, elements 0 and 1 each get their own depth clear. Meshes
        /// drawn after the second clear are then not depth-tested against those drawn before it.
        /// </summary>
        private void DrawFuselageDamaged(AircraftObject aircraft, Camera camera, bool insideAircraft,bool doSpecialInsideCase)
        {
            if (aircraft.showDamagedParts)
            {
                    // Each broken element is placed by its own physics state. tempCOG is the
                    // element's centre of gravity turned by its orientation and divided by 10. The
                    // matrix pivots about it like mainWorld but ends at the element's position
                    // divided by 10. Example: DSEPositions_wd (50,20,0) with a zero centre gives a
                    // final translation of (5,2,0). Scale still comes from aircraft.scale.
                    if (aircraft.physics.DamagedStructurElements[0])
                    {
                        aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[0], aircraft.physics.DSEOrientations_wd[0]) / 10;
                        world = Matrix.CreateTranslation(aircraft.tempCOG) *
                               Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[0]) *
                               Matrix.CreateTranslation(-aircraft.tempCOG) *
                               Matrix.CreateScale(aircraft.scale) *
                               Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[0] / 10) - aircraft.tempCOG);
                        objectEffect.Parameters["Model"].SetValue(world);
                        objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                        objectEffect.CurrentTechnique.Passes[0].Apply();
                        model.Meshes[8].Draw();
                        model.Meshes[51].Draw(); // DSE_rear_windows
                        model.Meshes[45].Draw(); // DSE_cockpit_floor
                    }
                    // Element 1 moves mesh 9 together with every mesh listed after it in this
                    // block, so they all fly off as one piece.
                    if (aircraft.physics.DamagedStructurElements[1])
                    {
                        aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[1], aircraft.physics.DSEOrientations_wd[1]) / 10;
                        world = Matrix.CreateTranslation(aircraft.tempCOG) *
                               Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[1]) *
                               Matrix.CreateTranslation(-aircraft.tempCOG) *
                               Matrix.CreateScale(aircraft.scale) *
                               Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[1] / 10) - aircraft.tempCOG);
                        objectEffect.Parameters["Model"].SetValue(world);
                        objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                        objectEffect.CurrentTechnique.Passes[0].Apply();
                        model.Meshes[9].Draw();
                        model.Meshes[54].Draw(); //DSE_bottom_side_window_leftside
                        model.Meshes[55].Draw(); //DSE_side_windows
                        model.Meshes[41].Draw(); //DSE_mg_loop_fuselage

                        model.Meshes[31].Draw(); //DSE_cockpit_glases_fuselage_left
                        model.Meshes[34].Draw(); //DSE_mg_breeches_left
                        model.Meshes[37].Draw(); //DSE_mg_fuselage_barr3_left
                        model.Meshes[38].Draw(); //DSE_mg_fuselage_barr2_left
                        model.Meshes[39].Draw(); //DSE_mg_fuselage_barr1_left
                        model.Meshes[40].Draw(); //DSE_mg_fuselage_feed_left

                    }
                    // Element 2 moves meshes 7 and 43 together. The repaired-parts step below
                    // draws the same pair when the element is intact.
                    if (aircraft.physics.DamagedStructurElements[2])
                    {
                        aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[2], aircraft.physics.DSEOrientations_wd[2]) / 10;
                        world = Matrix.CreateTranslation(aircraft.tempCOG) *
                               Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[2]) *
                               Matrix.CreateTranslation(-aircraft.tempCOG) *
                               Matrix.CreateScale(aircraft.scale) *
                               Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[2] / 10) - aircraft.tempCOG);
                        objectEffect.Parameters["Model"].SetValue(world);
                        objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                        objectEffect.CurrentTechnique.Passes[0].Apply();
                        model.Meshes[7].Draw(); //DSE_Tailsection
                        model.Meshes[43].Draw(); //DSE_cockpit_behind
                    }
                    if (aircraft.physics.DamagedStructurElements[3])
                    {
                        aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[3], aircraft.physics.DSEOrientations_wd[3]) / 10;
                        world = Matrix.CreateTranslation(aircraft.tempCOG) *
                               Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[3]) *
                               Matrix.CreateTranslation(-aircraft.tempCOG) *
                               Matrix.CreateScale(aircraft.scale) *
                               Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[3] / 10) - aircraft.tempCOG);
                        objectEffect.Parameters["Model"].SetValue(world);
                        objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                        objectEffect.CurrentTechnique.Passes[0].Apply();
                        model.Meshes[6].Draw(); //DSE_middle_fuselage_right
                    }
                    // Elements 3, 16 and 19 to 22 each move a single mesh. Each element-to-mesh
                    // pairing must match the one in the repaired-parts step, or a piece could be
                    // drawn both loose and in place.
                    if (aircraft.physics.DamagedStructurElements[16])
                    {
                        aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[16], aircraft.physics.DSEOrientations_wd[16]) / 10;
                        world = Matrix.CreateTranslation(aircraft.tempCOG) *
                               Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[16]) *
                               Matrix.CreateTranslation(-aircraft.tempCOG) *
                               Matrix.CreateScale(aircraft.scale) *
                               Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[16] / 10) - aircraft.tempCOG);
                        objectEffect.Parameters["Model"].SetValue(world);
                        objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                        objectEffect.CurrentTechnique.Passes[0].Apply();
                        model.Meshes[5].Draw(); //DSE_middle_fuselage_left
                    }
                    if (aircraft.physics.DamagedStructurElements[19])
                    {
                        aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[19], aircraft.physics.DSEOrientations_wd[19]) / 10;
                        world = Matrix.CreateTranslation(aircraft.tempCOG) *
                               Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[19]) *
                               Matrix.CreateTranslation(-aircraft.tempCOG) *
                               Matrix.CreateScale(aircraft.scale) *
                               Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[19] / 10) - aircraft.tempCOG);
                        objectEffect.Parameters["Model"].SetValue(world);
                        objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                        objectEffect.CurrentTechnique.Passes[0].Apply();
                        model.Meshes[1].Draw(); //DSE_elevator_left
                    }
                    if (aircraft.physics.DamagedStructurElements[20])
                    {
                        aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[20], aircraft.physics.DSEOrientations_wd[20]) / 10;
                        world = Matrix.CreateTranslation(aircraft.tempCOG) *
                               Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[20]) *
                               Matrix.CreateTranslation(-aircraft.tempCOG) *
                               Matrix.CreateScale(aircraft.scale) *
                               Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[20] / 10) - aircraft.tempCOG);
                        objectEffect.Parameters["Model"].SetValue(world);
                        objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                        objectEffect.CurrentTechnique.Passes[0].Apply();
                        model.Meshes[2].Draw(); //DSE_elevator_right
                    }
                    if (aircraft.physics.DamagedStructurElements[21])
                    {
                        aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[21], aircraft.physics.DSEOrientations_wd[21]) / 10;
                        world = Matrix.CreateTranslation(aircraft.tempCOG) *
                               Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[21]) *
                               Matrix.CreateTranslation(-aircraft.tempCOG) *
                               Matrix.CreateScale(aircraft.scale) *
                               Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[21] / 10) - aircraft.tempCOG);
                        objectEffect.Parameters["Model"].SetValue(world);
                        objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                        objectEffect.CurrentTechnique.Passes[0].Apply();
                        model.Meshes[3].Draw();
                    }
                    if (aircraft.physics.DamagedStructurElements[22])
                    {
                        aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[22], aircraft.physics.DSEOrientations_wd[22]) / 10;
                        world = Matrix.CreateTranslation(aircraft.tempCOG) *
                               Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[22]) *
                               Matrix.CreateTranslation(-aircraft.tempCOG) *
                               Matrix.CreateScale(aircraft.scale) *
                               Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[22] / 10) - aircraft.tempCOG);
                        objectEffect.Parameters["Model"].SetValue(world);
                        objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                        objectEffect.CurrentTechnique.Passes[0].Apply();
                        model.Meshes[4].Draw();
                    }
            }

            // Draw repaired parts
            world = aircraft.mainWorld;
            objectEffect.Parameters["Model"].SetValue(world);
            objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
            objectEffect.CurrentTechnique.Passes[0].Apply();
            if (!aircraft.physics.DamagedStructurElements[2])
            {
                model.Meshes[7].Draw();//DSE_Tailsection
                model.Meshes[43].Draw(); //DSE_cockpit_behind
            }
            if (!aircraft.physics.DamagedStructurElements[3])
            {
                model.Meshes[6].Draw(); //DSE_middle_fuselage_right
            }
            if (!aircraft.physics.DamagedStructurElements[16])
            {
                model.Meshes[5].Draw(); //DSE_middle_fuselage_left
            }
            if (!aircraft.physics.DamagedStructurElements[19])
            {
                model.Meshes[1].Draw(); //DSE_elevator_left
            }
            if (!aircraft.physics.DamagedStructurElements[20])
            {
                model.Meshes[2].Draw(); //DSE_elevator_right
            }
            if (!aircraft.physics.DamagedStructurElements[21])
            {
                model.Meshes[3].Draw();
            }
             if (!aircraft.physics.DamagedStructurElements[22])
            {
                model.Meshes[4].Draw();
            }

            // if not damaged, there is a cockpit. Draw removed mesh part walls
            if (!aircraft.physics.DamagedStructurElements[0])
            {
                // With cockpit element 0 intact, the deferred inside view applies full scale and
                // the pilot offset, clears depth, and rebuilds mainWorld and world before meshes
                // 8, 51 and 45 are drawn. The offset is removed right after. dcCOG_wd is reused
                // from Draw.
                if (doSpecialInsideCase && insideAircraft)
                {
                    aircraft.scale = 1.0f;
                    aircraft.position = aircraft.position + aircraft.Pilot1PositionCorrection;
                    device.Clear(ClearOptions.DepthBuffer, Microsoft.Xna.Framework.Color.Black, 1.0f, 0);
                    aircraft.mainWorld = Matrix.CreateTranslation(aircraft.dcCOG_wd) *
                   Matrix.CreateFromQuaternion(aircraft.orientation) *
                   Matrix.CreateTranslation(-aircraft.dcCOG_wd) *
                   Matrix.CreateScale(aircraft.scale) *
                   Matrix.CreateTranslation(aircraft.position - aircraft.dcCOG_wd);
                    world = aircraft.mainWorld;
                    
                    objectEffect.Parameters["Model"].SetValue(world);
                    objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                    objectEffect.CurrentTechnique.Passes[0].Apply();
                }
                model.Meshes[8].Draw();
                model.Meshes[51].Draw(); // DSE_rear_windows
                model.Meshes[45].Draw(); // DSE_cockpit_floor
                if (doSpecialInsideCase && insideAircraft)
                {
                    aircraft.position = aircraft.position - aircraft.Pilot1PositionCorrection;
                }
            }

            // if not damaged, we have a fuselage. Draw mesh 9.
            if (!aircraft.physics.DamagedStructurElements[1])
            {
                // Same deferred inside-view steps as for the cockpit, with a second depth clear.
                // The cockpit block has already removed its offset, so position is shifted once
                // from the caller's value, not twice.
                if (doSpecialInsideCase && insideAircraft)
                {
                    aircraft.scale = 1.0f;
                    aircraft.position = aircraft.position + aircraft.Pilot1PositionCorrection;
                    device.Clear(ClearOptions.DepthBuffer, Microsoft.Xna.Framework.Color.Black, 1.0f, 0);
                      aircraft.mainWorld = Matrix.CreateTranslation(aircraft.dcCOG_wd) *
                   Matrix.CreateFromQuaternion(aircraft.orientation) *
                   Matrix.CreateTranslation(-aircraft.dcCOG_wd) *
                   Matrix.CreateScale(aircraft.scale) *
                   Matrix.CreateTranslation(aircraft.position - aircraft.dcCOG_wd);
                    world = aircraft.mainWorld;
                    
                   objectEffect.Parameters["Model"].SetValue(world);
                    objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                    objectEffect.CurrentTechnique.Passes[0].Apply();
                }
                else
                {
                    // This branch runs only when the cockpit block above did not shift the
                    // aircraft. So the rebuilt mainWorld equals the matrix already held in world
                    // from the repaired-parts step, and the Model parameter is set from world.
                    aircraft.mainWorld = Matrix.CreateTranslation(aircraft.dcCOG_wd) *
                   Matrix.CreateFromQuaternion(aircraft.orientation) *
                   Matrix.CreateTranslation(-aircraft.dcCOG_wd) *
                   Matrix.CreateScale(aircraft.scale) *
                   Matrix.CreateTranslation(aircraft.position - aircraft.dcCOG_wd);
                    objectEffect.Parameters["Model"].SetValue(world);
                    objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                    objectEffect.CurrentTechnique.Passes[0].Apply();
                }
                // Mesh 9 and the meshes after it are drawn together, the same group that element 1
                // moves as one piece when it breaks.
                model.Meshes[9].Draw();
                model.Meshes[54].Draw(); //DSE_bottom_side_window_leftside
                model.Meshes[55].Draw(); //DSE_side_windows
                model.Meshes[41].Draw(); //DSE_mg_loop_fuselage

                model.Meshes[31].Draw(); //DSE_cockpit_glases_fuselage_left
                model.Meshes[34].Draw(); //DSE_mg_breeches_left
                model.Meshes[37].Draw(); //DSE_mg_fuselage_barr3_left
                model.Meshes[38].Draw(); //DSE_mg_fuselage_barr2_left
                model.Meshes[39].Draw(); //DSE_mg_fuselage_barr1_left
                model.Meshes[40].Draw(); //DSE_mg_fuselage_feed_left

                if (doSpecialInsideCase && insideAircraft)
                {
                    aircraft.position = aircraft.position - aircraft.Pilot1PositionCorrection;
                }
            }
        }

        /// <summary>
        /// Draws the intact fuselage with the body transform, except mesh 31, which tilts about a
        /// fixed pivot with the controls. Mesh 0 is drawn only in the outside view.
        /// </summary>
        private void DrawFuselage(AircraftObject aircraft, Camera camera, bool insideAircraft)
        {
            // Rotate the part around its hinge by half aileron and half elevator
            if (!aircraft.physics.DamagedStructurElements[1])
            {
                // The pivot is (3.846, -0.211, 0) in model space. Each vertex is shifted by its
                // negation, turned by -aileron/2 degrees about X and then by -elevator/2 about Z,
                // and shifted back. Example: aileron 10 and elevator 4 give -5 degrees about X,
                // then -2 about Z.
                world = Matrix.CreateTranslation(new Vector3(-3.846f, 0.211f, 0)) *
                        Matrix.CreateFromAxisAngle(Vector3.UnitX, MathHelper.ToRadians(-aircraft.aileron / 2)) *
                        Matrix.CreateFromAxisAngle(Vector3.UnitZ, MathHelper.ToRadians(-aircraft.elevator / 2)) *
                        Matrix.CreateTranslation(new Vector3(3.846f, -0.211f, 0)) *
                         aircraft.mainWorld;
                objectEffect.Parameters["Model"].SetValue(world);
                objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                objectEffect.CurrentTechnique.Passes[0].Apply();
                model.Meshes[31].Draw();
            }
            // Objects that don't rotate and don't get xfrom'ed:
            world = aircraft.mainWorld;
            // The remaining fuselage meshes use the plain body transform.
            objectEffect.Parameters["Model"].SetValue(world);
            objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
            objectEffect.CurrentTechnique.Passes[0].Apply();
            model.Meshes[52].Draw();
            model.Meshes[51].Draw();
            model.Meshes[43].Draw(); //DSE_cockpit_behind
            model.Meshes[45].Draw();
            model.Meshes[50].Draw(); //DSE_cockpit_bottom
            model.Meshes[54].Draw(); //DSE_bottom_side_window_leftside
            model.Meshes[55].Draw(); //DSE_side_windows
            model.Meshes[41].Draw(); //DSE_mg_loop_fuselage

            model.Meshes[34].Draw(); //DSE_mg_breeches_left
            model.Meshes[37].Draw(); //DSE_mg_fuselage_barr3_left
            model.Meshes[38].Draw(); //DSE_mg_fuselage_barr2_left
            model.Meshes[39].Draw(); //DSE_mg_fuselage_barr1_left
            model.Meshes[40].Draw(); //DSE_mg_fuselage_feed_left
            // Leaving mesh 0 out in the inside view means only the meshes above surround the
            // camera.
            if (!insideAircraft)
            {
                model.Meshes[0].Draw();//DSE_fuselage
            }
        }

        /// <summary>
        /// Used when any wing element 4 to 7 or 10 to 13 is broken. Broken elements are drawn at
        /// their physics poses only when showDamagedParts is set. The intact ones are then drawn in
        /// place with the body transform, each as its own mesh rather than the combined meshes
        /// DrawWings uses.
        /// </summary>
        private void DrawWingsDamaged(AircraftObject aircraft, Camera camera)
        {

                if (aircraft.showDamagedParts)
                {
                    if (aircraft.physics.DamagedStructurElements[4])
                    {
                        // Same centre-of-gravity pivot and divide-by-10 position as the broken
                        // fuselage pieces in DrawFuselageDamaged.
                        aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[4], aircraft.physics.DSEOrientations_wd[4]) / 10;
                        world = Matrix.CreateTranslation(aircraft.tempCOG) *
                               Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[4]) *
                               Matrix.CreateTranslation(-aircraft.tempCOG) *
                               Matrix.CreateScale(aircraft.scale) *
                               Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[4] / 10) - aircraft.tempCOG);
                        objectEffect.Parameters["Model"].SetValue(world);
                        objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                        objectEffect.CurrentTechnique.Passes[0].Apply();
                        model.Meshes[15].Draw(); //DSE_innerwing_left

                    }
                    if (aircraft.physics.DamagedStructurElements[5])
                    {
                        aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[5], aircraft.physics.DSEOrientations_wd[5]) / 10;
                        world = Matrix.CreateTranslation(aircraft.tempCOG) *
                               Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[5]) *
                               Matrix.CreateTranslation(-aircraft.tempCOG) *
                               Matrix.CreateScale(aircraft.scale) *
                               Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[5] / 10) - aircraft.tempCOG);
                        objectEffect.Parameters["Model"].SetValue(world);
                        objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                        objectEffect.CurrentTechnique.Passes[0].Apply();
                        model.Meshes[16].Draw();
                    }
                    if (aircraft.physics.DamagedStructurElements[6])
                    {
                        aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[6], aircraft.physics.DSEOrientations_wd[6]) / 10;
                        world = Matrix.CreateTranslation(aircraft.tempCOG) *
                               Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[6]) *
                               Matrix.CreateTranslation(-aircraft.tempCOG) *
                               Matrix.CreateScale(aircraft.scale) *
                               Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[6] / 10) - aircraft.tempCOG);
                        objectEffect.Parameters["Model"].SetValue(world);
                        objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                        objectEffect.CurrentTechnique.Passes[0].Apply();
                        model.Meshes[11].Draw(); //DSE_outerwing_left
                    }
                    if (aircraft.physics.DamagedStructurElements[7])
                    {
                        aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[7], aircraft.physics.DSEOrientations_wd[7]) / 10;
                        world = Matrix.CreateTranslation(aircraft.tempCOG) *
                               Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[7]) *
                               Matrix.CreateTranslation(-aircraft.tempCOG) *
                               Matrix.CreateScale(aircraft.scale) *
                               Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[7] / 10) - aircraft.tempCOG);
                        objectEffect.Parameters["Model"].SetValue(world);
                        objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                        objectEffect.CurrentTechnique.Passes[0].Apply();
                        model.Meshes[17].Draw();
                    }
                    if (aircraft.physics.DamagedStructurElements[10])
                    {
                        aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[10], aircraft.physics.DSEOrientations_wd[10]) / 10;
                        world = Matrix.CreateTranslation(aircraft.tempCOG) *
                               Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[10]) *
                               Matrix.CreateTranslation(-aircraft.tempCOG) *
                               Matrix.CreateScale(aircraft.scale) *
                               Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[10] / 10) - aircraft.tempCOG);
                        objectEffect.Parameters["Model"].SetValue(world);
                        objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                        objectEffect.CurrentTechnique.Passes[0].Apply();
                        model.Meshes[14].Draw();
                    }
                    if (aircraft.physics.DamagedStructurElements[11])
                    {
                        aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[11], aircraft.physics.DSEOrientations_wd[11]) / 10;
                        world = Matrix.CreateTranslation(aircraft.tempCOG) *
                               Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[11]) *
                               Matrix.CreateTranslation(-aircraft.tempCOG) *
                               Matrix.CreateScale(aircraft.scale) *
                               Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[11] / 10) - aircraft.tempCOG);
                        objectEffect.Parameters["Model"].SetValue(world);
                        objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                        objectEffect.CurrentTechnique.Passes[0].Apply();
                        model.Meshes[10].Draw();
                    }
                    if (aircraft.physics.DamagedStructurElements[12])
                    {
                        aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[12], aircraft.physics.DSEOrientations_wd[12]) / 10;
                        world = Matrix.CreateTranslation(aircraft.tempCOG) *
                               Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[12]) *
                               Matrix.CreateTranslation(-aircraft.tempCOG) *
                               Matrix.CreateScale(aircraft.scale) *
                               Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[12] / 10) - aircraft.tempCOG);
                        objectEffect.Parameters["Model"].SetValue(world);
                        objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                        objectEffect.CurrentTechnique.Passes[0].Apply();
                        model.Meshes[13].Draw();
                    }
                    if (aircraft.physics.DamagedStructurElements[13])
                    {
                        aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[13], aircraft.physics.DSEOrientations_wd[13]) / 10;
                        world = Matrix.CreateTranslation(aircraft.tempCOG) *
                               Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[13]) *
                               Matrix.CreateTranslation(-aircraft.tempCOG) *
                               Matrix.CreateScale(aircraft.scale) *
                               Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[13] / 10) - aircraft.tempCOG);
                        objectEffect.Parameters["Model"].SetValue(world);
                        objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                        objectEffect.CurrentTechnique.Passes[0].Apply();
                        model.Meshes[12].Draw();
                    }
                }

                // draw repaired parts

                world = aircraft.mainWorld;
                // Element-to-mesh pairs here are 4 with 15, 5 with 16, 6 with 11, 7 with 17, 10
                // with 14, 11 with 10, 12 with 13 and 13 with 12. They must match the broken-part
                // block above, or a piece could be drawn both loose and in place.
                objectEffect.Parameters["Model"].SetValue(world);
                objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                objectEffect.CurrentTechnique.Passes[0].Apply();
                if (!aircraft.physics.DamagedStructurElements[4])
                {
                    model.Meshes[15].Draw(); //DSE_innerwing_left
                }
                if (!aircraft.physics.DamagedStructurElements[5])
                {
                    model.Meshes[16].Draw(); //DSE_middlewing_left
                }
                if (!aircraft.physics.DamagedStructurElements[6])
                {
                    model.Meshes[11].Draw(); //DSE_outerwing_left
                }
                if (!aircraft.physics.DamagedStructurElements[7])
                {
                    model.Meshes[17].Draw(); //DSE_outerwing_right
                }
                if (!aircraft.physics.DamagedStructurElements[10])
                {
                    model.Meshes[14].Draw(); //DSE_flaps_left
                }
                if (!aircraft.physics.DamagedStructurElements[11])
                {
                    model.Meshes[10].Draw(); //DSE_flaps_right
                }
                if (!aircraft.physics.DamagedStructurElements[12])
                {
                    model.Meshes[13].Draw(); //DSE_middlewing_right
                }
                if (!aircraft.physics.DamagedStructurElements[13])
                {
                    model.Meshes[12].Draw(); //DSE_innerwing_right
                }
        }

        /// <summary>
        /// Intact wings are drawn as two meshes, 47 and 48, both with the body transform.
        /// </summary>
        private void DrawWings(AircraftObject aircraft, Camera camera)
        {
            world = aircraft.mainWorld;
            objectEffect.Parameters["Model"].SetValue(world);
            objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
            objectEffect.CurrentTechnique.Passes[0].Apply();
            model.Meshes[47].Draw();
            model.Meshes[48].Draw();
        }

        /// <summary>
        /// Draws each control surface, the main gear legs, the wheel cases, the wheel at mesh 35
        /// with its cases, and the rudder. An intact part turns about its own hinge by the current
        /// control input. A broken one is drawn at its physics pose only when showDamagedParts is
        /// set, and otherwise not at all. Every part overwrites world and the Model parameters,
        /// which Draw restores afterwards.
        /// </summary>
        private void DrawMovingParts(AircraftObject aircraft, Camera camera)
        {
            // wheel impressions shrink as the gear retracts
            effectiveRightWheelImpression = aircraft.rightWheelImpression*(aircraft.gearUpMax - aircraft.gearUp) / aircraft.gearUpMax;
            // Both compressions use impression * (gearUpMax - gearUp) / gearUpMax. Example:
            // impression 0.2, gearUpMax 90 and gearUp 45 give 0.2 * 45 / 90 = 0.1. gearUp 0 keeps
            // the full value, and gearUp equal to gearUpMax gives 0.
            effectiveLeftWheelImpression = aircraft.leftWheelImpression*(aircraft.gearUpMax - aircraft.gearUp) / aircraft.gearUpMax;



            // Ailerons

            if (aircraft.physics.DamagedStructurElements[9])
            {
                // A broken right aileron, element 9, is drawn at its physics pose only when
                // showDamagedParts is set.
                if (aircraft.showDamagedParts)
                {
                    aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[9], aircraft.physics.DSEOrientations_wd[9]) / 10;
                    world = Matrix.CreateTranslation(aircraft.tempCOG) *
                           Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[9]) *
                           Matrix.CreateTranslation(-aircraft.tempCOG) *
                           Matrix.CreateScale(aircraft.scale) *
                           Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[9] / 10) - aircraft.tempCOG);
                    objectEffect.Parameters["Model"].SetValue(world);
                    objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                    objectEffect.CurrentTechnique.Passes[0].Apply();
                    model.Meshes[29].Draw();   // Hide Aileron Right when DAMAGED, only show if not showDamagedParts;
                }
            }
            else
            {
                // The first translation puts the hinge at the origin, the part turns by -aileron
                // degrees about aileronRightAngle, and the second translation puts it back before
                // the body transform. The pivot is therefore (4.413, -0.419, -3.233), the negation
                // of the first translation.
                world = Matrix.CreateTranslation(new Vector3(-4.413f, 0.419f, 3.233f)) *
                        Matrix.CreateFromAxisAngle(aileronRightAngle, MathHelper.ToRadians(-aircraft.aileron)) *
                        Matrix.CreateTranslation(new Vector3(4.413f, -0.419f, -3.233f)) *
                         aircraft.mainWorld;
                objectEffect.Parameters["Model"].SetValue(world);
                objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                objectEffect.CurrentTechnique.Passes[0].Apply();
                model.Meshes[29].Draw();   // Hide Aileron Right when DAMAGED, only show if not showDamagedParts;
            }

            if (aircraft.physics.DamagedStructurElements[15])
            {
                if (aircraft.showDamagedParts)
                {
                    aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[15], aircraft.physics.DSEOrientations_wd[15]) / 10;
                    world = Matrix.CreateTranslation(aircraft.tempCOG) *
                           Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[15]) *
                           Matrix.CreateTranslation(-aircraft.tempCOG) *
                           Matrix.CreateScale(aircraft.scale) *
                           Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[15] / 10) - aircraft.tempCOG);
                    objectEffect.Parameters["Model"].SetValue(world);
                    objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                    objectEffect.CurrentTechnique.Passes[0].Apply();
                    model.Meshes[36].Draw();   // Hide Aileron Left when DAMAGED, only show if not showDamagedParts;
                }
            }
            else
            {
                // The left aileron turns by the same -aileron angle about its near-mirrored axis,
                // at pivot (4.417, -0.422, 3.234). With one angle and mirrored axes, each aileron
                // moves opposite to the mirror image of the other.
                world = Matrix.CreateTranslation(new Vector3(-4.417f, 0.422f, -3.234f)) *
                        Matrix.CreateFromAxisAngle(aileronLeftAngle, MathHelper.ToRadians(-aircraft.aileron)) *
                       Matrix.CreateTranslation(new Vector3(4.417f, -0.422f, 3.234f)) *
                        aircraft.mainWorld;
                objectEffect.Parameters["Model"].SetValue(world);
                objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                objectEffect.CurrentTechnique.Passes[0].Apply();
                model.Meshes[36].Draw(); // Hide Aileron Left when DAMAGED, only show if not showDamagedParts;
            }

            // Flaps
            if (aircraft.physics.DamagedStructurElements[8])
            {
                if (aircraft.showDamagedParts)
                {
                    aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[8], aircraft.physics.DSEOrientations_wd[8]) / 10;
                    world = Matrix.CreateTranslation(aircraft.tempCOG) *
                           Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[8]) *
                           Matrix.CreateTranslation(-aircraft.tempCOG) *
                           Matrix.CreateScale(aircraft.scale) *
                           Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[8] / 10) - aircraft.tempCOG);
                    objectEffect.Parameters["Model"].SetValue(world);
                    objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                    objectEffect.CurrentTechnique.Passes[0].Apply();
                    model.Meshes[30].Draw(); // Hide Flap Right when DAMAGED, only show if not showDamagedParts;
                }
            }
            else
            {
                // The right flap turns by -flaps about flapsRightAngle, and the left one turns by
                // +flaps about flapsLeftAngle. With the axes mirrored in Z, the opposite signs
                // make the left flap move as the mirror image of the right one. The pivot here is
                // (4.836, -0.667, -0.428).
                world = Matrix.CreateTranslation(new Vector3(-4.836f, 0.667f, 0.428f)) *
                        Matrix.CreateFromAxisAngle(flapsRightAngle, MathHelper.ToRadians(-aircraft.flaps)) *
                        Matrix.CreateTranslation(new Vector3(4.836f, -0.667f, -0.428f)) *
                         aircraft.mainWorld;
                objectEffect.Parameters["Model"].SetValue(world);
                objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                objectEffect.CurrentTechnique.Passes[0].Apply();
                model.Meshes[30].Draw(); // Hide Flap Right when DAMAGED, only show if not showDamagedParts;
            }

            if (aircraft.physics.DamagedStructurElements[14])
            {
                if (aircraft.showDamagedParts)
                {
                    aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[14], aircraft.physics.DSEOrientations_wd[14]) / 10;
                    world = Matrix.CreateTranslation(aircraft.tempCOG) *
                           Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[14]) *
                           Matrix.CreateTranslation(-aircraft.tempCOG) *
                           Matrix.CreateScale(aircraft.scale) *
                           Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[14] / 10) - aircraft.tempCOG);
                    objectEffect.Parameters["Model"].SetValue(world);
                    objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                    objectEffect.CurrentTechnique.Passes[0].Apply();
                    model.Meshes[42].Draw(); // Hide Flap Left when DAMAGED, only show if not showDamagedParts;
                }
            }
            else
            {
                // Left flap pivot is (4.836, -0.667, 0.428), the Z mirror of the right one.
                world = Matrix.CreateTranslation(new Vector3(-4.836f, 0.667f, -0.428f)) *
                        Matrix.CreateFromAxisAngle(flapsLeftAngle, MathHelper.ToRadians(aircraft.flaps)) *
                        Matrix.CreateTranslation(new Vector3(4.836f, -0.667f, 0.428f)) *
                         aircraft.mainWorld;
                objectEffect.Parameters["Model"].SetValue(world);
                objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                objectEffect.CurrentTechnique.Passes[0].Apply();
                model.Meshes[42].Draw(); // Hide Flap Left when DAMAGED, only show if not showDamagedParts;
            }

            // Elevators
            if (aircraft.physics.DamagedStructurElements[23]) // 23
            {
                if (aircraft.showDamagedParts)
                {
                    aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[23], aircraft.physics.DSEOrientations_wd[23]) / 10;
                    world = Matrix.CreateTranslation(aircraft.tempCOG) *
                           Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[23]) *
                           Matrix.CreateTranslation(-aircraft.tempCOG) *
                           Matrix.CreateScale(aircraft.scale) *
                           Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[23] / 10) - aircraft.tempCOG);
                    objectEffect.Parameters["Model"].SetValue(world);
                    objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                    objectEffect.CurrentTechnique.Passes[0].Apply();
                    model.Meshes[28].Draw();
                }
            }
            else
            {
                // Elevator mesh 28 turns by +elevator degrees about elevatorAngle (Z), at pivot
                // (8.642, 0.338, 0).
                world = Matrix.CreateTranslation(new Vector3(-8.642f, -0.338f, 0)) *
                        Matrix.CreateFromAxisAngle(elevatorAngle, MathHelper.ToRadians(aircraft.elevator)) *
                        Matrix.CreateTranslation(new Vector3(8.642f, 0.338f, 0)) *
                         aircraft.mainWorld;
                objectEffect.Parameters["Model"].SetValue(world);
                objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                objectEffect.CurrentTechnique.Passes[0].Apply();
                model.Meshes[28].Draw();
            }
            // Gear + Wheel
            if (aircraft.gear > 0)
            {
                // Main gear legs and their wheels are drawn only while gear is above zero. The
                // wheel cases further down do not check gear.
                if (aircraft.physics.DamagedStructurElements[24])
                {
                    if (aircraft.showDamagedParts)
                    {
                        aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[24], aircraft.physics.DSEOrientations_wd[24]) / 10;
                        world = Matrix.CreateTranslation(aircraft.tempCOG) *
                               Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[24]) *
                               Matrix.CreateTranslation(-aircraft.tempCOG) *
                               Matrix.CreateScale(aircraft.scale) *
                               Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[24] / 10) - aircraft.tempCOG);
                        objectEffect.Parameters["Model"].SetValue(world);
                        objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                        objectEffect.CurrentTechnique.Passes[0].Apply();
                        model.Meshes[24].Draw();
                    }
                }
                else
                {
                    // Left leg: turned gearUp degrees about LeftWheelGearUpAngle at pivot (3.08,
                    // -0.56, 1.77), moved by gearUp/-350 along Z, then pushed along the strut by
                    // effectiveLeftWheelImpression. Example: gearUp 35 shifts Z by -0.1.
                    world = Matrix.CreateTranslation(new Vector3(-3.08f, 0.56f, -1.77f)) *
                            Matrix.CreateFromAxisAngle(LeftWheelGearUpAngle, MathHelper.ToRadians(aircraft.gearUp)) *
                            Matrix.CreateTranslation(new Vector3(3.08f, -0.56f, 1.77f)) *
                            Matrix.CreateTranslation(new Vector3(0, 0, aircraft.gearUp / -350)) *
                            Matrix.CreateTranslation(leftWheelStrutDirection * effectiveLeftWheelImpression) *
                             aircraft.mainWorld;
                    objectEffect.Parameters["Model"].SetValue(world);
                    objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                    objectEffect.CurrentTechnique.Passes[0].Apply();
                    model.Meshes[24].Draw();
                    // Mesh 33 uses the same fold and Z shift but no strut compression, so it stays
                    // put while wheel mesh 24 moves along the strut.
                    world = Matrix.CreateTranslation(new Vector3(-3.08f, 0.56f, -1.77f)) *
                            Matrix.CreateFromAxisAngle(LeftWheelGearUpAngle, MathHelper.ToRadians(aircraft.gearUp)) *
                            Matrix.CreateTranslation(new Vector3(3.08f, -0.56f, 1.77f)) *
                            Matrix.CreateTranslation(new Vector3(0, 0, aircraft.gearUp / -350)) *
                             aircraft.mainWorld;
                    objectEffect.Parameters["Model"].SetValue(world);
                    objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                    objectEffect.CurrentTechnique.Passes[0].Apply();
                    model.Meshes[33].Draw(); //DSE_leftwheelconnector
                }
            }
            // The left case meshes need elements 1, 10 and 24 intact. The right side below checks
            // elements 1, 4 and 25.
            if (!aircraft.physics.DamagedStructurElements[1] && 
                !aircraft.physics.DamagedStructurElements[10] && 
                !aircraft.physics.DamagedStructurElements[24])
            {
                // The angle is 1.1 * (gearUp - gearUpMax): 0 with the gear fully up, and -1.1 *
                // gearUpMax with it fully down. Example: gearUpMax 90 and gearUp 0 give -99
                // degrees.
                world = Matrix.CreateTranslation(new Vector3(-3.07f, 0.64f, -1.83f)) *
                        Matrix.CreateFromAxisAngle(LeftWheelGearUpAngle, MathHelper.ToRadians(aircraft.gearUp * 1.1f - aircraft.gearUpMax * 1.1f)) *
                        Matrix.CreateTranslation(new Vector3(3.07f, -0.64f, 1.83f)) *
                         aircraft.mainWorld;
                objectEffect.Parameters["Model"].SetValue(world);
                objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                objectEffect.CurrentTechnique.Passes[0].Apply();
                model.Meshes[23].Draw(); //DSE_leftwheelposcase

                // Mesh 22 turns about X by 0.9 * (gearUpMax - gearUpCase), driven by gearUpCase
                // rather than gearUp. Example: with gearUpMax 90, gearUpCase 90 gives 0 degrees
                // and gearUpCase 0 gives 81.
                world = Matrix.CreateTranslation(new Vector3(-3.265f, 0.816f, -0.012f)) *
                        Matrix.CreateFromAxisAngle(Vector3.UnitX, MathHelper.ToRadians(aircraft.gearUpCase * -0.9f + aircraft.gearUpMax * 0.9f)) *
                        Matrix.CreateTranslation(new Vector3(3.265f, -0.816f, 0.012f)) *
                         aircraft.mainWorld;
                objectEffect.Parameters["Model"].SetValue(world);
                objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                objectEffect.CurrentTechnique.Passes[0].Apply();
                model.Meshes[22].Draw();//DSE_leftwheelcase
            }

            if (aircraft.gear > 0)
            {
                if (aircraft.physics.DamagedStructurElements[25])
                {
                    if (aircraft.showDamagedParts)
                    {
                        aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[25], aircraft.physics.DSEOrientations_wd[25]) / 10;
                        world = Matrix.CreateTranslation(aircraft.tempCOG) *
                               Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[25]) *
                               Matrix.CreateTranslation(-aircraft.tempCOG) *
                               Matrix.CreateScale(aircraft.scale) *
                               Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[25] / 10) - aircraft.tempCOG);
                        objectEffect.Parameters["Model"].SetValue(world);
                        objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                        objectEffect.CurrentTechnique.Passes[0].Apply();
                        model.Meshes[25].Draw();
                    }
                }
                else
                {
                    // The right leg mirrors the left: it turns by -gearUp about
                    // RightWheelGearUpAngle at pivot (3.08, -0.56, -1.77), shifts by +gearUp/350
                    // along Z, then moves along its strut by effectiveRightWheelImpression.
                    world = Matrix.CreateTranslation(new Vector3(-3.08f, 0.56f, 1.77f)) *
                            Matrix.CreateFromAxisAngle(RightWheelGearUpAngle, MathHelper.ToRadians(-aircraft.gearUp)) *
                            Matrix.CreateTranslation(new Vector3(3.08f, -0.56f, -1.77f)) *
                            Matrix.CreateTranslation(new Vector3(0, 0, aircraft.gearUp / 350)) *
                            Matrix.CreateTranslation(rightWheelStrutDirection * effectiveRightWheelImpression) *
                             aircraft.mainWorld;
                    objectEffect.Parameters["Model"].SetValue(world);
                    objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                    objectEffect.CurrentTechnique.Passes[0].Apply();
                    model.Meshes[25].Draw();
                    // Connector mesh 27 gets the fold without the strut compression, as on the
                    // left.
                    world = Matrix.CreateTranslation(new Vector3(-3.08f, 0.56f, 1.77f)) *
                            Matrix.CreateFromAxisAngle(RightWheelGearUpAngle, MathHelper.ToRadians(-aircraft.gearUp)) *
                            Matrix.CreateTranslation(new Vector3(3.08f, -0.56f, -1.77f)) *
                            Matrix.CreateTranslation(new Vector3(0, 0, aircraft.gearUp / 350)) *
                             aircraft.mainWorld;
                    objectEffect.Parameters["Model"].SetValue(world);
                    objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                    objectEffect.CurrentTechnique.Passes[0].Apply();
                    model.Meshes[27].Draw(); //DSE_rightwheelconnector
                }
            }
            if (!aircraft.physics.DamagedStructurElements[1] &&
                !aircraft.physics.DamagedStructurElements[4] &&
                !aircraft.physics.DamagedStructurElements[25])
            {
                // The angle is 1.1 * (gearUpMax - gearUp), the negative of the left case angle, at
                // the Z-mirrored pivot.
                world = Matrix.CreateTranslation(new Vector3(-3.07f, 0.64f, 1.83f)) *
                        Matrix.CreateFromAxisAngle(RightWheelGearUpAngle, MathHelper.ToRadians(aircraft.gearUp * -1.1f + aircraft.gearUpMax * 1.1f)) *
                        Matrix.CreateTranslation(new Vector3(3.07f, -0.64f, -1.83f)) *
                         aircraft.mainWorld;
                objectEffect.Parameters["Model"].SetValue(world);
                objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                objectEffect.CurrentTechnique.Passes[0].Apply();
                model.Meshes[20].Draw(); //DSE_rightwheelposcase

                // Mesh 21 turns by 0.9 * (gearUpCase - gearUpMax), the opposite of mesh 22 on the
                // left.
                world = Matrix.CreateTranslation(new Vector3(-3.265f, 0.816f, 0.012f)) *
                        Matrix.CreateFromAxisAngle(Vector3.UnitX, MathHelper.ToRadians(aircraft.gearUpCase * 0.9f - aircraft.gearUpMax * 0.9f)) *
                        Matrix.CreateTranslation(new Vector3(3.265f, -0.816f, -0.012f)) *
                         aircraft.mainWorld;
                objectEffect.Parameters["Model"].SetValue(world);
                objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                objectEffect.CurrentTechnique.Passes[0].Apply();
                model.Meshes[21].Draw(); //DSE_rightwheelcase
            }
            if (aircraft.gear > 0)
            {
                // Element 26 covers wheel mesh 35. When intact, the wheel's pose depends on
                // whether gearUp is exactly zero.
                if (aircraft.physics.DamagedStructurElements[26])//26
                {
                    if (aircraft.showDamagedParts)
                    {
                        aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[26], aircraft.physics.DSEOrientations_wd[26]) / 10;
                        world = Matrix.CreateTranslation(aircraft.tempCOG) *
                               Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[26]) *
                               Matrix.CreateTranslation(-aircraft.tempCOG) *
                               Matrix.CreateScale(aircraft.scale) *
                               Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[26] / 10) - aircraft.tempCOG);
                        objectEffect.Parameters["Model"].SetValue(world);
                        objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                        objectEffect.CurrentTechnique.Passes[0].Apply();
                        model.Meshes[35].Draw();
                    }
                }
                else
                {
                    // With gearUp at 0, the wheel steers about Y by frontWheelRotation at pivot
                    // (7.499, -0.297, 0) and rises by frontWheelImpression along Y.
                    if (aircraft.gearUp == 0)
                    {
                        world = Matrix.CreateTranslation(new Vector3(-7.499f, 0.297f, 0)) *
                                 Matrix.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(aircraft.frontWheelRotation)) *
                                Matrix.CreateTranslation(new Vector3(7.499f, -0.297f, 0)) *
                                Matrix.CreateTranslation(new Vector3(0, aircraft.frontWheelImpression, 0)) *
                                 aircraft.mainWorld;
                    }
                    else
                    {
                        // Any nonzero gearUp turns the wheel gearUp * 0.7 degrees about Z and
                        // slides it -gearUp/150 along X. Example: gearUp 30 gives 21 degrees and
                        // -0.2. This pivot, (7.499, -0.012, -0.297), differs from the steering
                        // pivot.
                        world = Matrix.CreateTranslation(new Vector3(-7.499f, 0.012f, 0.297f)) *
                               Matrix.CreateFromAxisAngle(Vector3.UnitZ, MathHelper.ToRadians(aircraft.gearUp * 0.7f)) *
                               Matrix.CreateTranslation(new Vector3(-aircraft.gearUp / 150, 0, 0)) *
                               Matrix.CreateTranslation(new Vector3(7.499f, -0.012f,  -0.297f)) *
                                 aircraft.mainWorld;
                    }
                    objectEffect.Parameters["Model"].SetValue(world);
                    objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                    objectEffect.CurrentTechnique.Passes[0].Apply();
                    model.Meshes[35].Draw();
                }
            }

            // Meshes 19 and 18 need elements 3 and 26 intact. They turn about the mirrored
            // back-case axes by 1.1 * (gearUpCase - gearUpMax) and its negative, so both sit at 0
            // degrees when gearUpCase equals gearUpMax.
            if (!aircraft.physics.DamagedStructurElements[3] &&
                !aircraft.physics.DamagedStructurElements[26])
            {
                world = Matrix.CreateTranslation(new Vector3(-7.32f, 0.454f, -0.127f)) *
                        Matrix.CreateFromAxisAngle(leftBackCaseAngle, MathHelper.ToRadians(aircraft.gearUpCase * 1.1f - aircraft.gearUpMax * 1.1f)) *
                        Matrix.CreateTranslation(new Vector3(7.32f, -0.454f, 0.127f)) *
                         aircraft.mainWorld;
                objectEffect.Parameters["Model"].SetValue(world);
                objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                objectEffect.CurrentTechnique.Passes[0].Apply();
                model.Meshes[19].Draw(); //DSE_tailwheelleftcase
                world = Matrix.CreateTranslation(new Vector3(-7.32f, 0.454f, 0.127f)) *
                        Matrix.CreateFromAxisAngle(rightBackCaseAngle, MathHelper.ToRadians(aircraft.gearUpCase * -1.1f + aircraft.gearUpMax * 1.1f)) *
                        Matrix.CreateTranslation(new Vector3(7.32f, -0.454f, -0.127f)) * 
                        aircraft.mainWorld;
                objectEffect.Parameters["Model"].SetValue(world);
                objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                objectEffect.CurrentTechnique.Passes[0].Apply();
                model.Meshes[18].Draw(); // DSE_Tailwheelrightcase
            }

            // Rudder
            if (aircraft.physics.DamagedStructurElements[18])
            {
                // A broken rudder, element 18, is drawn at its physics pose only when
                // showDamagedParts is set.
                if (aircraft.showDamagedParts)
                {
                    aircraft.tempCOG = Vector3.Transform(aircraft.physics.DSECentersOfGravity_pe[18], aircraft.physics.DSEOrientations_wd[18]) / 10;
                    world = Matrix.CreateTranslation(aircraft.tempCOG) *
                           Matrix.CreateFromQuaternion(aircraft.physics.DSEOrientations_wd[18]) *
                           Matrix.CreateTranslation(-aircraft.tempCOG) *
                           Matrix.CreateScale(aircraft.scale) *
                           Matrix.CreateTranslation((aircraft.physics.DSEPositions_wd[18] / 10) - aircraft.tempCOG);
                    objectEffect.Parameters["Model"].SetValue(world);
                    objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                    objectEffect.CurrentTechnique.Passes[0].Apply();
                    model.Meshes[32].Draw();
                }
            }
            else
            {
                // Rudder mesh 32 turns by rudder degrees about rudderAngle (Y), at pivot (9.143,
                // 1.676, 0). When intact it is the last part drawn here, so its matrix is the one
                // Draw replaces afterwards.
                world = Matrix.CreateTranslation(new Vector3(-9.143f, -1.676f, 0)) *
                        Matrix.CreateFromAxisAngle(rudderAngle, MathHelper.ToRadians(aircraft.rudder)) *
                        Matrix.CreateTranslation(new Vector3(9.143f, 1.676f, 0)) *
                         aircraft.mainWorld;
                objectEffect.Parameters["Model"].SetValue(world);
                objectEffect.Parameters["ModelViewProj"].SetValue(world * camera.cameraViewMatrix * camera.cameraProjectionMatrix);
                objectEffect.CurrentTechnique.Passes[0].Apply();
                model.Meshes[32].Draw();
            }
        }

        /// <summary>
        /// remap the Texture to an 3D-Model
        /// </summary>
        /// <param name="model"></param>
        /// <param name="effect"></param>
        public void RemapModel(Model model, Effect effect)
        {

            //Browse through all meshes
            for (int i = 0; i < model.Meshes.Count; i++)
            {
                // Every part of every mesh gets the same effect instance, so the model's own
                // loaded effects are no longer used and one set of parameters drives all meshes.
                // Calling this again with another effect replaces them all. The model parameter
                // hides the field of the same name inside this method.
                ModelMesh mesh = model.Meshes[i];
                //Browse through all parts of a mesh;
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    //assign the effet to the part
                    part.Effect = effect;
                }
            }
        }

    }
}
