using System;
using System.Numerics;

namespace Functions
{
    /// <summary>
    /// Function class to calculate the dynamic attack and release times
    /// </summary>
    public class Function
    {
        /// <summary>
        /// Formula to use
        /// </summary>
        public enum Formula { Line, Sine, onePerX, Hybrid };
        private float _startVal;
        private float _endVal;
        private float _length;
        private float _power2;
        private Formula _f;
        private bool _limitControl;
        private float _power = 0.5f;

        /// <summary>
        /// Constructor for the Function class
        /// </summary>
        /// <remarks>
        /// Power is used to adjust the "speed" of the lower values that are mostly nearest the beginning of the sample.
        /// For 1/x functions you should only use smaller values as the reduction would be much faster with already low values for power.
        /// For sinus functions power can be larger as the little steps at the start are mostly needed.
        /// </remarks>
        /// <param name="f">The base formula type</param>
        /// <param name="start">Beginning value at x = 0</param>
        /// <param name="end">Ending value for x-> length</param>
        /// <param name="length">The total x value where the function should have reached end</param>
        /// <param name="power">The power which determines how fast the values will change</param>
        /// <param name="power2">Second power value for on top or even separate control </param>
        /// <param name="limitControl">Use only one power value which determines how much information is added to the function</param>
        public Function(Formula f, float start, float end, float length, float power =0.5f, float power2= 0f, bool limitControl = false)
        {
            _f = f;
            _startVal = start;
            _endVal = end;
            _length = length;
            _power = power;
            _power2 = power2;
            _limitControl = limitControl;
        }

        /// <summary>
        /// The function (Sine, ...)
        /// </summary>
        public Formula Type
        {
            get { return _f; }
            set { _f = value; }
        }

        /// <summary>
        /// Starting Value for f = 0
        /// </summary>
        public float Start
        {
            get { return _startVal; }
            set { _startVal = value; }
        }

        /// <summary>
        /// Ending Value for f = Length
        /// </summary>
        public float End
        {
            get { return _endVal; }
            set { _endVal = value; }
        }

        /// <summary>
        /// Total length to reach end
        /// </summary>
        /// <remarks>Is equal to attack or release sample count</remarks>
        public float Length
        {
            get { return _length; }
            set { _length = value; }
        }

        /// <summary>
        /// Power of the function
        /// </summary>
        public float Power
        {
            get { return _power; }
            set { _power = value; }
        }

        /// <summary>
        /// Power2 if used 
        /// </summary>
        public float Power2
        {
            get { return _power2; }
            set { _power2 = value; }
        }

        /// <summary>
        /// Use limit power setting. True means that only one value controls the whole function, false means that the two of them are use simultaneously
        /// </summary>
        public bool LimitControl
        {
            get { return _limitControl; }
            set { _limitControl = value; }
        }

        /// <summary>
        /// Calculate the actual value
        /// </summary>
        /// <param name="val">x-Value (sample) where the y-value is to be calculated</param>
        /// <returns>y-Value</returns>
        public float Value(float val)
        {
            // A flat curve, a zero length, or an infinite or NaN input all give End without
            // entering a formula.
            if ((_startVal == _endVal) || (_length == 0) || float.IsInfinity(val) || float.IsNaN(val))
                return _endVal;
            switch (_f)
            {
                case Formula.Line:
                    return LinearValue(val);
                    
                case Formula.Sine:
                    return sineValue(val);

                case Formula.onePerX:
                    return onePerXValue(val);

                case Formula.Hybrid:
                    return hybridValue(val);

            }
            // Reached only for a Formula value outside the enum.
            return 0f;
        }

        private float LinearValue(float f)
        {
            // val is a fraction of Length: 0 is the start, and 1 or more gives End. Negative input
            // also gives End.
            f = f * _length;
            if (_length > 0 && f < _length && f >= 0)
            {
                if (_limitControl)
                {
                    // Example: Start 1, End 0, Length 100, val 0.5 gives f = 50, slope -0.01 and a
                    // result of 0.5.
                    float steigung = (_endVal - _startVal) / _length;
                    return (_startVal + steigung * f);
                }
                else
                {
                    // The slope comes from Power, not from Start and End: Power 0.5 gives 5 per
                    // sample, negated for falling curves. Power2 shifts the start point. Results
                    // are not limited to the Start to End range.
                    float steigung = _power * 10;
                    if (_startVal > _endVal)
                        steigung = steigung * -1;
                    return (_startVal + steigung * (f-_power2));
                }
            }
            return _endVal;

        }
        private float xSquaredValue(float f)
        {
            f = f * _length;
            float faktor = (float)(Math.Pow(_power * 1000, 3) / (Math.Pow(1000, 3) / 10));
            if (_length > 0 && f < _length && f >= 0 && faktor > 0 && _startVal != _endVal)
            {
                Complex expo = _length / Complex.Pow(_endVal - _startVal, 1d / faktor);
                Complex r = _startVal + Complex.Pow(f / expo, faktor);
                float ret = (float)r.Real;

                if (ret < 0)
                {
                    return onePerXValue(f);
                }
                return ret;
            }
            return _endVal;

        }

