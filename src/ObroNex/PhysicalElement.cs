/*
 * Simulates one rigid box-shaped body, sized and weighted from a byte record, that feels
 * flat-plate air drag, gravity, one-shot external pushes and ground contact with friction. Init
 * reads the record, computes the box inertia and adds eight corner contact points; CalculateCoG
 * then sets gravity and each contact point's offset from the center of gravity. SimulationStep
 * consumes Force_pe and Moment_pe, so they must be computed first, for example by
 * GetForcesMoments2; it then adds gravity, tests the contact points against the terrain, adds
 * friction, integrates translation in the world frame and rotation in the element frame, clamps
 * the body onto the ground and writes position, orientation, CoG and velocity into shared arrays
 * at this element's index. Element-frame and world-frame copies of velocity, position and
 * orientation are kept in step by FinalizeMotion and CalculateRotation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using FlightAdventure2;
using Microsoft.Xna.Framework.Graphics;


namespace ObroNex
{

    public class PhysicalElement
    {
        /// <summary>
        /// Ordered so that a larger value means less damage, from None at 4 down to Fatal at 0; new
        /// elements start at None.
        /// </summary>
        [FlagsAttribute]
        public enum EDamageCoefficient
        {
            None = 4,
            Light = 3,
            Moderate = 2,
            Severe = 1,
            Fatal = 0
        }

        public ADElementData ADElementData;
        /// <summary>
        /// Key into the index map passed to SimulationStep; it picks which slot of the shared
        /// output arrays this element writes.
        /// </summary>
        public Aircraft1.EStructureElements eStructureElement;

        // dynamics calculation control parameters
        public bool bExclude = false;
        public PhysicalElement.EDamageCoefficient DamageCoefficient = PhysicalElement.EDamageCoefficient.None;
        // contact poins describe the mass only vectors with vertices that are describing the element in terms of it center of gravity
        public ContactPoints ContactPoints = new ContactPoints();

        // design coordinastes provided by clec builder
        public Vector3 CGCoordinates_pe = Vector3.Zero;
        // dynamics parmeters , in physical element COS
        public Vector3 CoG_pe = Vector3.Zero;
        /// <summary>
        /// Box inertia with only the diagonal set by CalculateInertia; InverseInertia is its
        /// inverse and turns moments into angular acceleration in CalculateRotation.
        /// </summary>
        public Matrix Inertia = Matrix.Identity;
        public Matrix InverseInertia = Matrix.Identity;
        public Vector3 CGAerodynamicCenter_pe = Vector3.Zero;
        /// <summary>
        /// Copied from the element data by CalculateInertia and used as the divisor in
        /// CalculateTranslation, so it must be nonzero before SimulationStep runs.
        /// </summary>
        public float Mass = 0.0f;

        /// <summary>
        /// Element-frame totals rebuilt by GetForcesMoments2 and read by SimulationStep, which also
        /// adds the friction moment to Moment_pe in place.
        /// </summary>
        public Vector3 Force_pe = Vector3.Zero;
        public Vector3 Moment_pe = Vector3.Zero;
        /// <summary>
        /// SimulationStep rebuilds Force_wd from Force_pe plus gravity and friction, and
        /// CalculateTranslation integrates it.
        /// </summary>
        public Vector3 Force_wd = Vector3.Zero; // for result only
        public Vector3 Moment_wd = Vector3.Zero; // for result only

        /// <summary>
        /// Added once by GetForcesMoments2 and cleared there, so a value set here acts for a single
        /// force computation only; this force adds no moment, which comes only through
        /// ExternalMoment_pe.
        /// </summary>
        public Vector3 ExternalForce_pe = Vector3.Zero; // for cheating purposes (repulsion)
        public Vector3 ExternalMoment_pe = Vector3.Zero; // for weapon purposes


        // contact (Physical interaction with the terrain)
        public Vector3 ContactForce_pe = Vector3.Zero;
        public Vector3 ContactMoment_pe = Vector3.Zero;
        public Vector3 ContactForce_wd = Vector3.Zero;  // for result only
        public Vector3 ContactMoment_wd = Vector3.Zero; // for result only

        // tolerable velocity in terms of friction
        public float CriticalCPSurfaceVelocityMagnitude = 60f; // m/s
        /// <summary>
        /// Limits read by CalculateFrictionForce: a contact point moving faster than these along
        /// the ground normal, or in total, sets ContactPoints.FatalDamage.
        /// </summary>
        public float CriticalCPNormalVelocityMagnitude = 2f; // m/s

        // Friction 
        public Vector3 FrictionForce_pe = Vector3.Zero;
        public Vector3 FrictionMoment_pe = Vector3.Zero;
        public Vector3 FrictionForce_wd = Vector3.Zero;  // for result only
        public Vector3 FrictionMoment_wd = Vector3.Zero; // for result only
        public Vector3 ContactAngularVelocity_pe = Vector3.Zero;
        /// <summary>
        /// Only Y is set, to -g times the element mass, in CalculateCoG.
        /// </summary>
        public Vector3 GravityForce_wd = Vector3.Zero;


        /// <summary>
        /// The two orientations are conjugates of each other and are both renewed by
        /// CalculateRotation; pe2wd rotates element-frame vectors into the world and wd2pe rotates
        /// them back.
        /// </summary>
        public Quaternion qOrientation_pe2wd = Quaternion.Identity;
        public Quaternion qOrientation_wd2pe = Quaternion.Identity;

        public Vector3 Position_pe = Vector3.Zero;
        public Vector3 Position_wd = Vector3.Zero;
        public Vector3 Velocity_pe = Vector3.Zero;
        public Vector3 AngularVelocity_pe = Vector3.Zero;
        public Vector3 Velocity_wd = Vector3.Zero;
        public Vector3 AngularVelocity_wd = Vector3.Zero;

        // Damping parameters
        public bool ZeroDamping = true;
        /// <summary>
        /// Base values added to the speed-dependent terms in CalculateDampFactor.
        /// </summary>
        public float RollDampingBaseValue = 0;
        public float PitchDampingBaseValue = 0;
        public float YawDampingBaseValue = 0;
        public float RollDampingValue = 0;
        public float PitchDampingValue = 0;
        public float YawDampingValue = 0;

        public Vector3 SlipStreamVelocity_pe = Vector3.Zero;
        /// <summary>
        /// Takes out from dynamics calculations.
        /// Orientation and coordinates may be delayed for more smooting.
        /// Used for cavitation.
        /// </summary>
        public bool DecoupleSmoothingCorrection = false;
        /// <summary>
        /// Offset added only to the published position; Position_wd itself never includes it.
        /// </summary>
        protected Vector3 LastSmoothingCorrection = Vector3.Zero;  // Correction between round based postion and actual pos.

        /// <summary>
        /// Seeds a contact point at the center of gravity; CalculateCoG later overwrites its design
        /// coordinates with CoG_pe, so its offset becomes zero.
        /// </summary>
        public PhysicalElement()
        {
            this.ContactPoints.Add(ContactPoint.CPLocation.CPCoG, new ContactPoint(new Vector3(99, 99, 99), ContactPoint.CPLocation.CPCoG));
        }

        /// <summary>
        /// Does nothing in the base class; GetForcesMoments2 reads the element's own Velocity_pe
        /// instead of parameters.
        /// </summary>
        public virtual void GetForcesMoments(Vector3 Velocity_pe, Vector3 AngularVelocity_pe, float RHO_dyn)
        {
        }

        /// <summary>
        /// Flat-plate drag per local axis: each component is 0.5 * RHO_dyn * area of the face
        /// across that axis * Cd_Plate * speed squared, signed against the motion. Example:
        /// dimensions Y 1 and Z 2 give Sy 2, so at Velocity_pe.X 10 the X force is -(0.5 * RHO_dyn
        /// * 2 * Cd_Plate * 100).
        /// </summary>
        public virtual void GetForcesMoments2(float RHO_dyn)
        {
            Force_pe = Vector3.Zero;
            Moment_pe = Vector3.Zero;

            // Sx is the X-Y face, met by flow along Z; Sy is the Y-Z face, met by flow along X; Sz
            // is the X-Z face, met by flow along Y.
            float Sx = this.ADElementData.DimensionX * this.ADElementData.DimensionY;
            float Sy = this.ADElementData.DimensionY * this.ADElementData.DimensionZ;
            float Sz = this.ADElementData.DimensionX * this.ADElementData.DimensionZ;

            float qS_x_Cd = 0.5f * RHO_dyn * Sy * PhysicsHelper.Cd_Plate * this.Velocity_pe.X * this.Velocity_pe.X;
            float qS_y_Cd = 0.5f * RHO_dyn * Sz * PhysicsHelper.Cd_Plate * this.Velocity_pe.Y * this.Velocity_pe.Y;
            float qS_z_Cd = 0.5f * RHO_dyn * Sx * PhysicsHelper.Cd_Plate * this.Velocity_pe.Z * this.Velocity_pe.Z;

            // The negated velocity only supplies signs: a negative component means the element
            // moves along the positive axis, so that force component becomes negative and opposes
            // the motion.
            Vector3 Velocity_pe = -this.Velocity_pe;
            if (Velocity_pe.LengthSquared() != 0)
            {
                Velocity_pe.Normalize();
            }

            this.Force_pe.X = Velocity_pe.X < 0.0f ? -qS_x_Cd : qS_x_Cd; 
            this.Force_pe.Y = Velocity_pe.Y < 0.0f ? -qS_y_Cd : qS_y_Cd; 
            this.Force_pe.Z = Velocity_pe.Z < 0.0f ? -qS_z_Cd : qS_z_Cd; 

            // CGCoordinates_pe is zero after the base CalculateCoG, so this drag moment is zero
            // unless a subclass sets that offset.
            Moment_pe = Vector3.Cross(this.CGCoordinates_pe, this.Force_pe);

            this.Force_pe += this.ExternalForce_pe;
            this.Moment_pe += this.ExternalMoment_pe;

            // Clearing makes external forces and moments one-shot.
            this.ExternalForce_pe = Vector3.Zero;
            this.ExternalMoment_pe = Vector3.Zero;

        }

        /// <summary>
        /// The base version ignores both parameters and takes the element's design position in
        /// aircraft coordinates as its CoG. It must run after Init so that the corner contact
        /// points exist and receive offsets.
        /// </summary>
        public virtual void CalculateCoG(float ExternalMass, Vector3 ExternalMoment_ac)
        {
            this.CoG_pe = this.ADElementData.vDesignCoordinates_ac;
            this.CGCoordinates_pe = Vector3.Zero;

            this.GravityForce_wd.Y = -PhysicsHelper.g * this.ADElementData.fMass;

            this.ContactPoints[ContactPoint.CPLocation.CPCoG].DCCordinates_pe = CoG_pe;
            foreach (KeyValuePair<ContactPoint.CPLocation, ContactPoint> kp in this.ContactPoints)
            {
                // Offsets from the CoG, which CheckGroundContact rotates into the world and
                // CalculateFrictionForce uses as lever arms.
                kp.Value.CGCoordinates_pe = kp.Value.DCCordinates_pe - this.CoG_pe;
            }
            
        }

        /// <summary>
        /// Order matters here: friction reads Force_pe, so gravity is added to it first;
        /// FinalizeMotion must follow integration to clamp the result; the penetration correction
        /// then follows FinalizeMotion.
        /// </summary>
        public virtual void SimulationStep(float TimeStep, Terrain Terrain, ref Vector3[] DSEPositions_wd, ref Quaternion[] DSEOrientations_wd, ref Vector3[] DSEVelocities, ref Vector3[] DSECentersOfGravity_pe, ref Dictionary<Aircraft1.EStructureElements, int> MapeSE2Index, Vector3 SmoothingCorrection)
        {
            // Transform Force_pe into force in forced damping direction
            Force_wd = Vector3.Transform(Force_pe, this.qOrientation_pe2wd);
            Force_wd += GravityForce_wd;
            // Gravity is also added to Force_pe in the element frame so that
            // CalculateFrictionForce, which projects Force_pe onto the ground normal, sees the
            // weight as normal load.
            this.Force_pe += Vector3.Transform(GravityForce_wd, this.qOrientation_wd2pe);

            // Check for ground contact
            float HeightAboveGround;
            Vector3 Normal_wd;
            // Returns true when any contact point is at or below the terrain; HeightAboveGround
            // comes back as the deepest offset, which is zero or negative.
            ContactPoints.GroundContact = CheckGroundContact(ref Terrain, out HeightAboveGround, out Normal_wd);

            if (ContactPoints.GroundContact)
            {
                // get the friction
                this.ContactPoints.ResNormal_wd = Normal_wd;
                CalculateFrictionForce(this.ContactPoints.ResNormal_wd);
                Force_wd += FrictionForce_wd;
                Moment_pe += FrictionMoment_pe;

            }

            // Calculate movement
            CalculateTranslation(TimeStep);
            CalculateRotation(TimeStep);

            // correct ground contact (do not fall)
            FinalizeMotion(ContactPoints.GroundContact, HeightAboveGround, Normal_wd);

            // correct ground penetration
            if (ContactPoints.GroundContact)
            {
                // PosCorrect_wd is the deepest penetration, zero or negative, times the ground
                // normal. FinalizeMotion already lifted Y by that depth, so only the remainder is
                // subtracted, giving one move out along the normal. Position_pe is
                // then recomputed to stay consistent with Position_wd.
                this.Position_wd -= ContactPoints.PosCorrect_wd - new Vector3(0, HeightAboveGround, 0);
                this.Position_pe = Vector3.Transform(this.Position_wd, this.qOrientation_wd2pe);
            }

            // Store results (delay effect, define delay principle, update either or not)
            if (!DecoupleSmoothingCorrection)
            {
                // While decoupled, the correction stored on the last coupled step keeps being
                // applied, which freezes the published offset.
                LastSmoothingCorrection = SmoothingCorrection;
            }
            // The dictionary lookup throws if this element's key is missing from the map; the
            // arrays are written only at that index.
            int index = MapeSE2Index[eStructureElement];
            DSEPositions_wd[index] = Position_wd + LastSmoothingCorrection;
            DSEOrientations_wd[index] = qOrientation_pe2wd;
            DSECentersOfGravity_pe[index] = CoG_pe;
            DSEVelocities[index] = Velocity_wd;
        }

        /// <summary>
        /// The base element is a leaf: adding and removing children do nothing, and
        /// GetPhysicalElement returns this whatever the argument.
        /// </summary>
        public virtual void AddPE(long enumPE, PhysicalElement PE)
        {
        }

        public virtual void RemovePE(int ePE)
        {
        }

        public virtual PhysicalElement GetPhysicalElement(int enumPE)
        {
            return this;
        }

        /// <summary>
        /// Semi-implicit Euler: velocity is updated first, then position uses the new velocity.
        /// Example: Force_wd.Y -100, Mass 10 and TimeStep 0.1 change Velocity_wd.Y by -1, then move
        /// Position_wd by 0.1 times the new velocity.
        /// </summary>
        protected virtual void CalculateTranslation(float TimeStep)
        {
            this.Velocity_wd += Vector3.Multiply(this.Force_wd, TimeStep / this.Mass);
            this.Position_wd += Vector3.Multiply(this.Velocity_wd, TimeStep);

        }

        /// <summary>
        /// Integrates q' = 0.5 * q * w. Because the inertia is diagonal, each moment component is
        /// divided by that axis's inertia before being added to the angular velocity.
        /// </summary>
        protected virtual void CalculateRotation(float TimeStep)
        {
            this.AngularVelocity_pe += Vector3.Transform(this.Moment_pe, this.InverseInertia) * TimeStep;

            // The W of 1 adds 0.5 * TimeStep * q to q, a pure scaling that the Normalize below
            // removes, so only the vector part turns the body.
            Quaternion dqdt = new Quaternion(this.AngularVelocity_pe, 1.0f);

            qOrientation_pe2wd += Quaternion.Multiply(Quaternion.Multiply(qOrientation_pe2wd, dqdt), 0.5f * TimeStep);

            qOrientation_pe2wd = Quaternion.Normalize(qOrientation_pe2wd);
            // wd2pe is rebuilt from the new pe2wd on every step so that the two stay inverse
            // rotations.
            qOrientation_wd2pe = Quaternion.Conjugate(qOrientation_pe2wd);
            qOrientation_wd2pe = Quaternion.Normalize(qOrientation_wd2pe);
        }

        /// <summary>
        /// Speed-dependent damping from the local X speed clamped to 0..200: dampFactor = 1 - (1 -
        /// v/200)^2. Example: v 100 gives 0.75, so yaw becomes base + 150000 and pitch base +
        /// 112500; v of 200 or more gives 1. Roll is fixed at 5000.
        /// </summary>
        protected void CalculateDampFactor()
        {
            if (!ZeroDamping)
            {
                float tempVelocity = Math.Abs(Velocity_pe.X);
                if (tempVelocity > 200f)
                {
                    tempVelocity = 200f;
                }

                // This will never be below zero or above one
                double dampFactor = 1d - Math.Pow((1f - tempVelocity / 200), 2);

                RollDampingValue = 5000f;
                // The cast truncates the scaled term to a whole number before the base value is
                // added.
                YawDampingValue = YawDampingBaseValue + (int)(200000f * dampFactor);
                PitchDampingValue = PitchDampingBaseValue + (int)(150000f * dampFactor);
            }
            else
            {
                // With damping off, roll and yaw go to zero and PitchDampingValue keeps its last
                // value.
                RollDampingValue = 0;
                YawDampingValue = 0;
            }
        }

        /// <summary>
        /// Resets the aggregate contact state, then in two passes finds the contact points at or
        /// below the terrain and keeps only those near the deepest one.
        /// </summary>
        public virtual bool CheckGroundContact(ref Terrain Terrain, out float HeightAboveGround, out Vector3 Normal_wd)
        {
            Vector3 tmpDisance = Vector3.Zero;
            bool groundContact = false;
            ContactPoints.MinHightAboveGround = 0;
            ContactPoints.GroundContact = false;
            ContactPoints.TotalLength = 0;
            ContactPoints.PosCorrect_wd = Vector3.Zero;
            ContactPoints.VelCorrect_wd = Vector3.Zero;

            float Offset_y = 0;
            ContactPoints.NumberOfContacts = 0;
            ContactPoints.CPLocations = 0;

            Vector3 vuf = Vector3.Zero;
            Vector3 vub = Vector3.Zero;

            foreach (KeyValuePair<ContactPoint.CPLocation, ContactPoint> kp in this.ContactPoints)
            {
                tmpDisance = Position_wd + Vector3.Transform(kp.Value.CGCoordinates_pe, this.qOrientation_pe2wd);

                // The terrain is sampled at world X and Z divided by 10, and its height is scaled
                // back by 10; an offset of zero or less means the point is at or under the ground.
                Offset_y = tmpDisance.Y - Terrain.GetHeight(tmpDisance.X / 10, tmpDisance.Z / 10) * 10;

                if (Offset_y <= 0)
                {
                    kp.Value.GroundContact = true;
                    kp.Value.HeightAboveGround = Offset_y;
                    kp.Value.Normal_wd = Terrain.GetNormal(tmpDisance.X / 10, tmpDisance.Z / 10);
                    groundContact = true;

                    // MinHightAboveGround starts at 0 and only decreases, so it ends as the
                    // deepest penetration.
                    if (Offset_y < ContactPoints.MinHightAboveGround)
                    {
                        ContactPoints.MinHightAboveGround = Offset_y;
                    }
                }
                else
                {
                    kp.Value.GroundContact = false;
                }
            }

            this.ContactPoints.GroundContact = groundContact;

            foreach (KeyValuePair<ContactPoint.CPLocation, ContactPoint> kp in this.ContactPoints)
            {
                if (kp.Value.GroundContact)
                {
                    // Points more than 0.05 above the deepest are dropped. Example: offsets -0.3,
                    // -0.02 and -0.28 keep -0.3 and -0.28 and drop -0.02, since -0.02 - (-0.3) =
                    // 0.28 > 0.05.
                    if (kp.Value.HeightAboveGround - this.ContactPoints.MinHightAboveGround > 0.05f)
                    {
                        kp.Value.GroundContact = false;
                    }
                    else
                    {
                        kp.Value.CGCoordinates_wd = Vector3.Transform(kp.Value.CGCoordinates_pe, this.qOrientation_pe2wd);

                        ContactPoints.ResNormal_wd += kp.Value.Normal_wd;
                        // Sum of the lever-arm lengths of the kept points, used by
                        // CalculateFrictionForce to share out the normal force.
                        ContactPoints.TotalLength += kp.Value.CGCoordinates_pe.Length();
                        ContactPoints.NumberOfContacts++;
                        ContactPoints.CPLocations |= (uint)kp.Value.CPLoc;

                        // The offsets of the first two kept points feed the two-contact case
                        // below.
                        if (ContactPoints.NumberOfContacts == 1)
                        {
                            vuf = kp.Value.CGCoordinates_pe;
                        }
                        else if (ContactPoints.NumberOfContacts == 2)
                        {
                            vub = kp.Value.CGCoordinates_pe;
                        }
                    }
                }
            }

            if (ContactPoints.GroundContact)
            {
                // normalize the normal vector
                if (ContactPoints.ResNormal_wd.LengthSquared() != 0)
                {
                    ContactPoints.ResNormal_wd.Normalize();
                }

                // velocity correction vector
                ContactPoints.VelCorrect_wd = Vector3.Dot(ContactPoints.ResNormal_wd, this.Velocity_wd) * ContactPoints.ResNormal_wd;

                // position correction vector
                ContactPoints.PosCorrect_wd = ContactPoints.MinHightAboveGround * ContactPoints.ResNormal_wd;

                // stabilize the plane when contact
                switch (ContactPoints.NumberOfContacts)
                {
                    // One contact: TVector_pe is that point's offset scaled by TweakFactor. Two
                    // contacts: vuf + d * dot(-vuf, d), where d is the unit direction from the
                    // first point to the second, is the point on the line through them nearest the
                    // CoG, also scaled.
                    case 1:
                        ContactPoints.TVector_pe = vuf * ContactPoints.TweakFactor;
                        break;
                    case 2:
                        ContactPoints.TVector_pe = (vuf + Vector3.Normalize(vub - vuf) * Vector3.Dot(-vuf, Vector3.Normalize(vub - vuf))) * ContactPoints.TweakFactor;
                        // TweakFactor shrinks by 2% on each step while two or more points stay in
                        // contact, to 0.98^10 ≈ 0.82 after ten steps, and is reset to 1 once
                        // contact ends.
                        ContactPoints.TweakFactor *= 0.98f;
                        break;
                    default :
                        ContactPoints.TweakFactor *= 0.98f;
                        break;
                }
            }
            else
            {
                ContactPoints.TweakFactor = 1;
            }

            // Both outputs come from the aggregate state; with no contact HeightAboveGround is 0.
            HeightAboveGround = this.ContactPoints.MinHightAboveGround;
            Normal_wd = this.ContactPoints.ResNormal_wd;
            return groundContact;
        }

        /// <summary>
        /// Splits the normal component of the total element force over the kept contact points in
        /// proportion to their lever-arm length, then applies Coulomb-style friction opposite each
        /// point's sliding velocity.
        /// </summary>
        public virtual void CalculateFrictionForce(Vector3 Normal_wd)
        {


            Vector3 Force = Vector3.Transform(Force_pe, this.qOrientation_pe2wd);
            Vector3 tmp2 = Vector3.Dot(Normal_wd, Force) * Normal_wd;


            if (this.ContactPoints.TotalLength != 0)
            {
                // After this division, multiplying by each point's lever length makes the shares
                // add up to the whole normal force. Example: lengths 1 and 3 with a normal force
                // of 400 give 100 and 300.
                tmp2 /= ContactPoints.TotalLength;
            }

            float magN = 0f;

            FrictionForce_pe = Vector3.Zero;
            FrictionMoment_pe = Vector3.Zero;
            Vector3 tmp4;
            Vector3 tmp5;
            this.ContactPoints.FatalDamage = false;

            foreach (KeyValuePair<ContactPoint.CPLocation, ContactPoint> kp in this.ContactPoints)
            {
                if (kp.Value.GroundContact)
                {
                    kp.Value.ImpactVelocity_pe = Vector3.Zero;
                    // When TotalLength is zero, every kept point sits at the CoG and each one
                    // receives the full normal force.
                    if (this.ContactPoints.TotalLength == 0)
                    {
                        kp.Value.NormalForce_wd = tmp2;
                    }
                    else
                    {
                        kp.Value.NormalForce_wd = tmp2 * kp.Value.CGCoordinates_pe.Length();
                    }

                    magN = kp.Value.NormalForce_wd.Length() * PhysicsHelper.Ck_SteelOnEarth;

                    // Point velocity in the element frame: body velocity plus the cross product of
                    // angular velocity and lever arm.
                    tmp4 = Velocity_pe + Vector3.Cross(this.AngularVelocity_pe, kp.Value.CGCoordinates_pe);

                    tmp5 = Vector3.Transform(kp.Value.Normal_wd, qOrientation_wd2pe);
                    // Normal component of that velocity, checked against
                    // CriticalCPNormalVelocityMagnitude below.
                    kp.Value.ImpactVelocity_pe = Vector3.Dot(tmp5, tmp4) * tmp5;

                    if (kp.Value.ImpactVelocity_pe.Length() > this.CriticalCPNormalVelocityMagnitude
                        || tmp4.Length() > CriticalCPSurfaceVelocityMagnitude)
                    {
                        this.ContactPoints.FatalDamage = true;
                    }

                    // What remains is the sliding velocity along the ground.
                    tmp4 -= kp.Value.ImpactVelocity_pe;

                    if (tmp4.Length() != 0)
                    {
                        // Friction is weakened at low slip: below 0.2 it is divided by 5, and
                        // below 0.1 by a further 10, so by 50 in all. Example: slip 0.15 gives
                        // magN/5, slip 0.05 gives magN/50.
                        magN /= tmp4.Length() < 0.2 ? 5 : 1;
                        magN /= tmp4.Length() < 0.1 ? 10 : 1;

                        float koefficient = 1;
                        // The moment term is scaled by slip speed while the force is not, so the
                        // friction moment grows with sliding speed.
                        koefficient = tmp4.Length() * 1;

                        Vector3 tmp6 = -tmp4;
                        if (tmp6.LengthSquared() != 0)
                        {
                            tmp6.Normalize();
                        }

                        FrictionForce_pe += tmp6 * magN;
                        FrictionForce_wd = Vector3.Transform(FrictionForce_pe, qOrientation_pe2wd);

                        FrictionMoment_pe += Vector3.Cross(kp.Value.CGCoordinates_pe, tmp6 * magN * koefficient);
                    }
                }
            }
        }

        /// <summary>
        /// On contact it removes the velocity component along the ground normal, lifts Y by the
        /// deepest penetration and stops all rotation. In every case it refreshes the element-frame
        /// velocity and position from the world values and rounds both positions through
        /// PhysicsHelper.Round.
        /// </summary>
        protected virtual void FinalizeMotion(bool bGroundContact, float HeightAboveGround, Vector3 Normal_wd)
        {
            if (bGroundContact)
            {
                // normalize the normal vector
                if (Normal_wd.LengthSquared() != 0)
                {
                    Normal_wd.Normalize();
                }

                // Loose of speed pn aircrafts moving on ground. Maybe for other things too.
                Vector3 tmpDistance = Vector3.Dot(Normal_wd, this.Velocity_wd) * Normal_wd;
                this.Velocity_wd -= tmpDistance;
                // HeightAboveGround is zero or negative, so subtracting it raises the element.
                this.Position_wd.Y -= HeightAboveGround;
                this.AngularVelocity_pe = Vector3.Zero;
                this.AngularVelocity_wd = Vector3.Zero;
            }

            this.Velocity_pe = Vector3.Transform(this.Velocity_wd, this.qOrientation_wd2pe);

            this.Position_pe = Vector3.Transform(this.Position_wd, this.qOrientation_wd2pe);
            this.Position_wd = PhysicsHelper.Round(this.Position_wd, 3);
            this.Position_pe = PhysicsHelper.Round(this.Position_pe, 3);
        }

        /// <summary>
        /// Reads the element record from b at index, computes inertia and mass, then adds eight
        /// contact points at the corners of a box of the element's dimensions centered on its
        /// design coordinates. CalculateCoG must follow to turn these into offsets from the CoG.
        /// </summary>
        public void Init(ref byte[] b, int index)
        {
            ReadADElementData(ref b, index);

            // Inertia
            CalculateInertia();

            float DimensionX_2 = ADElementData.DimensionX / 2;
            float DimensionY_2 = ADElementData.DimensionY / 2;
            float DimensionZ_2 = ADElementData.DimensionZ / 2;

            // The names follow the signs: the -X half is Front, +X is Back, +Y is Upper, -Y is
            // Lower, -Z is Right and +Z is Left.
            Vector3 vContactPointUpperRightFront = ADElementData.vDesignCoordinates_ac + new Vector3(-DimensionX_2, DimensionY_2, -DimensionZ_2);
            Vector3 vContactPointUpperRightBack = ADElementData.vDesignCoordinates_ac + new Vector3(DimensionX_2, DimensionY_2, -DimensionZ_2);
            Vector3 vContactPointLowerRightFront = ADElementData.vDesignCoordinates_ac + new Vector3(-DimensionX_2, -DimensionY_2, -DimensionZ_2);
            Vector3 vContactPointLowerRightBack = ADElementData.vDesignCoordinates_ac + new Vector3(DimensionX_2, -DimensionY_2, -DimensionZ_2);
            Vector3 vContactPointUpperLeftFront = ADElementData.vDesignCoordinates_ac + new Vector3(-DimensionX_2, DimensionY_2, DimensionZ_2);
            Vector3 vContactPointUpperLeftBack = ADElementData.vDesignCoordinates_ac + new Vector3(DimensionX_2, DimensionY_2, DimensionZ_2);
            Vector3 vContactPointLowerLeftFront = ADElementData.vDesignCoordinates_ac + new Vector3(-DimensionX_2, -DimensionY_2, DimensionZ_2);
            Vector3 vContactPointLowerLeftBack = ADElementData.vDesignCoordinates_ac + new Vector3(DimensionX_2, -DimensionY_2, DimensionZ_2);

            this.ContactPoints.Add(ContactPoint.CPLocation.CPUpperRightFront, new ContactPoint(vContactPointUpperRightFront, ContactPoint.CPLocation.CPUpperRightFront));
            this.ContactPoints.Add(ContactPoint.CPLocation.CPUpperRightBack, new ContactPoint(vContactPointUpperRightBack, ContactPoint.CPLocation.CPUpperRightBack));
            this.ContactPoints.Add(ContactPoint.CPLocation.CPLowerRightFront, new ContactPoint(vContactPointLowerRightFront, ContactPoint.CPLocation.CPLowerRightFront));
            this.ContactPoints.Add(ContactPoint.CPLocation.CPLowerRightBack, new ContactPoint(vContactPointLowerRightBack, ContactPoint.CPLocation.CPLowerRightBack));
            this.ContactPoints.Add(ContactPoint.CPLocation.CPUpperLeftFront, new ContactPoint(vContactPointUpperLeftFront, ContactPoint.CPLocation.CPUpperLeftFront));
            this.ContactPoints.Add(ContactPoint.CPLocation.CPUpperLeftBack, new ContactPoint(vContactPointUpperLeftBack, ContactPoint.CPLocation.CPUpperLeftBack));
            this.ContactPoints.Add(ContactPoint.CPLocation.CPLowerLeftFront, new ContactPoint(vContactPointLowerLeftFront, ContactPoint.CPLocation.CPLowerLeftFront));
            this.ContactPoints.Add(ContactPoint.CPLocation.CPLowerLeftBack, new ContactPoint(vContactPointLowerLeftBack, ContactPoint.CPLocation.CPLowerLeftBack));
        }

        /// <summary>
        /// Writes the element record back through ADElementData in the layout that Init reads.
        /// </summary>
        public void GetBytes(ref byte[] b, int index)
        {
            this.ADElementData.GetBytes(ref b, index);
        }

        public int GetNumberOfBytes()
        {
            return this.ADElementData.GetNumberOfBytes();
        }

        protected void ReadADElementData(ref byte[] b, int index)
        {
            this.ADElementData = new ADElementData();
            this.ADElementData.SetBytes(ref b, index);
        }
        /// <summary>
        /// Solid cuboid inertia m/12 * (a^2 + b^2) for each axis, using the two dimensions across
        /// that axis. Example: mass 12 and dimensions 1, 2, 3 give 13, 10 and 5 on X, Y and Z.
        /// </summary>
        public virtual void CalculateInertia()
        {
            this.Inertia.M11 = (this.ADElementData.fMass / 12) * ((this.ADElementData.DimensionY * this.ADElementData.DimensionY) + (this.ADElementData.DimensionZ * this.ADElementData.DimensionZ));
            this.Inertia.M22 = (this.ADElementData.fMass / 12) * ((this.ADElementData.DimensionX * this.ADElementData.DimensionX) + (this.ADElementData.DimensionZ * this.ADElementData.DimensionZ));
            this.Inertia.M33 = (this.ADElementData.fMass / 12) * ((this.ADElementData.DimensionX * this.ADElementData.DimensionX) + (this.ADElementData.DimensionY * this.ADElementData.DimensionY));

            // Inertia starts as Identity and only its diagonal is set, so the inverse holds the
            // reciprocal diagonal; each diagonal term must be nonzero.
            this.InverseInertia = Matrix.Invert(this.Inertia);

            this.Mass = this.ADElementData.fMass;
        }
    }
}
