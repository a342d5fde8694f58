namespace Zenlelio.WELVIREL.Simulation.TSP.Metrics
{
    public interface ICostMetric
    {
        int StationNumber { get; }

        /// <summary>
        /// True when the costs do not change during a solve, so they may be copied into a matrix.
        /// </summary>
        bool IsConstant { get; }

        /// <summary>
        /// Takes station indices from 0 to StationNumber - 1 and gives a whole-number cost.
        /// </summary>
        long GetCostBetween(int stationA, int stationB);
    }
}
