using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace DuckerLibrary
{
    /// <summary>
    /// Smooths a trigger's peak levels: y[n] = Multiplier * sum(InputCoefficients[i] * x[n - i])
    /// + sum(OutputCoefficients[j] * y[n - 1 - j]). Input coefficients lie between -1 and 1 (the Peak Smoothing
    /// editor shows them as bars); Multiplier sets the gain. Only the coefficients and the multiplier are saved.
    /// </summary>
    public class PeakFilter
    {
        private List<float> _inputCoefficients = new List<float>() { 1f };
        private float[] _outputCoefficients = new float[0];
        private List<float> _inputs = new List<float>();
        private List<float> _outputs = new List<float>();

        /// <summary>
        /// true gives the default smoothing (the mean of the last four peaks), false passes peaks through.
        /// </summary>
        [JsonConstructor]
        public PeakFilter(bool def = false)
        {
            Multiplier = 1f;
            if (def)
            {
                SetRawInput(new List<float>() { 1f, 1f, 1f, 1f });
            }
        }

        /// <summary>
        /// The live list (callers edit it in place); setting it stores a copy. Newest sample first.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<float> InputCoefficients
        {
            get { return _inputCoefficients; }
            set { _inputCoefficients = new List<float>(value); }
        }

        /// <summary>
        /// Feedback of earlier outputs, newest first; null means none.
        /// </summary>
        public float[] OutputCoefficients
        {
            get { return _outputCoefficients; }
            set { _outputCoefficients = value ?? new float[0]; }
        }

        public float Multiplier { get; set; }

        /// <summary>
        /// Copies the coefficients and sets Multiplier so that a steady peak comes out unchanged
        /// (Multiplier stays 1 when the coefficients sum to 0).
        /// </summary>
        public void SetRawInput(List<float> input)
        {
            InputCoefficients = input;
            float sum = _inputCoefficients.Sum();
            Multiplier = sum == 0 ? 1f : (1f - _outputCoefficients.Sum()) / sum;
        }

        /// <summary>
        /// Takes the next peak and returns the smoothed value. Before enough peaks have arrived, the missing earlier
        /// ones count as 0.
        /// </summary>
        public float Filter(float value)
        {
            _inputs.Insert(0, value);
            if (_inputs.Count > _inputCoefficients.Count)
            {
                _inputs.RemoveRange(_inputCoefficients.Count, _inputs.Count - _inputCoefficients.Count);
            }
            float sum = 0;
            for (int i = 0; i < _inputs.Count && i < _inputCoefficients.Count; i++)
            {
                sum += _inputCoefficients[i] * _inputs[i];
            }
            sum *= Multiplier;
            for (int j = 0; j < _outputs.Count && j < _outputCoefficients.Length; j++)
            {
                sum += _outputCoefficients[j] * _outputs[j];
            }
            _outputs.Insert(0, sum);
            if (_outputs.Count > _outputCoefficients.Length)
            {
                _outputs.RemoveRange(_outputCoefficients.Length, _outputs.Count - _outputCoefficients.Length);
            }
            return sum;
        }
    }
}
