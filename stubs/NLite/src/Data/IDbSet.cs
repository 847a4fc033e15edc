// Stand-in for the NLite ORM (replaces the NLite assembly); see DbConfiguration.cs.
namespace NLite.Data
{
    using NLite.Data.Mapping;
    using NLite.Data.Mapping.Fluent;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Text;

    /// <summary>
    /// The mapped table of T. As a query it holds the table's rows read when it is first queried;
    /// the writes go to the database at once. Update and Delete find the row by its Id column; a map
    /// without Id is read-only.
    /// </summary>
    public interface IDbSet<T> : IQueryable<T> where T : class
    {
        /// <summary>Inserts the row; a DbGenerated Id is left to the database and then set on the entity.</summary>
        int Insert(T entity);
        int Update(T entity);
        int Delete(T entity);
        /// <summary>Writes entity's column values (all but the Id) to every row that matches where.</summary>
        int Update(T entity, Expression<Func<T, bool>> where);
        /// <summary>Deletes every row that matches where.</summary>
        int Delete(T entity, Expression<Func<T, bool>> where);
    }

    internal sealed class DbSet<T> : IDbSet<T>, IReqository where T : class
    {
        private readonly DbContext context;
        private readonly ClassMap map;
        private IQueryable<T> rows;

        internal DbSet(DbContext context, ClassMap map)
        {
            this.context = context;
            this.map = map;
        }

        // The rows as of the first query on this set; a write through this set reads them again.
        private IQueryable<T> Rows
        {
            get
            {
                if (rows == null)
                    rows = new Query<T>(new QueryProvider(), Load().AsQueryable().Expression);
                return rows;
            }
        }

        public Type ElementType
        {
            get { return typeof(T); }
        }

        public Expression Expression
        {
            get { return Rows.Expression; }
        }

        public IQueryProvider Provider
        {
            get { return Rows.Provider; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Insert(T entity)
        {
            var key = RequireKey();
            var columns = map.Members.Where(q => !(q.IsPrimaryKey && q.IsDbGenerated)).ToList();
            using (var command = context.Connection.CreateCommand())
            {
                var sql = new StringBuilder("INSERT INTO ").Append(Quote(map.Table));
                if (columns.Count == 0)
                {
                    sql.Append(" DEFAULT VALUES");
                }
                else
                {
                    sql.Append(" (").Append(string.Join(", ", columns.Select(q => Quote(q.ColumnName)))).Append(") VALUES (");
                    for (int i = 0; i < columns.Count; i++)
                    {
                        sql.Append(i == 0 ? "@p" : ", @p").Append(i);
                        command.Parameters.AddWithValue("@p" + i, ValueConverter.ToDb(columns[i].GetValue(entity)));
                    }
                    sql.Append(")");
                }
                command.CommandText = sql.ToString();
                var count = command.ExecuteNonQuery();
                rows = null;

                if (key.IsDbGenerated)
                {
                    command.Parameters.Clear();
                    command.CommandText = "SELECT last_insert_rowid()";
                    key.SetValue(entity, ValueConverter.FromDb(command.ExecuteScalar(), key.MemberType));
                }
                return count;
            }
        }

        public int Update(T entity)
        {
            var key = RequireKey();
            return UpdateById(entity, ValueConverter.ToDb(key.GetValue(entity)), null);
        }

        public int Delete(T entity)
        {
            var key = RequireKey();
            return DeleteById(ValueConverter.ToDb(key.GetValue(entity)), null);
        }

        public int Update(T entity, Expression<Func<T, bool>> where)
        {
            var ids = MatchingIds(where);
            var count = 0;
            using (var transaction = context.Connection.BeginTransaction())
            {
                foreach (var id in ids)
                    count += UpdateById(entity, id, transaction);
                transaction.Commit();
            }
            return count;
        }

        public int Delete(T entity, Expression<Func<T, bool>> where)
        {
            var ids = MatchingIds(where);
            var count = 0;
            using (var transaction = context.Connection.BeginTransaction())
            {
                foreach (var id in ids)
                    count += DeleteById(id, transaction);
                transaction.Commit();
            }
            return count;
        }

        int IReqository.Insert(object entity)
        {
            return Insert((T)entity);
        }

        int IReqository.Update(object entity)
        {
            return Update((T)entity);
        }

        int IReqository.Delete(object entity)
        {
            return Delete((T)entity);
        }

        private MemberMapping RequireKey()
        {
            var key = map.Key;
            if (key == null)
                throw new NotSupportedException("The map of " + typeof(T).Name + " has no Id, so table " + map.Table + " is read-only.");
            return key;
        }

        // The where is answered over the rows read now, as a query on the set would be.
        private List<object> MatchingIds(Expression<Func<T, bool>> where)
        {
            var key = RequireKey();
            var predicate = ((Expression<Func<T, bool>>)NullSafeVisitor.Instance.Visit(where)).Compile();
            return Load().Where(predicate).Select(q => ValueConverter.ToDb(key.GetValue(q))).ToList();
        }

        private int UpdateById(T entity, object id, SQLiteTransaction transaction)
        {
            var key = map.Key;
            var columns = map.Members.Where(q => !q.IsPrimaryKey).ToList();
            if (columns.Count == 0)
                return 0;
            using (var command = context.Connection.CreateCommand())
            {
                command.Transaction = transaction;
                var sql = new StringBuilder("UPDATE ").Append(Quote(map.Table)).Append(" SET ");
                for (int i = 0; i < columns.Count; i++)
                {
                    sql.Append(i == 0 ? "" : ", ").Append(Quote(columns[i].ColumnName)).Append(" = @p").Append(i);
                    command.Parameters.AddWithValue("@p" + i, ValueConverter.ToDb(columns[i].GetValue(entity)));
                }
                sql.Append(" WHERE ").Append(Quote(key.ColumnName)).Append(" = @id");
                command.Parameters.AddWithValue("@id", id);
                command.CommandText = sql.ToString();
                rows = null;
                return command.ExecuteNonQuery();
            }
        }

        private int DeleteById(object id, SQLiteTransaction transaction)
        {
            using (var command = context.Connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "DELETE FROM " + Quote(map.Table) + " WHERE " + Quote(map.Key.ColumnName) + " = @id";
                command.Parameters.AddWithValue("@id", id);
                rows = null;
                return command.ExecuteNonQuery();
            }
        }

        // Reads every row of the table into new objects. Each column is selected as +"column": the
        // unary plus drops the declared type, so the provider hands back the stored value as it is
        // (integer, real, text, blob or null) and ValueConverter alone decides the conversion.
        private List<T> Load()
        {
            var list = new List<T>();
            if (map.Members.Count == 0)
                return list;
            using (var command = context.Connection.CreateCommand())
            {
                command.CommandText = "SELECT " + string.Join(", ", map.Members.Select(q => "+" + Quote(q.ColumnName) + " AS " + Quote(q.ColumnName)))
                    + " FROM " + Quote(map.Table);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var entity = (T)Activator.CreateInstance(typeof(T), true);
                        for (int i = 0; i < map.Members.Count; i++)
                        {
                            var member = map.Members[i];
                            member.SetValue(entity, ValueConverter.FromDb(reader.GetValue(i), member.MemberType));
                        }
                        list.Add(entity);
                    }
                }
            }
            return list;
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
