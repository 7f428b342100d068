/*
 * An immutable three-axis float point used for routing distances, exact equality and hashing.
 */
using System;

namespace SmartContainerRouting.Core.Routing
{
    public readonly struct Position : IEquatable<Position>
    {
        public float X { get; }

        public float Y { get; }

        public float Z { get; }

        public Position(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Straight-line distance. The differences and squares are computed in float and the square
        /// root in double; for example, (0,0,0) to (3,4,0) is 5.
        /// </summary>
        public double DistanceTo(Position other)
        {
            var dx = X - other.X;
            var dy = Y - other.Y;
            var dz = Z - other.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// Comparison is exact per component through float.Equals, so NaN equals NaN and points
        /// that differ only by rounding are unequal.
        /// </summary>
        public bool Equals(Position other) =>
            X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z);

        public override bool Equals(object? obj) => obj is Position other && Equals(other);

        public override int GetHashCode()
        {
            // Overflow while combining hashes wraps instead of throwing.
            unchecked
            {
                var hash = 17;
                hash = hash * 31 + X.GetHashCode();
                hash = hash * 31 + Y.GetHashCode();
                return hash * 31 + Z.GetHashCode();
            }
        }
    }
}
