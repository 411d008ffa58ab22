using System;
using System.Data;
using System.IO;
using Xunit;

namespace FireGenius.Tests
{
	/// <summary>
	/// DataBaseFB on a fresh copy of the FireGenius.fdb that the build makes, in the working folder,
	/// on Firebird's embedded engine, whose libfbembed.so Mono finds in the working folder, as it finds
	/// the program's.
	/// </summary>
	public class DataBaseFBTest : IDisposable
	{
		string Cartella=Path.Combine(Path.GetTempPath(),"FireGenius-"+Guid.NewGuid().ToString("N"));
		string VecchiaCartella=Environment.CurrentDirectory;
		string Fdb;

		public DataBaseFBTest()
		{
			Directory.CreateDirectory(Cartella);
			Fdb=Path.Combine(Cartella,"FireGenius.fdb");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"FireGenius.fdb"),Fdb);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"libfbembed.so"),Path.Combine(Cartella,"libfbembed.so"));
			Environment.CurrentDirectory=Cartella;
		}

		public void Dispose()
		{
			Environment.CurrentDirectory=VecchiaCartella;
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

			Assert.Equal(1,Db.SaveDirty(7,Fdb,new[] {"Rilevazione","Nota uno","Nota due"},DataBaseMsATest.Rilevazione()));
			Assert.Equal(2,Db.MaxID(7,Fdb,"TBL_RILEVAZ_DIRTY","ID_RILEVAZ"));

			DataTable Elenco=null;
			Db.ApriRilevazioniDirty(7,Fdb,ref Elenco);
			Assert.Equal(new object[] {1,DateTime.Now.Date},Elenco.Rows[0].ItemArray);
			Assert.Single(Elenco.Rows);

			DataTable Righe=null;
			Db.ApriRilevazioniDirtyRighe(7,Fdb,ref Righe,1);
			Assert.Equal(2,Righe.Rows.Count);
			DataRow Prima=Righe.Select("NUMDEVLOOP=4")[0], Seconda=Righe.Select("NUMDEVLOOP=9")[0];
			Assert.Equal(new object[] {"L1-004","Corridoio primo pian","Zona 1",35,2,24.5,120,21,"Rilevazione","Nota uno","Nota due"},
				new object[] {Prima["FISICO"],Prima["DESCRPUNTO"],Prima["DESCRZONA"],Convert.ToInt32(Prima["DIRTY"]),Convert.ToInt32(Prima["CALARM"]),
					Convert.ToDouble(Prima["TENSION"]),Convert.ToInt32(Prima["SMOKE"]),Convert.ToInt32(Prima["TEMP"]),Prima["DESCRIZIONE"],Prima["NOTA1"],Prima["NOTA2"]});
			Assert.Equal(new[] {0,0},new[] {Convert.ToInt32(Seconda["DIRTY"]),Convert.ToInt32(Seconda["SMOKE"])});

			Db.DeleteRilevazioniDirty(7,Fdb,1);
			Db.ApriRilevazioniDirty(7,Fdb,ref Elenco);
			Assert.Empty(Elenco.Rows);
			Db.ApriRilevazioniDirtyRighe(7,Fdb,ref Righe,1);
			Assert.Empty(Righe.Rows);
			Assert.Equal(1,Db.MaxID(7,Fdb,"TBL_RILEVAZ_DIRTY","ID_RILEVAZ"));
		}

		[Fact]
		public void UnNumeroDiDispositivoOltre255Risponde_1()
		{
			DataBaseFB Db=new DataBaseFB("",false);
			DataTable Righe=DataBaseMsATest.Rilevazione();
			Righe.Rows[1][0]="300";
			int Esito=0;
			var Messaggi=Finestre.Esegui(() => Esito=Db.SaveDirty(7,Fdb,new[] {"","",""},Righe));

			Assert.Equal(-1,Esito);
			Assert.Single(Messaggi);
		}
	}
}
