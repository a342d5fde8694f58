/*
 * Defines the shared shape of the TSP solvers here: it holds a cost metric and a precedence metric
 * with matching station counts, exposes sync and async Solve entry points, and raises
 * SolutionFound for progress. Subclasses supply the protected Solve(CancellationToken), which
 * every public overload ends in, and call OnSolutionFound while they search. TypeOfRoute is a
 * plain setter that subclasses read only when Solve runs, so it must be set before solving.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.Simulation.TSP.Metrics;

namespace Zenlelio.WELVIREL.Simulation.TSP
{
    public abstract class AbstractTSPSolver : ITSPSolver
    {
        public event EventHandler<SolutionFoundEventArgs> SolutionFound;

        protected ICostMetric CostMetric { get; private set; }
        protected IPrecedenceMetric PrecedenceMetric { get; private set; }
        public RouteType TypeOfRoute { get; set; }

        /// <summary>
        /// Without a precedence metric, a PrecedenceMatrix sized to the cost metric's station count
        /// is used; any mismatch in station count between the two metrics throws before either is
        /// stored.
        /// </summary>
        internal AbstractTSPSolver(ICostMetric costMetric, IPrecedenceMetric precedenceMetric = null)
        {
            if (precedenceMetric == null)
            {
                precedenceMetric = new PrecedenceMatrix(costMetric.StationNumber);
            }
            if (costMetric.StationNumber != precedenceMetric.StationNumber)
            {
                throw new ArgumentException("costMetric and precedenceMetric are not fitting together");
            }

            CostMetric = costMetric;
            PrecedenceMetric = precedenceMetric;
        }

        public Route Solve()
        {
            return this.Solve(CancellationToken.None);
        }

        public async Task<Route> SolveAsync()
        {
            return await SolveAsync(CancellationToken.None).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs the synchronous Solve on a thread-pool task; passing the token to Task.Run also
        /// cancels the task outright if cancellation is requested before it starts.
        /// </summary>
        public async Task<Route> SolveAsync(CancellationToken cancellationToken)
        {
            return await Task.Run(() =>
            {
                return Solve(cancellationToken);
            }, cancellationToken).ConfigureAwait(false);
        }

        protected abstract Route Solve(CancellationToken cancellationToken);

        /// <summary>
        /// Invoked on whatever thread runs Solve, which is a thread-pool thread under SolveAsync,
        /// so subscribers must not assume the caller's synchronization context.
        /// </summary>
        protected virtual void OnSolutionFound(SolutionFoundEventArgs args)
        {
            this.SolutionFound?.Invoke(this, args);
        }
    }
}
