// Stand-in for the NLite ORM (replaces the NLite assembly); see DbConfiguration.cs.
namespace NLite.Data
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;

    /// <summary>A LINQ query over rows already read; run in memory by the rows' own provider.</summary>
    internal sealed class Query<T> : IOrderedQueryable<T>
    {
        private readonly QueryProvider provider;

        internal Query(QueryProvider provider, Expression expression)
        {
            this.provider = provider;
            Expression = expression;
        }

        public Type ElementType
        {
            get { return typeof(T); }
        }

        public Expression Expression { get; private set; }

        public IQueryProvider Provider
        {
            get { return provider; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return provider.Enumerate<T>(Expression);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Hands the query to LINQ to objects after NullSafeVisitor, so that a predicate reads a NULL
    /// column as SQL would (no match) instead of throwing.
    /// </summary>
    internal sealed class QueryProvider : IQueryProvider
    {
        // Any EnumerableQuery runs any expression whose sources are EnumerableQuery constants.
        private static readonly IQueryProvider linqToObjects = new EnumerableQuery<object>(new object[0]);

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new Query<TElement>(this, expression);
        }

        public IQueryable CreateQuery(Expression expression)
        {
            var elementType = ElementTypeOf(expression.Type);
            return (IQueryable)Activator.CreateInstance(typeof(Query<>).MakeGenericType(elementType),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this, expression }, null);
        }

        public TResult Execute<TResult>(Expression expression)
        {
            return linqToObjects.Execute<TResult>(NullSafeVisitor.Instance.Visit(expression));
        }

        public object Execute(Expression expression)
        {
            return linqToObjects.Execute(NullSafeVisitor.Instance.Visit(expression));
        }

        internal IEnumerator<T> Enumerate<T>(Expression expression)
        {
            return linqToObjects.CreateQuery<T>(NullSafeVisitor.Instance.Visit(expression)).GetEnumerator();
        }

        private static Type ElementTypeOf(Type sequenceType)
        {
            var enumerable = sequenceType.IsGenericType && sequenceType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? sequenceType
                : sequenceType.GetInterfaces().First(q => q.IsGenericType && q.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable.GetGenericArguments()[0];
        }
    }

    /// <summary>
    /// Rewrites a call on a row's member, such as q.UserId.Equals(x), to
    /// (q.UserId == null ? default : q.UserId.Equals(x)): a NULL column matches nothing, as in SQL.
    /// </summary>
    internal sealed class NullSafeVisitor : ExpressionVisitor
    {
        internal static readonly NullSafeVisitor Instance = new NullSafeVisitor();

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            var visited = base.VisitMethodCall(node);
            var call = visited as MethodCallExpression;
            if (call == null || call.Object == null || call.Type == typeof(void)
                || call.Object.Type.IsValueType
                || !IsRowMember(call.Object))
                return visited;
            return Expression.Condition(
                Expression.Equal(call.Object, Expression.Constant(null, call.Object.Type)),
                Expression.Default(call.Type),
                call);
        }

        // q.A or q.A.B, where q is the lambda's row parameter.
        private static bool IsRowMember(Expression expression)
        {
            var member = expression as MemberExpression;
            while (member != null)
            {
                if (member.Expression is ParameterExpression)
                    return true;
                member = member.Expression as MemberExpression;
            }
            return false;
        }
    }
}
