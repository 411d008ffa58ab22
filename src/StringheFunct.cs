using System;
using System.IO;

namespace FireGenius
{
	/// <summary>
	/// Testi del programma nella lingua corrente, per sezione e codice.
	/// </summary>
	public class StringheFunct
	{
		/// <summary>
		/// Carica il file lang/LINGUA.txt (righe sezione;codice;testo) in DatiGlobali.StringheGlobali.
		/// </summary>
		public static void CaricaStringhe(globaldatatype DatiGlobali)
		{
			DatiGlobali.StringheGlobali=new globaldatatype.StringheGlobaliType();
			foreach (string Riga in File.ReadAllLines(Path.Combine(DatiGlobali.path_lang,DatiGlobali.LinguaCorrente+".txt")))
			{
				string[] Campi=Riga.Split(new char[] {';'},3);
				if (Campi.Length<3) continue;
				DatiGlobali.StringheGlobali.stringhelinguaInd.Add(Campi[0]+";"+Campi[1]);
				DatiGlobali.StringheGlobali.stringhelingua.Add(Campi[2]);
			}
		}

		/// <summary>
		/// Testo del codice nella sezione, "" se manca.
		/// </summary>
		public static string CercaStringa(int Sezione,globaldatatype.StringheGlobaliType Stringhe,int Codice,bool Esatta)
		{
			int Indice=Stringhe.stringhelinguaInd.IndexOf(Sezione+";"+Codice);
			if (Indice<0) return "";
			return (string)Stringhe.stringhelingua[Indice];
		}
	}
}
