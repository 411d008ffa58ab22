using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;

namespace FireGenius
{
	// Trama (richiesta e risposta, uguale su seriale e TCP):
	//   0x02 | comando (2 byte, LSB prima) | N = lunghezza dati (2 byte, LSB prima) | N byte di dati | checksum
	//   checksum = somma di tutti i byte che lo precedono, modulo 256.
	// Comandi e dati della richiesta:
	//   1 PassToLoop per numero logico: logico, comando del dispositivo, dato
	//   2 PassToLoop per indirizzo fisico: 4 byte di indirizzo, comando del dispositivo, dato
	//   3 PrgBloc: 4 byte di indirizzo, comando del dispositivo, pagina, 128 byte
	//   4 sendDriver: la trama di 66 byte per il loop driver
	//   5 sendBuffer: la trama di 132 byte per il loop driver
	//   altro (write, es. 1167): indirizzo (2 byte, LSB prima) e i byte da scrivere
	// La risposta porta lo stesso comando; i suoi dati (stato del dispositivo nel byte 3, checksum del loop
	// driver nel byte 0 per sendDriver e nel byte 3 per sendBuffer) vanno nel buffer del chiamante.
	// Una richiesta senza risposta valida entro TimeOut ms si ripete fino a MaxTent volte.
	public class Comm
	{
		public const byte STX=0x02;
		public SerialTCPSettings Parametri;
		public Protocollo Protocollo;
		private SerialPort Porta;
		private TcpClient Client;
		private Stream Flusso;

		/// <summary>
		/// Apre il collegamento: TipoComm 0 seriale da SerialeLocale, 1 TCP verso IPAddress (host:porta).
		/// Se non si apre, ogni richiesta risponde 0.
		/// </summary>
		public Comm(SerialTCPSettings Settings)
		{
			Parametri=Settings;
			Protocollo=new Protocollo(this);
			try
			{
				if (Parametri.TipoComm==0)
				{
					Porta=new SerialPort(Parametri.SerialeLocale.NumPorta,Parametri.SerialeLocale.BaudRate,Parametri.SerialeLocale.Parity,Parametri.SerialeLocale.DataBits,Parametri.SerialeLocale.StopBit);
					Porta.Handshake=Parametri.SerialeLocale.HandShake;
					Porta.Open();
					Flusso=Porta.BaseStream;
				}
				else
				{
					string[] Indirizzo=Parametri.IPAddress.Split(':');
					Client=new TcpClient(Indirizzo[0],Convert.ToInt32(Indirizzo[1]));
					Flusso=Client.GetStream();
				}
			}
			catch (Exception)
			{
				Flusso=null;
			}
		}

		public void close()
		{
			if (Porta!=null) Porta.Close();
			if (Client!=null) Client.Close();
			Flusso=null;
		}

		public static void ScriviTrama(Stream Canale,int Comando,byte[] Dati,int Lunghezza)
		{
			byte[] Trama=new byte[Lunghezza+6];
			Trama[0]=STX;
			Trama[1]=(byte)(Comando % 256);
			Trama[2]=(byte)(Comando/256);
			Trama[3]=(byte)(Lunghezza % 256);
			Trama[4]=(byte)(Lunghezza/256);
			Array.Copy(Dati,0,Trama,5,Lunghezza);
			int Somma=0;
			for (int i=0;i<Lunghezza+5;i++) Somma+=Trama[i];
			Trama[Lunghezza+5]=(byte)(Somma % 256);
			Canale.Write(Trama,0,Trama.Length);
		}

		/// <summary>
		/// Legge una trama: ne restituisce il comando e i dati, null se il checksum è errato o il canale si chiude.
		/// </summary>
		public static byte[] LeggiTrama(Stream Canale,out int Comando)
		{
			Comando=-1;
			byte[] Testa=new byte[5];
			do
			{
				if (!Leggi(Canale,Testa,0,1)) return null;
			} while (Testa[0]!=STX);
			if (!Leggi(Canale,Testa,1,4)) return null;
			int Lunghezza=Testa[3]+256*Testa[4];
			byte[] Resto=new byte[Lunghezza+1];
			if (!Leggi(Canale,Resto,0,Lunghezza+1)) return null;
			int Somma=STX+Testa[1]+Testa[2]+Testa[3]+Testa[4];
			for (int i=0;i<Lunghezza;i++) Somma+=Resto[i];
			if (Somma % 256!=Resto[Lunghezza]) return null;
			Comando=Testa[1]+256*Testa[2];
			byte[] Dati=new byte[Lunghezza];
			Array.Copy(Resto,Dati,Lunghezza);
			return Dati;
		}

