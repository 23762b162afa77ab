using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
namespace ValleRio
{
    public class OrderComment
    {
        public OrderComment(string _title, string _content) { title = _title; content = _content; }
        public string title { set; get; }
        public string content { set; get; }

        public bool isCustomerComment { get {
            // A null or empty title counts as a customer comment, and that check runs first so
            // ToUpper never sees null. Either known title matches in any letter case.
            return (string.IsNullOrEmpty(title) || title.ToUpper() == "COMMENTS FROM CUSTOMER") || title.ToUpper() == "ORDER COMMENTS";
        } }
    }

    public class CustomerSummary
    {
        public CustomerSummary() {}
        /// <summary>Full name of the customer</summary>
        public string customerName { set; get; }
        /// <summary>Full tidied address with newlines</summary>
        public string address { set; get; }
        /// <summary>Email address of the customer</summary>
        public string emailAddress { set; get; }
        /// <summary>Phone number of the customer</summary>
        public string phoneNumber { set; get; }
        /// <summary>The ElriRia ID of the customer</summary>
        public long ID { set; get; }
        /// <summary>The account number of the customer</summary>
        public string AccountNumber { set; get; }
    }

        /// <summary>
        /// LineItem stores key line details to the order temporarily so it can be reference along the process where the information 
        /// becomes available.  This is equivalent to the TransactionItemEntry object and is updated when all relevant detail becomes 
        /// available.
        /// </summary>
        public class LineItem
        {
                /// <summary> Item ID as stored in the table Item.ID </summary>
                public string ID;
                /// <summary>
                /// Neither constructor sets this, so it stays Guid.Empty unless assigned.
                /// </summary>
                public Guid UniqueIdentifier;
                /// <summary> Description is tidied for RMH POS usage </summary>
                public string Description = string.Empty;
                /// <summary> Quantity is a decimal (18,4) </summary>
                public decimal Quantity = 0.00M;
                /// <summary> Cost is in neutral form, so prior to tax being added </summary>
                public decimal Cost = 0.00M;
                /// <summary> Price is in neutral form, so prior to tax being added </summary>
                public decimal Price = 0.00M;
                /// <summary> UnitTax is stored on the XML even though it's calculated by RMH POS in it's own why for own (read: eBAY) transactions </summary>
                public decimal UnitTax = 0.00M;
                /// <summary> Comment is a placeholder and not currently utilized, so EMPTY </summary>
                public string Comment = string.Empty;
                /// <summary> Item Lookup Code; commonly used by barcode scanners and handheld devices such as RFID scanners </summary>
                public string ItemLookupCode = string.Empty;
                public string DiscountCode = string.Empty;
                public string RefundReasonCode = string.Empty;
                /// <summary> Is the item taxable.. always true &mdash; however, remember eBays rules (some catagories are NOT taxable) then you may need to make changes here.. </summary>
                public bool IsTaxable = true;
                /// <summary>
                /// Null means the Item node has no taxid attribute, and asXmlNode then writes none.
                /// </summary>
                public string ItemTaxID = null;

            public LineItem() { }
            /// <summary>
            /// Cost, UnitTax, Comment, DiscountCode and RefundReasonCode keep their defaults here.
            /// </summary>
            public LineItem(string itemID, string itemLookupCode, string itemDescription, decimal price, decimal quantityPurchased, bool taxable)
            {
                ID = itemID;
                ItemLookupCode = itemLookupCode;
                Description = itemDescription;
                Quantity = quantityPurchased;
                Price = price;
                IsTaxable = taxable;
            }

            /// <summary>
            /// asXMlNodeDict converts the LineItem back into a string dictionary
            /// </summary>
            /// <returns></returns>
            public Dictionary<string, string> asXMlNodeDict()
            {
                Dictionary<string, string> nodes = new Dictionary<string, string>();
                nodes["Id"] = this.ID;
                nodes["Code"] = this.ItemLookupCode;
                nodes["Description"] = this.Description;
                // Invariant culture keeps '.' as the decimal separator, so 2.5 is written as "2.5"
                // and never "2,5". AssignFromXML parses with the same culture, so the value reads
                // back unchanged.
                nodes["Quantity"] = Convert.ToString(this.Quantity, CultureInfo.InvariantCulture);
                nodes["Unit-Price"] = Convert.ToString(this.Price, CultureInfo.InvariantCulture);
                // AssignFromXML upper-cases this element and compares it with "YES", so anything
                // other than YES reads back as not taxable.
                nodes["Taxable"] = this.IsTaxable ? "YES" : "NO";
                // The element is written only when the code is not blank. UnitTax, Comment and
                // DiscountCode are read by AssignFromXML but are not written into this dictionary.
                if (!string.IsNullOrWhiteSpace(this.RefundReasonCode))
                {
                    nodes["RefundReasonCode"] = this.RefundReasonCode;
                }
                return nodes;
            }

