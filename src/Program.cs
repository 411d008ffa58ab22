/*
 * Reads settings and language strings from beside the executable, updates the database to the
 * product version, then runs FormFlashRom with the flash type from args[0] and an optional device
 * number from args[1].
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace FireGenius
{
	static class Program
	{
		/// <summary>
		/// FireGenius LoopDriver | FireGenius Device N, avviato dalla cartella che contiene i database.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			globaldatatype DatiGlobali=new globaldatatype();
			DatiGlobali.path_lang=Path.Combine(Application.StartupPath,"lang");
			general.CaricaImpostazioni(Path.Combine(Application.StartupPath,"FireGenius.cfg"),DatiGlobali);
			// Needs path_lang and the Lingua setting, both set by the two lines above.
			StringheFunct.CaricaStringhe(DatiGlobali);
			DataBaseMsA.UpdateDatabase(Application.ProductVersion);
			FormFlashRom Form=new FormFlashRom();
			Form.DatiGlobali=DatiGlobali;
			Form.TipoFlash=args[0];
			if (args.Length>1) Form.NDevice=Convert.ToByte(args[1]);
			Application.Run(Form);
		}
	}
}
