/*
 * Exposes an ICostMetric as a KinematicsLib cost function, converting pose ids to int station
 * indices and returning each leg cost as a double.
 */
using Zenlelio.WELVIREL.Simulation.KinematicsLibCLR;
using Zenlelio.WELVIREL.Simulation.TSP.Metrics;

namespace Zenlelio.WELVIREL.Simulation.TSP
{
    class KinematicsLibCostEvaluator : CostFunction
    {
        private readonly ICostMetric _costMetric;

        public KinematicsLibCostEvaluator(ICostMetric costMetric)
        {
            this._costMetric = costMetric;
        }

        public override double GetCost(uint poseA, uint poseB)
        {
            return this._costMetric.GetCostBetween((int)poseA, (int)poseB);
        }
    }
}
