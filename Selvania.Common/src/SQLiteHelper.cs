/*
 * Runs SQLite commands through static methods; each opens a new connection from connectionString,
 * executes and closes it, except ExecuteReader, which hands the open connection to the returned
 * reader. Every public call holds the shared locker through Monitor, so database work from
 * different threads runs one call at a time. Monitor lets a thread re-enter, and SelectPaging
 * relies on that when it calls ExecuteScalar and ExecuteReader under the lock. PrepareCommand does
 * the common setup and, for the write and scalar paths, starts a ReadCommitted transaction that
 * the caller commits or rolls back. Failures are logged through AppLogger and returned as a failed
 * ResultInfo, a default value or an empty result rather than thrown.
 */
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SQLite;
using System.Data.Common;
using System.Linq;
using System.Threading;

namespace Selvania.Common
{
    public static class SQLiteHelper
    {
        #region ExecuteNonQuery

        /// <summary>
        /// 执行查询插入修改等增删改操作
        /// </summary>
        public static ResultInfo<int> ExecuteNonQuery(SQLiteCommand cmd)
        {
            // Runs the caller's own command in a transaction of its own; its text and type are
            // passed back to it unchanged, and no extra parameters are added, so the parameters
            // already on cmd are used.
            var resp = new ResultInfo<int>();
            SQLiteTransaction trans = null;
            SQLiteConnection conn = null;
            try
            {
                // The lock spans opening, executing and committing; the finally releases it after
                // the connection is closed.
                Monitor.Enter(locker);
                conn = new SQLiteConnection(connectionString);
                // With useTrans true, trans is set once this call returns normally; the Rollback
                // and Commit below depend on that.
                PrepareCommand(cmd, conn, out trans, true, cmd.CommandType, cmd.CommandText);
                resp.Data = cmd.ExecuteNonQuery();
                // Only a negative row count counts as failure and rolls back; zero affected rows
                // still commits, e.g. an UPDATE that matches nothing succeeds.
                resp.IsSucc = resp.Data >= 0;
                if (!resp.IsSucc)
                {
                    AppLogger.Error(string.Format("数据库错误，执行语句：{0}", cmd.CommandText));
                    trans.Rollback();
                    resp.Msg = "数据库错误";
                    return resp;
                }
                trans.Commit();

                return resp;
            }
            catch (Exception ex)
            {
                // Exceptions from Open, BeginTransaction, execution or Commit all land here; trans
                // is still null if the failure came before the transaction began, hence the check.
                AppLogger.Error(string.Format("数据库错误，执行语句：{0}，错误信息：{1}", cmd.CommandText, ex.Message), ex);
                if (trans != null)
                    trans.Rollback();
                resp.Msg = "数据库错误";
                return resp;
            }
            finally
            {
                // Closing here covers the success, failure and exception paths alike.
                if (conn != null)
                    conn.Close();
                Monitor.Exit(locker);
            }
        }

        /// <summary>
        /// 以列表方式执行命令，具有事务功能，列表中含多条命令，从第0条开始依次执行，如遇错误则回滚，返回false
        /// <para>列表中可以为增删查改附参数的Sql语句，也可以为StoreProcedure存储过程，或函数</para>
        /// </summary>
        public static ResultInfo<int> ExecuteNonQueryByList(List<string> listCommandText, CommandType commandType = CommandType.Text)
        {
            // Runs every text in order on one connection, one command object and one transaction;
            // the first negative result or exception rolls back all statements already run.
            var resp = new ResultInfo<int>();
            SQLiteTransaction trans = null;
            SQLiteConnection conn = null;
            try
            {
                Monitor.Enter(locker);
                conn = new SQLiteConnection(connectionString);
                // One command object is reused and only its text changes per statement; it keeps
                // the Transaction attached on the first pass, because PrepareCommand leaves it
                // untouched when useTrans is false.
                SQLiteCommand cmd = new SQLiteCommand();
                for (int i = 0; i < listCommandText.Count; i++)
                {
                    SQLiteTransaction current;
                    // Only index 0 begins the transaction: for three texts BeginTransaction runs
                    // once and all three statements execute under it.
                    PrepareCommand(cmd, conn, out current, i == 0, commandType, listCommandText[i]);
                    if (i == 0)
                        trans = current;
                    // On success resp.Data holds the last statement's count, not a total.
                    resp.Data = cmd.ExecuteNonQuery();
                    resp.IsSucc = resp.Data >= 0;
                    if (!resp.IsSucc)
                    {
                        AppLogger.Error(string.Format("数据库错误，执行语句：{0}", listCommandText[i]));
                        trans.Rollback();
                        resp.Msg = "数据库错误";
                        return resp;
                    }
                }
                // An empty list never begins a transaction, so trans is null here; the call throws
                // and the catch reports failure without a rollback.
                trans.Commit();

                return resp;
            }
            catch (Exception ex)
            {
                AppLogger.Error(string.Format("数据库错误，错误信息：{0}", ex.Message), ex);
                // Set explicitly because an earlier statement may already have set IsSucc to true
                // before a later one threw.
                resp.IsSucc = false;
                if (trans != null)
                    trans.Rollback();
                resp.Msg = "数据库错误";
                return resp;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
                Monitor.Exit(locker);
            }
        }

