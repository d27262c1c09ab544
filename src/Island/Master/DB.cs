using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using LitJson;
using UnityEngine;

namespace Island.Master
{
	/// <summary>
	/// The master data on the device. Download fetches the SQL text that Asset/index points at and runs it into a
	/// fresh SQLite file under persistentDataPath; Query reads that file. Key is kept as the server gives it.
	/// </summary>
	public static class DB
	{
		public static string Key;

		/// <summary>Counts downloads, so that master tables read before one are read again.</summary>
		public static int Version { get; private set; }

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "master.db"); } }

		public static IEnumerator Download(string url)
		{
			var www = new WWW(url);
			yield return www;
			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.LogError("master download failed: " + www.error);
				yield break;
			}
			Directory.CreateDirectory(Application.persistentDataPath);
			File.Delete(FilePath);
			using (var connection = Open(SqliteOpenMode.ReadWriteCreate))
			using (var command = connection.CreateCommand())
			{
				command.CommandText = www.text;
				command.ExecuteNonQuery();
			}
			Version++;
		}

		/// <summary>Rows of sql; args bind to $1, $2… in order.</summary>
		public static IList<DataRow> Query(string sql, params object[] args)
		{
			var rows = new List<DataRow>();
			using (var connection = Open(SqliteOpenMode.ReadOnly))
			using (var command = connection.CreateCommand())
			{
				command.CommandText = sql;
				for (int i = 0; i < args.Length; i++)
					command.Parameters.AddWithValue("$" + (i + 1), args[i]);
				using (var reader = command.ExecuteReader())
					while (reader.Read())
					{
						var row = new DataRow();
						for (int i = 0; i < reader.FieldCount; i++)
						{
							object v = reader.GetValue(i);
							if (v is long && (long)v >= int.MinValue && (long)v <= int.MaxValue) v = (int)(long)v;
							row[reader.GetName(i)] = v is System.DBNull ? null : v;
						}
						rows.Add(row);
					}
			}
			return rows;
		}

		static SqliteConnection Open(SqliteOpenMode mode)
		{
			var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = FilePath, Mode = mode, Pooling = false }.ToString());
			connection.Open();
			return connection;
		}
	}

	/// <summary>A row of DB.Query: INTEGER as int (long if larger), REAL as double, TEXT as string, NULL as null.</summary>
	public class DataRow : Dictionary<string, object>
	{
	}

	/// <summary>
	/// All rows of one master table as T (columns to fields of the same name; JSON text columns to lists),
	/// read on first use and again after a download, or replaced by the server's rows through Import.
	/// </summary>
	static class Table<T>
	{
		static List<T> rows;
		static int version;

		public static List<T> Rows(string table)
		{
			if (rows == null || version != DB.Version)
			{
				var json = new JsonData();
				json.SetJsonType(JsonType.Array);
				foreach (var row in DB.Query("select * from " + table))
				{
					var o = new JsonData();
					o.SetJsonType(JsonType.Object);
					foreach (var column in row)
					{
						var s = column.Value as string;
						o[column.Key] = s != null && (s.StartsWith("[") || s.StartsWith("{")) ? JsonMapper.ToObject(s)
							: column.Value == null ? null : new JsonData(column.Value);
					}
					json.Add(o);
				}
				Import(json);
			}
			return rows;
		}

		public static void Import(JsonData data)
		{
			rows = JsonMapper.ToObject<List<T>>(data.ToJson());
			version = DB.Version;
		}
	}
}
