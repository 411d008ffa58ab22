/*
 * Wraps access to a Jet/Access database through OleDb. The two constructors run one SQL statement
 * against FireGenius.mdb in the current working directory. The instance methods read, delete and
 * save "dirty" sessions: one header row in TBL_RILEVAZ_DIRTY with detail rows in
 * TBL_ROW_RILEVAZ_DIRTY, keyed by loop ID and session ID. Each operation builds its own
 * connection, opens it through ApriChiudiConnessione and closes it before returning. SaveDirty
 * takes the next session ID from MaxID and then writes the header and the details. The static
 * UpdateDatabase reads a version string from TBL_APPLICATION_SETTING and, based on it, runs schema
 * and seed-data steps and stamps the new version.
 */
using System;
using System.Windows.Forms;
using System.Data ;
using System.IO;
using System.Data.OleDb;



namespace FireGenius
{
    /// <summary>
    /// The class has no fields, so instances carry no state. The constructors do all their work
    /// while the object is being built. The instance methods take a ConnStr argument, which is
    /// passed to ApriChiudiConnessione as the Data Source file path, not as a full connection
    /// string.
    /// </summary>
    class DataBaseMsA
    {
        /// <summary>
        /// Runs strSql and fills myDs with a table named "Dataset" only when isQuery is true;
        /// errors are shown and leave myDs unchanged.
        /// </summary>
        public DataBaseMsA(string strSql, bool isQuery, ref DataSet myDs)
        {
            // The connection is declared outside the try so the catch block can close it. It
            // starts with no connection string; ApriChiudiConnessione fills that in through the
            // ref parameter.
            OleDbConnection myConn = new OleDbConnection();
            string pathFile="";

            try
            {
                // The path comes from the process working directory, not from the executable's
                // folder. If the working directory changes, a different or missing .mdb file is
                // used.
                pathFile = Path.Combine(System.Environment.CurrentDirectory, "FireGenius.mdb");

                // An empty user ID makes the helper log in as admin with a blank password. If it
                // returns false, the provider errors have already been shown and nothing else
                // runs.
                if (ApriChiudiConnessione(ref myConn, "", "", pathFile, true))
                {

                    if (isQuery)
                    {
                        OleDbDataAdapter da = new OleDbDataAdapter(strSql, myConn);
                        // If myDs already holds a table named "Dataset", Fill adds the rows to
                        // that table rather than replacing it.
                        da.Fill(myDs, "Dataset");
                        da.Dispose();
                    }
                    myConn.Close ();
                }
            }
            catch (Exception ee)
            {
                // Close is allowed on a connection that never opened, so this line is harmless
                // when the failure happened before or during opening.
                myConn.Close ();
                MessageBox.Show(ee.Message);
            }
        }


        /// <summary>
        /// Runs strSql as a non-query only when isQuery is true; with false the connection is
        /// only opened and closed. Errors are shown.
        /// </summary>
        public DataBaseMsA(string strSql, bool isQuery )
        {
            OleDbConnection myConn = new OleDbConnection();
            string pathFile="";

            try
            {
                pathFile = Path.Combine(System.Environment.CurrentDirectory, "FireGenius.mdb");

                if (ApriChiudiConnessione(ref myConn, "", "", pathFile, true))
                {

                    if (isQuery)
                    {

                        // The affected-row count that ExecuteNonQuery returns is discarded, so
                        // callers cannot tell whether the statement changed anything.
                        OleDbCommand myCmd = myConn.CreateCommand();
                        myCmd.CommandText = strSql;
                        myCmd.CommandType = CommandType.Text;
                        myCmd.ExecuteNonQuery();

                        myCmd.Dispose();
                    }
                    myConn.Close ();
                }
            }
            catch (Exception ee)
            {
                myConn.Close ();
                MessageBox.Show(ee.Message);
            }
        }


        /// <summary>
        /// Sets a Jet 4.0 connection string for the file DataName. With c_d true it opens the
        /// connection; with c_d false it closes it. It returns false only when Open throws an
        /// OleDbException. Other exceptions reach the caller, for example from assigning
        /// ConnectionString on a connection that is already open. Callers therefore pass a fresh,
        /// closed connection.
        /// </summary>
        public static bool ApriChiudiConnessione(ref OleDbConnection miaConn, string userId, string pwd, string DataName, bool c_d)
        {
            int i;

            // A null userId is not equal to "", so it takes the else branch and produces an empty
            // "User Id=" entry.
            if (userId == "")
                miaConn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source="+ DataName + ";User Id=admin;Password=;";
            else
                miaConn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + DataName + ";User Id=" + userId +
                    ";Password=" + pwd + ";";

            if (c_d)
            {
                try
                {
                    miaConn.Open();
                }
                catch (OleDbException ex)
                {
                    // Shows one message box for each provider error in the exception, so a single
                    // failure can bring up several dialogs.
                    for (i = 0; i < ex.Errors.Count; i++)
                        MessageBox.Show( ex.Errors[i].Message);
                    return false;
                }
                return  true;
            }
            miaConn.Close();
               
            return  true;

        }

