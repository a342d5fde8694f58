namespace Zenlelio.WELVIREL.Simulation.TSP.Metrics
{
    /// <summary>
    /// The wrapped metric with one extra station 0 in front, which costs nothing to reach or to leave.
    /// </summary>
    public class DummyDepotCostMetric : ICostMetric
    {
        private readonly ICostMetric _costMetric;

        public DummyDepotCostMetric(ICostMetric costMetric)
        {
            _costMetric = costMetric;
        }

        public int StationNumber { get { return _costMetric.StationNumber + 1; } }

        public bool IsConstant { get { return _costMetric.IsConstant; } }

        public long GetCostBetween(int stationA, int stationB)
        {
            // Station 0 is the dummy depot. Every step to or from it costs 0, so a round trip
            // through it costs the same as an open path over the real stations.
            if (stationA == 0 || stationB == 0)
            {
                return 0;
            }
            // Indices shift down by one, so station 3 here is station 2 of the wrapped metric.
            return _costMetric.GetCostBetween(stationA - 1, stationB - 1);
        }
    }
}
