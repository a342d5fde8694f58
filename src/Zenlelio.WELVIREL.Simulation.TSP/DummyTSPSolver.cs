/*
 * Stands in for a real solver: Solve spends about 100 seconds reporting fake progress and then
 * returns no route.
 */
using System.Threading;
using Zenlelio.WELVIREL.Simulation.TSP.Metrics;

namespace Zenlelio.WELVIREL.Simulation.TSP
{
    public class DummyTSPSolver : AbstractTSPSolver
    {
        public DummyTSPSolver(ICostMetric costMetric)
            : base(costMetric)
        {
        }

        public DummyTSPSolver(ICostMetric costMetric, IPrecedenceMetric precedenceMetric)
            : base(costMetric, precedenceMetric)
        {
        }

        /// <summary>
        /// Each of the 100 passes waits one second and raises SolutionFound with count and
        /// percentage both i + 1, so the last event reads 100; no Route is built and null is
        /// returned.
        /// </summary>
        protected override Route Solve(CancellationToken cancellationToken)
        {
            int Iterations = 100;
            for (int i = 0; i < Iterations; i++)
            {
                Thread.Sleep(1000);

                var args = new SolutionFoundEventArgs { FoundSolutions = i + 1, ProgressPercentage = i + 1, NewBest = true };
                this.OnSolutionFound(args);
            }
            return null;
        }
    }
}
