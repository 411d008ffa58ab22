using System;
using System.Data;
using System.IO;
using Xunit;

namespace FireGenius.Tests
{
	/// <summary>
	/// A fresh working folder holding copies of the files that the build puts beside the program
	/// (the databases, libfbembed.so), and the survey that the database tests save and read back.
	/// </summary>
	public abstract class CartellaDiLavoro : IDisposable
	{
		protected string Cartella=Path.Combine(Path.GetTempPath(),"FireGenius-"+Guid.NewGuid().ToString("N"));
		string VecchiaCartella=Environment.CurrentDirectory;

		protected CartellaDiLavoro(params string[] Files)
		{
			Directory.CreateDirectory(Cartella);
			foreach (string File in Files)
				System.IO.File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,File),Path.Combine(Cartella,File));
			Environment.CurrentDirectory=Cartella;
		}

		public void Dispose()
		{
			Environment.CurrentDirectory=VecchiaCartella;
		}

		protected static DataTable Rilevazione()
		{
			DataTable Righe=new DataTable();
			foreach (string Colonna in new[] {"Numero","Fisico","Punto","Zona","Dirty","Allarmi","Tensione","Smoke","Temp"})
				Righe.Columns.Add(Colonna);
			Righe.Rows.Add("4","L1-004","Corridoio primo piano lato nord","Zona 1","35","2","24.5","120","21");
			Righe.Rows.Add("9","L1-009","Ufficio","Zona 2","x","0","23","ab","19");
			return Righe;
		}

		// The rows of Rilevazione() as read back: the point's text cut to 20 characters, values that don't parse as 0.
		protected static void ControllaRighe(DataTable Righe)
		{
			Assert.Equal(2,Righe.Rows.Count);
			DataRow Prima=Righe.Select("NUMDEVLOOP=4")[0], Seconda=Righe.Select("NUMDEVLOOP=9")[0];
			Assert.Equal(new object[] {"L1-004","Corridoio primo pian","Zona 1",35,2,24.5,120,21,"Rilevazione","Nota uno","Nota due"},
				new object[] {Prima["FISICO"],Prima["DESCRPUNTO"],Prima["DESCRZONA"],Convert.ToInt32(Prima["DIRTY"]),Convert.ToInt32(Prima["CALARM"]),
					Convert.ToDouble(Prima["TENSION"]),Convert.ToInt32(Prima["SMOKE"]),Convert.ToInt32(Prima["TEMP"]),Prima["DESCRIZIONE"],Prima["NOTA1"],Prima["NOTA2"]});
			Assert.Equal(new[] {0,0},new[] {Convert.ToInt32(Seconda["DIRTY"]),Convert.ToInt32(Seconda["SMOKE"])});
		}
	}
}
