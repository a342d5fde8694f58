/*
 * Test cost metric that places stations at integer positions on a line, with the cost being their
 * absolute difference. IsConstant takes whatever the caller passes, so tests can run a solver with
 * either value.
 */
using System;
using Zenlelio.WELVIREL.Simulation.TSP.Metrics;

namespace Zenlelio.WELVIREL.Simulation.TSP.Tests
{
    /// <summary>
    /// Stations on a line; the cost between two is their distance.
    /// </summary>
    class LineCostMetric : ICostMetric
    {
        private readonly int[] _positions;

        public LineCostMetric(bool isConstant, params int[] positions)
        {
            IsConstant = isConstant;
            _positions = positions;
        }

        public int StationNumber { get { return _positions.Length; } }

        public bool IsConstant { get; private set; }

        public long GetCostBetween(int stationA, int stationB)
        {
            // Positions 0 and 4 give a cost of 4 in either direction.
            return Math.Abs(_positions[stationA] - _positions[stationB]);
        }
    }
}
