/*
 * Turns the intermediate solutions the KinematicsLib solver reports into a .NET event; the base is
 * sized with the number of poses, and each reported array is passed on unchanged.
 */
using System;
using Zenlelio.WELVIREL.Simulation.KinematicsLibCLR;

namespace Zenlelio.WELVIREL.Simulation.TSP
{
    class KinematicsLibSolutionMonitor : IntermediateSolutionCallback
    {
        public event EventHandler<uint[]> SolutionReported;

        public KinematicsLibSolutionMonitor(uint numberOfPoses) : base(numberOfPoses)
        {
        }

        public override void OnSolutionFound(uint[] currentSolution)
        {
            this.OnSolutionReported(currentSolution);
        }

        protected virtual void OnSolutionReported(uint[] currentSolution)
        {
            this.SolutionReported?.Invoke(this, currentSolution);
        }
    }
}
