/*
 * Models a volume curve over a position from 0 to 1 as three chained Functions.Function segments
 * (attack, sustain, release) and samples it with ValueAt. The segment lengths are stored as raw
 * weights, and the getters turn them into shares of their sum, so ValueAt can place any position
 * even when the weights don't add up to 1. DuckPercent writes one level to every inner segment
 * boundary, so the segments meet at the duck level. The constructor builds either a duck preset or
 * a peak preset, and the copy constructor makes an independent deep copy.
 */
using System;
using Newtonsoft.Json;

namespace DuckerLibrary
{
    public class DuckFunction
    {
        /// <summary>
        /// The three segments are public fields, so Json.NET serializes them. The JsonIgnore'd
        /// properties below are only views onto them.
        /// </summary>
        public Functions.Function _attack;

        public Functions.Function _sustain;

        public Functions.Function _release;

        /// <summary>
        /// Json.NET calls this with peak left false. A deserialized object therefore starts as the
        /// duck preset, and the serialized segment fields and the Length and LimitControl
        /// properties then overwrite it.
        /// </summary>
        [JsonConstructor]
        public DuckFunction(bool peak = false)
        {
            if (peak)
            {
                _attack = new Functions.Function(Functions.Function.Formula.onePerX, 0f, 0f, 0f, 0.5f, 0f, false);
                _sustain = new Functions.Function(Functions.Function.Formula.Line, 0f, 0f, 0f, 0.5f, 0f, false);
                _release = new Functions.Function(Functions.Function.Formula.Line, 0f, 1f, 1f, 0.1f, 0f, false);
                // The peak preset gives weights 0, 0 and 1. Release becomes the whole curve as a
                // Line, with shares 0, 0 and 1 and a start level of 0.
                PeakDefaults();
            }
            else
            {
                _attack = new Functions.Function(Functions.Function.Formula.onePerX, 1f, 0.1f, 0f, 0.5f, 0f, true);
                _sustain = new Functions.Function(Functions.Function.Formula.Line, 0.1f, 0.1f, 0.5f, 0.5f, 0f, false);
                _release = new Functions.Function(Functions.Function.Formula.onePerX, 0.1f, 1f, 0.5f, 0.66f, 0f, true);
                // With the duck preset the weights are 0, 0.5 and 0.5, so the shares are 0, 0.5
                // and 0.5. DuckPercent 0.1 then sets every inner boundary to 0.1.
                DuckDefaults();
            }
        }

        /// <summary>
        /// Builds new Function objects from each segment's values, so changing the copy never
        /// alters df. The limit flag goes straight into the field, so the setter never pushes it to
        /// the segments; they keep their own copied flags.
        /// </summary>
        public DuckFunction(DuckFunction df)
        {
            _length = df._length;
            _limitControl = df._limitControl;
            _attack = new Functions.Function(df._attack.Type, df._attack.Start, df._attack.End, df._attack.Length, df._attack.Power, df._attack.Power2, df._attack.LimitControl);
            _sustain = new Functions.Function(df._sustain.Type, df._sustain.Start, df._sustain.End, df._sustain.Length, df._sustain.Power, df._sustain.Power2, df._sustain.LimitControl);
            _release = new Functions.Function(df._release.Type, df._release.Start, df._release.End, df._release.Length, df._release.Power, df._release.Power2, df._release.LimitControl);
        }

        /// <summary>
        /// Resets the lengths, the duck level and the release shape but leaves both formulas as
        /// they are. PeakDefaults, by contrast, also forces the release formula to Line.
        /// </summary>
        public void DuckDefaults()
        {
            AttackLength = 0;
            SustainLength = 0.5f;
            ReleaseLength = 0.5f;
            DuckPercent = 0.1f;

            ReleasePower = 0.5f;
            ReleasePower2 = 0;
        }

        public void PeakDefaults()
        {
            AttackLength = 0f;
            SustainLength = 0f;
            ReleaseLength = 1f;
            DuckPercent = 0f;
            ReleasePower = 0.1f;
            ReleasePower2 = 0f;
            ReleaseFormula = Functions.Function.Formula.Line;
        }

