/*
 * Reads and writes an embedded Firebird database through short-lived connections, showing most
 * errors in a message box. Every public method except ApriChiudiConnessione creates its own
 * FbConnection and opens it through ApriChiudiConnessione, which sets an embedded-server
 * connection string from a user, password and file path. Each method then runs its statements and
 * closes the connection before returning. The two constructors run ad hoc SQL against
 * FireGenius.fdb in the working directory. The other methods take the database path as a parameter
 * and work on the TBL_RILEVAZ_DIRTY header table and its TBL_ROW_RILEVAZ_DIRTY device rows, both
 * keyed by loop serial and survey ID. SaveDirty first calls MaxID, on a separate connection, to
 * pick the next survey ID, then inserts the header and its rows in one transaction.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using FirebirdSql.Data.FirebirdClient; 

namespace FireGenius
{
    class DataBaseFB
    {
        /// <summary>
        /// Runs strSql only when isQuery is true and fills the result into myDs under the table
        /// name "Dataset"; any failure is shown and myDs keeps whatever it already held.
        /// </summary>
        public DataBaseFB(string strSql, bool isQuery, ref DataSet myDs)
        {
            // Created before the try so that the catch block can close it whatever step failed.
            FbConnection conn = new FbConnection();
            try
            {
                string DataPath = "";
                // Environment.CurrentDirectory is the process working directory, which need not be
                // the folder of the executable, so the database file is looked up relative to
                // wherever the program was started.
                DataPath = System.IO.Path.Combine(Environment.CurrentDirectory, "FireGenius.fdb");

                // The final true asks for an open; on failure ApriChiudiConnessione has already
                // shown the Firebird errors and returns false, so nothing runs and the catch below
                // is not reached.
                if (ApriChiudiConnessione(ref conn, "SYSDBA", "masterkey", DataPath, true))
                {
                    if (isQuery == true)
                    {
                        FbDataAdapter adapter = new FbDataAdapter(strSql, conn);
                        // Fill creates the "Dataset" table when myDs lacks it; if a previous call
                        // already filled it, the new rows are added to that table.
                        adapter.Fill(myDs, "Dataset");
                        adapter.Dispose();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                conn.Close();
                MessageBox.Show(ex.Message);
                return;
            }
        }

        /// <summary>
        /// Runs strSql as a non-query statement, but only when isQuery is true; errors are
        /// shown.
        /// </summary>
        public DataBaseFB(string strSql, bool isQuery)
        {
            FbConnection conn = new FbConnection();
            try
            {
                string DataPath = "";
                DataPath = System.IO.Path.Combine(Environment.CurrentDirectory, "FireGenius.fdb");
               
                // Same open path as the query constructor: a failed open shows its own message and
                // skips the statement.
                if (ApriChiudiConnessione(ref conn, "SYSDBA", "masterkey", DataPath, true))
                {
                    if (isQuery == true)
                    {
                        FbCommand comm = conn.CreateCommand();
                        comm.CommandText = strSql;
                        comm.CommandType = System.Data.CommandType.Text;
                        comm.ExecuteNonQuery();
                        comm.Dispose();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                conn.Close();
                MessageBox.Show(ex.Message);
                return;
            }
        }      

        /// <summary>
        /// Sets the connection string on miaConn itself (conn and connection are the same object)
        /// and then opens it when c_d is true or closes it when false. Only an FbException from
        /// Open gives false; any other exception passes to the caller. "server type=Embedded" runs
        /// the engine in-process on the file named by DataName.
        /// </summary>
        public bool ApriChiudiConnessione(ref FbConnection miaConn, string userId, string pwd, string DataName, bool c_d)
        {
            FbConnection conn = miaConn;

            FbConnection connection = conn;
            connection.ConnectionString = "user id=" + userId + ";" +
                                          "password=" + pwd + ";" +
                                          "initial catalog=" + DataName + ";server type=Embedded";
            if (c_d)
            {
                try
                {
                    miaConn.Open();
                }
                catch (FbException ex)
                {
                    string tmp = "";
                    // Joins every message in ex.Errors, one per line, so a failure carrying two
                    // errors shows both in a single box.
                    for (int i = 0; i < ex.Errors.Count; i++)
                        tmp = tmp + ex.Errors.ElementAt(i).Message + Environment.NewLine;
                    MessageBox.Show("Errore ApriChiudiConnessione: " + tmp);
                    return false;
                }
                return true;
            }
            else
            {
                miaConn.Close();
                return true;
            }
        }

        /// <summary>
        /// Loads into righe the device rows of survey ID_RILEVAZ on loop seriale. Because the WHERE
        /// clause also tests TBL_ROW_RILEVAZ_DIRTY.ID_LOOP, a header with no device rows yields an
        /// empty table. If the open or the query fails, righe keeps its previous value.
        /// </summary>
        public void ApriRilevazioniDirtyRighe(long seriale, string ConnStr, ref DataTable righe, int ID_RILEVAZ)
        {
            FbConnection conn = new FbConnection();

            if (!this.ApriChiudiConnessione(ref conn, "SYSDBA", "masterkey", ConnStr, true))
                return;

            FbCommand myCommand = null;
            DataSet myDataset = new DataSet();
            FbDataAdapter myAdapter = null;
            FbCommandBuilder myBuilder = null;
            FbTransaction transact = null;

            try
            {
                transact = conn.BeginTransaction();
               
                string stmt = "SELECT NUMDEVLOOP, FISICO, DESCRPUNTO, DESCRZONA, DIRTY, CALARM, TENSION, SMOKE, TEMP, DESCRIZIONE, " +
                    " NOTA1, NOTA2 FROM TBL_RILEVAZ_DIRTY LEFT JOIN " +
                    " TBL_ROW_RILEVAZ_DIRTY ON TBL_RILEVAZ_DIRTY.ID_RILEVAZ=TBL_ROW_RILEVAZ_DIRTY.ID_RILEVAZ " +
                    " WHERE TBL_RILEVAZ_DIRTY.ID_LOOP = @seriale" +
                    " AND TBL_RILEVAZ_DIRTY.ID_RILEVAZ=" + ID_RILEVAZ +
                    " AND TBL_ROW_RILEVAZ_DIRTY.ID_LOOP=@seriale";

                myCommand = new FbCommand(stmt, conn, transact);

                // seriale is a long but is bound as a Firebird INTEGER, so the value must fit a
                // 32-bit int; the same parameter serves both ID_LOOP tests in the query.
                myCommand.Parameters.Add("@seriale", FbDbType.Integer).Value = seriale;
                myAdapter = new FbDataAdapter(myCommand);
                myBuilder = new FbCommandBuilder(myAdapter);
                myAdapter.Fill(myDataset, "SP_DIRTY");

                // Replaces the caller's table reference with the filled table; with no matches it
                // is an empty table that still has the selected columns.
                righe = myDataset.Tables["SP_DIRTY"];
                conn.Close();
            }
            catch (Exception ex)
            {
                // transact is still null if BeginTransaction itself threw, so the rollback only
                // runs when a transaction was started.
                if ( transact != null)
                    transact.Rollback();
                conn.Close();
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Removes survey ID_rilev of loop seriale: first its header row in TBL_RILEVAZ_DIRTY, then
        /// its device rows in TBL_ROW_RILEVAZ_DIRTY. The two DELETEs run as separate commands on
        /// the same connection.
        /// </summary>
        public void DeleteRilevazioniDirty(long seriale, string ConnStr, int ID_rilev)
        {
            FbConnection conn = new FbConnection();

            if (!ApriChiudiConnessione(ref conn, "SYSDBA", "masterkey", ConnStr, true))
                return;

            FbCommand myCommand = null;
            DataSet myDataset = new DataSet();
            FbDataAdapter myAdapter = null;
            FbCommandBuilder myBuilder = null;
            FbTransaction transact = null;
            try
            {
                myCommand = new FbCommand("DELETE FROM TBL_RILEVAZ_DIRTY WHERE ID_LOOP = @seriale" +
                    " AND ID_RILEVAZ=" + ID_rilev, conn, transact);

                myCommand.Parameters.Add("@seriale", FbDbType.Integer).Value = seriale;
                myCommand.ExecuteNonQuery();
                myCommand = new FbCommand("DELETE FROM TBL_ROW_RILEVAZ_DIRTY WHERE ID_LOOP = @seriale" +
                   " AND ID_RILEVAZ=" + ID_rilev, conn, transact);

                myCommand.Parameters.Add("@seriale", FbDbType.Integer).Value = seriale;
                myCommand.ExecuteNonQuery();
                conn.Close();
            }
            catch (Exception ex)
            {
                if ( transact != null)
                    transact.Rollback();
                conn.Close();
                MessageBox.Show(ex.Message);
            }
        }

        
        /// <summary>
        /// Lists the surveys of one loop with their dates. The LEFT JOIN keeps headers that have no
        /// device rows, and DISTINCT collapses the one-row-per-device repeats: a survey with 5
        /// device rows gives 5 joined rows but one result row.
        /// </summary>
        public void ApriRilevazioniDirty(long seriale, string ConnStr, ref DataTable righe)
        {
            FbConnection conn = new FbConnection();

            if (!this.ApriChiudiConnessione(ref conn, "SYSDBA", "masterkey", ConnStr, true))
                return;

            FbCommand myCommand = null;
            DataSet myDataset = new DataSet();
            FbDataAdapter myAdapter = null;
            FbCommandBuilder myBuilder = null;
            FbTransaction transact = null;

            try
            {
                transact = conn.BeginTransaction();

                myCommand = new FbCommand("SELECT DISTINCT TBL_RILEVAZ_DIRTY.ID_RILEVAZ, DATA " +
                    " FROM TBL_RILEVAZ_DIRTY LEFT JOIN " +
                    " TBL_ROW_RILEVAZ_DIRTY ON TBL_RILEVAZ_DIRTY.ID_RILEVAZ= TBL_ROW_RILEVAZ_DIRTY.ID_RILEVAZ" +
                    " WHERE TBL_RILEVAZ_DIRTY.ID_LOOP = @seriale ", 
                    conn, transact);

                myCommand.Parameters.Add("@seriale", FbDbType.Integer).Value = seriale;
                myAdapter = new FbDataAdapter(myCommand);
                myBuilder = new FbCommandBuilder(myAdapter);
                myAdapter.Fill(myDataset, "SP_DIRTY");

                righe = myDataset.Tables["SP_DIRTY"];
                conn.Close();
            }
            catch (Exception ex)
            {
                if ( transact != null)
                    transact.Rollback();
                conn.Close();
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns the largest Campo value among the rows of Tabella for loop seriale, plus one.
        /// For example, existing IDs 3 and 7 give 8. It returns 1 when the loop has no rows and -1
        /// when the open or the query fails. Tabella and Campo are placed in the SQL text because
        /// table and column names can't be passed as parameters.
        /// </summary>
        public int MaxID(long seriale, string ConnStr, string Tabella, string Campo)
        {
            FbConnection conn = new FbConnection();

            if (!this.ApriChiudiConnessione(ref conn, "SYSDBA", "masterkey", ConnStr, true))
                return -1;

            FbCommand myCommand = null;
            DataSet myDataset = new DataSet();
            FbDataAdapter myAdapter = null;
            FbCommandBuilder myBuilder = null;
            FbTransaction transact = null;

            try
            {
                transact = conn.BeginTransaction();
                myCommand = new FbCommand("SELECT MAX(" + Campo + ") FROM "+Tabella+" WHERE ID_LOOP = @seriale",
                    conn, transact);
             
                myCommand.Parameters.Add("@seriale", FbDbType.Integer).Value = seriale;
                myAdapter = new FbDataAdapter(myCommand);
                myBuilder = new FbCommandBuilder(myAdapter);
                myAdapter.Fill(myDataset, "SP_MAX");

                int ID = 0;

                // MAX always yields one row, so on a loop with no surveys the value is DBNull,
                // which Convert.ToInt32 can't take, and the result is 1.
                if (myDataset.Tables["SP_MAX"].Rows.Count == 0 || myDataset.Tables["SP_MAX"].Rows[0][0] == DBNull.Value)
                    ID = 1;
                else
                    ID = Convert.ToInt32(myDataset.Tables["SP_MAX"].Rows[0][0]) + 1;
                conn.Close();
                return ID;
            }
            catch (Exception)
            {
                if (transact != null)
                    transact.Rollback();                
                conn.Close();
                // No message is shown here, so a -1 can only be detected by the caller; SaveDirty
                // turns it into ID 1.
                return -1;
            }
        }

        /// <summary>
        /// Saves a new survey for loop seriale and returns its ID, or -1 on any failure. testata
        /// needs at least three entries (description, NOTA1, NOTA2); righe needs device data in
        /// columns 0 to 4 plus columns named Allarmi, Tensione, Smoke and Temp. A shorter array or
        /// a missing column throws inside the try, so nothing is committed.
        /// </summary>
        public int SaveDirty(long seriale, string ConnStr, string[] testata, DataTable righe)
        {
            FbConnection conn = new FbConnection();

            if (!this.ApriChiudiConnessione(ref conn, "SYSDBA", "masterkey", ConnStr, true))
                return -1;

            FbCommand myCommand = null;
            DataSet myDataset = new DataSet();
            FbDataAdapter myAdapter = null;
            FbCommandBuilder myBuilder = null;
            FbTransaction transact = null;

            try
            {
                // MaxID opens and closes its own connection before this method's transaction
                // begins.
                int ID = this.MaxID(seriale, ConnStr, "TBL_RILEVAZ_DIRTY", "ID_RILEVAZ");
                if (ID < 0) ID = 1;

                transact = conn.BeginTransaction();
                // Loading the loop's existing headers gives the adapter the table schema that
                // NewRow and FbCommandBuilder need. Those loaded rows stay Unchanged, so Update
                // below inserts only the one added row.
                myCommand = new FbCommand("SELECT * FROM TBL_RILEVAZ_DIRTY WHERE ID_LOOP = @seriale",
                    conn, transact);
                myCommand.Parameters.Add("@seriale", FbDbType.Integer).Value = seriale;
                myAdapter = new FbDataAdapter(myCommand);
                myBuilder = new FbCommandBuilder(myAdapter);
                myAdapter.Fill(myDataset, "SP_DIRTY");

                DataRow NewRow = myDataset.Tables["SP_DIRTY"].NewRow();
                NewRow["ID_RILEVAZ"] = ID;
                NewRow["ID_LOOP"] = seriale;
                // .Date drops the time part, so DATA holds today's date at midnight.
                NewRow["DATA"] = DateTime.Now.Date;
                NewRow["DESCRIZIONE"] = testata[0];
                NewRow["NOTA1"] = testata[1];
                NewRow["NOTA2"] = testata[2];

                myDataset.Tables["SP_DIRTY"].Rows.Add(NewRow);
                myAdapter.Update(myDataset, "SP_DIRTY");

                string stmt;
                for (int i = 0; i < righe.Rows.Count; i++)
                {
                    stmt = "INSERT INTO  TBL_ROW_RILEVAZ_DIRTY (ID_RILEVAZ, NUMDEVLOOP, ID_LOOP, FISICO, DESCRPUNTO,"+
                        " DESCRZONA, DIRTY, CALARM, TENSION, SMOKE, TEMP) VALUES(@id, @numdevloop, @seriale,"+
                        " @fisico, @descrpunto, @descrzona, @dirty, @calarm, @tension, @smoke, @temp)";

                    myCommand = new FbCommand(stmt, conn, transact);
                    myCommand.Parameters.AddWithValue("@id", ID);
                    // Convert.ToByte accepts only 0 to 255; a larger or non-numeric device number
                    // throws and aborts the whole save.
                    myCommand.Parameters.AddWithValue("@numdevloop", Convert.ToByte(righe.Rows[i][0]));
                    myCommand.Parameters.Add("@seriale", FbDbType.Integer).Value = seriale;
                    
                    //FISICO
                    myCommand.Parameters.AddWithValue("@fisico", Convert.ToString(righe.Rows[i][1]));
                    //DESCRPUNTO
                    if (righe.Rows[i][2].ToString().Length > 20)
                        myCommand.Parameters.AddWithValue("@descrpunto", righe.Rows[i][2].ToString().Substring(0, 20));
                    else
                        myCommand.Parameters.AddWithValue("@descrpunto", righe.Rows[i][2].ToString());
                    //DESCRZONA
                    myCommand.Parameters.AddWithValue("@descrzona", Convert.ToString(righe.Rows[i][3]));
                    //DIRTY
                    byte retval = 0;                    
                    // An empty or unparsable value, or one outside 0 to 255 such as "300", is
                    // stored as 0 rather than failing the save.
                    if (Byte.TryParse(Convert.ToString(righe.Rows[i][4]), out retval))
                        myCommand.Parameters.AddWithValue("@dirty", retval);
                    else
                        myCommand.Parameters.AddWithValue("@dirty", (byte)0);
                    //ALARMS
                    int retVal = 0;
                    if (Int32.TryParse(Convert.ToString(righe.Rows[i]["Allarmi"]), out retVal))
                        myCommand.Parameters.AddWithValue("@calarm", retVal);
                    else
                        myCommand.Parameters.AddWithValue("@calarm", 0);
                    //TENSION
                    double retVal1 = 0;
                    // Double.TryParse uses the current culture, so whether "12,5" or "12.5" reads
                    // as 12.5 depends on the machine's locale; text that does not parse becomes 0.
                    if (Double.TryParse(Convert.ToString(righe.Rows[i]["Tensione"]), out retVal1))
                        myCommand.Parameters.AddWithValue("@tension", retVal1);
                    else
                        myCommand.Parameters.AddWithValue("@tension", 0d);
                    //SMOKE
                    retval = 0;
                    if (Byte.TryParse(Convert.ToString(righe.Rows[i]["Smoke"]), out retval))
                        myCommand.Parameters.AddWithValue("@smoke", retval);
                    else
                        myCommand.Parameters.AddWithValue("@smoke", (byte)0);
                    //TEMP
                    retval = 0;
                    if (Byte.TryParse(Convert.ToString(righe.Rows[i]["Temp"]), out retval))
                        myCommand.Parameters.AddWithValue("@temp", retval);
                    else
                        myCommand.Parameters.AddWithValue("@temp", (byte)0);

                    // One INSERT per device row, all on the same transaction as the header.
                    myCommand.ExecuteNonQuery();
                }
                // The header and its device rows are committed together, so a failure in the
                // loop saves none of them.
                transact.Commit();
                conn.Close();
                return ID;
            }
            catch (Exception ex)
            {
                // A failure before BeginTransaction leaves transact null; otherwise everything
                // written so far in this call is rolled back.
                if (transact != null)
                    transact.Rollback();
                conn.Close();
                MessageBox.Show(ex.Message);
                return -1;
            }
        }
    }
}
