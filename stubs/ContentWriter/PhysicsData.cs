// Writes Aircraft\VDData_12.xnb: the P-51's flight-physics records, packed into the pixels of a
// Color texture the way the game reads them back (AircraftObject.GetTextureBytes, then
// Aircraft1.Init), from the readable table Data/P51Mustang.txt. Stands in for the missing data
// tool and content pipeline that made this texture for the original game.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using ObroNex;

namespace ContentWriter
{
    /// <summary>
    /// Packs the P-51's readable flight-physics table into the pixel bytes of the
    /// Aircraft\VDData_12.xnb texture. Read parses the table into elements, named polar sets and
    /// wheels, then Write checks every polar and puts one length-prefixed record per entry of
    /// Records, in that order. Lift elements get their element data, a polar count and the polars;
    /// "Gear" gets the three wheels. The record stream is padded to whole 256-pixel rows, and
    /// within each pixel the first and third bytes are swapped before the texture is written.
    /// </summary>
    static class PhysicsData
    {
        /// <summary>The records in the order Aircraft1.Init reads them.</summary>
        static readonly string[] Records =
        {
            "WingRightFuselageSection", "WingRightFlapSection", "WingRightAileronSection", "WingRightTipSection",
            "WingLeftFuselageSection", "WingLeftFlapSection", "WingLeftAileronSection", "WingLeftTipSection",
            "FuselageMotor", "FuselageCockpit", "FuselageTailStart", "FuselageTailEnd",
            "RightElevatorFuselage", "RightElevatorTip", "LeftElevatorFuselage", "LeftElevatorTip",
            "RudderFuselage", "RudderTip",
            "Gear",
            "Rudder", "Elevator", "RightAileron", "RightFlap", "LeftAileron", "LeftFlap",
            "GearRight", "GearLeft", "GearCenter",
        };

        /// <summary>Records read as PhysicalLiftElement: element data followed by polars.</summary>
        static readonly HashSet<string> LiftElements = new HashSet<string>
        {
            "WingRightFuselageSection", "WingRightFlapSection", "WingRightAileronSection", "WingRightTipSection",
            "WingLeftFuselageSection", "WingLeftFlapSection", "WingLeftAileronSection", "WingLeftTipSection",
            "RightElevatorFuselage", "RightElevatorTip", "LeftElevatorFuselage", "LeftElevatorTip",
            "RudderFuselage", "RudderTip",
        };

        const int TextureWidth = 256;

        class Element
        {
            public ADElementData Data;
            public string Polars;
        }

        public static void Write(Output output, string dataFolder)
        {
            Dictionary<string, Element> elements = new Dictionary<string, Element>();
            Dictionary<string, List<PolarData>> polars = new Dictionary<string, List<PolarData>>();
            Dictionary<string, float[]> wheels = new Dictionary<string, float[]>();
            Read(Path.Combine(dataFolder, "P51Mustang.txt"), elements, polars, wheels);
            foreach (KeyValuePair<string, List<PolarData>> set in polars)
            {
                foreach (PolarData polar in set.Value)
                {
                    if (polar.AoA.Count == 0 || polar.Cl.Count != polar.AoA.Count || polar.Cd.Count != polar.AoA.Count || polar.Cm.Count != polar.AoA.Count)
                        throw new InvalidDataException("P51Mustang.txt: polars " + set.Key + " flap " + polar.nFlapAngle + " needs aoa, cl, cd and cm rows of one length");
                }
            }

            MemoryStream records = new MemoryStream();
            foreach (string name in Records)
            {
                byte[] payload = name == "Gear" ? GearBytes(wheels) : ElementBytes(name, elements, polars);
                records.Write(BitConverter.GetBytes(payload.Length));
                records.Write(payload);
            }
            byte[] data = records.ToArray();

            // The game reads each pixel's bytes as B, G, R, A; the texture holds them as R, G, B, A.
            int rows = (data.Length + TextureWidth * 4 - 1) / (TextureWidth * 4);
            byte[] rgba = new byte[TextureWidth * rows * 4];
            for (int i = 0; i < data.Length; i += 4)
            {
                rgba[i] = data[i + 2];
                rgba[i + 1] = data[i + 1];
                rgba[i + 2] = data[i];
                rgba[i + 3] = data[i + 3];
            }
            output.Write(@"Aircraft\VDData_12.xnb", Xnb.Texture2D(TextureWidth, rows, rgba));
        }

