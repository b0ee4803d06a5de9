/*
 * Models transmitter kinds as a closed set of types that compare equal by type alone. Astra is the
 * only kind, and the static Astra property returns a fresh instance on each read, which is why
 * equality cannot rely on references. All builds a new list on each call.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Torritix.TechHub.Common
{
    public abstract class Transmitter : IEquatable<Transmitter>
    {
        public static Astra Astra => new();

        public static IReadOnlyList<Transmitter> All() =>
            new List<Transmitter>
            {
                Astra,
            };

        public abstract bool Equals(Transmitter? other);

        /// <summary>
        /// Any object that is not a Transmitter compares as unequal, because the cast yields null.
        /// </summary>
        public override bool Equals(object? obj) => Equals(obj as Transmitter);

        public override int GetHashCode() => GetType().GetHashCode();
    }

    [Serializable]
    public class Astra : Transmitter
    {
        [JsonConstructor]
        public Astra()
        {
        }

        /// <summary>
        /// Any Astra instance equals any other Astra instance.
        /// </summary>
        public override bool Equals(Transmitter? other) => other is Astra;

        public override string ToString() => nameof(Astra);
    }
}
