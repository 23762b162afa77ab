/*
 * Checks when GWOPaymentBase settles an order and what it returns when the payment library cannot
 * be loaded. Each payment is configured from a parsed order with ID 42 and one line item. The POS
 * tender amounts passed to Configure and the order's postprocessing flag decide whether Settle
 * needs the library at all.
 */
using System.Collections.Generic;
using Xunit;

namespace ValleRio.Tests
{
    public class GWOPaymentBaseTests
    {
        // An ElriRiaWebOrder whose settings are taken as loaded already, so that Assign reads no database
        private class OrderWithSettingsLoaded : ElriRiaWebOrder
        {
            public override void loadGWOSettings() { }
        }

        /// <summary>
        /// The postprocessing attribute of the order's card data is passed through. "1" makes the
        /// card tender authorized only, and "0" does not.
        /// </summary>
        private static GWOPaymentBase Configured(Dictionary<string, decimal> posTenders, TenderMatchMethod match, string postProcessing = "1")
        {
            ElriRiaWebOrder order = new OrderWithSettingsLoaded();
            order.ID = 42;
            Assert.True(order.Assign(OrderXml.Order(postProcessing: postProcessing)));
            GWOPaymentBase payment = new GWOPaymentBase();
            payment.Configure(order, 4.95M, TXNType.Sale, "", posTenders, match);
            payment.AddItem("101", "ABC-1", "Widget", 12.50M, 2, true, "");
            return payment;
        }

        [Fact]
        public void Settle_WithNothingToSettle_SucceedsWithoutThePaymentLibrary()
        {
            // Tender ID 6 matches none of the order's tenders, so the amount tendered stays 0. The
            // captured case matches 30 on a card that is not authorized only. Neither asks for a
            // capture or a refund, so both return true without loading the library.
            GWOPaymentBase unmatched = Configured(new Dictionary<string, decimal> { { "6", 30M } }, TenderMatchMethod.ByID);
            GWOPaymentBase captured = Configured(new Dictionary<string, decimal> { { "5", 30M } }, TenderMatchMethod.ByID, postProcessing: "0");

            Assert.True(unmatched.Settle());
            Assert.True(captured.Settle());
        }

        [Fact]
        public void SettleAndTaxLookup_EndInTheirErrorResultsWhenThePaymentLibraryCannotBeLoaded()
        {
            // A positive amount on an authorized-only card asks for a capture. A negative amount
            // asks for a refund whatever the capture state. Both fail to load the library and
            // report a message. TaxLookup always calls the library, so it returns -1.
            GWOPaymentBase capture = Configured(new Dictionary<string, decimal> { { "5", 30M } }, TenderMatchMethod.ByID);
            GWOPaymentBase refund = Configured(new Dictionary<string, decimal> { { "5", -30M } }, TenderMatchMethod.ByID, postProcessing: "0");

            Assert.False(capture.Settle());
            Assert.NotEmpty(capture.LastErrorMessage);
            Assert.False(refund.Settle());
            Assert.NotEmpty(refund.LastErrorMessage);
            Assert.Equal(-1M, capture.TaxLookup());
            Assert.NotEmpty(capture.LastErrorMessage);
        }

        [Fact]
        public void Configure_MatchesPosTendersByCodeWhenAskedTo()
        {
            // With ByCode, "VISA" matches the card's code and leads to a failed capture. "5" is an
            // ID, matches no code, and so leaves nothing to settle.
            GWOPaymentBase byCode = Configured(new Dictionary<string, decimal> { { "VISA", 30M } }, TenderMatchMethod.ByCode);
            GWOPaymentBase idsByCode = Configured(new Dictionary<string, decimal> { { "5", 30M } }, TenderMatchMethod.ByCode);

            Assert.False(byCode.Settle());
            Assert.True(idsByCode.Settle());
        }
    }
}
