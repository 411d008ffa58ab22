using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;

namespace FireGenius
{
	/// <summary>
	/// Descrizione di FormFlashRom.
	/// </summary>
	public partial class FormFlashRom : System.Windows.Forms.Form
	{
		public globaldatatype DatiGlobali;
		public string TipoFlash="";
		public byte NDevice=0;
		/// <summary>
		/// This buffer holds the decoded image at the addresses given in the file. Both loaders
		/// index it directly by record address.
		/// </summary>
		private byte[] Buffer=new byte[65580];
		private byte[] microk=new byte[65600];

		
		private void btAnnulla_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		
		private void btCarica_Click(object sender, System.EventArgs e)
		{
			openFileDialog1.RestoreDirectory=true;
			if (openFileDialog1.ShowDialog()==DialogResult.OK)
			{
				// Each load starts from an empty image with Ok disabled, so nothing of an earlier
				// file is flashed.
				btOk.Enabled=false;
				Array.Clear(Buffer,0,Buffer.Length);
				if (TipoFlash=="LoopDriver") 
				{
					// The Ok button is enabled only when the loader returns 0. Any other TipoFlash
					// leaves it disabled.
					if (FillBufferDriver(openFileDialog1.FileName)==0) btOk.Enabled=true;
				}
				else if (TipoFlash=="Device")
				{
					if (FillBuffer(openFileDialog1.FileName)==0) btOk.Enabled=true;
				}
				lblNomeFile.Text=openFileDialog1.FileName;
			}
			
		}

		private void FormFlashRom_Load(object sender, System.EventArgs e)
		{
			btOk.Enabled=false;
			btAnnulla.Text=StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,100,true);
			//Codice=900: Chiudi..Close
			//Filtro di ricerca in base al tipo di flash	
			if (TipoFlash=="LoopDriver") 
			{
				// The loop driver image is read as S2 records from .mot files, and the device
				// image as S1 records from .s19 files, matching the two loaders.
				openFileDialog1.Filter="Mot files (*.mot)|*.mot";
			}
			else if (TipoFlash=="Device")
			{
				openFileDialog1.Filter="S19 files (*.s19)|*.s19";
			}
		}

