/*
 * With the connection string in args[0], creates and fills a fruit table through parameterized
 * inserts, prints every row and then the row with id 2, then prints name and price from the Fruit
 * sheet of the workbook named in args[1].
 */
using System.Data;
using System.Data.SqlClient;
using UseDataBase;

DataBaseIO db=new DataBaseIO(args[0]);
db.ExecuteSQL("create table fruit(id int,name nvarchar(20))");
db.ExecuteSQL("insert into fruit values(@id,@name)",new SqlParameter("@id",1),new SqlParameter("@name","apple"));
db.ExecuteSQL("insert into fruit values(@id,@name)",new SqlParameter("@id",2),new SqlParameter("@name","pear"));
foreach(DataRow row in db.GetDataSet("select id,name from fruit").Tables[0].Rows)
{
	Console.WriteLine(row["id"]+" "+row["name"]);
}
Console.WriteLine("found: "+string.Join(" ",db.GetDataRow("select id,name from fruit where id=@id",new SqlParameter("@id",2)).ItemArray));
foreach(DataRow row in db.ExcelToDS(args[1],"Fruit$","name","price").Tables["table1"].Rows)
{
	Console.WriteLine(row["name"]+" "+row["price"]);
}
