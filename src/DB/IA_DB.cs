/*
 * Stores per-disk alert settings and a single SMTP configuration in a SQLite file beside the
 * executable, through one lazily created shared instance. Its constructor creates the file and
 * both tables on first run, or opens the existing file, and keeps that connection open. The public
 * insert, update and read methods build SQL against the fixed table names. They run it through
 * ExecuteCommand_Manipulate, which wraps each statement in its own transaction, or through
 * ExecuteCommand_Read, which loads the whole result into a DataTable. The read methods map columns
 * by position, so they depend on the column order the table creation sets.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using A_SSDTOOL.Info_Obj;

namespace A_SSDTOOL.DB
{
    public class IA_DB
    {
        /// <summary>
        /// Creation happens under _obj, so concurrent first callers get one object. The first
        /// access runs the constructor, which creates or opens the database file. If that throws,
        /// instance stays null and the next access tries again.
        /// </summary>
        public static IA_DB ShareInstance_DB_API
        {
            get
            {
                lock (_obj)
                {
                    if (instance == null)
                    { instance = new IA_DB(); }
                }
                return instance;
            }
        }

        /// <summary>
        /// Opened once in InitSQLiteDb and left open for the object's lifetime. Every command and
        /// query below runs on this one connection.
        /// </summary>
        private SQLiteConnection m_dbConnection;

        private static IA_DB instance = null;
        private static object _obj = new object();

        private static string tableName = "Alert";
        private static string SMTP_TableName = "SMTP";
        /// <summary>
        /// The base directory is joined to the file name with no separator added between them.
        /// </summary>
        private static string dbPath = string.Format("{0}{1}", AppDomain.CurrentDomain.BaseDirectory, "IA_DB.sqlite");
        private static string cnStr = @"data source=" + dbPath;


        private IA_DB()
        {
            InitSQLiteDb();
        }

        /// <summary> 插入資料 </summary>
        public void InsertData(string aDisk_Model, string aDisk_SN, string aEmail, bool aIsAlert, int aLifeThreshold, int aCapacityThreshold, int aTemperatureUnder, int aTemperatureAbove)
        {
            // Each public method starts with this guard and does nothing, or returns an empty or
            // default result, when no connection exists.
            if (m_dbConnection == null) { return; }

            // Only the table name is formatted into the SQL text. Every value goes through a named
            // parameter, and the column list is explicit, so the statement does not depend on the
            // table's column order.
            string commandString = string.Format("insert into {0} " +
            "(Disk_Model, Disk_SN, Email, " +
            "IsAlert, LifeThreshold, CapacityThreshold, " +
            "TemperatureUnder, TemperatureAbove) values (@Disk_Model, @Disk_SN, @Email, @IsAlert, @LifeThreshold, @CapacityThreshold, @TemperatureUnder, @TemperatureAbove)",
            tableName);

            // Null strings are stored as empty text, so the (string) casts in GetAllData see text
            // for these columns.
            ExecuteCommand_Manipulate(commandString, m_dbConnection,
                new SQLiteParameter("@Disk_Model", aDisk_Model ?? ""), new SQLiteParameter("@Disk_SN", aDisk_SN ?? ""),
                new SQLiteParameter("@Email", aEmail ?? ""), new SQLiteParameter("@IsAlert", aIsAlert),
                new SQLiteParameter("@LifeThreshold", aLifeThreshold), new SQLiteParameter("@CapacityThreshold", aCapacityThreshold),
                new SQLiteParameter("@TemperatureUnder", aTemperatureUnder), new SQLiteParameter("@TemperatureAbove", aTemperatureAbove));
        }

        /// <summary> 更新資料 </summary>
        public void ModifyData(string aDisk_Model, string aDisk_SN, string aEmail, bool aIsAlert, int aLifeThreshold, int aCapacityThreshold, int aTemperatureUnder, int aTemperatureAbove)
        {
            if (m_dbConnection == null) { return; }

            // A row is identified by Disk_Model plus Disk_SN, using the same parameters as the SET
            // clause, so only Email, IsAlert and the four thresholds actually change. If no row
            // matches, nothing is updated and nothing is inserted. If several rows match, all of
            // them are updated.
            string commandString = string.Format("UPDATE {0} SET Disk_Model=@Disk_Model, Disk_SN=@Disk_SN, Email=@Email" +
            ", IsAlert=@IsAlert, LifeThreshold=@LifeThreshold, CapacityThreshold=@CapacityThreshold, TemperatureUnder=@TemperatureUnder, TemperatureAbove=@TemperatureAbove" +
            " WHERE Disk_Model=@Disk_Model AND Disk_SN=@Disk_SN",
            tableName);

            ExecuteCommand_Manipulate(commandString, m_dbConnection,
                new SQLiteParameter("@Disk_Model", aDisk_Model ?? ""), new SQLiteParameter("@Disk_SN", aDisk_SN ?? ""),
                new SQLiteParameter("@Email", aEmail ?? ""), new SQLiteParameter("@IsAlert", aIsAlert),
                new SQLiteParameter("@LifeThreshold", aLifeThreshold), new SQLiteParameter("@CapacityThreshold", aCapacityThreshold),
                new SQLiteParameter("@TemperatureUnder", aTemperatureUnder), new SQLiteParameter("@TemperatureAbove", aTemperatureAbove));
        }

        /// <summary> 更新 SMTP 設定資料 </summary>
        public void UpDataSMTP_Data(string aSMTP_Client, int aSMTP_Client_Port, string aSMTP_Account, string aSMTP_Password, string aSender_Mail)
        {
            if (m_dbConnection == null) { return; }

            // A port of 0 passes, because only negative ports are rejected. When validation fails,
            // a message is printed and the stored settings are left as they were.
            if (aSMTP_Client == null || aSMTP_Client.Length <= 0 || aSMTP_Client_Port < 0 ||
                aSMTP_Account.Length <= 0 || aSMTP_Password.Length <= 0 || aSender_Mail.Length <= 0)
            {
                Console.WriteLine("SMTP SERVER 的資料不完整，無法塞入DB");
                return;
            }

            // The table keeps at most one row: old settings are deleted before the new row is
            // inserted. The delete and the insert each commit in a separate transaction.
            string commandString = string.Format("DELETE FROM {0}", SMTP_TableName);

            ExecuteCommand_Manipulate(commandString, m_dbConnection);

            commandString = string.Format("insert into {0} " +
            "(SMTP_Client, SMTP_Client_Port, SMTP_Account, SMTP_Password, Sender_Mail) " +
            "values (@SMTP_Client, @SMTP_Client_Port, @SMTP_Account, @SMTP_Password, @Sender_Mail)",
            SMTP_TableName);

            ExecuteCommand_Manipulate(commandString, m_dbConnection,
                new SQLiteParameter("@SMTP_Client", aSMTP_Client), new SQLiteParameter("@SMTP_Client_Port", aSMTP_Client_Port),
                new SQLiteParameter("@SMTP_Account", aSMTP_Account), new SQLiteParameter("@SMTP_Password", aSMTP_Password),
                new SQLiteParameter("@Sender_Mail", aSender_Mail));
        }


        /// <summary> 查詢資料 </summary>
        public List<AlertInfo> GetAllData()
        {
            List<AlertInfo> output = new List<AlertInfo>();

            if (m_dbConnection == null) { return output; }

            // SELECT * returns columns in CREATE TABLE order, which the ordinal reads below rely
            // on.
            string commandString = string.Format("SELECT * FROM {0}", tableName);

            DataTable Tb = ExecuteCommand_Read(commandString, m_dbConnection);

            int tempRowCount = Tb.Rows.Count;
            for (int _r = 0; _r < tempRowCount; _r++)
            {
                // Ordinals 0 to 7 follow the CREATE TABLE order: Disk_Model, Disk_SN, Email,
                // IsAlert, LifeThreshold, CapacityThreshold, TemperatureUnder, TemperatureAbove.
                // Convert.ToInt32 accepts the wider integer type the provider may hand back.
                string DM = (string)Tb.Rows[_r][0];
                string DSN = (string)Tb.Rows[_r][1];
                string Email = (string)Tb.Rows[_r][2];

                bool IsAlert = (bool)Tb.Rows[_r][3];
                int LifeThreshold = Convert.ToInt32(Tb.Rows[_r][4]);
                int CapacityThreshold = Convert.ToInt32(Tb.Rows[_r][5]);
                int TemperatureUnder = Convert.ToInt32(Tb.Rows[_r][6]);
                int TemperatureAbove = Convert.ToInt32(Tb.Rows[_r][7]);
                AlertInfo infoDB = new AlertInfo { Disk_Model = DM, Disk_SN = DSN, Email = Email, IsAlert = IsAlert,
                                                    LifeThreshold=LifeThreshold, CapacityThreshold=CapacityThreshold,
                                                    TemperatureUnder=TemperatureUnder, TemperatureAbove=TemperatureAbove};

                output.Add(infoDB);
            }

            return output;
        }

        /// <summary> 查詢 SMTP 設定資料 </summary>
        public SMTP_Info GetSMTP_Info()
        {
            // These defaults are returned when there is no connection or no stored row: empty
            // strings and port 25.
            SMTP_Info infoDB = new SMTP_Info();
            infoDB.SMTP_Client = "";
            infoDB.SMTP_Client_Port = 25;
            infoDB.SMTP_Account = "";
            infoDB.SMTP_Password = "";
            infoDB.Sender_Mail = "";

            if (m_dbConnection == null) { return infoDB; }

            string commandString = string.Format("SELECT * FROM {0}", SMTP_TableName);

            DataTable Tb = ExecuteCommand_Read(commandString, m_dbConnection);

            // Only the first row is read, because UpDataSMTP_Data keeps at most one.
            if (Tb.Rows.Count > 0)
            {
                infoDB.SMTP_Client = (string)Tb.Rows[0][0];
                infoDB.SMTP_Client_Port = Convert.ToInt32(Tb.Rows[0][1]);
                infoDB.SMTP_Account = (string)Tb.Rows[0][2];
                infoDB.SMTP_Password = (string)Tb.Rows[0][3];
                infoDB.Sender_Mail = (string)Tb.Rows[0][4];
            }

            return infoDB;
        }

        private void InitSQLiteDb()
        {
            // The schema is created only when the file is new. An existing file is opened as it
            // is, without any check of its tables.
            if (!System.IO.File.Exists(dbPath))
            {
                // CreateFile makes an empty database. The connection is then opened, and the Alert
                // and SMTP tables are created on it.
                SQLiteConnection.CreateFile(dbPath);
                m_dbConnection = new SQLiteConnection(cnStr);
                m_dbConnection.Open();
                string commandString = string.Format("CREATE TABLE {0} (" +
                                            "Disk_Model VARCHAR(255)," +
                                            "Disk_SN VARCHAR(255)," +
                                            "Email VARCHAR(255)," +
                                            "IsAlert BOOLEAN," +
                                            "LifeThreshold INTEGER," +
                                            "CapacityThreshold INTEGER," +
                                            "TemperatureUnder INTEGER," +
                                            "TemperatureAbove INTEGER" +
                                            ")", tableName);

                ExecuteCommand_Manipulate(commandString, m_dbConnection);

                commandString = string.Format("CREATE TABLE {0} (" +
                                            "SMTP_Client VARCHAR(255)," +
                                            "SMTP_Client_Port INTEGER," +
                                            "SMTP_Account VARCHAR(255)," +
                                            "SMTP_Password VARCHAR(255)," +
                                            "Sender_Mail VARCHAR(255)" +
                                            ")", SMTP_TableName);

                ExecuteCommand_Manipulate(commandString, m_dbConnection);
            }
            else
            {
                m_dbConnection = new SQLiteConnection(cnStr);
                m_dbConnection.Open();
            }
        }

        /// <summary>
        /// Each call is its own transaction. On any error the transaction is rolled back and the
        /// exception is rethrown, so callers of the public methods see SQLite errors. Passing no
        /// parameters is allowed, as the CREATE and DELETE calls do.
        /// </summary>
        private void ExecuteCommand_Manipulate(String aCommand, SQLiteConnection dbConnection, params SQLiteParameter[] parameters)
        {
            using SQLiteTransaction Trans = dbConnection.BeginTransaction();
            using SQLiteCommand cmdManipulate = new SQLiteCommand(aCommand, dbConnection) { Transaction = Trans };
            if (parameters != null && parameters.Length > 0) { cmdManipulate.Parameters.AddRange(parameters); }
            try
            {
                cmdManipulate.ExecuteNonQuery();
                Trans.Commit();
            }
            catch (Exception Err)
            {
                Trans.Rollback();
                throw Err;
            }
        }

        /// <summary>
        /// Fill loads the entire result into memory, and Tables[0] is the first result set. A query
        /// with no matching rows still gives a table with zero rows, which the callers' row-count
        /// checks handle.
        /// </summary>
        private DataTable ExecuteCommand_Read(String aCommand, SQLiteConnection dbConnection)
        {
            using SQLiteDataAdapter SDA = new SQLiteDataAdapter(aCommand, dbConnection);
            DataSet DS = new DataSet();

            SDA.Fill(DS);
            return DS.Tables[0];
        }

        private void ExecuteCloseDB(SQLiteConnection dbConnection)
        {
            if (dbConnection.State == ConnectionState.Open) { dbConnection.Close(); }
        }

    }
}
