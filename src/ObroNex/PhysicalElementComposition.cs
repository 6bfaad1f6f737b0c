/*
 * Aggregates a set of child physical elements into one rigid body and drives that body's per-step
 * simulation. CalculateCoG must run before CalculateInertia and GetForcesMoments2, because it sets
 * the child offsets that both of them read. Each force pass sums the children's forces and moments
 * about the composite CoG. SimulationStep checks terrain contact and adds friction built from the
 * contact-point state that CheckGroundContact leaves behind. It then moves the body through
 * CalculateTranslation, CalculateRotation and FinalizeMotion, and copies the resulting pose onto
 * every child and into the caller's index-mapped arrays.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ObroNex
{
    /// <summary>
    /// This class is the physical representation of aircraft structure elements that mainly serve for
    /// airflow channelling and mass deployment, but that do not produce aerodynamic influence.
    /// A spinner serves as an example for such a structure element
    /// A wing is not included as it produces lift and the appropriate physically motivated correction 
    /// forces and moments
    /// </summary>
    public class PhysicalElementComposition : PhysicalElement
    {
        #region Member Declarations
        /// <summary>
        /// Children are keyed by a long that AddPE also casts to Aircraft1.EStructureElements;
        /// SimulationStep looks that value up in MapeSE2Index, so every key needs an entry there.
        /// </summary>
        public Dictionary<long, PhysicalElement> PhysicalElements = new Dictionary<long, PhysicalElement>();

        /// <summary>
        /// CalculateCoG sets this equal to the CoG, so the compound's reference point and its
        /// centre of gravity coincide.
        /// </summary>
        public Vector3 DCCoordinates_pe = Vector3.Zero;
        #endregion

        #region Public Methods 
        /// <summary>
        /// This variant hands every included child the same linear and angular velocity, with no
        /// lever-arm term, and sums their results; children flagged bExclude contribute nothing.
        /// </summary>
        public override void GetForcesMoments(Vector3 Velocity_pe, Vector3 AngularVelocity_pe, float RHO_dyn)
        {
            Force_pe = Vector3.Zero;
            Moment_pe = Vector3.Zero;

            // External force and moment are consumed here: they are added once and then cleared,
            // so a value set before this call affects only this one evaluation.
            Force_pe += ExternalForce_pe;
            Moment_pe += ExternalMoment_pe;
            ExternalForce_pe = Vector3.Zero;
            ExternalMoment_pe = Vector3.Zero;

            foreach (KeyValuePair<long, PhysicalElement> kv in PhysicalElements)
            {
                if (!kv.Value.bExclude)
                {
                    kv.Value.GetForcesMoments(Velocity_pe, AngularVelocity_pe, RHO_dyn);
                    Force_pe += kv.Value.Force_pe;
                    Moment_pe += kv.Value.Moment_pe;
                }
            }
        }

        /// <summary>
        /// This variant gives each child the velocity of its own aerodynamic centre before
        /// evaluating it, and does not consult bExclude. Finally it adds the composite's
        /// world-frame weight, rotated into the element frame.
        /// </summary>
        public override void GetForcesMoments2(float RHO_dyn)
        {
            Force_pe = Vector3.Zero;
            Moment_pe = Vector3.Zero;

            Force_pe += ExternalForce_pe;
            Moment_pe += ExternalMoment_pe;
            ExternalForce_pe = Vector3.Zero;
            ExternalMoment_pe = Vector3.Zero;

            foreach (KeyValuePair<long, PhysicalElement> kv in PhysicalElements)
            {
                // This is the rigid-body point velocity. For AngularVelocity_pe (0,1,0) and an
                // aerodynamic-centre offset (0,0,2), the cross product is (2,0,0), which is added
                // to the composite velocity; CalculateCoG supplies the offset.
                kv.Value.Velocity_pe = Velocity_pe + Vector3.Cross(AngularVelocity_pe, kv.Value.CGAerodynamicCenter_pe);
                kv.Value.AngularVelocity_pe = AngularVelocity_pe;
                kv.Value.GetForcesMoments2(RHO_dyn);
                Force_pe += kv.Value.Force_pe;
                Moment_pe += kv.Value.Moment_pe;
            }

            // Add gravitational force
            Force_pe += Vector3.Transform(GravityForce_wd, qOrientation_wd2pe);
            Force_wd = Vector3.Transform(Force_pe, qOrientation_pe2wd); // to give access for plotting, no meaning in sim code
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the key is already present, so each
        /// structure element can be added only once; the key is also written onto the child as its
        /// structure-element identity.
        /// </summary>
        public override void AddPE(long enumPE, PhysicalElement PE)
        {
            PhysicalElements.Add(enumPE, PE);
            PE.eStructureElement = (Aircraft1.EStructureElements)enumPE;
        }

        /// <summary>
        /// The int argument widens to the long key, and an absent key is ignored.
        /// </summary>
        public override void RemovePE(int enumPE)
        {
            if (PhysicalElements.ContainsKey(enumPE))
            {
                PhysicalElements.Remove(enumPE);
            }
        }

        /// <summary>
        /// Returns null rather than throwing when the key is absent.
        /// </summary>
        public override PhysicalElement GetPhysicalElement(int enumPE)
        {
            if (PhysicalElements.ContainsKey(enumPE))
            {
                return PhysicalElements[enumPE];
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Computes the CoG as the mass-weighted average of the children's design coordinates.
        /// ExternalMoment_ac enters the sum already weighted, and ExternalMass enters only the
        /// divisor, so Mass and the weight set below cover the children alone. Example: children of
        /// mass 1 at x=0 and mass 3 at x=4, with no external terms, give a moment sum of 12 over
        /// mass 4, so the CoG lies at x=3.
        /// </summary>
        public override void CalculateCoG(float ExternalMass, Vector3 ExternalMoment_ac)
        {
            Vector3 Moment_Sum = Vector3.Zero;
            Mass = 0.0f;

            foreach (KeyValuePair<long, PhysicalElement> kv in PhysicalElements)
            {
                Moment_Sum += Vector3.Multiply(kv.Value.ADElementData.vDesignCoordinates_ac, kv.Value.ADElementData.fMass);
                Mass += kv.Value.ADElementData.fMass;
            }

            Moment_Sum += ExternalMoment_ac;

            // With no children and zero ExternalMass the divisor is zero, and the float result is
            // not finite.
            CoG_pe = Vector3.Multiply(Moment_Sum, 1.0f / (Mass + ExternalMass));
            DCCoordinates_pe = CoG_pe; // Avoidng circular concept, just one DC and point of force application for a compound

            // The CoG contact point is placed on the CoG itself, so the lever-arm loop below gives
            // it a zero offset.
            ContactPoints[ContactPoint.CPLocation.CPCoG].DCCordinates_pe = CoG_pe;

            foreach (KeyValuePair<long, PhysicalElement> kv in PhysicalElements)
            {
                // These offsets are measured from the new CoG; CalculateInertia and
                // GetForcesMoments2 read them, so they reflect the old CoG until this method has
                // run.
                kv.Value.CGCoordinates_pe = kv.Value.ADElementData.vDesignCoordinates_ac - CoG_pe;
                kv.Value.CGAerodynamicCenter_pe = kv.Value.ADElementData.vDCAerodynamicCenter_ac - CoG_pe;
            }

            GravityForce_wd.Y = -PhysicsHelper.g * Mass;

            // Every contact point's lever arm is recomputed from its stored position, so this loop
            // must follow the CoG contact-point assignment above.
            foreach (KeyValuePair<ContactPoint.CPLocation, ContactPoint> kv in ContactPoints)
            {
                kv.Value.CGCoordinates_pe = kv.Value.DCCordinates_pe - CoG_pe;
            }
        }

        /// <summary>
        /// Builds the composite inertia tensor about the CoG with the parallel-axis theorem. Each
        /// child adds its own diagonal terms plus its mass times the squared distance from each
        /// axis, and mass-weighted coordinate products go to the off-diagonal terms. Only the
        /// diagonal of each child's own tensor is used. Example: a child of mass 2 with zero own
        /// inertia at offset (0,1,0) adds 2 to M11 and to M33, and nothing to M22.
        /// </summary>
        public override void CalculateInertia()
        {
            float X, Y, Z, V, W, U;

            X = 0.0f;
            Y = 0.0f;
            Z = 0.0f;
            V = 0.0f;
            W = 0.0f;
            U = 0.0f;

            // Starting from identity leaves M44 at 1, so the 4x4 matrix stays invertible when only
            // its 3x3 block is filled in.
            Inertia = Matrix.Identity;

            foreach (KeyValuePair<long, PhysicalElement> kv in PhysicalElements)
            {
                X += kv.Value.Inertia.M11 + kv.Value.ADElementData.fMass * (kv.Value.CGCoordinates_pe.Y * kv.Value.CGCoordinates_pe.Y +
                                            kv.Value.CGCoordinates_pe.Z * kv.Value.CGCoordinates_pe.Z);
                Y += kv.Value.Inertia.M22 + kv.Value.ADElementData.fMass * (kv.Value.CGCoordinates_pe.Z * kv.Value.CGCoordinates_pe.Z +
                                            kv.Value.CGCoordinates_pe.X * kv.Value.CGCoordinates_pe.X);
                Z += kv.Value.Inertia.M33 + kv.Value.ADElementData.fMass * (kv.Value.CGCoordinates_pe.X * kv.Value.CGCoordinates_pe.X +
                                            kv.Value.CGCoordinates_pe.Y * kv.Value.CGCoordinates_pe.Y);
                V += kv.Value.ADElementData.fMass * (kv.Value.CGCoordinates_pe.X * kv.Value.CGCoordinates_pe.Y);
                W += kv.Value.ADElementData.fMass * (kv.Value.CGCoordinates_pe.X * kv.Value.CGCoordinates_pe.Z);
                U += kv.Value.ADElementData.fMass * (kv.Value.CGCoordinates_pe.Y * kv.Value.CGCoordinates_pe.Z);
            }

            Inertia.M11 = X;
            Inertia.M22 = Y;
            Inertia.M33 = Z;
            // Products of inertia enter with a negative sign and are mirrored, which keeps the
            // tensor symmetric.
            Inertia.M12 = -V;
            Inertia.M21 = -V;
            Inertia.M13 = -W;
            Inertia.M31 = -W;
            Inertia.M23 = -U;
            Inertia.M32 = -U;

            InverseInertia = Matrix.Invert(Inertia);
        }

        /// <summary>
        /// Runs one step in this order: contact check, friction, translation and rotation, ground
        /// finalisation, then pose propagation to the children.
        /// </summary>
        public override void SimulationStep(float TimeStep, FlightAdventure2.Terrain Terrain, 
            ref Vector3[] DSEPositions_wd, ref Quaternion[] DSEOrientations_wd, 
            ref Vector3[] DSEVelocities, ref Vector3[] DSECentersOfGravity_pe, 
            ref Dictionary<Aircraft1.EStructureElements, int> MapeSE2Index, 
            Vector3 SmoothingCorrection)
        {
            float HeightAboveGround;
            Vector3 Normal_wd;
            bool bDoGroundContactCalculations;
            int DSE;

            // Must precede CalculateFrictionForce, which reads the per-contact GroundContact flags
            // and the TotalLength set here.
            bDoGroundContactCalculations = CheckGroundContact(ref Terrain, out HeightAboveGround, out Normal_wd);

            if (bDoGroundContactCalculations)
            {
                CalculateFrictionForce(Normal_wd);
                // Friction force is added in the world frame to Force_wd, but its moment is added
                // in the element frame to Moment_pe.
                Force_wd += FrictionForce_wd;
                Moment_pe += FrictionMoment_pe;
            }

            CalculateTranslation(TimeStep);
            CalculateRotation(TimeStep);
            FinalizeMotion(bDoGroundContactCalculations, HeightAboveGround, Normal_wd);
            
            // While DecoupleSmoothingCorrection is true, the previously latched correction keeps
            // being applied instead of the new one.
            if (!DecoupleSmoothingCorrection)
            {
                LastSmoothingCorrection = SmoothingCorrection;
            }

            foreach (KeyValuePair<long, PhysicalElement> kv in PhysicalElements)
            {
                // Children are rigidly attached: each child's world position is the composite
                // position plus its CoG offset rotated into the world frame, and it takes the
                // composite's orientation.
                kv.Value.Position_wd = Position_wd + Vector3.Transform(kv.Value.CGCoordinates_pe, qOrientation_pe2wd);
                kv.Value.qOrientation_pe2wd = qOrientation_pe2wd;
                kv.Value.qOrientation_wd2pe = qOrientation_wd2pe;

                // The indexer throws KeyNotFoundException if the child's structure element has no
                // entry in the map.
                DSE = MapeSE2Index[kv.Value.eStructureElement];
                // Only the published position carries the smoothing correction; the child's own
                // Position_wd does not.
                DSEPositions_wd[DSE]         = kv.Value.Position_wd + LastSmoothingCorrection;
                DSEOrientations_wd[DSE]      = kv.Value.qOrientation_pe2wd;
                DSECentersOfGravity_pe[DSE]  = kv.Value.CoG_pe;
                DSEVelocities[DSE]           = kv.Value.Velocity_wd;      
            }
        }

        /// <summary>
        /// Finds the contact points at or below the terrain and keeps those within 0.05 of the
        /// deepest one. From them it derives a combined ground normal, velocity and position
        /// corrections, and a tweak vector when one or two contacts remain.
        /// </summary>
        public override bool CheckGroundContact(ref FlightAdventure2.Terrain Terrain, out float HeightAboveGround, out Vector3 Normal_wd)
        {
            Vector3 vPosition_wd = Vector3.Zero;
            bool DoGroundContactCalculations = false;
            
            // Starting at 0 means only penetrating points can lower this value, so it ends as the
            // deepest penetration, or 0 with no contact.
            ContactPoints.MinHightAboveGround = 0;
            ContactPoints.GroundContact = false;
            ContactPoints.TotalLength = 0;
            ContactPoints.PosCorrect_wd = Vector3.Zero;
            ContactPoints.VelCorrect_wd = Vector3.Zero;
            float HeightAboveGround_CP = 0;
            ContactPoints.NumberOfContacts = 0;
            ContactPoints.CPLocations = 0;

            Vector3 co1 = Vector3.Zero;
            Vector3 co2 = Vector3.Zero;

            foreach (KeyValuePair<ContactPoint.CPLocation, ContactPoint> kv in ContactPoints)
            {
                vPosition_wd = Position_wd + Vector3.Transform(kv.Value.CGCoordinates_pe, qOrientation_pe2wd);
                // The terrain lookup takes X and Z scaled by one tenth, and its height is
                // multiplied back by 10 before being compared with the world Y.
                HeightAboveGround_CP = vPosition_wd.Y - Terrain.GetHeight(vPosition_wd.X / 10.0f, vPosition_wd.Z / 10.0f) * 10.0f;

                if (HeightAboveGround_CP <= 0)
                {
                    kv.Value.GroundContact = true;
                    kv.Value.HeightAboveGround = HeightAboveGround_CP;
                    kv.Value.Normal_wd = Terrain.GetNormal(vPosition_wd.X / 10.0f, vPosition_wd.Z / 10.0f);

                    DoGroundContactCalculations = true;

                    if (HeightAboveGround_CP < ContactPoints.MinHightAboveGround)
                    {
                        ContactPoints.MinHightAboveGround = HeightAboveGround_CP;
                    }
                }
                else
                {
                    kv.Value.GroundContact = false;
                }
            }
            ContactPoints.GroundContact = DoGroundContactCalculations;

            foreach (KeyValuePair<ContactPoint.CPLocation, ContactPoint> kv in ContactPoints)
            {
                if (kv.Value.GroundContact)
                {
                
                    // Drops contacts noticeably shallower than the deepest one. With a deepest
                    // height of -0.2, a point at -0.1 differs by 0.1 and is released, while a
                    // point at -0.18 stays.
                    if (kv.Value.HeightAboveGround - ContactPoints.MinHightAboveGround > 0.05f)
                    {
                        kv.Value.GroundContact = false;
                        continue;
                    }

                    kv.Value.CGCoordinates_wd = Vector3.Transform(kv.Value.CGCoordinates_pe, qOrientation_pe2wd);
                    ContactPoints.ResNormal_wd += kv.Value.Normal_wd;
                    // Sums the kept contacts' distances from the CoG; CalculateFrictionForce
                    // divides the normal force by this total.
                    ContactPoints.TotalLength += kv.Value.CGCoordinates_pe.Length();
                    ContactPoints.NumberOfContacts++;
                    ContactPoints.CPLocations |= (UInt32)kv.Value.CPLoc;
                    // The first two kept offsets are remembered for the tweak vector below.
                    if (ContactPoints.NumberOfContacts == 1)
                    {
                        co1 = kv.Value.CGCoordinates_pe;
                    }
                    else if (ContactPoints.NumberOfContacts == 2)
                    {
                        co2 = kv.Value.CGCoordinates_pe;
                    }
                }                
            }

            if (ContactPoints.GroundContact)
            {
                if (ContactPoints.ResNormal_wd.LengthSquared() != 0)
                {
                    ContactPoints.ResNormal_wd.Normalize();
                }
                // These are the velocity component along the combined normal and the penetration
                // depth along it; MinHightAboveGround is zero or negative here.
                ContactPoints.VelCorrect_wd = Vector3.Dot(ContactPoints.ResNormal_wd, Velocity_wd) * ContactPoints.ResNormal_wd;
                ContactPoints.PosCorrect_wd = ContactPoints.MinHightAboveGround * ContactPoints.ResNormal_wd;

                // Very simple mechanism for good emergency landings when the essential CP was "tangentialized" by a crash                
                switch (ContactPoints.NumberOfContacts)
                {                    
                    case 1:
                        ContactPoints.TVector_pe = co1 * ContactPoints.TweakFactor;
                        break;
                    case 2:
                        // Takes the foot of the perpendicular from the CoG to the line through the
                        // two contacts, scaled by TweakFactor. Example: co1 (0,0,1) and co2
                        // (2,0,1) give direction (1,0,0) and a projection of 0, so TVector is
                        // (0,0,1) times TweakFactor.
                        ContactPoints.TVector_pe = (co1 + Vector3.Normalize(co2 - co1) * Vector3.Dot(-co1, Vector3.Normalize(co2 - co1))) * ContactPoints.TweakFactor;
                        // With two or more contacts the factor shrinks by 2 percent per call; a
                        // single contact leaves it unchanged, and losing all contact resets it to
                        // 1.
                        ContactPoints.TweakFactor *= 0.98f; 
                        break;
                    default:
                        ContactPoints.TweakFactor *= 0.98f; 
                        break;
                }
                
            }
            else
            {
                ContactPoints.TweakFactor = 1.0f;
            }

            HeightAboveGround = ContactPoints.MinHightAboveGround;
            Normal_wd = ContactPoints.ResNormal_wd;
            return DoGroundContactCalculations;
        }
        #endregion

        #region Auxilliary Methods
        private void CalculateContactRotation(float TimeStep)
        {
            //
            // Calculation of angular velocity only (simplified) 
            //
            ContactAngularVelocity_pe = Vector3.Transform(ContactMoment_pe, InverseInertia) * (float)TimeStep;

            // Saving also local and global quaternions
            Quaternion quatAngularVelocity = new Quaternion(ContactAngularVelocity_pe, 1);
            qOrientation_pe2wd += Quaternion.Multiply(Quaternion.Multiply(qOrientation_pe2wd, quatAngularVelocity), 0.5f * (float)TimeStep);
            qOrientation_pe2wd = Quaternion.Normalize(qOrientation_pe2wd);
            qOrientation_wd2pe = Quaternion.Conjugate(qOrientation_pe2wd);
            qOrientation_wd2pe = Quaternion.Normalize(qOrientation_wd2pe);
        }


        /// <summary>
        /// Projects the current total force onto Normal_wd, shares that projection among the
        /// contacts, and turns each share into a sliding-friction force opposing the contact's
        /// tangential velocity. It reads Force_pe as the last force evaluation left it, so that
        /// evaluation must run first.
        /// </summary>
        public override void CalculateFrictionForce(Vector3 Normal_wd)
        {
            Vector3 vTransformedForce_wd = Vector3.Zero, temp;

            vTransformedForce_wd = Vector3.Transform(Force_pe, qOrientation_pe2wd);
            temp = Vector3.Dot(Normal_wd, vTransformedForce_wd) * Normal_wd;

            if (ContactPoints.TotalLength != 0)
            {
                // Dividing by the summed distances and later multiplying by each contact's own
                // distance gives shares proportional to distance. Example: contacts at 1 and 2
                // with TotalLength 3 receive one third and two thirds.
                temp /= ContactPoints.TotalLength;
            }

            float NormalForce = 0.0f;

            FrictionForce_pe = Vector3.Zero;
            FrictionMoment_pe = Vector3.Zero;
            Vector3 v1, v2;

            ContactPoints.FatalDamage = false;
            foreach (KeyValuePair<ContactPoint.CPLocation, ContactPoint> kv in ContactPoints)
            {
                if (kv.Value.GroundContact)
                {
                    kv.Value.ImpactVelocity_pe = Vector3.Zero;
                    // A zero TotalLength means every kept contact lies on the CoG, so each one
                    // receives the full projected force.
                    if (ContactPoints.TotalLength == 0)
                    {
                        kv.Value.NormalForce_wd = temp;
                    }
                    else
                    {
                        kv.Value.NormalForce_wd = temp * kv.Value.CGCoordinates_pe.Length();
                    }

                    NormalForce = kv.Value.NormalForce_wd.Length() * PhysicsHelper.Ck_SteelOnEarth;

                    // This is the contact-point velocity in the element frame; its component along
                    // that contact's own ground normal is the impact velocity.
                    v1 = Velocity_pe + Vector3.Cross(AngularVelocity_pe, kv.Value.CGCoordinates_pe);
                    v2 = Vector3.Transform(kv.Value.Normal_wd, qOrientation_wd2pe);
                    kv.Value.ImpactVelocity_pe = Vector3.Dot(v2, v1) * v2;

                    // Either a too-fast approach along the normal or a too-fast total
                    // contact-point velocity sets the fatal flag for the whole composite.
                    if (kv.Value.ImpactVelocity_pe.Length() > CriticalCPNormalVelocityMagnitude ||
                            v1.Length() > CriticalCPSurfaceVelocityMagnitude)
                    {
                        ContactPoints.FatalDamage = true;
                    }

                    // What remains is the tangential slip velocity; zero slip produces no friction
                    // for that contact.
                    v1 -= kv.Value.ImpactVelocity_pe;
                    if (v1.Length() != 0)
                    {
                        // Friction is softened near rest. A slip of 0.15 divides the force by 5,
                        // while a slip below 0.1 divides it by 5 and then by 10, so by 50.
                        NormalForce /= (v1.Length() < 0.2f ? 5.0f : 1.0f);
                        NormalForce /= (v1.Length() < 0.1f ? 10.0f : 1.0f);

                        v2 = -v1;
                        if (v2.LengthSquared() != 0)
                        {
                            v2.Normalize();
                        }

                        FrictionForce_pe += v2 * NormalForce;
                        // This is rewritten for each sliding contact from the running
                        // element-frame sum, so once any contact slides it ends equal to the
                        // rotated total.
                        FrictionForce_wd = Vector3.Transform(FrictionForce_pe, qOrientation_pe2wd);
                        FrictionMoment_pe += Vector3.Cross(kv.Value.CGCoordinates_pe, v2 * NormalForce);
                    }
                }
            }
        }
        #endregion
    }
}
