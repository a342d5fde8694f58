/*
 * xUnit tests for Route and RouteHelpers. They check that malformed index arrays are refused, that
 * sorted and initial routes fit the precedences, that an indirect cycle throws instead of looping,
 * and that cost sums add only consecutive steps.
 */
using System;
using System.Threading.Tasks;
using Xunit;
using Zenlelio.WELVIREL.Simulation.TSP.Exceptions;
using Zenlelio.WELVIREL.Simulation.TSP.Metrics;

namespace Zenlelio.WELVIREL.Simulation.TSP.Tests
{
    public class RouteTests
    {
        /// <summary>
        /// The four cases are an empty route, a negative index, a duplicate, and a gap (0, 2, 3
        /// lacks 1); each is expected to throw.
        /// </summary>
        [Theory]
        [InlineData(new int[] { })]
        [InlineData(new[] { 0, -1 })]
        [InlineData(new[] { 0, 1, 1 })]
        [InlineData(new[] { 0, 2, 3 })]
        public void RouteRefusesMalformedIndices(int[] indices)
        {
            Assert.Throws<ArgumentException>(() => new Route(indices));
        }

        [Fact]
        public void SortedAndInitialRoutesFitThePrecedences()
        {
            // These precedences force the order 2 before 3 before 0, and 4 before 1. The identity
            // order breaks 3<0, so it must fail the check while the sorted and initial routes
            // pass.
            var precedenceMatrix = new PrecedenceMatrix(5);
            precedenceMatrix.SetRankedBefore(3, 0);
            precedenceMatrix.SetRankedBefore(2, 3);
            precedenceMatrix.SetRankedBefore(4, 1);
            var unordered = new Route(new[] { 0, 1, 2, 3, 4 });

            Assert.False(RouteHelpers.IsRouteFittingPrecedence(unordered, precedenceMatrix));
            Assert.True(RouteHelpers.IsRouteFittingPrecedence(RouteHelpers.SortRoute(unordered, precedenceMatrix), precedenceMatrix));
            Assert.True(RouteHelpers.IsRouteFittingPrecedence(RouteHelpers.CreateInitialRoute(precedenceMatrix), precedenceMatrix));
        }

        /// <summary>
        /// No single edge runs both ways, so the cycle is indirect. The timeout makes a route
        /// builder that never ends fail the test instead of hanging it.
        /// </summary>
        [Fact(Timeout = 10000)]
        public async Task RouteHelpersThrowOnIndirectCycle()
        {
            var precedenceMatrix = new PrecedenceMatrix(3);
            precedenceMatrix.SetRankedBefore(0, 1);
            precedenceMatrix.SetRankedBefore(1, 2);
            precedenceMatrix.SetRankedBefore(2, 0);

            Assert.Throws<CyclicalDependencyException>(() => RouteHelpers.IsRouteFittingPrecedence(new Route(new[] { 0, 1, 2 }), precedenceMatrix));
            await Assert.ThrowsAsync<CyclicalDependencyException>(() => Task.Run(() => RouteHelpers.CreateInitialRoute(precedenceMatrix)));
        }

        [Fact]
        public void SumRouteCostsAddsTheStepsBetweenNeighbours()
        {
            // The stations 0..4 lie at 0, 4, 1, 3, 2, giving steps of 4, 3, 2 and 1 for a total of
            // 10. The return step from station 4 back to station 0 (2) is not added.
            Assert.Equal(4 + 3 + 2 + 1, RouteHelpers.SumRouteCosts(new Route(new[] { 0, 1, 2, 3, 4 }), new LineCostMetric(true, 0, 4, 1, 3, 2)));
        }
    }
}
