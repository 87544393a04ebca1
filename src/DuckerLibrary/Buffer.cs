/*
 * Keeps a sliding window of the newest float samples, capped at the constructor's length, and
 * averages the latest entries on request.
 */
using System.Collections.Generic;
using System.Linq;

namespace DuckerLibrary
{
    public class Buffer
    {
        private int _maxLength;
        private List<float> _buffer = new List<float>();
        public Buffer(int length)
        {
            _maxLength = length;
        }

        public void AddSample(float f)
        {
            _buffer.Add(f);
            if (_buffer.Count > _maxLength)
            {
                // Index 0 holds the oldest sample, so with length 3 a fourth sample leaves samples
                // two to four.
                _buffer.RemoveAt(0);
            }
        }

        public float Average(int count)
        {
            // Asking for more samples than are held, or for zero or fewer, yields 0 instead of
            // throwing.
            if (count > _buffer.Count || count <= 0)
            {
                return 0;
            }
            else
            {
                return _buffer.GetRange(_buffer.Count - count, count).Average();
            }

        }
    }
}
