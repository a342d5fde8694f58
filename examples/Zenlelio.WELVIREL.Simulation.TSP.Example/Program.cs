/*
 * Reads stations and precedences from the command line, checks them, and prints the route that
 * each of two solvers finds for each of two route types. An argument a<b becomes a precedence, and
 * an argument x,y becomes a point whose order among the points gives its station index. Both lists
 * fill in one pass, and precedences are range-checked only once all points are known. Malformed,
 * out-of-range or cyclic input ends the run with exit code 2 before any solver starts; a finished
 * run returns 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Zenlelio.WELVIREL.Simulation.TSP.Metrics;

namespace Zenlelio.WELVIREL.Simulation.TSP.Example
{
    /// <summary>
    /// The cost between two stations is the distance between their points, rounded to a whole number.
    /// </summary>
    class DistanceCostMetric : ICostMetric
    {
        private readonly List<double[]> _points;

        /// <summary>
        /// The list is held as given, not copied, and each entry holds x at index 0 and y at index
        /// 1.
        /// </summary>
        public DistanceCostMetric(List<double[]> points)
        {
            _points = points;
        }

        public int StationNumber { get { return _points.Count; } }

        public bool IsConstant { get { return true; } }

        public long GetCostBetween(int stationA, int stationB)
        {
            double dx = _points[stationA][0] - _points[stationB][0];
            double dy = _points[stationA][1] - _points[stationB][1];
            // Math.Round rounds to the nearest whole number, with ties going to the even one.
            // Points (0,0) and (1,1) give sqrt(2) ≈ 1.41, so the cost is 1, and a distance of
            // exactly 2.5 gives 2.
            return (long)Math.Round(Math.Sqrt(dx * dx + dy * dy));
        }
    }

    /// <summary>
    /// Usage: Example x,y x,y ... [a&lt;b ...]: the stations as points (a station's index is its position)
    /// and the precedences (station a before station b).
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            var points = new List<double[]>();
            var precedences = new List<int[]>();
            foreach (var arg in args)
            {
                var before = arg.Split('<');
                var point = arg.Split(',');
                // The precedence form is tried first. An argument such as 1,2<3 fits neither form,
                // because 1,2 is no integer and 2<3 is no number, so it is refused.
                if (before.Length == 2 && int.TryParse(before[0], out int a) && int.TryParse(before[1], out int b))
                {
                    precedences.Add(new[] { a, b });
                }
                else if (point.Length == 2 && double.TryParse(point[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x)
                    && double.TryParse(point[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y))
                {
                    points.Add(new[] { x, y });
                }
                else
                {
                    Console.Error.WriteLine($"malformed argument '{arg}': expected a station x,y or a precedence a<b");
                    return 2;
                }
            }
            // A run given only precedences also ends here.
            if (points.Count == 0)
            {
                Console.Error.WriteLine("usage: Example x,y x,y ... [a<b ...]");
                return 2;
            }

            var costMetric = new DistanceCostMetric(points);
            var precedenceMatrix = new PrecedenceMatrix(points.Count);
            foreach (var precedence in precedences)
            {
                // This check runs here rather than during parsing, because a precedence may come
                // before the points it names. With three points, 1<3 is refused because 3 >= 3.
                if (Math.Max(precedence[0], precedence[1]) >= points.Count || Math.Min(precedence[0], precedence[1]) < 0)
                {
                    Console.Error.WriteLine($"malformed argument '{precedence[0]}<{precedence[1]}': there are only {points.Count} stations");
                    return 2;
                }
                precedenceMatrix.SetRankedBefore(precedence[0], precedence[1]);
            }
            // The solvers never see cyclic precedences: 0<1 together with 1<0 stops the run here.
            if (precedenceMatrix.HasCyclicalDependencies())
            {
                Console.Error.WriteLine("the precedences form a cycle");
                return 2;
            }

            foreach (var routeType in new[] { RouteType.RoundTrip, RouteType.ClosedRoute })
            {
                // The solvers are built anew for each route type, so each route type starts from
                // fresh solver objects.
                ITSPSolver[] solvers =
                {
                    new GoogleORToolsTSPSolver(costMetric, precedenceMatrix) { TimeLimitMs = 1000 },
                    new KinematicsLibTSPSolver(costMetric, precedenceMatrix) { NumberOfIterations = 20 }
                };
                foreach (var solver in solvers)
                {
                    solver.TypeOfRoute = routeType;
                    var route = solver.Solve();
                    Console.WriteLine($"{solver.GetType().Name}, {routeType}: {string.Join(" ", route.ToInt32Array())} (cost {RouteHelpers.SumRouteCosts(route, costMetric)})");
                }
            }
            return 0;
        }
    }
}
