using System;
using System.IO;
using System.IO.Ports;

namespace FireGenius
{
	/// <summary>
	/// Punto del loop: tipo di dispositivo, indirizzabile o no, indirizzo fisico.
	/// </summary>
	public struct PuntoPrg
	{
		public byte dType;
		public bool Addressable;
		public UInt32 PhyAddr;
	}

	/// <summary>
	/// Impostazioni di collegamento alla centrale e punti del loop, indicizzati per numero logico.
	/// </summary>
	public static class general
	{
		public static SerialTCPSettings ComParameter;
		public static PuntoPrg[] PointPrg=new PuntoPrg[256];

		/// <summary>
		/// Legge il file di impostazioni (righe Chiave=Valore, # commento): lingua, collegamento e punti
		/// (Punto=logico,tipo,indirizzabile 0/1,indirizzo fisico esadecimale).
		/// </summary>
		public static void CaricaImpostazioni(string NomeFile,globaldatatype DatiGlobali)
		{
			PointPrg=new PuntoPrg[256];
			foreach (string Riga in File.ReadAllLines(NomeFile))
			{
				int Uguale=Riga.IndexOf('=');
				if (Riga.StartsWith("#") || Uguale<0) continue;
				string Valore=Riga.Substring(Uguale+1).Trim();
				switch (Riga.Substring(0,Uguale).Trim())
				{
					case "Lingua" : DatiGlobali.LinguaCorrente=Valore; break;
					case "TipoComm" : ComParameter.TipoComm=Convert.ToInt32(Valore); break;
					case "IPAddress" : ComParameter.IPAddress=Valore; break;
					case "TimeOut" : ComParameter.TimeOut=Convert.ToInt32(Valore); break;
					case "MaxTent" : ComParameter.MaxTent=Convert.ToInt32(Valore); break;
					case "NumPorta" : ComParameter.SerialeLocale.NumPorta=Valore; break;
					case "BaudRate" : ComParameter.SerialeLocale.BaudRate=Convert.ToInt32(Valore); break;
					case "DataBits" : ComParameter.SerialeLocale.DataBits=Convert.ToInt32(Valore); break;
					case "Parity" : ComParameter.SerialeLocale.Parity=(Parity)Enum.Parse(typeof(Parity),Valore); break;
					case "StopBit" : ComParameter.SerialeLocale.StopBit=(StopBits)Enum.Parse(typeof(StopBits),Valore); break;
					case "HandShake" : ComParameter.SerialeLocale.HandShake=(Handshake)Enum.Parse(typeof(Handshake),Valore); break;
					case "Punto" :
						string[] Campi=Valore.Split(',');
						byte Logico=Convert.ToByte(Campi[0]);
						PointPrg[Logico].dType=Convert.ToByte(Campi[1]);
						PointPrg[Logico].Addressable=Campi[2].Trim()=="1";
						PointPrg[Logico].PhyAddr=Convert.ToUInt32(Campi[3].Trim(),16);
						break;
				}
			}
		}
	}
}