        /// <summary>
        /// 执行ADO.net查询、插入、修改、删除操作
        /// </summary>
        public static ResultInfo<int> ExecuteNonQuery(string commandText, CommandType commandType = CommandType.Text, params SQLiteParameter[] cmdParms)
        {
            // Same flow as the command overload, but builds a new command from the text, type and
            // parameters given.
            var resp = new ResultInfo<int>();
            SQLiteTransaction trans = null;
            SQLiteConnection conn = null;
            try
            {
                Monitor.Enter(locker);
                conn = new SQLiteConnection(connectionString);

                SQLiteCommand cmd = new SQLiteCommand();
                PrepareCommand(cmd, conn, out trans, true, commandType, commandText, cmdParms);
                resp.Data = cmd.ExecuteNonQuery();
                resp.IsSucc = resp.Data >= 0;
                if (!resp.IsSucc)
                {
                    AppLogger.Error(string.Format("数据库错误，执行语句：{0}", cmd.CommandText));
                    trans.Rollback();
                    resp.Msg = "数据库错误";
                    return resp;
                }
                trans.Commit();

                return resp;
            }
            catch (Exception ex)
            {
                AppLogger.Error(string.Format("数据库错误，执行语句：{0}，错误信息：{1}", commandText, ex.Message), ex);
                if (trans != null)
                    trans.Rollback();
                resp.Msg = "数据库错误";
                return resp;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
                Monitor.Exit(locker);
            }
        }
        #endregion

        #region ExecuteScalar

        /// <summary>
        /// 对连接执行Sql语句，并返回查询结果的首行首列，即返回结果集中的唯一数据
        /// </summary>
        public static object ExecuteScalar(SQLiteCommand cmd)
        {
            // Returns null on any failure, while the string overload returns a boxed 0, so what a
            // failure looks like depends on which overload is called.
            object val = null;
            SQLiteTransaction trans = null;
            SQLiteConnection conn = null;
            try
            {
                Monitor.Enter(locker);
                conn = new SQLiteConnection(connectionString);
                PrepareCommand(cmd, conn, out trans, true, cmd.CommandType, cmd.CommandText);
                // The read still runs inside a transaction that is then committed, so any side
                // effects of the statement are persisted too.
                val = cmd.ExecuteScalar();
                trans.Commit();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; the caller only sees the default value.
                AppLogger.Error(ex.Message, ex);
                if (trans != null)
                    trans.Rollback();
            }
            finally
            {
                if (conn != null)
                    conn.Close();
                Monitor.Exit(locker);
            }
            return val;
        }

