/*
 * Samples a release curve for peak handling on the 0 to 1 range, wrapping a Functions.Function and
 * keeping the result inside 0 to 1. The curve is the one object Json.NET stores, through the
 * public _release field. The Power, Power2 and formula accessors are marked JsonIgnore and only
 * read or write that curve, so those values are not saved twice.
 */
using Newtonsoft.Json;
using System;
using System.Linq;

namespace DuckerLibrary
{
	public class PeakFunction
    {
        /// <summary>
        /// Json.NET serializes this public field. ReleasePower, ReleasePower2 and ReleaseFormula
        /// all read and write this object.
        /// </summary>
        public Functions.Function _release;
		[JsonIgnore]
		private bool _limitControl;

		[JsonConstructor]
		public PeakFunction() {
			_release = new Functions.Function(Functions.Function.Formula.Line, 0f, 1f, 1f, 0.1f, 0f, false);
			PeakDefaults();
        }

		public PeakFunction(Functions.Function f) {
			// Copies each value of f into a new Function instead of keeping f, so later changes
			// made through this wrapper's setters leave the caller's f as it was.
			_release = new Functions.Function(f.Type, f.Start, f.End, f.Length, f.Power, f.Power2, f.LimitControl);
			_limitControl = f.LimitControl;
		}
		public void PeakDefaults() {
            ReleasePower = 0.1f;
            ReleasePower2 = 0f;
            ReleaseFormula = Functions.Function.Formula.Line;
        }


        /// <summary>
        /// Positions outside [0, 1] and any exception give 1. A NaN or infinite curve value gives
        /// 0. Anything else is clamped, so a curve value of 1.3 at pos 0.5 returns 1, a value of
        /// -0.2 returns 0, and pos 1.5 returns 1 without calling the curve.
        /// </summary>
        public float ValueAt(float pos) {
            float ret = 0;
            try {
                if (pos > 1 || pos < 0)
                    return 1;

                ret = _release.Value(pos);

                if (float.IsNaN(ret) || float.IsInfinity(ret))
                    return 0;
                return (Math.Min(Math.Max(ret, 0), 1));
            } catch (Exception) { }
            return 1;
        }

        [JsonIgnore]
        public float ReleasePower {
            get { return _release.Power; }
            set { _release.Power = value; }
        }
        [JsonIgnore]
        public float ReleasePower2 {
            get { return _release.Power2; }
            set { _release.Power2 = value; }
        }
        public bool LimitControl {
            get { return _limitControl; }
            // Writes both the curve and the private field so the getter matches the curve. The
            // property has no JsonIgnore, so this is how the flag gets saved.
            set { _release.LimitControl = value;
					_limitControl = value;
			}
        }

        [JsonIgnore]
        public Functions.Function.Formula ReleaseFormula {
            get { return _release.Type; }
            set { _release.Type = value; }
        }
    }
}
