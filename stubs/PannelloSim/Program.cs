// Stand-in for the fire panel, its loop driver and the loop's devices (hardware), for FireGenius's
// panel link over TCP. It listens on 127.0.0.1 at the port given on its command line; each device
// is given as logico:fisico:codice (logical number, physical address in hex, and the device code
// its firmware answers to). It works from the frames it receives (the format at the top of
// src/Comm.cs) and prints what the program sent it.
//   mono PannelloSim.exe 5000 1:00010001:129 2:00010002:2
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using FireGenius;

namespace PannelloSim
{
	class Dispositivo
	{
		public byte Logico;
		public uint Fisico;
		public byte Codice;
		public bool InProgrammazione;
		public bool Riconosciuto;
		public int UltimaPagina=-1;
		public SortedDictionary<int,byte[]> Pagine=new SortedDictionary<int,byte[]>();

		// 0x80 in programmazione con il codice riconosciuto, 0x40 | pagina & 0x0F dopo una pagina scritta
		public byte Stato()
		{
			if (!InProgrammazione || !Riconosciuto) return 0;
			return (byte)(0x80 | (UltimaPagina<0 ? 0 : 0x40 | (UltimaPagina & 0x0F)));
		}
	}

	class Program
	{
		static List<Dispositivo> Dispositivi=new List<Dispositivo>();
		static bool RamMonitor;
		static SortedDictionary<int,byte> Immagine=new SortedDictionary<int,byte>();
		static object Blocco=new object();

		static void Main(string[] args)
		{
			foreach (string Arg in args.Skip(1))
			{
				string[] Campi=Arg.Split(':');
				Dispositivi.Add(new Dispositivo { Logico=Convert.ToByte(Campi[0]), Fisico=Convert.ToUInt32(Campi[1],16), Codice=Convert.ToByte(Campi[2]) });
			}
			TcpListener Server=new TcpListener(IPAddress.Loopback,Convert.ToInt32(args[0]));
			Server.Start();
			Scrivi("In ascolto su 127.0.0.1:"+args[0]);
			while (true)
			{
				TcpClient Client=Server.AcceptTcpClient();
				new Thread(() => Servi(Client)) { IsBackground=true }.Start();
			}
		}

		static void Scrivi(string Testo)
		{
			Console.WriteLine(Testo);
			Console.Out.Flush();
		}

		static void Servi(TcpClient Client)
		{
			using (NetworkStream Canale=Client.GetStream())
			{
				int Comando;
				byte[] Dati;
				while ((Dati=Comm.LeggiTrama(Canale,out Comando))!=null)
				{
					byte[] Risposta;
					lock (Blocco) Risposta=Rispondi(Comando,Dati);
					if (Risposta!=null) Comm.ScriviTrama(Canale,Comando,Risposta,Risposta.Length);
				}
			}
			Client.Close();
		}

		static int Somma(IEnumerable<byte> Byte)
		{
			return Byte.Sum(b => (int)b);
		}

		static string Impronta(byte[] Byte)
		{
			return BitConverter.ToString(MD5.Create().ComputeHash(Byte)).Replace("-","");
		}

		// La risposta alla richiesta, null per nessuna risposta
		static byte[] Rispondi(int Comando,byte[] Dati)
		{
			switch (Comando)
			{
				case 1 : //PassToLoop per numero logico
				{
					Dispositivo Disp=Dispositivi.FirstOrDefault(d => d.Logico==Dati[0]);
					if (Disp==null) return null;
					if (Dati[1]==30)
					{
						Disp.InProgrammazione=true;
						Disp.Riconosciuto=Dati[2]==Disp.Codice;
						Disp.UltimaPagina=-1;
						Disp.Pagine.Clear();
					}
					return new byte[] {Dati[1],0,0,Disp.Stato()};
				}
				case 2 : //PassToLoop per indirizzo fisico
				case 3 : //PrgBloc
				{
					uint Fisico=(uint)(Dati[0]<<24 | Dati[1]<<16 | Dati[2]<<8 | Dati[3]);
					Dispositivo Disp=Dispositivi.FirstOrDefault(d => d.Fisico==Fisico);
					if (Disp==null) return null;
					if (Comando==3 && Dati[4]==31 && Disp.Stato()!=0)
					{
						if (Dati[5]<=127)
						{
							Disp.Pagine[Dati[5]]=Dati.Skip(6).Take(128).ToArray();
							Disp.UltimaPagina=Dati[5];
						}
						else if (Dati[5]==255)
						{
							byte[] Ricevuti=Disp.Pagine.Values.SelectMany(p => p).ToArray();
							Scrivi("Dispositivo "+Disp.Logico+": pagine "+Disp.Pagine.Count+", byte "+Ricevuti.Length+", somma "+Somma(Ricevuti)+", md5 "+Impronta(Ricevuti));
							Disp.InProgrammazione=false;
						}
					}
					return new byte[] {Dati[4],0,0,Disp.Stato()};
				}
				case 4 : //sendDriver
					if (!RamMonitor) return null;
					return new byte[] {(byte)(Somma(Dati) % 256)};
				case 5 : //sendBuffer
				{
					if (!RamMonitor) return null;
					int Indirizzo=Dati[1]<<16 | Dati[2]<<8 | Dati[3];
					if (Indirizzo==0 && Somma(Dati)==0)
					{
						Scrivi("Loop driver: byte "+Immagine.Count+", intervalli "+Intervalli()+", somma "+Somma(Immagine.Values)+", md5 "+Impronta(Immagine.Values.ToArray()));
						RamMonitor=false;
						Immagine.Clear();
					}
					else
					{
						for (int i=0;i<128;i++) Immagine[Indirizzo+i]=Dati[4+i];
					}
					return new byte[] {Dati[0],Dati[1],Dati[2],(byte)(Somma(Dati) % 256)};
				}
				case 1167 :
					Scrivi("Driving: "+Dati[2]);
					return Dati;
				case 1168 :
					RamMonitor=true;
					Immagine.Clear();
					Scrivi("Loop driver in ram monitor");
					return Dati;
			}
			return null;
		}

		static string Intervalli()
		{
			List<string> Elenco=new List<string>();
			int Inizio=-1,Precedente=-2;
			foreach (int Indirizzo in Immagine.Keys)
			{
				if (Indirizzo!=Precedente+1)
				{
					if (Inizio>=0) Elenco.Add(Inizio.ToString("X4")+"-"+Precedente.ToString("X4"));
					Inizio=Indirizzo;
				}
				Precedente=Indirizzo;
			}
			if (Inizio>=0) Elenco.Add(Inizio.ToString("X4")+"-"+Precedente.ToString("X4"));
			return string.Join(" ",Elenco);
		}
	}
}
