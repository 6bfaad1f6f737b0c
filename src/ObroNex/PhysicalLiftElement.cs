/*
 * A lift-producing element that builds its chord, span and normal axes from incidence and dihedral
 * and finds its angle of attack from the local flow. It looks up lift, drag and moment
 * coefficients in its polars and turns them into element-frame forces and a moment about the
 * composite CoG. Init, GetBytes and GetNumberOfBytes share one layout: the base-class data
 * followed by the polar data. A force evaluation runs the angle of attack, then the coefficients,
 * then either the base computation on stall or the lift, drag and moment model.
 */
using System;
using Microsoft.Xna.Framework;

namespace ObroNex
{
    /// <summary>
    /// This class is the physical representation of a lift-generating aircraft structure element
    /// wings and tails
    /// </summary>
    public class PhysicalLiftElement : PhysicalElement
    {
        #region Member Declarations
        public Vector3 vNormal_ac   = new Vector3(); // directed in normal direction of lift 
        public Vector3 vChordline_ac= new Vector3(); // in flight direction
        public Vector3 vSpan_ac     = new Vector3(); // in lateral direction
        public float   fAileron = 0.0f; // deflection angle for direction rotation

        public Vector3 DragForce_pe;
        public Vector3 LiftForce_pe;
        
        public int  Flap = 0;
        public float FlapsDeflection = 0.0f;

        public float CurrentCl;
        public float CurrentCm;
        public float CurrentCd;
        public Polars.EStallWarning eCurrentStallWarning;

        /// <summary>
        /// Multiplies Cl squared to give an added drag coefficient; a value of 0 disables induced
        /// drag.
        /// </summary>
        public float InducedDragFactor = 0.0f; // Can be calculated for straight wings but not for non-planar (winglets)

        public bool bCtrlSurface = true;

        private Polars Polars = new Polars();

        private double bd;

        /// <summary>
        /// Held in degrees; CalculateAngleOfAttack writes it and the polar lookup reads it.
        /// </summary>
        public double AngleOfAttack
        {
            get => bd;
            set => bd = value;
        }
        #endregion

        #region Public Methods
        public void Init(ref Byte[] b, int index)
        {
            ReadADElementData(ref b, index);
            // The polar data starts right after the base-class bytes.
            int i = base.GetNumberOfBytes();

            CalculateInertia();

            // LiftPE Related data 
            Polars = new Polars();
            Polars.Init(ref b, index + i);

            // The axes are derived only after the incidence and dihedral angles have been read.
            FinalizeInit();
        }

        /// <summary>
        /// Writes the same layout that Init reads, and GetNumberOfBytes reports the size of both
        /// parts.
        /// </summary>
        public void GetBytes(ref Byte[] b, int index)
        {
            base.GetBytes(ref b, index);
            int i = base.GetNumberOfBytes();

            Polars.GetBytes(ref b, index + i);
        }

        public int GetNumberOfBytes()
        {
            int sum = 0;

            sum += base.GetNumberOfBytes();
            sum += Polars.GetNumberOfBytes();

            return sum;
        }

        /// <summary>
        /// Starts from normal +Y, span +Z and chord +X. It rolls the normal and span about X by the
        /// dihedral, then turns the normal and chord about the rolled span by the incidence, which
        /// keeps the three axes orthogonal. Example: zero dihedral and 3 degrees of incidence tilt
        /// the chord and normal 3 degrees about Z.
        /// </summary>
        public void FinalizeInit()
        {
            vChordline_ac = Vector3.Zero;
            vSpan_ac = Vector3.Zero;
            vNormal_ac = Vector3.Zero;
            vNormal_ac.Y = 1;
            vSpan_ac.Z = 1;
            vChordline_ac.X = 1;

            float IncidenceAngle = MathHelper.ToRadians(ADElementData.fAngleOfIncidence);
            float DihedralAngle = MathHelper.ToRadians(ADElementData.fDihedralAngle);

            //angle at which wing is mounted, dihederal
            Quaternion qA = Quaternion.CreateFromAxisAngle(new Vector3(1, 0, 0), DihedralAngle);
            vNormal_ac = Vector3.Transform(vNormal_ac, qA);
            vSpan_ac = Vector3.Transform(vSpan_ac, qA);
            //angle at which wing is mounted, incidence
            qA = Quaternion.CreateFromAxisAngle(vSpan_ac, IncidenceAngle);
            vNormal_ac = Vector3.Transform(vNormal_ac, qA);
            vChordline_ac = Vector3.Transform(vChordline_ac, qA);
            //handle rounding errors
            if (vNormal_ac.LengthSquared() != 0)
            {
                vNormal_ac.Normalize();
            }
            if (vChordline_ac.LengthSquared() != 0)
            {
                vChordline_ac.Normalize();
            }
            if (vSpan_ac.LengthSquared() != 0)
            {
                vSpan_ac.Normalize();
            }
        }

