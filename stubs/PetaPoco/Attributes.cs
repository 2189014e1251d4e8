// Stand-in for PetaPoco's mapping attributes (only those the connector's POCOs use).
namespace PetaPoco
{
    using System;

    [AttributeUsage(AttributeTargets.Class)]
    public class TableNameAttribute : Attribute
    {
        public TableNameAttribute(string tableName)
        {
            this.Value = tableName;
        }

        public string Value { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PrimaryKeyAttribute : Attribute
    {
        /// <summary>
        /// Unlike PetaPoco's PrimaryKeyAttribute, this one takes no autoIncrement flag and no
        /// sequence name.
        /// </summary>
        public PrimaryKeyAttribute(string primaryKey)
        {
            this.Value = primaryKey;
        }

        public string Value { get; private set; }
    }
}
