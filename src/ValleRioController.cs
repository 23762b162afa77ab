/*
 * Plugs into the POS as an exported extension that ties web orders to POS transactions. The
 * constructor starts logging, resolves the transaction services and subscribes to transaction
 * events. When the tender screen opens, the transaction reference decides whether this is a web
 * order; if so, the TAX charge may be refreshed and tenders are filled. Before posting, a payment
 * plugin is built from the stock lines and tenders, and posting is cancelled if settlement fails.
 * After posting, a mail trigger is sent; on completion, the exchange record is marked done and the
 * shared current web order is reset.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Data;
using Telerik.Windows;
using Telerik.Windows.Controls;
using System.Net.Mail;
using System.Data.SqlClient;

// POS core
using RetailHero.POS;
using RetailHero.POS.Core;

// MEF types
using System.ComponentModel.Composition;
using RetailHero.POS.Core.Shared.MetaData;
using RetailHero.POS.Core.Shared.Contracts.Extensions;
using RetailHero.POS.Core.Shared.Contracts.Views;
using RetailHero.POS.Core.Shared.Contracts.Models;
using System.Runtime.Remoting.Proxies;

namespace ValleRio
{
    /// <summary>
    /// Exported through MEF as an ICustomExtension so the host can compose it; the UID string given
    /// here is the same value that Transaction_CustomActionEvent compares against.
    /// </summary>
    [Export(typeof(ICustomExtension)), ExtensionMetadata(
             "ValleRioController", // Controller Name that matches from the extension name MEF tag.
             "ValleRio Loader", // Display Name
             "ElriRia Limited", // Company 
             "BA0CE2AC-72DD-4FF7-B0B6-12849A6B19D8", // UID for the Task
             1, 0, 0
            )]
    public class ValleRioController : ICustomExtension
    {
        // We'll need references to stuff..
        private RetailHero.POS.Core.Shared.Contracts.Models.ITransaction Transaction { get; set; }
        private RetailHero.POS.Core.Shared.Contracts.ViewModels.ITransactionViewModel TransactionViewModel { get; set; }
        private RetailHero.POS.Core.Shared.Contracts.Views.IPOSMainWindow MainWindow { get; set; }
        private RetailHero.POS.Core.Shared.Contracts.Views.ILayoutView LayoutView { get; set; }
        /// <summary>
        /// Each service below is fetched only if it is registered; an unregistered service leaves
        /// its property null.
        /// </summary>
        private RetailHero.POS.Core.Shared.Services.ServiceProvider serviceProvider = RetailHero.POS.Core.Shared.Services.ServiceProvider.Instance;

        /// <summary>
        /// Set to this object by the constructor, so a later construction replaces it.
        /// </summary>
        public static ValleRioController instance = null;

        /// <summary>
        /// Ends the innermost debug group by logging its closing tag and then popping it. Nothing
        /// happens when no group is open, so an unmatched call cannot throw.
        /// </summary>
        public void popDebugGroup()
        {
            if (debugGroupStack.Count() > 0)
            {
                debug("</{0}>", debugGroupStack.Peek());
                debugGroupStack.Pop();
            }
        }

        /// <summary>
        /// Forwards to the static GWOGlobal.CurrentWebOrder, so this controller and any other code
        /// work on one shared order object.
        /// </summary>
        public ElriRiaWebOrder CurrentWebOrder
        {
            get { return GWOGlobal.CurrentWebOrder; }
            set { GWOGlobal.CurrentWebOrder = value; }
        }

        public Stack<string> debugGroupStack = new Stack<string>();
        /// <summary>
        /// Reading returns the innermost group and throws when none is open. Setting opens a nested
        /// group, and each handler below pairs that with a popDebugGroup call so the stack stays
        /// balanced across events.
        /// </summary>
        public string debugGroup
        {
            get { return debugGroupStack.Peek(); }
            set
            {
                string lower = value.ToLower();
                debugGroupStack.Push(lower);
                debug("<{0}>", lower);
            }
        }
        /// <summary>
        /// C# chooses this overload only when format arguments are passed; a plain debug("text")
        /// call binds to the prefixed version below. That means debug("&lt;/{0}&gt;", name) and the
        /// other formatted messages are written without the group prefix.
        /// </summary>
        public static void debug(string s, params object[] args) { GWOGlobal.debug(string.Format(s, args)); }
        /// <summary>
        /// Single-argument messages get the path of open groups prepended. For example, with
        /// 'tender' open, 'x' is logged as 'tender: x'.
        /// </summary>
        protected virtual void debug(string s)
        {
            string prefixed_s = string.Format("{0}: {1}", string.Join(">", debugGroupStack.ToArray().Reverse()), s);
            GWOGlobal.debug(prefixed_s);
        }
        /// <summary>
        /// The log handle is static, so finalizing this object closes the log for every user of
        /// GWOGlobal.
        /// </summary>
        ~ValleRioController() { GWOGlobal.finish();  }
        public ValleRioController()
        {
            instance                = this;
            // Debug mode is on only when the process was started with a /debug argument.
            // initLogging checks the same argument, so the desktop log file is opened in exactly
            // that case.
            GWOGlobal.DebugMode = Environment.GetCommandLineArgs().Contains("/debug");

            // init global debug stuff
            GWOGlobal.initLogging(GWOGlobal.DebugMode, "GWO4RMH");
            // Starts the shared current web order as a new, empty object. The handlers below treat
            // an ID greater than zero as an active web order.
            GWOGlobal.CurrentWebOrder = new ElriRiaRMHWeborder();

            // Determine the services container is registered with the required service or object.
            if (serviceProvider.IsRegistered(typeof(ITransaction)))
                Transaction = (RetailHero.POS.Core.Shared.Contracts.Models.ITransaction)this.serviceProvider.GetService(typeof(RetailHero.POS.Core.Shared.Contracts.Models.ITransaction));

            if (serviceProvider.IsRegistered(typeof(RetailHero.POS.Core.Shared.Contracts.ViewModels.ITransactionViewModel)))
                TransactionViewModel = (RetailHero.POS.Core.Shared.Contracts.ViewModels.ITransactionViewModel)this.serviceProvider.GetService(typeof(RetailHero.POS.Core.Shared.Contracts.ViewModels.ITransactionViewModel));

            if (serviceProvider.IsRegistered(typeof(RetailHero.POS.Core.Shared.Contracts.Views.IPOSMainWindow)))
                MainWindow = (RetailHero.POS.Core.Shared.Contracts.Views.IPOSMainWindow)this.serviceProvider.GetService(typeof(RetailHero.POS.Core.Shared.Contracts.Views.IPOSMainWindow));

            debug("All good in tha hood brutha! Woot!");

            // setup GWO
            GWO.init();

            // Hook into the events raised by RMH POS to manage the transaction and processing.
            debug("Binding to POS events");
            Transaction.TenderEvent_Completed += new RetailHero.POS.Contracts.TenderEventCompletedHandler(Transaction_TenderEvent_Completed);
            Transaction.TenderEvent_Invoked += new RetailHero.POS.Contracts.TenderEventInvokedHandler(Transaction_TenderEvent_Invoked);
            // TransactionEvent_Completed gets two subscriptions: this empty handler and
            // TransactionEvent_TransactionEvent_Completed below, which does the closing work.
            Transaction.TransactionEvent_Completed += new RetailHero.POS.Contracts.TransactionEventCompletedHandler(Transaction_TransactionEvent_Completed);
            Transaction.TransactionEvent_PostedAfter += new CancelEventHandler(Transaction_TransactionEvent_PostedAfter);
            // PostedBefore is the only subscribed event whose handler can cancel posting, through
            // its CancelEventArgs.
            Transaction.TransactionEvent_PostedBefore += new CancelEventHandler(Transaction_TransactionEvent_PostedBefore);
            Transaction.CustomActionEvent += new RetailHero.POS.Contracts.CustomActionEventHandler(Transaction_CustomActionEvent);

            Transaction.TransactionEvent_PostCompleted += new RetailHero.POS.Contracts.TransactionEventPostingCompleted(TransactionEvent_TransactionEvent_PostCompleted);
            Transaction.TransactionEvent_InvokeFinishedDialog += new RetailHero.POS.Contracts.TransactionEventInvokeFinishedDialogHandler(TransactionEvent_TransactionEvent_InvokeFinishedDialog);
            Transaction.TransactionEvent_Completed += new RetailHero.POS.Contracts.TransactionEventCompletedHandler(TransactionEvent_TransactionEvent_Completed);
            Transaction.ItemEvent_QuantityChanged += new RetailHero.POS.Contracts.ItemEventQuantityChangedHandler(Transaction_ItemEvent_QuantityChanged);
            debug("Bound events -> OK");
        }


        /// <summary>
        /// Runs when a transaction completes. It re-reads the web order from the transaction
        /// reference, and if one with a positive ID is active, it closes that order. The pop sits
        /// in finally so the group stack stays balanced even if closing throws.
        /// </summary>
        private void TransactionEvent_TransactionEvent_Completed()
        {
            try
            {
                debugGroup = "TransactionEvent:Completed";
                debug("Checking for active weborder..");
                if (setCurrentWebOrder())
                {
                    if (GWOGlobal.CurrentWebOrder != null && GWOGlobal.CurrentWebOrder.ID > 0)
                    {
                        debug("Got WebOrder.. attempting to close.");
                        closeCurrentWebOrder(GWOGlobal.CurrentWebOrder);
                    }
                }
            }
            finally
            {
                popDebugGroup();
            }
        }

        private void TransactionEvent_TransactionEvent_InvokeFinishedDialog()
        {
        }

        /// <summary>
        /// After posting, this builds a newline-separated key=value body and triggers the mail for
        /// the current web order. The cast requires the shared order to be an ElriRiaRMHWeborder.
        /// Any exception inside, including a failed cast, is only logged, so the already-posted
        /// transaction is left as is.
        /// </summary>
        private void TransactionEvent_TransactionEvent_PostCompleted(int transactionNumber, RetailHero.POS.Core.Shared.Enumerations.TransactionType transactionType)
        {
            /// perform the NScMail fulfillment stuff right here
            /// 
            try
            {
                debugGroup = "TransactionEvent:PostCompleted";
                try
                {
                    ElriRiaRMHWeborder order = (ElriRiaRMHWeborder)GWOGlobal.CurrentWebOrder;
                    if (order != null && order.ID > 0)
                    {
                        debug("Preparing for processed.xml NSc Mail insertion");
                        string delim = "\n";
                        List<string> output = new List<string>();
                        // A negative total tendered labels the mail 'refunded'; zero or any
                        // positive total gives 'processed'.
                        string transactiontype = Convert.ToDecimal(Transaction.Transaction_TotalTendered) < 0 ? "refunded" : "processed";
                        output.Add("cashiername=" + Transaction.Cashier.Name);
                        output.Add("transactionnumber=" + transactionNumber.ToString());

                        // do we have any ReasonCode for any of the items?
                        String reasoncode = "";
                        // Only stock lines are scanned: positive ID, an item present, and a type
                        // other than NotInStock. This is the same filter that preparePaymentPlugin
                        // uses. The first line with a return reason supplies the code, and later
                        // lines cannot replace it.
                        foreach (ITransactionItem item in Transaction.TransactionItemCollection.Where(t => t.ID > 0 && t.Item != null && t.Item.ItemType != RetailHero.POS.Core.Shared.Enumerations.ItemType.NotInStock))
                        {
                            debug("TransactionItem: ID {0}, Description {1}", item.ID, item.Description);
                            if (reasoncode == "" && item.ReturnReasonCode != null)
                                reasoncode = item.ReturnReasonCode.Code;
                        }
                        // The reasoncode entry is left out when no line had a reason.
                        if (reasoncode != "")
                            output.Add("reasoncode=" + reasoncode);

                        // add details of shipping service, if known
                        ITransactionItem shippingLine = getShippingCharge();
                        // When no SHIPPING charge exists, getShippingCharge has already shown an
                        // error dialog, and the shippingservice entry is left out.
                        if(shippingLine != null)
                            output.Add("shippingservice=" + shippingLine.Description);

                        // For transaction 42 with reason R1 and a shipping line, the body reads
                        // cashiername=…, transactionnumber=42, reasoncode=R1 and
                        // shippingservice=…, joined by \n in that order.
                        string content = string.Join(delim, output.ToArray());
                        GWOGlobal.CurrentWebOrder.triggerNScMail(transactiontype, Transaction.Customer.EmailAddress, content);
                    }
                }
                catch(Exception e)
                {
                    debug("TransactionEvent_TransactionEvent_PostCompleted ERROR: : " + e.Message);
                }
            }
            finally
            {
                popDebugGroup();
            }
        }

        private void Transaction_TransactionEvent_Completed()
        {
        }

        /// <summary>
        /// Returns the first charge line whose lookup code equals ILC ignoring case, so 'shipping'
        /// matches 'SHIPPING'. A charge line is one with an ID of zero or below, or one whose item
        /// is NotInStock. Every line is logged first for tracing. Returns null when nothing
        /// matches.
        /// </summary>
        protected ITransactionItem getChargeByILC(string ILC)
        {
            debug("Looking for CHARGE lineitem with ILC {0}", ILC);
            foreach (ITransactionItem item in Transaction.TransactionItemCollection)
            {
                debug("TransactionItem: ID {0}, Description {1}", item.ID, item.Description);
                if (item.Item == null)
                    debug("TransactionItem: item is NULL");
                else
                    debug("TransactionItem: ID {0}, Item.ID: {1}, Type: {2}", item.ID, item.Item.ID, item.Item.ItemType);
            }
            IEnumerable<ITransactionItem> possibleItem = Transaction.TransactionItemCollection.Where(t => ((t.ID <= 0 || (t.Item != null && t.Item.ItemType == RetailHero.POS.Core.Shared.Enumerations.ItemType.NotInStock))
                                                                           && t.ItemLookupCode.ToUpper() == ILC.ToUpper()));
            return possibleItem.Count() > 0 ? possibleItem.First() : null;
        }

        /// <summary>
        /// Returns the SHIPPING charge line. A missing one raises an error dialog on every call and
        /// still returns null, so callers check for null.
        /// </summary>
        public ITransactionItem getShippingCharge()
        {
            ITransactionItem ship = getChargeByILC("SHIPPING");
            if (ship == null) 
                GWOGlobal.error("Failed to obtain shipping charge!", "GWO Error");
            return ship;
        }

        /// <summary>
        /// Keeps a single TAX charge: an existing line gets its effective price changed, and a new
        /// charge is added only when none is found. This keeps repeated lookups from stacking tax
        /// lines.
        /// </summary>
        public void setTaxCharge(decimal amount)
        {
            ITransactionItem tax = getChargeByILC("TAX");
            if (tax == null)
            {
                debug("Could not locate tax charge so adding a new one..");
                Transaction.Charge_Add("TAX", amount);
            }
            else
            {
                debug("TAX charge exists so changing effective price");
                tax.ChangeItemEffectivePrice(amount);
            }
        }

        /// <summary>
        /// Sets the order's Exchange row to status 1 by ID over the shared GWO connection, then may
        /// deactivate the customer, then clears the shared order. A database failure is shown as an
        /// error but does not stop the later steps. The final reset acts on
        /// GWOGlobal.CurrentWebOrder, not on the order argument.
        /// </summary>
        public void closeCurrentWebOrder(ElriRiaWebOrder order)
        {

            /// mark the order as having been successfully processed through NSPI 
            debug("closeWebOrder() is beginning...");
            try
            {
                debug("Updating exchange table record status..");
                string SQL = "UPDATE Exchange SET status=1 WHERE ID=@nId";
                debug("Preparing to update exchange table with {0}", SQL);
                SqlCommand update = new SqlCommand(SQL, GWO.connection);
                debug("Using nID param with value: {0}", order.ID);
                update.Parameters.Add("@nId", System.Data.SqlDbType.Int).Value = order.ID;
                debug("Executing update on exchange table!");
                update.ExecuteNonQuery();
                debug("Execution completed!");
            }
            catch (Exception e)
            {
                GWOGlobal.error("An error occured while attempting to close the web order:" + e.Message, "GWO Error");
            }
            finally
            {
                debug("Moving on...");
            }

            // see what XML flags we have 
            debug("Retrieving weborder to check options");
            if (order != null && order.ID > 0)
            {
                /// possibly mark the customer as INACTIVE so they don't clog the system up in RMH POS..including EBAY customers
                /// and other customers we want to create temporarily.
                GWOGlobal.debug("Found valid XML");
                // The CUSTOMERISTEMPORARY option defaults to '0' when absent. When
                // XMLUtils.StringAsBool reads it as true, the customer of this transaction number
                // is set inactive.
                if (XMLUtils.StringAsBool(order.OrderOption("CUSTOMERISTEMPORARY", "0")))
                {
                    debug("Marking customer INACTIVE because he/she is temporary");
                    // TOP 1 picks a single CustomerID from the Transaction rows that carry this
                    // transaction number.
                    string sSQL = "UPDATE Customer SET Active=0 WHERE Customer.ID IN (SELECT TOP 1 CustomerID FROM [Transaction] WHERE [Transaction].TransactionNumber=" + Transaction.Transaction_Number.ToString() + ")";
                    ElriRiaWebOrder.execCommand(sSQL);
                }
                else
                {
                    debug("Customer is NOT temporary so moving on!");
                }
            }
            debug("closeWebOrder() is complete.");
            // reset the exchangeId value!
            GWOGlobal.CurrentWebOrder.ID = 0;
            // Zeroing the ID and calling reset leave the shared object as a non-web order, so the
            // next transaction starts clean.
            GWOGlobal.CurrentWebOrder.reset();
        }

        /// <summary>
        /// A transaction counts as a web order only when its reference starts with 'Order #'
        /// (case-sensitive). In that case, getOrderById's result with that reference is returned.
        /// Otherwise the shared order ID is zeroed so later handlers see no active order.
        /// </summary>
        private bool setCurrentWebOrder()
        {
            // check for weborders and setGlobals as required
            debug("Checking to see if this is a weborder");
            if (Transaction.Transaction_ReferenceNumber != null && Transaction.Transaction_ReferenceNumber.StartsWith("Order #"))
            {
                // order it most likely, so fetch details from NS
                debug("Seems we have a weborder, attempting to retrieve the details..");
                return ElriRiaWebOrder.getOrderById(0, Transaction.Transaction_ReferenceNumber); // returns boolean, so return that, if all good all done!
            }
            else
            {
                // nothing to worry about, this BIDC is operating in standalone mode and this should be ignored
                GWOGlobal.CurrentWebOrder.ID = 0;
                return false;
            }
        }

        /// <summary>
        /// Builds the payment plugin from several inputs: the order, the SHIPPING line's extended
        /// price (0.00 when the line is absent), the mapped transaction type, the transaction's
        /// return reason code, per-tender totals and one item for each stock line. Configure runs
        /// before any AddItem call.
        /// </summary>
        private GWOPaymentBase preparePaymentPlugin(ElriRiaWebOrder order, decimal OrderTotal)
        {
            ElriRiaWebOrder GWORMHOrder = GWOGlobal.CurrentWebOrder;
            debug("setupPaymentSystem: OrderID: {0}", order.ID);
            decimal ShippingCharge = 0.00M;
            ITransactionItem ship = getShippingCharge();
            if (ship != null)
                ShippingCharge = ship.ExtendedPrice;
            debug("setupPaymentSystem: ShippingCharge: {0}", ShippingCharge);
            debug("setupPaymentSystem: OrderNumber: {0}", order.orderNumber);
            debug("setupPaymentSystem: OrderTotal: {0}", OrderTotal);

            // grab reason code
            string reasonCode = "";
            if (GWO.Transaction.Transaction_ReturnReasonCode != null)
                reasonCode = GWO.Transaction.Transaction_ReturnReasonCode.Code;

            // grab the Tender IDs and their amounts
            Dictionary<string, decimal> tenders = new Dictionary<string, decimal>();
            // Amounts are summed per tender ID. For example, two entries for tender 3 of 10 and 5
            // give the key '3' the value 15. For a new key, TryGetValue leaves amount at 0.
            foreach (ITenderEntry o in GWO.Transaction.TenderEntryCollection)
            {
                debug("Adding tender with ID: {0} and amount {1}", o.TenderID, o.Amount);
                tenders.TryGetValue(o.TenderID.ToString(), out decimal amount);
                tenders[o.TenderID.ToString()] = amount + o.Amount;
            }

            // create the plugin representing this payment
            GWOPaymentBase paymentPlugin = new GWOPaymentBase();
            paymentPlugin.Configure(order, ShippingCharge, getTransactionTypeAsRMSType(), reasonCode, tenders, TenderMatchMethod.ByID);
            int ID;
            foreach (ITransactionItem t in Transaction.TransactionItemCollection.Where(t => t.ID > 0 && t.Item != null && t.Item.ItemType != RetailHero.POS.Core.Shared.Enumerations.ItemType.NotInStock).ToList())
            {
                debug("TransactionItem: ID {0}, Description {1}", t.ID, t.Description);
                debug("setupPaymentSystem: Adding Item {0}: '{1}' > {2}. Qty: {3} @ {4}", t.Item.ID, t.ItemLookupCode, t.Description, t.Quantity, t.EffectivePrice);
                // HQ editions identify items by HQID, and other editions use the local Item.ID.
                // The HQ flag is read from the shared current web order, not from the order
                // argument.
                if(GWORMHOrder.isHQEdition)
                    ID = t.Item.HQID;
                else
                    ID = t.Item.ID;
                string discountCode = t.DiscountReasonCode == null ? "" : t.DiscountReasonCode.Code;
                // A line counts as taxable when its tax amount is above zero. A line without a
                // discount reason passes an empty discount code.
                paymentPlugin.AddItem(ID.ToString(), t.ItemLookupCode, t.Description, t.EffectivePrice, Convert.ToDecimal(t.Quantity), t.TaxAmount > 0, discountCode);
            }

            return paymentPlugin;
        }

        /// <summary>
        /// Maps the POS type to TXNType: Sale to Sale, Layaway to BackOrder, Order to Quote,
        /// ServiceOrder to WorkOrder. Every other type gives None.
        /// </summary>
        private TXNType getTransactionTypeAsRMSType()
        {
            switch (Transaction.Transaction_TransactionType)
            {
                case RetailHero.POS.Core.Shared.Enumerations.TransactionType.Sale:
                    return TXNType.Sale;
                case RetailHero.POS.Core.Shared.Enumerations.TransactionType.Layaway:
                    return TXNType.BackOrder;
                case RetailHero.POS.Core.Shared.Enumerations.TransactionType.Order:
                    return TXNType.Quote;
                case RetailHero.POS.Core.Shared.Enumerations.TransactionType.ServiceOrder:
                    return TXNType.WorkOrder;
            }
            return TXNType.None;
        }

        /// <summary>
        /// Setting Cancel to true stops posting. It starts false, so non-web transactions post
        /// normally. For a web order, posting is cancelled when Settle returns false, or when
        /// preparing or settling throws; in the throwing case an error dialog is also shown.
        /// </summary>
        private void Transaction_TransactionEvent_PostedBefore(object sender, CancelEventArgs e)
        {
            // this fires as soon as tender box is closed and processing begins..
            debugGroup = "payments";
            debug("Transaction_TransactionEvent_PostedBefore begins");

            // start with everything looking positive..
            e.Cancel = false;
            try
            {
                ElriRiaRMHWeborder order = (ElriRiaRMHWeborder)GWOGlobal.CurrentWebOrder;
                if (order != null && order.ID > 0)
                {
                    debug("Current transaction IS a weborder!");

                    /// we need the "amount charged" for the *CreditCard* tender so here we are..
                    /// 
                    int CreditCardTenderID = XMLUtils.XMLAttribAsInt(order.CreditCardNode, "tenderid", 0);
                    debug("CreditCard Tender ID from XML is {0} ", CreditCardTenderID);
                    ITenderEntry CreditCardTender = order.getTenderByTenderID(CreditCardTenderID);
                    decimal transactionAmount = 0;
                    if(CreditCardTender != null)
                        transactionAmount = CreditCardTender.Amount;
                    debug("CreditCard Tender amount is: {0}", transactionAmount);

                    try
                    {
                        GWOPaymentBase paymentPlugin = preparePaymentPlugin(GWOGlobal.CurrentWebOrder, transactionAmount);
                        debug("paymentPlugin prepared OK, calling Settle()");
                        e.Cancel = !paymentPlugin.Settle();
                        debug("Settle completed...");

                        if (e.Cancel)
                        {
                            // A plain settle failure is only logged here with the plugin's last
                            // error; no dialog is shown.
                            debug(paymentPlugin.LastErrorMessage);
                        }
                    }
                    catch (Exception eDuring)
                    {
                        GWOGlobal.error("ElriRia ERROR: Transaction_TransactionEvent_PostedBefore: " + eDuring.Message, "GWO Error");
                        e.Cancel = true;
                    }
                }
                else
                {
                    debug("Current transaction IS NOT a weborder!");
                }
            }
            finally 
            {
                debug("Transaction_TransactionEvent_PostedBefore ends");
                popDebugGroup();
            }


        }

        private void Transaction_TransactionEvent_PostedAfter(object sender, CancelEventArgs e){
            try {
                debugGroup = "postedafter";
                debug("nothing to do");
            }
            finally {
                popDebugGroup();
            }
        }


        /// <summary>
        /// Asks the plugin for tax on the transaction total and sets the TAX charge from the
        /// answer. A result of -1 means failure: the error is shown and tax is set to 0. A result
        /// of -2 leaves the TAX charge untouched. Any other value, for example 12.50, becomes the
        /// TAX line's price.
        /// </summary>
        public void performTaxLookup()
        {
            /// this performs a tax lookup against the total amount of the transaction
            /// 
            GWOPaymentBase paymentPlugin = preparePaymentPlugin(GWOGlobal.CurrentWebOrder, Transaction.Transaction_Total);
            debug("Performing tax lookup using payment plugin");
            decimal taxAmount = paymentPlugin.TaxLookup();
            debug("Tax Lookup returned: {0} getLastError was: {1}", taxAmount, paymentPlugin.LastErrorMessage);
            if (taxAmount == -1)
            {
                GWOGlobal.error("Error during TaxLookup: " + paymentPlugin.LastErrorMessage, "GWO Error");
                setTaxCharge(0);
            }
            else if (taxAmount != -2)
            {
                // -2 means we're using local tax rules
                setTaxCharge(taxAmount);
            }
        }

        /// <summary>
        /// Only logs inside a group of its own; the push and pop happen right next to each other.
        /// </summary>
        private void Transaction_TenderEvent_Completed(RetailHero.POS.Core.Shared.Contracts.Models.ITenderEntry tender, EventArgs e)
        {

            debugGroup = "complete";
            debug("Transaction_TenderEvent_Completed"); // This event is triggered when the Tendering Window is closed Back to the Transaction. 
            popDebugGroup();
        }

        /// <summary>
        /// Runs when the tender screen opens. For a web order, the optional tax lookup updates the
        /// TAX charge before populateTenders runs. Exceptions are caught and shown in a dialog, so
        /// the popDebugGroup after the catch is still reached.
        /// </summary>
        private void Transaction_TenderEvent_Invoked(EventArgs e)
        {
            /// This is perfect at it's essential nature because it is where the totals are all in place
            /// this also allows us to do things like set the TAX to 0 before anything is added to the transaction!
            /// 
            debugGroup = "tender";

            debug("Transaction_TenderEvent_Invoked"); // this event is triggered when the Tendering Screen is Shown. 

            try
            {
                // set current weborder
                if (!this.setCurrentWebOrder())
                {
                    debug("WARNING: Current transaction is NOT a weborder!");
                }
                else
                {
                    /// put tax lookup here so it happens BEFORE we put pre-authorization on TENDER
                    /// 
                    if (CurrentWebOrder.usingTaxCalculationService)
                        performTaxLookup();

                    // The good part.. populate the tenders..
                    CurrentWebOrder.populateTenders();
                }
            }
            catch (Exception ex)
            {
                GWOGlobal.error("Error during tender invoke routine: " + ex.Message, "GWO Error");
            }
            /// end of catch block
            popDebugGroup();
        }


        private void Transaction_ItemEvent_QuantityChanged(RetailHero.POS.Core.Shared.Contracts.Models.ITransactionItem changedItem, double oldItemQuantity, double newItemQuantity, System.ComponentModel.CancelEventArgs e)
        {
            // Every quantity change only returns focus to the transaction view; the change itself
            // is never cancelled.
            TransactionViewModel.TransactionView_Focus();
        }

        /// <summary>
        /// Acts only when the parameter is a string equal to the extension's UID, in which case it
        /// opens the order list. Every other custom action is ignored.
        /// </summary>
        private void Transaction_CustomActionEvent(object parameter, EventArgs e)
        {
            if (!(parameter is string))
                return;

            if (parameter.ToString() == "BA0CE2AC-72DD-4FF7-B0B6-12849A6B19D8")
            {
                GWO.ShowOrderList();
            }
        }
    }
}