        public override void GetForcesMoments(Vector3 Velocity_pe, Vector3 AngularVelocity_pe, float RHO_dyn)
        {
            // The slipstream is added before the angle of attack is found, so it changes both the
            // angle and the dynamic pressure.
            Velocity_pe += SlipStreamVelocity_pe;
            LiftForce_pe = Vector3.Zero;
            DragForce_pe = Vector3.Zero;

            Vector3 vIncidentFlowVelocity_ac = Vector3.Zero;
            // Correct angle of attack if AngularVelocity is greater than 0
            CalculateAngleOfAttack(Velocity_pe, AngularVelocity_pe, out vIncidentFlowVelocity_ac);

            if (!bCtrlSurface) // Elevator or aileron
            {
                FlapsDeflection = 0;
            }
            //calculate Cl,Cd,Cm
            Polars.GetCoefficients(out CurrentCl, out CurrentCd, out CurrentCm,
                out eCurrentStallWarning,
                (float)AngleOfAttack,
                FlapsDeflection);

            // In stall, the lift model is replaced by the base-class computation.
            if (eCurrentStallWarning == Polars.EStallWarning.Stall)
            {
                base.GetForcesMoments2(RHO_dyn);                
            }
            else
            {
                CalculateForce(vIncidentFlowVelocity_ac, CurrentCl, CurrentCd, RHO_dyn);
                Force_pe = LiftForce_pe + DragForce_pe;                
                CalculateMoment(vIncidentFlowVelocity_ac, CurrentCm, RHO_dyn);

                // CalculateMoment has just set Moment_pe to the pitching moment, so this adds the
                // lever-arm moment of lift and drag to it.
                Moment_pe += Vector3.Cross(CGCoordinates_pe, Force_pe);
            }
        }

        #endregion

        #region Auxilliary Methods (not externally used)

        public void CalculateAngleOfAttack(Vector3 vVelocityAC_ac, Vector3 vAngularVelocityAC_ac, out Vector3 vIncidentFlowVelocity_ac)
        {
            vIncidentFlowVelocity_ac = CalculateIncidentFlow(vVelocityAC_ac, vAngularVelocityAC_ac);
            Vector3 vIncidentFlowDirection_ac = Vector3.Zero;

            // Flow of 0.1 or less is zeroed with an angle of attack of zero, after which
            // CalculateForce and CalculateMoment yield no force or moment.
            if (vIncidentFlowVelocity_ac.Length() <= 0.1)
            {
                vIncidentFlowVelocity_ac = Vector3.Zero;
                AngleOfAttack = 0.0;
            }
            else
            {
                vIncidentFlowDirection_ac = vIncidentFlowVelocity_ac;
                if (vIncidentFlowDirection_ac.LengthSquared() != 0)
                {
                    vIncidentFlowDirection_ac.Normalize();
                }

                // This is the angle between the flow and the wing plane, the arcsine of the flow's
                // normal component. Example: a flow of (20,2,0) normalises to about
                // (0.995,0.0995,0); with normal (0,1,0) this gives about 0.0997 rad, or 5.7
                // degrees.
                double num1 = 1.5707963705062866 - Math.Acos(Vector3.Dot(vNormal_ac, vIncidentFlowDirection_ac));
                double num2 = Math.Acos(Vector3.Dot(vChordline_ac, vIncidentFlowDirection_ac));

                // When the flow runs more than 90 degrees against the chord, 90 degrees is added
                // away from zero, keeping the sign.
                if (num2 > 1.5707963705062866)
                {
                    num1 += num1 < 0.0 ? -1.5707964f : 1.5707964f;
                }

                AngleOfAttack = MathHelper.ToDegrees((float)num1);
            }
        }

