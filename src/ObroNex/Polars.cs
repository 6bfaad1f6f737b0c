using System;
using System.Collections.Generic;
using System.Linq;

namespace ObroNex
{
    /// <summary>
    /// Class representing Polars, this class has to Get Coefficients by Wing Flap and AoA
    /// This class also initializes and retrieves Polars
    /// </summary>
    public class Polars
    {
        /// <summary>
        /// Enum defining Stall Warnings for GetCoefficients Function
        /// </summary>
        public enum EStallWarning
        {
            None,       //No Warning
            PreStall,   //Pre-Stall Warning
            Stall       //Stall Warning
        }
        /// <summary>
        /// List of Lower Polars, as the Polars are listed in order
        /// </summary>
        List<Polar> LowerPolars = new List<Polar>();
        /// <summary>
        /// List of Upper Polars, as the Polars are listed in order
        /// </summary>
        List<Polar> UpperPolars = new List<Polar>();
        /// <summary>
        /// Dictionary of Calculated Polars, looked up by Wing Flap Angle
        /// </summary>
        Dictionary<Int32, Polar> CalcPolars = new Dictionary<Int32, Polar>();
        /// <summary>
        /// List of Unprocessed Polars
        /// </summary>
        List<Polar> SavePolars = new List<Polar>();
        /// <summary>
        /// List of Wing Flap Angles
        /// </summary>
        List<Int32> PolarsFlapAngle = new List<Int32>();
        /// <summary>
        /// Minimum Wing Flap Angle
        /// </summary>
        Int32 MinFlapAngle = 0;
        /// <summary>
        /// Maximum Wing Flap Angle
        /// </summary>
        Int32 MaxFlapAngle = 0;
        /// <summary>
        /// Upper Polar, for Calculation Result
        /// </summary>
        Polar UpperPolar = new Polar();
        /// <summary>
        /// Lower Polar, for Calculation Result
        /// </summary>
        Polar LowerPolar = new Polar();
        /// <summary>
        /// Random Number Generator
        /// </summary>
        Random Rand = new Random();

