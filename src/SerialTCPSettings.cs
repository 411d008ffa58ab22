/*
 * Groups the settings of one communication link: TCP address and login fields, a nested Locale
 * struct with serial-line values typed from System.IO.Ports, and several numeric and flag fields.
 * Being value types, both structs are copied on assignment, so edits to a copy don't reach the
 * original.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Xml.XPath;
using System.Data.Odbc;
using System.IO.Ports;
using Microsoft.Win32;

namespace FireGenius
{
    #region Struct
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
        public bool Convertitore;
        public short Livello;
        public struct Locale
        {
            public String NumPorta;
            public StopBits StopBit;
            public Handshake HandShake;
            public Parity Parity;
            public Int32 DataBits;
            public Int32 BaudRate;
        }
    }
    #endregion
}
