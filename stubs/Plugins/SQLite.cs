// Stand-in for the Unity SQLite plug-in (SQLiteDB, SQLiteQuery), handing on to Microsoft.Data.Sqlite.
using System.IO;
using System.Text;
using Microsoft.Data.Sqlite;
using UnityEngine;

public class SQLiteDB
{
    internal SqliteConnection connection;

    // A relative file name lives under Application.persistentDataPath.
    public void Open(string filename)
    {
        string path = Path.IsPathRooted(filename) ? filename : Path.Combine(Application.persistentDataPath, filename);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
        connection.Open();
    }

    public void Close()
    {
        if (connection != null) connection.Dispose();
        connection = null;
    }
}

// Each '?' is bound in order by Bind; the statement runs at the first Step, which then walks the rows.
public class SQLiteQuery
{
    readonly SqliteCommand command;
    SqliteDataReader reader;
    int bound;

    public SQLiteQuery(SQLiteDB db, string query)
    {
        command = db.connection.CreateCommand();
        command.CommandText = Number(query);
    }

    // Rewrites each '?' outside quotes as @p1, @p2… (Microsoft.Data.Sqlite binds by name).
    static string Number(string sql)
    {
        var sb = new StringBuilder();
        char quote = '\0';
        int n = 0;
        foreach (char c in sql)
        {
            if (quote != '\0') { if (c == quote) quote = '\0'; sb.Append(c); }
            else if (c == '\'' || c == '"') { quote = c; sb.Append(c); }
            else if (c == '?') sb.Append("@p").Append(++n);
            else sb.Append(c);
        }
        return sb.ToString();
    }

    public void Bind(string str)
    {
        command.Parameters.AddWithValue("@p" + (++bound), (object)str ?? System.DBNull.Value);
    }

    public bool Step()
    {
        if (reader == null) reader = command.ExecuteReader();
        return reader.Read();
    }

    public string GetString(string field)
    {
        object v = reader[field];
        return v is System.DBNull ? null : v.ToString();
    }

    public void Release()
    {
        if (reader != null) reader.Dispose();
        command.Dispose();
    }
}
