/*
 * Declares PetaPoco's mapping hooks. These cover table metadata for a type, per-property column
 * mapping whose ref arguments the mapper may change, and value converters in each direction.
 */
namespace PetaPoco
{
    using System;
    using System.Reflection;

    public interface IMapper
    {
        void GetTableInfo(Type t, TableInfo ti);

        bool MapPropertyToColumn(PropertyInfo pi, ref string columnName, ref bool resultColumn);

        Func<object, object> GetFromDbConverter(PropertyInfo pi, Type SourceType);

        Func<object, object> GetToDbConverter(Type SourceType);
    }
}