		private byte FillBuffer(string Nomefile)
		{
			//prima devo riempire il buffer..
			string RigaLetta;
			byte ChecSum,Valore;
			int DimRigaBytes;
			int AddressHex;
			int Indice;
			//Controllo  il Checksum
			StreamReader SR = File.OpenText(Nomefile);
			try
			{
				while((RigaLetta = SR.ReadLine()) != null)
				{
					if (RigaLetta=="")
					{
					}
					else
					{
						// Only S1 records are loaded. S0, S9 and other record types are skipped
						// without checks.
						if (RigaLetta[0]=='S')
						{
							if (RigaLetta[1]=='1')
							{

								// The S1 count byte covers the 2 address bytes and the checksum byte,
								// hence the -3. A count of 0x13 (19) gives 16 data bytes.
								DimRigaBytes=Convert.ToInt32(RigaLetta.Substring(2,2),16)-3;
								AddressHex=Convert.ToInt32(RigaLetta.Substring(4,4),16);
								ChecSum=0;
								//sommo i contenuti della riga per il successivo check sum:
								//prima me calcolo quanti caratteri sono per la riga:
								//contenuto dell'indirizzo...
								for(Indice=0;Indice<3;Indice=Indice+1) ChecSum+=System.Convert.ToByte(RigaLetta.Substring(2+Indice*2,2),16);;

								//riempio il buffer con gli S1:
								for(Indice=0;Indice<DimRigaBytes;Indice=Indice+1)
								{
									Valore=System.Convert.ToByte( RigaLetta.Substring(8+Indice*2,2),16);
									// The data is placed at its own 16-bit address, so the image keeps
									// the file's layout. Records in any order simply overwrite earlier
									// ones.
									Buffer[AddressHex]=Valore;
									ChecSum+=Valore;
									AddressHex++;
								}
								//calcolo il valore di check sum complemento a 1:
								ChecSum=Convert.ToByte(ChecSum^255);
								// The checksum pair sits right after the data, at character 8 + 2 ×
								// data bytes.
								if (System.Convert.ToInt32(RigaLetta.Substring(8+DimRigaBytes*2,2),16)!=ChecSum)
								{
									MessageBox.Show(StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,119,true)+"!",Application.ProductName,MessageBoxButtons.OK,MessageBoxIcon.Warning);
									//Codice=900: ERRORE...ERROR!
									//Codice=119: Errore checksum
									SR.Close();
									// The first bad record stops the load. Bytes from records read
									// before it are left in Buffer.
									return 1;								
								}
							}
						}
					}
				}
				SR.Close();
				return 0;
			}
			catch (Exception Errore)
			{
				// A record that does not parse is a failed load, like a bad checksum.
				SR.Close();
				return 1;
			}
		}

		private byte FillBufferDriver(string Nomefile)
		{
			StreamReader SR=null;
			try
			{
				//prima devo riempire il buffer..
				string RigaLetta;
				byte ChecSum,Valore;
				int DimRigaBytes;
				int AddressHex;
				int Indice;
				//Controllo  il Checksum
				SR = File.OpenText(Nomefile);
				while((RigaLetta = SR.ReadLine()) != null)
				{
					if (RigaLetta=="")
					{
					}
					else
					{
						if (RigaLetta[0]=='S')
						{
							if (RigaLetta[1]=='2')
							{
								// An S2 record has a 3-byte address, so the count minus 4 gives
								// the number of data bytes, and the data starts at character 10. A
								// count of 0x14 (20) gives 16 data bytes.
								DimRigaBytes=Convert.ToInt32(RigaLetta.Substring(2,2),16)-4;
								AddressHex=Convert.ToInt32(RigaLetta.Substring(4,6),16);
								ChecSum=0;
								//sommo i contenuti della riga per il successivo check sum:
								//prima me calcolo quanti caratteri sono per la riga:
								//contenuto dell'indirizzo...
								for(Indice=0;Indice<4;Indice=Indice+1) ChecSum+=System.Convert.ToByte(RigaLetta.Substring(2+Indice*2,2),16);

								//riempio il buffer con gli S2:
								for(Indice=0;Indice<DimRigaBytes;Indice=Indice+1)
								{
									Valore=System.Convert.ToByte(RigaLetta.Substring(10+Indice*2,2),16);
									Buffer[AddressHex]=Valore;
									ChecSum+=Valore;
									AddressHex++;
								}

								//calcolo il valore di check sum complemento a 1:
								ChecSum=Convert.ToByte(ChecSum^255);
								if (System.Convert.ToInt32(RigaLetta.Substring(10+DimRigaBytes*2,2),16)!=ChecSum)
								{
									MessageBox.Show(StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,119,true)+"!",Application.ProductName,MessageBoxButtons.OK,MessageBoxIcon.Warning);
									//Codice=900: ERRORE...ERROR!
									//Codice=119: Errore checksum
									SR.Close();
									return 1;								
								}
							}
						}
					}
				}
				SR.Close();
				return 0;
			}
			catch (Exception Errore)
			{

				// Any exception while parsing is a failed load, like a bad checksum.
				if (SR!=null) SR.Close();
				return 1;
			}
		}

		private void btOk_Click(object sender, System.EventArgs e)
		{
			if (this.TipoFlash=="LoopDriver")
			{
				FlashLoopDriver();
			}
			else if (this.TipoFlash=="Device")
			{
				FlasDevice();
			}

		}

		public void SetDriving(byte drive)
		{

			byte[] InBuf=new byte[256];
			int inlen=1;
			InBuf[0]=drive;
			Comm MyComm=new Comm(general.ComParameter);
			// Command 1167 with a single payload byte. Its result does not change anything here.
			int rit=MyComm.Protocollo.write(ref InBuf,ref inlen,1167,0,100,10);
			MyComm.close();
			if (rit <=0) 
			{

			}
			else 
			{

			}
		}

		private void FlasDevice()
		{
			try
			{
				Cursor.Current= Cursors.WaitCursor;
				// The device type comes from the configured point at index NDevice. NDevice must
				// be a valid index into general.PointPrg.
				bool Esito=Flasha(general.PointPrg[this.NDevice].dType);
				Cursor.Current= Cursors.Default;
				if (Esito==true) 
				{
					this.Close();
				}

			}
			catch (Exception Errore)
			{
				Cursor.Current= Cursors.Default;
			}
		}

		private void EntraProgram(byte DeviceType)
		{
			byte[] InBuf=new byte[256];
			byte[] Phy=new byte[4];
			byte RealPrg;
			byte PhyPrg=0;
			RealPrg=30;
			int rit=0;
			Comm MyComm=new Comm(general.ComParameter);
			Phy[0]=NDevice;
			switch (DeviceType)
			{
				case 1 : //ENDP...e' un sensore di temp.
					// Addressable devices use the base code with bit 0x80 added, so a temperature
					// sensor is 1 when plain and 129 (0x81) when addressable.
					if (general.PointPrg[NDevice].Addressable==true) PhyPrg=129;
					else PhyPrg=1;
					break;
				case 2 : //ENEC..e' un allarme ottico
					if (general.PointPrg[NDevice].Addressable==true) PhyPrg=130;
					else PhyPrg=2;
					break;
				case 3 : //ENMC..e' il comando manuale...
					if (general.PointPrg[NDevice].Addressable==true) PhyPrg=131;
					else PhyPrg=3;
					break;
				case 4 : //Modulo 1...
					PhyPrg=255;
					break;
				case 5 : //Modulo 2...
					PhyPrg=255;
					break;
				case 6 : //Modulo 3...
					PhyPrg=255;
					break;
				case 7: //Modulo 4...
					PhyPrg=255;
					break;
				case 8 : //Modulo 5...
					PhyPrg=132;
					break;
				case 9 : //Modulo 6...
					PhyPrg=133;
					break;

			}
			rit=MyComm.Protocollo.PassToLoop(ref InBuf,Phy[0],RealPrg,PhyPrg);
			MyComm.close();
			if (rit <=0) 
			{
				MessageBox.Show("Errore");
			}
		}




		public void TrovaPhisicalAdr(ref byte[] Addr,byte logico)
		{
			// BitConverter yields the bytes in host order, which is little-endian on Windows, and
			// the swap below turns them into big-endian order. PhyAddr 0x00012345 becomes {0x00,
			// 0x01, 0x23, 0x45}. Addr is replaced by a new 4-byte array, so the caller's earlier
			// array is not touched.
			Addr=BitConverter.GetBytes(Convert.ToUInt32(general.PointPrg[logico].PhyAddr));
			byte b1;
			byte b2;
			byte b3;
			byte b4;
			b1=Addr[0];
			b2=Addr[1];
			b3=Addr[2];
			b4=Addr[3];
			Addr[0]=b4;
			Addr[1]=b3;
			Addr[2]=b2;
			Addr[3]=b1;
		}

		private bool Flasha(byte DeviceType)
		{
			byte[] InBuf=new byte[256];
			byte[] Phy=new byte[4];
			byte RealPrg;
			byte PhyPrg=0;
			byte[] data=new byte[128];
			bool YesFound;
			string NewLine="\r\n";

			// Command 30 enters programming mode using the logical device number alone. Later
			// commands, 25 for status and 31 for block write, use the 4-byte physical address.
			RealPrg=30;
			int rit=0;
			Comm MyComm=new Comm(general.ComParameter);
			Phy[0]=NDevice;
			// Device types not listed below leave data[0] at 0, and that 0 is sent as the device
			// code.
			switch (DeviceType)
			{
				case 1 : //ENDP...e' un sensore di temp.
					if (general.PointPrg[NDevice].Addressable==true) data[0]=129;
					else data[0]=1;
					break;
				case 2 : //ENEC..e' un allarme ottico
					if (general.PointPrg[NDevice].Addressable==true) data[0]=130;
					else data[0]=2;
					break;
				case 3 : //ENMC..e' il comando manuale...
					if (general.PointPrg[NDevice].Addressable==true) data[0]=131;
					else data[0]=3;
					break;
				case 4 : //Modulo 1...
					data[0]=137;
					break;
				case 5 : //Modulo 2...
					data[0]=137;
					break;
				case 6 : //Modulo 3...
					// Type 6 is sent as 255 here instead of a device-specific code.
					data[0]=255;//Problemi con Cablaggio Carta...
					break;
				case 7: //Sirena 24vdc...
					data[0]=135;
					break;
				case 8 : //Modulo Ripetitore...
					data[0]=132;
					break;
				case 9 : //Modulo Output Relè
					data[0]=133;
					break;
				case 10 : //Modulo 8R
					data[0]=136;
					break;
			}
			rit=MyComm.Protocollo.PassToLoop(ref InBuf,Phy[0],RealPrg,data[0]);
			if (rit <=0) 
			{
				txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,118,true)+NewLine;
				//Codice=118: Errore di entrata in flash end..
				txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
				txtEsitoFlash.ScrollToCaret();
				txtEsitoFlash.Refresh();
				MyComm.close();
				return false;
			}
			//Dunque adesso leggo un blocco di dati in maniera analizzarle
			RealPrg=25;
			rit=0;
			TrovaPhisicalAdr(ref Phy,NDevice);
			rit=MyComm.Protocollo.PassToLoop(ref InBuf,Phy,RealPrg,data[0]);
			if (rit <=0) 
			{
				txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,117,true)+NewLine;//Codice=117: Errore di lettura della flash...
				txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
				txtEsitoFlash.ScrollToCaret();
				txtEsitoFlash.Refresh();
				MyComm.close();
				return false;
			}
			// Bit 0x80 clear in the status read after entry means the device version is not
			// recognised. In that case the whole transfer is repeated through
			// FlashaPatchForEnglish, which uses the plain device codes without the addressable
			// offset.
			if ((InBuf[3] & 0x80)==0)
			{
				txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,116,true)+NewLine;//Codice=116: impossibile riconoscere la versione...
				txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
				txtEsitoFlash.ScrollToCaret();
				txtEsitoFlash.Refresh();
				MyComm.close();
				// The return value of the fallback becomes the result of this method. Note that
				// the connection has already been closed by this point.
				if (FlashaPatchForEnglish(DeviceType)==false) return false;
				else return true;
			}
			
			Application.DoEvents();
			//Dunque possiamo procedere con la prorgammazione del dispositivo...
			progressBar1.Minimum=0;
			progressBar1.Maximum=127;
			// The progress bar range 0–127 matches the page index a.
			for (byte a=0;a<128;a++)
			{
				progressBar1.Value=a;
				rit=0;
				TrovaPhisicalAdr(ref Phy,NDevice);
				rit=0;
				for (int k=0;k<128;k++)
				{
					// Pages are taken only from the upper half of the image: 128 pages of 128
					// bytes starting at offset 32768 cover offsets 32768 to 49151. Page 3, for
					// example, reads Buffer[33152..33279].
					data[k]=Buffer[32768+(128*a+k)];
				}
				rit=MyComm.Protocollo.PrgBloc(ref InBuf,Phy,31,data,a);
				if (rit <=0) 
				{
					//Codice=115: Errore di riscrittura blocco ...errore di scrittura della flash KO!
					txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,115,true)+NewLine;
					txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
					txtEsitoFlash.ScrollToCaret();
					txtEsitoFlash.Refresh();
					MyComm.close();
					return false;
					
				}
				YesFound=false;
				// The status is polled up to 10 times per page. A failed poll is logged but does
				// not stop the loop, so the same stale InBuf may be tested again.
				for (int t=0;t<10;t++)//10 tentativi
				{
					//Controllo la riuscita dell'operazione...
					RealPrg=25;
					TrovaPhisicalAdr(ref Phy,NDevice);
					// data[0] now holds the first byte of the page just loaded, not the device
					// code set by the switch, so the byte sent with this query changes from page
					// to page.
					rit=MyComm.Protocollo.PassToLoop(ref InBuf,Phy,RealPrg,data[0]);
					if (rit <=0) 
					{
						txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,114,true)+NewLine;//Codice=114: Errore di verifica scrittura ....
						txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
						txtEsitoFlash.ScrollToCaret();
						txtEsitoFlash.Refresh();
					}
					if ((InBuf[3] & 0x80)==0)
					{
					}
					// A page counts as saved when the status byte has bit 0x40 set and its low
					// nibble matches the low nibble of the page number. Page 18 (0x12) is matched
					// by any status 0x?2 with bit 0x40 set, so the check cannot tell pages 2, 18,
					// 34... apart.
					if (((InBuf[3] & 0x40)==0x40) && ((InBuf[3] & 0x0F)==(a & 0x0F)))
					{
						txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,113,true)+" "+Convert.ToString(a+1)+": OK"+NewLine;//Codice=113: Salvataggio pagina ...
						YesFound=true;
						txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
						txtEsitoFlash.ScrollToCaret();
						txtEsitoFlash.Refresh();
						break;
					}
				}
				if (YesFound==false)
				{
					txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,112,true)+NewLine;//Codice=112: Errore in riprogrammazione, per favore ripetere ...
					txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
					txtEsitoFlash.ScrollToCaret();
					txtEsitoFlash.Refresh();
					MyComm.close();
					return false;
				}

				if (a==127) 
				{
					// After page 127 the same call is repeated with page number 255 as a closing
					// frame. Its return value is not checked.
					rit=MyComm.Protocollo.PrgBloc(ref InBuf,Phy,31,data,255);
					txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,111,true);
					//Codice=111: Riprogrammazione dispositivo effettuata con successo! Si consiglia il ripristino dei valori di fabbrica!
					txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
					txtEsitoFlash.ScrollToCaret();
					txtEsitoFlash.Refresh();

					MyComm.close();
					if (StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,111,true)!="") 
					{
						MessageBox.Show(StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,111,true),Application.ProductName,MessageBoxButtons.OK,MessageBoxIcon.Information);
						return true;
					}
					else 
					{
						MessageBox.Show("Riprogrammazione dispositivo effettuata con successo!",Application.ProductName,MessageBoxButtons.OK,MessageBoxIcon.Information);
						return true;
					}

					
					
				}


			}
			return false;
		}

		private bool FlashaPatchForEnglish(byte DeviceType)
		{
			byte[] InBuf=new byte[256];
			byte[] Phy=new byte[4];
			byte RealPrg;
			byte PhyPrg=0;
			byte[] data=new byte[128];
			bool YesFound;
			string NewLine="\r\n";
			// The log is cleared, so the messages from the failed first attempt disappear.
			txtEsitoFlash.Text="";
			RealPrg=30;
			int rit=0;
			Comm MyComm=new Comm(general.ComParameter);
			Phy[0]=NDevice;
			// There is no case for type 10 here, so that type sends code 0 on this path.
			switch (DeviceType)
			{
				case 1 : //ENDP...e' un sensore di temp.
					data[0]=1;
					break;
				case 2 : //ENEC..e' un allarme ottico
					data[0]=2;
					break;
				case 3 : //ENMC..e' il comando manuale...
					data[0]=3;
					break;
				case 4 : //Modulo 1...
					data[0]=255;
					break;
				case 5 : //Modulo 2...
					data[0]=255;
					break;
				case 6 : //Modulo 3...
					data[0]=255;
					break;
				case 7: //Sirena 24vdc...
					data[0]=255;
					break;
				case 8 : //Modulo Ripetitore...
					data[0]=132;
					break;
				case 9 : //Modulo Output Relè
					data[0]=133;
					break;
			}
			rit=MyComm.Protocollo.PassToLoop(ref InBuf,Phy[0],RealPrg,data[0]);
			if (rit <=0) 
			{
				txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,118,true)+NewLine;//Codice=118: Errore di entrata in flash end..
				txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
				txtEsitoFlash.ScrollToCaret();
				txtEsitoFlash.Refresh();
				MyComm.close();
				return false;
			}
			//Dunque adesso leggo un blocco di dati in maniera analizzarle
			RealPrg=25;
			rit=0;
			TrovaPhisicalAdr(ref Phy,NDevice);
			rit=MyComm.Protocollo.PassToLoop(ref InBuf,Phy,RealPrg,data[0]);
			if (rit <=0) 
			{
				txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,117,true)+NewLine;//Codice=117: Errore di lettura della flash...
				txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
				txtEsitoFlash.ScrollToCaret();
				txtEsitoFlash.Refresh();
				MyComm.close();
				return false;
			}
			if ((InBuf[3] & 0x80)==0)
			{
				txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,116,true)+NewLine;//Codice=116: impossibile riconoscere la versione...
				txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
				txtEsitoFlash.ScrollToCaret();
				txtEsitoFlash.Refresh();
				MyComm.close();
				return false;
				
			}
			
			Application.DoEvents();
			//Dunque possiamo procedere con la prorgammazione del dispositivo...
			progressBar1.Minimum=0;
			progressBar1.Maximum=127;
			for (byte a=0;a<128;a++)
			{
				progressBar1.Value=a;
				rit=0;
				TrovaPhisicalAdr(ref Phy,NDevice);
				rit=0;
				for (int k=0;k<128;k++)
				{
					data[k]=Buffer[32768+(128*a+k)];
				}
				rit=MyComm.Protocollo.PrgBloc(ref InBuf,Phy,31,data,a);
				if (rit <=0) 
				{
					//Codice=115: Errore di riscrittura blocco ...errore di scrittura della flash KO!
					txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,115,true)+NewLine;
					txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
					txtEsitoFlash.ScrollToCaret();
					txtEsitoFlash.Refresh();
					MyComm.close();
					return false;
					
				}
				YesFound=false;
				for (int t=0;t<10;t++)//10 tentativi
				{
					//Controllo la riuscita dell'operazione...
					RealPrg=25;
					TrovaPhisicalAdr(ref Phy,NDevice);
					rit=MyComm.Protocollo.PassToLoop(ref InBuf,Phy,RealPrg,data[0]);
					if (rit <=0) 
					{
						txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,114,true)+NewLine;//Codice=114: Errore di verifica scrittura ....
						txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
						txtEsitoFlash.ScrollToCaret();
						txtEsitoFlash.Refresh();
					}
					if ((InBuf[3] & 0x80)==0)
					{
					}
					if (((InBuf[3] & 0x40)==0x40) && ((InBuf[3] & 0x0F)==(a & 0x0F)))
					{
						txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,113,true)+" "+Convert.ToString(a+1)+": OK"+NewLine;//Codice=113: Salvataggio pagina ...
						YesFound=true;
						txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
						txtEsitoFlash.ScrollToCaret();
						txtEsitoFlash.Refresh();
						break;
					}
				}
				if (YesFound==false)
				{
					txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,112,true)+NewLine;//Codice=112: Errore in riprogrammazione, per favore ripetere ...
					txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
					txtEsitoFlash.ScrollToCaret();
					txtEsitoFlash.Refresh();
					MyComm.close();
					return false;
				}
				
				if (a==127) 
				{
					rit=MyComm.Protocollo.PrgBloc(ref InBuf,Phy,31,data,255);
					txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,111,true);
					//Codice=111: Riprogrammazione dispositivo effettuata con successo! Si consiglia il ripristino dei valori di fabbrica!
					txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
					txtEsitoFlash.ScrollToCaret();
					txtEsitoFlash.Refresh();
					MyComm.close();
					if (StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,111,true)!="") 
					{
						MessageBox.Show(StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,111,true),Application.ProductName,MessageBoxButtons.OK,MessageBoxIcon.Information);
						return true;
					}
					else 
					{
						MessageBox.Show("Riprogrammazione dispositivo effettuata con successo!",Application.ProductName,MessageBoxButtons.OK,MessageBoxIcon.Information);
						return true;
					}
					
					
				}
				
				
			}
			return false;
		}

		private void FlashLoopDriver()
		{
			//Il caricamento del microkernel ha l'obiativo di flashare il loop driver con una nuova 
			//versione del firmware per quanto riguarda l'interno e un firmware aggiornato per 
			//quanto riguarda la flash
			//Procedura di riprogrammazione loop driver LE9940IN
			try
			{
				//Sequenza di Operazioni:
				//1_KernelCommand (per entrare in ram monitor)
				//2_InviaBuffer (Prepara la riscrittura del firmware)
				//3_Invia PreInvioFirmware (Prepara la riscrittura della flash)
				//4_Attendere 8 secondi
				//5_Invia Firmware (Flash)
				if (Kernel_Command()==true)
				{
					if (InviaBuffer()==true) 
					{
						if (PreInvioFirmware()==true)
						{
							// This is the 8-second wait from step 4 above, between preparing the
							// flash and sending the firmware. The UI thread is blocked for that
							// time.
							Thread.Sleep(8000);
							if (InviaFirmware()==true)
							{
								//avvenuta riprogrammazione flash e quindi dell'interno LE9940 
								txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,110,true)+Environment.NewLine;//Codice=110: riprogrammazione effettuata con successo ...
								txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
								txtEsitoFlash.ScrollToCaret();
								txtEsitoFlash.Refresh();
								MessageBox.Show(StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,110,true),Application.ProductName,MessageBoxButtons.OK,MessageBoxIcon.Information);
								this.Close();
							}
							// The Ok button is disabled after any attempt that gets past the
							// pre-send step, so a new file must be loaded before trying again.
							btOk.Enabled=false;
						}
					}
				}
			}
			catch (Exception Errore)
			{
				MessageBox.Show(Errore.Message,Application.ProductName,MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}

		private bool Kernel_Command()
		{
			// Command 1168 puts the loop driver in its RAM monitor, sent like SetDriving's command 1167.
			byte[] InBuf=new byte[256];
			int inlen=1;
			Comm MyComm=new Comm(general.ComParameter);
			int rit=MyComm.Protocollo.write(ref InBuf,ref inlen,1168,0,100,10);
			MyComm.close();
			if (rit <=0) 
			{
				txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,103,true)+Environment.NewLine;//Codice=103: Errore di comunicazione ...
				txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
				txtEsitoFlash.ScrollToCaret();
				txtEsitoFlash.Refresh();
				return false;
			}
			return true;
		}

		private bool InviaFirmware()
		{
			Comm MyComm=new Comm(general.ComParameter);
			int k=9216;
			int addr=k;
			byte[] buffer=new byte[132];

			//primo invio del Buffer...
			txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,109,true)+"..."+Environment.NewLine;//Codice=109: comunicazione con loop driver ...
			txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
			txtEsitoFlash.ScrollToCaret();
			txtEsitoFlash.Refresh();
			progressBar1.Minimum=0;
			// The bar follows addr, which ends at 65536, so the maximum is set to 66000.
			progressBar1.Maximum=66000;
			progressBar1.Value=0;
			// Each frame carries 128 image bytes behind a 4-byte header: a zero byte and the
			// 24-bit address k in big-endian order. For k = 16384 the header is 00 00 40 00.
			// The last frame is the one that ends at 0xFFFF, the end of Buffer's image.
			while (addr<=65535)
			{
				int CheckS=0;
				for (int t=addr;t<=addr+127;t++)
				{
					CheckS+=Buffer[t];
					buffer[t-addr+4]=Buffer[t];
				}
				buffer[0]=0;
				buffer[1]=Convert.ToByte(k/65536);
				buffer[2]=Convert.ToByte((k % 65536)/256);
				buffer[3]=Convert.ToByte(k % 256);
				CheckS+=buffer[0];
				CheckS+=buffer[1];
				CheckS+=buffer[2];
				CheckS+=buffer[3];
				CheckS=CheckS % 256;
				int rit=MyComm.Protocollo.sendBuffer(ref buffer,132);
				if (CheckS!=buffer[3]) 
				{
					txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,108,true)+"!"+Environment.NewLine;//Codice=108: errore checksum ...
					txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
					txtEsitoFlash.ScrollToCaret();
					txtEsitoFlash.Refresh();
					MyComm.close();
						return false;
				}
				addr+=128;
				k+=128;
				// The range from 11264 up to 16383 is never sent. Once k passes 11263 both the
				// address and the buffer offset jump to 16384, so only 9216–11263 and then 16384
				// upwards go out.
				if (k>=11263 && k<16384) 
				{
					k=16384;
					addr=16384;
				}
				progressBar1.Value=addr;
			}

			//Secondo + Ultimo invio del Buffer...
			txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,107,true)+"..."+Environment.NewLine;//Codice=107: End...salvataggio firmware nel loop driver ...
			txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
			txtEsitoFlash.ScrollToCaret();
			txtEsitoFlash.Refresh();
			int CheckSO=0;
			// After the last image frame an all-zero frame with address 0 is sent as the closing
			// record of the transfer.
			for (int t=addr;t<=addr+127;t++)
			{
				CheckSO=CheckSO;
				buffer[t-addr+4]=0;
			}
			buffer[0]=0;
			buffer[1]=0;
			buffer[2]=0;
			buffer[3]=0;
			CheckSO+=buffer[0];
			CheckSO+=buffer[1];
			CheckSO+=buffer[2];
			CheckSO+=buffer[3];
			int rit1=MyComm.Protocollo.sendBuffer(ref buffer,132);


			txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,106,true)+"..."+Environment.NewLine;//Codice=106: reset loop driver ...
			txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
			
			txtEsitoFlash.ScrollToCaret();
			txtEsitoFlash.Refresh();
			
			MyComm.close();
			return true;
		}

		private bool InviaBuffer()
		{
			Comm MyComm=new Comm(general.ComParameter);
			int k=0;
			int l=1024;
			byte[] buffer=new byte[66];
			//primo invio del Buffer...
			txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,105,true)+"..."+Environment.NewLine;//Codice=105: Preinvio firmware nel loop driver ...
			txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
			txtEsitoFlash.ScrollToCaret();
			txtEsitoFlash.Refresh();
			progressBar1.Minimum=0;
			progressBar1.Maximum=1600;
			progressBar1.Value=0;
			// The microkernel goes out in 64-byte frames from microk offset 1024 onward. k takes
			// the values 0, 64, ... 1472, giving 24 frames that cover microk[1024..2559].
			while (k<=1500)
			{
				int CheckS=0;
				for (int t=k;t<=k+63;t++)
				{
					CheckS+=microk[t+1024];
					buffer[t-k+2]=microk[t+1024];
				}
				// The 2-byte big-endian load address follows the offset in step. For example, l =
				// 1088 gives header bytes 0x04, 0x40.
				buffer[0]=Convert.ToByte(l/256);
				buffer[1]=Convert.ToByte(l % 256);
				CheckS+=buffer[0];
				CheckS+=buffer[1];
				CheckS=CheckS % 256;
				int rit=MyComm.Protocollo.sendDriver(ref buffer,66);
				if (CheckS!=buffer[0]) 
				{
					txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,104,true)+Environment.NewLine;//Codice=104: errore checksum ...
					txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
					txtEsitoFlash.ScrollToCaret();
					txtEsitoFlash.Refresh();
					MyComm.close();
						return false;

				}
				k+=64;
				l+=64;
				progressBar1.Value=k;
			}
			MyComm.close();
			return true;
		}

		private bool RestartLoopDriver()
		{
			Comm MyComm=new Comm(general.ComParameter);
			byte[] buffer=new byte[132];
			int CheckS=0;
			for (int t=2;t<=65;t++)
			{
				CheckS+=microk[t];
			}
			buffer[0]=0;
			buffer[1]=0;
			int rit=MyComm.Protocollo.sendDriver(ref buffer,66);
			if (CheckS!=buffer[0]) 
			{
				txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,103,true)+Environment.NewLine;//Codice=103: Errore di comunicazione barcode ...
				txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
				txtEsitoFlash.ScrollToCaret();
				txtEsitoFlash.Refresh();
				MyComm.close();
				return false;
			}
			MyComm.close();
			return true;

		}

		private bool PreInvioFirmware()
		{
			Comm MyComm=new Comm(general.ComParameter);
			byte[] buffer=new byte[66];
			int CheckS=0;
			for (int t=2;t<=65;t++)
			{
				CheckS+=microk[t];
			}
			buffer[0]=0;
			buffer[1]=0;
			// This frame has address 0 and a zeroed payload. It corresponds to step 3 of the
			// sequence in FlashLoopDriver.
			int rit=MyComm.Protocollo.sendDriver(ref buffer,66);
			if (CheckS!=buffer[0]) 
			{
				txtEsitoFlash.Text=txtEsitoFlash.Text+StringheFunct.CercaStringa(900,DatiGlobali.StringheGlobali,103,true)+Environment.NewLine;//Codice=103: Errore di comunicazione barcode ...
				txtEsitoFlash.Select(txtEsitoFlash.Text.Length,0);
				txtEsitoFlash.ScrollToCaret();
				txtEsitoFlash.Refresh();
				MyComm.close();
				return false;
			}
			MyComm.close();
			return true;

		}
	}
}
