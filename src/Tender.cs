/*
 * Holds one payment read from the order XML, either a CreditCard element or a Tender element.
 * GWOBase.Assign creates each one, sets element (and, for a credit card, a TransactionDataNode
 * whose filter value matches its own), then calls loadAttributesFromXML. That method reads the
 * element's attributes and, when a TransactionDataNode is set, decrypts and parses its child
 * elements into TransactionData. Both element and TransactionDataNode must be assigned before
 * loading, because the node is read only during that call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace ValleRio
{
    public class Tender
    {
        internal int PluginID = 0;
        internal int APIVersion = 0;

        /// <summary>
        /// Keyed by the child element names of the decrypted TransactionData; a repeated name keeps
        /// the last value.
        /// </summary>
        internal System.Collections.Generic.Dictionary<string, string> TransactionData = new System.Collections.Generic.Dictionary<string, string>();
        public string ID;
        public string CardNumber;
        public string CardExpiry;
        public string Last4Digits;
        public string AdditionalInfo;
        public string Code;
        public string CardType;
        /// <summary>
        /// Set only when TransactionData is parsed; otherwise it keeps the enum's default value.
        /// </summary>
        private CaptureStates _captureState;
        public decimal AmountTendered;
        public string ItemFilterField;
        public string ItemFilterValue;
	
        //Simply a reference to the tender element in the order's XML
        internal System.Xml.XmlNode element;

        //Individual Nodes will be associated with credit card transactions
        internal System.Xml.XmlNode TransactionDataNode;

        //Determines whether the tender has been processed.
        public CaptureStates CaptureState
        {
            get { return this._captureState; }
        }
	
        /// <summary>
        /// With no node, element stays null, and loadAttributesFromXML throws until it is assigned.
        /// </summary>
        public Tender(XmlNode cc = null)
        {
            if (cc != null) element = cc;
        }

        public override string ToString()
        {
            return String.Format("TenderID: id = {0}, code = {1}, Amount = {2}", this.ID, this.Code, this.AmountTendered);
        }

        public void loadAttributesFromXML(GWOBase order)
        {
            // Upper-casing lets the switch match "Tender" as "TENDER"; CreditCard elements fall to
            // the default case.
            string sOrderXMLElementName = this.element.Name.ToUpper();
            this.Code = XMLUtils.XMLAttribAsString(element, "code");
            this.ItemFilterField = XMLUtils.XMLAttribAsStringLiteral(element, Consts.XML_ATTRIB_FILTERFIELD, "?");
            this.ItemFilterValue = XMLUtils.XMLAttribAsStringLiteral(element, Consts.XML_ATTRIB_FILTERVALUE, "?");
            // decryptString returns the value unchanged unless it starts with the encrypted tag;
            // otherwise its key is built from the order's ReferenceNumber, so Assign must set that
            // first.
            this.CardNumber = order.decryptString(XMLUtils.XMLAttribAsStringLiteral(element, "cardnumber"));
            this.CardExpiry = order.decryptString(XMLUtils.XMLAttribAsStringLiteral(element, "expiration"));
            this.Last4Digits = XMLUtils.XMLAttribAsStringLiteral(element, "cclastdigits");
            this.CardType = XMLUtils.XMLAttribAsString(element, "cctype");


            switch (sOrderXMLElementName)
            {
                case "TENDER":
                {
                    this.ID = XMLUtils.XMLAttribAsString(element, "id");
                    // Tender elements carry the amount as element text, parsed with the invariant
                    // culture, so "12.50" gives 12.50 on any machine; empty text throws
                    // FormatException.
                    this.AmountTendered = Convert.ToDecimal(XMLUtils.getElementContent(element), CultureInfo.InvariantCulture);
                    this.CardType = "GIFTCARD"; // Hard code to GIFTCARD for POS transactions.
                    break;
                }

                default:
                {
                    this.ID = XMLUtils.XMLAttribAsString(element, "tenderid");
                    // A missing amount attribute yields an empty string, which Convert.ToDecimal
                    // rejects with FormatException.
                    this.AmountTendered = Convert.ToDecimal(XMLUtils.XMLAttribAsString(element, "amount"), CultureInfo.InvariantCulture);
                    this.CardNumber = "N/A";
                    break;
                }
            }

            if (this.TransactionDataNode != null)
            {
                this.TransactionData.Clear();
                string sTransactionData = order.decryptString(XMLUtils.getElementContent(this.TransactionDataNode));
                // Content without a '<' is not parsed, and TransactionData stays empty.
                if (sTransactionData.IndexOf('<') > -1)        
                {
                    System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                    System.Xml.XmlNode node = null;

                    try
                    {
                        xDoc.LoadXml(sTransactionData);
                       
                        // The children of the document element become the entries, and the root
                        // element itself is skipped.
                        node = xDoc.DocumentElement.FirstChild; // skip the <root> tag in the XML
                        // These attributes come from the outer TransactionDataNode in the order
                        // XML, not from the decrypted document.
                        PluginID = XMLUtils.XMLAttribAsInt(TransactionDataNode, "pluginid", 0);	// This is the ID of the payment Gateway Plugin relating to this <TransactionData> block
                        APIVersion = XMLUtils.XMLAttribAsInt(TransactionDataNode, "apiversion", 1); // This is the dataStructure version pertaining to this <TransactionData> block
                        _captureState = (CaptureStates)XMLUtils.XMLAttribAsInt(TransactionDataNode, "postprocessing", 0); // This ius the processing state of the tender
                        
                        // First make sure this document is readable!
                        if (APIVersion > Consts.API_MAX_VERSION) throw new Exception("Your ElriRia Assembly is out of date (too old to process this order)");                     
                    }
                    catch (System.Exception e)
                    {
                        // Only the message of the original exception is kept; a version check
                        // failure surfaces here too.
                        throw new Exception(String.Format("FATAL Exception when attempting to decrypt TransactionData: {0}", e.Message));                        
                    }

                    for (; node != null; node = node.NextSibling)
                    {
                        this.TransactionData[node.Name] = XMLUtils.getElementContent(node);
                    }
                }                
            }
        }

    }

}
