/*
 * An Exception subclass with the three usual constructors; DuckerASM catches it while wrapping
 * sessions and logs its message.
 */
using System;

namespace DuckerLibrary
{
    public class ProcessNotFoundException : Exception
    {
        public ProcessNotFoundException()
        {

        }

        public ProcessNotFoundException(string message) : base(message)
        {

        }

        public ProcessNotFoundException(string message, Exception inner) : base(message, inner)
        {

        }
    }
}
