/*
 * Keeps fixed-size ring buffers of recent samples for smoothing: four classes return the mean of
 * the last N floats, quaternion components or vector components, and one returns the sample added
 * N calls earlier. Each averaging class keeps a running sum by subtracting the value being
 * overwritten and adding the new one, and recomputes that sum from the stored samples each time
 * the write position wraps to zero. The divisor grows with the number of values added until the
 * buffer is full and then stays at its length. A caller adds one value per update and can read
 * AverageValue or BufferValue at any time; an empty buffer returns zero or the identity.
 */
using Microsoft.Xna.Framework;


namespace FlightAdventure2
{
    /// <summary>
    /// Mean of the most recent values, at most as many as the constructor's count. Example with a
    /// length of 4: adding 2, 4, 6 gives sum 12 over 3 samples, average 4; adding 8 wraps and
    /// re-sums to 20, average 5; adding 10 then replaces the 2, sum 28, average 7.
    /// </summary>
    public class RollingAverage
    {
        private float[] sampleValues;
        /// <summary>
        /// Number of slots filled so far; it rises with currentPosition until the first wrap and
        /// then stays at the array length, which makes it the divisor for the average.
        /// </summary>
        private int sampleCount;
        private float valueSum;
        /// <summary>
        /// Index of the slot the next value overwrites; before the first wrap it also equals the
        /// count of values added.
        /// </summary>
        private int currentPosition;

        /// <summary>
        /// The parameter sets only the array length, while the sampleCount field starts at zero. A
        /// length of zero makes the first AddValue index out of range, so at least 1 is required.
        /// </summary>
        public RollingAverage(int sampleCount)
        {
            this.sampleValues = new float[sampleCount];
        }

        public void AddValue(float newValue)
        {
            
            // Subtracting the old slot value before storing the new one keeps valueSum equal to
            // the sum of all slots without a full pass; unfilled slots hold zero and subtract
            // nothing.
            this.valueSum -= this.sampleValues[this.currentPosition];
            this.valueSum += newValue;
            this.sampleValues[this.currentPosition] = newValue;

            this.currentPosition++;

            if (this.currentPosition > this.sampleCount)
                this.sampleCount = this.currentPosition;

            // On wrap the sum is rebuilt from the stored values, which discards rounding error
            // built up by the repeated subtract-and-add.
            if (this.currentPosition >= this.sampleValues.Length)
            {
                this.currentPosition = 0;
                this.valueSum = 0;
                float tmp;
                foreach (float f in this.sampleValues)
                {
                    tmp = f;
                    valueSum += tmp;
                }
            }
        }

        public float AverageValue
        {
            get
            {
                // No value added yet: return 0 instead of dividing by zero.
                if (this.sampleCount == 0)
                    return 0;

                return this.valueSum / this.sampleCount;
            }
        }
    }

    /// <summary>
    /// Component-wise running mean of quaternions, using the same ring-buffer and re-summing scheme
    /// as RollingAverage with four parallel arrays. The result is the plain mean of X, Y, Z and W
    /// and is not normalized here, so its length can be below one.
    /// </summary>
    public class QuaternionAverage
    {
        private float[] X;
        private float[] Y;
        private float[] Z;
        private float[] W;
        private int sampleCount;
        private float valueSumX;
        private float valueSumY;
        private float valueSumZ;
        private float valueSumW;
        private int currentPosition;

        /// <summary>
        /// All four arrays share the parameter's length; only the X array's length decides when
        /// AddValue wraps.
        /// </summary>
        public QuaternionAverage(int sampleCount)
        {
            this.X = new float[sampleCount];
            this.Y = new float[sampleCount];
            this.Z = new float[sampleCount];
            this.W = new float[sampleCount];
        }

        public void AddValue(Quaternion newValue)
        {

            this.valueSumX -= this.X[this.currentPosition];
            this.valueSumX += newValue.X;
            this.X[this.currentPosition] = newValue.X;

            this.valueSumY -= this.Y[this.currentPosition];
            this.valueSumY += newValue.Y;
            this.Y[this.currentPosition] = newValue.Y;

            this.valueSumZ -= this.Z[this.currentPosition];
            this.valueSumZ += newValue.Z;
            this.Z[this.currentPosition] = newValue.Z;

            this.valueSumW -= this.W[this.currentPosition];
            this.valueSumW += newValue.W;
            this.W[this.currentPosition] = newValue.W;

            this.currentPosition++;
            if (this.currentPosition > this.sampleCount)
                this.sampleCount = this.currentPosition;

            if (this.currentPosition >= this.X.Length)
            {
                this.currentPosition = 0;

                this.valueSumX = 0;
                this.valueSumY = 0;
                this.valueSumZ = 0;
                this.valueSumW = 0;

                float tmp;
                foreach (float f in this.X)
                {
                    tmp = f;
                    valueSumX += tmp;
                }

                foreach (float f in this.Y)
                {
                    tmp = f;
                    valueSumY += tmp;
                }

                foreach (float f in this.Z)
                {
                    tmp = f;
                    valueSumZ += tmp;
                }

                foreach (float f in this.W)
                {
                    tmp = f;
                    valueSumW += tmp;
                }
            }
        }

