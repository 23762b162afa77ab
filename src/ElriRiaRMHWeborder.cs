/*
 * Imports a web order into the point-of-sale transaction reached through GWO. It finds or creates
 * the customer row in SQL Server, copies billing fields onto it, attaches the customer and any
 * ship-to address to the transaction, then adds line items, a shipping charge and tender amounts.
 * ImportOrder drives this order of steps: it initializes the transaction, sets its type, calls
 * updateCustomerDetails on the current web order, sets the reference and comment, applies
 * transaction-level no-tax when needed, adds each item, and adds shipping last. All SQL runs on
 * the shared GWO.connection, and each reader is closed in a finally block. FieldLengths caches
 * Customer column limits for sanitizeFieldValue, and ItemQuantityHashTable carries per-item
 * quantities across AddItem calls so that later lines of the same order see less stock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Configuration;
using System.Linq;
using System.Xml;
using RetailHero.POS.Core.Shared.Contracts.Models;
using RetailHero.POS.Core.Shared.Enumerations;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows;
using System.Windows.Threading;


namespace ValleRio
{

    /// <summary>
    /// Overrides the base web order's customer matching, customer update, ship-to assignment, item
    /// adding, transaction type and tender population, working against the store database and the
    /// current transaction.
    /// </summary>
    public class ElriRiaRMHWeborder : ElriRiaWebOrder
    {

        /// <summary>
        /// Passed by AddItem to setTransactionType when stock runs short; the switch there maps 4
        /// to TXNType.BackOrder.
        /// </summary>
        private const int TXN_TYPE_BACKORDER = 4;
        private const string NSC_EDITION_HQ = "RMHHQ";

        #region Add our customer

        /// <summary>
        /// Returns the AccountNumber of the first Customer row whose DBCustomerMatchingField column
        /// equals MatchingFieldValue. It returns null when the value is empty or when no row
        /// matches. Only one row is read, so if several customers share the value, the row order
        /// the database returns decides which one wins.
        /// </summary>
        override protected string getAccountNumberByMapping()
        {
            // Null is the "no match" result that PerformCustomerMatching and updateCustomerDetails
            // test for.
            string sMatchingAccountNumber = null;
            // An empty matching value skips the query entirely and leaves the result null.
            if (MatchingFieldValue != String.Empty)
            {
                debug("We are matching using {0} which has the value of {1}",DBCustomerMatchingField,MatchingFieldValue);
                var sSQL = getAccountSQLByAccountNumber();
                debug("Match SQL is {0}",sSQL);

                SqlDataReader dr = null;
                try
                {
                    // The column name is built into the text by getAccountSQLByAccountNumber,
                    // while the value is bound as the @sMatchingField NVarChar parameter.
                    var sqlCmd = new SqlCommand(sSQL, GWO.connection);
                    sqlCmd.Parameters.Add("@sMatchingField", System.Data.SqlDbType.NVarChar).Value = MatchingFieldValue;
                    dr = sqlCmd.ExecuteReader();
                    if (dr.HasRows && dr.Read())
                    {
                        sMatchingAccountNumber = dr["AccountNumber"].ToString();
                        debug("Found a matching customer, account number of match is: {0}", sMatchingAccountNumber);
                    }
                    else
                    {
                        debug("Could not locate a matching customer");
                    }
                }
                finally
                {
                    // dr stays null if the command throws before ExecuteReader returns, hence the
                    // null check before Close.
                    if (dr != null) dr.Close();
                }
            }
             return sMatchingAccountNumber;
        }

        /// <summary>
        /// When there is no account node, or the mapping lookup finds nothing, this fills
        /// CustomerList with candidate customers. Otherwise it takes AccountNumber straight from
        /// the node's text. The candidate branch does not assign AccountNumber, so the final null
        /// check relies on whatever value it already holds.
        /// </summary>
        override protected void PerformCustomerMatching(XmlNode xAccountNode)
        {
            // Cleared first so candidates from an earlier search never mix with this one.
            CustomerList.Clear();
            // Because || short-circuits, the mapping query runs only when xAccountNode is
            // non-null, and its account number is used only as a null test.
            if (xAccountNode == null || (getAccountNumberByMapping() == null)) {
                SqlDataReader reader = null;
                try
                {
                    string sSQL = getSelectCustomerSQL();
                    var icmd = new SqlCommand(sSQL, GWO.connection);
                    // A parameter is added only for each placeholder found in the SQL text, so the
                    // same code serves whichever query getSelectCustomerSQL returns. A placeholder
                    // left without a parameter would make ExecuteReader fail.
                    if (sSQL.IndexOf("@EmailAddress") > -1) icmd.Parameters.Add("@EmailAddress", System.Data.SqlDbType.NVarChar).Value = EmailAddress;
                    // Both phone placeholders get the same value, transformed by
                    // PhoneNumberToFuzzyLikeMatch.
                    if (sSQL.IndexOf("@PhoneNumber") > -1) icmd.Parameters.Add("@PhoneNumber", System.Data.SqlDbType.NVarChar).Value = PhoneNumberToFuzzyLikeMatch(PhoneNumber);
                    if (sSQL.IndexOf("@PhoneNumber2") > -1) icmd.Parameters.Add("@PhoneNumber2", System.Data.SqlDbType.NVarChar).Value = PhoneNumberToFuzzyLikeMatch(PhoneNumber);
                    // Last name and zip are bound only as a pair, when both placeholders appear in
                    // the text.
                    if (sSQL.IndexOf("@LastName") > -1 && sSQL.IndexOf("@Zip") > -1)
                    {
                        icmd.Parameters.Add("@LastName", System.Data.SqlDbType.NVarChar).Value = LastName;
                        icmd.Parameters.Add("@Zip", System.Data.SqlDbType.NVarChar).Value = Zip;
                    }

                    reader = icmd.ExecuteReader();
                    while (reader.Read())
                    {
                        // Each result row becomes one CustomerSummary. Its address is flattened
                        // into a single comma-separated line by formatDBAddressAsText.
                        var _customer = new CustomerSummary();
                        debug("Reading row " + reader["ID"]);
                        _customer.ID = Convert.ToInt64(reader["ID"]);
                        _customer.customerName = Convert.ToString(reader["FullName"]);
                        _customer.address = formatDBAddressAsText(reader, true, ", ");
                        _customer.emailAddress = Convert.ToString(reader["EmailAddress"]);
                        _customer.phoneNumber = Convert.ToString(reader["PhoneNumber"]);
                        _customer.AccountNumber = Convert.ToString(reader["AccountNumber"]);
                        CustomerList.Add(_customer);
                    }
                    debug("Customer Row Count is " + CustomerList.Count.ToString());
                }
                finally
                {
                    if (reader != null) reader.Close();
                }
            }
            else
            {
                // An account node that mapped to an existing customer supplies the account number
                // directly as its element text.
                AccountNumber = XMLUtils.getElementContent(xAccountNode);            
            }
            debug("Account Number after configuration = '{0}'", AccountNumber);
            // The group is popped before the null check, so it is unwound even when the method
            // throws below.
            popDebugGroup();
            if (AccountNumber == null)
                throw new Exception("Unable to determine account number for customer!");
        }

        /// <summary>
        /// Asks SQL Server whether Customer has an EncryptedPassword column. COL_LENGTH yields NULL
        /// for a missing column, and the CASE turns the answer into 1 or 0. Query and conversion
        /// errors are logged and reported as false. The check runs on every read of the property;
        /// nothing is cached.
        /// </summary>
        public bool HasEncryptedPasswordField
        {
            get
            {
                debug("HasEncryptedPasswordField begins");
                SqlDataReader dr = null;
                try
                {
                    try {
                        var s = "SELECT (CASE WHEN COL_LENGTH('Customer', 'EncryptedPassword') IS NOT NULL THEN 1 ELSE 0 END)";
                        var icmd = new SqlCommand(s, GWO.connection);
                        dr = icmd.ExecuteReader();
                        if (dr.Read())
                        {
                            debug("HasEncryptedPasswordField = {0} ", dr[0].ToString());
                            return Convert.ToInt32(dr[0].ToString()) > 0;
                        }
                    } catch(Exception e) {
                        debug("HasEncryptedPasswordField ERROR! {0}",e.Message);
                    }
                    // Reached when the query returned no row or when an exception was caught
                    // above.
                    debug("HasEncryptedPasswordField: Could not locate result!?");
                    return false;
                }
                finally
                {
                    if (dr != null) dr.Close();
                }
            }
        }

        /// <summary>
        /// Maps an HQID to the local Item.ID, returning 0 when no Item row carries that HQID.
        /// AddItem then passes this value on to Item_GetByID. If several rows share the HQID, the
        /// first one read is used.
        /// </summary>
        public int GetItemIDFromHQID(long itemHQID)
        {
            debug("GetItemIDFromHQID({0})",itemHQID);
            SqlDataReader dr = null;
            try
            {
                var sSQL = "SELECT ID FROM Item WHERE HQID=@HQID";
                var icmd = new SqlCommand(sSQL, GWO.connection);
                icmd.Parameters.Add("@HQID", System.Data.SqlDbType.BigInt).Value = itemHQID;
                dr = icmd.ExecuteReader();
                if (dr.Read())
                {
                    debug("GetItemIDFromHQID({0}) = {1} ", itemHQID, dr["ID"].ToString());
                    return Convert.ToInt32(dr["ID"].ToString());
                }
                debug("GetItemIDFromHQID({0}) ERROR! Could not locate Item.ID!", itemHQID);
                return 0;
            }
            finally
            {
                if (dr != null) dr.Close();
            }
        }

        override protected string getAccountSQLByAccountNumber()
        {
            return "SELECT AccountNumber FROM Customer WHERE " + DBCustomerMatchingField + "=@sMatchingField ";
        }

        /// <summary>
        /// Null until FieldLengths is first read; after that the same dictionary is reused for the
        /// life of this object, so later column changes go unseen.
        /// </summary>
        private Dictionary<string,Int64> _fieldLengths=null;
        /// <summary>
        /// Reads the Customer table's text-type columns (the xtype list) from syscolumns joined to
        /// sysobjects. It stores each stored length halved as the character limit; for example, a
        /// length of 60 is cached as 30. Keys compare case-insensitively, so "firstname" and
        /// "FirstName" hit the same entry. The dictionary is assigned before the query runs, so if
        /// the query throws, later reads get the partial or empty cache instead of a retry.
        /// </summary>
        protected Dictionary<string, Int64> FieldLengths
        {
            get
            {
                if (_fieldLengths != null) return _fieldLengths;
                _fieldLengths = new Dictionary<string, Int64>(StringComparer.OrdinalIgnoreCase);
                SqlDataReader dr = null;
                debug("Building FieldName Length cache...");
                try
                {
                    var sSQL = "select syscolumns.name, syscolumns.length/2 as length FROM " 
                    + "syscolumns INNER JOIN sysobjects ON sysobjects.id = syscolumns.id WHERE sysobjects.name IN('Customer') AND syscolumns.xtype IN (231,167,175,239)";
                    var icmd = new SqlCommand(sSQL, GWO.connection);
                    dr = icmd.ExecuteReader();
                    while (dr.Read())
                    {
                        debug("Found column {0} with a max lenth of ", dr["name"].ToString(), Convert.ToInt64(dr["length"].ToString()));
                        _fieldLengths[dr["name"].ToString()] = Convert.ToInt64(dr["length"].ToString());
                    }
                } finally
                {
                    debug("DONE with building cache");
                    if (dr != null) dr.Close();
                }
                return _fieldLengths;
            }
        }


        /// <summary>
        /// Resolves the account number (a mapped match, the given value, or a newly created
        /// account) and makes sure a Customer row exists. It then updates that row from
        /// BillingAddress in one UPDATE built over XMLToDBDict. Finally it attaches the customer to
        /// the transaction and, when the order ships elsewhere, sets up the ship-to. The row must
        /// exist before the UPDATE, and the transaction customer must be set before
        /// assignShippingAddress reads GWOtransaction.Customer.
        /// </summary>
        public override void updateCustomerDetails(string sAccountNumber)
        {

            // Opens the "customer" debug group that the final popDebugGroup closes.
            debugGroup = "customer";
            debug("updateCustomerDetails begins, provided account number is '{0}'", sAccountNumber);


            SqlCommand icmd = null;

            // The mapping lookup is tried only when matching uses a field other than
            // AccountNumber. A null account number also passes the second test. A match replaces
            // the value that was passed in.
            if (DBCustomerMatchingField != "AccountNumber" && sAccountNumber != String.Empty)
            {
                var sMatchingAccountNumber = getAccountNumberByMapping();
                if (sMatchingAccountNumber != null)
                {
                    sAccountNumber = sMatchingAccountNumber;
                    debug("Found a matching customer, account number of match is: {0}", sAccountNumber);
                }
                else
                {
                    debug("Could not locate a matching customer, using account number: {0}", sAccountNumber);
                }
            }

            if (sAccountNumber == String.Empty)
                Debug("sAccountNumber = String.Empty");
            else if (sAccountNumber == null)
                Debug("sAccountNumber = NULL");
            else
                debug("sAccountNumber = {0}", sAccountNumber);

            Debug("Checking to see if we have an account number yet...");

            // Null and empty both lead to a new customer created through the transaction, whose
            // account number is used from here on.
            if (string.IsNullOrEmpty(sAccountNumber))
            {
                sAccountNumber = GWOtransaction.Customer_CreateNewCustomerWithAccountNumber().AccountNumber;
                AccountNumber = sAccountNumber;
            }
            else
            {
                debug("We do, so using provided account number {0}", sAccountNumber);
                AccountNumber = sAccountNumber;
            }

            // This can only fire if the newly created customer came back with an empty account
            // number, since every other branch above sets AccountNumber from a non-empty value.
            if (AccountNumber == String.Empty)
                throw new Exception("Unable to figure out AccountNumber for customer!");

            debug("configureCustomer(): sAddCustSQL with AccountNumber: {0}", AccountNumber);
            // The insert runs only when no row has this account number, so re-importing the same
            // account updates the existing row instead of adding a duplicate. GlobalCustomer is
            // written only on insert, so an existing row keeps its flag.
            var sAddCustSQL = " IF NOT EXISTS(SELECT ID FROM Customer WHERE AccountNumber=@sAccountNumber1) ";
            sAddCustSQL += " INSERT INTO Customer (AccountNumber, GlobalCustomer) VALUES (@sAccountNumber2, @nGlobalCustomer) ";
            icmd = new SqlCommand(sAddCustSQL, GWO.connection);
            icmd.Parameters.Add("@sAccountNumber1", System.Data.SqlDbType.NVarChar).Value = AccountNumber;
            icmd.Parameters.Add("@sAccountNumber2", System.Data.SqlDbType.NVarChar).Value = AccountNumber;
            icmd.Parameters.Add("@nGlobalCustomer", System.Data.SqlDbType.Bit).Value = SettingEnabled("EnableGlobalCustomers", isHQEdition);
            icmd.ExecuteNonQuery();

            // Starts with a no-op assignment so each later column can be appended with a leading
            // comma. icmd is reused, so @sAccountNumber1 and @sAccountNumber2 from the insert
            // serve for the SET and the WHERE.
            string sUpdCustomerSQL = "UPDATE Customer SET AccountNumber=@sAccountNumber1 ";

            string sFieldName = String.Empty;
            // The password is written only when the column exists and an XML field name is
            // configured.
            if (HasEncryptedPasswordField && XMLCustomerPasswordField.Length > 0)
            {
                // Read from the child of the billing address node named by
                // XMLCustomerPasswordField.
                var sEncPassword = XMLUtils.getElementContent(XMLUtils.getFirstChildByName(BillingAddressNode, XMLCustomerPasswordField));
                // Values shorter than 59 characters are left out, so the stored password stays
                // untouched.
                if (sEncPassword.Length >= 59)
                {
                    debug("Setting EncryptedPassword from '{0}' to {1} char value ", XMLCustomerPasswordField, sEncPassword.Length);
                    sUpdCustomerSQL += ",EncryptedPassword=@EncryptedPassword";
                    icmd.Parameters.Add("@EncryptedPassword", System.Data.SqlDbType.NVarChar).Value = sanitizeFieldValue("EncryptedPassword", sEncPassword);
                }
            }


            Debug("Updating customer details..");
            // Each value of XMLToDBDict serves as both the column name and the parameter name. For
            // example, "City" appends ",City=@City" and binds the billing city.
            foreach (string sAddressKey in XMLToDBDict().Values)
            {
                sFieldName = sAddressKey;
                if (BillingAddress.ContainsKey(sAddressKey))
                {
                    // don't set blank .. this will blank out customer fields that are filled in when a name is provided but no address is provided
                    if ((sAddressKey.StartsWith("Custom") && !string.IsNullOrWhiteSpace(BillingAddress[sAddressKey])) || (!sAddressKey.StartsWith("Custom") && BillingAddress[sAddressKey] != null))
                    {
                        // Reached for fields starting with "Custom" that hold non-blank text, and
                        // for any other field that is non-null. An empty string therefore still
                        // overwrites a non-Custom column.
                        debug("Setting {0} to '{1}'", sFieldName, BillingAddress[sAddressKey]);
                        sUpdCustomerSQL = sUpdCustomerSQL + "," + sFieldName + "=@" + sFieldName;
                        // sanitizeFieldValue cuts the value to the column limit and trims it
                        // before it is bound.
                        icmd.Parameters.Add("@" + sFieldName, System.Data.SqlDbType.NVarChar).Value = sanitizeFieldValue(sAddressKey, BillingAddress[sAddressKey]);
                    }
                    else
                    {
                        debug("NOTICE: skipping population of {0} field because it's null or empty", sAddressKey);
                    }
                }
                else
                {
                    // Mapped columns that have no billing-address key are left out of the UPDATE.
                    debug("WARNING: skipping invalid billing address field {0}", sAddressKey);
                }
            }


            // The WHERE uses the second account-number parameter, bound earlier to the same value
            // as the first.
            sUpdCustomerSQL += " WHERE AccountNumber=@sAccountNumber2";
            icmd.CommandText = sUpdCustomerSQL;
            Debug("reader():" + sUpdCustomerSQL);
            icmd.ExecuteNonQuery();

            debug("Assigning customer to transaction using Account Number '{0}'", AccountNumber);
            // Reloaded by account number after the UPDATE, so the transaction receives the stored
            // values.
            ICustomer _customer = GWOtransaction.Customer_Get(AccountNumber);
            if (_customer != null)
            {
                GWOtransaction.Customer_Add(_customer, false);
            }
            else
            {
                error(@"Unable to LOCATE customer!", "GWO Error");
            }
            try
            {
                try
                {
                    // The "shipping" group is popped in the finally block; the "customer" group is
                    // popped after it.
                    debugGroup = "shipping";
                    if (hasShippingAddress())
                    {
                        Debug ("Seeming that we're shipping to an alternative address...");
                        // A customer with no ship-to rows first gets one copied from its own name
                        // and address, which is made primary. Both statements run as one batch, so
                        // @@IDENTITY refers to the ShipTo row just inserted. The order's shipping
                        // address is assigned after that.
                        if (_customer.ShippingAddressCollection.Count==0)
                        {
                            var upsertCmd= "INSERT INTO ShipTo (CustomerID,Name,Company,Address,Address2,City,State,Country,Zip,PhoneNumber,FaxNumber,EmailAddress) " +
                            " SELECT id,FirstName+' '+LastName,Company,Address,Address2,City,State,Country,Zip,PhoneNumber,FaxNumber,EmailAddress " +
                            " FROM customer WHERE customer.id=" + _customer.ID.ToString() +
                            "; UPDATE customer SET primaryshiptoid=@@IDENTITY WHERE id=" + _customer.ID.ToString();
                            ExecCommand(upsertCmd);
                        }
                        // Passing true lets assignShippingAddress create a new address when no
                        // saved one matches.
                        assignShippingAddress(ShippingAddress, true);
                    }
                } catch (Exception e)
                {
                    // Failures while setting the ship-to are shown in a message box, and the
                    // import carries on.
                    MessageBox.Show("Unable to set customer - check the account exists. Error was: " + e.Message,"Customer Error");
                }
            }
            finally
            {
                popDebugGroup();
            }
            popDebugGroup();
        }

        /// <summary>
        /// Truncates the value to the cached limit when the field is a known Customer text column,
        /// then trims it; unknown names are only trimmed. For example, a 40-character value for a
        /// 30-character column keeps its first 30 characters. Trimming after the cut can leave the
        /// result shorter than the limit. sValue must not be null, because Length and Trim are
        /// called on it.
        /// </summary>
        protected string sanitizeFieldValue(string sFieldName, string sValue)
        {
            if (FieldLengths.ContainsKey(sFieldName))
            {
                var nMaxLength = FieldLengths[sFieldName];
                if (sValue.Length > nMaxLength)
                {
                    debug("WARNING: Field {0} will be TRUNCATED to {1} chars (was originally {2} chars)", sFieldName, nMaxLength, sValue.Length);
                    sValue = sValue.Substring(0, (int)nMaxLength);
                }
            }
            return sValue.Trim();
        }

        /// <summary>
        /// Searches the transaction customer's saved addresses for one whose Company, Address,
        /// Address2, City, State, Country and Zip all equal the given values with case-sensitive
        /// ==; the first match supplies the ID. With no match and bCreateIfCannotMatch set, it
        /// creates, fills, saves and sets a new ship-to. Address must contain all seven keys, or
        /// the indexer throws KeyNotFoundException.
        /// </summary>
        protected override void assignShippingAddress(Dictionary<string, string> Address, bool bCreateIfCannotMatch)
        {
            var nShippingID = 0;

            debug("Looking for match of shipping address in ShippingAddressCollection first..");
            debug("ShippingAddressCollection count is: {0}",GWOtransaction.Customer.ShippingAddressCollection.Count());
            foreach (IShippingAddress s in GWOtransaction.Customer.ShippingAddressCollection)
            {
                if (Address["Company"] == s.Company
                    && Address["Address"] == s.Address
                    && Address["Address2"] == s.Address2
                    && Address["City"] == s.City
                    && Address["State"] == s.State
                    && Address["Country"] == s.Country
                    && Address["Zip"] == s.Zip)
                {
                    nShippingID = s.ID;
                    Debug("Checking address in shipping collection for match: TRUE");
                    break;
                }
                else
                {
                    Debug("Checking address in shipping collection for match: false");
                }
            }

            // A new address is created only when nothing matched and the caller asked for
            // creation.
            if (nShippingID == 0 & bCreateIfCannotMatch)
            {
                Debug("Looks like a new shipping address man");
                var shippingAddress = GWOtransaction.ShippingAddress_Create(GWOtransaction.Customer);
                debug("ShippingAddressCollection count is: {0}", GWOtransaction.Customer.ShippingAddressCollection.Count());
                Debug("configureCustomer(): Adding shipping address");
                shippingAddress.Address = Address["Address"];

                System.Reflection.PropertyInfo pi = null;

                // more dynamic, no need for a collection of fields!
                foreach (KeyValuePair<string, string> p in Address)
                {
                    // Each key is tried as a property name on the new address object, and keys
                    // with no such property are skipped. A new field then only needs a key spelled
                    // like its property. Values are strings, so a matched property must accept a
                    // string.
                    pi = shippingAddress.GetType().GetProperty(p.Key);
                    if (pi != null)
                    {
                        debug("Assigning Shipping Address {0} => {1}", p.Key, p.Value);
                        pi.SetValue(shippingAddress, p.Value);
                    }
                    else
                    {
                        debug("SKIPPING assignment of Shipping Address {0} since it's not valid", p.Key);
                    }
                }
                Debug("Preparing to add shipping address to ShippingAddressCollection ");
                if (GWOtransaction.ShippingAddress_Save(shippingAddress))
                {
                    Debug("Shipping address saved OK!");
                }
                else
                {
                    Debug("Shipping address FAILED to save!");
                }
                debug("ShippingAddressCollection count is: {0}", GWOtransaction.Customer.ShippingAddressCollection.Count());                
                // customer is the transaction's current customer, read through the property below.
                // It is added again by ID between the save and Customer_SetShipTo.
                debug("Setting customer AGAIN to workaround shipto bug, using customer.id {0}",customer.ID);
                GWOtransaction.Customer_Add(customer.ID, false);
                debug("ShippingAddressCollection count is: {0}", GWOtransaction.Customer.ShippingAddressCollection.Count());
                GWOtransaction.Customer_SetShipTo(shippingAddress);
                
                // Read after the save, so this is the stored address's ID.
                nShippingID = shippingAddress.ID;
                Debug("Shipping Address ID is : " + nShippingID.ToString());
            }            

            // A positive ID comes either from a match or from a created address. The return value
            // of ShippingAddress_GetByID is not used.
            if (nShippingID > 0)
            {
                Debug("Obtaining Shipping Address by ID " + nShippingID.ToString());
                GWOtransaction.ShippingAddress_GetByID(nShippingID);
                Debug("Assigned Shipping Address OK!");
            }
            else
            {
                Debug ("No Shipping Address to assign so movin' on!");
            }
        }                

        public override void ImportOrder(string sAccountNumber)
        {
            Debug("Setting dashboard visibility first..");
            // The dashboard is hidden before the transaction is initialized.
            GWO.SetDashboardVisibility(false);
            Debug ("dashboard visibility set, initializing txn..");
            GWOtransaction.Init(false,null);
            Debug("txn initialized..");
            // A missing setting gives 0, which the switch in setTransactionType does not list, so
            // the transaction falls back to Sale.
            int txntype = SettingInt("DefaultTransactionType", 0);
            debug("DefaultTransactionType is {0}", txntype);
            setTransactionType(txntype);
            // Called through GWOGlobal.CurrentWebOrder rather than this, so the update runs on
            // whichever object is the current web order.
            GWOGlobal.CurrentWebOrder.updateCustomerDetails(sAccountNumber);
            
            debug("Assigning reference number: {0}", Comment);
            // Comment becomes the reference number; customer notes come separately from Comments
            // below.
            GWOtransaction.Transaction_ReferenceNumber = Comment;


            Debug("Setting Order Comment..");
            // Only the first customer comment becomes the transaction comment; any later ones are
            // ignored.
            foreach (OrderComment c in Comments)
            {
                if (c.isCustomerComment)
                {
                    debug("FOUND customer comment: {0}", c.content);
                    GWOtransaction.Transaction_Comment = c.content;
                    break;
                }
                else
                {
                    debug("Not a customer comment: {0}", c.content);
                }
            }
            // With a tax service or a tax-exempt customer, tax is removed for the whole
            // transaction before items are added. AddItem and AddShippingCharge apply the same
            // test to keep item tax off.
            if (GWOGlobal.CurrentWebOrder.usingTaxCalculationService || GWOtransaction.Customer.TaxExempt)
            {
                // do this now to stop larger order tax issues.
                GWOtransaction.ItemTax_ApplyNoTaxForTransaction();
            }

            debugGroup = "items";
            Debug("Adding Items");
            // Cleared so that AddItem's per-item consumed quantities start from zero for this
            // order.
            ItemQuantityHashTable.Clear();   // clear out the array
            foreach (LineItem i in Items)
            {
                AddItem(i);
            }
            popDebugGroup();
                   
            // Added after the items, with ShippingMethodName as its description.
            AddShippingCharge(TotalShipping,ShippingMethodName);
            popDebugGroup();
        }


        /// <summary>
        ///     Sets the transaction type
        /// </summary>
        public override void setTransactionType(int txnType)
        {
            // Maps 1 to 4 onto Sale, WorkOrder, Quote and BackOrder; any other value keeps Sale.
            // The type is left alone when the transaction is a Refund, or when it is already
            // BackOrder and BackOrder or WorkOrder is requested. For example, AddItem requests 4
            // for each short item: the first call turns Sale into BackOrder, and later calls
            // change nothing. A later request for Sale or Quote would still replace BackOrder.
            TXNType _txnType = TXNType.Sale;
            switch (txnType)
            {
                case 1:  _txnType = TXNType.Sale; break;
                case 2:  _txnType = TXNType.WorkOrder; break;
                case 3:  _txnType = TXNType.Quote; break;
                case 4:  _txnType = TXNType.BackOrder; break;
            }

            if (!((_txnType == TXNType.BackOrder || _txnType == TXNType.WorkOrder) && GWOtransaction.Transaction_TransactionType == (TransactionType)TXNType.BackOrder)
                && !(GWOtransaction.Transaction_TransactionType == (TransactionType)TXNType.Refund)
                )
            {
                GWOtransaction.Transaction_TransactionType = (TransactionType)_txnType;
            }
        }
        

        #endregion Add our customer

        #region handle payment tenders

        /// <summary>
        ///     Populates tenders
        /// </summary>
        public override void populateTenders() 
        {
            // Spreads the transaction total over the tenders. Each Tender sibling with a positive
            // id puts its XML amount on the matching tender entry and subtracts it from a running
            // balance. The tender named by the credit card node's tenderid then gets whatever
            // remains; for example, a total of 100.00 with one Tender of 30.00 leaves 70.00 on the
            // card. The loop advances TenderNode until it is null, so a second call finds no
            // Tender nodes.
            debugGroup = "tenders";
            Debug("populateTenders(): BEGINNING");
            debug("Num Tenders is {0}",GWOtransaction.TenderEntryCollection.Count());

            // A refund total is negative and stays negative as amounts are subtracted.
            decimal nBal = GWOtransaction.Transaction_Total;
            debug("Starting off with remaining balance of {0}", nBal);
            debug("Total: {0}", GWOtransaction.Transaction_Total);
            debug("TotalTendered: {0}", GWOtransaction.Transaction_TotalTendered);
            debug("TotalWillBeTendered: {0}", GWOtransaction.Transaction_TotalWillBeTendered);

            // Pay with tenders
            int tid = 0;
            ITenderEntry te = null;
            while (TenderNode != null)
            {
                if (TenderNode.Name == "Tender")
                {
                    // get tender and populate amount
                    // if we has multiple tenders we need to use the Tender ID as a look up key
                    tid = XMLUtils.XMLAttribAsInt(TenderNode, "id", 0);
                    // Tender elements without a positive id are skipped, though TenderNode still
                    // advances.
                    if (tid > 0)
                    {
                        debug("Multiple tenders found .. looking for Tender ID: {0}",tid);
                        te = getTenderByTenderID(tid);
                        // Parsed with the invariant culture, so "12.50" reads the same on any
                        // machine locale.
                        decimal nAmount = Convert.ToDecimal(XMLUtils.getElementContent(TenderNode), CultureInfo.InvariantCulture);
                        // Both branches assign the same amount; only the log text differs.
                        if (nBal < 0)
                        {
                            te.Amount = nAmount;
                            debug("REFUND! Setting voucher Amount to {0}",nAmount);
                        } else
                        {
                            te.Amount =nAmount;
                            debug("NON REFUND! Setting voucher Amount to {0}", nAmount);
                        }

                        nBal = nBal - nAmount;
                        // A non-empty cardnumber becomes the serial number. For voucher tenders it
                        // also becomes the voucher number, is shown to the user and is copied to
                        // the clipboard.
                        var sVoucherCode = XMLUtils.XMLAttribAsStringLiteral(TenderNode, "cardnumber", string.Empty);
                        if (sVoucherCode.Length > 0)
                        {
                            debug("We have a cardnumber for this tender...{0}", sVoucherCode);
                            te.SerialNumber = sVoucherCode;
                            if (te.IsVoucherTender) {
                                te.VoucherNumber = sVoucherCode;
                                debug("IsVoucherTender is true!");
                                MessageBox.Show(string.Format("Voucher with code '{0}' is associated with this WebOrder.  For your convenience this code has been copied to the clipboard. You may paste it in subsequent dialogs using CTRL+V.", sVoucherCode),"Voucher Information",System.Windows.MessageBoxButton.OK,System.Windows.MessageBoxImage.Information);
                                Clipboard.SetText(sVoucherCode);
                            } else {
                                debug("IsVoucherTender is false so skipped voucher routines.");
                            }
                        }
                    }
                }
                TenderNode = TenderNode.NextSibling;
            }

            // assume last tender uses remaining balance
            tid = XMLUtils.XMLAttribAsInt(CreditCardNode, "tenderid", 0);
            debug("CreditCard Tender ID from XML is {0} ",tid);
            te = getTenderByTenderID(tid);

            if (te != null) {                
                debug("Setting TenderID {0} for CreditCard node to {1}", te.TenderID, nBal);
                te.Amount = nBal;
            }
            popDebugGroup();
        }

        #endregion handle payment tenders

        /// <summary>
        /// Returns the first tender entry with this TenderID, or null for a non-positive ID or no
        /// match. The Where query is enumerated again by each Count call and by First.
        /// </summary>
        public ITenderEntry getTenderByTenderID(int TenderID)
        {
            if (TenderID <= 0) return null;
            var foundTenders = GWOtransaction.TenderEntryCollection.Where(t => t.TenderID == TenderID);
            debug("Searching for Tender with TenderID {0}, matching number of matching tenders is {1}", TenderID, foundTenders.Count());
            if (foundTenders.Count() > 0)
                return foundTenders.First();
            return null;
        }


        /// <summary>
        /// Read through on every access, so it always reflects the transaction's current customer.
        /// </summary>
        protected ICustomer customer {
            get { return GWO.Transaction.Customer; }
        }

        /// <summary>
        /// Read through on every access, so it follows whatever transaction GWO currently holds.
        /// </summary>
        protected ITransaction GWOtransaction
        {
            get { return GWO.Transaction; }
        }
        /// <summary>
        ///     Adds each item from order line to the GWO transaction
        /// </summary>
        /// <param name="item">Line item to add</param>

        public override void AddItem(LineItem item)
        {
            // Finds the item, splits the ordered quantity into sold and back-ordered parts when
            // back orders are on, and adds it to the transaction. It then sets description, price,
            // lookup code, comment, discount reason and tax. Failures are reported through error()
            // and that item is skipped. Any exception is caught here, so ImportOrder goes on to
            // the next line.
            debug("Adding Item: {0}", item.ToString());
            try
            {
                long item_id;
                // Add items by Item HQID
                var NSHQweborder = (ElriRiaRMHWeborder)GWOGlobal.CurrentWebOrder;

                IItem ptItemCore = null;
                if(NSHQweborder.locateItemsByILC) {
                    debug("Locating item by ILC '{0}' ... ",item.ItemLookupCode);
                    ptItemCore = GWOtransaction.Item_GetByILC(item.ItemLookupCode);
                } else
                {
                    // On the HQ edition the order's item ID is an HQID and is mapped to a local
                    // ID, where a missing HQID becomes 0. Otherwise the ID is used as it is.
                    if (NSHQweborder.isHQEdition)
                        item_id = NSHQweborder.GetItemIDFromHQID(item.IDAsInt);
                    else
                        item_id = item.IDAsInt;
                    debug("Locating item by ID '{0}' ... ", item_id);
                    ptItemCore = GWOtransaction.Item_GetByID((int)item_id);
                }

                if (ptItemCore != null) debug(" FOUND Item via ID: " + item.ToString());
                else {
                    error("Could not find item with id: " + item.ToString(), "GWO Error");
                    return;
                }

                var iQuantityPurchased = Convert.ToDouble(item.Quantity);
                double nAvailableAmount = 0;
                double nBackOrderAmount = 0;

                // Available stock is Quantity, less QuantityCommitted when WorkOnAvailableAmount
                // is set, less what earlier lines of this order already took, clamped at zero. For
                // example, with stock 10, committed 3, 5 taken earlier and 4 ordered, 2 are
                // available, so 2 are sold, 2 are back-ordered, and the type is set to BackOrder.
                if (BackOrdersEnabled)
                {
                    if (WorkOnAvailableAmount)
                        nAvailableAmount = ptItemCore.Quantity - ptItemCore.QuantityCommitted;
                    else 
                        nAvailableAmount = ptItemCore.Quantity;                    
                    if (ItemQuantityHashTable.ContainsKey(ptItemCore.ID.ToString()))
                        nAvailableAmount = nAvailableAmount - ItemQuantityHashTable[ptItemCore.ID.ToString()];
                    if (nAvailableAmount < 0)
                        nAvailableAmount = 0;

                    // Full Back Order
                    if (nAvailableAmount == 0)
                    {
                        nBackOrderAmount = iQuantityPurchased;
                        iQuantityPurchased = 0;
                        debug("Full Item Backordering: {0} Quantity Available: {1}, Ordered: {2}", item.Description, nAvailableAmount, iQuantityPurchased);
                        setTransactionType(TXN_TYPE_BACKORDER);
                    }
                    // Partial Back Order
                    else if (nAvailableAmount < iQuantityPurchased)
                    {
                        nBackOrderAmount = iQuantityPurchased - nAvailableAmount;
                        debug("Partial Item BackOrdering: {0} Quantity Available: {1}  Ordered: {2} BackOrdered: {3}",item.Description, nAvailableAmount, iQuantityPurchased, nBackOrderAmount);
                        iQuantityPurchased = iQuantityPurchased - nBackOrderAmount;
                        setTransactionType(TXN_TYPE_BACKORDER);
                    }

                }

                // Add item to transaction
                ITransactionItem ptTransItem = GWOtransaction.TransactionItem_Add(ptItemCore, iQuantityPurchased, false, true);

                // For a full back order the item is added with quantity 0.
                if (ptTransItem == null)
                {
                    error("ERROR: Item_Add for '" + item.Description + "' with ID " + item.ID.ToString() + " returned FALSE!", "GWO Error");
                    return;
                }

                // The back-ordered remainder goes to QuantityOnBackOrder for BackOrder
                // transactions or QuantityOnOrder for WorkOrder ones. For any other type it is
                // dropped, and the check below reports the shortfall.
                if (GWOtransaction.Transaction_TransactionType == (TransactionType)TXNType.BackOrder)
                    ptTransItem.QuantityOnBackOrder = nBackOrderAmount;
                else if(GWOtransaction.Transaction_TransactionType == (TransactionType)TXNType.WorkOrder)
                    ptTransItem.QuantityOnOrder = nBackOrderAmount;

                // Sold, on-order and back-ordered quantities must add up to the ordered quantity;
                // a mismatch is reported, but the item stays in the transaction.
                if (ptTransItem.Quantity + ptTransItem.QuantityOnOrder + ptTransItem.QuantityOnBackOrder != Convert.ToDouble(item.Quantity))
                    error(string.Format("Cannot set quantity purchased for {0}", item.ToString()), "GWO Error");


                // Records the full quantity this line consumed under the item ID, so later lines
                // for the same item see less stock.
                if (!ItemQuantityHashTable.ContainsKey(ptItemCore.ID.ToString()))
                    ItemQuantityHashTable[ptItemCore.ID.ToString()] = 0.0;
                ItemQuantityHashTable[ptItemCore.ID.ToString()] = ItemQuantityHashTable[ptItemCore.ID.ToString()] + ptTransItem.Quantity + ptTransItem.QuantityOnOrder + ptTransItem.QuantityOnBackOrder;
                ptTransItem.Description = item.Description;
                // The web order's price replaces the item's effective price.
                ptTransItem.ChangeItemEffectivePrice(item.Price);
                ptTransItem.ItemLookupCode = ptItemCore.ItemLookupCode;

                if (!string.IsNullOrEmpty(item.Comment))
                {
                    debug("Setting item comment");
                    ptTransItem.Comment = item.Comment;
                } else
                {
                    debug("No item comment so not setting it");
                }

                // The discount code is upper-cased and looked up as a discount reason code. A
                // missing code is only logged, and a lookup exception is reported without stopping
                // the item.
                if (!string.IsNullOrEmpty(item.DiscountCode))
                {
                    try
                    {
                        debug("Item has a discount code associated with it.. attempting to locate reason code with code '{0}'",item.DiscountCode);
                        //lookup discount code by code ..
                        var disRC = GWOtransaction.ReasonCode_GetByCode(item.DiscountCode.ToUpper(),ReasonCodeType.Discount);
                        if (disRC != null)
                        {
                            debug("Applying ReasonCode with ID ",disRC.ID);
                            ptTransItem.DiscountReasonCode = disRC;
                        } else
                        {
                            // warn that we could not locate the discount code
                            debug("WARNING: Discount Reason Code could not be located!");
                        }
                    }
                    catch (Exception e)
                    {
                        error("Unable to locate Discount Reason Code for Item " + item.ToString() + " with Code: " + item.DiscountCode + ": " + e.Message, "GWO Error");
                    }
                }

                // set tax
                bool bitem_taxed = item.IsTaxable;
                // A tax service or a tax-exempt customer forces the item untaxed, matching the
                // transaction-level no-tax set in ImportOrder.
                if (GWOGlobal.CurrentWebOrder.usingTaxCalculationService || GWOtransaction.Customer.TaxExempt) {
                    // tax applied already at transaction level
                    bitem_taxed = false;
                }

                // A taxable item with a tax ID gets that ItemTax through applyItemTax. A taxable
                // item without an ID keeps its current tax. An untaxed item that is taxed has its
                // tax removed by passing null. A non-numeric ItemTaxID throws in Convert and is
                // reported by the outer catch.
                if (bitem_taxed && (!string.IsNullOrEmpty(item.ItemTaxID)))
                {
                    debug("ItemTax ID for item is {0}", item.ItemTaxID);
                    IItemTax tax = GWOtransaction.ItemTax_GetByID(Convert.ToInt32(item.ItemTaxID));
                    if (tax != null)
                    {
                        debug("Applying Item Tax for item: {0}", tax.Description);
                        applyItemTax(tax, ptTransItem);
                    }
                    else
                    {
                        debug("WARNING! Could not locate ItemTax by TaxID: {0}", item.ItemTaxID);
                    }
                } else if(!bitem_taxed && ptTransItem.IsTaxed)
                {
                    debug("Removing tax from item {0}",item.Description);
                    GWOtransaction.ItemTax_ApplyToItem(null, ptTransItem,null, true);
                }
            }
            catch (Exception e)
            {
                error(string.Format("Failure while adding: {0}.  Error was: {1}", item.ToString(),e.Message),"Could not find item");
            }
        }

        /// <summary>
        ///     Appends a shipping charge to the winpos transaction
        /// </summary>
        /// <param name="amount">Shipping Charge</param>
        /// <param name="notes">Shipping Notes</param>
        public void AddShippingCharge(decimal amount, string notes)
        {
            // Adds a SHIPPING charge, finds it by lookup code and sets its description. Its tax is
            // adjusted only if it came back taxed: tax is removed under a tax service or for a
            // tax-exempt customer; otherwise it is switched to the shippingbyitemtaxid order
            // option when that option is positive and differs from the current tax.
            debug("AddShippingCharge begins! Amount: {0}, Notes: {1},", amount, notes);

            GWOtransaction.Charge_Add("SHIPPING", amount);

            // The match is case-insensitive on SHIPPING and takes the first such item, so an
            // earlier shipping line would be chosen over the one just added. First throws if none
            // exists.
            var si = GWOtransaction.TransactionItemCollection.Where(t => t.ItemLookupCode.ToUpper() == "SHIPPING").First();
            debug("Shipping charge added. TaxAmount: {0}",si.TaxAmount);
            si.Description = notes;
            if (si.IsTaxed)
            {
                // tax calculation service has done our work for us
                if (GWOGlobal.CurrentWebOrder.usingTaxCalculationService || GWOtransaction.Customer.TaxExempt) {
                    debug("Removing ItemTax to Shipping Item..");
                    GWOtransaction.ItemTax_ApplyToItem(null, si, null, true);
                    debug("Removed ItemTax to Shipping Item! TaxAmount: {0}", si.TaxAmount);
                } else
                {
                    var taxid = OrderOptionInt("shippingbyitemtaxid", 0);
                    if (taxid > 0)
                    {
                        if ( (si.ItemTax == null) || !(si.ItemTax.ID == taxid))
                        {
                            var shippingTax = GWOtransaction.ItemTax_GetByID(Convert.ToInt32(taxid));
                            if (GWOtransaction.Customer.TaxExempt)
                            {
                                debug("Customer is taxexempt so removing tax from shipping charge..");
                                taxid = 0;
                                shippingTax = null;
                            }
                            debug("Applying Shipping Tax to charge item {0}: {1}", taxid, shippingTax?.Description);
                            // applyItemTax makes a change only when the IDs differ, so a null
                            // shippingTax removes any tax the charge has.
                            applyItemTax(shippingTax, si);
                        }
                    }
                }
            }            
        }        
        /// <summary>
        /// Compares tax IDs, counting null as 0, and calls ItemTax_ApplyToItem only when they
        /// differ. Passing null therefore removes an existing tax, and re-applying the same tax is
        /// skipped. For example, an item taxed with ID 2 and a null tax give 2 against 0, so the
        /// tax is removed.
        /// </summary>
        public void applyItemTax(IItemTax tax, ITransactionItem item)
        {
            var taxID = tax != null ? tax.ID : 0;
            var itemTaxID = item.ItemTax != null ? item.ItemTax.ID : 0;
            if (taxID != itemTaxID)
            {
                debug("Changing ItemTax for {0}: changing ItemTaxID from {1} to {2}", item.Description, itemTaxID, taxID);
                GWOtransaction.ItemTax_ApplyToItem(tax, item, null, true);
            } else
            {
                debug("NOT Applying ItemTax {0} to {1} since it's already using that tax",taxID,item.Description);

            }            
        }
    }
}
