// Stand-in for the KinematicsLib CLR wrapper, the maker's wrapper of its native KinematicsLib path optimizer,
// which no registry serves. It holds only the members that KinematicsLibTSPSolver calls, and orders the poses
// by a plain local search: restarts from orders that meet every constraint, improved by moving one pose at a time.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.Simulation.KinematicsLibCLR
{
    public abstract class CancellationController
    {
        public abstract bool IsCancelled();
    }

    public abstract class CostFunction
    {
        public abstract double GetCost(uint poseA, uint poseB);
    }

    public abstract class ProgressReporter
    {
        /// <summary>
        /// value is the fraction done, 0 to 1.
        /// </summary>
        public abstract void Report(double value);
    }

    public abstract class IntermediateSolutionCallback
    {
        protected IntermediateSolutionCallback(uint numberOfPoses)
        {
        }

        public abstract void OnSolutionFound(uint[] currentSolution);
    }

    public class PathOptimization
    {
        private readonly uint _numberOfPoses;
        private readonly Func<uint, uint, double> _cost;
        private List<Tuple<uint, uint>> _constraints = new List<Tuple<uint, uint>>();
        private uint _numberOfIterations = 1;
        private bool _isRoundTrip;
        private uint[] _result;

        public PathOptimization(uint[,] costMatrix)
        {
            _numberOfPoses = (uint)costMatrix.GetLength(0);
            _cost = (poseA, poseB) => costMatrix[poseA, poseB];
        }

        public PathOptimization(uint numberOfPoses, CostFunction costFunction)
        {
            _numberOfPoses = numberOfPoses;
            _cost = costFunction.GetCost;
        }

        /// <summary>
        /// Each constraint (a, b) means pose a is visited before pose b.
        /// </summary>
        public void SetConstraints(List<Tuple<uint, uint>> constraints, bool validate)
        {
            _constraints = constraints;
            if (validate && constraints.Any(c => c.Item1 >= _numberOfPoses || c.Item2 >= _numberOfPoses))
            {
                throw new ArgumentException("a constraint names a pose out of range");
            }
            if (validate && FittingOrder(null).Length < _numberOfPoses)
            {
                throw new ArgumentException("the constraints form a cycle");
            }
        }

        public void SetNumberOfIterations(uint numberOfIterations)
        {
            _numberOfIterations = numberOfIterations;
        }

        public void SetIsRoundTrip(bool isRoundTrip)
        {
            _isRoundTrip = isRoundTrip;
        }

        public void Execute(CancellationController cancellationController, ProgressReporter progressReporter, IntermediateSolutionCallback solutionCallback)
        {
            var random = new Random();
            _result = null;
            for (uint iteration = 0; iteration < _numberOfIterations && !cancellationController.IsCancelled(); iteration++)
            {
                var order = Improve(FittingOrder(iteration == 0 ? null : random), cancellationController);
                if (_result == null || Cost(order) < Cost(_result))
                {
                    _result = order;
                    solutionCallback.OnSolutionFound((uint[])order.Clone());
                }
                progressReporter.Report((iteration + 1.0) / _numberOfIterations);
            }
        }

        public uint[] GetResult()
        {
            return _result;
        }

        // Without random: the poses 0..n-1, each put after the poses it must follow. With a cycle it is short.
        private uint[] FittingOrder(Random random)
        {
            var order = new List<uint>();
            var open = Enumerable.Range(0, (int)_numberOfPoses).Select(i => (uint)i).ToList();
            while (open.Count > 0)
            {
                var ready = open.Where(pose => !_constraints.Any(c => c.Item2 == pose && open.Contains(c.Item1))).ToList();
                if (ready.Count == 0)
                {
                    break;
                }
                var next = random == null ? ready[0] : ready[random.Next(ready.Count)];
                order.Add(next);
                open.Remove(next);
            }
            return order.ToArray();
        }

        private uint[] Improve(uint[] order, CancellationController cancellationController)
        {
            bool improved = true;
            while (improved && !cancellationController.IsCancelled())
            {
                improved = false;
                for (int from = 0; from < order.Length; from++)
                {
                    for (int to = 0; to < order.Length; to++)
                    {
                        var moved = order.ToList();
                        moved.RemoveAt(from);
                        moved.Insert(to, order[from]);
                        var candidate = moved.ToArray();
                        if (IsFitting(candidate) && Cost(candidate) < Cost(order))
                        {
                            order = candidate;
                            improved = true;
                        }
                    }
                }
            }
            return order;
        }

        private bool IsFitting(uint[] order)
        {
            return _constraints.All(c => Array.IndexOf(order, c.Item1) < Array.IndexOf(order, c.Item2));
        }

        private double Cost(uint[] order)
        {
            double cost = _isRoundTrip ? _cost(order[order.Length - 1], order[0]) : 0;
            for (int i = 0; i + 1 < order.Length; i++)
            {
                cost += _cost(order[i], order[i + 1]);
            }
            return cost;
        }
    }
}
