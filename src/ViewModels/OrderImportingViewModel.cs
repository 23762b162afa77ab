/*
 * View model for the order importing step. Init calls GetItems, which only sets IsBusy to true,
 * and nothing in this class sets it back to false, so the view stays in its busy state once Init
 * has run.
 */
using System.Windows;

using RetailHero.POS.Core.Shared.Commands;
using RetailHero.POS.Core.Shared.Services;
using RetailHero.POS.Core.Shared.Helpers;

using Telerik.Windows.Controls;
using System.Windows.Controls;

using RetailHero.POS.Core.Shared.BaseClasses;

using ValleRio.Views;


namespace ValleRio.ViewModels
{
    //===========================
    // the following class represents view-model for 'order importing' step of Get WebOrders
    //===========================
    public class OrderImportingViewModel : GWOViewModel
    {

        //===========================
        // constructor
        //===========================
        public OrderImportingViewModel()
        {

        }

        //===========================
        public void Init()
        {
            GetItems();


        }

        //===========================
        private async void GetItems()
        {
            IsBusy = true;

        }

    }

}
