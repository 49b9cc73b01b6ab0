/*
 * Parses "major.minor.micro" version strings and orders them component by component. Equality,
 * hashing and comparison all use only the three numbers, so ToString, Equals and GetHashCode agree
 * with one another.
 */
using System;
using System.Text.RegularExpressions;

namespace IXRORA.Common
{
    public partial class Revision : IComparable<Revision>, IEquatable<Revision>
    {
        /// <summary>
        /// The -1 defaults are never seen after construction, because the constructor either sets
        /// all three parts or throws.
        /// </summary>
        public int Major { get; private set; } = -1;
        public int Minor { get; private set; } = -1;
        public int Micro { get; private set; } = -1;

        public Revision(string revision)
        {
            if (RevisionPattern().IsMatch(revision))
            {
                var groups = RevisionPattern().Matches(revision)[0].Groups;
                // A digit run too large for int makes int.Parse throw OverflowException.
                Major = int.Parse(groups["major"].Value);
                Minor = int.Parse(groups["minor"].Value);
                Micro = int.Parse(groups["micro"].Value);
            }
            else
                throw new ArgumentException("Not a valid revision string.");
        }

        /// <summary>
        /// Any text after the micro number is accepted and then dropped, so "1.2.3-beta" equals
        /// "1.2.3".
        /// </summary>
        [GeneratedRegex("^(?<major>\\d+)\\.(?<minor>\\d+)\\.(?<micro>\\d+)(.*)$")]
        protected static partial Regex RevisionPattern();

        public override string ToString()
        {
            return $"{Major}.{Minor}.{Micro}";
        }

        public bool IsLowerVersionThan(Revision other) => CompareTo(other) < 0;
        public bool IsHigherVersionThan(Revision other) => CompareTo(other) > 0;

        /// <summary>
        /// Compares Major, then Minor, then Micro, and stops at the first difference. For example,
        /// 1.10.0 against 1.9.5 has equal majors and minor 10 &gt; 9, so it returns a positive
        /// value. A null argument counts as lower.
        /// </summary>
        public int CompareTo(Revision? otherVersion)
        {
            if (otherVersion == null) return 1;

            if (!otherVersion.Major.Equals(Major))
                return Major.CompareTo(otherVersion.Major);

            if (!otherVersion.Minor.Equals(Minor))
                return Minor.CompareTo(otherVersion.Minor);

            if (!otherVersion.Micro.Equals(Micro))
                return Micro.CompareTo(otherVersion.Micro);

            return 0;
        }

        public bool Equals(Revision? other) =>
            other != null &&
            Major.Equals(other.Major) && Minor.Equals(other.Minor) && Micro.Equals(other.Micro);

        public override bool Equals(object? obj) => Equals(obj as Revision);

        /// <summary>
        /// Hashing the "M.m.u" text gives equal hashes to Revisions that Equals treats as equal.
        /// </summary>
        public override int GetHashCode() => $"{this}".GetHashCode();
    }
}
