// Stand-in for Unity's PropertyName, written from this project's calls.
using System;

namespace UnityEngine
{
	// A name used as a key (of exposed references).
	[Serializable]
	public struct PropertyName : IEquatable<PropertyName>
	{
		private readonly string m_Name;

		public PropertyName(string name) { m_Name = name ?? string.Empty; }

		public static implicit operator PropertyName(string name) => new PropertyName(name);

		public bool Equals(PropertyName other) => string.Equals(m_Name ?? string.Empty, other.m_Name ?? string.Empty);
		public override bool Equals(object other) => other is PropertyName p && Equals(p);
		public override int GetHashCode() => (m_Name ?? string.Empty).GetHashCode();
		public static bool operator ==(PropertyName a, PropertyName b) => a.Equals(b);
		public static bool operator !=(PropertyName a, PropertyName b) => !a.Equals(b);
		public override string ToString() => m_Name ?? string.Empty;
	}
}