        /// <summary>
        ///  返回查询结果集中的第一行第一列，忽略其他行列数据
        /// </summary>
        /// <param name="commandText">命令字符串</param>
        /// <param name="commandType">执行命令行类型</param>
        /// <param name="cmdParms">命令行参数</param>
        public static object ExecuteScalar(string commandText, CommandType commandType = CommandType.Text, params SQLiteParameter[] cmdParms)
        {
            // Starts as a boxed int 0, so a failed query returns 0 rather than null, and
            // Convert.ToInt32 in SelectPaging then gives a count of 0.
            object val = 0;
            SQLiteTransaction trans = null;
            SQLiteConnection conn = null;
            try
            {
                Monitor.Enter(locker);
                conn = new SQLiteConnection(connectionString);

                SQLiteCommand cmd = new SQLiteCommand();
                PrepareCommand(cmd, conn, out trans, true, commandType, commandText, cmdParms);
                val = cmd.ExecuteScalar();
                trans.Commit();
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
                if (trans != null)
                    trans.Rollback();
            }
            finally
            {
                if (conn != null)
                    conn.Close();
                Monitor.Exit(locker);
            }
            return val;
        }
        #endregion

        #region ExecuteReader
        /// <summary>
        ///  返回DataReader，为获取执行结果集的IDataReader对象，关闭IDataReader则自动关闭连接
        /// </summary>
        public static DbDataReader ExecuteReader(SQLiteCommand cmd)
        {
            // CommandBehavior.CloseConnection ties the connection to the reader, so the caller
            // must dispose the reader to close it, and must check for the null returned on
            // failure.
            DbDataReader rdr = null;
            SQLiteConnection conn = null;
            try
            {
                Monitor.Enter(locker);
                conn = new SQLiteConnection(connectionString);
                // Reads start no transaction.
                PrepareCommand(cmd, conn, out _, false, cmd.CommandType, cmd.CommandText);
                rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
            }
            finally
            {
                // Closed here only when no reader was produced; once a reader exists it owns the
                // connection.
                if (conn != null && rdr == null)
                    conn.Close();
                // The lock is released on return while the reader still holds the open connection,
                // so rows are read outside the lock.
                Monitor.Exit(locker);
            }
            return rdr;
        }

        /// <summary>
        /// 返回DataReader，为获取执行结果集的IDataReader对象，关闭IDataReader则自动关闭连接
        /// </summary>
        public static DbDataReader ExecuteReader(string commandText, CommandType commandType = CommandType.Text, params SQLiteParameter[] cmdParms)
        {
            // Same as the command overload, building the command from the text, type and
            // parameters given.
            DbDataReader rdr = null;
            SQLiteConnection conn = null;
            try
            {
                Monitor.Enter(locker);
                conn = new SQLiteConnection(connectionString);

                SQLiteCommand cmd = new SQLiteCommand();
                PrepareCommand(cmd, conn, out _, false, commandType, commandText, cmdParms);
                rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
            }
            finally
            {
                if (conn != null && rdr == null)
                    conn.Close();
                Monitor.Exit(locker);
            }
            return rdr;
        }
        #endregion

        #region ExecuteDataSet

        /// <summary>
        /// 返回DataSet，为获取数据来脱机操作的数据集
        /// </summary>
        public static DataSet ExecuteDataSet(SQLiteCommand cmd)
        {
            // Fills a new DataSet through an adapter on the already opened connection; the set
            // returned is never null, and after a logged error it holds whatever was loaded before
            // the failure, possibly nothing.
            var result = new DataSet();
            SQLiteConnection conn = null;
            try
            {
                Monitor.Enter(locker);
                conn = new SQLiteConnection(connectionString);
                PrepareCommand(cmd, conn, out _, false, cmd.CommandType, cmd.CommandText);
                SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
                da.Fill(result);
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
                Monitor.Exit(locker);
            }
            return result;
        }

        /// <summary>
        /// 返回DataSet，为获取数据来脱机操作的数据集
        /// </summary>
        public static DataSet ExecuteDataSet(string commandText, CommandType commandType = CommandType.Text, params SQLiteParameter[] cmdParms)
        {
            var result = new DataSet();
            SQLiteConnection conn = null;
            try
            {
                Monitor.Enter(locker);
                conn = new SQLiteConnection(connectionString);
                SQLiteCommand cmd = new SQLiteCommand();
                PrepareCommand(cmd, conn, out _, false, commandType, commandText, cmdParms);
                SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
                da.Fill(result);
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
                Monitor.Exit(locker);
            }
            return result;
        }

