/*
 * Orders the stations with the OR-Tools routing library using a single vehicle. The constructor
 * checks the starting route against both metrics; Solve adapts metrics and route to TypeOfRoute,
 * builds a model whose arc costs come from GoogleORToolsCostEvaluator and whose precedence rules
 * become constraints on a rank dimension, and seeds the search with the starting route. Through
 * GoogleORToolsSearchMonitor each solution the search reports is turned back into a Route, costed
 * with the unwrapped cost metric and raised via SolutionFound. The cheapest of those is returned,
 * but only when the model ends in success.
 */
using Google.OrTools.ConstraintSolver;
using Google.Protobuf.WellKnownTypes;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Zenlelio.WELVIREL.Simulation.TSP.Metrics;

namespace Zenlelio.WELVIREL.Simulation.TSP
{
    /// <summary>
    /// Contains all information relevant to run Google OR-Tools TSP solver.
    /// </summary>
    public class GoogleORToolsTSPSolver : AbstractTSPSolver
    {
        /// <summary>
        /// Default value of VEHICLE_NUMBER (i.e. 1) represents a 'single vehicle' TSP.
        /// </summary>
        private const int VEHICLE_NUMBER = 1;

        /// <summary>
        /// When null, the library's default solution limit and time limit are kept; TimeLimitMs is
        /// converted to a protobuf Duration when solving.
        /// </summary>
        public long? SolutionLimit { get; set; }
        public long? TimeLimitMs { get; set; }
        /// <summary>
        /// Translated to the native enum by GetNativeMetaheuristic at solve time; the constructor
        /// sets GuidedLocalSearch.
        /// </summary>
        public Metaheuristic SearchMetaheuristic { get; set; }

        /// <summary>
        /// Stored as given or built in the constructor; Solve reads it as a copy so it is never
        /// changed by solving.
        /// </summary>
        protected Route InitialRoute { get; private set; }

        /// <summary>
        /// Without a starting route, one is built by sorting 0..n-1 by the precedence metric. A
        /// supplied or built route must then match the cost metric's station count, keep every
        /// precedence rule and hold each station once, or an ArgumentException is thrown.
        /// </summary>
        public GoogleORToolsTSPSolver(ICostMetric costMetric, IPrecedenceMetric precedenceMetric = null, Route initialRoute = null)
            : base(costMetric, precedenceMetric)
        {
            if (initialRoute == null)
            {
                initialRoute = RouteHelpers.CreateInitialRoute(PrecedenceMetric);
            }

            if (initialRoute.StationNumber != CostMetric.StationNumber)
            {
                throw new ArgumentException("stationNumber not fitting for initialroute");
            }
            if (!RouteHelpers.IsRouteFittingPrecedence(initialRoute, PrecedenceMetric))
            {
                throw new ArgumentException("initial route not fitting to precedenceMetric");
            }
            if (initialRoute.ContainsDuplicates())
            {
                throw new ArgumentException("initial route contains the same station multiple times");
            }

            this.SearchMetaheuristic = Metaheuristic.GuidedLocalSearch;
            this.InitialRoute = initialRoute;
        }

        public GoogleORToolsTSPSolver(ICostMetric costMetric, Route initialRoute)
            : this(costMetric, null, initialRoute)
        {
        }

