/*
 * Carries one solver progress report. The defaults of long.MaxValue for costs and null for
 * progress mark values the raising solver did not fill in; GoogleORToolsTSPSolver never sets
 * ProgressPercentage, and DummyTSPSolver sets neither cost.
 */
using System;

namespace Zenlelio.WELVIREL.Simulation.TSP
{
    public class SolutionFoundEventArgs : EventArgs
    {
        public SolutionFoundEventArgs()
        {
            FoundSolutions = 0;
            CurrentCost = long.MaxValue;
            BestCost = long.MaxValue;
            BestSolution = null;
            ProgressPercentage = null;
            NewBest = false;
        }

        public long FoundSolutions { get; set; }
        public long CurrentCost { get; set; }
        public long BestCost { get; set; }
        public Route BestSolution { get; set; }
        public int? ProgressPercentage { get; set; }
        public bool NewBest { get; set; }
    }
}
