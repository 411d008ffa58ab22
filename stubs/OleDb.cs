// Stand-in for the System.Data.OleDb classes that DataBaseMsA calls, for Mono, which has no OleDb
// and no Jet. It is compiled into the program (its types win over System.Data's, warning CS0436)
// and hands the SQL on to SQLite through Mono.Data.Sqlite: the connection string's Data Source
// names a SQLite file, which must exist, as it must for Jet. "?" parameters bind by position.
using System;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public class OleDbConnection
	{
		internal SqliteConnection Sqlite=new SqliteConnection();
		public string ConnectionString { get; set; }

		public void Open()
		{
			string File="";
			// Only Data Source is read; Provider and every other key are ignored, whereas OleDb
			// requires a Provider.
			foreach (string Parte in ConnectionString.Split(';'))
				if (Parte.Trim().StartsWith("Data Source=",StringComparison.OrdinalIgnoreCase))
					File=Parte.Substring(Parte.IndexOf('=')+1).Trim();
			if (!System.IO.File.Exists(File))
				throw new OleDbException("Could not find file '"+File+"'.");
			Sqlite.ConnectionString="Data Source="+File+";Version=3";
			Sqlite.Open();
		}

		public void Close()
		{
			Sqlite.Close();
		}

		public OleDbCommand CreateCommand()
		{
			return new OleDbCommand("",this);
		}

		public OleDbTransaction BeginTransaction()
		{
			return new OleDbTransaction(Sqlite.BeginTransaction());
		}
	}

	public class OleDbTransaction
	{
		internal SqliteTransaction Sqlite;

		internal OleDbTransaction(SqliteTransaction Transazione)
		{
			Sqlite=Transazione;
		}

		public void Commit()
		{
			Sqlite.Commit();
		}

		public void Rollback()
		{
			Sqlite.Rollback();
		}
	}

	public class OleDbCommand : IDisposable
	{
		internal SqliteCommand Sqlite;
		public OleDbParameterCollection Parameters;

		public OleDbCommand(string Sql,OleDbConnection Connessione) : this(Sql,Connessione,null)
		{
		}

		public OleDbCommand(string Sql,OleDbConnection Connessione,OleDbTransaction Transazione)
		{
			Sqlite=new SqliteCommand(Sql,Connessione.Sqlite,Transazione==null ? null : Transazione.Sqlite);
			Parameters=new OleDbParameterCollection(Sqlite);
		}

		public string CommandText
		{
			get { return Sqlite.CommandText; }
			set { Sqlite.CommandText=value; }
		}

		public CommandType CommandType
		{
			get { return Sqlite.CommandType; }
			set { Sqlite.CommandType=value; }
		}

		public int ExecuteNonQuery()
		{
			try
			{
				return Sqlite.ExecuteNonQuery();
			}
			catch (SqliteException Errore)
			{
				throw new OleDbException(Errore.Message);
			}
		}

		public void Dispose()
		{
			Sqlite.Dispose();
		}
	}

	/// <summary>
	/// OleDb binds parameters by position: each one goes in unnamed, for the next "?".
	/// </summary>
	public class OleDbParameterCollection
	{
		private SqliteCommand Comando;

		internal OleDbParameterCollection(SqliteCommand Cmd)
		{
			Comando=Cmd;
		}

		/// <summary>
		/// Returns nothing, unlike OleDb's AddWithValue, which returns the new OleDbParameter; the
		/// name is dropped.
		/// </summary>
		public void AddWithValue(string Nome,object Valore)
		{
			SqliteParameter Parametro=new SqliteParameter();
			Parametro.Value=Valore;
			Comando.Parameters.Add(Parametro);
		}
	}

	public class OleDbDataAdapter : IDisposable
	{
		internal SqliteDataAdapter Sqlite;

		public OleDbDataAdapter(OleDbCommand Comando)
		{
			Sqlite=new SqliteDataAdapter(Comando.Sqlite);
		}

		public OleDbDataAdapter(string Sql,OleDbConnection Connessione)
		{
			Sqlite=new SqliteDataAdapter(Sql,Connessione.Sqlite);
		}

		public int Fill(DataSet Ds,string Tabella)
		{
			try
			{
				return Sqlite.Fill(Ds,Tabella);
			}
			catch (SqliteException Errore)
			{
				throw new OleDbException(Errore.Message);
			}
		}

		/// <summary>
		/// Errors are not wrapped here, so a failing update throws SqliteException rather than the
		/// OleDbException that OleDb throws.
		/// </summary>
		public int Update(DataSet Ds,string Tabella)
		{
			return Sqlite.Update(Ds,Tabella);
		}

		public void Dispose()
		{
			Sqlite.Dispose();
		}
	}

	public class OleDbCommandBuilder
	{
		private SqliteCommandBuilder Sqlite;

		public OleDbCommandBuilder(OleDbDataAdapter Adapter)
		{
			Sqlite=new SqliteCommandBuilder(Adapter.Sqlite);
		}
	}

	public class OleDbError
	{
		public string Message { get; internal set; }
	}

	public class OleDbException : Exception
	{
		/// <summary>
		/// A plain list holding one entry with the message, where OleDb gives an
		/// OleDbErrorCollection filled from the provider.
		/// </summary>
		public List<OleDbError> Errors=new List<OleDbError>();

		public OleDbException(string Messaggio) : base(Messaggio)
		{
			Errors.Add(new OleDbError { Message=Messaggio });
		}
	}
}
