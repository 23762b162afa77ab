/*
 * Loads and acts on one web order stored in the Exchange table, along with the database work
 * around it. That work covers reading the elriria_gwosettings key/value table into a process-wide
 * cache, queuing rows in elvivan_mailer, generating "web-" customer account numbers and building
 * customer-match SQL. getOrderById reads an Exchange row into a new instance and, when its ID
 * differs from GWOGlobal.CurrentWebOrder's, passes its ID, comment and XML to that current order
 * through Assign. PostParseHook loads the settings cache and derives the back-order flags from it.
 * All SQL runs on the shared static GWO.connection, which must already be open. The customer,
 * shipping, item, transaction-type, import and tender steps throw here unless a subclass overrides
 * them.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Data;
using System.Text.RegularExpressions;
using System.Xml;
namespace ValleRio
{
    public class ElriRiaWebOrder : GWOBase
    {
        /// <summary>
        /// Exchange row ID of the loaded order; getOrderById resets the current order's ID to 0
        /// when no row is found, so 0 reads as "no order".
        /// </summary>
        public long ID = 0;
        /// <summary>
        /// Raw contents of the Exchange.Data column, handed to the base Assign overload for
        /// parsing.
        /// </summary>
        public String xml = "";             //ElriRia XML
        /// <summary>
        /// Filled by PostParseHook from the EnableBackOrdering setting, off by default.
        /// </summary>
        public bool BackOrdersEnabled = false;
        /// <summary>
        /// Filled by PostParseHook from BackOrdersWorkWithAvailable, on by default.
        /// </summary>
        public bool WorkOnAvailableAmount = false;
        /// <summary>
        /// Candidate customer matches; GWO.OrderImportStepOne shows the customer picker only when
        /// this list has entries.
        /// </summary>
        public ObservableCollection<CustomerSummary> CustomerList = new ObservableCollection<CustomerSummary>();

        public string Status { set; get; }
        public string CustomerName { set; get; }
        private string _Comment = "";
        /// <summary>
        /// The setter also writes ReferenceNumber, so the two stay equal; getOrderById fills this
        /// from Exchange.Comment, the same column it searches when looking up by reference.
        /// </summary>
        public string Comment
        {
            set { this.ReferenceNumber = value; this._Comment = value; }
            get { return this._Comment; }
        }
        /// <summary>
        /// True when the "edition" order option contains "DCS" (case-sensitive IndexOf) or the
        /// LocateUsingILC setting is enabled.
        /// </summary>
        public bool locateItemsByILC
        {
            get
            {
                return this.OrderOption("edition", "").IndexOf("DCS") > -1 || this.SettingEnabled("LocateUsingILC", false);
            }
        }

        /// <summary>
        /// Settings are loaded before SettingEnabled is read, because SettingVal falls back to the
        /// default while the cache is still null.
        /// </summary>
        protected override void PostParseHook()
        {
            this.Status = "Unknown!";
            this.loadGWOSettings();

            this.BackOrdersEnabled = SettingEnabled("EnableBackOrdering", false);
            this.WorkOnAvailableAmount = SettingEnabled("BackOrdersWorkWithAvailable", true);
        }

        /// <summary>
        /// Loads at most once per process: a non-null GWOGlobal.settings returns at once. Keys are
        /// lowercased and the dictionary compares them case-insensitively, so lookups work in any
        /// case. Two keys differing only by case make Add throw; the exception propagates after the
        /// reader is closed and the debug group is popped.
        /// </summary>
        public virtual void loadGWOSettings()
        {
            if (GWOGlobal.settings != null)
                return;

            Dictionary<string, string> loaded = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            this.debugGroup = "options";
            SqlCommand cmd = null;
            SqlDataReader reader = null;
            try
            {
                string strCmd = "SELECT * FROM elriria_gwosettings";
                cmd = new SqlCommand(strCmd, GWO.connection);
                reader = cmd.ExecuteReader();

                while (reader.Read())
                    loaded.Add(reader["Key"].ToString().ToLower(), reader["Value"].ToString());
                // Assigned only after every row is read, so a failed read leaves the cache null
                // and the next call tries again.
                GWOGlobal.settings = loaded;
            }
            finally
            {
                if (reader != null) reader.Close();
                this.popDebugGroup();
            }
        }

        //Loads another GWO (will match customer, create if not exists)
        public bool Assign(ElriRiaWebOrder Order, bool bMatchCustomer = false)
        {
            this.ID = Order.ID;
            this.Comment = Order.Comment;
            return this.Assign(Order.xml, bMatchCustomer);
        }
        /// <summary>
        /// Returns defaultValue when the cache is not loaded yet or the key is absent.
        /// </summary>
        public string SettingVal(string keyName, string defaultValue = "")
        {
            if (GWOGlobal.settings != null && GWOGlobal.settings.ContainsKey(keyName))
                return GWOGlobal.settings[keyName];
            else
                return defaultValue;
        }
        /// <summary>
        /// The default round-trips through its string form; a stored value that is not an integer
        /// makes Convert.ToInt32 throw FormatException.
        /// </summary>
        public int SettingInt(string keyName, int defaultValue = 0)
        {
            return Convert.ToInt32(this.SettingVal(keyName, defaultValue.ToString()));
        }
        /// <summary>
        /// Only "1" or "true" in any case counts as enabled. A default of false becomes "False",
        /// which lowercases to "false" and gives false; a default of true becomes "True" and gives
        /// true.
        /// </summary>
        public bool SettingEnabled(string keyName, bool defaultValue = false)
        {
            string value = this.SettingVal(keyName, defaultValue.ToString());
            return value == "1" || value.ToLower() == "true";
        }

        //Executes a simple SQL Statement
        public static void execCommand(string cmdText)
        {
            GWOGlobal.debug("execCommand(" + cmdText + ") is beginning...");

            SqlCommand cmd = null;
            try
            {
                GWOGlobal.debug("execCommand() :EstablishSqlConnectionAndRun...");

                cmd = new SqlCommand(cmdText, GWO.connection);

                GWOGlobal.debug("SqlCommand(): " + cmdText);

                cmd.ExecuteNonQuery();

                GWOGlobal.debug("reader()");
            }
            finally
            {

            }
        }

        /// <summary>
        /// Both values are numbers, so they are formatted straight into the UPDATE text for this
        /// order's Exchange row.
        /// </summary>
        public void updateStatus(long nNewStatusID)
        {
            this.debug("Setting Exchange Status to {0} for Exchange.ID {1}", nNewStatusID, this.ID);

            execCommand(string.Format("UPDATE Exchange SET Status={0} WHERE ID={1}", nNewStatusID, this.ID));
        }

        //Triggers nScale's native e-mail sender to send er, an e-mail.
        public void triggerNScMail(string sTemplate, string sBillingEmail, string sMailVars)
            {
            this.debug("triggerNScMail() is beginning...");
            try
            {
                this.debug("triggerNScMail() Preparing to execute");
                this.debug("triggerNScMail() OrderID: " + this.ID.ToString());
                this.debug("triggerNScMail() sTemplate: " + sTemplate);
                this.debug("triggerNScMail() Mail Data is: " + sMailVars);

                //Create an SQL statement that will add this order to the mail queue
                string sSQL = "if exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[elvivan_mailer]') ";
                sSQL += " and (OBJECTPROPERTY(id, N'IsUserTable') = 1) ) ";
                sSQL += " INSERT INTO elvivan_mailer  (mailto, mailweborder, mailtemplate, mailcreated,mailvariables,maillasthandler,maillaststatus,mailretries) ";
                sSQL += " SELECT @BillingEmail, @ExchangeID, templatefile,GETDATE(),@MailVars,0,0,0";
                sSQL += " FROM elvivan_mailertemplates WHERE templatefile LIKE '" + (sTemplate ?? "").Replace("'", "''") + "%'";

                this.debug("triggerNScMail() Query is: " + sSQL);
                this.debug("triggerNScMail() Preparing to execute...");
                this.executeNScMailInsertQuery(sSQL, sBillingEmail, this.ID, sMailVars);
                this.debug("triggerNScMail() Executed successfully!");
            }
            catch (Exception ex)
            {
                this.debug("triggerNScMail() ERROR: exception whilst executing query: " + ex.Message);
                GWOGlobal.error("Exception whilst inserting to mail queue: " + ex.Message, "GWO Error");
            }
            finally
            {
                this.debug("triggerNScMail() completed...");
            }

        }
        /// <summary>
        /// Binds the recipient, order ID and mail variables named in the statement. The method is
        /// virtual, so a subclass can change how the insert is executed.
        /// </summary>
        protected virtual void executeNScMailInsertQuery(string sQuery, string sBillingEmail, long ID, string sMailVars)
        {
            SqlCommand cmd = new SqlCommand(sQuery, GWO.connection);

            cmd.Parameters.Add("@BillingEmail", SqlDbType.NVarChar).Value = sBillingEmail;
            cmd.Parameters.Add("@ExchangeID", SqlDbType.Int).Value = ID;
            cmd.Parameters.Add("@MailVars", SqlDbType.NVarChar).Value = sMailVars;
         
            cmd.ExecuteNonQuery();
        }

        //Gets the account number from the account number, order by lastname/zip, phone number, e-mail
        protected virtual string getAccountNumberByMapping()
        {
            throw new Exception("please override you moron !");
        }

        //Updates an existing customer with any missing information #HACKS
        public virtual void updateCustomerDetails(string sAccountNumber)
        {
            throw new Exception("please override updateCustomerDetails");
        }

        //Adds the shipping address (and creates if said shipping address doesnt exist!!)
        protected virtual void assignShippingAddress(Dictionary<string, string> Address, bool bCreateIfCannotMatch)
        {
            throw new Exception("please override assignShippingAddress");
        }

        //Adds an item to the current transaction
        public virtual void AddItem(LineItem item)
        {
            throw new Exception("AddItem is not overriden!");
        }

        //Adds a specific transaction type
        public virtual void setTransactionType(int txnType)
        {
            throw new Exception("setTransactionType is not overriden!");
        }

        //Imports the Web Order to the Transaction
        public virtual void ImportOrder(string sAccountNumber)
        {
            throw new Exception("ImportOrder is not overriden!");
        }
        //Populate Tender
        public virtual void populateTenders()
        {
            throw new Exception("Please override populateTenders!");
        }

        //Gets the account number from the account number, order by lastname/zip, phone number, e-mail
        protected virtual string getAccountSQLByAccountNumber()
        {
            return "SELECT AccountNumber FROM Customer WHERE " + DBCustomerMatchingField + "=@sMatchingField ";
        }
        //Returns true if an account exists
        protected virtual bool accountExists(string sAccountNumber)
        {
            bool bRetval = true;
            SqlCommand cmd = null;
            SqlDataReader reader = null;
            try
            {
                cmd = new SqlCommand("SELECT AccountNumber FROM Customer WHERE AccountNumber=@AccountNumber", GWO.connection);

                cmd.Parameters.Add("@AccountNumber", SqlDbType.NVarChar).Value = sAccountNumber;
                reader = cmd.ExecuteReader();

                bRetval = reader.HasRows;
            }
            finally
            {
                if (reader != null) reader.Close();
            }

            return bRetval;
        }

        //Returns the actual information on a matched Account
        protected virtual string getSelectCustomerSQL()
        {
            List<string> matchingOptions = new List<string>();

            if (LastName.Length > 0 && Zip.Length > 0)
                matchingOptions.Add("(LastName = @LastName AND Zip = @Zip)");

            if (EmailAddress.Length > 0)
                matchingOptions.Add("(EmailAddress = @EmailAddress)");

            if (PhoneNumber.Length > 0)
                matchingOptions.Add("(PhoneNumber LIKE @PhoneNumber)");

            return "SELECT ID, AccountNumber, FirstName, LastName, FirstName+' '+LastName as FullName, Company, Address ,Address2, City, State, Zip, Country, PhoneNumber, EMailAddress " +
                " FROM Customer " +
                " WHERE " + string.Join(" OR ", matchingOptions.ToArray());
        }
        // Auto number logic
        protected string getNextAccountNumber(string maxAccountNumber)
        {
            Regex rMatches = new Regex("^web-([0-9]+)$");

            int nNextNumber = 0;
            try
            {
                nNextNumber = Convert.ToInt32(maxAccountNumber.Substring(4)) + 1;
                string sNextAccountNumber = "web-" + nNextNumber.ToString().PadLeft(8, '0');

                while (accountExists(sNextAccountNumber))
                {
                    nNextNumber++;
                    sNextAccountNumber = "web-" + nNextNumber.ToString().PadLeft(8, '0');
                }
                return sNextAccountNumber;
            }
            catch (Exception ex)
            {
                error(String.Format("Unable to generate Customer Account Number: {0}", ex.Message), "GWO CRITICAL ERROR!");

            }
            return "";
        }

        /// <summary>
        /// Builds address text from a Customer row. The full form has a name line, company,
        /// address, address2, city, a "State Zip" line, country, a blank line and the email.
        /// Compact drops the name, country and email. Empty fields are skipped, and Zip appears
        /// only with a non-empty State. Compact with Address "1 Main", City "Town", State "CA" and
        /// Zip "90000" gives "1 Main\r\nTown\r\nCA 90000".
        /// </summary>
        protected string formatDBAddressAsText(SqlDataReader reader, bool compact = false, string CRLF = "\r\n")
        {
            string sValue = string.Empty;
            string sAddrBit = string.Empty;
            String retval = Convert.ToString(reader["FirstName"]) + " " + Convert.ToString(reader["LastName"]) + CRLF;
            List<string> components = new List<string>();
            components.Add("Company");
            components.Add("Address");
            components.Add("Address2");
            components.Add("City");
            components.Add("State");
            components.Add("Country");

            if (compact)
            {
                retval = "";
                components.Remove("Country");
            }

            for (int i = 0; i < components.Count(); i++)
            {
                sValue = components[i];
                sAddrBit = Convert.ToString(reader[sValue]);
                if (sAddrBit.Length < 1) continue;
                retval = sValue == "State" ? retval + sAddrBit + " " + Convert.ToString(reader["Zip"]) + CRLF : retval + sAddrBit + CRLF;
            }
            if (!compact)
                retval = retval + CRLF + Convert.ToString(reader["EmailAddress"]) + CRLF;

            // Trim strips any leading or trailing characters found in CRLF, including the blank
            // line left when the email is empty.
            return retval.Trim(CRLF.ToCharArray());
        }
        /// <summary>
        /// Queues a row with an empty recipient and empty variables for each template whose id
        /// matches. It returns true once the insert completes, even if no template matched and no
        /// rows were added. Failures propagate as exceptions after the debug group is popped.
        /// </summary>
        public bool sendFeedback(long nTemplateID)
        {
            bool bRetval = false;

            this.debugGroup = "sendFeedback";

            Debug("Preparing to send feedback with TemplateID: " + nTemplateID.ToString());
            SqlCommand cmd = null;
            try
            {
                string sQuery = "INSERT INTO elvivan_mailer (mailto, mailweborder, mailtemplate, mailcreated,mailvariables,maillasthandler,maillaststatus,mailretries) " +
                    " SELECT '', @OrderID, templatefile, GETDATE(),'', 0, 0, 0 " +
                    " FROM elvivan_mailertemplates " +
                    " WHERE templateid=@TemplateID";

                cmd = new SqlCommand(sQuery, GWO.connection);
                cmd.Parameters.Add("@OrderID", SqlDbType.BigInt).Value = this.ID;
                cmd.Parameters.Add("@TemplateID", SqlDbType.BigInt).Value = nTemplateID;
                cmd.ExecuteNonQuery();

                Debug("SendFeedback insert query was successful!");
                bRetval = true;
            }
            finally
            {
                this.popDebugGroup();
            }
            return bRetval;
        }

        //Load a specifc TABLES.xml file into the parser
        public virtual void LoadTableXML(string sTableXMLFilePath)
        {
            tableXmlProperties.Clear();

            TableXML = new XmlDocument();
            TableXML.XmlResolver = null;
            TableXML.Load(sTableXMLFilePath);

            XmlNode properties = TableXML.DocumentElement.SelectSingleNode("PROPERTIES");
            if (properties != null)
            {
                foreach (XmlNode node in properties.ChildNodes)
                {
                    string propertyName = node.Attributes?.GetNamedItem("NAME")?.Value;
                    string propertyVal = string.Empty;
                    // Only PROPERTY children count. One with two or more child nodes takes the
                    // text of its VALUE child, which must exist. Otherwise the whole inner text is
                    // used: <PROPERTY NAME="x">abc</PROPERTY> yields "abc". A repeated NAME
                    // overwrites the earlier value.
                    if (node.Name == "PROPERTY")
                    {
                        if (node.ChildNodes.Count >= 2)
                        {
                            propertyVal = node.SelectSingleNode("VALUE").InnerText;
                        }
                        else
                        {
                            propertyVal = node.InnerText;
                        }
                        debug("parsed Tables.XML Config Property {0} => {1}", propertyName, propertyVal);
                        tableXmlProperties[propertyName] = propertyVal;
                    }
                }
            }

            debug("Parsing Completed. {0} properties parsed.", tableXmlProperties.Count);
        }

        // Given an Order ID => output a System.CObjectModel.ObservableCollection of Mail Templates (which we might use)
        public ObservableCollection<NScMailTemplate> GetCustomNScMailTemplates()
        {
            Debug("getCustomNScMailTemplates(" + ID.ToString() + ") is beginning...");

            SqlCommand cmd = null;
            SqlDataReader reader = null;
            try
            {
                Debug("getCustomNScMailTemplates() :EstablishSqlConnectionAndRun...");
                ObservableCollection<NScMailTemplate> Templates = new ObservableCollection<NScMailTemplate>();
                NScMailTemplate T = null;
                try
                {
                    string sSQL = "SELECT *, " +
                        "ISNULL((SELECT TOP 1 CASE WHEN templateid IS NULL THEN templatedescription ELSE templatedescription + ' (Already Sent)' END " +
                        " FROM elvivan_mailer  " +
                        " WHERE mailtemplate = templatefile " +
                        " AND mailweborder = @nOrderID), templatedescription) AS description " +
                        " FROM  elvivan_mailertemplates " +
                        " WHERE(elvivan_mailertemplates.templateallowmanual = 1)";

                    cmd = new SqlCommand(sSQL, GWO.connection);
                    cmd.Parameters.Add("@nOrderID", SqlDbType.BigInt).Value = ID;

                    Debug(sSQL);
                    reader = cmd.ExecuteReader();

                    if (reader.HasRows) Debug("HAS rows (order has been located)");
                    else Debug("No rows");

                    while (reader.Read())
                    {
                        Debug("Reading row " + reader["templateid"]);

                        //Create an NScale Mail Template
                        T = new NScMailTemplate();
                        // The cast requires templateid to be a SQL int.
                        T.ID = (int)reader["templateid"];
                        T.Filename = Convert.ToString(reader["templatefile"]);
                        T.Description = Convert.ToString(reader["description"]);
                        T.BaseDescription = Convert.ToString(reader["templatedescription"]);

                        Templates.Add(T);
                    }

                    reader.Close();
                    reader = null;
                }
                catch (Exception e)
                {
                    Debug("Hit explosion!!!" + e.Message);

                }
                return Templates;
            }
            finally
            {
                //Cleanup my friend
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        // Given an Order ID => output a WebOrder instance (for GWO)
        public static bool getOrderById(int nOrderId, string orderReferenceNumber = "")
        {
            ElriRiaWebOrder order = null;

            Debug("getOrderById(" + nOrderId.ToString() + ", " + orderReferenceNumber + ") is beginning...");

            SqlCommand cmd = null;
            SqlDataReader reader = null;
            try
            {
                Debug("getOrderById() :EstablishSqlConnectionAndRun...");
                try
                {
                    string sSQL = "";
                    if (orderReferenceNumber == string.Empty)
                        sSQL = "SELECT * from Exchange WHERE ID=@nOrderId";
                    else
                        sSQL = "SELECT * from Exchange WHERE Comment=@OrderReference";

                    cmd = new SqlCommand(sSQL, GWO.connection);

                    if (orderReferenceNumber == string.Empty)
                        cmd.Parameters.Add("@nOrderId", SqlDbType.Int).Value = nOrderId;
                    else
                        cmd.Parameters.Add("@OrderReference", SqlDbType.NVarChar).Value = orderReferenceNumber;
                    Debug(sSQL);
                    reader = cmd.ExecuteReader();
                    if (reader.HasRows) Debug("HAS rows (order has been located)");
                    else Debug("No rows");
                    if (reader.Read())
                    {
                        Debug("Reading row " + reader["ID"]);
                        order = new ElriRiaWebOrder();
                        // The cast requires ID to be a SQL int; any other type fails here and is
                        // reported as a parse error.
                        order.ID = (int)reader["ID"];
                        order.Date = Convert.ToDateTime(reader["DateCreated"]);
                        order.xml = Convert.ToString(reader["Data"]);
                        order.Comment = Convert.ToString(reader["Comment"]);
                    }
                    reader.Close();
                    reader = null;
                }
                catch (Exception e)
                {
                    GWOGlobal.error("Error Parsing WebOrder: " + e.Message, "GWO Error");
                    order = null;
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            if (order != null)
            {
                if (GWOGlobal.CurrentWebOrder.ID != order.ID)
                {
                    return GWOGlobal.CurrentWebOrder.Assign(order);
                }
                else
                    return true;
            }
            else
            {
                GWOGlobal.CurrentWebOrder.ID = 0;
                return false;
            }
        }
        //Refresh the reason code cache
        public void reloadReasonCodes()
        {
            this.debugGroup = "reasonCodes";
            SqlCommand cmd = null;
            SqlDataReader reader = null;
            this.reasonCodes.Clear();
            try
            {
                string strCmd = "SELECT ID,Code,Description FROM ReasonCode WHERE[Type] = 0 ORDER BY Description";
                cmd = new SqlCommand(strCmd, GWO.connection);
                reader = cmd.ExecuteReader();

                while (reader.Read())
                    this.reasonCodes.Add(reader["ID"].ToString(), reader["Description"].ToString());
            }
            finally
            {
                if (reader != null) reader.Close();
                this.popDebugGroup();
            }

        }

        //Creates an index on a table that has none yet
        protected static void addTableIndex(string tableName, string indexColumns, string indexName)
        {
            string sSQL = "IF NOT EXISTS (SELECT * FROM dbo.sysobjects WHERE  id = object_id(N'[" + tableName + "]') AND OBJECTPROPERTY(id, N'TableHasIndex') = 1) CREATE INDEX\tPK_" + tableName + "_" + indexName + " ON \t[" + tableName + "] (" + indexColumns + ")";
            ExecCommand(sSQL);
        }

        //Adds a primary key to a table that has none yet
        protected static void addPrimaryKey(string tableName, string columnName)
        {
            string sSQL = "IF NOT EXISTS (SELECT * FROM dbo.sysobjects WHERE  id = object_id(N'[" + tableName + "]') AND OBJECTPROPERTY(id, N'TableHasPrimaryKey') = 1) ALTER TABLE " + tableName + " ADD CONSTRAINT\tPK_" + tableName + " PRIMARY KEY CLUSTERED\t(" + columnName + ") ON [PRIMARY]";
            ExecCommand(sSQL);
        }

        //Creates the settings table if it does not exist
        protected static void initialize()
        {
            if (GWO.connection == null || GWO.connection.State == ConnectionState.Closed)
                throw new Exception("database must be connected before it can be initialized");

            string sSQL = "if NOT exists (select * from dbo.sysobjects where id = object_id(N'[elriria_gwosettings]') and OBJECTPROPERTY(id, N'IsUserTable') = 1)         CREATE TABLE[dbo].[elriria_gwosettings] ( [key] [nvarchar](50) NOT NULL, [value] [nvarchar](50) NOT NULL default '1', CONSTRAINT[PK_elriria_gwosettings] PRIMARY KEY CLUSTERED ([key] ASC )WITH(PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) )";
            ExecCommand(sSQL);
        }

        public static void Debug(string s)
        {
            GWOGlobal.debug(s);
        }

        //Executes a simple SQL Statement
        public static void ExecCommand(string cmdText)
        {
            Debug("execCommand(" + cmdText + ") is beginning...");

            SqlCommand cmd = null;
            try
            {
                Debug("execCommand() :EstablishSqlConnectionAndRun...");

                cmd = new SqlCommand(cmdText, GWO.connection);

                Debug("SqlCommand(): " + cmdText);

                cmd.ExecuteNonQuery();

                Debug("reader()");
            }
            finally
            {

            }
        }
    }
}