        public Quaternion AverageValue
        {
            get
            {
                // The identity quaternion, meaning no rotation, is the result for an empty buffer.
                if (this.sampleCount == 0)
                    return Quaternion.Identity;

                return new Quaternion(this.valueSumX / this.sampleCount, this.valueSumY / this.sampleCount, this.valueSumZ / this.sampleCount, this.valueSumW / this.sampleCount);
            }
        }
    }

    /// <summary>
    /// Component-wise mean of the last Vector3 samples with the same scheme as RollingAverage; an
    /// empty buffer returns Vector3.Zero.
    /// </summary>
    public class Vector3Average
    {
        private float[] X;
        private float[] Y;
        private float[] Z;
        private int sampleCount;
        private float valueSumX;
        private float valueSumY;
        private float valueSumZ;
        private int currentPosition;

        public Vector3Average(int sampleCount)
        {
            this.X = new float[sampleCount];
            this.Y = new float[sampleCount];
            this.Z = new float[sampleCount];
        }

        public void AddValue(Vector3 newValue)
        {

            this.valueSumX -= this.X[this.currentPosition];
            this.valueSumX += newValue.X;
            this.X[this.currentPosition] = newValue.X;

            this.valueSumY -= this.Y[this.currentPosition];
            this.valueSumY += newValue.Y;
            this.Y[this.currentPosition] = newValue.Y;

            this.valueSumZ -= this.Z[this.currentPosition];
            this.valueSumZ += newValue.Z;
            this.Z[this.currentPosition] = newValue.Z;

            this.currentPosition++;
            if (this.currentPosition > this.sampleCount)
                this.sampleCount = this.currentPosition;

            if (this.currentPosition >= this.X.Length)
            {
                this.currentPosition = 0;

                this.valueSumX = 0;
                this.valueSumY = 0;
                this.valueSumZ = 0;
                
                float tmp;
                foreach (float f in this.X)
                {
                    tmp = f;
                    valueSumX += tmp;
                }

                foreach (float f in this.Y)
                {
                    tmp = f;
                    valueSumY += tmp;
                }

                foreach (float f in this.Z)
                {
                    tmp = f;
                    valueSumZ += tmp;
                }
            }
        }

        public Vector3 AverageValue
        {
            get
            {
                if (this.sampleCount == 0)
                    return Vector3.Zero;

                return new Vector3(this.valueSumX / this.sampleCount, this.valueSumY / this.sampleCount, this.valueSumZ / this.sampleCount);
            }
        }
    }

    /// <summary>
    /// Same behavior as RollingAverage for a single float, with differently named fields.
    /// </summary>
    public class FloatAverage
    {
        private float[] X;
        private int sampleCount;
        private float valueSumX;
        private int currentPosition;

        public FloatAverage(int sampleCount)
        {
            this.X = new float[sampleCount];
        }

        public void AddValue(float newValue)
        {

            this.valueSumX -= this.X[this.currentPosition];
            this.valueSumX += newValue;
            this.X[this.currentPosition] = newValue;

            this.currentPosition++;
            if (this.currentPosition > this.sampleCount)
                this.sampleCount = this.currentPosition;

            if (this.currentPosition >= this.X.Length)
            {
                this.currentPosition = 0;
                this.valueSumX = 0;
                float tmp;
                foreach (float f in this.X)
                {
                    tmp = f;
                    valueSumX += tmp;
                }
            }
        }

        public float AverageValue
        {
            get
            {
                if (this.sampleCount == 0)
                    return 0;

                return this.valueSumX / this.sampleCount;
            }
        }
    }

    /// <summary>
    /// Delay line: stores values in a ring and returns the one written as many calls ago as the
    /// buffer length. Example with length 3: after 1 and 2 the next slot is still 0, so BufferValue
    /// is 0; after 3 the position wraps and it returns 1; after 4 it returns 2.
    /// </summary>
    public class FloatBuffer
    {
        private float[] values;
        private int sampleCount;
        private int currentPosition;

        public FloatBuffer(int sampleCount)
        {
            this.values = new float[sampleCount];
        }

        public void AddValue(float newValue)
        {
            // Overwrites the oldest value; no sum is kept because nothing is averaged.
            this.values[this.currentPosition] = newValue;

            this.currentPosition++;

            if (this.currentPosition > this.sampleCount)
                this.sampleCount = this.currentPosition;

            if (this.currentPosition >= this.values.Length)
            {
                this.currentPosition = 0;
            }
        }

        public float BufferValue
        {
            get
            {
                // Returns 0 before any value is added; until the buffer has filled, the slot read
                // still holds its default zero as well.
                if (this.sampleCount == 0)
                    return 0;

                // currentPosition points at the slot the next AddValue will overwrite, which once
                // the buffer is full holds the oldest stored value.
                int tempCurrentPosition = this.currentPosition;
                return this.values[tempCurrentPosition];
            }
        }
    }
}