        #region "dirty_rilevaz"


        /// <summary>
        /// Loads the detail rows of one session (ID_RILEVAZ) on one loop (seriale2) into righe. If
        /// the open fails, the method returns without touching righe. If the query fails, the error
        /// is shown and righe keeps its previous value.
        /// </summary>
        public void ApriRilevazioniDirtyRighe(long seriale2, string ConnStr, ref DataTable righe, int ID_RILEVAZ)
        {


            OleDbConnection myConn = new OleDbConnection();

            if (!ApriChiudiConnessione(ref myConn, "", "", ConnStr, true))
                return;


            DataSet ds = new DataSet();
            try
            {
                
                // The column names are not qualified by table. Judging by the columns SaveDirty
                // writes, each name exists in only one of the two joined tables, so Jet can
                // resolve them. DESCRIZIONE and the notes come from the header; the rest come from
                // the detail table.
                string miaSTringa = "SELECT NUMDEVLOOP, FISICO, DESCRPUNTO, DESCRZONA, DIRTY, CALARM, TENSION, SMOKE, TEMP, DESCRIZIONE,";
                miaSTringa += " NOTA1,  NOTA2 FROM TBL_RILEVAZ_DIRTY LEFT JOIN TBL_ROW_RILEVAZ_DIRTY" +
                    " ON TBL_RILEVAZ_DIRTY.ID_RILEVAZ=TBL_ROW_RILEVAZ_DIRTY.ID_RILEVAZ " +
                    " WHERE TBL_RILEVAZ_DIRTY.ID_LOOP =" + seriale2;
                // The join matches on ID_RILEVAZ alone. MaxID numbers sessions separately for each
                // loop, so the same session ID appears on several loops; filtering both tables on
                // ID_LOOP keeps other loops' details out. Because of that right-side filter, a
                // header with no detail rows returns nothing. Example: seriale2 5 and ID_RILEVAZ 3
                // give the loop-5 details of session 3, each row carrying that session's
                // description and notes.
                miaSTringa = miaSTringa + " AND TBL_RILEVAZ_DIRTY.ID_RILEVAZ=" + ID_RILEVAZ +
                    " AND TBL_ROW_RILEVAZ_DIRTY.ID_LOOP=" + seriale2;

                OleDbDataAdapter objAdp = new OleDbDataAdapter(miaSTringa, myConn);
                objAdp.Fill(ds, "SP_DIRTY");
                // righe receives the table that belongs to the local DataSet, not a copy.
                righe = ds.Tables["SP_DIRTY"];

                myConn.Close();



            }
            catch (Exception e)
            {

                MessageBox.Show(e.Message);
                myConn.Close();

            }





        }

        /// <summary>
        /// Removes the header row and then the detail rows of one session on one loop. The two
        /// deletes run on one command without a transaction. An error on the second delete
        /// therefore leaves the header gone and its details in place.
        /// </summary>
        public void DeleteRilevazioniDirty(long seriale2, string ConnStr, int ID_rilev)
        {


            OleDbConnection myConn = new OleDbConnection();

            if (!ApriChiudiConnessione(ref myConn, "", "", ConnStr, true))
                return;


           
            try
            {

                OleDbCommand myCmd = myConn.CreateCommand();
                myCmd.CommandText = "DELETE FROM TBL_RILEVAZ_DIRTY WHERE ID_LOOP = " + seriale2 +
                    " AND ID_RILEVAZ=" + ID_rilev;
                myCmd.CommandType = CommandType.Text;
                myCmd.ExecuteNonQuery();

                // The same command object is reused; only its text changes between the two
                // deletes.
                myCmd.CommandText = "DELETE FROM TBL_ROW_RILEVAZ_DIRTY WHERE ID_LOOP = " + seriale2 +
                    " AND ID_RILEVAZ=" + ID_rilev;
                myCmd.CommandType = CommandType.Text;
                myCmd.ExecuteNonQuery();

               

                myCmd.Dispose();
                myConn.Close();

               

            }
            catch (Exception e)
            {

                MessageBox.Show(e.Message);
                myConn.Close();
            }


        }


