/*
 * View for the customer selection step. InitForm builds a SelectCustomerViewModel, runs its Init
 * and makes it the DataContext. It then fills the shipping and billing labels with the current web
 * order's addresses, formatted as text by formatAddressAsText.
 */
using System.Windows;
using System.Windows.Controls;

using RetailHero.POS.Core.Shared.BaseClasses;
using RetailHero.POS.Core.Shared.Commands;
using RetailHero.POS.Core.Shared.Services;
using RetailHero.POS.Core.Shared.Helpers;



using ValleRio.ViewModels;


using Telerik.Windows.Controls;

namespace ValleRio.Views
{
    /// <summary>
    /// Interaction logic for SelectCustomerControl.xaml
    /// </summary>
    /// 
    public partial class SelectCustomerControl : BaseRHControl, IElriRiaRMHControl
    {
        public void debug(string s)
        {
            GWOGlobal.debug(s);
        }

        public SelectCustomerViewModel Model;

        public SelectCustomerControl()
        {
            debug("Select customer view model INITIALIZING");
            InitializeComponent();
        }

        public void InitForm()
        {
            debug("Select customer view model LOADED");

            Model = new SelectCustomerViewModel();
            Model.Init();
            this.DataContext = Model;

            // The addresses are set directly on the labels rather than through bindings on the
            // view model.
            lblShippingAddress.Content = GWOGlobal.CurrentWebOrder.formatAddressAsText(GWOGlobal.CurrentWebOrder.ShippingAddress);
            lblBillingAddress.Content = GWOGlobal.CurrentWebOrder.formatAddressAsText(GWOGlobal.CurrentWebOrder.BillingAddress);
        }

        /// <summary>
        /// Clears any selection the grid picked up on load, so SelectCustomerCommand stays disabled
        /// until the user picks a customer, then gives the grid focus.
        /// </summary>
        private void CustomerGrid_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as RadGridView).UnselectAll();

            // Bring it back into focus
            (sender as RadGridView).Focus();
        }

        private void SetShippingAddressContent(object sender, RoutedEventArgs e)
        {
        }

        private void SetBillingAddressContent(object sender, RoutedEventArgs e)
        {
        }


    }
}
