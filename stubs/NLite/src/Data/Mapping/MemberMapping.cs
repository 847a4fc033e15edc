// Stand-in for the NLite ORM (replaces the NLite assembly that Selvania.Model.Map maps with).
// Written from the callers in Selvania.Model.Map; see DbConfiguration.cs.
namespace NLite.Data.Mapping
{
    using System;
    using System.Reflection;

    /// <summary>
    /// One mapped member of an entity: the property (or field) and the column it is stored in.
    /// ClassMap&lt;T&gt; builds these; the data context reads and writes rows through them.
    /// </summary>
    public sealed class MemberMapping
    {
        internal MemberMapping(MemberInfo member)
        {
            Member = member;
            ColumnName = member.Name;
        }

        public MemberInfo Member { get; private set; }

        /// <summary>Column name; the member's name until ColumnName(..) says otherwise.</summary>
        public string ColumnName { get; internal set; }

        /// <summary>Set by Id(..): the column that identifies a row for Update and Delete.</summary>
        public bool IsPrimaryKey { get; internal set; }

        /// <summary>Set by DbGenerated(): the database assigns the value on insert.</summary>
        public bool IsDbGenerated { get; internal set; }

        public Type MemberType
        {
            get
            {
                var property = Member as PropertyInfo;
                return property != null ? property.PropertyType : ((FieldInfo)Member).FieldType;
            }
        }

        internal object GetValue(object entity)
        {
            var property = Member as PropertyInfo;
            return property != null ? property.GetValue(entity, null) : ((FieldInfo)Member).GetValue(entity);
        }

        internal void SetValue(object entity, object value)
        {
            var property = Member as PropertyInfo;
            if (property != null)
                property.SetValue(entity, value, null);
            else
                ((FieldInfo)Member).SetValue(entity, value);
        }
    }
}