        /// <summary>
        /// Lists the sessions of a loop, giving each session's ID and DATA. The LEFT JOIN yields
        /// one row per matching detail row, and DISTINCT folds these back to one row per session.
        /// Headers with no details still appear, because this WHERE clause filters only the header
        /// table.
        /// </summary>
        public  void ApriRilevazioniDirty(long seriale2, string ConnStr, ref DataTable righe)
        {


            OleDbConnection myConn = new OleDbConnection();

            if (!ApriChiudiConnessione(ref myConn, "", "", ConnStr, true))
                return;


            DataSet ds = new DataSet();
            try
            {
                string miaSTringa = "SELECT DISTINCT TBL_RILEVAZ_DIRTY.ID_RILEVAZ, DATA FROM TBL_RILEVAZ_DIRTY LEFT JOIN " +
                    " TBL_ROW_RILEVAZ_DIRTY ON TBL_RILEVAZ_DIRTY.ID_RILEVAZ= TBL_ROW_RILEVAZ_DIRTY.ID_RILEVAZ " +
                    " WHERE TBL_RILEVAZ_DIRTY.ID_LOOP = " + seriale2;

                OleDbDataAdapter objAdp = new OleDbDataAdapter(miaSTringa, myConn);
                objAdp.Fill(ds, "SP_DIRTY");
                righe = ds.Tables["SP_DIRTY"];

                myConn.Close();

            }
            catch (Exception e)
            {

                MessageBox.Show(e.Message);
                myConn.Close();

            }
           




        }


        /// <summary>
        /// Returns MAX(Campo)+1 over the rows of Tabella for the loop, or 1 when the loop has none.
        /// It returns -1 when the connection cannot open or anything throws, and in that case shows
        /// no message. Tabella and Campo are pasted straight into the SQL, and the table must have
        /// an ID_LOOP column. Example: existing IDs 1, 2 and 4 give 5.
        /// </summary>
        public int MaxID(long seriale2, string ConnStr, string Tabella, string Campo)
        {


            OleDbConnection myConn = new OleDbConnection();

            if (!ApriChiudiConnessione(ref myConn, "", "", ConnStr, true))
                return -1;


            DataSet ds = new DataSet();
            try
            {
                string miaSTringa = "SELECT MAX(" + Campo + ") FROM " + Tabella + " WHERE ID_LOOP = " + seriale2;


                OleDbDataAdapter objAdp = new OleDbDataAdapter(miaSTringa, myConn);
                objAdp.Fill(ds, "SP_MAX");

                int iMAX = 0;

                // An aggregate without GROUP BY returns one row even on an empty table; with no
                // matching rows MAX is DBNull, which Convert.ToInt32 can't take, so the next ID
                // is 1.
                if (ds.Tables["SP_MAX"].Rows.Count == 0 || ds.Tables["SP_MAX"].Rows[0][0] == DBNull.Value)
                {
                    myConn.Close();

                    return 1;
                }

                // MAX is read from the first column of the single result row and converted to int
                // before one is added.
                iMAX = Convert.ToInt32(ds.Tables["SP_MAX"].Rows[0][0]) + 1;

                myConn.Close();

                return iMAX;







            }
            catch (Exception e)
            {
                myConn.Close();

                return -1;
            }






        }


