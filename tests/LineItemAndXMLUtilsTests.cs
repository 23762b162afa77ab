/*
 * Checks small helpers that the order code relies on. These cover how a LineItem writes itself as
 * XML fields, which comment titles count as the customer's own, and how XMLUtils reads attributes,
 * children, text and booleans with their defaults.
 */
using System.Xml;
using Xunit;

namespace ValleRio.Tests
{
    public class LineItemAndXMLUtilsTests
    {
        [Fact]
        public void AsXMlNodeDict_AddsTheRefundReasonCodeOnlyWhenThereIsOne()
        {
            // An untaxed item writes Taxable as "NO" and its price with two decimals, "12.50". The
            // RefundReasonCode field is only added once a code is set.
            LineItem item = new LineItem("101", "ABC-1", "Widget", 12.50M, 2M, false);

            Assert.Equal("NO", item.asXMlNodeDict()["Taxable"]);
            Assert.Equal("12.50", item.asXMlNodeDict()["Unit-Price"]);
            Assert.False(item.asXMlNodeDict().ContainsKey("RefundReasonCode"));

            item.RefundReasonCode = "DAMAGED";
            Assert.Equal("DAMAGED", item.asXMlNodeDict()["RefundReasonCode"]);
        }

        [Fact]
        public void IsCustomerComment_ForNoTitleOrTheCustomerTitlesInAnyCase()
        {
            // An empty title and both customer titles count as customer comments whatever their
            // case. Other titles such as Gift Message do not.
            Assert.True(new OrderComment("", "a").isCustomerComment);
            Assert.True(new OrderComment("Comments From Customer", "a").isCustomerComment);
            Assert.True(new OrderComment("order comments", "a").isCustomerComment);
            Assert.False(new OrderComment("Gift Message", "a").isCustomerComment);
        }

        [Fact]
        public void XMLUtils_ReadAttributesAndChildrenWithTheirDefaults()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Order code=\"visa\" n=\"7\"><Total>1</Total><Shipping>UPS</Shipping></Order>");
            XmlNode order = doc.DocumentElement;

            // XMLAttribAsString upper-cases the value and XMLAttribAsStringLiteral keeps its case.
            // A null node or a missing attribute gives the default passed in.
            Assert.Equal("VISA", XMLUtils.XMLAttribAsString(order, "code"));
            Assert.Equal("visa", XMLUtils.XMLAttribAsStringLiteral(order, "code"));
            Assert.Equal("none", XMLUtils.XMLAttribAsStringLiteral(null, "code", "none"));
            Assert.Equal(7, XMLUtils.XMLAttribAsInt(order, "n", 0));
            Assert.Equal(3, XMLUtils.XMLAttribAsInt(order, "missing", 3));
            Assert.Equal("UPS", XMLUtils.getElementContent(XMLUtils.getFirstChildByName(order, "Shipping")));
            // A missing child gives null, and reading the content of null gives "" rather than
            // throwing.
            Assert.Null(XMLUtils.getFirstChildByName(order, "Tender"));
            Assert.Equal("", XMLUtils.getElementContent(null));

            XMLUtils.setAttribute(order, "taxid", "3");
            Assert.Equal("3", XMLUtils.XMLAttribAsString(order, "taxid"));
        }

        [Fact]
        public void StringAsBool_AcceptsYesOneAndTrueInAnyCase()
        {
            // "yes", "1" and "true" in any case read as true. Other strings such as "0" and "no"
            // read as false.
            Assert.True(XMLUtils.StringAsBool("yes"));
            Assert.True(XMLUtils.StringAsBool("1"));
            Assert.True(XMLUtils.StringAsBool("True"));
            Assert.False(XMLUtils.StringAsBool("0"));
            Assert.False(XMLUtils.StringAsBool("no"));
        }
    }
}
