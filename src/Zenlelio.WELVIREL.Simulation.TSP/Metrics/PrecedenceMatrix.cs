/*
 * Stores precedences as a square bool matrix in which [a, b] set to true means a comes before b.
 * Cycles are found by a depth-first search over these edges. SetRankedBefore only adds edges;
 * nothing removes them.
 */
namespace Zenlelio.WELVIREL.Simulation.TSP.Metrics
{
    public class PrecedenceMatrix : IPrecedenceMetric
    {
        private readonly bool[,] _rankedBefore;

        public int StationNumber { get; private set; }

        public PrecedenceMatrix(int stationNumber)
        {
            StationNumber = stationNumber;
            // The size is fixed here, and an index outside 0..n-1 throws IndexOutOfRangeException
            // from the array.
            _rankedBefore = new bool[stationNumber, stationNumber];
        }

        public void SetRankedBefore(int stationA, int stationB)
        {
            _rankedBefore[stationA, stationB] = true;
        }

        public bool IsRankedBefore(int stationA, int stationB)
        {
            return _rankedBefore[stationA, stationB];
        }

        public bool HasCyclicalDependencies()
        {
            // 0: not visited, 1: on the current path, 2: done
            var state = new int[StationNumber];
            // A search starts from every station so that unconnected groups are covered. The state
            // array is shared across starts, so a finished station is not searched again.
            for (int i = 0; i < StationNumber; i++)
            {
                if (IsOnCycle(i, state))
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsOnCycle(int station, int[] state)
        {
            if (state[station] != 0)
            {
                // Meeting a station still marked 1 means the path has looped back to itself. With
                // 0<1, 1<2 and 2<0, the search runs 0→1→2→0 and finds 0 marked 1;
                // SetRankedBefore(a, a) also counts as a cycle.
                return state[station] == 1;
            }
            state[station] = 1;
            for (int next = 0; next < StationNumber; next++)
            {
                if (_rankedBefore[station, next] && IsOnCycle(next, state))
                {
                    return true;
                }
            }
            // A station is marked done only after all its successors are searched, so later starts
            // that reach it return false at once.
            state[station] = 2;
            return false;
        }
    }
}
