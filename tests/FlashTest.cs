/*
 * Runs the flash window against a panel simulator started as a separate process and checks what
 * the simulator reports receiving. The Pannello fixture writes a settings file pointing at the
 * simulator's port and queues each line the simulator prints. Each test opens FormFlashRom with
 * those settings, loads a generated S-record file through the open dialog, clicks Ok while
 * Finestre.Esegui reads and closes message boxes, then compares the simulator's report with sums
 * computed from the same image. Report lines are consumed in order, so a test reads only what
 * arrived after earlier tests took theirs.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace FireGenius.Tests
{
	/// <summary>
	/// The panel stand-in on a free loopback port, with device 1 answering to the addressable code
	/// (129), device 2 only to the plain one (1); the settings file points at it and names device 3 too,
	/// which isn't on the loop.
	/// </summary>
	public class Pannello : IDisposable
	{
		public string Impostazioni=Path.Combine(Path.GetTempPath(),"FireGenius-"+Guid.NewGuid().ToString("N")+".cfg");
		public int Porta;
		/// <summary>
		/// Filled on the process output reader thread and emptied by Attendi; lines that Attendi
		/// skips are gone for later calls.
		/// </summary>
		BlockingCollection<string> Righe=new BlockingCollection<string>();
		Process Processo;

		public Pannello()
		{
			// Port 0 makes the system choose a free port; the listener is stopped so the simulator
			// can bind that port itself.
			TcpListener Libera=new TcpListener(IPAddress.Loopback,0);
			Libera.Start();
			Porta=((IPEndPoint)Libera.LocalEndpoint).Port;
			Libera.Stop();
			File.WriteAllText(Impostazioni,"Lingua=ITA\nTipoComm=1\nIPAddress=127.0.0.1:"+Porta+"\nTimeOut=300\nMaxTent=2\n"+
				"Punto=1,1,1,00010001\nPunto=2,1,1,00010002\nPunto=3,1,1,00010003\n");
			Processo=new Process { StartInfo=new ProcessStartInfo("mono",
				"\""+Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"PannelloSim.exe")+"\" "+Porta+" 1:00010001:129 2:00010002:1")
				{ UseShellExecute=false, RedirectStandardOutput=true } };
			// A null Data marks the end of the output stream, so it is not queued.
			Processo.OutputDataReceived+=(s,e) => { if (e.Data!=null) Righe.Add(e.Data); };
			Processo.Start();
			Processo.BeginOutputReadLine();
			// Blocks until the simulator announces it is listening, so no test connects before it
			// is ready.
			Attendi("In ascolto");
		}

		/// <summary>
		/// Takes lines in arrival order, dropping those that don't start with Inizio; returns null
		/// once 20 seconds pass with no new line.
		/// </summary>
		public string Attendi(string Inizio)
		{
			string Riga;
			while (Righe.TryTake(out Riga,20000))
				if (Riga.StartsWith(Inizio)) return Riga;
			return null;
		}

		public void Dispose()
		{
			Processo.Kill();
			File.Delete(Impostazioni);
		}
	}

	public class FlashTest : IClassFixture<Pannello>
	{
		Pannello Pannello;
		string Cartella=Path.Combine(Path.GetTempPath(),"FireGenius-"+Guid.NewGuid().ToString("N"));
		/// <summary>
		/// The fixed seed gives every test the same image, so Atteso can recompute what the panel
		/// should receive.
		/// </summary>
		byte[] Immagine=new byte[65536];

		public FlashTest(Pannello Simulatore)
		{
			Pannello=Simulatore;
			Directory.CreateDirectory(Cartella);
			new Random(7).NextBytes(Immagine);
		}

		// Come all'avvio: impostazioni, stringhe, poi la finestra con tipo di flash e dispositivo.
		FormFlashRom Apri(string TipoFlash,byte NDevice)
		{
			globaldatatype DatiGlobali=new globaldatatype();
			DatiGlobali.path_lang=Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"lang");
			general.CaricaImpostazioni(Pannello.Impostazioni,DatiGlobali);
			StringheFunct.CaricaStringhe(DatiGlobali);
			FormFlashRom Form=new FormFlashRom { DatiGlobali=DatiGlobali, TipoFlash=TipoFlash, NDevice=NDevice };
			Form.Show();
			return Form;
		}

		// Record S1 (indirizzo di 2 byte) o S2 (3 byte) da 16 byte; Guasta>=0 sbaglia il checksum di quel record.
		string ScriviFile(string Nome,char Tipo,int Da,int A,int Guasta=-1)
		{
			// Number of address bytes: S1 records carry 2, S2 records carry 3.
			int Indirizzo=Tipo=='1' ? 2 : 3;
			StringBuilder Testo=new StringBuilder("S0030000FC\n");
			for (int Inizio=Da,Record=0;Inizio<A;Inizio+=16,Record++)
			{
				byte[] Campi=new byte[1+Indirizzo+16];
				// The count covers address, 16 data bytes and the checksum: S1 gives 2+17=19,
				// written as 13.
				Campi[0]=(byte)(Indirizzo+17);
				// Big-endian address: for 0x7010, Campi[2]=0x10 and Campi[1]=0x70.
				for (int i=0;i<Indirizzo;i++) Campi[Indirizzo-i]=(byte)(Inizio>>(8*i));
				Array.Copy(Immagine,Inizio,Campi,1+Indirizzo,16);
				// The checksum is the one's complement of the low byte of this sum; adding 1 for
				// record Guasta makes that record's checksum wrong.
				int Somma=Campi.Sum(b => (int)b)+(Record==Guasta ? 1 : 0);
				Testo.Append("S"+Tipo+BitConverter.ToString(Campi).Replace("-","")+((byte)~Somma).ToString("X2")+"\n");
			}
			string File=Path.Combine(Cartella,Nome);
			System.IO.File.WriteAllText(File,Testo.ToString()+"S9030000FC\n");
			return File;
		}

		static void Carica(FormFlashRom Form,string File)
		{
			// The timer types File into the open dialog and confirms it while btCarica's handler
			// waits; the label must then show the path.
			Finestre.Esegui(() => Finestre.Campo<Button>(Form,"btCarica").PerformClick(),Finestre.Campo<OpenFileDialog>(Form,"openFileDialog1"),File);
			Assert.Equal(File,Finestre.Campo<Label>(Form,"lblNomeFile").Text);
		}

		// I collegamenti di questo processo alla centrale ancora aperti
		int CollegamentiAperti()
		{
			// Counts established connections on the whole machine whose remote port is the
			// simulator's.
			return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections().Count(c => c.RemoteEndPoint.Port==Pannello.Porta && c.State==TcpState.Established);
		}

		string Atteso(string Inizio,params int[] Intervalli)
		{
			byte[] Ricevuti=new byte[0];
			// Intervalli holds pairs of inclusive bounds: 0x8000,0xBFFF adds 16384 bytes.
			for (int i=0;i<Intervalli.Length;i+=2)
				Ricevuti=Ricevuti.Concat(Immagine.Skip(Intervalli[i]).Take(Intervalli[i+1]-Intervalli[i]+1)).ToArray();
			return Inizio+", somma "+Ricevuti.Sum(b => (int)b)+", md5 "+BitConverter.ToString(MD5.Create().ComputeHash(Ricevuti)).Replace("-","");
		}

		[Theory]
		[InlineData(1)]   // riconosce il codice indirizzabile
		[InlineData(2)]   // risponde solo al codice semplice: passa da FlashaPatchForEnglish
		public void IlDispositivoRiceveLaSuaImmagineDalFileS19(byte NDevice)
		{
			FormFlashRom Form=Apri("Device",NDevice);
			Assert.Equal("Chiudi",Finestre.Campo<Button>(Form,"btAnnulla").Text);
			Assert.Equal("S19 files (*.s19)|*.s19",Finestre.Campo<OpenFileDialog>(Form,"openFileDialog1").Filter);
			// The file spans 0x7000–0xC7FF, but only 0x8000–0xBFFF is expected to reach the
			// device: 16384 bytes in 128 pages of 128.
			Carica(Form,ScriviFile("dispositivo.s19",'1',0x7000,0xC800));
			Assert.True(Finestre.Campo<Button>(Form,"btOk").Enabled);

			var Messaggi=Finestre.Esegui(() => Finestre.Campo<Button>(Form,"btOk").PerformClick());

			Assert.Equal(new[] {"Riprogrammazione dispositivo effettuata con successo! Si consiglia il ripristino dei valori di fabbrica!"},Messaggi);
			// On success the window closes itself and leaves no connection to the panel open.
			Assert.Equal(Atteso("Dispositivo "+NDevice+": pagine 128, byte 16384",0x8000,0xBFFF),Pannello.Attendi("Dispositivo"));
			Assert.True(Form.IsDisposed);
			Assert.Equal(0,CollegamentiAperti());
		}

		[Fact]
		public void UnChecksumErratoNelFileS19SpegneOk()
		{
			FormFlashRom Form=Apri("Device",1);
			Carica(Form,ScriviFile("dispositivo.s19",'1',0x8000,0xC000));
			Assert.True(Finestre.Campo<Button>(Form,"btOk").Enabled);
			// Record index 3, the fourth, carries the bad checksum.
			string File=ScriviFile("guasto.s19",'1',0x8000,0x8100,3);

			var Messaggi=Finestre.Esegui(() => Finestre.Campo<Button>(Form,"btCarica").PerformClick(),Finestre.Campo<OpenFileDialog>(Form,"openFileDialog1"),File);

			Assert.Equal(new[] {"Errore checksum!"},Messaggi);
			// A failed load turns Ok off even though a valid file was loaded before.
			Assert.False(Finestre.Campo<Button>(Form,"btOk").Enabled);
			Form.Close();
		}

		[Theory]
		[InlineData("LoopDriver","guasto.mot","S2140024GG")]
		[InlineData("Device","guasto.s19","S1130024GG")]
		public void UnFileMalformatoLasciaOkSpento(string TipoFlash,string Nome,string Riga)
		{
			FormFlashRom Form=Apri(TipoFlash,1);
			string File=Path.Combine(Cartella,Nome);
			// "GG" is not hex, so the line cannot be parsed.
			System.IO.File.WriteAllText(File,Riga+"\n");

			Carica(Form,File);

			Assert.False(Finestre.Campo<Button>(Form,"btOk").Enabled);
			Form.Close();
		}

		[Fact]
		public void IlLoopDriverRiceveIlFirmwareDalFileMot()
		{
			FormFlashRom Form=Apri("LoopDriver",0);
			Assert.Equal("Mot files (*.mot)|*.mot",Finestre.Campo<OpenFileDialog>(Form,"openFileDialog1").Filter);
			Carica(Form,ScriviFile("driver.mot",'2',0x2000,0x10000));

			var Messaggi=Finestre.Esegui(() => Finestre.Campo<Button>(Form,"btOk").PerformClick());

			Assert.Equal(new[] {"Riprogrammazione effettuata con successo"},Messaggi);
			// 0x800+0xC000 = 2048+49152 = 51200 bytes; only 0x2400–0x2BFF and 0x4000–0xFFFF of the
			// 0x2000–0xFFFF file are sent.
			Assert.Equal(Atteso("Loop driver: byte "+(0x800+0xC000)+", intervalli 2400-2BFF 4000-FFFF",0x2400,0x2BFF,0x4000,0xFFFF),Pannello.Attendi("Loop driver:"));
		}

		[Fact]
		public void IlByteDiSetDrivingArrivaAllaCentrale()
		{
			FormFlashRom Form=Apri("Device",1);
			// Sends the byte without loading any file.
			Form.SetDriving(7);
			Assert.Equal("Driving: 7",Pannello.Attendi("Driving"));
			Form.Close();
		}

		[Fact]
		public void UnDispositivoCheNonRispondeFinisceNelRegistro()
		{
			// Device 3 is in the settings but not in the simulator, so it never answers; the
			// failure is written to txtEsitoFlash, no message box appears and the window stays
			// open.
			FormFlashRom Form=Apri("Device",3);
			Carica(Form,ScriviFile("dispositivo.s19",'1',0x8000,0xC000));

			var Messaggi=Finestre.Esegui(() => Finestre.Campo<Button>(Form,"btOk").PerformClick());

			Assert.Empty(Messaggi);
			Assert.Equal("Errore di entrata in programmazione\r\n",Finestre.Campo<TextBox>(Form,"txtEsitoFlash").Text);
			Assert.False(Form.IsDisposed);
			Form.Close();
		}
	}
}
