// Stand-in for the NLite ORM (replaces the NLite assembly); see DbConfiguration.cs.
namespace NLite.Data
{
    /// <summary>
    /// Untyped writes of a set (name as the callers spell it); every IDbSet&lt;T&gt; implements it,
    /// and the entity must be a T.
    /// </summary>
    public interface IReqository
    {
        int Insert(object entity);
        int Update(object entity);
        int Delete(object entity);
    }
}
