// Stand-in for PetaPoco's Database (only the members the connector calls), on the provider named by the connection string.
namespace PetaPoco
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;

    public class Database : Lanvodex.Connector.Model.IDatabase, IDisposable
    {
        private readonly DbProviderFactory factory;

        private readonly string connectionString;

        public Database(string connectionStringName)
        {
            var settings = ConfigurationManager.ConnectionStrings[connectionStringName];
            if (settings == null)
            {
                throw new InvalidOperationException("Can't find a connection string with the name '" + connectionStringName + "'");
            }

            this.connectionString = settings.ConnectionString;
            this.factory = DbProviderFactories.GetFactory(settings.ProviderName);
        }

        public void Dispose()
        {
            // each call opens and closes its own connection, so nothing is held between calls
        }

        public object Insert(object poco)
        {
            var table = TableInfo.FromPoco(poco.GetType());
            // The key column is always left out of the INSERT, even when the key is not
            // auto-increment; PetaPoco writes the key itself when autoIncrement is false.
            var columns = Columns(poco.GetType()).Where(p => !IsKey(p, table.PrimaryKey)).ToList();
            var sql = Sql.Builder.Append(
                "INSERT INTO [" + table.TableName + "] (" + string.Join(", ", columns.Select(p => "[" + p.Name + "]")) + ")" +
                " VALUES (" + string.Join(", ", columns.Select((p, i) => "@" + i)) + ")",
                columns.Select(p => p.GetValue(poco, null)).ToArray());

            using (var connection = this.Open())
            {
                using (var command = Command(connection, sql))
                {
                    command.ExecuteNonQuery();
                }

                // The new id is always read with SQLite's last_insert_rowid(), whatever provider
                // the connection string names; PetaPoco picks the id query that suits the database
                // type.
                using (var command = Command(connection, Sql.Builder.Append("SELECT last_insert_rowid()")))
                {
                    var id = command.ExecuteScalar();
                    var key = Columns(poco.GetType()).FirstOrDefault(p => IsKey(p, table.PrimaryKey));
                    if (key != null)
                    {
                        id = FromDb(id, key.PropertyType);
                        key.SetValue(poco, id, null);
                    }

                    return id;
                }
            }
        }

        public int Update(object poco)
        {
            var table = TableInfo.FromPoco(poco.GetType());
            return this.Update(table.TableName, table.PrimaryKey, poco);
        }

        public int Update(string tableName, string primaryKeyName, object poco)
        {
            var columns = Columns(poco.GetType()).Where(p => !IsKey(p, primaryKeyName)).ToList();
            var key = Columns(poco.GetType()).First(p => IsKey(p, primaryKeyName));
            var args = columns.Select(p => p.GetValue(poco, null)).ToList();
            args.Add(key.GetValue(poco, null));
            return this.Execute(Sql.Builder.Append(
                "UPDATE [" + tableName + "] SET " + string.Join(", ", columns.Select((p, i) => "[" + p.Name + "]=@" + i)) +
                " WHERE [" + primaryKeyName + "]=@" + columns.Count,
                args.ToArray()));
        }

        public int Update<T>(Sql sql)
        {
            return this.Execute(Sql.Builder.Append("UPDATE [" + TableInfo.FromPoco(typeof(T)).TableName + "]").Append(sql.SQL, sql.Arguments));
        }

        public int Execute(string sql, params object[] args)
        {
            return this.Execute(Sql.Builder.Append(sql, args));
        }

        public T SingleOrDefault<T>(string sql, params object[] args)
        {
            return this.Query<T>(Sql.Builder.Append(sql, args)).SingleOrDefault();
        }

        public IEnumerable<T> Query<T>(Sql sql)
        {
            var result = new List<T>();
            using (var connection = this.Open())
            using (var command = Command(connection, sql))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add((T)Map(reader, typeof(T)));
                }
            }

            return result;
        }

        public Page<T> Page<T>(long page, long itemsPerPage, Sql sql)
        {
            var all = Regex.Replace(sql.SQL, @"\s+ORDER\s+BY\s+[^)]*$", string.Empty, RegexOptions.IgnoreCase);
            using (var connection = this.Open())
            using (var command = Command(connection, Sql.Builder.Append("SELECT COUNT(*) FROM (" + all + ") AS t", sql.Arguments)))
            {
                return new Page<T>
                {
                    TotalItems = Convert.ToInt64(command.ExecuteScalar(), CultureInfo.InvariantCulture),
                    Items = this.Query<T>(Sql.Builder.Append(sql.SQL, sql.Arguments).Append("LIMIT @0 OFFSET @1", itemsPerPage, (page - 1) * itemsPerPage)).ToList()
                };
            }
        }

        private int Execute(Sql sql)
        {
            using (var connection = this.Open())
            using (var command = Command(connection, sql))
            {
                return command.ExecuteNonQuery();
            }
        }

        private DbConnection Open()
        {
            var connection = this.factory.CreateConnection();
            connection.ConnectionString = this.connectionString;
            connection.Open();
            return connection;
        }

        private static DbCommand Command(DbConnection connection, Sql sql)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql.SQL;
            var args = sql.Arguments;
            for (var i = 0; i < args.Length; i++)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = args[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }

            return command;
        }

        private static IEnumerable<PropertyInfo> Columns(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite);
        }

        private static bool IsKey(PropertyInfo property, string primaryKey)
        {
            return string.Equals(property.Name, primaryKey, StringComparison.OrdinalIgnoreCase);
        }

        private static object Map(IDataRecord record, Type type)
        {
            if (type == typeof(string) || type.IsValueType)
            {
                return FromDb(record.GetValue(0), type);
            }

            var poco = Activator.CreateInstance(type);
            for (var i = 0; i < record.FieldCount; i++)
            {
                var property = type.GetProperty(record.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(poco, FromDb(record.GetValue(i), property.PropertyType), null);
                }
            }

            return poco;
        }

        private static object FromDb(object value, Type type)
        {
            if (value == null || value is DBNull)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }

            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