		private static bool Leggi(Stream Canale,byte[] Buf,int Da,int Quanti)
		{
			int Letti=0;
			while (Letti<Quanti)
			{
				int n=Canale.Read(Buf,Da+Letti,Quanti-Letti);
				if (n<=0) return false;
				Letti+=n;
			}
			return true;
		}

		/// <summary>
		/// Invia la richiesta e attende la risposta: copia i suoi dati in Risposta e ne restituisce la
		/// lunghezza, 0 se non arriva risposta valida.
		/// </summary>
		public int Richiesta(int Comando,byte[] Dati,int Lunghezza,ref byte[] Risposta,int TimeOut,int Tentativi)
		{
			if (Flusso==null) return 0;
			for (int Tentativo=0;Tentativo<Math.Max(Tentativi,1);Tentativo++)
			{
				try
				{
					if (Porta!=null) Porta.DiscardInBuffer();
					else while (Client.Available>0) Flusso.ReadByte();
					Flusso.ReadTimeout=TimeOut;
					ScriviTrama(Flusso,Comando,Dati,Lunghezza);
					int Ricevuto;
					byte[] Dati2=LeggiTrama(Flusso,out Ricevuto);
					if (Dati2==null || Ricevuto!=Comando) continue;
					Array.Copy(Dati2,Risposta,Math.Min(Dati2.Length,Risposta.Length));
					return Dati2.Length;
				}
				catch (IOException)
				{
				}
				catch (TimeoutException)
				{
				}
			}
			return 0;
		}
	}

	/// <summary>
	/// Le richieste alla centrale, al suo loop driver e ai dispositivi del loop.
	/// </summary>
	public class Protocollo
	{
		private Comm Collegamento;

		public Protocollo(Comm MyComm)
		{
			Collegamento=MyComm;
		}

		/// <summary>
		/// Scrive Len byte di Buf all'indirizzo con il comando, con TimeOut e tentativi propri; la risposta
		/// torna in Buf e Len.
		/// </summary>
		public int write(ref byte[] Buf,ref int Len,int Comando,int Indirizzo,int TimeOut,int Tentativi)
		{
			byte[] Dati=new byte[Len+2];
			Dati[0]=(byte)(Indirizzo % 256);
			Dati[1]=(byte)(Indirizzo/256);
			Array.Copy(Buf,0,Dati,2,Len);
			int rit=Collegamento.Richiesta(Comando,Dati,Dati.Length,ref Buf,TimeOut,Tentativi);
			if (rit>0) Len=rit;
			return rit;
		}

		public int PassToLoop(ref byte[] InBuf,byte Logico,byte Comando,byte Dato)
		{
			return Richiesta(1,new byte[] {Logico,Comando,Dato},ref InBuf);
		}

		public int PassToLoop(ref byte[] InBuf,byte[] Fisico,byte Comando,byte Dato)
		{
			return Richiesta(2,new byte[] {Fisico[0],Fisico[1],Fisico[2],Fisico[3],Comando,Dato},ref InBuf);
		}

		public int PrgBloc(ref byte[] InBuf,byte[] Fisico,byte Comando,byte[] Dati,byte Pagina)
		{
			byte[] Richiesta=new byte[134];
			Array.Copy(Fisico,Richiesta,4);
			Richiesta[4]=Comando;
			Richiesta[5]=Pagina;
			Array.Copy(Dati,0,Richiesta,6,128);
			return this.Richiesta(3,Richiesta,ref InBuf);
		}

		public int sendDriver(ref byte[] Trama,int Lunghezza)
		{
			return Richiesta(4,(byte[])Trama.Clone(),ref Trama,Lunghezza);
		}

		public int sendBuffer(ref byte[] Trama,int Lunghezza)
		{
			return Richiesta(5,(byte[])Trama.Clone(),ref Trama,Lunghezza);
		}

		private int Richiesta(int Comando,byte[] Dati,ref byte[] Risposta,int Lunghezza=-1)
		{
			if (Lunghezza<0) Lunghezza=Dati.Length;
			return Collegamento.Richiesta(Comando,Dati,Lunghezza,ref Risposta,Collegamento.Parametri.TimeOut,Collegamento.Parametri.MaxTent);
		}
	}
}
