/*
 * Checks that language strings load from the lang folder beside the test assembly and are found by
 * section and code, and that InizializzaCliente blanks a customer record that was filled in.
 */
using System;
using System.IO;
using Xunit;

namespace FireGenius.Tests
{
	public class AvvioTest
	{
		[Fact]
		public void LeStringheCaricateAllAvvioSiTrovanoPerCodice()
		{
			globaldatatype DatiGlobali=new globaldatatype();
			DatiGlobali.path_lang=Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"lang");
			DatiGlobali.LinguaCorrente="ENG";
			StringheFunct.CaricaStringhe(DatiGlobali);

			Assert.Equal("Close",StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,100,true));
			Assert.Equal("Checksum error",StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,119,true));
			// Keys are section;code, so a code missing from section 900 and an existing code
			// looked up under section 901 both give the empty string.
			Assert.Equal("",StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,101,true));
			Assert.Equal("",StringheFunct.CercaStringa(901,DatiGlobali.StringheGlobali,100,true));
		}

		[Fact]
		public void InizializzaClienteAzzeraUnRecordUsato()
		{
			globaldatatype DatiGlobali=new globaldatatype();
			globaldatatype.DatiAnagrafici Cliente=new globaldatatype.DatiAnagrafici
			{
				Seriale=42, Codice="123456", Nome="Rossi", Indirizzo="Via Roma 1", Citta="Milano", Nazione="Italia",
				Tel1="1", Tel2="2", Tel3="3", Note="nota", IndiceInStruttura=3, IndiceInTabControl=2
			};
			DatiGlobali.InizializzaCliente(ref Cliente,2,1,"1.05");

			Assert.Equal("",Cliente.Nazione);
			Assert.Equal("",Cliente.Nome+Cliente.Indirizzo+Cliente.Citta+Cliente.Tel1+Cliente.Tel2+Cliente.Tel3+Cliente.Note);
			// The code is reset to six zeros, not emptied like the text fields.
			Assert.Equal("000000",Cliente.Codice);
			Assert.Equal(-1,Cliente.IndiceInStruttura);
		}
	}
}