        /// <summary>
        /// Stores the element's point velocity (composite velocity plus angular velocity crossed
        /// with the CoG offset) on the element, and returns its negation as the flow the element
        /// meets.
        /// </summary>
        public Vector3 CalculateIncidentFlow(Vector3 vVelocityAC_ac, Vector3 vAngularVelocityAC_ac)
        {
            AngularVelocity_pe = vAngularVelocityAC_ac;
            Velocity_pe = Vector3.Cross(vAngularVelocityAC_ac, CGCoordinates_pe) + vVelocityAC_ac;

            return Vector3.Multiply(Velocity_pe, -1.0f);
        }

        private void CalculateForce(Vector3 vIncidentFlowVelocity_ac, float Cl, float Cd, float RHO_dyn)
        {
            if (vIncidentFlowVelocity_ac.Length() == 0)
            {
                LiftForce_pe = Vector3.Zero;
                DragForce_pe = Vector3.Zero;
            }
            else
            {
                double vLift = 0.0;
                double vDrag = 0.0;
                double qdynS = 0.0f;

                // Dynamic pressure times reference surface uses only the X component of the flow,
                // so flow along Y or Z adds nothing.
                qdynS = 0.5 * RHO_dyn * vIncidentFlowVelocity_ac.X * vIncidentFlowVelocity_ac.X * ADElementData.dReferenceSurface;

                // Lift is scaled by the integer value of DamageCoefficient divided by 4: a value
                // of 4 leaves lift unchanged, and 2 halves it.
                vLift = Cl * qdynS * ((int)DamageCoefficient / 4f);
                // Drag is the parasitic coefficient plus the induced term Cl² times
                // InducedDragFactor, applied along the flow direction.
                vDrag = (Cd + Cl * Cl * InducedDragFactor) * qdynS;

                if (vIncidentFlowVelocity_ac.LengthSquared() != 0)
                {
                    vIncidentFlowVelocity_ac.Normalize();
                }

                DragForce_pe = Vector3.Multiply(vIncidentFlowVelocity_ac, (float)vDrag);

                Vector3 vIncidentFlowDirection = Vector3.Zero;

                vIncidentFlowDirection = vIncidentFlowVelocity_ac;
                if (vIncidentFlowDirection.LengthSquared() != 0)
                {
                    vIncidentFlowDirection.Normalize();
                }

                // Lift is perpendicular to both the span and the flow; it is normalised and then
                // scaled by the signed lift value, so its direction flips with Cl.
                LiftForce_pe = Vector3.Cross(vSpan_ac, vIncidentFlowDirection);

                if (LiftForce_pe.LengthSquared() != 0)
                {
                    LiftForce_pe.Normalize();
                }
                LiftForce_pe = Vector3.Multiply(LiftForce_pe, (float)vLift);
            }
        }

        private void CalculateMoment(Vector3 vIncidentFlowVelocity_ac, float Cm, float RHO_dyn)
        {
            if (vIncidentFlowVelocity_ac.Length() == 0)
            {
                Moment_pe = Vector3.Zero;
            }
            else
            {
                double fMoment = 0.0;
                Vector3 vIncidentFlowDirection = Vector3.Zero;

                vIncidentFlowDirection = vIncidentFlowVelocity_ac;
                if (vIncidentFlowDirection.LengthSquared() != 0)
                {
                    vIncidentFlowDirection.Normalize();
                }

                // The pitching moment is Cm times dynamic pressure, surface and chord, with the
                // same damage scaling as lift, and it acts about the negative span axis.
                fMoment = Cm * 0.5 * ((int)DamageCoefficient / 4f) * RHO_dyn * ADElementData.fChordlength * vIncidentFlowVelocity_ac.X *
                    vIncidentFlowVelocity_ac.X * ADElementData.dReferenceSurface;
                Moment_pe = -Vector3.Multiply(vSpan_ac, (float)fMoment);
            }
        }
        #endregion
    }
}