        /// <summary>
        /// Saves one session and returns its new ID, or -1 on any failure. testata needs at least
        /// three entries: description, note 1 and note 2. righe is read by position for columns 0
        /// to 4 and by name for "Allarmi", "Tensione", "Smoke" and "Temp", so the caller's table
        /// must have those columns.
        /// </summary>
        public int SaveDirty(long seriale2, string ConnStr , string[] testata, DataTable righe)
        {


            OleDbConnection myConn = new OleDbConnection();

            if (!ApriChiudiConnessione(ref myConn, "", "", ConnStr, true))
                return -1;

            DataSet ds = new DataSet();

            OleDbTransaction t1 = null;

            try
            {
                
                // MaxID opens a second, separate connection while myConn is already open, and this
                // happens before the transaction starts. Its -1 error result is replaced by 1.
                int File = MaxID(seriale2, ConnStr, "TBL_RILEVAZ_DIRTY", "ID_RILEVAZ");

                if (File < 0)
                    File  = 1;


                // While this transaction is pending, OleDb requires every command on myConn to
                // carry it. That is why the select command and each insert command are created
                // with t1.
                t1 = myConn.BeginTransaction();

                string miaSTringa = "SELECT * FROM TBL_RILEVAZ_DIRTY WHERE ID_LOOP = " + seriale2;
                
                // This SELECT supplies the schema for the new row and lets the command builder
                // generate the INSERT. The existing header rows it loads are only read.
                OleDbCommand sel = new OleDbCommand(miaSTringa, myConn, t1);
              
                OleDbDataAdapter objAdp = new  OleDbDataAdapter(sel);
                OleDbCommandBuilder buil = new OleDbCommandBuilder(objAdp);
                objAdp.Fill(ds, "SP_DIRTY");

                DataRow riga =  ds.Tables["SP_DIRTY"].NewRow();
               
                
              
                riga["ID_RILEVAZ"] = File;
                riga["ID_LOOP"] = seriale2;

                // .Date drops the time part, so DATA stores only today's date at midnight.
                riga["DATA"] = System.DateTime.Now.Date ;

                // If testata has fewer than three entries, this throws. The catch then returns -1
                // before anything is committed.
                riga["DESCRIZIONE"] = testata[0];
                riga["NOTA1"] = testata[1];
                riga["NOTA2"] = testata[2];

                ds.Tables["SP_DIRTY"].Rows.Add(riga);
                // Update sends only the newly added row, as an INSERT; the rows loaded by Fill are
                // unchanged and produce no commands.
                objAdp.Update(ds, "SP_DIRTY");

              
                // The transaction covers the header row and the detail rows below; a failure
                // partway through closes the connection, which rolls them all back.

                for (int i = 0; i < righe.Rows.Count; i++)
                {

                    // The detail row is built partly from literals in the text and partly from ?
                    // parameters. OleDb binds ? placeholders by position and ignores the "@"
                    // names. The three AddWithValue calls must therefore stay in the same order as
                    // the three placeholders: FISICO, DESCRPUNTO, DESCRZONA.
                    OleDbCommand myCmd = new OleDbCommand("", myConn, t1);
                    miaSTringa = "INSERT INTO  TBL_ROW_RILEVAZ_DIRTY" +
                        " (ID_RILEVAZ, NUMDEVLOOP, ID_LOOP, FISICO, DESCRPUNTO, DESCRZONA, DIRTY, CALARM, TENSION, SMOKE, TEMP)" +
                        " VALUES(" + File;

                    // Column 0 must convert to a byte. A value above 255 or a non-numeric value
                    // throws and aborts the whole save with -1.
                    miaSTringa = miaSTringa + ", " + Convert.ToByte(righe.Rows[i][0]);
                    miaSTringa = miaSTringa + ", " + seriale2;
                    miaSTringa = miaSTringa + ",  ?, ?, ?, ";
                    myCmd.Parameters.AddWithValue("@FISICO", Convert.ToString(righe.Rows[i][1]));
                    // Point descriptions longer than 20 characters are cut to their first 20; a
                    // 25-character text keeps 20.
                    if (righe.Rows[i][2].ToString().Length > 20)
                        myCmd.Parameters.AddWithValue("@DESCRPUNTO", righe.Rows[i][2].ToString().Substring(0, 20));
                    else
                        myCmd.Parameters.AddWithValue("@DESCRPUNTO", righe.Rows[i][2].ToString());
              

                    myCmd.Parameters.AddWithValue("@DESCRZONA", Convert.ToString(righe.Rows[i][3]));

                    // Column 4 goes into DIRTY only if it parses as a whole number from 0 to 255.
                    // Anything else, such as "300" or an empty cell, is written as 0.
                    byte bb = 0;
                    if (byte.TryParse(Convert.ToString(righe.Rows[i][4]), out bb))
                        miaSTringa = miaSTringa + bb + ",";
                    else
                        miaSTringa = miaSTringa + "0,";

                    int ii = 0;
                    // "Allarmi" goes into CALARM as an int, with 0 when it does not parse.
                    if (int.TryParse(Convert.ToString(righe.Rows[i]["Allarmi"]), out ii))
                       miaSTringa = miaSTringa  + ii + ",";
                    else
                       miaSTringa = miaSTringa + "0,";


                    double ff = 0;
                    // double.TryParse and ToString both follow the current culture. Replacing the
                    // comma gives the dot decimal point that SQL literals need. Example: under a
                    // comma-decimal culture "12,5" parses to 12.5, prints as "12,5" and is written
                    // as 12.5. Unparsable values become 0.
                    if (double.TryParse(Convert.ToString(righe.Rows[i]["Tensione"]), out ff))
                    {

                        String ss = ff.ToString().Replace(",", ".");

                        miaSTringa = miaSTringa + ss + ",";
                    }
                    else
                        miaSTringa = miaSTringa + "0,";

 
                    bb = 0;
                    // "Smoke" and "Temp" follow the same byte rule as column 4. Temp's branch also
                    // closes the VALUES list with ")". A finished statement looks like VALUES(3,
                    // 7, 5,  ?, ?, ?, 12,0,12.5,40,25).
                    if (byte.TryParse(Convert.ToString(righe.Rows[i]["Smoke"]), out bb))
                        miaSTringa = miaSTringa + bb + ",";
                    else
                        miaSTringa = miaSTringa + "0,";

                   

                    bb = 0;
                    if (byte.TryParse(Convert.ToString(righe.Rows[i]["Temp"]), out bb))
                        miaSTringa = miaSTringa + bb + ")";
                    else
                        miaSTringa = miaSTringa + "0)";


                    myCmd.CommandText = miaSTringa;
                    myCmd.CommandType = CommandType.Text;
                    myCmd.ExecuteNonQuery();




                }

                
                // The commit makes the header and all detail rows permanent together. Closing the
                // connection afterwards does not undo them.
                t1.Commit();

                myConn.Close();

                return File;

            }
            catch (Exception e)
            {
            
                // Errors here are not shown; the caller sees only -1.
                myConn.Close();

                return -1;
            }

        }



