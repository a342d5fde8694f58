/*
 * Orders the stations with the PathOptimization type from KinematicsLibCLR. Solve hands it either
 * a full cost matrix or a per-pair cost callback, a list of (before, after) station pairs, the
 * iteration count and the round-trip flag, then runs it with adapters for cancellation, progress
 * and intermediate solutions. Progress events, intermediate solutions and the final result all
 * pass through one local function that keeps the cheapest route and raises SolutionFound. That
 * cheapest route is what Solve returns.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zenlelio.WELVIREL.Simulation.KinematicsLibCLR;
using Zenlelio.WELVIREL.Simulation.TSP.Metrics;

namespace Zenlelio.WELVIREL.Simulation.TSP
{
    public class KinematicsLibTSPSolver : AbstractTSPSolver
    {
        /// <summary>
        /// Passed to SetConstraints together with the constraint list each time Solve runs.
        /// </summary>
        public bool ValidateConstraints { get; set; }
        private uint _numberOfIterations = 1;
        /// <summary>
        /// Starts at 1; since the type is unsigned, 0 is the only value the setter rejects.
        /// </summary>
        public uint NumberOfIterations
        {
            get { return this._numberOfIterations; }
            set
            {
                if (value > 0)
                {
                    this._numberOfIterations = value;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("NumberOfIterations", NumberOfIterations, "Value has to be >= 1");
                }
            }
        } 

        public KinematicsLibTSPSolver(ICostMetric costMetric) : base(costMetric)
        {
        }

        public KinematicsLibTSPSolver(ICostMetric costMetric, IPrecedenceMetric precedenceMetric) : base(costMetric, precedenceMetric)
        {
        }

        protected override Route Solve(CancellationToken cancellationToken)
        {
            // Declare Variables
            var costMetric = this.CostMetric;
            var precedenceMetric = this.PrecedenceMetric;

            var stationNumber = costMetric.StationNumber;
            

            // Initialize TSP Solver as a CLR Object
            KinematicsLibCancellationController cancelController = new KinematicsLibCancellationController(cancellationToken);
            KinematicsLibProgressMonitor progressMonitor = new KinematicsLibProgressMonitor();
            KinematicsLibSolutionMonitor solutionReporter = new KinematicsLibSolutionMonitor((uint)stationNumber);
            PathOptimization tspMatrixSolver;
            // A constant metric is copied once into a matrix; any other metric is queried pair by
            // pair through KinematicsLibCostEvaluator while the solver runs.
            if (costMetric.IsConstant)
            {
                tspMatrixSolver = new PathOptimization(ConstantCostMetricToMatrix(costMetric));
            }
            else
            {
                KinematicsLibCostEvaluator evaluator = new KinematicsLibCostEvaluator(costMetric);
                tspMatrixSolver = new PathOptimization((uint)stationNumber, evaluator);
            }
            
            List<Tuple<uint, uint>> constraintsList = new List<Tuple<uint, uint>>();

            // Every ordered pair that the precedence metric ranks is added. For a round trip,
            // station 0 is also placed before every other station it is not already ranked
            // against, so the depot comes first; with 3 stations and no precedence rules this adds
            // (0,1) and (0,2).
            for (uint stationA = 0; stationA < stationNumber; stationA++)
            {
                for (uint stationB = 0; stationB < stationNumber; stationB++)
                {
                    if (precedenceMetric.IsRankedBefore((int) stationA, (int) stationB))
                    {
                        constraintsList.Add(new Tuple<uint, uint>(stationA, stationB));
                    }
                    else if (TypeOfRoute == RouteType.RoundTrip)
                    {
                        if (stationA == 0 && stationB != 0)
                        {
                            constraintsList.Add(new Tuple<uint, uint>(stationA, stationB));
                        }
                    }
                }
            }

            tspMatrixSolver.SetConstraints(constraintsList, ValidateConstraints);

            tspMatrixSolver.SetNumberOfIterations(NumberOfIterations);

            tspMatrixSolver.SetIsRoundTrip(TypeOfRoute == RouteType.RoundTrip);
            

            // Execute Solver
            long bestCost = long.MaxValue;
            // Holds the cost of the most recent route, so progress-only events repeat that last
            // cost.
            long currentCost = long.MaxValue;
            Route bestSolution = null;
            long foundSolutions = 0;
            int progressPercentage = 0;

            // A null solution only updates the progress figure. A non-null one is costed and
            // becomes the best when strictly cheaper. Nothing is raised until some route exists,
            // so progress arriving before the first solution is silent. FoundSolutions counts
            // raised events, including progress-only ones, not distinct routes.
            void processIntermediateSolution(uint[] currentSolution, int? progress)
            {
                if (progress.HasValue)
                {
                    progressPercentage = progress.Value;
                }

                // solution is a copy for now to prevent the pointer reuse
                bool newBest = false;
                if (currentSolution != null)
                {
                    // A new Route is built from the array before it is kept, and constructing it
                    // runs the Route checks, so a malformed array throws here.
                    Route solution = new Route(currentSolution);
                    currentCost = RouteHelpers.SumRouteCosts(solution, costMetric);
                    if (currentCost < bestCost)
                    {
                        bestCost = currentCost;
                        bestSolution = solution;
                        newBest = true;
                    }
                }

                // only report a solution of one exists
                if (bestSolution != null)
                {
                    // that's the output interface for the _caller_
                    var args = new SolutionFoundEventArgs
                    {
                        FoundSolutions = ++foundSolutions,
                        CurrentCost = currentCost,
                        BestCost = bestCost,
                        BestSolution = bestSolution,
                        ProgressPercentage = progressPercentage,
                        NewBest = newBest
                    };
                    this.OnSolutionFound(args);
                }
            }

            progressMonitor.ProgressReported += (object sender, double percentage) =>
            {
                // The library reports a fraction, scaled here to a percentage and truncated: 0.425
                // becomes 42.
                processIntermediateSolution(null, (int)(percentage * 100));
            };

            solutionReporter.SolutionReported += (object sender, uint[] currentSolution) =>
            {
                processIntermediateSolution(currentSolution, null);
            };

            tspMatrixSolver.Execute(cancelController, progressMonitor, solutionReporter);
            uint[] uintResult = tspMatrixSolver.GetResult();

            // The final result goes through the same path with progress 100, so it is costed,
            // compared and raised like any other solution.
            processIntermediateSolution(uintResult, 100);

            // TSPMatrixSolver only returns a uint array solution, we are only interested in the best
            return bestSolution;
        }

        /// <summary>
        /// Each cost is cast to uint, so it has to fit the unsigned 32-bit range the matrix holds;
        /// the matrix is n by n, including the diagonal.
        /// </summary>
        private uint[,] ConstantCostMetricToMatrix(ICostMetric costMetric)
        {
            var n = costMetric.StationNumber;
            var matrix = new uint[n, n];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    matrix[i, j] = (uint)costMetric.GetCostBetween(i, j);
                }
            }
            return matrix;
        }
    }
}
