/*
 * Lists web orders filtered by status in a Telerik grid and handles the grid's context menu for
 * cancelling orders and sending customer messages. The grid, drop-down button and list box are
 * captured from their Loaded events, and a reload does nothing until both the grid and the
 * drop-down button exist. LastOrderStatusID remembers the filter so status changes re-query the
 * same list, and the status line is rebuilt after each reload and data load. Menu actions first
 * assign the selected order to GWOGlobal.CurrentWebOrder.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RetailHero.POS.Core.Shared.BaseClasses;
using RetailHero.POS.Core.Shared.Commands;

using Telerik.Windows.Controls;

using ValleRio.ViewModels;

namespace ValleRio.Views
{
    /// <summary>
    /// Interaction logic for OrderListControl.xaml
    /// </summary>
    /// 
    public partial class OrderListControl : BaseRHControl, IElriRiaRMHControl
    {

        public OrderListViewModel Model;

        public RadGridView OrderGrid;
        public RadDropDownButton DropDownButton;
        public ListBox ListBoxControl;

        /// <summary>
        /// Status filter last requested; 0 to 3 map to Unprocessed, Processed, Cancelled and
        /// Refunded in the status text.
        /// </summary>
        int LastOrderStatusID = 0;

        public OrderListControl()
        {
            InitializeComponent();
        }

        public void InitForm()
        {

            Model = new OrderListViewModel();
            Model.Init();
            
            this.DataContext = Model;

            resetOrderList();
        }

        private void BtnOrderTypes_Click(object sender, RoutedEventArgs e)
        {

            // The list item's Tag holds the status ID for that filter; the drop-down is closed
            // after the grid has been reloaded.
            reloadOrderList(Convert.ToInt16((sender as ListBoxItem).Tag));
            DropDownButton.IsOpen = false;
        }

        private void refreshOrderListStatusText()
        {
            // Before the grid has loaded there is no count to report, so a welcome text is shown
            // instead.
            if (OrderGrid == null) { lblRowCount.Content = "Welcome to Get WebOrders!"; return; }
            
            string OrderStatusText = "";

            switch (LastOrderStatusID)
            {
                case 0:
                    OrderStatusText = "Unprocessed ";
                    break;
                case 1:
                    OrderStatusText = "Processed ";
                    break;
                case 2:
                    OrderStatusText = "Cancelled ";
                    break;
                case 3:
                    OrderStatusText = "Refunded ";
                    break;
            }

            int nRowCount = OrderGrid.Items.Count;

            // For example, 1 processed order gives 'Displaying 1 Processed WebOrder' and 4 give
            // 'Displaying 4 Processed WebOrders'; an ID outside 0 to 3 leaves the status word out.
            lblRowCount.Content = String.Format("Displaying {0} {1}WebOrder{2}", nRowCount, OrderStatusText, nRowCount == 1 ? "" : "s");
            
        }

        public void reloadOrderList(int nOrderStatusID)
        {
            if (OrderGrid == null || DropDownButton == null) return;
            LastOrderStatusID = nOrderStatusID;

            OrderGrid.ItemsSource = Model.getOrderList(LastOrderStatusID);

            OrderGrid.Focus();

            refreshOrderListStatusText();

        }

        private void ItemGrid_Loaded(object sender, RoutedEventArgs e)
        {
            OrderGrid = sender as RadGridView;
        }

        public void resetOrderList()
        {
            if (ListBoxControl != null)
                ListBoxControl.SelectedIndex = 0;    
            
            reloadOrderList(0);
            
        }

        private void ListBox_Loaded(object sender, RoutedEventArgs e)
        {
            ListBoxControl = sender as ListBox;
            // A list box with no selection gets its first entry selected, so the visible filter
            // matches the default status 0.
            if (!((sender as ListBox).SelectedIndex > -1))
                (sender as ListBox).SelectedIndex = 0;
        }

        private void btnOrderTypes_Loaded(object sender, RoutedEventArgs e)
        {
            DropDownButton = sender as RadDropDownButton;
        }

        private void GridContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            RadMenuItem MenuItem = null;
            RadMenuItem SubMenuItem = null;
            RadContextMenu ParentContextMenu = sender as RadContextMenu;

            // Fixed positions in the context menu: entry 3 is the cancel-reason submenu and entry
            // 5 the send-message submenu, so reordering the menu's items changes what these point
            // to.
            RadMenuItem CancelOrderReasonMenu = ParentContextMenu.Items[3] as RadMenuItem;
            RadMenuItem SendMessageMenu = ParentContextMenu.Items[5] as RadMenuItem;

            // Message templates depend on the selected order, so this submenu is rebuilt on every
            // open and disabled when it ends up empty.
            SendMessageMenu.Items.Clear();
            if (Model.SelectedItem != null)
            {

                ObservableCollection<NScMailTemplate> Templates = Model.SelectedItem.GetCustomNScMailTemplates();
                foreach (NScMailTemplate Template in Templates)
                {
                    SubMenuItem = new RadMenuItem();
                    SubMenuItem.Tag = Template.ID;
                    SubMenuItem.Header = Template.Description;
                    SendMessageMenu.Items.Add(SubMenuItem);
                }
            }

            SendMessageMenu.IsEnabled = SendMessageMenu.Items.Count > 0;

            // Reason codes are filled only on the first open and then kept; each key is converted
            // to an int for the item's Tag.
            if (CancelOrderReasonMenu.Items.Count == 0)
            {
                CancelOrderReasonMenu.Items.Clear();

                foreach (string key in GWOGlobal.CurrentWebOrder.reasonCodes.Keys)
                {
                    MenuItem = new RadMenuItem();
                    MenuItem.Header = GWOGlobal.CurrentWebOrder.reasonCodes[key];
                    MenuItem.Tag = Convert.ToInt32(key);
                    CancelOrderReasonMenu.Items.Add(MenuItem);
                }
            }
        }

        protected void debug(string s) { GWOGlobal.debug(s); }

        protected void debug(string s, params object[] args)
        {
            GWOGlobal.debug(String.Format(s,args));

        }

        private void RadContextMenu_ItemClick(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            RadMenuItem SelectedItem = e.OriginalSource as RadMenuItem;

            if (Model.SelectedItem == null) return;

            // The chosen order becomes GWOGlobal.CurrentWebOrder before any action; if Assign
            // returns false, the click is ignored.
            if (!GWOGlobal.CurrentWebOrder.Assign(Model.SelectedItem, false))
                return;

            long OldID = Model.SelectedItem.ID;

            // Items under a parent tagged 99 are message templates, and their Tag is the template
            // ID passed to sendFeedback.
            if ((SelectedItem.Parent is RadMenuItem) && Convert.ToInt16((SelectedItem.Parent as RadMenuItem).Tag.ToString()) == 99)
            {

                //------------------------------
                // Send a message to the customer..
                //------------------------------
                if (GWOGlobal.CurrentWebOrder.sendFeedback(Convert.ToInt32(SelectedItem.Tag.ToString())))
                    MessageBox.Show("Feedback will be sent to the customer within 30 seconds.", "Successful!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            else
            {
                //------------------------------
                // Cancel the order
                //------------------------------

                int NewStatusID = -1;

                debug("Figuring out new StatusID..");

                // A reason item takes the status from its parent menu's Tag, while a top-level
                // item carries its own status in its Tag.
                if (SelectedItem.Parent is RadMenuItem)
                {
                    debug("Obtaining new Status ID from parent..");
                    NewStatusID = Convert.ToInt16((SelectedItem.Parent as RadMenuItem).Tag.ToString());
                }
                else
                {
                    debug("Obtaining Status ID from item..");
                    NewStatusID = Convert.ToInt16(SelectedItem.Tag.ToString());
                }

                debug("NewStatusID: {0}", NewStatusID);

                // Status 2 is shown as Cancelled, so a cancellation mail carrying the reason
                // item's header is triggered when SendCancellationEmails allows it.
                if (NewStatusID == 2)
                {
                    if (GWOGlobal.CurrentWebOrder.SettingEnabled("SendCancellationEmails", true))
                    {
                        GWOGlobal.CurrentWebOrder.triggerNScMail("cancelled", "", String.Format("reasoncode={0}" , SelectedItem.Header.ToString()));
                    }

                }

                debug("Updating weborder status to {0}", NewStatusID);

                GWOGlobal.CurrentWebOrder.updateStatus(NewStatusID);
                // Refreshes the grid and count under the current filter after the status update.
                reloadOrderList(LastOrderStatusID);
            }
        }

        private void ItemGrid_DataLoaded(object sender, EventArgs e)
        {
            refreshOrderListStatusText();
        }

        private void btnOrderTypes_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void lblRowCount_Loaded(object sender, RoutedEventArgs e)
        {
            refreshOrderListStatusText();
        }
    }
}
