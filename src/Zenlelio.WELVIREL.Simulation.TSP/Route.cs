/*
 * Holds a visiting order of stations as an array of station indices. The constructor rejects null,
 * empty and some malformed arrays, the indexer gives read-only access, and conversions to int and
 * uint arrays always return fresh copies. StationNumber is derived from the largest index rather
 * than from the length.
 */
using System;
using System.Linq;

namespace Zenlelio.WELVIREL.Simulation.TSP
{
    public class Route
    {
        private int _stationNumber;
        private int[] _data;
        public int Length { get { return _data.Length; } }
        /// <summary>
        /// Computed on first use as the largest index plus one and cached. Zero works as the
        /// not-yet-computed marker because a stored array is non-empty and non-negative, so the
        /// result is at least 1. Example: [2, 0, 1] gives 3.
        /// </summary>
        public int StationNumber
        {
            get
            {
                if (_stationNumber == 0)
                {
                    int max = -1;
                    for (int i = 0; i < this.Length; i++)
                    {
                        max = Math.Max(max, this[i]);
                    }
                    this._stationNumber = max + 1;
                }
                return this._stationNumber;
            }
        }

        public int this[int key] { get { return this._data[key]; } }

        /// <summary>
        /// The array is kept by reference, not copied, so later writes by the caller show through
        /// this Route.
        /// </summary>
        public Route(int[] routeIndices)
        {
            if (routeIndices == null)
            {
                throw new ArgumentNullException("routeIndices");
            }
            if (routeIndices.Length == 0)
            {
                throw new ArgumentException("the array-length must be > 0");
            }
            bool negativeIndicesExists = false;
            bool twoOrMoreEqualIndices = false;
            bool missingIndices = false;
            bool holeExists = false;
            // The scan stops at the first problem found. Only neighbouring equal values count as
            // repeats here, while ContainsDuplicates checks the whole array. For each position i
            // it tests whether the value i occurs anywhere; once a value is absent, any later
            // value that is present throws. Example: [0, 2, 3] finds 0, misses 1, then finds 2 and
            // throws.
            for (int i = 0; i < routeIndices.Length; i++)
            {
                if (routeIndices[i] < 0) { negativeIndicesExists = true; break; }
                if (i > 0 && routeIndices[i] == routeIndices[i - 1]) { twoOrMoreEqualIndices = true; break; }
                bool currentIndexContained = routeIndices.Contains(i);
                if (currentIndexContained && holeExists) { missingIndices = true; break; }
                if (!currentIndexContained && !holeExists) { holeExists = true; }
            }
            if (negativeIndicesExists)
            {
                throw new ArgumentException("the indices in the array should not be negative and the array indices should begin with 0");
            }
            if (twoOrMoreEqualIndices)
            {
                throw new ArgumentException("the indices in the array sould change with each index");
            }
            if (missingIndices)
            {
                throw new ArgumentException("the indices in the array must not contain holes and the lowest number should be 1");
            }
            this._data = routeIndices;
        }

        /// <summary>
        /// Each element is cast to int before the same checks run.
        /// </summary>
        public Route(uint[] routeIndices) : this(UIntToIntArray(routeIndices)) { }

        /// <summary>
        /// True when some index occurs more than once anywhere in the route, which the constructor
        /// alone does not rule out.
        /// </summary>
        public bool ContainsDuplicates()
        {
            return this.Length != this._data.Distinct().Count();
        }

        public int[] ToInt32Array()
        {
            var array = new int[this._data.Length];
            Array.Copy(this._data, array, this._data.Length);
            return array;
        }

        public uint[] ToUInt32Array()
        {
            uint[] array = new uint[this._data.Length];
            for (int i = 0; i < this._data.Length; i++)
            {
                array[i] = (uint)this._data[i];
            }
            return array;
        }

        private static int[] UIntToIntArray(uint[] array)
        {
            var intArray = new int[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                intArray[i] = (int)array[i];
            }
            return intArray;
        }

        /// <summary>
        /// Builds a new Route from a fresh copy, so the two never share an array.
        /// </summary>
        public Route GetCopy()
        {
            return new Route(this.ToInt32Array());
        }
    }

}