            /// <summary>
            ///  IDAsInt returns the current line item ID as an Int instead of a string
            /// </summary>
            public long IDAsInt => Convert.ToInt64(this.ID);

            /// <summary>
            /// overridden toString function (see http://stackoverflow.com/questions/3536448/override-allows-tostring-change-but-not-implicit-conversion-to-string )
            /// </summary>
            public override string ToString()
            { 
                // The description is quoted so an empty one still shows as ''.
                return string.Format("Item.ID: {0}, ItemLookupCode: {1}, '{2}', Qty: #{3}, Price: {4}, Comment: {5}, TaxID: {6}", ID, ItemLookupCode, Description, Quantity, Price, Comment, ItemTaxID);
            }

            /// <summary>
            /// AssignFromXML is quick and dirty XML passthrough
            /// </summary>
            /// <param name="xNodeItem">The XML Node that has the item information</param>
            internal void AssignFromXML(XmlNode xNodeItem)
            {

                XmlNode xNodeItem_ID = XMLUtils.getFirstChildByName(xNodeItem, "Id");
                this.ID = XMLUtils.getElementContent(xNodeItem_ID);

                XmlNode xNodeItem_Description = XMLUtils.getFirstChildByName(xNodeItem, "Description");
                this.Description = XMLUtils.getElementContent(xNodeItem_Description);

                XmlNode xNodeItem_Price = XMLUtils.getFirstChildByName(xNodeItem, "Unit-Price");
                // A value that is not numeric makes Convert.ToDecimal throw FormatException, and
                // this aborts the rest of the assignment.
                this.Price = Convert.ToDecimal(XMLUtils.getElementContent(xNodeItem_Price), CultureInfo.InvariantCulture);

                XmlNode xNodeItem_UnitTax = XMLUtils.getFirstChildByName(xNodeItem, "Unit-Tax");
                this.UnitTax = Convert.ToDecimal(XMLUtils.getElementContent(xNodeItem_UnitTax), CultureInfo.InvariantCulture);

                XmlNode xNodeItem_Code = XMLUtils.getFirstChildByName(xNodeItem, "Code");
                this.ItemLookupCode = XMLUtils.getElementContent(xNodeItem_Code);

                XmlNode xNodeItem_Comment = XMLUtils.getFirstChildByName(xNodeItem, "Comment");
                this.Comment = XMLUtils.getElementContent(xNodeItem_Comment);

                XmlNode xNodeItem_Quantity = XMLUtils.getFirstChildByName(xNodeItem, "Quantity");
                this.Quantity = Convert.ToDecimal(XMLUtils.getElementContent(xNodeItem_Quantity), CultureInfo.InvariantCulture);

                XmlNode xNodeItem_DiscountCode = XMLUtils.getFirstChildByName(xNodeItem, "DiscountCode");
                this.DiscountCode = XMLUtils.getElementContent(xNodeItem_DiscountCode);

                XmlNode xNodeItem_Taxable = XMLUtils.getFirstChildByName(xNodeItem, "Taxable");
                // ToUpper lets "yes" or "Yes" count as taxable. Any other content gives false.
                this.IsTaxable = XMLUtils.getElementContent(xNodeItem_Taxable).ToUpper() == "YES" ? true : false;

                // The tax ID is held as an attribute on the Item node, not as a child element.
                XmlAttribute xAttrTaxID = xNodeItem.Attributes["taxid"];
                this.ItemTaxID = xAttrTaxID != null ? xAttrTaxID.Value.ToString() : null;
            }

            /// <summary>
            /// Converts the passthrough into an XML Node haha..
            /// </summary>
            /// <param name="document"></param>
            /// <returns></returns>
            internal XmlNode asXmlNode(XmlDocument document)
            {
                XmlNode newItemNode = document.CreateElement("Item");
                // This pairs with AssignFromXML, where a missing attribute becomes null, so a
                // blank tax ID round-trips as no attribute.
                if (!string.IsNullOrWhiteSpace(this.ItemTaxID))
                {
                    XMLUtils.setAttribute(newItemNode, "taxid", this.ItemTaxID);
                }
                Dictionary<string, string> xNodes = this.asXMlNodeDict();
                foreach (KeyValuePair<string, string> kv in xNodes)
                {
                    // Each dictionary key becomes an element name, so keys must be valid XML
                    // names.
                    XmlNode xnItemElement = document.CreateElement(kv.Key);
                    XMLUtils.setElementContent(xnItemElement, kv.Value);
                    newItemNode.AppendChild(xnItemElement);
                }
                return newItemNode;
            }
            
        }

}
