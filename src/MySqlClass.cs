/*
 * Runs SQL text against MySQL through MySql.Data and returns affected-row counts, single field
 * values, DataTables or DataSets. Each query method opens its own connection from the connection
 * string it is given, does one piece of work, then hands the connection to Close_Conn, which
 * closes and disposes it and then forces a garbage collection. Get_Adapter opens a connection and
 * leaves it inside the adapter, so the fill methods reach it again through
 * SelectCommand.Connection to close it. The static ConnStr is a default for callers to pass in,
 * and the methods' own ConnStr parameters hide it.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using System.Web;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace mama
{
    /// <summary>
    /// 数据库连接、处理  MYSQL
    /// </summary>
    public class MySqlClass
    {
        public static string ConnStr = "Database=appdb;Data Source=db.example;User Id=appuser;Password=<DB_PASSWORD>;pooling=false;CharSet=utf8;port=3306";
        /// <summary>
        /// 创建数据库连接
        /// </summary>
        public static MySqlConnection Open_Conn(string ConnStr)
        {
            // Open throws if the server cannot be reached. On success the caller owns the open
            // connection and must pass it to Close_Conn.
            MySqlConnection connection = new MySqlConnection(ConnStr);
            connection.Open();
            return connection;
        }
        /// <summary>
        /// 关闭数据库
        /// </summary>
        /// <param name="Conn"></param>
        public static void Close_Conn(MySqlConnection Conn)
        {
            if (Conn != null)
            {
                Conn.Close();
                Conn.Dispose();
            }
            // The collection runs on every call, even when Conn is null.
            GC.Collect();
        }
        /// <summary>
        /// 执行sql语句
        /// </summary>
        /// <param name="SQL">SQL</param>
        /// <returns>i:成功 0:出错了</returns>
        public static int Run_SQL(string SQL, string ConnStr)
        {
            MySqlConnection conn = Open_Conn(ConnStr);
            MySqlCommand cmd = Create_Cmd(SQL, conn);
            try
            {
                // Any failure, including a syntax error, ends in the catch and returns 0, the same
                // value a statement that touched no rows returns.
                int i = cmd.ExecuteNonQuery();
                Close_Conn(conn);
                return i;
            }
            catch  
            {

                Close_Conn(conn);
                return 0;

            }
        }
        /// <summary>
        /// 创建SQL执行命令MysqlCommand
        /// </summary>
        /// <param name="SQL">SQL</param>
        /// <param name="Conn">连接</param>
        /// <returns>MySqlCommand</returns>
        public static MySqlCommand Create_Cmd(string SQL, MySqlConnection Conn)
        {
            return new MySqlCommand(SQL, Conn);
        }
        /// <summary>
        /// 执行返回DataTable 
        /// </summary>
        /// <param name="SQL">sql</param>
        /// <returns></returns>
        public static DataTable Get_DataTable(string SQL, string ConnStr, string Table_name)
        {
            MySqlDataAdapter adapter = Get_Adapter(SQL, ConnStr);
            DataTable table = new DataTable(Table_name);
            try
            {
                // Fill leaves an already open connection open, so the finally block closes the one
                // Get_Adapter opened. An exception from Fill still propagates after that.
                adapter.Fill(table);
            }
            finally
            {
                Close_Conn(adapter.SelectCommand.Connection);
            }
            return table;
        }
        /// <summary>
        /// 获取当个字段字符串
        /// </summary>
        /// <param name="SQL">SQL</param>
        /// <param name="field">字段</param>
        /// <returns>字符串</returns>
        public static string Get_Reader(string SQL, string ConnStr, string field)
        {
            MySqlConnection conn = Open_Conn(ConnStr);
            string s;
            try
            {
                MySqlDataReader dr = Create_Cmd(SQL, conn).ExecuteReader();//执行语句
                // Only the first row is read. No row gives "", and a NULL field also becomes ""
                // through DBNull.ToString.
                if (dr.Read())
                {
                    s = dr[field].ToString();//获取当个字段
                    dr.Close();
                  
                }
                else
                {
                    s = "";
                    dr.Close();
                   
                }
            }
            catch  
            {
                Close_Conn(conn);
                // Any error, such as an unknown field name, is replaced by a new Exception whose
                // message is the SQL text.
                throw new Exception(SQL);
            }
            Close_Conn(conn);
            return s;
        }
        /// <summary>
        /// 创建SQL适配器 返回MySqlDataAdapter
        /// </summary>
        /// <param name="SQL">SQL</param>
        /// <returns>MySqlDataAdapter</returns>
        public static MySqlDataAdapter Get_Adapter(string SQL, string ConnStr)
        {
            MySqlConnection conn = Open_Conn(ConnStr);//初始化连接
            // The connection is already open when returned, and the adapter does not close it
            // after Fill, so closing is up to the caller.
            return new MySqlDataAdapter(SQL, conn);//创建适配器
        }
        /// <summary>
        /// 执行返回DataSet
        /// </summary>
        /// <param name="SQL">SQL</param>
        /// <returns>DataSet</returns>
        public static DataSet Get_DataSet(string SQL, string ConnStr, DataSet Ds)
        {
            MySqlDataAdapter adapter = Get_Adapter(SQL, ConnStr);  //适配器
            try
            {
                // Fill adds or merges tables into the caller's DataSet, and that same object is
                // returned.
                adapter.Fill(Ds);//填充数据集
            }
            catch (Exception e)
            {
                Close_Conn(adapter.SelectCommand.Connection);
                throw e;
            }
            Close_Conn(adapter.SelectCommand.Connection);
            return Ds;

        }
        /// <summary>
        /// 执行返回DataSet
        /// </summary>
        /// <param name="SQL">SQL</param>
        /// <returns>DataSet</returns>
        public static DataSet Get_DataSet(string SQL, string ConnStr, DataSet Ds, string tablename)
        {
            MySqlDataAdapter adapter = Get_Adapter(SQL, ConnStr);//适配器
            try
            {
                // Rows go into the table named tablename, which is created in Ds if it is absent.
                adapter.Fill(Ds, tablename);//填充数据集
            }
            catch (Exception e)
            {
                Close_Conn(adapter.SelectCommand.Connection);
                throw e;
            }
            Close_Conn(adapter.SelectCommand.Connection);
            return Ds;

        }
        /// <summary>
        /// 执行返回DataSet
        /// </summary>
        /// <param name="SQL">SQL</param>
        /// <returns>DataSet</returns>
        public static DataSet Get_DataSet(string SQL, string ConnStr, DataSet Ds, int StartIndex, int PageSize, string tablename)
        {
            // The adapter runs on the separate connection that Get_Adapter opens; both are closed
            // at the end.
            MySqlConnection conn = Open_Conn(ConnStr);
            MySqlDataAdapter adapter = Get_Adapter(SQL, ConnStr);//适配器
            try
            {
                // Skips StartIndex records and keeps up to PageSize of them, so StartIndex 20 with
                // PageSize 10 keeps result rows 21 to 30. The skipped rows are still read from the
                // result.
                adapter.Fill(Ds, StartIndex, PageSize, tablename);//填充数据集
            }
            catch (Exception e)
            {
                Close_Conn(conn);
                Close_Conn(adapter.SelectCommand.Connection);
                throw e;
            }
            Close_Conn(conn);
            Close_Conn(adapter.SelectCommand.Connection);
            return Ds;
        }
    }
}