        #endregion



        #region "DatabaseVersions"
        /// <summary>
        /// Creates TBL_APPLICATION_SETTING, keyed on ID_AS, and seeds row 1 with an empty
        /// VersioneDB and zeroed fields. Errors are swallowed and give false, for example when the
        /// table already exists. If the CREATE succeeds but the INSERT fails, the table stays
        /// without row 1.
        /// </summary>
        private static bool Crea_Tab_TBL_AP(OleDbConnection myConn)
        {
            OleDbCommand myCmd = null;

            bool Res = false;

            try
            {
                // Tabella appoggio variabili MDB
                // Creo la tabella di appoggio con la relazione di chiave primaria
                // Associo i parametri standard

                string strSQL = "";

                strSQL = "CREATE TABLE TBL_APPLICATION_SETTING " +
                        "(ID_AS Int, VersioneDB     Char(50), Field1    Int," +
                        "Field2    Int, Field3 Int, Field4 Int, Field5 Int, SField1 Char(255), SField2 Char(255) ," +
                        "SField3 Char(255), SField4 Char(255), SField5 Char(255), " +
                        "CONSTRAINT pk_TBL_APPLICATION_SETTINGID PRIMARY KEY (ID_AS))";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();



                strSQL = "";

                strSQL = "INSERT INTO TBL_APPLICATION_SETTING (ID_AS, VersioneDB,Field1," +
                        "Field2, Field3, Field4, Field5, SField1, SField2, SField3, SField4, SField5 ) " +
                        "VALUES (1,'',0,0,0,0,0,'','','','','')";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();



                myCmd = null;
                Res = true;


            }
            catch
            {

            }
            return Res;


        }

        /// <summary>
        /// Returns the trimmed VersioneDB from row 1. It returns "0" when the table is missing,
        /// when row 1 is missing (Rows[0] throws) or when the read fails. UpdateDatabase treats "0"
        /// as a database that needs the settings table created.
        /// </summary>
        private static string DatabaseVersion(OleDbConnection myConn)
        {
            OleDbDataAdapter da = null;
            DataSet myDs = new DataSet();
            string myVersion = "0";

            try
            {
                try
                {
                    // Recupero lla versione del DataBase corrente
                    da = new OleDbDataAdapter("SELECT * FROM TBL_APPLICATION_SETTING WHERE ID_AS=1", myConn);
                    da.Fill(myDs, "ApplicationSetting");
                    DataRow rw = myDs.Tables["ApplicationSetting"].Rows[0];
                    // Trim strips surrounding spaces so the value compares equal to plain version
                    // strings such as "2.01".
                    myVersion = rw["VersioneDB"].ToString().Trim();


                }
                catch (Exception fee)
                {
                    myVersion = "0";
                }
            }
            catch (Exception fee)
            {
                myVersion = "0";
            }


            da.Dispose();

            return myVersion;
        }
        /// <summary>
        /// Writes sCurrVer into VersioneDB of row 1 through a parameter; null is stored as an empty
        /// string. It returns true even when no row 1 exists, because an UPDATE that matches
        /// nothing does not throw.
        /// </summary>
        private static bool Aggiorna_Versione_DB(OleDbConnection myConn, string sCurrVer)
        {
            OleDbCommand myCmd = null;

            bool Res = false;

            try
            {
                myCmd = new OleDbCommand("UPDATE TBL_APPLICATION_SETTING SET VersioneDB = ? WHERE ID_AS=1", myConn);
                myCmd.Parameters.AddWithValue("@VersioneDB", sCurrVer ?? "");
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;


            }
            catch
            {

            }
            return Res;


        }

