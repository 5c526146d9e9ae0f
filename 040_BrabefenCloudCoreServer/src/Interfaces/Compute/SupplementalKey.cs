/*
 * Holds a key string with flags and a type, and converts implicitly to its Key string wherever a
 * string is expected.
 */
using System;

namespace Brabefen.Cloud.Core.Server.Interfaces.Compute
{
    public sealed class SupplementalKey
    {
        public SupplementalKey()     { }

        public string Key;
        public bool Cumulative;
        public Type SupplementalType;
        public bool ReadOnly;

        public static implicit operator string(SupplementalKey k)
        {
            return k.Key;
        }
    }
}
