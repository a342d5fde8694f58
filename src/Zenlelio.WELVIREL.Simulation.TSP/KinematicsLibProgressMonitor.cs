/*
 * Turns KinematicsLib progress reports into a .NET event, passing each reported value through
 * unchanged to ProgressReported.
 */
using System;
using Zenlelio.WELVIREL.Simulation.KinematicsLibCLR;

namespace Zenlelio.WELVIREL.Simulation.TSP
{
    class KinematicsLibProgressMonitor : ProgressReporter
    {
        public event EventHandler<double> ProgressReported;

        public override void Report(double value)
        {
            this.OnProgressReported(value);
        }

        protected virtual void OnProgressReported(double percentage)
        {
            this.ProgressReported?.Invoke(this, percentage);
        }
    }

}