        static byte[] ElementBytes(string name, Dictionary<string, Element> elements, Dictionary<string, List<PolarData>> polars)
        {
            if (!elements.ContainsKey(name))
                throw new InvalidDataException("P51Mustang.txt: no element " + name);
            Element element = elements[name];
            if (LiftElements.Contains(name) != (element.Polars != null))
                throw new InvalidDataException("P51Mustang.txt: " + name + (element.Polars == null ? " needs" : " takes no") + " polars");

            List<PolarData> list = new List<PolarData>();
            if (element.Polars != null)
            {
                if (!polars.ContainsKey(element.Polars) || polars[element.Polars].Count == 0)
                    throw new InvalidDataException("P51Mustang.txt: no polars " + element.Polars);
                list = polars[element.Polars];
            }

            int size = element.Data.GetNumberOfBytes();
            if (element.Polars != null)
            {
                size += 4;
                foreach (PolarData polar in list)
                    size += polar.GetNumberOfBytes();
            }
            byte[] b = new byte[size];
            int index = element.Data.GetBytes(ref b, 0);
            if (element.Polars != null)
            {
                BitConverter.GetBytes(list.Count).CopyTo(b, index);
                index += 4;
                foreach (PolarData polar in list)
                    index += polar.GetBytes(ref b, index);
            }
            return b;
        }

        static byte[] GearBytes(Dictionary<string, float[]> wheels)
        {
            foreach (string wheel in new[] { "Left", "Right", "Center" })
            {
                if (!wheels.ContainsKey(wheel))
                    throw new InvalidDataException("P51Mustang.txt: no wheel " + wheel);
            }
            float[] l = wheels["Left"], r = wheels["Right"], c = wheels["Center"];
            Gear3WData gear = new Gear3WData();
            gear.vDesignCoordinatesWheelLeft_ac = new Vector3(l[0], l[1], l[2]);
            gear.vDesignCoordinatesWheelRight_ac = new Vector3(r[0], r[1], r[2]);
            gear.vDesignCoordinatesWheelCenter_ac = new Vector3(c[0], c[1], c[2]);
            gear.RadiusWheelLeft = l[3]; gear.RadiusWheelRight = r[3]; gear.RadiusWheelCenter = c[3];
            gear.MassWheelLeft = l[4]; gear.MassWheelRight = r[4]; gear.MassWheelCenter = c[4];
            gear.WidthWheelLeft = l[5]; gear.WidthWheelRight = r[5]; gear.WidthWheelCenter = c[5];
            gear.vDCShockAbsorberWheelLeftUpper_ac = new Vector3(l[6], l[7], l[8]);
            gear.vDCShockAbsorberWheelLeftLower_ac = new Vector3(l[9], l[10], l[11]);
            gear.vDCShockAbsorberWheelRightUpper_ac = new Vector3(r[6], r[7], r[8]);
            gear.vDCShockAbsorberWheelRightLower_ac = new Vector3(r[9], r[10], r[11]);
            gear.vDCShockAbsorberWheelCenterUpper_ac = new Vector3(c[6], c[7], c[8]);
            gear.vDCShockAbsorberWheelCenterLower_ac = new Vector3(c[9], c[10], c[11]);

            byte[] b = new byte[gear.GetNumberOfBytes()];
            gear.GetBytes(ref b, 0);
            return b;
        }

