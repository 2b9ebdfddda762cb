/*
 * Wraps one SQL Server connection so callers can run queries and statements by SQL text. The query
 * and execute methods call Open, which builds the connection from the connection string if needed,
 * and close it in a finally block before returning. With the parameterless constructor,
 * ConnectionString must be set before the first call. GetDataRow builds on GetDataSet and returns
 * the first row of the first table, or null. ExcelToDS reads named columns from a worksheet
 * through its own OLE DB connection.
 */
using System.Data.SqlClient;
using System.Data;
using System.Data.OleDb;

namespace UseDataBase 
{
	/// <summary>
	/// 这是一个操作MS SQL 数据库的类
	/// </summary>
	public class DataBaseIO
	{
		private string connectionString;
		/// <summary>
		/// Shared by every call. It stays null until the string constructor or Open creates it, and
		/// Dispose sets it back to null so Open can create it again.
		/// </summary>
		private SqlConnection myConnection;
		/// <summary>
		/// 用于指定连接字符串
		/// </summary>
		public string ConnectionString
		{
			get
			{return connectionString;    }
			set
			{connectionString=value;    }
		}
	    /// <summary>
	    /// 构造方法。
	    /// </summary>
		public DataBaseIO()
		{
		}
	    /// <summary>
	    /// 构造方法。
	    /// </summary>
	    /// <param name="cs">连接字符串。</param>
		public DataBaseIO(string cs)
		{
			connectionString=cs;
			// Once the connection exists, a later change to ConnectionString does not reach it,
			// because Open only builds a new one when this field is null.
			myConnection=new SqlConnection(connectionString);
		}
		/// <summary>
		/// 析构方法，用于关闭数据库连接，释放资源。
		/// </summary>
		~DataBaseIO()
		{
			if(myConnection!=null)
			{
				myConnection.Close();
			}
			Dispose();
	    }
	    /// <summary>
	    /// 释放资源。
	    /// </summary>
		private void Dispose()
		{
			if(myConnection!=null)
			{
				myConnection.Dispose();
				myConnection=null;
			}
	    }
	    /// <summary>
	    /// 打开和数据库的连接。
	    /// </summary>
		public void Open()
		{
			// This covers the parameterless constructor and the state after Dispose.
			if(myConnection==null)
			{
				myConnection=new SqlConnection(connectionString);
			}
			// The state is checked because calling Open on a connection that is already open
			// throws.
			if(myConnection.State!=ConnectionState.Open)
			{
				myConnection.Open();
			}
		}
		/// <summary>
		/// 关闭和数据库的连接。
		/// </summary>
		public void Close()
		{
			if(myConnection!=null)
			{
				myConnection.Close();
			}
	    }
	    /// <summary>
	    /// 运行带查询的sql语句。
	    /// </summary>
	    /// <param name="sqlString">待运行的带查询的sql语句。</param>
	    /// <returns>返回DataSet对象。</returns>
		public DataSet GetDataSet(string sqlString)
		{
			Open();
			SqlDataAdapter da=new SqlDataAdapter(sqlString,myConnection);
			DataSet ds=new DataSet();
			try
			{
				// An exception from Fill still propagates to the caller, after Close runs.
				da.Fill(ds);
			}
			finally
			{
				Close();
			}
			return ds;
		}
		/// <summary>
		/// 运行带查询的sql语句。
		/// </summary>
		/// <param name="sqlString">参数化的sql语句。</param>
		/// <param name="parameters">参数。</param>
		/// <returns>返回DataSet对象。</returns>
		public DataSet GetDataSet(string sqlString,params SqlParameter[] parameters)
		{
			Open();
			SqlCommand cmd=new SqlCommand(sqlString,myConnection);
			// Each SqlParameter is attached to this command, in the order given.
			for(int i=0; i<parameters.Length; i++)
			{
				cmd.Parameters.Add(parameters[i]);
			}
			SqlDataAdapter da=new SqlDataAdapter(cmd);
			DataSet ds=new DataSet();
			try
			{
				da.Fill(ds);
			}
			finally
			{
				Close();
			}
			return ds;
	    }
	    /// <summary>
	    /// 返回指定的sql语句中的首行。
	    /// </summary>
	    /// <param name="sqlString">带查询的sql语句。</param>
	    /// <returns>返回DataRow对象。</returns>
		public DataRow GetDataRow(string sqlString)
		{
			DataSet ds=GetDataSet(sqlString);
			ds.CaseSensitive=false; //不区分大小写
			// For example, a query returning three rows yields row 0, and one returning none
			// yields null.
			if(ds.Tables[0].Rows.Count>0)
			{
				return ds.Tables[0].Rows[0];
            }
			else
			{
				return null;
            }
	    }
	    /// <summary>
	    /// 返回指定的参数化sql语句的首行。
	    /// </summary>
	    /// <param name="sqlString">参数化的sql语句。</param>
	    /// <param name="parameters">参数。</param>
	    /// <returns>返回DataRow对象。</returns>
		public DataRow GetDataRow(string sqlString,params SqlParameter[] parameters)
		{
			DataSet ds=GetDataSet(sqlString,parameters);
			ds.CaseSensitive=false;
			if(ds.Tables[0].Rows.Count>0)
			{
				return ds.Tables[0].Rows[0];
            }
			else
			{
				return null;
            }
	    }
	    /// <summary>
	    /// 运行修改和删除的sql语句。
	    /// </summary>
	    /// <param name="sqlString">待运行的修改和删除的sql语句。</param>
	    /// <returns>影响的行数，如果返回0表示没有符合sql条件的行。</returns>
		public int ExecuteSQL(string sqlString)
		{
			// Returns -1 for any failure, because the catch swallows the exception, while 0 means
			// the statement ran but matched no rows.
			int i=-1;
			Open();
			try
			{
				SqlCommand cmd=new SqlCommand(sqlString,myConnection);
				i=cmd.ExecuteNonQuery();
			}
			catch
			{
				i=-1;
			}
			finally
			{
			   Close();
			}
			return i;
		}
		/// <summary>
		/// 运行修改和删除参数化的sql语句。
		/// </summary>
		/// <param name="sqlString">待运行的修改和删除参数化的sql语句。</param>
		/// <param name="parameters">参数数组。</param>
		/// <returns>影响的行数，如果返回0表示没有符合sql条件的行。</returns>
		public int ExecuteSQL(string sqlString,params SqlParameter[] parameters)
		{
			// Same contract as the overload without parameters: -1 on any exception, otherwise the
			// affected row count.
			int i=-1;
			Open();
			try
			{
				SqlCommand cmd=new SqlCommand(sqlString,myConnection);
				for(int j=0;j<parameters.Length;j++)
				{
					cmd.Parameters.Add(parameters[j]);
				}
				i=cmd.ExecuteNonQuery();
			}
			catch
			{
				i=-1;
			}
			finally
			{
			Close();
		   }
		   return i;
	    }

		public DataSet ExcelToDS(string Path,string tableName, params string[] columNames)
		{
			// Path is concatenated into the connection string as the data source of the workbook.
			string strConn="Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Path + ";Extended Properties=Excel 8.0;";
			OleDbConnection conn = new OleDbConnection(strConn);
			conn.Open();

			
			OleDbDataAdapter myAdapter = null;
			DataSet ds =null;
			// For columns Name and Age with table Sheet1$, this builds "select Name,Age from
			// [Sheet1$]". At least one column name is required, or indexing element 0 throws.
			System.Text.StringBuilder builder=new System.Text.StringBuilder("select "+columNames[0]);
			for(int i=1;i<columNames.Length;i++)
			{
				builder.Append(","+columNames[i]);
			}
			builder.Append(" from ["+tableName+"]"); 
			
			// The adapter is given the connection string rather than conn, so it manages its own
			// connection for Fill.
			myAdapter = new OleDbDataAdapter(builder.ToString(), strConn);
			ds = new DataSet();
			try
			{
				// Results land in a DataTable named table1 inside the returned DataSet.
				myAdapter.Fill(ds, "table1");
			}
			finally
			{
				conn.Close();
			}
			return ds;


		}

	}
}
