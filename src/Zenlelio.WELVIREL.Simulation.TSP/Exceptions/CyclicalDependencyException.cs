/*
 * Exception that carries only a message; the tests expect it when precedences form a cycle.
 */
using System;

namespace Zenlelio.WELVIREL.Simulation.TSP.Exceptions
{
    public class CyclicalDependencyException : Exception
    {
        public CyclicalDependencyException(string message) : base(message)
        {
        }
    }
}
