using System;
using System.Collections.Generic;

namespace ValleRio
{
    /// <summary>
    /// Settles a web order's payment (capture or refund) and looks up its tax through the payment library,
    /// which GWOPaymentPlugin loads from beside the plug-in.
    /// </summary>
    public class GWOPaymentBase
    {
        public const string PAYMENT_LIBRARY = "GWOPayment.dll";

        private ElriRiaWebOrder order = null;
        private decimal shippingCharge = 0;
        private TXNType transactionType = TXNType.None;
        private string reasonCode = "";
        private decimal amountTendered = 0;
        private bool authorizedOnly = false;
        private List<LineItem> items = new List<LineItem>();
        private GWOPaymentPlugin paymentLib = null;

        public string LastErrorMessage { get; private set; }

        /// <summary>
        /// Keeps the order and sums the POS tender amounts (keyed by tender ID or code) that match the order's own tenders
        /// </summary>
        public void Configure(ElriRiaWebOrder order, decimal shippingCharge, TXNType type, string reasonCode, Dictionary<string, decimal> tenders, TenderMatchMethod match)
        {
            this.order = order;
            this.shippingCharge = shippingCharge;
            this.transactionType = type;
            this.reasonCode = reasonCode;

            // Tenders with no key, or whose key has no POS amount, are skipped. Several order
            // tenders sharing one key each add that key's POS amount again. For example, two
            // tenders keyed "7" with a POS amount of 20 give 40.
            foreach (Tender tender in order.Tenders)
            {
                string key = match == TenderMatchMethod.ByID ? tender.ID : tender.Code;
                if (key == null || !tenders.ContainsKey(key))
                    continue;
                GWOGlobal.debug("GWOPaymentBase: matched {0} with POS amount {1}", tender, tenders[key]);
                amountTendered += tenders[key];
                // One authorized-only tender is enough to put the whole tendered amount up for
                // capture.
                authorizedOnly = authorizedOnly || tender.CaptureState == CaptureStates.AuthorizedOnly;
            }
            GWOGlobal.debug("GWOPaymentBase: order {0}, shipping {1}, type {2}, amount tendered {3}", order.ID, shippingCharge, type, amountTendered);
        }

        public void AddItem(string id, string itemLookupCode, string description, decimal price, decimal quantity, bool taxable, string discountCode)
        {
            LineItem item = new LineItem(id, itemLookupCode, description, price, quantity, taxable);
            item.DiscountCode = discountCode;
            // Every item takes the reason code stored by Configure, so Configure must run first;
            // items added before it carry an empty code.
            item.RefundReasonCode = reasonCode;
            items.Add(item);
        }

        /// <summary>
        /// Refunds a negative amount, captures an amount that is only authorized; anything else has nothing to settle
        /// </summary>
        public bool Settle()
        {
            RequestType request = null;
            // Any negative total is refunded whatever its capture state. Zero, or a positive total
            // with nothing authorized-only, returns true without loading the library.
            if (amountTendered < 0)
                request = RequestType.paymentRefund;
            else if (amountTendered > 0 && authorizedOnly)
                request = RequestType.paymentCapture;

            if (request == null)
            {
                GWOGlobal.debug("GWOPaymentBase: nothing to settle");
                return true;
            }

            GWOGlobal.debug("GWOPaymentBase: settling with {0}", request.description);
            return callPaymentLib(lib =>
            {
                if (lib.Settle(request.ToString(), false, ""))
                    return true;
                LastErrorMessage = lib.GetLastError();
                return false;
            }, false);
        }

        /// <summary>
        /// Returns the tax the payment library looks up, -1 on error (LastErrorMessage says why), -2 for local tax rules
        /// </summary>
        public decimal TaxLookup()
        {
            return callPaymentLib(lib =>
            {
                // Only -1 fetches the library's error text; every other value, -2 included, is
                // returned as the library gave it.
                decimal tax = Convert.ToDecimal(lib.Lookup(RequestType.taxLookup.ToString()));
                if (tax == -1)
                    LastErrorMessage = lib.GetLastError();
                return tax;
            }, -1M);
        }

        // makes the call on the loaded payment library and frees it; any error ends in the failure result
        private T callPaymentLib<T>(Func<GWOPaymentPlugin, T> call, T failure)
        {
            // Cleared first so a message from an earlier call is never reported for this one.
            LastErrorMessage = "";
            try
            {
                loadPaymentLib();
                return call(paymentLib);
            }
            catch (Exception e)
            {
                GWOGlobal.debug("GWOPaymentBase ERROR: {0}", e.Message);
                LastErrorMessage = e.Message;
                return failure;
            }
            finally
            {
                // Runs on success and failure, including when loading stopped partway, so the
                // native library is released after every call and loaded afresh for the next.
                if (paymentLib != null)
                    paymentLib.FreePaymentLib();
                paymentLib = null;
            }
        }

        // loads the payment library from beside the plug-in and hands it the transaction and its items;
        // kept apart from callPaymentLib so that even GWO failing to load ends in its error result
        private void loadPaymentLib()
        {
            paymentLib = new GWOPaymentPlugin(GWO.getInstallFilePath(PAYMENT_LIBRARY));
            paymentLib.LoadPaymentLib();
            paymentLib.SetConnectionString(GWO.getConnectionString());
            // The transaction goes over before its items. Because the library is reloaded per
            // call, the whole item list is replayed each time.
            paymentLib.ConfigureTransactionExV1((int)order.ID, order.xml, (double)shippingCharge, order.ReferenceNumber, (int)transactionType, (double)amountTendered);
            foreach (LineItem item in items)
                paymentLib.AddItemExV1((int)item.IDAsInt, item.ItemLookupCode, item.Description, (double)item.Price, (double)item.Quantity, item.IsTaxable, item.RefundReasonCode);
        }
    }
}
