// Stand-in for the Jet OLE DB provider (Windows only): reads .xls workbooks with ExcelDataReader.
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using ExcelDataReader;

namespace System.Data.OleDb
{
	public class OleDbConnection
	{
		private string path;
		internal IExcelDataReader reader;
		public OleDbConnection(string connectionString)
		{
			path=(string)new DbConnectionStringBuilder{ConnectionString=connectionString}["Data Source"];
		}
		public void Open()
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			reader=ExcelReaderFactory.CreateBinaryReader(File.OpenRead(path));
		}
		public void Close()
		{
			reader?.Dispose();
		}
	}
	public class OleDbDataAdapter
	{
		private string sql,connectionString;
		public OleDbDataAdapter(string selectCommandText,string connectionString)
		{
			sql=selectCommandText;
			this.connectionString=connectionString;
		}
		public int Fill(DataSet dataSet,string srcTable)
		{
			// Only a query of the form select column list from [sheet$] is parsed, with the
			// sheet's first row taken as column names; the real Jet provider accepts any Jet SQL.
			Match m=Regex.Match(sql,@"^select (.+) from \[(.+)\$\]$");
			string[] names=m.Groups[1].Value.Split(',');
			OleDbConnection conn=new OleDbConnection(connectionString);
			conn.Open();
			using IExcelDataReader r=conn.reader;
			while(r.Name!=m.Groups[2].Value)
			{
				if(!r.NextResult())
				{
					throw new ArgumentException("No sheet "+m.Groups[2].Value);
				}
			}
			r.Read();
			DataTable table=dataSet.Tables.Add(srcTable);
			int[] index=new int[names.Length];
			for(int i=0;i<names.Length;i++)
			{
				index[i]=Enumerable.Range(0,r.FieldCount).First(j=>names[i]==r.GetValue(j)?.ToString());
				table.Columns.Add(names[i],typeof(object));
			}
			while(r.Read())
			{
				table.Rows.Add(index.Select(j=>r.GetValue(j)??DBNull.Value).ToArray());
			}
			return table.Rows.Count;
		}
	}
}