        /// <summary>
        /// Reads the table: "element", "wheel", "polars" (starts a named set), "polar" (starts one
        /// polar of that set) and its "aoa", "cl", "cd" and "cm" rows. '#' starts a comment.
        /// </summary>
        static void Read(string path, Dictionary<string, Element> elements, Dictionary<string, List<PolarData>> polars, Dictionary<string, float[]> wheels)
        {
            List<PolarData> set = null;
            PolarData polar = null;
            string[] lines = File.ReadAllLines(path);
            for (int n = 0; n < lines.Length; n++)
            {
                string line = lines[n];
                int comment = line.IndexOf('#');
                if (comment >= 0)
                    line = line.Substring(0, comment);
                string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0)
                    continue;
                string where = path + ":" + (n + 1) + ": ";

                switch (f[0])
                {
                    case "element":
                        if (f.Length != 17 && f.Length != 18)
                            throw new InvalidDataException(where + "an element has a name, 15 numbers and maybe a polar set");
                        float[] v = Numbers(f, 2, 15, where);
                        ADElementData d = new ADElementData();
                        d.fMass = v[0];
                        d.DimensionX = v[1]; d.DimensionY = v[2]; d.DimensionZ = v[3];
                        d.vDesignCoordinates_ac = new Vector3(v[4], v[5], v[6]);
                        d.vDCAerodynamicCenter_ac = new Vector3(v[7], v[8], v[9]);
                        d.fAngleOfIncidence = v[10];
                        d.fDihedralAngle = v[11];
                        d.fChordlength = v[12];
                        d.dReferenceSurface = v[13];
                        d.Span = v[14];
                        if (d.fMass <= 0 || d.DimensionX <= 0 || d.DimensionY <= 0 || d.DimensionZ <= 0)
                            throw new InvalidDataException(where + "mass and dimensions must be above 0");
                        elements.Add(f[1], new Element { Data = d, Polars = f.Length == 18 ? f[17] : null });
                        break;
                    case "wheel":
                        if (f.Length != 14)
                            throw new InvalidDataException(where + "a wheel has a name and 12 numbers");
                        wheels.Add(f[1], Numbers(f, 2, 12, where));
                        break;
                    case "polars":
                        if (f.Length != 2)
                            throw new InvalidDataException(where + "polars takes a name");
                        set = new List<PolarData>();
                        polars.Add(f[1], set);
                        polar = null;
                        break;
                    case "polar":
                        if (set == null || f.Length != 6)
                            throw new InvalidDataException(where + "a polar follows a polars line and has a flap angle and 4 stall angles");
                        polar = new PolarData();
                        polar.nFlapAngle = int.Parse(f[1], CultureInfo.InvariantCulture);
                        float[] s = Numbers(f, 2, 4, where);
                        polar.LowerStallWarningAoA = s[0];
                        polar.UpperStallWarningAoA = s[1];
                        polar.LowerStallAoA = s[2];
                        polar.UpperStallAoA = s[3];
                        foreach (PolarData other in set)
                        {
                            if (other.nFlapAngle == polar.nFlapAngle)
                                throw new InvalidDataException(where + "flap angle " + polar.nFlapAngle + " twice in one set");
                        }
                        set.Add(polar);
                        break;
                    case "aoa":
                    case "cl":
                    case "cd":
                    case "cm":
                        if (polar == null)
                            throw new InvalidDataException(where + f[0] + " outside a polar");
                        List<float> row = f[0] == "aoa" ? polar.AoA : f[0] == "cl" ? polar.Cl : f[0] == "cd" ? polar.Cd : polar.Cm;
                        row.AddRange(Numbers(f, 1, f.Length - 1, where));
                        if (f[0] != "aoa" && row.Count != polar.AoA.Count)
                            throw new InvalidDataException(where + f[0] + " needs one value per angle of attack");
                        break;
                    default:
                        throw new InvalidDataException(where + "unknown line " + f[0]);
                }
            }
        }

        static float[] Numbers(string[] f, int start, int count, string where)
        {
            float[] v = new float[count];
            for (int i = 0; i < count; i++)
            {
                if (!float.TryParse(f[start + i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                    throw new InvalidDataException(where + "not a number: " + f[start + i]);
            }
            return v;
        }
    }
}
