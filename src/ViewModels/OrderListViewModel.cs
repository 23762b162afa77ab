/*
 * Backs the order-list dialog. It loads orders through OrderDataManager into an observable list
 * and tracks the selected order. It exposes two commands that can run only while an order is
 * selected. Selecting an order closes this dialog and hands the order to GWOGlobal.CurrentWebOrder
 * for import. Printing launches PrintPicklist.exe with the order ID and an encoded connection
 * string, and cancelling closes the POS dialog with an exit result.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using RetailHero.POS.Core.Shared.BaseClasses;
using RetailHero.POS.Core.Shared.Commands;
using static ValleRio.GWOGlobal;

namespace ValleRio.ViewModels
{
    public partial class OrderListViewModel : GWOViewModel
    {
        #region Properties

        private string _searchCriteria = string.Empty;

        /// <summary>
        /// Replaced as a whole on each load rather than edited in place, so the view learns of a
        /// new list only through the notification in getOrderList.
        /// </summary>
        public ObservableCollection<ElriRiaWebOrder> OrderList { get; set; }

        private ElriRiaWebOrder _selectedItem;
        public ElriRiaWebOrder SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                // Bound views are told of the change; both commands test this value through
                // IsWebOrderSelected.
                NotifyPropertyChanged(nameof(this.SelectedItem));
            }
        }

        #endregion



        #region Commands

        private RelayCommand _printPicklistCommand;
        public ICommand PrintPicklistCommand
        {
            get
            {
                // Created on first access and reused afterwards, so every binding gets the same
                // command instance.
                if (_printPicklistCommand == null)
                    _printPicklistCommand = new RelayCommand(ExecutePrintPicklist, IsWebOrderSelected);
                return _printPicklistCommand;
            }
        }

        private RelayCommand _selectItemCommand;
        public ICommand SelectItemCommand
        {
            get
            {
                if (_selectItemCommand == null)
                    _selectItemCommand = new RelayCommand(ExecuteSelectItem, IsWebOrderSelected);
                return _selectItemCommand;
            }
        }

        #endregion

        #region Command Handlers

        private void ExecutePrintPicklist(object parameter)
        {
            // Resolves the helper executable under the install folder.
            string exe = GWO.getInstallFilePath("PrintPicklist.exe");
            string parms = "";

            // Arguments are the order ID, then /connectstring with the UTF-8 connection string in
            // Base64, then /debug and /devel if this process got them, then /print. For ID 42 with
            // neither flag, this gives "42 /connectstring <base64> /print".
            parms = SelectedItem.ID.ToString();
            parms += " /connectstring ";
            string connect = Convert.ToBase64String(Encoding.UTF8.GetBytes(GWO.getConnectionString(true)));
            parms += connect;
            if (Environment.GetCommandLineArgs().Contains("/debug")) parms = parms + " /debug";
            if (Environment.GetCommandLineArgs().Contains("/devel")) parms = parms + " /devel";
            parms = parms + " /print";
            debug("Executing PrintPicklist, PickListUtilPath is {0}", exe);
            // The encoded connection string is masked before logging; the empty check matters
            // because string.Replace throws on an empty search value.
            debug("Params: {0}", string.IsNullOrEmpty(connect) ? parms : parms.Replace(connect, "****"));
            // Starts the helper without waiting for it to exit.
            System.Diagnostics.Process.Start(exe, parms);
        }

        private void ExecuteSelectItem(object parameter)
        {
            // This dialog is closed before the import begins.
            Close("Selected Item");
            openOrder(SelectedItem);
        }

        private bool IsWebOrderSelected(object parameter)
        {
            // CanExecute for both commands, so neither handler runs with a null selection.
            return SelectedItem != null;
        }

        protected override void ExecuteCancel(object parameter)
        {
            // Overrides the base cancel so the POS dialog closes with the EXIT_GWO result.
            GWO.POSDialog.Close(GWODialogResult.EXIT_GWO); 
        }
        #endregion

        #region Constructor
        public OrderListViewModel()
        {
        }

        #endregion

        #region Initialization

        public void Init()
        {
            // Loads with a maximum status of 0, the same as GetItems' default.
            GetItems(0);
        }

        /// <summary>
        /// Loads the list of orders from POSTRANSACTION up to the given status
        /// </summary>
        /// <param name="nMaxStatusID"></param>
        public void GetItems(int nMaxStatusID=0)
        {
            getOrderList(nMaxStatusID);
        }

        /// <summary>
        /// Gets a list of records from POSTRANSACTION with the status specified
        /// </summary>
        /// <param name="nMaxStatusID"></param>
        public ObservableCollection<ElriRiaWebOrder> getOrderList(int nMaxStatusID)
        {
            // IsBusy stays true while the data manager call runs.
            IsBusy = true;
            // Both text arguments are passed as empty strings, so only nMaxStatusID changes
            // between calls.
            OrderList = OrderDataManager.getOrderList(string.Empty, string.Empty,nMaxStatusID);

            // Repopulate OrderList
            // OrderList has been replaced, so tell the view to rebind to it
            NotifyPropertyChanged(nameof(OrderList));
            IsBusy = false;
            return OrderList;
        }

        /// <summary>
        /// Returns the content of the first child element with the given name, or an empty string
        /// when no such child exists.
        /// </summary>
        private string getChildNodeContent(System.Xml.XmlNode xNode, string sChildNodeName)
        {
            System.Xml.XmlNode child = XMLUtils.getFirstChildByName(xNode, sChildNodeName);
            if (child != null) return XMLUtils.getElementContent(child);
            return string.Empty;
        }

        
        #endregion

        private void openOrder(ElriRiaWebOrder orderToImport) 
        {
            // Assign is called with true as its second argument. A false result skips
            // OrderImportStepOne and shows the parse error instead.
            if (GWOGlobal.CurrentWebOrder.Assign(orderToImport,true))
                GWO.OrderImportStepOne();
            else
                GWOGlobal.error("Unable to Import Order due to inability to parse order XML!", "GWO Error");            
        }
    }

}
