/*
 * Backs the customer choice step for the current web order. It exposes the order's candidate
 * customers from GWOGlobal, a search text and the selected customer, and offers two commands that
 * each end the step. Selecting merges into an existing customer by copying its account number onto
 * the current web order and closing with CUSTOMER_IMPORT; creating closes with CUSTOMER_CREATE.
 * Both ask for Yes/No confirmation first, and a No leaves the dialog open with nothing changed.
 * The select command is enabled only while a customer is selected.
 */
using System.Linq;
using System.Windows;

using RetailHero.POS.Core.Shared.Commands;
using RetailHero.POS.Core.Shared.Services;
using RetailHero.POS.Core.Shared.Helpers;

using Telerik.Windows.Controls;
using System.Windows.Controls;
using System.Windows.Input;

using ValleRio.Views;

using System.Collections.ObjectModel;

namespace ValleRio.ViewModels
{
    //===========================
    // the following class represents view-model for 'select customer' step of Get WebOrders
    //===========================
    public class SelectCustomerViewModel : GWOViewModel
    {

        private RelayCommand _selectCustomerCommand;
        private RelayCommand _createNewCustomerCommand;
        private CustomerSummary _selectedCustomer;

        /// <summary>
        /// Starts empty rather than null, so bindings to SearchCriteria see a string from the
        /// start.
        /// </summary>
        private string _searchCriteria = string.Empty;
        //===========================
        // constructor
        //===========================
        public SelectCustomerViewModel()
        {
        }

        //===========================
        public string SearchCriteria
        {
            get { return _searchCriteria; }
            set
            {
                _searchCriteria = value;

                NotifyPropertyChanged("SearchCriteria");
            }
        }

        //===========================
        public ObservableCollection<CustomerSummary> CustomerList
        {
            get
            {
                // Read from the current web order on each get, so the grid shows whatever list
                // that order holds; no list is kept in this class.
                return GWOGlobal.CurrentWebOrder.CustomerList;
            }
        }


        //===========================
        public System.Windows.Input.ICommand SelectCustomerCommand
        {
            get { return _selectCustomerCommand ?? (_selectCustomerCommand = new RelayCommand(ExecuteSelectCustomer, CanSelectCustomerCommand)); }
        }

        //===========================
        public System.Windows.Input.ICommand CreateNewCustomerCommand
        {
            get { return _createNewCustomerCommand ?? (_createNewCustomerCommand = new RelayCommand(ExecuteCreateNewCustomer, CanCreateNewCustomer)); }
        }

        //===========================
        private void ExecuteCreateNewCustomer(object parameter)
        {
            debug("ExecuteCreateNewCustomer called.. calling ORderStepTwo..");

            // Make sure the user is not trying to overwrite an existing customer...
            if (MessageBox.Show("This will create a new customer in the database - are you sure\nyou want to do this?\n\nIf the customer already exists simply select the customer above,\nthen click the 'Use Selected Customer' button.", "Create New Customer", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Only the Yes answer closes the dialog; creating the customer is left to whatever
                // handles CUSTOMER_CREATE.
                Close(GWODialogResult.CUSTOMER_CREATE);
            }


        }

        //===========================
        private void ExecuteSelectCustomer(object parameter)
        {
            if (MessageBox.Show("This will merge & update the Customer Details from the WebOrder in to the selected customer, continue ?", "Confirm Customer Selection", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                debug("ExecuteSelectCustomer called  socalling OrderStepTwo with account number {0}", SelectedCustomer.AccountNumber);
                // The account number is written before Close, so whatever handles CUSTOMER_IMPORT
                // finds the chosen customer already on the web order.
                GWOGlobal.CurrentWebOrder.AccountNumber = SelectedCustomer.AccountNumber;


                Close(GWODialogResult.CUSTOMER_IMPORT);
            }


        }

        //===========================
        private bool CanCreateNewCustomer(object parameter)
        {
            return true;
        }

        //===========================
        private bool CanSelectCustomerCommand(object parameter)
        {
            // Guards ExecuteSelectCustomer, which reads SelectedCustomer.AccountNumber without a
            // null check.
            return SelectedCustomer != null;
        }


        //===========================
        public CustomerSummary SelectedCustomer
        {
            get { return _selectedCustomer; }
            set
            {
                _selectedCustomer = value;
                NotifyPropertyChanged("SelectedCustomer");
            }
        }

        //===========================
        public void Init()
        {
            GetItems();
        }


        //===========================
        private async void GetItems()
        {
            // Loads nothing itself; it raises and lowers IsBusy around a debug line, since the
            // customer list comes from the web order.
            IsBusy = true;
            debug("CustomerList: GetItems is called()..");

            IsBusy = false;
        }



    }
}
