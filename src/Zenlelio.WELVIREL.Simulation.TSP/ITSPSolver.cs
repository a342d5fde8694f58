/*
 * Contract for route solvers: set TypeOfRoute, then call Solve or SolveAsync, optionally with a
 * cancellation token. SolutionFound reports found routes and progress.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlelio.WELVIREL.Simulation.TSP
{
    public interface ITSPSolver
    {
        event EventHandler<SolutionFoundEventArgs> SolutionFound;

        RouteType TypeOfRoute { get; set; }

        Route Solve();

        Task<Route> SolveAsync();

        Task<Route> SolveAsync(CancellationToken cancellationToken);
    }
}