        /// <summary>
        /// Initialize Polars
        /// </summary>
        /// <param name="b">Polar Data</param>
        /// <param name="index">where to start reading</param>
        public void Init(ref Byte []b, Int32 index)
        {
            // Layout read here is a 4-byte polar count followed by each polar's bytes back to
            // back. Offsets are relative to index.
            Int32 polarCount = 0, pIndex = 0;
            polarCount = BitConverter.ToInt32(b, index);
            pIndex += 4;

            for (Int32 i = 0; i < polarCount; i++)
            {
                Polar p = new Polar(ref b, index + pIndex);
                // Flap angles must be unique, because Dictionary.Add throws on a repeated key.
                CalcPolars.Add(p.GetFlapAngle(), p);
                PolarsFlapAngle.Add(p.GetFlapAngle());
                SavePolars.Add(p);
                pIndex += p.GetNumberOfBytes();
            }

            // Must run after all polars are added, since it builds the per-degree lookup lists
            // from them.
            FinalizeInit();
        }
        /// <summary>
        /// Get Polar Data as Byte Array
        /// </summary>
        /// <param name="b">Byte Array to write to</param>
        /// <param name="index">where to start writing</param>
        public void GetBytes(ref Byte[] b, Int32 index)
        {
            // Writes the same layout Init reads: the count, then each polar in list order. The
            // array must hold at least GetNumberOfBytes() bytes from index.
            BitConverter.GetBytes(SavePolars.Count).CopyTo(b, index);
            Int32 bIndex = 4;

            for (Int32 i = 0; i < SavePolars.Count; i++)
            {
                SavePolars[i].GetBytes(ref b, index + bIndex);
                bIndex += SavePolars[i].GetNumberOfBytes();
            }
        }
        /// <summary>
        /// Get Number of Bytes needed for GetBytes
        /// </summary>
        /// <returns>Number of Bytes</returns>
        public Int32 GetNumberOfBytes()
        {
            // Starts at 4 for the count prefix written by GetBytes.
            Int32 b = 4;

            for (Int32 i = 0; i < SavePolars.Count; i++)
            {
                b += SavePolars[i].GetNumberOfBytes();
            }

            return b;
        }
        /// <summary>
        /// Finalize Initialization of Polars
        /// </summary>
        public void FinalizeInit()
        {
            Int32 count, min, max;
            // Sorting is required because the lookup lists assume ascending flap angles.
            PolarsFlapAngle.Sort();
            // At least one polar is needed, or the count - 1 index below throws.
            count = PolarsFlapAngle.Count();

            // Builds one entry per whole degree from the minimum flap angle, holding the nearest
            // table at or below that degree. For tables at 0, 10 and 30 this gives 10 copies of 0,
            // then 20 copies of 10, then the 30 table added below, for 31 entries.
            for (Int32 i = 0; i < count - 1; i++)
            {
                min = PolarsFlapAngle[i];
                max = PolarsFlapAngle[i + 1];

                for (Int32 j = min; j < max; j++)
                {
                    LowerPolars.Add(CalcPolars[PolarsFlapAngle[i]]);
                }
            }
            LowerPolars.Add(CalcPolars[PolarsFlapAngle[count - 1]]);

            // Mirror of LowerPolars, holding the nearest table above each degree. For tables at 0,
            // 10 and 30 this gives one 0, then 10 copies of 10, then 20 copies of 30, for 31
            // entries. Both lists are indexed by flap minus MinFlapAngle.
            UpperPolars.Add(CalcPolars[PolarsFlapAngle[0]]);
            for (Int32 i = 1; i < count; i++)
            {
                min = PolarsFlapAngle[i - 1];
                max = PolarsFlapAngle[i];

                for (Int32 j = min; j < max; j++)
                {
                    UpperPolars.Add(CalcPolars[PolarsFlapAngle[i]]);
                }
            }

            MinFlapAngle = PolarsFlapAngle.Min();
            MaxFlapAngle = PolarsFlapAngle.Max();
        }
        /// <summary>
        /// Get Coefficients
        /// </summary>
        /// <param name="Cl">Return Value for Coefficient of Lift</param>
        /// <param name="Cd">Return Value for Coefficient of Drag</param>
        /// <param name="Cm">Return Value for Coefficient of Moment</param>
        /// <param name="eStallWarning">Return Value for Stall Warning</param>
        /// <param name="AngleOfAttack">Angle of Attack in Radians</param>
        /// <param name="Flap">Wing Flap Angle in Degrees</param>
        public void GetCoefficients(out Single Cl, out Single Cd, out Single Cm, out EStallWarning eStallWarning, Single AngleOfAttack, Single Flap)
        {
            // Clamping keeps the index in GetUpperLowerPolar inside the lookup lists.
            Single fFlap = CheckFlapAngle(Flap);
            eStallWarning = EStallWarning.None;
            // fT stays 0 when the flap lands on a table angle, so the blends below use only that
            // table.
            Double fT = 0.0;

            GetUpperLowerPolar(ref fT, fFlap);

            // A stall returns fixed values and skips the pre-stall check.
            if (CheckStall(ref fT, ref AngleOfAttack))
            {
                eStallWarning = EStallWarning.Stall;
                Cl = 0.0f;
                Cm = 0.0f;
                Cd = 0.02f;
                return;
            }

            if (CheckPreStall(ref fT, ref AngleOfAttack)) 
            {
                eStallWarning = EStallWarning.PreStall;
            }

            Cl = (Single)(LowerPolar.GetLiftCoefficient(AngleOfAttack) + (UpperPolar.GetLiftCoefficient(AngleOfAttack) - LowerPolar.GetLiftCoefficient(AngleOfAttack)) * fT);
            Cd = (Single)(LowerPolar.GetDragCoefficient(AngleOfAttack) + (UpperPolar.GetDragCoefficient(AngleOfAttack) - LowerPolar.GetDragCoefficient(AngleOfAttack)) * fT);
            // The blended drag is halved before it is returned.
            Cd = Cd / 2.0f;
            Cm = (Single)(LowerPolar.GetMomentCoefficient(AngleOfAttack) + (UpperPolar.GetMomentCoefficient(AngleOfAttack) - LowerPolar.GetMomentCoefficient(AngleOfAttack)) * fT);
        }
        /// <summary>
        /// Get Upper and Lower Polar for Interpolation by Flap Angle
        /// </summary>
        /// <param name="fT">Interpolation factor to Upper Polar</param>
        /// <param name="Flap">Wing Flap Angle</param>
        private void GetUpperLowerPolar(ref Double fT, Single Flap)
        {
            // Convert.ToInt32 rounds to the nearest whole degree, so flaps within half a degree of
            // a table angle use that table alone.
            Int32 Temp = Convert.ToInt32(Flap);

            if (CalcPolars.ContainsKey(Temp))
            {
                UpperPolar = CalcPolars[Temp];
                LowerPolar = CalcPolars[Temp];
                return;
            }

            // Example with tables at 0, 10 and 30 and a flap of 14: index 14 gives lower 10 and
            // upper 30, so fT = |10 - 14| / |30 - 10| = 0.2.
            Int32 Index = Temp - MinFlapAngle;
            UpperPolar = UpperPolars[Index];
            LowerPolar = LowerPolars[Index];
            // The divisor is not zero here, because an exact table angle has already returned
            // above.
            fT = (Math.Abs((Double)(LowerPolar.GetFlapAngle() - Flap)) / Math.Abs((Double)(UpperPolar.GetFlapAngle() - LowerPolar.GetFlapAngle())));
        }
        /// <summary>
        /// Check Flap Angle for valid Range
        /// </summary>
        /// <param name="Flap">Wing Flap Angle</param>
        /// <returns>Wing Flap Angle within Range</returns>
        private Single CheckFlapAngle(Single Flap)
        {
            if (Flap < MinFlapAngle) { return (Single)MinFlapAngle; }
            if (Flap > MaxFlapAngle) { return (Single)MaxFlapAngle; }

            return Flap;
        }
        /// <summary>
        /// Check for Stall Situation
        /// </summary>
        /// <param name="fT">Interpolation Factor between Upper and Lower Polar</param>
        /// <param name="AoA">Angle of Attack</param>
        /// <returns>True if stall</returns>
        private Boolean CheckStall(ref Double fT, ref Single AoA)
        {
            Single LowerStalled, UpperStalled;

            // Stall limits are blended between the two tables with the same fT as the
            // coefficients. A stall is an AoA outside the range between the two limits.
            LowerStalled = (Single)(LowerPolar.SavePolarData.LowerStallAoA + (UpperPolar.SavePolarData.LowerStallAoA - LowerPolar.SavePolarData.LowerStallAoA) * fT);
            UpperStalled = (Single)(LowerPolar.SavePolarData.UpperStallAoA + (UpperPolar.SavePolarData.UpperStallAoA - LowerPolar.SavePolarData.UpperStallAoA) * fT);
            if ((AoA < LowerStalled) || (AoA > UpperStalled)) { return true; }
            return false;
        }
        /// <summary>
        /// Check for PreStall Situation
        /// </summary>
        /// <param name="fT">Interpolation Factor between Upper and Lower Polar</param>
        /// <param name="AoA">Angle of Attack</param>
        /// <returns>True if PreStall</returns>
        private Boolean CheckPreStall(ref Double fT, ref Single AoA)
        {
            Single LowerStalled, UpperStalled;

            // The warning range is checked only when the AoA is not stalled. It gives a warning
            // only if it lies inside the stall limits.
            LowerStalled = (Single)(LowerPolar.SavePolarData.LowerStallWarningAoA + (UpperPolar.SavePolarData.LowerStallWarningAoA - LowerPolar.SavePolarData.LowerStallWarningAoA) * fT);
            UpperStalled = (Single)(LowerPolar.SavePolarData.UpperStallWarningAoA + (UpperPolar.SavePolarData.UpperStallWarningAoA - LowerPolar.SavePolarData.UpperStallWarningAoA) * fT);
            if ((AoA < LowerStalled) || (AoA > UpperStalled)) { return true; }
            return false;
        }
    }
}
