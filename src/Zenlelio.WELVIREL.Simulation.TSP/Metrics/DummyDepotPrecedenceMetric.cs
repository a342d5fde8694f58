/*
 * Wraps a precedence metric and shifts every station up by one, adding a station 0 that is ranked
 * neither before nor after any other. Station k of the wrapper is station k-1 of the inner metric.
 * The cycle check goes straight to the inner metric, because the added station brings no edges.
 */
namespace Zenlelio.WELVIREL.Simulation.TSP.Metrics
{
    /// <summary>
    /// The wrapped metric with one extra station 0 in front, which has no precedences.
    /// </summary>
    public class DummyDepotPrecedenceMetric : IPrecedenceMetric
    {
        private readonly IPrecedenceMetric _precedenceMetric;

        public DummyDepotPrecedenceMetric(IPrecedenceMetric precedenceMetric)
        {
            _precedenceMetric = precedenceMetric;
        }

        public int StationNumber { get { return _precedenceMetric.StationNumber + 1; } }

        public bool IsRankedBefore(int stationA, int stationB)
        {
            if (stationA == 0 || stationB == 0)
            {
                return false;
            }
            // For example, IsRankedBefore(2, 3) asks the inner metric about (1, 2).
            return _precedenceMetric.IsRankedBefore(stationA - 1, stationB - 1);
        }

        public bool HasCyclicalDependencies()
        {
            return _precedenceMetric.HasCyclicalDependencies();
        }
    }
}
