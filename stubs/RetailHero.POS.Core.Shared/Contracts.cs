// Stand-in for the RetailHero POS SDK (RetailHero.POS.Core.Shared): the contracts, enumerations,
// event delegates and extension metadata that ValleRio uses. The POS itself provides the real ones.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RetailHero.POS.Core.Shared.Contracts.Models;
using RetailHero.POS.Core.Shared.Enumerations;

namespace RetailHero.POS.Core.Shared.Enumerations
{
    public enum TransactionType { Sale = 1, ServiceOrder = 2, Order = 3, Layaway = 4 }
    public enum ItemType { NotInStock }
    public enum ReasonCodeType { Discount }
}

namespace RetailHero.POS.Contracts
{
    public delegate void TenderEventCompletedHandler(ITenderEntry tender, EventArgs e);
    public delegate void TenderEventInvokedHandler(EventArgs e);
    public delegate void TransactionEventCompletedHandler();
    public delegate void TransactionEventInvokeFinishedDialogHandler();
    public delegate void TransactionEventPostingCompleted(int transactionNumber, TransactionType transactionType);
    public delegate void CustomActionEventHandler(object parameter, EventArgs e);
    public delegate void ItemEventQuantityChangedHandler(ITransactionItem changedItem, double oldItemQuantity, double newItemQuantity, CancelEventArgs e);
}

namespace RetailHero.POS.Core.Shared.Contracts.Models
{
    public interface ITransaction
    {
        event RetailHero.POS.Contracts.TenderEventCompletedHandler TenderEvent_Completed;
        event RetailHero.POS.Contracts.TenderEventInvokedHandler TenderEvent_Invoked;
        event RetailHero.POS.Contracts.TransactionEventCompletedHandler TransactionEvent_Completed;
        event RetailHero.POS.Contracts.TransactionEventInvokeFinishedDialogHandler TransactionEvent_InvokeFinishedDialog;
        event RetailHero.POS.Contracts.TransactionEventPostingCompleted TransactionEvent_PostCompleted;
        event CancelEventHandler TransactionEvent_PostedAfter;
        event CancelEventHandler TransactionEvent_PostedBefore;
        event RetailHero.POS.Contracts.CustomActionEventHandler CustomActionEvent;
        event RetailHero.POS.Contracts.ItemEventQuantityChangedHandler ItemEvent_QuantityChanged;

        ICashier Cashier { get; }
        ICustomer Customer { get; }
        IEnumerable<ITenderEntry> TenderEntryCollection { get; }
        IEnumerable<ITransactionItem> TransactionItemCollection { get; }
        string Transaction_Comment { get; set; }
        int Transaction_Number { get; }
        string Transaction_ReferenceNumber { get; set; }
        IReasonCode Transaction_ReturnReasonCode { get; }
        decimal Transaction_Total { get; }
        decimal Transaction_TotalTendered { get; }
        decimal Transaction_TotalWillBeTendered { get; }
        TransactionType Transaction_TransactionType { get; set; }

        void Init(bool keepCustomer, object transaction);
        void Charge_Add(string code, decimal amount);
        void Customer_Add(ICustomer customer, bool recalculate);
        void Customer_Add(int customerID, bool recalculate);
        ICustomer Customer_CreateNewCustomerWithAccountNumber();
        ICustomer Customer_Get(string accountNumber);
        void Customer_SetShipTo(IShippingAddress address);
        void ItemTax_ApplyNoTaxForTransaction();
        void ItemTax_ApplyToItem(IItemTax tax, ITransactionItem item, object taxOverride, bool recalculate);
        IItemTax ItemTax_GetByID(int id);
        IItem Item_GetByID(int id);
        IItem Item_GetByILC(string itemLookupCode);
        IReasonCode ReasonCode_GetByCode(string code, ReasonCodeType type);
        IShippingAddress ShippingAddress_Create(ICustomer customer);
        IShippingAddress ShippingAddress_GetByID(int id);
        bool ShippingAddress_Save(IShippingAddress address);
        ITransactionItem TransactionItem_Add(IItem item, double quantity, bool isReturn, bool recalculate);
    }

    public interface ITransactionItem
    {
        int ID { get; }
        IItem Item { get; }
        string Description { get; set; }
        string ItemLookupCode { get; set; }
        string Comment { get; set; }
        double Quantity { get; }
        double QuantityOnOrder { get; set; }
        double QuantityOnBackOrder { get; set; }
        decimal EffectivePrice { get; }
        decimal ExtendedPrice { get; }
        decimal TaxAmount { get; }
        bool IsTaxed { get; }
        IItemTax ItemTax { get; }
        IReasonCode DiscountReasonCode { get; set; }
        IReasonCode ReturnReasonCode { get; }
        void ChangeItemEffectivePrice(decimal price);
    }

    public interface IItem
    {
        int ID { get; }
        int HQID { get; }
        string ItemLookupCode { get; }
        ItemType ItemType { get; }
        double Quantity { get; }
        double QuantityCommitted { get; }
    }

    public interface ITenderEntry
    {
        int TenderID { get; }
        decimal Amount { get; set; }
        string SerialNumber { get; set; }
        string VoucherNumber { get; set; }
        bool IsVoucherTender { get; }
    }

    public interface IItemTax
    {
        int ID { get; }
        string Description { get; }
    }

    public interface IReasonCode
    {
        int ID { get; }
        string Code { get; }
    }

    public interface ICashier
    {
        string Name { get; }
    }

    public interface ICustomer
    {
        int ID { get; }
        string AccountNumber { get; }
        string EmailAddress { get; }
        bool TaxExempt { get; }
        IList<IShippingAddress> ShippingAddressCollection { get; }
    }

    public interface IShippingAddress
    {
        int ID { get; }
        string Company { get; set; }
        string Address { get; set; }
        string Address2 { get; set; }
        string City { get; set; }
        string State { get; set; }
        string Country { get; set; }
        string Zip { get; set; }
    }
}

namespace RetailHero.POS.Core.Shared.Contracts.ViewModels
{
    public interface ITransactionViewModel
    {
        double BaseFontSize { get; }
        void TransactionView_Focus();
    }
}

namespace RetailHero.POS.Core.Shared.Contracts.Views
{
    public interface IPOSMainWindow { }
    public interface ILayoutView { }
}

namespace RetailHero.POS.Core.Shared.Contracts.Extensions
{
    public interface ICustomExtension { }
}

namespace RetailHero.POS.Core.Shared.MetaData
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ExtensionMetadataAttribute : Attribute
    {
        public ExtensionMetadataAttribute(string controllerName, string displayName, string company, string uid, int major, int minor, int build) { }
    }
}
