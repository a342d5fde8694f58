namespace Zenlelio.WELVIREL.Simulation.TSP.Metrics
{
    public interface IPrecedenceMetric
    {
        int StationNumber { get; }

        /// <summary>
        /// True when stationA must come before stationB in a route.
        /// </summary>
        bool IsRankedBefore(int stationA, int stationB);

        /// <summary>
        /// True when the precedences form a cycle, so that no route can fit them.
        /// </summary>
        bool HasCyclicalDependencies();
    }
}
