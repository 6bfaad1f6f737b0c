/*
 * Holds the three-wheel landing gear of an aircraft. It decodes Gear3WData from a byte buffer,
 * builds left, right and center Wheel objects from that data, and sums their ground friction into
 * one force and one moment in aircraft coordinates. Init must run before GetFrictionForcesMoments,
 * because the wheels exist only after FinalizeInit. GetBytes and GetNumberOfBytes pass through to
 * GearData so the same data can be written back.
 */
using System.Text;
using Microsoft.Xna.Framework;

namespace ObroNex
{
    public class Gear3W
    {
        public Gear3WData GearData;
        public Wheel WheelLeft;
        public Wheel WheelRight;
        public Wheel WheelCenter;

        protected void ReadGear3WData(ref byte[] b, int index)
        {
            GearData = new Gear3WData();
            GearData.SetBytes(ref b, index);
        }

        /// <summary>
        /// The data is read first because FinalizeInit builds each Wheel from the freshly read
        /// GearData.
        /// </summary>
        public void Init(ref byte[] b, int index)
        {
            ReadGear3WData(ref b, index);
            int dd = GetNumberOfBytes();
            FinalizeInit();
        }

        public void GetBytes(ref byte[] b, int index)
        {
            GearData.GetBytes(ref b, index);
        }

        public int GetNumberOfBytes()
        {
            return GearData.GetNumberOfBytes();
        }

        protected void FinalizeInit()
        {
            WheelLeft = new Wheel(Wheel.WheelPos.Left, ref GearData);
            WheelRight = new Wheel(Wheel.WheelPos.Right, ref GearData);
            WheelCenter = new Wheel(Wheel.WheelPos.Center, ref GearData);
        }

        /// <summary>
        /// Bit flags that are combined in eGroundContact; e.g. left plus center is 1 + 4 = 5.
        /// </summary>
        public enum GroundContact : int
        {
            None = 0,
            WheelLeft = 1,
            WheelRight = 2,
            WheelCenter = 4
        }
        /// <summary>
        /// Names every non-empty combination of the flags: LR = 3, LF = 5, RF = 6, LRF = 7.
        /// </summary>
        protected enum Contact : int
        {
            ContactLeft = (int)GroundContact.WheelLeft,
            ContactRight = (int)GroundContact.WheelRight,
            ContactCenter = (int)GroundContact.WheelCenter,
            ContactLR = (int)GroundContact.WheelLeft + (int)GroundContact.WheelRight,
            ContactLF = (int)GroundContact.WheelLeft + (int)GroundContact.WheelCenter,
            ContactRF = (int)GroundContact.WheelRight + (int)GroundContact.WheelCenter,
            ContactLRF = (int)GroundContact.WheelLeft + (int)GroundContact.WheelRight + (int)GroundContact.WheelCenter
        }
        /// <summary>
        /// Each wheel whose bit is set in eGroundContact computes its own friction. Its static,
        /// kinetic and rolling parts are summed and rotated from surface to aircraft axes. The sum
        /// is added to the force, and its cross product with the wheel's dynamic position is added
        /// to the moment. An eGroundContact of 0 gives zero force and zero moment.
        /// </summary>
        public void GetFrictionForcesMoments(int eGroundContact, Vector3 ACVelocity_ac, Vector3 ACAngluarVelocity_ac, Vector3 ACForce_ac, int nGroundContactCount, Vector3 ForceWheelCenter_ac, Vector3 ForceWheelRight_ac, Vector3 ForceWheelLeft_ac, float mass, float dt, out Vector3 FrictonForce_ac, out Vector3 FrictionMoment_ac)
        {
            Vector3 FF = Vector3.Zero;
            Vector3 FrictionForce = Vector3.Zero;
            Vector3 FrictionMoment = Vector3.Zero;

            if ((eGroundContact & (int)GroundContact.WheelCenter) == (int)GroundContact.WheelCenter)
            {
                // The aircraft force is split evenly over nGroundContactCount wheels; e.g. a count
                // of 2 gives each wheel half. Because this is float division, a count of 0 gives
                // infinite or NaN components rather than an exception.
                WheelCenter.CalculateFrictionForceMoment(ACVelocity_ac, ACAngluarVelocity_ac, ACForce_ac / (float)nGroundContactCount, ForceWheelCenter_ac, mass, dt);
                FF = (WheelCenter.StaticFrictionForce_sf + WheelCenter.KineticFrictionForce_sf + WheelCenter.RollingFrictionForce_sf);
                // The product of the two quaternions takes the surface-frame force through
                // wheel-local axes into aircraft axes in a single Transform.
                FF = Vector3.Transform(FF, WheelCenter.qOrientation_sf2wl * WheelCenter.qOrientation_wl2pe);
                FrictionForce += FF;
                // Position crossed with force gives the turning moment of this wheel's friction
                // about the aircraft reference point.
                FrictionMoment += Vector3.Cross(WheelCenter.vCGWheelDynamicPos_ac, FF);
            }
            if ((eGroundContact & (int)GroundContact.WheelLeft) == (int)GroundContact.WheelLeft)
            {
                WheelLeft.CalculateFrictionForceMoment(ACVelocity_ac, ACAngluarVelocity_ac, ACForce_ac / (float)nGroundContactCount, ForceWheelLeft_ac, mass, dt);
                FF = (WheelLeft.StaticFrictionForce_sf + WheelLeft.KineticFrictionForce_sf + WheelLeft.RollingFrictionForce_sf);
                FF = Vector3.Transform(FF, WheelLeft.qOrientation_sf2wl * WheelLeft.qOrientation_wl2pe);
                FrictionForce += FF;
                FrictionMoment += Vector3.Cross(WheelLeft.vCGWheelDynamicPos_ac, FF);
            }
            if ((eGroundContact & (int)GroundContact.WheelRight) == (int)GroundContact.WheelRight)
            {
                WheelRight.CalculateFrictionForceMoment(ACVelocity_ac, ACAngluarVelocity_ac, ACForce_ac / (float)nGroundContactCount, ForceWheelRight_ac, mass, dt);
                FF = (WheelRight.StaticFrictionForce_sf + WheelRight.KineticFrictionForce_sf + WheelRight.RollingFrictionForce_sf);
                FF = Vector3.Transform(FF, WheelRight.qOrientation_sf2wl * WheelRight.qOrientation_wl2pe);
                FrictionForce += FF;
                FrictionMoment += Vector3.Cross(WheelRight.vCGWheelDynamicPos_ac, FF);
            }
            FrictonForce_ac = FrictionForce;
            FrictionMoment_ac = FrictionMoment;
        }       
     }
}
