// Stand-in for SQL Server: speaks enough TDS for System.Data.SqlClient and runs each SQL text on one in-memory SQLite database.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

public class SqlServer
{
	private static SqliteConnection db=new SqliteConnection("Data Source=:memory:");
	private static SqliteCommand totalChanges=new SqliteCommand("select total_changes()",db);
	private static byte[] collation={9,4,208,0,52};
	public static int Start(int port)
	{
		db.Open();
		TcpListener listener=new TcpListener(IPAddress.Loopback,port);
		listener.Start();
		new Thread(()=>
		{
			while(true)
			{
				TcpClient client=listener.AcceptTcpClient();
				new Thread(()=>Serve(client)){IsBackground=true}.Start();
			}
		}){IsBackground=true}.Start();
		return ((IPEndPoint)listener.LocalEndpoint).Port;
	}
	public static void Main(string[] args)
	{
		Console.WriteLine("Listening on port "+Start(int.Parse(args[0])));
		Thread.Sleep(Timeout.Infinite);
	}
	private static void Serve(TcpClient client)
	{
		using NetworkStream s=client.GetStream();
		byte[] h=new byte[8];
		try
		{
			while(true)
			{
				MemoryStream m=new MemoryStream();
				do
				{
					s.ReadExactly(h);
					byte[] p=new byte[(h[2]<<8|h[3])-8];
					s.ReadExactly(p);
					m.Write(p);
				}
				while((h[1]&1)==0);
				byte[] b=Reply(h[0],m.ToArray());
				for(int i=0;i<b.Length;i+=4088)
				{
					int n=Math.Min(4088,b.Length-i);
					s.Write([4,(byte)(i+n<b.Length?0:1),(byte)(n+8>>8),(byte)(n+8),0,0,1,0]);
					s.Write(b,i,n);
				}
			}
		}
		catch(IOException)
		{
		}
	}
	private static byte[] Reply(byte type,byte[] message)
	{
		if(type==0x12)
		{
			return [1,0,6,0,1,255,2];
		}
		MemoryStream m=new MemoryStream();
		BinaryWriter w=new BinaryWriter(m);
		// Any login is accepted without checking the user name or password, whereas SQL Server
		// rejects a login with bad credentials.
		if(type==0x10)
		{
			w.Write([0xAD,10,0,1,0x74,0,0,4,0,16,0,0,0,0xE3,8,0,7,5,..collation,0]);
			Done(w,0,0);
			return m.ToArray();
		}
		BinaryReader r=new BinaryReader(new MemoryStream(message));
		r.ReadBytes(r.ReadInt32()-4);
		using SqliteCommand c=db.CreateCommand();
		if(type==1)
		{
			c.CommandText=Encoding.Unicode.GetString(r.ReadBytes(message.Length));
		}
		else
		{
			r.ReadBytes(6);
			for(int k=0;r.BaseStream.Position<message.Length;k++)
			{
				string name=Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte()*2));
				r.ReadByte();
				byte t=r.ReadByte();
				object v;
				if(t==0xE7)
				{
					r.ReadBytes(7);
					int n=r.ReadUInt16();
					v=n==0xFFFF?DBNull.Value:Encoding.Unicode.GetString(r.ReadBytes(n));
				}
				else
				{
					r.ReadByte();
					int n=r.ReadByte();
					v=n==0?DBNull.Value:t==0x6D?r.ReadDouble():t==0x68?r.ReadBoolean():n==4?r.ReadInt32():r.ReadInt64();
				}
				if(k==0)
				{
					c.CommandText=(string)v;
				}
				else if(k>1)
				{
					c.Parameters.AddWithValue(name,v);
				}
			}
		}
		lock(db)
		{
			long changes=(long)totalChanges.ExecuteScalar();
			try
			{
				using(SqliteDataReader d=c.ExecuteReader())
				{
					do
					{
						if(d.FieldCount>0)
						{
							Rows(w,d);
						}
					}
					while(d.NextResult());
				}
				Done(w,16,(long)totalChanges.ExecuteScalar()-changes);
			}
			catch(Exception e)
			{
				m.SetLength(0);
				byte[] text=Encoding.Unicode.GetBytes(e.Message);
				w.Write((byte)0xAA);
				w.Write((short)(text.Length+14));
				w.Write(50000);
				w.Write([1,16]);
				w.Write((short)e.Message.Length);
				w.Write(text);
				w.Write([0,0,0,0,0,0]);
				Done(w,2,0);
			}
		}
		return m.ToArray();
	}
	private static void Rows(BinaryWriter w,SqliteDataReader d)
	{
		List<object[]> rows=new List<object[]>();
		while(d.Read())
		{
			object[] row=new object[d.FieldCount];
			d.GetValues(row);
			rows.Add(row);
		}
		byte[] types=new byte[d.FieldCount];
		w.Write((byte)0x81);
		w.Write((short)types.Length);
		for(int i=0;i<types.Length;i++)
		{
			string k=string.Concat(rows.Select(row=>row[i]).Where(v=>v is not DBNull).Select(v=>v.GetType().Name).Distinct());
			// Column types are inferred from the returned values, so only 64-bit integer, float
			// and nvarchar are sent, and a column with no values or mixed types goes out as
			// nvarchar; an int column therefore arrives as long, unlike SQL Server, which sends it
			// as int.
			types[i]=(byte)(k=="Int64"?0x26:k=="Double"?0x6D:0xE7);
			w.Write(0);
			w.Write((short)1);
			w.Write(types[i]);
			if(types[i]==0xE7)
			{
				w.Write((short)8000);
				w.Write(collation);
			}
			else
			{
				w.Write((byte)8);
			}
			w.Write((byte)d.GetName(i).Length);
			w.Write(Encoding.Unicode.GetBytes(d.GetName(i)));
		}
		foreach(object[] row in rows)
		{
			w.Write((byte)0xD1);
			for(int i=0;i<types.Length;i++)
			{
				if(types[i]==0xE7)
				{
					byte[] s=row[i] is DBNull?null:Encoding.Unicode.GetBytes(Convert.ToString(row[i],CultureInfo.InvariantCulture));
					w.Write((ushort)(s==null?0xFFFF:s.Length));
					w.Write(s??[]);
				}
				else if(row[i] is DBNull)
				{
					w.Write((byte)0);
				}
				else
				{
					w.Write((byte)8);
					w.Write(row[i] is long l?l:BitConverter.DoubleToInt64Bits((double)row[i]));
				}
			}
		}
		Done(w,1,0);
	}
	private static void Done(BinaryWriter w,short status,long count)
	{
		w.Write((byte)0xFD);
		w.Write(status);
		w.Write((short)0);
		w.Write(count);
	}
}