        /// <summary>
        /// Adds one TBL_JOIN_COMMAND_TYPE row and three TBL_TYPE_DEVICE rows for type 12, labelled
        /// ITA, ENG and ESP. The statements run one by one without a transaction, and the first
        /// error stops the rest. Res becomes true after the first insert, so true means at least
        /// that insert succeeded, not all of them.
        /// </summary>
        private static bool InsertPSU_Unit(OleDbConnection myConn)
        {
            OleDbCommand myCmd = null;

            bool Res = false;

            try
            {

                string strSQL = "";

                // PSU
                strSQL = "";
                strSQL = strSQL + "INSERT INTO TBL_JOIN_COMMAND_TYPE (ID_COMMAND, ID_TYPE, SCALA, VAL_MIN, VAL_MAX)";
                strSQL = strSQL + " VALUES (27, 12,'mA', 0, 2550)";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;



                strSQL = "";
                strSQL = strSQL + "INSERT INTO TBL_TYPE_DEVICE (ID_TYPE, NOMETYPE,DESCRANALOGVAL,LINGUA,COSTUMERCODE,";
                strSQL = strSQL + " CTBL_T1, CTBL_T2, CTBL_T3, CTBL_T4) VALUES (12,'PSU Unit','Livello','ITA',0,'','','','')";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;


                strSQL = "";
                strSQL = strSQL + "INSERT INTO TBL_TYPE_DEVICE (ID_TYPE, NOMETYPE,DESCRANALOGVAL,LINGUA,COSTUMERCODE,";
                strSQL = strSQL + " CTBL_T1, CTBL_T2, CTBL_T3, CTBL_T4) VALUES (12,'PSU Unit','Level','ENG',0,'','','','')";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;


                strSQL = "";
                strSQL = strSQL + "INSERT INTO TBL_TYPE_DEVICE (ID_TYPE, NOMETYPE,DESCRANALOGVAL,LINGUA,COSTUMERCODE,";
                strSQL = strSQL + " CTBL_T1, CTBL_T2, CTBL_T3, CTBL_T4) VALUES (12,'PSU Unit','Nivel','ESP',0,'','','','')";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;



            }
            catch
            {

            }
            return Res;


        }

        /// <summary>
        /// Same pattern as InsertPSU_Unit, for type 13: one command-type row and three labelled
        /// device rows. It has the same rule that true follows from the first insert alone.
        /// </summary>
        private static bool Insert_LAMPADA(OleDbConnection myConn)
        {
            OleDbCommand myCmd = null;

            bool Res = false;

            try
            {

                string strSQL = "";

                // LAMPADA EMERGENZA
                strSQL = "";
                strSQL = strSQL + "INSERT INTO TBL_JOIN_COMMAND_TYPE (ID_COMMAND, ID_TYPE, SCALA, VAL_MIN, VAL_MAX)";
                strSQL = strSQL + " VALUES (27, 13,'mA', 0, 255)";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;

                strSQL = "";
                strSQL = strSQL + "INSERT INTO TBL_TYPE_DEVICE (ID_TYPE, NOMETYPE,DESCRANALOGVAL,LINGUA,COSTUMERCODE,";
                strSQL = strSQL + " CTBL_T1, CTBL_T2, CTBL_T3, CTBL_T4) VALUES (13,'LAMPADA EMERGENZA','Livello','ITA',0,'','','','')";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;


                strSQL = "";
                strSQL = strSQL + "INSERT INTO TBL_TYPE_DEVICE (ID_TYPE, NOMETYPE,DESCRANALOGVAL,LINGUA,COSTUMERCODE,";
                strSQL = strSQL + " CTBL_T1, CTBL_T2, CTBL_T3, CTBL_T4) VALUES (13,'EMERGENCY LAMP','Level','ENG',0,'','','','')";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;


                strSQL = "";
                strSQL = strSQL + "INSERT INTO TBL_TYPE_DEVICE (ID_TYPE, NOMETYPE,DESCRANALOGVAL,LINGUA,COSTUMERCODE,";
                strSQL = strSQL + " CTBL_T1, CTBL_T2, CTBL_T3, CTBL_T4) VALUES (13,'LAMPARA DE EMERGENCIA','Nivel','ESP',0,'','','','')";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;



            }
            catch
            {

            }
            return Res;


        }


        /// <summary>
        /// Adds ENG label rows for types 11 and 21. A duplicate or any other error stops the
        /// remaining insert, and the method returns whatever Res held at that point.
        /// </summary>
        private static bool InsertLabelEng(OleDbConnection myConn)
        {
            OleDbCommand myCmd = null;


            bool Res = false;

            try
            {

                string strSQL = "";


                strSQL = "";




                strSQL = strSQL + "INSERT INTO TBL_TYPE_DEVICE (ID_TYPE, NOMETYPE,DESCRANALOGVAL,LINGUA,COSTUMERCODE,";
                strSQL = strSQL + " CTBL_T1, CTBL_T2, CTBL_T3, CTBL_T4) VALUES (11,'GAS DETECTOR','Level','ENG',0,'','','','')";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;



                strSQL = "";
                strSQL = strSQL + "INSERT INTO TBL_TYPE_DEVICE (ID_TYPE, NOMETYPE,DESCRANALOGVAL,LINGUA,COSTUMERCODE,";
                strSQL = strSQL + " CTBL_T1, CTBL_T2, CTBL_T3, CTBL_T4) VALUES (21,'CONVENTIONAL OPTICAL SMOKE DETECTOR','','ENG',0,'','','','')";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;




            }
            catch
            {

            }
            return Res;


        }



