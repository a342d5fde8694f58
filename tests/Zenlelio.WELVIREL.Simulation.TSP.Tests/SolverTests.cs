/*
 * xUnit tests that run the GoogleORTools, KinematicsLib and Dummy solvers on five stations placed
 * along a line. They check that every station appears once and in precedence order, that round
 * trips start at depot 0, and that the optimum is found. They also check that cancellation still
 * yields a route, that bad settings are refused, and how progress is reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zenlelio.WELVIREL.Simulation.TSP.Metrics;

namespace Zenlelio.WELVIREL.Simulation.TSP.Tests
{
    public class SolverTests
    {
        // On the line the optimum open route visits x = 0, 1, 2, 3, 4 in turn: stations 0 2 4 3 1 (cost 4);
        // the precedence 0 before 1 rules out the reverse.
        private static readonly int[] Positions = { 0, 4, 1, 3, 2 };
        /// <summary>
        /// Along the optimum the positions run 0, 1, 2, 3, 4, so each of the four steps costs 1.
        /// </summary>
        private static readonly int[] Optimum = { 0, 2, 4, 3, 1 };

        private static PrecedenceMatrix ZeroBeforeOne()
        {
            var precedenceMatrix = new PrecedenceMatrix(Positions.Length);
            precedenceMatrix.SetRankedBefore(0, 1);
            return precedenceMatrix;
        }

        private static void AssertEveryStationOnceInPrecedence(Route route, IPrecedenceMetric precedenceMetric)
        {
            // Comparing the sorted route with 0..n-1 fails on any missing, extra or repeated
            // station.
            Assert.Equal(Enumerable.Range(0, precedenceMetric.StationNumber), route.ToInt32Array().OrderBy(i => i));
            Assert.True(RouteHelpers.IsRouteFittingPrecedence(route, precedenceMetric));
        }

        [Fact]
        public void GoogleORToolsRoundTripStartsAtDepotAndReportsTheReturnedRoute()
        {
            var precedenceMatrix = new PrecedenceMatrix(Positions.Length);
            // This precedence needs station 1, at x = 4, to come before station 2, at x = 1, while
            // the round trip still starts at station 0.
            precedenceMatrix.SetRankedBefore(1, 2);
            var solver = new GoogleORToolsTSPSolver(new LineCostMetric(true, Positions), precedenceMatrix) { TimeLimitMs = 300, TypeOfRoute = RouteType.RoundTrip };
            SolutionFoundEventArgs last = null;
            solver.SolutionFound += (sender, args) => last = args;

            var route = solver.Solve();

            Assert.Equal(0, route[0]);
            AssertEveryStationOnceInPrecedence(route, precedenceMatrix);
            // The event must carry the very object that Solve returned, not merely an equal route.
            // If no event is raised, last stays null and the test fails.
            Assert.Same(route, last.BestSolution);
        }

        [Fact]
        public void GoogleORToolsClosedRouteFindsTheOptimum()
        {
            var solver = new GoogleORToolsTSPSolver(new LineCostMetric(true, Positions), ZeroBeforeOne()) { TimeLimitMs = 300, TypeOfRoute = RouteType.ClosedRoute };

            Assert.Equal(Optimum, solver.Solve().ToInt32Array());
        }

        [Fact]
        public async Task GoogleORToolsWithoutLimitEndsWithARouteWhenCancelled()
        {
            // No TimeLimitMs is set, so only the token, cancelled after 300 ms, ends the solve.
            // WaitAsync throws after 30 seconds, so a solver that ignores the token fails the test
            // instead of hanging it.
            var solver = new GoogleORToolsTSPSolver(new LineCostMetric(true, Positions));
            var cancellation = new CancellationTokenSource(300);

            var route = await solver.SolveAsync(cancellation.Token).WaitAsync(TimeSpan.FromSeconds(30));

            AssertEveryStationOnceInPrecedence(route, new PrecedenceMatrix(Positions.Length));
        }

        [Fact]
        public void GoogleORToolsRefusesInitialRoutesThatDoNotFit()
        {
            var costMetric = new LineCostMetric(true, Positions);
            // This route breaks 0<1 and does not start at depot 0. The constructor that gets the
            // precedences must refuse it at once. The round trip can refuse it only in Solve,
            // because the object initializer sets TypeOfRoute after the constructor has run.
            var oneFirst = new Route(new[] { 1, 0, 2, 3, 4 });

            Assert.Throws<ArgumentException>(() => new GoogleORToolsTSPSolver(costMetric, ZeroBeforeOne(), oneFirst));
            var roundTrip = new GoogleORToolsTSPSolver(costMetric, oneFirst) { TypeOfRoute = RouteType.RoundTrip };
            Assert.Throws<ArgumentException>(() => roundTrip.Solve());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void KinematicsLibFindsTheOptimumAndEndsAtFullProgress(bool isConstant)
        {
            // Both values of isConstant are tried, covering a metric that the interface allows to
            // be copied into a matrix and one that it does not.
            var solver = new KinematicsLibTSPSolver(new LineCostMetric(isConstant, Positions), ZeroBeforeOne()) { NumberOfIterations = 20 };
            SolutionFoundEventArgs last = null;
            solver.SolutionFound += (sender, args) => last = args;

            Assert.Equal(Optimum, solver.Solve().ToInt32Array());
            // The last event must report full progress of 100.
            Assert.Equal(100, last.ProgressPercentage);
        }

        [Fact]
        public void KinematicsLibRoundTripStartsAtDepot()
        {
            var precedenceMatrix = new PrecedenceMatrix(Positions.Length);
            precedenceMatrix.SetRankedBefore(3, 2);
            // Here the stations lie at 5, 0, 4, 1, 3, with station 3 required before station 2.
            var solver = new KinematicsLibTSPSolver(new LineCostMetric(true, 5, 0, 4, 1, 3), precedenceMatrix) { NumberOfIterations = 5, TypeOfRoute = RouteType.RoundTrip };

            var route = solver.Solve();

            Assert.Equal(0, route[0]);
            AssertEveryStationOnceInPrecedence(route, precedenceMatrix);
        }

        [Fact]
        public async Task KinematicsLibEndsWhenCancelled()
        {
            // With uint.MaxValue iterations the solve does not end on its own, so only the
            // cancellation after 300 ms can end it, and it must still return a route.
            var solver = new KinematicsLibTSPSolver(new LineCostMetric(false, Positions)) { NumberOfIterations = uint.MaxValue };
            var cancellation = new CancellationTokenSource(300);

            Assert.NotNull(await solver.SolveAsync(cancellation.Token).WaitAsync(TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public void KinematicsLibRefusesZeroIterations()
        {
            var solver = new KinematicsLibTSPSolver(new LineCostMetric(true, Positions));

            // The setter itself must throw for zero.
            Assert.Throws<ArgumentOutOfRangeException>(() => solver.NumberOfIterations = 0);
        }

        [Fact]
        public void SolverRefusesMetricsOfDifferentSizes()
        {
            // There are five stations in the cost metric but only four in the precedences, so the
            // constructor must throw.
            Assert.Throws<ArgumentException>(() => new KinematicsLibTSPSolver(new LineCostMetric(true, Positions), new PrecedenceMatrix(Positions.Length - 1)));
        }

        [Fact]
        public void DummyReportsProgressOneToHundredAndReturnsNull()
        {
            var solver = new DummyTSPSolver(new LineCostMetric(true, Positions));
            var progress = new List<int?>();
            solver.SolutionFound += (sender, args) => progress.Add(args.ProgressPercentage);

            Assert.Null(solver.Solve());
            // The Dummy solver is expected to raise exactly 100 events, with percentages 1 to 100
            // in order, and then to return null.
            Assert.Equal(Enumerable.Range(1, 100).Select(i => (int?)i), progress);
        }
    }
}
