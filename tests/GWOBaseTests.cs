/*
 * Checks how GWOBase.Assign turns the XML built by OrderXml into order data: addresses, comments,
 * items, totals, options and tenders, including decrypted card data. Most tests parse the default
 * order, change one part of it and assert on the fields that change reads. The last few call the
 * helpers that format addresses and build phone patterns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;

namespace ValleRio.Tests
{
    public class GWOBaseTests
    {
        /// <summary>
        /// Builds a fresh GWOBase and fails the test at once if Assign returns false, so every
        /// caller starts from a parsed order.
        /// </summary>
        private static GWOBase Assigned(string xml)
        {
            GWOBase order = new GWOBase();
            Assert.True(order.Assign(xml));
            return order;
        }

        [Fact]
        public void Assign_ReadsAddressesCommentsItemsTotalsAndOptions()
        {
            GWOBase order = Assigned(OrderXml.Order());

            Assert.Equal(OrderXml.Reference, order.ReferenceNumber);
            // The order id is "Web" followed by Reference. ReferenceNumber is that id without the
            // prefix, and orderNumber is the number after its hyphen, 100042.
            Assert.Equal(100042, order.orderNumber);
            Assert.Equal("shop.example", order.SourceDomain);
            Assert.Equal("AMZ-1", order.MarketPlaceOrderNo);
            // NumericTime is read as seconds since the Unix epoch. Comparing in UTC keeps the test
            // independent of the machine's time zone.
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc), order.Date.ToUniversalTime());

            Assert.Equal("Jane Doe", order.FullName);
            Assert.Equal("1 High St", order.BillingAddress["Address"]);
            Assert.Equal("jane@example.com", order.EmailAddress);
            Assert.Equal("555-0100", order.PhoneNumber);
            // The account number comes from the Account element, which the AddressInfo names in
            // userremotefield.
            Assert.Equal("web-00000007", order.AccountNumber);
            Assert.Equal("Shelbyville", order.ShippingAddress["City"]);
            // The ship address differs from the bill address (John in Shelbyville against Jane in
            // Springfield), so the order counts as having its own shipping address.
            Assert.True(order.hasShippingAddress());

            // The XML holds three Comments elements, but the third, titled Note, is not among
            // those kept.
            Assert.Equal(new[] { "Leave at the door", "Happy birthday" }, order.Comments.Select(c => c.content));

            Assert.Equal(2, order.Items.Count);
            LineItem widget = order.Items[0];
            Assert.Equal("101", widget.ID);
            Assert.Equal("ABC-1", widget.ItemLookupCode);
            Assert.Equal(2M, widget.Quantity);
            Assert.Equal(12.50M, widget.Price);
            Assert.True(widget.IsTaxable);
            Assert.Equal("3", widget.ItemTaxID);
            Assert.Equal("SPRING", widget.DiscountCode);
            Assert.False(order.Items[1].IsTaxable);
            // The second item has no taxid attribute and Taxable "NO", so it reads as untaxed with
            // a null ItemTaxID.
            Assert.Null(order.Items[1].ItemTaxID);

            Assert.Equal(35.00M, order.Total);
            Assert.Equal(2.50M, order.TotalTax);
            Assert.Equal(4.95M, order.TotalShipping);
            // OrderTotals is keyed by the type attribute of each Total Line.
            Assert.Equal(2.50M, order.OrderTotals["tax"]);
            Assert.Equal("UPS Ground", order.ShippingMethodName);

            Assert.True(order.isHQEdition);
            // The default options give taxmodule NSCByProvider and Edition RMHHQ, which set these
            // two flags.
            Assert.True(order.usingTaxCalculationService);
            // An empty stack shows that every debug group opened during Assign was closed again.
            Assert.Empty(order.debugGroupStack);
        }

        [Fact]
        public void Assign_ReadsTheXmlAmountsWithADecimalPointInAnyCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German formatting uses a comma as the decimal separator, so these asserts show that
            // amounts are parsed and written with a point whatever the culture. The old culture is
            // restored in the finally, because CurrentCulture stays set on the thread for later
            // tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                GWOBase order = Assigned(OrderXml.Order());

                Assert.Equal(35.00M, order.Total);
                Assert.Equal(4.95M, order.OrderTotals["shipping"]);
                Assert.Equal(12.50M, order.Items[0].Price);
                Assert.Equal(new[] { 30.00M, 5.00M }, order.Tenders.Select(t => t.AmountTendered));
                Assert.Equal("12.50", order.Items[0].asXMlNodeDict()["Unit-Price"]);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Assign_OfAnOrderWithoutShippingAddress_KeepsNoneFromTheOrderBefore()
        {
            GWOBase order = Assigned(OrderXml.Order());

            // Passing "" for shipping leaves the ship AddressInfo out entirely. Reusing the same
            // object proves that Assign clears the shipping address of the order before.
            Assert.True(order.Assign(OrderXml.Order(shipping: "")));
            Assert.Null(order.ShippingAddress["City"]);
        }

        [Fact]
        public void Assign_WithoutTaxModuleOption_TaxesByItem()
        {
            // With no options at all, the tax module falls back to RMSByItem and neither flag is
            // set.
            GWOBase order = Assigned(OrderXml.Order(options: ""));

            Assert.Equal("RMSByItem", order.taxModule);
            Assert.False(order.usingTaxCalculationService);
            Assert.False(order.isHQEdition);
        }

        [Fact]
        public void Assign_ReadsGatewayAndPosTendersAndDecryptsCardDataWithTheReferenceNumber()
        {
            GWOBase order = Assigned(OrderXml.Order());

            Assert.Equal(2, order.Tenders.Count);
            // This tender comes from the CreditCard element. Its tenderid is the ID and its
            // lower-case code is upper-cased. The expiry is decrypted with the reference number as
            // key. Its TransactionData is the one with the same itemfiltervalue, cc1, which also
            // supplies the plug-in ID. Postprocessing "1" marks it as authorized only.
            Tender card = order.Tenders.Single(t => t.ID == "5");
            Assert.Equal("VISA", card.Code);
            Assert.Equal(30.00M, card.AmountTendered);
            Assert.Equal("12/27", card.CardExpiry);
            Assert.Equal("1111", card.Last4Digits);
            Assert.Equal(CaptureStates.AuthorizedOnly, card.CaptureState);
            Assert.Equal("XYZ", card.TransactionData["AuthCode"]);
            Assert.Equal("T-9", card.TransactionData["TransId"]);
            Assert.Equal(7, card.PluginID);

            // This tender comes from the plain Tender element. Its amount is the element text, and
            // it is treated as a gift card that is already captured.
            Tender gift = order.Tenders.Single(t => t.ID == "8");
            Assert.Equal("GIFT", gift.Code);
            Assert.Equal(5.00M, gift.AmountTendered);
            Assert.Equal("GC-123", gift.CardNumber);
            Assert.Equal("GIFTCARD", gift.CardType);
            Assert.Equal(CaptureStates.AuthorizedAndCaptured, gift.CaptureState);
        }

        [Fact]
        public void Assign_RefusesTransactionDataAboveTheMaxApiVersionAndCardDataThatIsNotBase64()
        {
            // Assert.Throws needs the exact type Exception. Api version 3 is refused as out of
            // date. A cardnumber with the ENCRYPTED: marker but invalid base64 after it is refused
            // as not base64.
            Exception tooNew = Assert.Throws<Exception>(() => new GWOBase().Assign(OrderXml.Order(apiVersion: "3")));
            Exception notBase64 = Assert.Throws<Exception>(() => new GWOBase().Assign(OrderXml.Order(cardNumber: "ENCRYPTED:not base64!")));

            Assert.Contains("out of date", tooNew.Message);
            Assert.Contains("not base64", notBase64.Message);
        }

        [Fact]
        public void HasShippingAddress_IsFalseWhenShippingDiffersFromBillingOnlyInCase()
        {
            // The ship address repeats the billing values in upper case, so the comparison ignores
            // case and finds no separate shipping address.
            GWOBase order = Assigned(OrderXml.Order(shipping: OrderXml.Address("SHIP", "JANE", "SPRINGFIELD", "JANE@EXAMPLE.COM")));

            Assert.False(order.hasShippingAddress());
        }

        [Fact]
        public void FormatAddressAsText_EndsWithTheEmailAddress()
        {
            GWOBase order = Assigned(OrderXml.Order());

            string text = order.formatAddressAsText(order.BillingAddress);

            // Lines run name, company, both address lines, city, then state and zip together, then
            // country, a blank line and the email. Each ends in CRLF, and the phone number is not
            // included.
            Assert.Equal("Jane Doe\r\nDoe Ltd\r\n1 High St\r\nFlat 2\r\nSpringfield\r\nCA 90210\r\nUS\r\n\r\njane@example.com\r\n", text);
        }

        [Fact]
        public void AddressFieldsMissingFromTheXml_ReadAsEmpty()
        {
            // Removing Company, Address2 and Phone drops their lines rather than leaving blank
            // ones, while the matching properties read as "" rather than null.
            GWOBase order = Assigned(OrderXml.Order().Replace("<Company>Doe Ltd</Company>", "").Replace("<Address2>Flat 2</Address2>", "").Replace("<Phone>555-0100</Phone>", ""));

            Assert.Equal("Jane Doe\r\n1 High St\r\nSpringfield\r\nCA 90210\r\nUS\r\n\r\njane@example.com\r\n", order.formatAddressAsText(order.BillingAddress));
            Assert.Equal("", order.CompanyName);
            Assert.Equal("", order.PhoneNumber);
        }

        [Fact]
        public void PhoneNumberToFuzzyLikeMatch_KeepsTheLastNineDigitsAndRefusesShortNumbers()
        {
            GWOBase order = new GWOBase();

            // "+0 (20) 7946-0958" has 11 digits, 02079460958. Its last nine, 079460958, each get a
            // leading %. A 7-digit number keeps all its digits. The 5-digit number gets a pattern
            // that no stored phone would match.
            Assert.Equal("%0%7%9%4%6%0%9%5%8", order.PhoneNumberToFuzzyLikeMatch("+0 (20) 7946-0958"));
            Assert.Equal("%5%5%5%0%1%0%0", order.PhoneNumberToFuzzyLikeMatch("555-0100"));
            Assert.Equal("NONE AT ALL!", order.PhoneNumberToFuzzyLikeMatch("12345"));
        }
    }
}
