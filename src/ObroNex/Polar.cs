/*
 * Stores an aerodynamic polar table, giving lift, drag and moment coefficients against angle of
 * attack for one flap angle, and turns it into smooth curves for lookups. PolarData lays the table
 * out as a flat byte record: a flap angle, four stall angles, then four float lists, each preceded
 * by its count. SetBytes reads that record back in the same order. Polar.Init decodes a record
 * into PolarData and keeps it for re-encoding. FinalizeInit then builds one XNA Curve per
 * coefficient, keyed by angle of attack, and the Get...Coefficient methods evaluate those curves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;

namespace ObroNex
{
    public class PolarData
    {      
        public int nFlapAngle;
        public List<float> AoA = new List<float>();
        public List<float> Cl = new List<float>();
        public List<float> Cd = new List<float>();
        public List<float> Cm = new List<float>();

        public float LowerStallWarningAoA;
        public float UpperStallWarningAoA;
        public float LowerStallAoA;
        public float UpperStallAoA;

        /// <summary>
        /// Size of the record that GetBytes writes: 20 bytes of fixed fields plus, for each list, a
        /// 4-byte count and 4 bytes per value. With 10 entries in each list: 20 + 4 × (4 + 40) =
        /// 196.
        /// </summary>
        public int GetNumberOfBytes()
        {
            int count = 0;
            count += sizeof(int); // nFlapAngle
            count += sizeof(float); // LowerStallWarningAoA
            count += sizeof(float); // UpperStallWarningAoA
            count += sizeof(float); // LowerStallAoA
            count += sizeof(float); // UpperStallAoA

            count += AoA.Count * sizeof(float) + sizeof(int); // count of AoA
            count += Cl.Count * sizeof(float) + sizeof(int); // count of Cl
            count += Cd.Count * sizeof(float) + sizeof(int); // count of Cd
            count += Cm.Count * sizeof(float) + sizeof(int); // count of Cm
            return count;
        }


        /// <summary>
        /// Writes the record into b starting at index, using BitConverter and therefore the
        /// machine's byte order. b must already have GetNumberOfBytes() bytes free from index
        /// onward, or CopyTo throws. The return value is that size, which equals the number of
        /// bytes written.
        /// </summary>
        public int GetBytes(ref byte[] b, int index)
        {
            BitConverter.GetBytes(nFlapAngle).CopyTo(b, index); 
            int count = sizeof(int);
            BitConverter.GetBytes(LowerStallWarningAoA).CopyTo(b, index + count); 
            count += sizeof(float);
            BitConverter.GetBytes(UpperStallWarningAoA).CopyTo(b, index + count); 
            count += sizeof(float);
            BitConverter.GetBytes(LowerStallAoA).CopyTo(b, index + count); 
            count += sizeof(float);
            BitConverter.GetBytes(UpperStallAoA).CopyTo(b, index + count); 
            count += sizeof(float);

            BitConverter.GetBytes(AoA.Count).CopyTo(b, index + count); count += sizeof(int);
            for(int i = 0; i < AoA.Count; i++) {
                BitConverter.GetBytes(AoA[i]).CopyTo(b, index + count);
                count += sizeof(float);
            }
            BitConverter.GetBytes(Cl.Count).CopyTo(b, index + count); count += sizeof(int);
            for(int i = 0; i < Cl.Count; i++) {
                BitConverter.GetBytes(Cl[i]).CopyTo(b, index + count);
                count += sizeof(float);
            }
            BitConverter.GetBytes(Cd.Count).CopyTo(b, index + count); count += sizeof(int);
            for(int i = 0; i < Cd.Count; i++) {
                BitConverter.GetBytes(Cd[i]).CopyTo(b, index + count);
                count += sizeof(float);
            }
            BitConverter.GetBytes(Cm.Count).CopyTo(b, index + count); count += sizeof(int);
            for(int i = 0; i < Cm.Count; i++) {
                BitConverter.GetBytes(Cm[i]).CopyTo(b, index + count);
                count += sizeof(float);
            }
            
        // return number of bytes written
        return GetNumberOfBytes();
        }

        /// <summary>
        /// Reads a record laid out as GetBytes writes it, replacing each list with a new one. It
        /// returns the number of bytes consumed, so a caller can advance index to the next record.
        /// A count of zero or less leaves that list empty, and reading past the end of b throws.
        /// </summary>
        public int SetBytes(ref byte[] b, int index)
        {
            nFlapAngle = BitConverter.ToInt32(b, index); int count = sizeof(int);
            LowerStallWarningAoA = BitConverter.ToSingle(b, index + count); count += sizeof(float);
            UpperStallWarningAoA = BitConverter.ToSingle(b, index + count); count += sizeof(float);
            LowerStallAoA = BitConverter.ToSingle(b, index + count); count += sizeof(float);
            UpperStallAoA = BitConverter.ToSingle(b, index + count); count += sizeof(float);

            int n = BitConverter.ToInt32(b, index + count); count += sizeof(int);
            AoA = new List<float>();
            for(int i = 0; i < n; i++) {
                AoA.Add(BitConverter.ToSingle(b, index + count)); count += sizeof(float);
            }
            n = BitConverter.ToInt32(b, index + count); count += sizeof(int);
            Cl = new List<float>();
            for(int i = 0; i < n; i++) {
                Cl.Add(BitConverter.ToSingle(b, index + count)); count += sizeof(float);
            }
            n = BitConverter.ToInt32(b, index + count); count += sizeof(int);
            Cd = new List<float>();
            for(int i = 0; i < n; i++) {
                Cd.Add(BitConverter.ToSingle(b, index + count)); count += sizeof(float);
            }
            n = BitConverter.ToInt32(b, index + count); count += sizeof(int);
            Cm = new List<float>();
            for(int i = 0; i < n; i++) {
                Cm.Add(BitConverter.ToSingle(b, index + count)); count += sizeof(float);
            }

            return count;
        }
    }

    public class Polar
    {
        private int nFlapAngle;
        /// <summary>
        /// Set by Init and used by GetBytes and GetNumberOfBytes; after the parameterless
        /// constructor it stays null until something assigns it.
        /// </summary>
        public PolarData SavePolarData = null;

        private float maxAoA;
        public float MaxAoA 
        {
            get { return maxAoA; }
            set { maxAoA = value; }
        }

        private float minAoA;
        public float MinAoA 
        {
            get { return minAoA; }
            set { minAoA = value; }
        }

        private Curve PolarCl = new Curve();
        private Curve PolarCd = new Curve();
        private Curve PolarCm = new Curve();

        public Polar(ref byte[] b, int index)
        {
            Init(ref b, index);
        }

        /// <summary>
        /// Leaves the three curves without keys until FinalizeInit runs.
        /// </summary>
        public Polar()
        {
        }

        public void Init(ref byte[] b, int index)
        {
            PolarData localPolarData = new PolarData();

            // Keeping the decoded table lets GetBytes write back the same record that was read.
            localPolarData.SetBytes(ref b, index);
            SavePolarData = localPolarData;

            FinalizeInit(localPolarData);
        }

        public void GetBytes(ref byte[] b, int index)
        {
            SavePolarData.GetBytes(ref b, index);
        }

        public int GetNumberOfBytes()
        {
            return SavePolarData.GetNumberOfBytes();
        }

        /// <summary>
        /// Needs a non-empty AoA list, because Max and Min throw on an empty sequence. Cl, Cd and
        /// Cm must each have at least as many entries as AoA, or ElementAt throws. Keys are
        /// appended to the existing curves, so calling this again adds to the keys already there.
        /// </summary>
        public void FinalizeInit(PolarData PolarData1)
        {
            nFlapAngle = PolarData1.nFlapAngle;
            MaxAoA = PolarData1.AoA.Max();
            MinAoA = PolarData1.AoA.Min();

            for (int i = 0; i < PolarData1.AoA.Count(); i++)
            {
                float ang = PolarData1.AoA.ElementAt(i);
                float val = PolarData1.Cl.ElementAt(i); PolarCl.Keys.Add(new CurveKey(ang, val));
                val = PolarData1.Cd.ElementAt(i); PolarCd.Keys.Add(new CurveKey(ang, val));
                val = PolarData1.Cm.ElementAt(i); PolarCm.Keys.Add(new CurveKey(ang, val));
            }

            // Smooth tangents make each curve bend smoothly between table points instead of
            // joining them with straight segments.
            PolarCl.ComputeTangents(CurveTangent.Smooth);
            PolarCd.ComputeTangents(CurveTangent.Smooth);
            PolarCm.ComputeTangents(CurveTangent.Smooth);
        }

        public int GetFlapAngle()
        {
            return nFlapAngle;
        }

        /// <summary>
        /// Interpolates Cl at the given angle, in the same unit as the AoA table. Outside MinAoA to
        /// MaxAoA, the result depends on the Curve's PreLoop and PostLoop settings, which are left
        /// at their defaults here.
        /// </summary>
        public float GetLiftCoefficient(float AngleofAttack)
        {
            return PolarCl.Evaluate(AngleofAttack);
        }

        public float GetDragCoefficient(float AngleofAttack)
        {
            return PolarCd.Evaluate(AngleofAttack);
        }

        public float GetMomentCoefficient(float AngleofAttack)
        {
            return PolarCm.Evaluate(AngleofAttack);
        }


    }
}
