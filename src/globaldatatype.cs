using System;
using System.IO.Ports;
using FirebirdSql.Data.FirebirdClient;
using System.Collections;
using System.Windows.Forms;
namespace FireGenius
{
    public class globaldatatype
    {
        //Costante di definizione di tipo centrale TALMENEX
        public const byte TALMENEX_GSM = 0;
        public const byte TALMENEX_GSM_GP = 1;
        /// <summary>
        /// Sub-model values restart from 0 for each panel type, so TALMENEX_GSM_G and
        /// TALMENEX_SMALLLOOP_G are both 0; compare them only after the panel type is known.
        /// </summary>
        public const byte TALMENEX_GSM_G = 0;	  //solo per uso interno, non indice array TipiCentrale[].modello[]
        public const byte TALMENEX_SMARTLOOP = 1;
        public const byte TALMENEX_SMALLLOOP = 2;
        public const byte TALMENEX_SMALLLOOP_G = 0;   //solo per uso interno, non indice array TipiCentrale[].modello[]
        public const byte TALMENEX_SMALLLOOP_S = 1;   //solo per uso interno, non indice array TipiCentrale[].modello[]
        public const byte TALMENEX_SMARTLINE = 3;
        public const byte TALMENEX_SMARTLINE_2 = 0;   //solo per uso interno, non indice array TipiCentrale[].modello[]
        public const byte TALMENEX_SMARTLINE_4 = 1;   //solo per uso interno, non indice array TipiCentrale[].modello[]
        public const byte TALMENEX_SMARTLIVING = 4;
        public const byte TALMENEX_SMARTLIVING_515 = 0;   //solo per uso interno, non indice array TipiCentrale[].modello[]
        public const byte TALMENEX_SMARTLIVING_1050 = 1;   //solo per uso interno, non indice array TipiCentrale[].modello[]
        public const byte TALMENEX_SMARTLIVING_10100 = 2;   //solo per uso interno, non indice array TipiCentrale[].modello[]

        public PrintSettings PrinterSettings;

        public SerialTCPSettings[] CommSettings;

        /// <summary>
        /// This is an instance field, not a const; it sizes CommSettings only once, in the
        /// constructor, so changing it later does not resize the array.
        /// </summary>
        public byte MAX_NUM_TIPI_CENTRALE = 5;

        public Internet inetSettings;

        public String path_lang;

        public String path_data;

        public String path_layout;

        public String path_help;

        public String path_xml;

        public String path_rpt;
		
        public String path_msg;
        
        public String selected_voice_tts;

        public int selected_voice_sapi;

        public String LinguaCorrente;

        public DateTime RegTalmenex;

        public TipoCentrale[] TipiCentrale;

        public StringheGlobaliType StringheGlobali;