        /// <summary>
        /// 返回DataTable，应用较多
        /// </summary>
        public static DataTable ExecuteDataTable(string commandText, CommandType commandType = CommandType.Text, params SQLiteParameter[] cmdParms)
        {
            // Like ExecuteDataSet, but the adapter fills a single DataTable, so only the first
            // result set is kept.
            var result = new DataTable();
            SQLiteConnection conn = null;
            try
            {
                Monitor.Enter(locker);
                conn = new SQLiteConnection(connectionString);

                SQLiteCommand cmd = new SQLiteCommand();
                PrepareCommand(cmd, conn, out _, false, commandType, commandText, cmdParms);
                SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
                da.Fill(result);
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
                Monitor.Exit(locker);
            }
            return result;
        }
        #endregion

        #region Paging
        /// <summary>
        /// 获取数据表的分页数据，返回DataTable，建议使用PagingDataSet方法，支持多表多列，带条件，支持后台分页等等
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="strColumns">列名</param>
        /// <param name="strOrder">排序</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="currentIndex">第几页</param>
        /// <param name="recordOut">记录总数</param>
        public static DataTable SelectPaging(string tableName, string strColumns, string strWhere, string strOrder, int pageSize, int currentIndex, out int recordOut)
        {
            // Both queries are built by splicing the table, column, filter and order arguments
            // directly into the SQL text, so each must be a valid SQL fragment, and strWhere
            // cannot be empty; a condition such as 1=1 selects all rows.
            var result = new DataTable();
            recordOut = 0;
            try
            {
                // Holding the lock keeps the count and page queries together; the nested calls
                // re-enter it on the same thread.
                Monitor.Enter(locker);
                // recordOut is the total number of matching rows, independent of the page, for
                // working out the page count.
                recordOut = Convert.ToInt32(ExecuteScalar("select count(*) from " + tableName + " where " + strWhere));
                string sql = @"select {0} from {1} where {2} order by {3} limit {4} offset {5} ";
                // currentIndex is 1-based: pageSize 20 and currentIndex 3 give offset 40,
                // returning rows 41 to 60 in the given order.
                var currentStart = (currentIndex - 1) * pageSize;
                var strSql = string.Format(sql, strColumns, tableName, strWhere, strOrder, pageSize.ToString(), currentStart.ToString());
                // Disposing the reader also closes its connection because it was opened with
                // CloseConnection; a null reader from a failed query leaves the table empty.
                using (DbDataReader reader = ExecuteReader(strSql))
                {
                    if (reader != null)
                    {
                        result.Load(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex);
            }
            finally
            {
                Monitor.Exit(locker);
            }
            return result;
        }
        #endregion

        /// <summary>
        /// 准备执行一个命令
        /// </summary>
        /// <param name="cmd">SQL语句</param>
        /// <param name="conn">数据库连接</param>
        /// <param name="trans">数据库事务处理</param>
        /// <param name="cmdType">SQL类型（执行SQL语句，还是执行存储过程）</param>
        /// <param name="cmdText">SQL 文本</param>
        /// <param name="cmdParms">SqlParameter参数</param>
        public static void PrepareCommand(SQLiteCommand cmd, SQLiteConnection conn, out SQLiteTransaction trans, bool useTrans,
            CommandType cmdType, string cmdText, params SQLiteParameter[] cmdParms)
        {
            // trans is set only when useTrans is true; otherwise the caller gets null.
            trans = null;
            //判断语句连接状态,并打开
            if (conn.State != ConnectionState.Open) conn.Open();

            cmd.Connection = conn;
            cmd.CommandText = cmdText;

            if (useTrans)
            {
                //create transaction
                trans = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                cmd.Transaction = trans;
            }

            //语法类型
            cmd.CommandType = cmdType;

            // Parameters are appended and never cleared, so preparing the same command twice adds
            // them again.
            if (cmdParms != null)
            {
                foreach (SQLiteParameter parameter in cmdParms)
                    cmd.Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// Read once, on first use of the class, from the connection string entry named
        /// connctionSql; if that entry is absent, ToString on null throws during type
        /// initialization.
        /// </summary>
        public static string connectionString = ConfigurationManager.ConnectionStrings["connctionSql"].ToString();
        /// <summary>
        /// lock的对象
        /// </summary>
        private static object locker = new object();
    }
}
