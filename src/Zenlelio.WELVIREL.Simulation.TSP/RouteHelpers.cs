/*
 * Holds static helpers over Route and the metrics: building and sorting a route so it keeps every
 * precedence rule, checking a route against those rules, summing a route's leg costs, shuffling a
 * route in place, and shifting every index of an array by one. The solvers use the shifts to move
 * between real station indices and a numbering whose node 0 is not a real station. Sorting and
 * checking both reject a precedence metric with cyclical dependencies and assume the route's
 * entries are the stations 0 to Length - 1.
 */
using System;
using System.Linq;
using Zenlelio.WELVIREL.Simulation.TSP.Exceptions;
using Zenlelio.WELVIREL.Simulation.TSP.Metrics;

namespace Zenlelio.WELVIREL.Simulation.TSP
{
    public static class RouteHelpers
    {
        /// <summary>
        /// Starts from the identity order 0..n-1 and sorts it, so the result depends only on the
        /// precedence metric.
        /// </summary>
        public static Route CreateInitialRoute(IPrecedenceMetric precedenceMetric)
        {
            if (precedenceMetric == null)
            {
                throw new ArgumentNullException("precedenceMetric");
            }
            int stationNumber = precedenceMetric.StationNumber;

            int[] unorderedIndexarray = new int[stationNumber];
            for (int i = 0; i < stationNumber; i++)
            {
                unorderedIndexarray[i] = i;
            }

            var initialRoute = SortRoute(new Route(unorderedIndexarray), precedenceMetric);
            return initialRoute;
        }

        /// <summary>
        /// Passes over the list until a pass moves nothing. For each position, the station is moved
        /// in front of the earliest station it has to precede, if that one sits earlier. Rejecting
        /// cyclic metrics first is what lets the passes settle. Example: order [0, 1, 2] with 2
        /// before 0; at i = 2, station 2 is moved to position 0, giving [2, 0, 1], and the next
        /// pass changes nothing.
        /// </summary>
        public static Route SortRoute(Route unorderedRoute, IPrecedenceMetric precedenceMetric)
        {
            if (unorderedRoute == null)
            {
                throw new ArgumentNullException("unorderedRoute");
            }
            if (precedenceMetric == null)
            {
                throw new ArgumentNullException("precedenceMetric");
            }
            if (precedenceMetric.HasCyclicalDependencies())
            {
                throw new CyclicalDependencyException("Cyclical Dependency detected");
            }
            if (unorderedRoute.StationNumber != precedenceMetric.StationNumber)
            {
                throw new ArgumentException("unorderedroute and precedenceMetric must have the same StationNumber");
            }
            var stationCount = unorderedRoute.Length;
            bool isSorted = true;
            var unsortedIndexlist = unorderedRoute.ToInt32Array().ToList();

            do
            {
                isSorted = true;
                for (int i = 0; i < stationCount; i++)
                {
                    int currentIndex = unsortedIndexlist[i];
                    int firstIndexOfCurrent = i;
                    // Here j is used as a station index, which relies on the route holding the
                    // stations 0 to stationCount - 1.
                    for (int j = 0; j < stationCount; j++)
                    {

                        // case 1: IsRankedBefore: currentIndex becomes smaller
                        if (precedenceMetric.IsRankedBefore(currentIndex, j))
                        {
                            int necessaryStation = j;
                            int indexOfNecessaryStationInUnsortedList = unsortedIndexlist.IndexOf(necessaryStation);
                            firstIndexOfCurrent = Math.Min(firstIndexOfCurrent, indexOfNecessaryStationInUnsortedList);
                        }

                    }
                    if (firstIndexOfCurrent != i)
                    {
                        isSorted = false;
                        unsortedIndexlist.RemoveAt(i);
                        unsortedIndexlist.Insert(firstIndexOfCurrent, currentIndex);
                    }
                }
            }
            while (isSorted == false);

            return new Route(unsortedIndexlist.ToArray());
        }