        public globaldatatype()
        {
            StringheGlobali = new StringheGlobaliType();
            PrinterSettings = new PrintSettings();
            CommSettings = new SerialTCPSettings[MAX_NUM_TIPI_CENTRALE];
            // Array elements of a struct type are variables, so this assigns into the stored
            // entry; each entry gets its own Locale and keeps all other fields at their defaults.
            for (byte i = 0; i < MAX_NUM_TIPI_CENTRALE; i++)
                CommSettings[i].SerialeLocale = new SerialTCPSettings.Locale();
            // The size is fixed at 5 here, separately from MAX_NUM_TIPI_CENTRALE. Entry 1 gets no
            // modello array and stays null.
            TipiCentrale = new TipoCentrale[5];
            TipiCentrale[0].modello = new string[2];
            TipiCentrale[2].modello = new string[2];
            TipiCentrale[3].modello = new string[2];
            // Three models for this type, matching the three SMARTLIVING sub-model values 0 to 2.
            TipiCentrale[4].modello = new string[3];
            inetSettings = new Internet();
        }
        /// <summary>
        /// Cliente is a struct, so it must be passed by ref; without ref the caller's record would
        /// stay unchanged.
        /// </summary>
        public void InizializzaCliente(ref DatiAnagrafici Cliente, short TipoCentrale, short Modello, String Firmware)
        {
            //init campi cliente del database
            Cliente.Seriale = -1;
            Cliente.Citta = "";
            Cliente.Codice = "000000";
            // Two separate reads of the clock, so creation and modification times can differ by a
            // few ticks.
            Cliente.Datacreazione = System.DateTime.Now;
            Cliente.Datamodifica = System.DateTime.Now;
            Cliente.Indirizzo = "";
            Cliente.Nome = "";
            Cliente.Nazione = "";
            Cliente.Note = "";
            Cliente.Seriale = 0;
            Cliente.Tel1 = "";
            Cliente.Tel2 = "";
            Cliente.Tel3 = "";
            Cliente.TipoCentrale = TipoCentrale;
            Cliente.Modello = Modello;
            // The model reported by the panel starts equal to the requested model.
            Cliente.ModelloDaCentrale = Modello;
            // -1 means the record is not yet placed in the client array or in a tab.
            Cliente.IndiceInStruttura = -1; //indice nell'array del cliente corrente
            Cliente.IndiceInTabControl = -1;   											
            Cliente.Firmware = Firmware;
            //fine inizializzazione
        }

        public class StringheGlobaliType
        {
            public System.Collections.ArrayList stringhelingua;
            public System.Collections.ArrayList stringhelinguaInd;
            public StringheGlobaliType()
            {
                stringhelingua = new System.Collections.ArrayList();
                stringhelinguaInd = new System.Collections.ArrayList();
            }
        }

        /// <summary>
        /// Struttura in uso dalla form di richiesta dati
        /// </summary>
        public struct DatiAnagrafici  //memorizzazione dei dati dati cliente della centrale (ora campo separato)
        {
            public Int64 Seriale;
            public String Codice;
            public String Nome;
            public String Indirizzo;
            public String Citta;
            public String Nazione;
            public String Tel1;
            public String Tel2;
            public String Tel3;
            public DateTime Datacreazione;
            public DateTime Datamodifica;
            public String Note;
            public String Firmware;
            public Int16 TipoCentrale;
            public Int16 Modello;
            public Int16 ModelloDaCentrale;
            public Int32 IndiceInStruttura;
            public Int32 IndiceInTabControl;
        }

        public struct Internet
        {
            public string url;
            public string XML_DEFAULT;
            public string suggestion_link;   // url suggestion box
            public string info_link;
            public string faq_link;
            public string menu_registrazione;
            public bool aggiorna;
            /// <summary>
            /// As a byte, the interval can be at most 255 days.
            /// </summary>
            public byte tempo; //frequenza aggiornamento in giorni
        }
		
        public struct PrintSettings
        {
            public string printimage;
            public string rigaint1;
            public string rigaint2;
            public string rigaint3;
            public string rigaint4;
        }
        
        /// <summary>
        /// This is a value type: reading an element out of CommSettings gives a copy, so change
        /// fields through the array index for the change to be kept.
        /// </summary>
        public struct SerialTCPSettings
        {
            public Int32 TipoComm;
            public byte SecureSI;
            public Int32 LenFrame;
            public Int32 MaxTent;
            public Int32 TimeOut;
            public String IPAddress;
            public String UserNameTCP;
            public String PasswordTCP;
            public Locale SerialeLocale;
            public struct Locale
            {
                public String NumPorta;
                public StopBits StopBit;
                public Handshake HandShake;
                public Parity Parity;
                public Int32 DataBits;
                public Int32 BaudRate;
            }
            public bool Convertitore;
            public Int16 Livello;
        }

        /// <summary>
        /// modello can be null for a type whose array was never created, so check it before reading
        /// its length.
        /// </summary>
        public struct TipoCentrale
        {
            public string nome;
            public string[] modello;
        }
    }
}
