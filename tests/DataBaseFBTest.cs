using System;
using System.Data;
using System.IO;
using Xunit;

namespace FireGenius.Tests
{
	/// <summary>
	/// DataBaseFB on a fresh copy of the FireGenius.fdb that the build makes, in the working folder, on
	/// Firebird's embedded engine (Mono finds libfbembed.so in the working folder, as for the program).
	/// </summary>
	public class DataBaseFBTest : CartellaDiLavoro
	{
		string Fdb;

		public DataBaseFBTest() : base("FireGenius.fdb","libfbembed.so")
		{
			Fdb=Path.Combine(Cartella,"FireGenius.fdb");
		}

		// The attachments open beside this one. A closed connection waits in the pool: at most the one
		// that SaveDirty's MaxID opened while SaveDirty's own was open.
		static int CollegamentiAperti()
		{
			DataSet Ds=new DataSet();
			new DataBaseFB("SELECT COUNT(*) FROM MON$ATTACHMENTS WHERE MON$SYSTEM_FLAG=0 AND MON$ATTACHMENT_ID<>CURRENT_CONNECTION",true,ref Ds);
			return Convert.ToInt32(Ds.Tables["Dataset"].Rows[0][0]);
		}

		[Fact]
		public void ICostruttoriEseguonoIstruzioneEQuerySulDatabaseDellaCartella()
		{
			new DataBaseFB("INSERT INTO TBL_RILEVAZ_DIRTY (ID_RILEVAZ, ID_LOOP, DESCRIZIONE) VALUES (3, 2, 'Prova')",true);
			DataSet Ds=new DataSet();
			new DataBaseFB("SELECT ID_RILEVAZ, DESCRIZIONE FROM TBL_RILEVAZ_DIRTY WHERE ID_LOOP=2",true,ref Ds);

			Assert.Equal(new object[] {3,"Prova"},Ds.Tables["Dataset"].Rows[0].ItemArray);
		}

		[Fact]
		public void UnaRilevazioneSiSalvaSiElencaSiLeggeESiCancella()
		{
			DataBaseFB Db=new DataBaseFB("",false);
			Assert.Equal(1,Db.MaxID(7,Fdb,"TBL_RILEVAZ_DIRTY","ID_RILEVAZ"));

			Assert.Equal(1,Db.SaveDirty(7,Fdb,new[] {"Rilevazione","Nota uno","Nota due"},Rilevazione()));
			Assert.Equal(2,Db.MaxID(7,Fdb,"TBL_RILEVAZ_DIRTY","ID_RILEVAZ"));

			DataTable Elenco=null;
			Db.ApriRilevazioniDirty(7,Fdb,ref Elenco);
			Assert.Equal(new object[] {1,DateTime.Now.Date},Elenco.Rows[0].ItemArray);
			Assert.Single(Elenco.Rows);

			DataTable Righe=null;
			Db.ApriRilevazioniDirtyRighe(7,Fdb,ref Righe,1);
			ControllaRighe(Righe);

			Db.DeleteRilevazioniDirty(7,Fdb,1);
			Db.ApriRilevazioniDirty(7,Fdb,ref Elenco);
			Assert.Empty(Elenco.Rows);
			Db.ApriRilevazioniDirtyRighe(7,Fdb,ref Righe,1);
			Assert.Empty(Righe.Rows);
			Assert.Equal(1,Db.MaxID(7,Fdb,"TBL_RILEVAZ_DIRTY","ID_RILEVAZ"));
			Assert.InRange(CollegamentiAperti(),0,1);
		}

		[Fact]
		public void UnNumeroDiDispositivoOltre255Risponde_1ENonSalvaLaRilevazione()
		{
			DataBaseFB Db=new DataBaseFB("",false);
			DataTable Righe=Rilevazione();
			Righe.Rows[1][0]="300";
			int Esito=0;
			var Messaggi=Finestre.Esegui(() => Esito=Db.SaveDirty(7,Fdb,new[] {"","",""},Righe));

			Assert.Equal(-1,Esito);
			Assert.Single(Messaggi);
			Assert.Equal(1,Db.MaxID(7,Fdb,"TBL_RILEVAZ_DIRTY","ID_RILEVAZ"));
		}
	}
}
