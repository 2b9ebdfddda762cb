/*
 * Exercises DataBaseIO against the in-process SqlServer stub and, for the Excel cases, against
 * book.xls read through the OleDb stub. Every database test connects with the one shared
 * connection string and builds its own table, because they all share a single in-memory database.
 */
using System.Data;
using System.Data.SqlClient;
using UseDataBase;
using Xunit;

public class DataBaseIOTests
{
	/// <summary>
	/// Start(0) lets the operating system pick a free port and returns it, so the stub server is
	/// started once for the class and every test reaches it through this string.
	/// </summary>
	private static string cs="Server=127.0.0.1,"+SqlServer.Start(0)+";User ID=sa;Password=x";
	/// <summary>
	/// Creates the named table with rows (1,n1), (2,n2) and (3,n3); each test passes a different
	/// name so tables in the shared database do not collide.
	/// </summary>
	private static DataBaseIO Table(string name)
	{
		DataBaseIO db=new DataBaseIO(cs);
		db.ExecuteSQL("create table "+name+"(id int,name nvarchar(20))");
		for(int i=1;i<=3;i++)
		{
			db.ExecuteSQL("insert into "+name+" values(@id,@name)",new SqlParameter("@id",i),new SqlParameter("@name","n"+i));
		}
		return db;
	}
	/// <summary>
	/// Flattens the first table cell by cell in row order, so two rows of (id,name) give
	/// [id1,name1,id2,name2].
	/// </summary>
	private static object[] Values(DataSet ds)
	{
		return ds.Tables[0].Rows.Cast<DataRow>().SelectMany(row=>row.ItemArray).ToArray();
	}
	[Fact]
	public void Connect()
	{
		DataBaseIO db=new DataBaseIO();
		db.ConnectionString=cs;
		db.Open();
		db.Close();
		db.Open();
		db.Close();
	}
	[Fact]
	public void GetDataSet()
	{
		DataBaseIO db=Table("query");
		// Ids are expected as long because the stub server sends every integer column as a 64-bit
		// value.
		Assert.Equal([1L,"n1",2L,"n2",3L,"n3"],Values(db.GetDataSet("select id,name from query order by id")));
		Assert.Equal(["n2","n3"],Values(db.GetDataSet("select name from query where id>=@id order by id",new SqlParameter("@id",2))));
	}
	[Fact]
	public void GetDataRow()
	{
		DataBaseIO db=Table("firstrow");
		Assert.Equal("n1",db.GetDataRow("select name from firstrow order by id")["name"]);
		Assert.Equal("n3",db.GetDataRow("select name from firstrow where id=@id",new SqlParameter("@id",3))["name"]);
	}
	[Fact]
	public void ExecuteSQL()
	{
		DataBaseIO db=Table("changes");
		Assert.Equal(3,db.ExecuteSQL("update changes set name=upper(name)"));
		Assert.Equal(1,db.ExecuteSQL("delete from changes where id=@id",new SqlParameter("@id",2)));
		Assert.Equal(["N1","N3"],Values(db.GetDataSet("select name from changes order by id")));
	}
	[Fact]
	public void ErrorPaths()
	{
		DataBaseIO db=Table("errors");
		Assert.Null(db.GetDataRow("select name from errors where id=@id",new SqlParameter("@id",9)));
		// A query on a table that does not exist is expected to give -1 rather than throw, while
		// the unreachable server below must raise SqlException.
		Assert.Equal(-1,db.ExecuteSQL("select * from missing"));
		Assert.Equal(0,db.ExecuteSQL("delete from errors where id=@id",new SqlParameter("@id",9)));
		Assert.Throws<SqlException>(()=>new DataBaseIO("Server=127.0.0.1,1;User ID=sa;Password=x;Connect Timeout=1").ExecuteSQL("delete from errors"));
	}
	[Fact]
	public void ExcelToDS()
	{
		// book.xls must be in the working directory; columns come back in the order requested, not
		// sheet order, with numbers as double and an empty cell as DBNull.
		DataSet ds=new DataBaseIO().ExcelToDS("book.xls","Fruit$","qty","name");
		Assert.Equal(["qty","name"],ds.Tables["table1"].Columns.Cast<DataColumn>().Select(c=>c.ColumnName));
		Assert.Equal([3.0,"apple",5.0,"pear",DBNull.Value,"plum"],Values(ds));
	}
	[Fact]
	public void ExcelErrors()
	{
		DataBaseIO db=new DataBaseIO();
		// A sheet missing from the workbook gives ArgumentException from the stub adapter, and a
		// missing file gives FileNotFoundException when it is opened.
		Assert.Throws<ArgumentException>(()=>db.ExcelToDS("book.xls","Missing$","name"));
		Assert.Throws<FileNotFoundException>(()=>db.ExcelToDS("missing.xls","Fruit$","name"));
	}
}
