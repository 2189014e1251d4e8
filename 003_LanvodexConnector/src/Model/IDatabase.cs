/*
 * Declares the PetaPoco database operations the connector relies on: inserts, several Update
 * overloads, raw execution, single-row and paged queries, and disposal.
 */
namespace Lanvodex.Connector.Model
{
    using System.Collections.Generic;
    using PetaPoco;

    public interface IDatabase
    {
        void Dispose();
        object Insert(object poco);
        int Update(object poco);
        int Update<T>(Sql sql);
        int Execute(string sql, params object[] args);
        T SingleOrDefault<T>(string sql, params object[] args);
        IEnumerable<T> Query<T>(Sql sql);
        Page<T> Page<T>(long page, long itemsPerPage, Sql sql);
        int Update(string tableName, string primaryKeyName, object poco);

    }
}
