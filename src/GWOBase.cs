using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Linq;

namespace ValleRio
{
    /// <summary>
    /// Interprets the order XML passed to it as a C# object.
    /// </summary>
    public class GWOBase : Foundation
    {
        internal static String CRLF = "\r\n";
        internal static String TAX_BY_ITEM = "RMSByItem";         // true, User must calculate his own taxes from line items
        internal static String TAX_BY_PROVIDER = "NSCByProvider"; // false, User defers to ElriRia to calculate taxes based on items IF it's a supported domain, or based on the shipping address

        protected String _shippingMethodName = null;	// Saves the shipping method name so we don't have to parse it out of the XML every time.
        public ObservableCollection<Tender> Tenders = new ObservableCollection<Tender>();
        public ObservableCollection<OrderComment> Comments = new ObservableCollection<OrderComment>();
        public ObservableCollection<LineItem> Items = new ObservableCollection<LineItem>();
        public TaxationSystem TaxSystem = TaxationSystem.Unknown;
        protected XmlNode BillingAddressNode = null;
        protected XmlNode ShippingAddressNode = null;
        public Dictionary<string, string> BillingAddress = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> ShippingAddress = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        protected string DBCustomerMatchingField = null;  // Record Field used when matching customer
        protected string XMLCustomerPasswordField = null; // Field from XML uses as a field-specific password when matching customer
        protected string MatchingFieldValue = null;
        protected XmlDocument TableXML = null;
        public Dictionary<string, string> tableXmlProperties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        protected Dictionary<String, Double> ItemQuantityHashTable = new Dictionary<String, Double>();
        protected Dictionary<String, String> orderOptions = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<String, String> reasonCodes = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<String, decimal> OrderTotals = new Dictionary<String, decimal>(StringComparer.OrdinalIgnoreCase);
        public string taxModule = null; // either TAX_BY_ITEM or TAX_BY_PROVIDER
        public bool usingTaxCalculationService = true;
        public XmlNode CreditCardNode = null;
        public XmlNode TenderNode = null;

        public long orderNumber;
        public string ReferenceNumber;
        public string SourceDomain { get; set; }
        public string MarketPlaceOrderNo { get;set; }
        public DateTime Date { get; set; }
        protected XmlNode ShippingMethod;
        protected XmlNode ShippingLine;
        protected XmlNode TotalLine;
        protected XmlNode TaxLine;

        public TXNType TransactionType;
        public string RefundReasonCode;   // If the TransactionType is REFUND, this is the reason code of the POST code that will be issued to the upstream server
        public string AccountNumber;

        //Returns the order total in C# decimal format - use this for Table operations
        public decimal Total
        {
            get { return Convert.ToDecimal(XMLUtils.getElementContent(this.TotalLine), CultureInfo.InvariantCulture); }
            set
            {
                // OrderTotals ignores case, so "total" here overwrites the "TOTAL" entry read in
                // Assign. Writing InnerText as well keeps the getter, which reads the XML, in
                // step.
                this.OrderTotals["total"] = value;
                this.TotalLine.InnerText = value.ToString(CultureInfo.InvariantCulture);
            }
        }

        //Returns the total tax in C# decimal format - use this for Table operations
        public decimal TotalTax
        {
            get { return Convert.ToDecimal(XMLUtils.getElementContent(this.TaxLine), CultureInfo.InvariantCulture); }
            set
            {
                this.OrderTotals["tax"] = value;
                this.TaxLine.InnerText = value.ToString(CultureInfo.InvariantCulture);
            }
        }

        //Returns the total shipping in C# decimal format - use this for Table operations
        public decimal TotalShipping
        {
            get { return Convert.ToDecimal(XMLUtils.getElementContent(this.ShippingLine), CultureInfo.InvariantCulture); }
            set
            {
                this.OrderTotals["shipping"] = value;
                this.ShippingLine.InnerText = value.ToString(CultureInfo.InvariantCulture);
            }
        }