        /// <summary>
        /// Adds 14 ESP label rows, for types 1 to 11 and 21 to 23, in that order. The first failing
        /// insert ends the run. Rows written before it stay, and Res is true if any insert
        /// succeeded.
        /// </summary>
        private static bool InsertLabelEsp(OleDbConnection myConn)
        {

            OleDbCommand myCmd = null;

            bool Res = false;

            try
            {

                string strSQL = "";

               
                // SPAGNOLO
                strSQL = "";
                strSQL += "INSERT INTO TBL_TYPE_DEVICE (ID_TYPE, NOMETYPE,DESCRANALOGVAL,LINGUA,COSTUMERCODE,";
                strSQL += " CTBL_T1, CTBL_T2, CTBL_T3, CTBL_T4) VALUES (1,'Detector optico de humo','Level de humo','ESP',0,'','','','')";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;


                //DETECTOR CALOR
                strSQL = "";
                strSQL += "INSERT INTO TBL_TYPE_DEVICE (ID_TYPE, NOMETYPE,DESCRANALOGVAL,LINGUA,COSTUMERCODE,";
                strSQL += " CTBL_T1, CTBL_T2, CTBL_T3, CTBL_T4) VALUES (2,'Detector de calor','Calor','ESP',0,'','','','')";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;



                //DETECTOR HUMO/CALOR
                strSQL = "";
                strSQL = strSQL + "INSERT INTO TBL_TYPE_DEVICE (ID_TYPE, NOMETYPE,DESCRANALOGVAL,LINGUA,COSTUMERCODE,";
                strSQL = strSQL + " CTBL_T1, CTBL_T2, CTBL_T3, CTBL_T4) VALUES (3,'Detector de humo/calor','Level de humo','ESP',0,'','','','')";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;



                // PULSADOR
                strSQL = "";
                strSQL = strSQL + "INSERT INTO TBL_TYPE_DEVICE (ID_TYPE, NOMETYPE,DESCRANALOGVAL,LINGUA,COSTUMERCODE,";
                strSQL = strSQL + " CTBL_T1, CTBL_T2, CTBL_T3, CTBL_T4) VALUES (4,'Pulsador','','ESP',0,'','','','')";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;




                // MINI MODULO ENTRADA
                strSQL = "";
                strSQL = strSQL + "INSERT INTO TBL_TYPE_DEVICE (ID_TYPE, NOMETYPE,DESCRANALOGVAL,LINGUA,COSTUMERCODE,";
                strSQL = strSQL + " CTBL_T1, CTBL_T2, CTBL_T3, CTBL_T4) VALUES (5,'Modulo de Entrada','Resistencia de entrada medido','ESP',0,'','','','')";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;


                // MINI MODULO SALIDA
                strSQL = "";
                strSQL = strSQL + "INSERT INTO TBL_TYPE_DEVICE (ID_TYPE, NOMETYPE,DESCRANALOGVAL,LINGUA,COSTUMERCODE,";
                strSQL = strSQL + " CTBL_T1, CTBL_T2, CTBL_T3, CTBL_T4) VALUES (6,'Modulo de Salida','Resistencia de salida medido','ESP',0,'','','','')";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;


                // SIRENA
                strSQL = "";
                strSQL = strSQL + "INSERT INTO TBL_TYPE_DEVICE (ID_TYPE, NOMETYPE,DESCRANALOGVAL,LINGUA,COSTUMERCODE,";
                strSQL = strSQL + " CTBL_T1, CTBL_T2, CTBL_T3, CTBL_T4) VALUES (7,'Sirena','','ESP',0,'','','','')";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;


                //MODULO ENTRADA/SALIDA
                strSQL = "";
                strSQL = strSQL + "INSERT INTO TBL_TYPE_DEVICE (ID_TYPE, NOMETYPE,DESCRANALOGVAL,LINGUA,COSTUMERCODE,";
                strSQL = strSQL + " CTBL_T1, CTBL_T2, CTBL_T3, CTBL_T4) VALUES (8,'Modulo Entrada/Salida','Resistencia de entrada medido','ESP',0,'','','','')";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;


                //MINI MODULO
                strSQL = "";
                strSQL = strSQL + "INSERT INTO TBL_TYPE_DEVICE (ID_TYPE, NOMETYPE,DESCRANALOGVAL,LINGUA,COSTUMERCODE,";
                strSQL = strSQL + " CTBL_T1, CTBL_T2, CTBL_T3, CTBL_T4) VALUES (9,'Mini Modulo','Resistencia de entrada medido','ESP',0,'','','','')";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;


                //MODULO CONVENZIONALE
                strSQL = "";
                strSQL = strSQL + "INSERT INTO TBL_TYPE_DEVICE (ID_TYPE, NOMETYPE,DESCRANALOGVAL,LINGUA,COSTUMERCODE,";
                strSQL = strSQL + " CTBL_T1, CTBL_T2, CTBL_T3, CTBL_T4) VALUES (10,'Modulo de Zone Convencional','Resistencia de entrada medido','ESP',0,'','','','')";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;



                //rivelatore di GAS
                strSQL = "";
                strSQL = strSQL + "INSERT INTO TBL_TYPE_DEVICE (ID_TYPE, NOMETYPE,DESCRANALOGVAL,LINGUA,COSTUMERCODE,";
                strSQL = strSQL + " CTBL_T1, CTBL_T2, CTBL_T3, CTBL_T4) VALUES (11,'Detector de Gas','Level','ESP',0,'','','','')";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;


                strSQL = "";
                strSQL = strSQL + "INSERT INTO TBL_TYPE_DEVICE (ID_TYPE, NOMETYPE,DESCRANALOGVAL,LINGUA,COSTUMERCODE,";
                strSQL = strSQL + " CTBL_T1, CTBL_T2, CTBL_T3, CTBL_T4) VALUES (21,'Detector optico de humo Convenzional','','ESP',0,'','','','')";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;



                strSQL = "";
                strSQL = strSQL + "INSERT INTO TBL_TYPE_DEVICE (ID_TYPE, NOMETYPE,DESCRANALOGVAL,LINGUA,COSTUMERCODE,";
                strSQL = strSQL + " CTBL_T1, CTBL_T2, CTBL_T3, CTBL_T4) VALUES (22,'Detector de calor Convenzional','','ESP',0,'','','','')";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;

                strSQL = "";
                strSQL = strSQL + "INSERT INTO TBL_TYPE_DEVICE (ID_TYPE, NOMETYPE,DESCRANALOGVAL,LINGUA,COSTUMERCODE,";
                strSQL = strSQL + " CTBL_T1, CTBL_T2, CTBL_T3, CTBL_T4) VALUES (23,'Detector de humo/calor Convenzional','','ESP',0,'','','','')";

                myCmd = new OleDbCommand(strSQL, myConn);
                myCmd.ExecuteNonQuery();

                myCmd = null;
                Res = true;





            }
            catch
            {

            }
            return Res;


        }


