using System.Collections.Generic;

internal sealed class CacheKeyComparer : IEqualityComparer<ChunkAssembler>
{
            /// <summary>
            /// Two <see cref="ChunkAssembler"/> instances are equal when their session id
            /// and their expected length are equal.
            /// </summary>
            public bool Equals(ChunkAssembler? x, ChunkAssembler? y)
            {
                // Two nulls compare equal, matching the usual comparer contract.
                if (x is null && y is null) { return true; }

                if (x is null || y is null)
                    return false;

                return x.GetSessionId() == y.GetSessionId() &&
                       x.GetExpectedLength() == y.GetExpectedLength();
            }

            /// <summary>
            /// Hash combines only the fields Equals compares, so equal instances always hash alike;
            /// swapping the two values gives the same hash.
            /// </summary>
            public int GetHashCode(ChunkAssembler obj) =>
                obj.GetSessionId().GetHashCode() ^
                    obj.GetExpectedLength().GetHashCode();
}