        //Returns the shipping method name as it was included in the XML
        public string ShippingMethodName
        {
            get
            {
                // A name set through the setter takes precedence over the XML. reset clears it.
                if (this._shippingMethodName != null) return this._shippingMethodName;
                else return XMLUtils.getElementContent(this.ShippingMethod);
            }

            set { this._shippingMethodName = value; }
        }

        //This simply finds the OrderNode in the document and returns it 
        public XmlNode OrderNode
        {
            get { return document.DocumentElement; }
        }

        public bool hasShippingAddress()
        {
            debug("hasShippingAddress?");
            // Returns true on the first key present in both addresses whose values differ ignoring
            // case. Keys found only in the shipping address are ignored, and an empty shipping
            // address counts as the billing address.
            foreach (KeyValuePair<string, string> pair in this.ShippingAddress)
            {
               if (BillingAddress.ContainsKey(pair.Key))
                {
                  if (string.Compare(pair.Value,this.BillingAddress[pair.Key],true) != 0)
                  {
                    debug("Shipping Address {0} node ({1}) does not match BillingAddress {2} ({3}) so we are SHIPPING TO AN ALTERNATE ADDRESS", pair.Key, pair.Value, this.BillingAddress[pair.Key], pair.Key);
                    return true;
                  }

                  debug("Shipping Address {0} node ({1}) matches BillingAddress {2} ({3})", pair.Key, pair.Value, this.BillingAddress[pair.Key], pair.Key);
               }
            }

            debug("YES! We are shipping to the billing address!");
            return false;
        }

        /// <summary>
        /// The indexer throws when the key is absent. Addresses built by xmlAddressToDict always
        /// contain FirstName, LastName and Name.
        /// </summary>
        public string LastName { get { return this.BillingAddress["LastName"].ToString(); } }
        /// <summary>
        /// Company and the other mapped keys exist after Assign but may be null when the XML lacks
        /// them, hence the fallback to "".
        /// </summary>
        public string CompanyName { get { return BillingAddress["Company"] ?? ""; } }
        public string FullName { get { return this.BillingAddress["Name"].ToString(); } }
        public string EmailAddress { get { return this.BillingAddress["EmailAddress"] ?? ""; } }
        public string Zip { get { return this.BillingAddress["Zip"] ?? ""; } }
        public string PhoneNumber { get { return this.BillingAddress["PhoneNumber"] ?? ""; } }

        bool IsBase64String(string base64String)
        {
            base64String = base64String.Trim();
            // Requires a length that is a multiple of 4 and only base64 characters with up to
            // three trailing '='. This lets a malformed input fail with the message below before
            // Convert.FromBase64String runs.
            return (base64String.Length % 4 == 0) && Regex.IsMatch(base64String, @"^[a-zA-Z0-9\+/]*={0,3}$", RegexOptions.None);
        }

        internal string decryptString(string cipherText)
        {
            int sLen = Consts.TAG_ENCRYPTED.Length;
            // Only text that starts with Consts.TAG_ENCRYPTED and has something after the tag is
            // decrypted. Anything else, including the bare tag, is returned unchanged.
            if (cipherText.Length <= sLen || cipherText.Substring(0, sLen) != Consts.TAG_ENCRYPTED) return cipherText; // Not encrypted.. we don't need to do anything.
            else
            {
                cipherText = cipherText.Substring(sLen);

                if (string.IsNullOrEmpty(cipherText))
                {
                    throw new ArgumentNullException("cipherText");
                }
                if (IsBase64String(cipherText) == false)
                {
                    throw new Exception("The cipherText input parameter is not base64 encoded");
                }

                string text;

                // The key comes from ReferenceNumber, so decryption depends on Assign having
                // parsed it. After reset alone it holds a fixed text that is not an order
                // reference.
                RijndaelManaged cryptor = NewRijndaelManaged();

                ICryptoTransform cryptTransform = cryptor.CreateDecryptor(cryptor.Key, cryptor.IV);
                byte[] cipherBytes = Convert.FromBase64String(cipherText);

                using (MemoryStream msDecrypt = new MemoryStream(cipherBytes))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, cryptTransform, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            text = srDecrypt.ReadToEnd();
                        }
                    }
                }

                // Hack the last space out of the text (CTAG might break a string!)
                char[] delim = { ' ' };