        /// <summary>
        /// Throws ArgumentException when the seeded route breaks the model's constraints, returns
        /// null when the model does not end in ROUTING_SUCCESS, and otherwise returns the cheapest
        /// route reported during the search.
        /// </summary>
        protected override Route Solve(CancellationToken cancellationToken)
        {
            // Declare Variables
            var costMetric = this.CostMetric;
            var precedenceMetric = this.PrecedenceMetric;
            // ToInt32Array yields a copy, so the shifts and removals below leave InitialRoute
            // untouched.
            var initialRoute = this.InitialRoute.ToInt32Array();

            // handle RouteType
            if (this.TypeOfRoute == RouteType.ClosedRoute)
            {
                // For a closed route both metrics are wrapped and every station index shifts up by
                // one, so model node 0 is not a real station; GetRoutesArray later drops node 0
                // and shifts back down.
                costMetric = new DummyDepotCostMetric(costMetric);
                precedenceMetric = new DummyDepotPrecedenceMetric(precedenceMetric);
                initialRoute = RouteHelpers.IncrementRouteBase(initialRoute);
            }
            else
            {
                // On the other route types, station 0 acts as the depot and must lead the route;
                // it is then removed because the routes handed to ReadAssignmentFromRoutes list
                // only the nodes between the vehicle's start and end.
                if (initialRoute[0] != 0)
                {
                    throw new ArgumentException("Depot must be first at InitialRoute if RoundTrip is used");
                }

                var intlist = initialRoute.ToList();
                intlist.RemoveAt(0);
                initialRoute = intlist.ToArray();
            }

            // Taken after wrapping, so for a closed route this is the wrapped metric's count,
            // which the model and the rank constraints both use.
            int stationNumber = costMetric.StationNumber;
            // One vehicle, with node 0 as its start and end depot.
            var manager = new RoutingIndexManager(stationNumber, VEHICLE_NUMBER, 0);
            var routingModel = new RoutingModel(manager);

            // SettingParameters for solution
            RoutingSearchParameters options = operations_research_constraint_solver.DefaultRoutingSearchParameters();
            options.LocalSearchMetaheuristic = GetNativeMetaheuristic(this.SearchMetaheuristic);
            if (this.SolutionLimit.HasValue)
            {
                options.SolutionLimit = this.SolutionLimit.Value;
            }
            if (this.TimeLimitMs != null)
            {
                options.TimeLimit = Duration.FromTimeSpan(TimeSpan.FromMilliseconds(this.TimeLimitMs.Value));
            }

            // set up callback function
            var evaluator = new GoogleORToolsCostEvaluator(costMetric, manager);
            GC.KeepAlive(evaluator);
            // The registered callback is used as the arc cost for every vehicle, here the single
            // one.
            var costEvaluationId = routingModel.RegisterTransitCallback(evaluator.Run);
            routingModel.SetArcCostEvaluatorOfAllVehicles(costEvaluationId);

            // set up precedences
            var solver = routingModel.solver();
            // Instead of a distance dimension we use here the rank dimension
            routingModel.AddConstantDimension(1, stationNumber, false, "rank");
            // The constant dimension adds 1 per arc up to a cap of stationNumber, and the false
            // flag leaves the start cumul unfixed; since the value grows along the route,
            // comparing two nodes' cumuls compares their positions.
            RoutingDimension rankDimension = routingModel.GetDimensionOrDie("rank");

            // Use the precedence matrix to set our constraints:
            for (int i = 0; i < stationNumber; i++)
            {
                for (int j = 0; j < stationNumber; j++)
                {
                    // Example: if station 2 must precede station 5, the constraint rank(2) <
                    // rank(5) rejects any route that visits 5 first.
                    if (precedenceMetric.IsRankedBefore(i, j)) //if Station i preceds Station j
                    {
                        // Cumulative = cummulative: root expression of type int expression "cumulative" (e.g. cummulative cost)
                        //  i.e. rank increases with each step
                        // CumulVar(a) == Q value of element a
                        // --> increasing rank for each element
                        solver.Add(solver.MakeLess(rankDimension.CumulVar(i), rankDimension.CumulVar(j)));
                    }
                }
            }

            // The model has to be closed before an assignment can be read from routes or checked
            // against it.
            routingModel.CloseModelWithParameters(options);

            // ReadAssignmentFromRoutes takes one long array per vehicle, so the int route is
            // copied into the single row.
            var routeArray = new long[VEHICLE_NUMBER][];
            routeArray[0] = new long[initialRoute.Length];
            for (int i = 0; i < initialRoute.Length; i++)
            {
                routeArray[0][i] = initialRoute[i];
            }
            Assignment initialAssignment = routingModel.ReadAssignmentFromRoutes(routeArray, true);

            // A missing assignment or one that fails CheckAssignment means the seed route cannot
            // start the search, which is reported as an argument error rather than left to the
            // solver.
            if ((initialAssignment is null) || (!routingModel.solver().CheckAssignment(initialAssignment)))
            {
                throw new ArgumentException("The assignment is not satisfying all constraints! (e.g. initialRoute violating precedenceConstraints)");
            }

            var searchMonitor = new GoogleORToolsSearchMonitor(solver);
            
            // Shared by the local function and the monitor handler below, so these values carry
            // over from one reported solution to the next.
            long bestCost = long.MaxValue;
            Route bestSolution = null;
            long foundSolutions = 0;
            // Costs every reported route with this.CostMetric, not the wrapped metric, because the
            // routes arrive already mapped back to real station indices. A route becomes the best
            // only when strictly cheaper, so on a tie the earlier one is kept. A pending
            // cancellation ends the search from inside this callback, and the event is still
            // raised for the current solution.
            void addToListOfSolutions(Route currentSolution)
            {
                var currentCost = RouteHelpers.SumRouteCosts(currentSolution, this.CostMetric);
                var newBest = currentCost < bestCost;
                if (newBest)
                {
                    bestCost = currentCost;
                    bestSolution = currentSolution;
                }

                // CancellationToken.None can never be cancelled, so checking it first just skips a
                // pointless query.
                if (cancellationToken != CancellationToken.None && cancellationToken.IsCancellationRequested)
                {
                    solver.FinishCurrentSearch();
                }

                var args = new SolutionFoundEventArgs
                {
                    FoundSolutions = ++foundSolutions,
                    CurrentCost = currentCost,
                    BestCost = bestCost,
                    BestSolution = bestSolution,
                    NewBest = newBest
                };
                this.OnSolutionFound(args);
            }

            searchMonitor.SolutionFound += (object sender, bool willResume) =>
            {
                // During the search no final Assignment exists yet, so this overload reads the
                // current values of the next variables directly.
                var currentRoutesArray = GetRoutesArray(routingModel, manager, VEHICLE_NUMBER, this.TypeOfRoute);
                var currentSolution = new Route(currentRoutesArray[0]);
                addToListOfSolutions(currentSolution);
            };

            // The monitor is attached after the model is closed and before solving, so it sees
            // every solution of this search.
            routingModel.AddSearchMonitor(searchMonitor);

            // get solution
            Assignment solution = null;
            try
            {
                // An OperationCanceledException from the solve is caught so that the solutions
                // collected so far can still be returned below.
                solution = routingModel.SolveFromAssignmentWithParameters(initialAssignment, options);
            }
            catch (OperationCanceledException) { }

            Route res = null;
            // The library status is compared as an int against the local mirror enum of its
            // values.
            if ((int)RoutingModelStatus.ROUTING_SUCCESS == (int)routingModel.GetStatus())
            {
                if (solution != null)
                {
                    var routesArray = GetRoutesArray(solution, routingModel, manager, VEHICLE_NUMBER, this.TypeOfRoute);
                    res = new Route(routesArray[0]);

                    
                    addToListOfSolutions(res); // reports solution back to the consumer
                }

                // The result is the cheapest route seen during the whole search, which is not
                // necessarily the final assignment just reported.
                res = bestSolution;
            }

            // Keeps the model and the monitor reachable until the solve has returned, because the
            // native search calls back into them.
            GC.KeepAlive(routingModel);
            GC.KeepAlive(searchMonitor);

            return res;
        }

