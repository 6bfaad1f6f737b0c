using Microsoft.Xna.Framework;

namespace FlightAdventure2
{
    /// <summary>
    /// A smooth path in space through points given with their keys (e.g. camera frames), one
    /// XNA Curve per axis. Before the first and after the last key it stays at the end point.
    /// </summary>
    public class Curve3D
    {
        Curve curveX = new Curve();
        Curve curveY = new Curve();
        Curve curveZ = new Curve();

        public void AddPoint(Vector3 point, float time)
        {
            curveX.Keys.Add(new CurveKey(time, point.X));
            curveY.Keys.Add(new CurveKey(time, point.Y));
            curveZ.Keys.Add(new CurveKey(time, point.Z));
        }

        /// <summary>
        /// Smooth (Catmull-Rom) tangents from each point's neighbours, so it must follow the last
        /// AddPoint.
        /// </summary>
        public void SetTangents()
        {
            curveX.ComputeTangents(CurveTangent.Smooth);
            curveY.ComputeTangents(CurveTangent.Smooth);
            curveZ.ComputeTangents(CurveTangent.Smooth);
        }

        public Vector3 GetPointOnCurve(float time)
        {
            return new Vector3(curveX.Evaluate(time), curveY.Evaluate(time), curveZ.Evaluate(time));
        }
    }
}