                int iSource = text.Length;
                const int iBlockSize = 16;

                // Trimming of the last char only happens when the decoded length is a whole number
                // of 16-char blocks. Any other length keeps the default delimiter, so only
                // trailing spaces are removed.
                if (iSource <= 1 || (iSource % iBlockSize != 0))  // if this is not unicode, it should be a multiple of 16 
                {
                    // do NOTHING
                    // This is probably NOT AES encrypted data! DO NOT TRIM THE TRAILING SPACE!

                }
                else
                {
                    // With PaddingMode.Zeros the decryptor keeps the zero fill, so the last char's
                    // code is read as a pad value. Example: a 5-char plaintext decrypts to 16
                    // chars ending in 11 '\0' chars. Code 0 is at most 16, so TrimEnd strips every
                    // trailing '\0'.
                    int padLength = text[(text.Length - 1)];

                    if (padLength <= iBlockSize)
                        delim[0] = text[(text.Length - 1)];     // return the character that was removed by the decryption process..this is the same character that was picked up by the encryption process 
                }

                return text.TrimEnd(delim);

            }
        }

        private RijndaelManaged NewRijndaelManaged()
        {
            string tx = ReferenceNumber;		  // Reference Number is the unique ID of each order
            const string s = "IV_PLACEHOLDER__"; // It needs to be EXACTLY 16 characters long

            // The key is the reference number padded with '\0' to 24 ASCII bytes, which gives a
            // 192-bit key when the reference is at most 24 chars. A longer reference yields a key
            // as long as the reference.
            byte[] keyBytes = Encoding.ASCII.GetBytes(tx.PadRight(24, '\0'));

            byte[] ivBytes = Encoding.ASCII.GetBytes(s);

            RijndaelManaged cryptor = new RijndaelManaged();
            // A 128-bit block makes this AES, and the IV has to be exactly 16 bytes.
            cryptor.BlockSize = 128;
            cryptor.Padding = PaddingMode.Zeros;
            cryptor.Key = keyBytes;
            cryptor.IV = ivBytes;

            return cryptor;
        }


        /// <summary>
        /// Case-sensitive test for "HQ" anywhere in the edition option.
        /// </summary>
        public Boolean isHQEdition { get { return OrderOption("edition", "").IndexOf("HQ") > -1; } }
        internal string getAddressElement(string[,] arrAddress, string sAddressFieldName)
        {
            // These aliases turn the XML field names into the dictionary names used by
            // XMLToDBDict.
            if (sAddressFieldName == "Email") sAddressFieldName = "EmailAddress";
            else if (sAddressFieldName == "Address1") sAddressFieldName = "Address";

            // For a [n,2] array Length is 2n, so this is the row count. Column 0 holds the name
            // and column 1 the value.
            int lMax = arrAddress.Length / 2;

            for (int cnt = 0; cnt < lMax; cnt++)
            {
                if (arrAddress[cnt, 0] == sAddressFieldName)
                    return arrAddress[cnt, 1];
            }

            return string.Empty;
        }

        /// <summary>
        /// Take the textual dump of the billing address and use it for the Email Field...
        /// </summary>
        public string formatAddressAsText(Dictionary<string, string> address)
        {
            debug("formatAddressAsText begins");

            string sValue = string.Empty;
            string s = "";
            string[] addressComponents = { "Name", "Company", "Address", "Address2", "City", "State", "Country" };

            try
            {

                // OK here is a hack - business requirement states that the Email field will contain the billing address as text
                // e.g. address1 & CRLF & address2 & CRLF & City, State, Country

                foreach (String c in addressComponents)
                {
                    sValue = address.ContainsKey(c) ? address[c] ?? "" : "";
                    if (sValue.Length < 1) continue;
                    // The Zip follows the State on the same line. A missing "Zip" or
                    // "EmailAddress" key throws, and the catch returns the text built so far.
                    if (c == "State") s = s + sValue + " " + address["Zip"] + GWOBase.CRLF;
                    else s = s + sValue + GWOBase.CRLF;
                }

                s = s + GWOBase.CRLF + address["EmailAddress"] + GWOBase.CRLF;

            }

            catch (Exception e)
            {
                debug("ERROR! Hit Exception during formatAddressAsText! {0}", e.Message);
            }

            return s;
        }


        /// <summary>
        /// 
        /// Accepts a PhoneNumber and converts it to a ""fuzzy" like match
        ///   ---> Convert the phone number to a running dump of the numbers contained in the phone number,
        ///        with a % character before each digit (e.g. the digits 123 become "%1%2%3").
        ///
        /// </summary>
        internal string PhoneNumberToFuzzyLikeMatch(string PhoneNumber)
        {
            string s = "";

            Regex rgx = new Regex("[^0-9]");
            s = rgx.Replace(PhoneNumber, "");

            // insert pericent separator before every digit
            for (int i = 0; i < s.Length; i += 2)
                s = s.Insert(i, "%");

            // If the country code is "0", drop it
            if (s.Length > 3 && s[1].ToString() == "0")
                s = s.Remove(1, 2);

            // Over 19 chars means ten or more digits, and only the last 9 digits with their
            // separators are kept.
            if (s.Length > 19)
                s = s.Substring(s.Length - 18);

            // Fewer than 13 chars means six digits or fewer. A fixed non-digit text is returned
            // instead of a pattern.
            if (s.Length < 13) return "NONE AT ALL!";
            return s;
        }


        /// <summary>
        /// Returns the ElriRia-defined string value for a given Option Key
        /// </summary>
        public string OrderOption(string keyName, string defaultValue = "")
        {
            if (orderOptions.ContainsKey(keyName))
                return orderOptions[keyName];
            else return defaultValue;
        }

        /// <summary>
        /// Returns the ElriRia-defined integer value for a given Option Key
        /// </summary>
        public long OrderOptionInt(string keyName, int defaultValue = 0)
        {
            // Throws FormatException when the stored option is not an integer.
            return Convert.ToInt64(OrderOption(keyName, defaultValue.ToString()));
        }

        /// <summary>
        /// When this call is made, it re-assigns all the options property values
        /// </summary>
        public void reloadOrderOptions()
        {
          orderOptions.Clear();

          XmlNode node = XMLUtils.getFirstChildByName(this.OrderNode, "Options");
          if (node != null) node = XMLUtils.getFirstChildByName(node, "Option");

          for (; node != null; node = node.NextSibling)
            this.orderOptions[XMLUtils.XMLAttribAsString(node, "name", "").ToLower()] = XMLUtils.getElementContent(node);
        }

        protected Dictionary<string, string> getAddressAsDictionary(string[,] addr)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            int lMax = addr.Length / 2;
            for (int cnt = 0; cnt < lMax; cnt++)
            {
                // When a name repeats, the later row overwrites the earlier one.
                d[addr[cnt, 0]] = addr[cnt, 1];
            }

            return d;
        }

        /// <summary>
        /// OVERRIDE ME!!!!
        /// </summary>
        internal virtual LineItem createNewWebOrderItem()
        {
            // Subclasses return their own LineItem type, which then parses itself from each Item
            // node.
            return new LineItem();
        }

        public void reset()
        {
            this.TransactionType = TXNType.Sale;
            this._shippingMethodName = null;
			this.RefundReasonCode = "";
            this.Items.Clear();
            this.Comments.Clear();
            this.ItemQuantityHashTable.Clear();
            this.OrderTotals.Clear();
            this.taxModule = null;
            this.BillingAddressNode = null;
            this.ShippingAddressNode = null;

            // try and clean up the basic required fields
            this.orderNumber = 0;
            this.SourceDomain = null;
            this.ReferenceNumber = "need to parse from xML!!!!!!!!!!!!!!!!!!";
        }

        private DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            // The result is in the local time zone of the machine running this.
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp).ToLocalTime();
            return dtDateTime;
        }


        /// <summary>
        /// Parses the WebOrder XML and reads all items, addresses, comments, totals and tenders
        /// </summary>
        public Boolean Assign(String sOrderXML, Boolean bMatchCustomer = false) // Used to be properties - changed to an actual method so I could debug
        {
            // reset runs first so nothing from a previous order survives. Tenders is cleared
            // later, just before tenders are rebuilt.
            this.reset();

            this.debug("Starting ElriRiaWebOrder->Assign...");
            // Runs before the new XML is loaded, so overrides see only the reset state.
            PostParseHook();

            this.debug("Processing Order XML ({0} characters)", sOrderXML == null ? 0 : sOrderXML.Length);
            try
            {
                this.debug("loading order xml");
                this.document.LoadXml(sOrderXML);

                this.debug("loaded order xml");
            }
            catch (Exception e)
            {
                GWOGlobal.error("Error processing WebOrder XML! " + e.Message, "GWO Error");
                return false;
            }

            // NumericTime must be present and numeric, in seconds since the Unix epoch.
            this.Date = UnixTimeStampToDateTime(Convert.ToDouble(XMLUtils.getElementContent(XMLUtils.getFirstChildByName(this.OrderNode, "NumericTime"))));

            this.ReferenceNumber = XMLUtils.XMLAttribAsStringLiteral(this.OrderNode, "id");
            this.TaxSystem = (TaxationSystem)XMLUtils.XMLAttribAsInt(this.OrderNode, "taxsystem", 1);

            // Substring(0, 3) throws when the id attribute has fewer than 3 characters.
            if (ReferenceNumber.Substring(0, 3) == "Web")
                ReferenceNumber = ReferenceNumber.Substring(3);

            // Everything from index 7 on must be an integer. Example: "WebABCDEFG42" becomes
            // "ABCDEFG42", and the order number is 42. If nothing is left after index 7,
            // Convert.ToInt64 throws.
            this.orderNumber = Convert.ToInt64(this.ReferenceNumber.Substring(7));

            this.SourceDomain = XMLUtils.XMLAttribAsStringLiteral(this.OrderNode, "domain");
            this.MarketPlaceOrderNo = XMLUtils.XMLAttribAsStringLiteral(this.OrderNode, "amazonorderid");


            if (this.OrderNode == null)
                throw new Exception("parseWebOrderXML returned NULL.. aborting!");


            reloadOrderOptions();

            // Without the option, taxes are computed per item. The provider service is used only
            // for an exact, case-sensitive TAX_BY_PROVIDER value.
            taxModule = OrderOption("taxmodule", TAX_BY_ITEM);
            usingTaxCalculationService = taxModule == TAX_BY_PROVIDER;

            this.debugGroup = "customer";

            XmlNode addressNode = XMLUtils.getFirstChildByName(this.OrderNode, "AddressInfo");
            // Only AddressInfo nodes that directly follow the first one are scanned. If a type
            // appears twice, the later node wins.
            for (; addressNode != null && addressNode.Name == "AddressInfo"; addressNode = addressNode.NextSibling)
            {
                if (XMLUtils.XMLAttribAsString(addressNode, "type") == "BILL")
                    this.BillingAddressNode = addressNode;
                else if (XMLUtils.XMLAttribAsString(addressNode, "type") == "SHIP")
                    this.ShippingAddressNode = addressNode;
            }

            this.BillingAddress = this.xmlAddressToDict(BillingAddressNode);
            this.ShippingAddress = this.xmlAddressToDict(ShippingAddressNode);

            // Configure the CUSTOMER using the metadata contained in the CUSTOMER element of the XML;
            debug("Starting configureCustomer...");
            this.DBCustomerMatchingField = XMLUtils.XMLAttribAsStringLiteral(BillingAddressNode, "userlocalfield");
            String XMLCustomerMatchingField = XMLUtils.XMLAttribAsStringLiteral(BillingAddressNode, "userremotefield");
            this.XMLCustomerPasswordField = XMLUtils.XMLAttribAsStringLiteral(BillingAddressNode, "passwordfield");
            this.MatchingFieldValue = getChildNodeContent(BillingAddressNode, XMLCustomerMatchingField);
            this.AccountNumber = getChildNodeContent(BillingAddressNode, "Account");
            XmlNode xAccountNode = XMLUtils.getFirstChildByName(BillingAddressNode, XMLCustomerMatchingField);

            PerformCustomerMatching(xAccountNode);

            // ------------------------------- //

            debug("Reading comments from order XML");

            string sCommentText = null;
            XmlNode element = XMLUtils.getFirstChildByName(this.OrderNode, "Comments");

            for (; element != null && element.Name == "Comments"; element = element.NextSibling)
            {
                sCommentText = XMLUtils.getElementContent(element);
                // Comments of zero or one character are skipped.
                if (sCommentText.Length > 1) this.Comments.Add(new OrderComment(XMLUtils.XMLAttribAsStringLiteral(element, "WindowTitle"), sCommentText));
            }

            this.debug("Read Order comments, number of comments in total is: {0}", this.Comments.Count());
            // ------------------------------ //
            debug("Reading Order Items..");

            XmlNode itemNode = XMLUtils.getFirstChildByName(this.OrderNode, "Item");
            LineItem item = null;

            // Only Item nodes that directly follow the first Item are read. Each gets a fresh
            // instance from createNewWebOrderItem.
            for (; itemNode != null && itemNode.Name == "Item"; itemNode = itemNode.NextSibling)
            {
                item = this.createNewWebOrderItem();
                item.AssignFromXML(itemNode);
                debug("Read Order Item: {0}", item.ToString());
                this.Items.Add(item);
            }
            this.CreditCardNode = XMLUtils.getFirstChildByName(this.OrderNode, "CreditCard");
            this.TenderNode = XMLUtils.getFirstChildByName(this.OrderNode, "Tender");

            // ------------------------------- //

            XmlNode totalLine = XMLUtils.getFirstChildByName(XMLUtils.getFirstChildByName(this.OrderNode, "Total"), "Line");
            this.ShippingMethod = XMLUtils.getFirstChildByName(this.OrderNode, "Shipping");

            for (; totalLine != null && totalLine.Name == "Line"; totalLine = totalLine.NextSibling)
            {
                // A later Line with the same type overwrites the earlier total. Convert.ToDecimal
                // throws FormatException on empty or non-numeric content.
                this.OrderTotals[XMLUtils.XMLAttribAsString(totalLine, "type")] = Convert.ToDecimal(XMLUtils.getElementContent(totalLine), CultureInfo.InvariantCulture);

                String s = XMLUtils.XMLAttribAsString(totalLine, "type");
                if (s == "SHIPPING")
                    this.ShippingLine = totalLine;
                else if (s == "TOTAL")
                    this.TotalLine = totalLine;
                else if (s == "TAX") this.TaxLine = totalLine;
            }

            popDebugGroup();

            debugGroup = "tenders";

            this.Tenders.Clear();

            // "//CreditCard" is an absolute path and selects every CreditCard in the whole
            // document, however deeply nested. Card tenders are added first, then every "//Tender"
            // element below.
            XmlNodeList nlist = this.OrderNode.SelectNodes("//CreditCard"); // This is a list of all credit cards that were used to pay for the transaction

            debug("Number of Creditcard Nodes is : {0}", nlist.Count);

            foreach (XmlNode node in nlist)
            {
                Tender ccn = new Tender(node);

                // Add to the Tender collection for this webOrder Object
                this.Tenders.Add(ccn);

                this.debugGroup = "Tender Element ID: " + ccn;

                XmlNodeList tnl = this.OrderNode.SelectNodes("//TransactionData"); // All TransactionData tags that can possibly relate to this tender

                foreach (XmlNode tenderTxNode in tnl)
                {
                    // Filter the TransactionData Nodes returned above to only Select entries for this GLOBAL CreditCard
                    // XML Node, because I have realized that that is my only grouping mechanism.
                    if (ccn.TransactionDataNode == null)
                    {
                        debug("Found TransactionData node.. checking to see if it's the one I want");

                        // Both sides default to "?", so a card and a TransactionData node that
                        // both lack the filter attribute are treated as related. Only the first
                        // match is kept, because later nodes are skipped once TransactionDataNode
                        // is set.
                        if (XMLUtils.XMLAttribAsStringLiteral(ccn.element, Consts.XML_ATTRIB_FILTERVALUE, "?") == XMLUtils.XMLAttribAsStringLiteral(tenderTxNode, Consts.XML_ATTRIB_FILTERVALUE, "?")) // This is the related NODE!
                        {
                            debug("YES! SUCCESS! Found the related TransactionData node!");
                            ccn.TransactionDataNode = tenderTxNode;
                        }

                        else
                        {
                            debug("Not related.. Looking for another TransactionData node..");
                        }
                    }

                }

                debug("loadAttributesFromXML: begins..");
                ccn.loadAttributesFromXML(this);
                debug("loadAttributesFromXML: succeeded");
                popDebugGroup();
            }

            nlist = this.OrderNode.SelectNodes("//Tender");

            foreach (XmlNode node in nlist)
            {
                Tender ccn = new Tender();
                ccn.element = node;
                ccn.loadAttributesFromXML(this);
                this.Tenders.Add(ccn);
                debug("Got standard Tender without TransactionData: " + ccn);

            }

            popDebugGroup();

            
            return true;
        }

        protected virtual void PostParseHook()
        {
        }

        protected virtual void PerformCustomerMatching(XmlNode xAccountNode)
        {
        }

        // Override me! TO map special fields e.g. HQ extra fields e.g. Customer numbers and email addresses..
        protected virtual Dictionary<string, string> XMLToDBDict()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d["Title"] = "Title";
            d["FirstName"] = "FirstName";
            d["LastName"] = "LastName";
            d["Company"] = "Company";
            d["Address1"] = "Address";
            d["Address2"] = "Address2";
            d["City"] = "City";
            d["State"] = "State";
            d["Country"] = "Country";
            d["Zip"] = "Zip";
            d["Phone"] = "PhoneNumber";
            d["Fax"] = "FaxNumber";
            d["TaxExempt"] = "TaxExempt";
            d["Email"] = "EmailAddress";
            d["CustomText1"] = "CustomText1";
            d["CustomText2"] = "CustomText2";
            d["CustomText3"] = "CustomText3";
            d["CustomText4"] = "CustomText4";
            d["CustomText5"] = "CustomText5";
            d["Notes"] = "Notes";
            d["TaxNumber"] = "TaxNumber";
            d["PriceLevel"] = "PriceLevel";
            return d;
        }

        private string getChildNodeContent(XmlNode xNode, string sChildNodeName, string sDefault = "")
        {
            XmlNode chNode = XMLUtils.getFirstChildByName(xNode, sChildNodeName);

            if (chNode != null) return XMLUtils.getElementContent(chNode);
            else return sDefault;
        }

        private Dictionary<string, string> xmlAddressToDict(XmlNode xAddress)
        {
            // This uses the default case-sensitive comparer. Because Assign assigns the result to
            // BillingAddress and ShippingAddress, it replaces their case-insensitive initial
            // dictionaries, and key lookups become case-sensitive.
            Dictionary<string, string> d = new Dictionary<string, string>();

            Dictionary<string, string> mapping = XMLToDBDict();

            debugGroup = "xmlAddressToDict";

            // Deal with the "NAME" separately
            XmlNode xName = XMLUtils.getFirstChildByName(xAddress, "Name");
            d["FirstName"] = getChildNodeContent(xName, "First");
            d["LastName"] = getChildNodeContent(xName, "Last");
            d["Name"] = d["FirstName"] + " " + d["LastName"];

            // Now deal with all the other normal variables
            string value;
            foreach (KeyValuePair<string, string> pd in mapping)
            {
                value = this.getChildNodeContent(xAddress, pd.Key, null);

                // FirstName, LastName and Name are already filled from the Name/First and
                // Name/Last children. Mapping entries that target those keys are therefore
                // ignored. A mapped child that is missing stores null.
                if (!d.ContainsKey(pd.Value))
                {
                    d[pd.Value] = value;
                    debug("{0} <-> {1}: '{2}'", pd.Key, pd.Value, value);
                }
                else
                {
                    debug("{0} <-> {1}: '{2}' (already populated)", pd.Key, pd.Value, value);
                }
            }

            popDebugGroup();
            return d;
        }
    }
}