        /// <summary>
        /// Finds the segment that holds pos by comparing it with the running total of shares, then
        /// rescales pos to 0..1 within that segment. Example with the duck preset (shares 0, 0.5,
        /// 0.5): pos 0.75 passes attack and sustain (0.75 &gt; 0.5) and samples release at (0.75 -
        /// 0.5) / 0.5 = 0.5. Positions outside 0..1, pos 1 itself and any exception all give 1.
        /// </summary>
        public float ValueAt(float pos)
        {
            float value = 0;
            try
            {
                if (pos <= 1 && pos >= 0)
                {
                    // A zero share can still land here, for example pos 0 with AttackLength 0,
                    // which makes the argument 0/0 (NaN). If the segment then returns NaN or
                    // infinity, the check below yields 0.
                    if (pos <= AttackLength)
                    {
                        value = _attack.Value(pos / AttackLength);
                    }
                    else
                    {
                        if (pos <= (AttackLength + SustainLength))
                        {
                            value = _sustain.Value((pos - AttackLength) / SustainLength);
                        }
                        else
                        {
                            if (pos < 1)
                            {
                                value = _release.Value((pos - (AttackLength + SustainLength)) / ReleaseLength);
                            }
                            else
                            {
                                value = 1;
                            }
                        }
                    }

                    // Non-finite samples become 0 instead of reaching the caller. Finite ones are
                    // clamped to 0..1 next.
                    if (float.IsNaN(value) || float.IsInfinity(value))
                    {
                        return 0;
                    }

                    return Math.Min(Math.Max(value, 0), 1);
                }
                else
                {
                    return 1;
                }
            }
            catch (Exception)
            {
            }
            return 1;
        }

        public int Length
        {
            get
            {
                return _length;
            }
            set
            {
                _length = value;
            }
        }

        [JsonIgnore]
        public float DuckPercent
        {
            // Reads the sustain start as the one duck level. This holds because the setter writes
            // the same value to all four inner boundaries.
            get
            {
                return _sustain.Start;
            }
            set
            {
                _attack.End = value;
                _sustain.Start = value;
                _sustain.End = value;
                _release.Start = value;
            }
        }

        [JsonIgnore]
        public float AttackLength
        {
            get
            {
                // The setter stores a raw weight, and the getter returns it as a share of the sum
                // of all three weights. Weights 1, 1 and 2 give shares 0.25, 0.25 and 0.5, and the
                // Sustain and Release getters work the same way. If all three weights are 0, the
                // share is 0/0.
                return _attack.Length / (_attack.Length + _sustain.Length + _release.Length);
            }
            set
            {
                _attack.Length = value;
            }
        }

        [JsonIgnore]
        public float SustainLength
        {
            get
            {
                return _sustain.Length / (_attack.Length + _sustain.Length + _release.Length);
            }
            set
            {
                _sustain.Length = value;
            }
        }

        [JsonIgnore]
        public float ReleaseLength
        {
            get
            {
                return _release.Length / (_attack.Length + _sustain.Length + _release.Length);
            }
            set
            {
                _release.Length = value;
            }
        }

        [JsonIgnore]
        public float AttackPower
        {
            get
            {
                return _attack.Power;
            }
            set
            {
                _attack.Power = value;
            }
        }

        [JsonIgnore]
        public float ReleasePower
        {
            get
            {
                return _release.Power;
            }
            set
            {
                _release.Power = value;
            }
        }

        [JsonIgnore]
        public float ReleasePower2
        {
            get
            {
                return _release.Power2;
            }
            set
            {
                _release.Power2 = value;
            }
        }

        /// <summary>
        /// The flag goes to the attack and release segments only; the sustain segment keeps its own
        /// LimitControl.
        /// </summary>
        public bool LimitControl
        {
            get
            {
                return _limitControl;
            }
            set
            {
                _attack.LimitControl = value;
                _release.LimitControl = value;
                _limitControl = value;
            }
        }

        [JsonIgnore]
        public Functions.Function.Formula AttackFormula
        {
            get
            {
                return _attack.Type;
            }
            set
            {
                _attack.Type = value;
            }
        }

        [JsonIgnore]
        public Functions.Function.Formula ReleaseFormula
        {
            get
            {
                return _release.Type;
            }
            set
            {
                _release.Type = value;
            }
        }

        [JsonIgnore]
        private bool _limitControl;

        /// <summary>
        /// Backing value of Length, serialized through that property; it stays 1000 unless set.
        /// </summary>
        [JsonIgnore]
        private int _length = 1000;
    }
}