        private float onePerXValue(float f)
        {
            f = f * _length;
            // faktor = Power³ × 10, e.g. Power 0.5 gives 1.25. The tiny offset keeps faktor above
            // zero when Power is 0.
            float faktor = (float)(Math.Pow((_power + 0.0000001) * 1000, 3) / (Math.Pow(1000, 3) / 10));
            if (_length > 0 && f < _length && f >= 0)
            {
                // x1 is a root of A·x² + A(s+e)·x + A·e·s + e − s = 0, with A = Length^faktor, s =
                // Start and e = End. This makes the curve below equal Start at f = 0 and End at f
                // = Length.
                double p = -(_startVal + _endVal) * Math.Pow(_length, faktor);
                // The complex square root avoids NaN when the discriminant is negative; only the
                // real part is returned.
                Complex d = Complex.Sqrt(Math.Pow(Math.Pow(_length, faktor) * (_startVal + _endVal), 2) - (4 * Math.Pow(_length, faktor) * (_endVal * _startVal * Math.Pow(_length, faktor) + _endVal - _startVal)));
                double a = 2 * Math.Pow(_length, faktor);
                Complex x1 = (p + d) / (Complex)a;
                // Power2 delays the curve by that many samples.
                Complex r1 = 1 / ((Complex)Math.Pow(f-_power2, faktor) + 1 / ((Complex)_startVal + x1)) - x1;

                return (float)r1.Real;
            }
            return _endVal;

        }

        private float onePerXValue2(float f)
        {
            f = f * _length;
            float faktor = (float)(Math.Pow(_power * 1000, 3) / (Math.Pow(1000, 3) / 10));
            if (_length > 0 && f < _length && f >= 0)
            {
                // Same construction as onePerXValue, but without the Power2 shift or the offset on
                // Power.
                double p = -(_startVal + _endVal) * Math.Pow(_length, faktor);
                Complex d = Complex.Sqrt(Math.Pow(Math.Pow(_length, faktor) * (_startVal + _endVal), 2) - (4 * Math.Pow(_length, faktor) * (_endVal * _startVal * Math.Pow(_length, faktor) + _endVal - _startVal)));
                double a = 2 * Math.Pow(_length, faktor);
                Complex x1 = (p + d) / (Complex)a;
                Complex r1 = 1 / ((Complex)Math.Pow(f, faktor) + 1 / ((Complex)_startVal + x1)) - x1;

                return (float)r1.Real;
            }
            return _endVal;

        }

        private float sineValue(float f)
        {
            if (_limitControl)
            {
                double e = (_endVal - _startVal);
                double t = f;

                // Raised cosine on the fraction val itself, not scaled by Length: val 0 gives
                // Start, 0.5 the midpoint, 1 End.
                float a = (float)(1-Math.Cos(t * Math.PI)) / 2;

                return (float)(_startVal + e * a);

            }
            else
            {
                float add = _power2;
                // Power2 is a delay in fraction units; at or below it the value stays at Start.
                if (_length > 0 && f <= add)
                    return _startVal;
                if (_length > 0 && f < 1 && f >= 0)
                {
                    // faktor = (1 − Power)³ × 100. Power 0.5 gives 12.5, so t reaches π at about
                    // 0.2 past the delay and End is returned from there. Power 1 gives a
                    // multiplier of 3, so the curve is cut off at val 1 before it reaches π.
                    float faktor = (float)(Math.Pow((1 - _power) * 1000, 3) / (Math.Pow(1000, 3) / 100));
                    f = (f - add) * (3f + faktor * 1f);
                    double e = (_endVal - _startVal);
                    double t = f;
                    float a = (float)(1-Math.Cos(t)) / 2;

                    if (t >= Math.PI)
                        return _endVal;
                    return (float)(_startVal + e * a);

                }
                return _endVal;
            }
        }

        private float sineValue(float f, float p)
        {
            // faktor = (1 − p)³ × 10 compresses the input. For p = 0, End is reached at f = 0.1.
            float faktor = (float)(Math.Pow((1 - p) * 1000, 3) / (Math.Pow(1000, 3) / 10));
            f = f * faktor;
            if (_length > 0 && f < 1 && f >= 0)
            {
                double e = (_endVal - _startVal);
                double t = f;

                t = (1-(Math.Cos(Math.PI * t)))/2;
                return (float)(_startVal + e * t);
            }
            return _endVal;
        }

        private float hybridValue(float f)
        {
            // Power2 0.6 maps to p = 0 and 1.35 to p ≈ 1; at p = 1 faktor is 0 and this factor
            // stays at Start.
            float a = sineValue(f, (_power2-0.6f) * 1.33333333333333333333333333333333333333f);
            float b = onePerXValue2(f);
            // The two curves are multiplied, not blended.
            return a * b;
        }
    }
}
