// Stand-in for the host CMS's Sitecore.Data.ID and ShortID: a GUID written as {XXXXXXXX-...} (ShortID: 32 hex digits).
using System;

namespace Sitecore.Data
{
    public sealed class ID
    {
        public ID(Guid guid)
        {
            this.Guid = guid;
        }

        public ID(string id) : this(Guid.Parse(id))
        {
        }

        public Guid Guid { get; private set; }

        public static ID Parse(string id)
        {
            return new ID(id);
        }

        public static bool TryParse(string value, out ID id)
        {
            Guid guid;
            id = Guid.TryParse(value, out guid) ? new ID(guid) : null;
            return id != null;
        }

        public ShortID ToShortID()
        {
            return new ShortID(this.Guid);
        }

        public override string ToString()
        {
            return this.Guid.ToString("B").ToUpperInvariant();
        }

        public override bool Equals(object obj)
        {
            var other = obj as ID;
            return other != null && other.Guid == this.Guid;
        }

        public override int GetHashCode()
        {
            return this.Guid.GetHashCode();
        }

        public static bool operator ==(ID a, ID b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(ID a, ID b)
        {
            return !(a == b);
        }
    }

    public sealed class ShortID
    {
        private readonly Guid guid;

        public ShortID(Guid guid)
        {
            this.guid = guid;
        }

        public static ShortID NewId()
        {
            return new ShortID(Guid.NewGuid());
        }

        public override string ToString()
        {
            return this.guid.ToString("N").ToUpperInvariant();
        }
    }

    public sealed class Version
    {
        public static readonly Version Latest = new Version(0);

        public Version(int number)
        {
            this.Number = number;
        }

        public int Number { get; private set; }

        public override string ToString()
        {
            return this.Number.ToString();
        }
    }
}
