/*
 * Hooks into the OR-Tools search so every solution the solver accepts is raised as a .NET event
 * carrying whether the search will continue.
 */
using Google.OrTools.ConstraintSolver;

using System;

namespace Zenlelio.WELVIREL.Simulation.TSP
{
    class GoogleORToolsSearchMonitor : SearchMonitor
    {
        public event EventHandler<bool> SolutionFound;
        public event EventHandler ProgressHappened;

        protected virtual void OnSolutionFound(bool willResume)
        {
            this.SolutionFound?.Invoke(this, willResume);
        }

        protected virtual void OnProgressHappened()
        {
            this.ProgressHappened?.Invoke(this, EventArgs.Empty);
        }

        public GoogleORToolsSearchMonitor(Solver s) : base(s)
        {
        }

        /// <summary>
        /// The base result is taken first, so the search continues or stops exactly as it would
        /// without this monitor; the events only observe it and the same value is returned.
        /// </summary>
        public override bool AtSolution()
        {
            var willResume = base.AtSolution();
            OnSolutionFound(willResume);
            OnProgressHappened();
            return willResume;
        }
    }
}
