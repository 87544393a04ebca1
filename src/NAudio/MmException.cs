using System;

// ReSharper disable once CheckNamespace
namespace NAudio
{
    /// <summary>
    /// Exception for when something has gone wrong calling the Windows Multimedia APIs
    /// (winmm.dll), and an error code is returned
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public class MmException : Exception
    {
        private MmResult result;
        private string function;

        /// <summary>
        /// Creates a new MmException
        /// </summary>
        /// <param name="result">The result returned from the function called</param>
        /// <param name="function">The name of the function that was called</param>
        public MmException(MmResult result, string function) : base(ErrorMessage(result, function))
        {
            this.result = result;
            this.function = function;
        }

        private static string ErrorMessage(MmResult result, string function)
        {
            // Example message: the MmResult member name, then " calling mixerSetControlDetails".
            return $"{result} calling {function}";
        }

        /// <summary>
        /// Helper function to automatically raise an exception on failure
        /// </summary>
        /// <param name="result">the result of the Windows call</param>
        /// <param name="function">the function name</param>
        public static void Try(MmResult result, string function)
        {
            // Any result other than NoError is a failure; the exception keeps the code in Result.
            if (result != MmResult.NoError)
            {
                throw new MmException(result, function);
            }
        }

        /// <summary>
        /// The result of the failed function
        /// </summary>
        public MmResult Result => result;
    }
}
