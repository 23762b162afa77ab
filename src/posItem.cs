/*
 * Holds one line item's values, with strings defaulting to empty and numbers to zero, plus a
 * one-line text summary from ToString.
 */
using System;

namespace ValleRio
{
    /// <summary>
    /// An item slated to be added to the NitroPOS order
    /// </summary>
    public class posItem
    {
        public int ID;
        /// <summary>
        /// Not set here, so it stays Guid.Empty until assigned.
        /// </summary>
        public Guid UniqueIdentifier;

        public string ItemLookupCode = String.Empty;
        public double Quantity = 0;
        public decimal Cost = 0;
        public decimal Price = 0;
        public string Description = String.Empty;
        public string Comment = String.Empty;
        public decimal UnitTax = 0;

        public string DiscountCode = String.Empty;
        public int ItemTaxID = 0;
        public bool IsTaxable = true;


        /// <summary>
        /// The summary leaves out Cost, UnitTax, DiscountCode, IsTaxable and UniqueIdentifier, and
        /// prefixes the quantity with "#".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Item.ID: {0}, ItemLookupCode: {1}, '{2}', Qty: #{3}, Price: {4}, Comment: {5}, TaxID: {6}", this.ID, this.ItemLookupCode, this.Description, this.Quantity, this.Price, this.Comment, this.ItemTaxID);
        }
    }

}
