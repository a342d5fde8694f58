/*
 * Adapts an ICostMetric to the OR-Tools transit callback signature, so the routing model can price
 * each arc it considers.
 */
using Google.OrTools.ConstraintSolver;
using Zenlelio.WELVIREL.Simulation.TSP.Metrics;

namespace Zenlelio.WELVIREL.Simulation.TSP
{
    class GoogleORToolsCostEvaluator
    {
        private readonly ICostMetric _costMetric;
        RoutingIndexManager _manager;

        public GoogleORToolsCostEvaluator(ICostMetric costMetric, RoutingIndexManager manager)
        {
            _costMetric = costMetric;
            _manager = manager;
        }

        /// <summary>
        /// OR-Tools calls this with internal routing indices, which the manager maps back to node
        /// numbers before the metric is asked for the cost of that leg.
        /// </summary>
        public long Run(long fromIndex, long toIndex)
        {
            return _costMetric.GetCostBetween(_manager.IndexToNode(fromIndex), _manager.IndexToNode(toIndex));
        }
    }
}