        /// <summary>
        /// Walks the vehicle's chain from Start through the next variables of the finished
        /// assignment until the end node, which is never added. Node 0 is dropped unless the route
        /// is a round trip, and closed routes are shifted back down by one. Example, closed route:
        /// nodes 0, 3, 1, 2 become 3, 1, 2 and then 2, 0, 1.
        /// </summary>
        private static int[][] GetRoutesArray(Assignment assignment, RoutingModel routingModel, RoutingIndexManager manager, int vehicleNumber, RouteType routeType)
        {
            List<int[]> routesList = new List<int[]>();

            for (int vehicle = 0; vehicle < vehicleNumber; vehicle++)
            {
                List<int> nodeList = new List<int>();
                for (long i = routingModel.Start(vehicle); !routingModel.IsEnd(i); i = assignment.Value(routingModel.NextVar(i)))
                {
                    int node = manager.IndexToNode(i);
                    // means alway cutoff the vehicle start (would be on depot as IndexToNode(0)=0) 
                    // Routes that do not start or end at the starting node __are__ valid... -> we need to remove it manually
                    if (node != 0 || routeType == RouteType.RoundTrip)
                        nodeList.Add(node);
                }
                if (RouteType.ClosedRoute == routeType)
                    routesList.Add(RouteHelpers.DecrementRouteBase(nodeList.ToArray()));
                else
                    routesList.Add(nodeList.ToArray());
            }

            return routesList.ToArray();
        }
        /// <summary>
        /// Same walk as the overload above, but it reads the values the next variables hold in the
        /// running search, so it is only meaningful while a solution is being reported.
        /// </summary>
        private static int[][] GetRoutesArray(RoutingModel routingModel, RoutingIndexManager manager, int vehicleNumber, RouteType routeType)
        {
            List<int[]> routesList = new List<int[]>();

            for (int vehicle = 0; vehicle < vehicleNumber; vehicle++)
            {
                List<int> nodeList = new List<int>();
                for (long i = routingModel.Start(vehicle); !routingModel.IsEnd(i); i = routingModel.NextVar(i).Value())
                {
                    int node = manager.IndexToNode(i);
                    // means alway cutoff the vehicle start (would be on depot as IndexToNode(0)=0) 
                    // Routes that do not start or end at the starting node __are__ valid... -> we need to remove it manually
                    if (node != 0 || routeType == RouteType.RoundTrip)
                        nodeList.Add(node);
                }
                if (RouteType.ClosedRoute == routeType)
                    routesList.Add(RouteHelpers.DecrementRouteBase(nodeList.ToArray()));
                else
                    routesList.Add(nodeList.ToArray());
            }

            return routesList.ToArray();
        }