        /// <summary>
        /// Uses the same scan as SortRoute but moves nothing; it returns false at the first station
        /// found after one it has to precede. A route whose station count differs from the metric's
        /// throws instead of returning false.
        /// </summary>
        public static bool IsRouteFittingPrecedence(Route route, IPrecedenceMetric precedenceMetric)
        {
            if (route == null)
            {
                throw new ArgumentNullException("route");
            }
            if (precedenceMetric == null)
            {
                throw new ArgumentNullException("precedenceMetric");
            }
            if (precedenceMetric.HasCyclicalDependencies())
            {
                throw new CyclicalDependencyException("Cyclical Dependency detected");
            }
            if (route.StationNumber != precedenceMetric.StationNumber)
            {
                throw new ArgumentException("unorderedroute and precedenceMetric must have the same StationNumber");
            }
            var stationCount = route.Length;


            for (int i = 0; i < stationCount; i++)
            {
                int currentIndex = route[i];
                int firstIndexOfCurrent = i;
                for (int j = 0; j < stationCount; j++)
                {

                    // case 1: IsRankedBefore: currentIndex becomes smaller
                    if (precedenceMetric.IsRankedBefore(currentIndex, j))
                    {
                        int necessaryStation = j;
                        int indexOfNecessaryStationInUnsortedList = Array.IndexOf(route.ToInt32Array(), necessaryStation);
                        if (firstIndexOfCurrent > indexOfNecessaryStationInUnsortedList)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Adds the cost of each consecutive leg; there is no leg back from the last station to the
        /// first, and a single-station route costs 0. Example: [2, 0, 1] costs cost(2,0) +
        /// cost(0,1).
        /// </summary>
        public static long SumRouteCosts(Route route, ICostMetric costMetric)
        {
            if (route == null)
            {
                throw new ArgumentNullException("route");
            }
            if (costMetric == null)
            {
                throw new ArgumentNullException("costMetric");
            }
            long totalCost = 0;
            for (int i = 0; i < (route.Length - 1); i++)
            {
                totalCost += costMetric.GetCostBetween(route[i], route[i + 1]);
            }
            return totalCost;
        }

        /// <summary>
        /// Swaps reorderCount randomly chosen pairs in the caller's array; a swap where both picks
        /// land on the same position changes nothing, and a count of 0 leaves the array as it is. A
        /// new unseeded Random is created on each call.
        /// </summary>
        public static void ReorderRoute(ref int[] route, uint reorderCount)
        {
            if (route == null)
            {
                throw new ArgumentNullException("route");
            }

            int n = route.Length;
            var random = new Random();
            for (uint i =0; i < reorderCount; i++)
            {
                int a = random.Next(0, n);
                int b = random.Next(0, n);
                (route[a], route[b]) = (route[b], route[a]);
            }
        }

        /// <summary>
        /// Returns a new array with every value one lower and leaves the input unchanged;
        /// GoogleORToolsTSPSolver uses it to map model nodes back to stations.
        /// </summary>
        public static int[] DecrementRouteBase(int[] route)
        {
            if (route == null)
            {
                throw new ArgumentNullException("route");
            }

            var decreasedRouteArray = new int[route.Length];
            Array.Copy(route, decreasedRouteArray, route.Length);
            for (int i = 0; i < decreasedRouteArray.Length; i++)
            {
                decreasedRouteArray[i]--;
            }
            return decreasedRouteArray;
        }

        /// <summary>
        /// Returns a new array with every value one higher and leaves the input unchanged, freeing
        /// node 0 of the model.
        /// </summary>
        public static int[] IncrementRouteBase(int[] route)
        {
            if (route == null)
            {
                throw new ArgumentNullException("route");
            }
            var increasedRouteArray = new int[route.Length];
            Array.Copy(route, increasedRouteArray, route.Length);
            for (int i = 0; i < increasedRouteArray.Length; i++)
            {
                increasedRouteArray[i]++;
            }
            return increasedRouteArray;
        }

        /// <summary>
        /// Unsigned counterpart of the int overload; copies first, then lowers every element by
        /// one.
        /// </summary>
        public static uint[] DecrementRouteBase(uint[] route)
        {
            if (route == null)
            {
                throw new ArgumentNullException("route");
            }

            var decreasedRouteArray = new uint[route.Length];
            Array.Copy(route, decreasedRouteArray, route.Length);
            for (int i = 0; i < decreasedRouteArray.Length; i++)
            {
                decreasedRouteArray[i]--;
            }
            return decreasedRouteArray;
        }

        /// <summary>
        /// Unsigned counterpart of the int overload; copies first, then raises every element by
        /// one.
        /// </summary>
        public static uint[] IncrementRouteBase(uint[] route)
        {
            if (route == null)
            {
                throw new ArgumentNullException("route");
            }
            var increasedRouteArray = new uint[route.Length];
            Array.Copy(route, increasedRouteArray, route.Length);
            for (int i = 0; i < increasedRouteArray.Length; i++)
            {
                increasedRouteArray[i]++;
            }
            return increasedRouteArray;
        }
    }
}
