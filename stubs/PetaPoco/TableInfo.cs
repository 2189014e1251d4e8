// Stand-in for PetaPoco's TableInfo (table name and primary key of a POCO type).
namespace PetaPoco
{
    using System;

    /// <summary>
    /// Carries only the table name and primary key; PetaPoco's TableInfo also has AutoIncrement and
    /// SequenceName.
    /// </summary>
    public class TableInfo
    {
        public string TableName { get; set; }

        public string PrimaryKey { get; set; }

        public static TableInfo FromPoco(Type type)
        {
            var table = (TableNameAttribute)Attribute.GetCustomAttribute(type, typeof(TableNameAttribute));
            var key = (PrimaryKeyAttribute)Attribute.GetCustomAttribute(type, typeof(PrimaryKeyAttribute));
            return new TableInfo
            {
                TableName = table != null ? table.Value : type.Name,
                PrimaryKey = key != null ? key.Value : "ID"
            };
        }
    }
}
