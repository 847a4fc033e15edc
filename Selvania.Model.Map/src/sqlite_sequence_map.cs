/*
 * Maps SQLite's built-in sqlite_sequence table, whose name and seq columns record each
 * AUTOINCREMENT table's last issued rowid.
 */
using NLite.Data.Mapping.Fluent;


namespace Selvania.Model.Map.Map
{
    internal sealed class sqlite_sequence_map : ClassMap<sqlite_sequence>
    {
        public sqlite_sequence_map()
        {
            TableName("sqlite_sequence");
            Column(q => q.name).ColumnName("name");
            Column(q => q.seq).ColumnName("seq");
        }
    }
}