        /// <summary>
        /// Any value outside the four mapped members, for example an unnamed cast integer, throws
        /// NotSupportedException when Solve reads it.
        /// </summary>
        private static LocalSearchMetaheuristic.Types.Value GetNativeMetaheuristic(Metaheuristic metaheuristic)
        {
            switch (metaheuristic)
            {
                case Metaheuristic.GuidedLocalSearch:
                    return LocalSearchMetaheuristic.Types.Value.GuidedLocalSearch;
                case Metaheuristic.SimulatedAnnealing:
                    return LocalSearchMetaheuristic.Types.Value.SimulatedAnnealing;
                case Metaheuristic.TabuSearch:
                    return LocalSearchMetaheuristic.Types.Value.TabuSearch;
                case Metaheuristic.GreedyDescent:
                    return LocalSearchMetaheuristic.Types.Value.GreedyDescent;
                default:
                    throw new NotSupportedException("Metaheuristic not supported");
            }
        }

        /// <summary>
        /// Search Metaheuristics for optimization
        /// This prevents the direct usage of the enum value in the interface on the consumer's side.
        /// </summary>
        public enum Metaheuristic
        {
            /// <summary>
            /// The numeric values are fixed and do not have to match the library's own numbering,
            /// since GetNativeMetaheuristic maps by name.
            /// </summary>
            GuidedLocalSearch = 0,
            SimulatedAnnealing = 1,
            TabuSearch = 2,
            GreedyDescent = 3
        }

        /// <summary>
        /// RoutingModelStatus copied from OR-Tools RoutingModelStatus
        /// This prevents the direct usage of the enum value in the interface on the consumer's side.
        /// </summary>
        private enum RoutingModelStatus
        {
            /// <summary>
            /// The numbers must equal the library's status codes, because the check in Solve
            /// compares them as ints.
            /// </summary>
            ROUTING_NOT_SOLVED = 0,
            ROUTING_SUCCESS = 1,
            ROUTING_FAIL = 2,
            ROUTING_FAIL_TIMEOUT = 3,
            ROUTING_INVALID = 4
        }
    }
}
