/*
 * Exercises DataBaseMsA against a copy of FireGenius.mdb that CartellaDiLavoro puts in a new
 * temporary folder and makes the current directory. xUnit builds a new instance for each test, so
 * every test starts from an untouched copy.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace FireGenius.Tests
{
	/// <summary>
	/// DataBaseMsA on a fresh copy of the FireGenius.mdb that the build makes, in the working folder.
	/// </summary>
	public class DataBaseMsATest : CartellaDiLavoro
	{
		string Mdb;

		public DataBaseMsATest() : base("FireGenius.mdb")
		{
			Mdb=Path.Combine(Cartella,"FireGenius.mdb");
		}

		/// <summary>
		/// Runs a SELECT through the constructor that fills a DataSet and returns the table it
		/// names Dataset.
		/// </summary>
		static DataTable Query(string Sql)
		{
			DataSet Ds=new DataSet();
			new DataBaseMsA(Sql,true,ref Ds);
			return Ds.Tables["Dataset"];
		}

		[Fact]
		public void UpdateDatabasePortaUnDatabaseNuovoAllaVersioneCorrente()
		{
			// Called twice, so the second run meets an already updated database; the row counts
			// below would change if a rerun added rows again.
			DataBaseMsA.UpdateDatabase("2.02");
			DataBaseMsA.UpdateDatabase("2.02");

			Assert.Equal("2.02",Query("SELECT VersioneDB FROM TBL_APPLICATION_SETTING WHERE ID_AS=1").Rows[0][0]);
			Assert.Equal(16,Query("SELECT * FROM TBL_TYPE_DEVICE WHERE LINGUA='ESP'").Rows.Count);
			Assert.Equal(new[] {"GAS DETECTOR","CONVENTIONAL OPTICAL SMOKE DETECTOR","PSU Unit","EMERGENCY LAMP"},
				Array.ConvertAll(Query("SELECT NOMETYPE FROM TBL_TYPE_DEVICE WHERE LINGUA='ENG'").Select(),r => (string)r[0]));
			Assert.Equal(22,Query("SELECT * FROM TBL_TYPE_DEVICE").Rows.Count);
			Assert.Equal(2,Query("SELECT * FROM TBL_JOIN_COMMAND_TYPE").Rows.Count);
		}

		[Fact]
		public void IlCostruttoreEsegueUnaIstruzioneSulDatabaseDellaCartella()
		{
			new DataBaseMsA("INSERT INTO TBL_JOIN_COMMAND_TYPE (ID_COMMAND, ID_TYPE, SCALA, VAL_MIN, VAL_MAX) VALUES (5, 1, 'V', 0, 30)",true);

			Assert.Equal("V",Query("SELECT SCALA FROM TBL_JOIN_COMMAND_TYPE WHERE ID_TYPE=1").Rows[0][0]);
		}

		[Fact]
		public void UnaRilevazioneSiSalvaSiElencaSiLeggeESiCancella()
		{
			DataBaseMsA Db=new DataBaseMsA("",false);
			// MaxID gives the next free ID: 1 on the empty table, 2 after one survey is saved, and
			// 1 again once it is deleted.
			Assert.Equal(1,Db.MaxID(7,Mdb,"TBL_RILEVAZ_DIRTY","ID_RILEVAZ"));

			Assert.Equal(1,Db.SaveDirty(7,Mdb,new[] {"Rilevazione","Nota uno","Nota due"},Rilevazione()));
			Assert.Equal(2,Db.MaxID(7,Mdb,"TBL_RILEVAZ_DIRTY","ID_RILEVAZ"));

			DataTable Elenco=null;
			Db.ApriRilevazioniDirty(7,Mdb,ref Elenco);
			Assert.Single(Elenco.Rows);
			// Converted rather than compared directly, so the check holds whatever integer and
			// date types the row returns.
			Assert.Equal(1L,Convert.ToInt64(Elenco.Rows[0]["ID_RILEVAZ"]));
			Assert.Equal(DateTime.Now.Date,Convert.ToDateTime(Elenco.Rows[0]["DATA"]));

			DataTable Righe=null;
			Db.ApriRilevazioniDirtyRighe(7,Mdb,ref Righe,1);
			ControllaRighe(Righe);

			Db.DeleteRilevazioniDirty(7,Mdb,1);
			Db.ApriRilevazioniDirty(7,Mdb,ref Elenco);
			Assert.Empty(Elenco.Rows);
			// Deleting the survey also empties its detail rows.
			Assert.Empty(Query("SELECT * FROM TBL_ROW_RILEVAZ_DIRTY").Rows);
			Assert.Equal(1,Db.MaxID(7,Mdb,"TBL_RILEVAZ_DIRTY","ID_RILEVAZ"));
		}

		[Fact]
		public void UnNumeroDiDispositivoOltre255Risponde_1ENonSalvaLaRilevazione()
		{
			DataBaseMsA Db=new DataBaseMsA("",false);
			DataTable Righe=Rilevazione();
			// Device number 300 is beyond 255; the save is refused as a whole, so the first, valid
			// row is not kept either.
			Righe.Rows[1][0]="300";

			Assert.Equal(-1,Db.SaveDirty(7,Mdb,new[] {"","",""},Righe));
			Assert.Empty(Query("SELECT * FROM TBL_RILEVAZ_DIRTY").Rows);
			Assert.Empty(Query("SELECT * FROM TBL_ROW_RILEVAZ_DIRTY").Rows);
		}

		[Fact]
		public void UnSalvataggioSuUnFileCheNonCeRisponde_1()
		{
			DataBaseMsA Db=new DataBaseMsA("",false);
			int Esito=0;
			var Messaggi=Finestre.Esegui(() => Esito=Db.SaveDirty(7,Path.Combine(Cartella,"manca.mdb"),new[] {"","",""},Rilevazione()));

			Assert.Equal(-1,Esito);
			Assert.Single(Messaggi);
		}
	}
}