        #endregion
        /// <summary>
        /// Brings the database to currentver when the stored version differs. The cases are
        /// cumulative: older versions run every later step as well. Example: stored "2.00" with a
        /// newer currentver stamps the version, then adds the PSU and lamp rows. A stored version
        /// not in the switch does nothing, not even the version stamp. The helpers' return values
        /// are ignored.
        /// </summary>
        public static void UpdateDatabase(string currentver)
        {

            OleDbConnection myConn = new OleDbConnection();
            string strVerDB = "0";

            string pathFile = "";
            
            pathFile = Path.Combine(System.Environment.CurrentDirectory, "FireGenius.mdb");
            

            // If the open fails, the provider errors are shown and the method returns without
            // updating anything.
            if (ApriChiudiConnessione(ref myConn, "", "", pathFile, true))         // apre la connessione myConn
                {
                    strVerDB = DatabaseVersion(myConn);

                    // Aggiorno il Databse se la versione corrente è differente da quella dell'App
                    if (strVerDB.Trim() != currentver)
                    {
                        switch (strVerDB.Trim())
                        {
                            case "0":
                                Crea_Tab_TBL_AP(myConn);
                                Aggiorna_Versione_DB(myConn, currentver);
                                InsertLabelEsp(myConn);
                                InsertLabelEng(myConn);
                                InsertPSU_Unit(myConn);
                                Insert_LAMPADA(myConn);

                               break;

                            case "1.00":
                                // The version is stamped before the label inserts run. A later
                                // insert that fails is therefore not retried on the next start,
                                // because the versions will already match.
                                Aggiorna_Versione_DB(myConn, currentver);
                                InsertLabelEsp(myConn);
                                InsertLabelEng(myConn);
                                InsertPSU_Unit(myConn);
                                Insert_LAMPADA(myConn);
                               break;

                            case "2.00":

                                Aggiorna_Versione_DB(myConn, currentver);
                                InsertPSU_Unit(myConn);
                                Insert_LAMPADA(myConn);
                                break;

                            case "2.01":
                                Aggiorna_Versione_DB(myConn, currentver);
                                Insert_LAMPADA(myConn);
                                break;

                        }

                    }
                // This close sits inside the if block, so it runs only when the connection
                // actually opened.
                myConn.Close();
                }

        }


    }

}
