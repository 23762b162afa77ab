/*
 * Shared base for the Get WebOrders step view models. It supplies a lazily created cancel command
 * and an IsBusy flag that raises change notification. It also gives a fixed grid font size, a base
 * font size read from GWO, and debug and error wrappers that forward to GWOGlobal. Cancelling
 * closes the step with the CANCEL_IMPORT result and then asks GWO to show the order list;
 * subclasses may override both the action and its availability.
 */
using System.Windows;

using RetailHero.POS.Core.Shared.Commands;
using RetailHero.POS.Core.Shared.Services;
using RetailHero.POS.Core.Shared.Helpers;

using Telerik.Windows.Controls;
using System.Windows.Controls;
using System.Windows.Input;

using RetailHero.POS.Core.Shared.BaseClasses;

using ValleRio.Views;

namespace ValleRio.ViewModels
{
    public abstract class GWOViewModel : BaseViewModel
    {

        protected ServiceProvider serviceProvider = ServiceProvider.Instance;
        protected RelayCommand cancelCommand;

        protected bool _isBusy;

        public double GridFontSize
        {
            get { return 15; }
        }

        public double BaseFontSize
        {
            get { return GWO.TransactionViewModel.BaseFontSize; }
        }

        //===========================
        public System.Windows.Input.ICommand CancelCommand
        {
            // The command is built on first read and reused afterwards, so every binding that
            // reads CancelCommand gets the same instance.
            get { return cancelCommand ?? (cancelCommand = new RelayCommand(ExecuteCancel, CanExecuteCancel)); }
        }


        //===========================
        protected virtual void ExecuteCancel(object parameter)
        {
            Close(GWODialogResult.CANCEL_IMPORT);

            // Runs after Close has been given the cancel result, returning the user to the order
            // list.
            GWO.ShowOrderList();
        }


        //===========================
        protected virtual bool CanExecuteCancel(object parameter)
        {
            return true;
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                NotifyPropertyChanged("IsBusy");
            }
        }

        //===========================
        protected void debug(string message)
        {

            GWOGlobal.debug(message);
        }

        protected void debug(string s, params object[] args)
        {
            GWOGlobal.debug(s,args);
            
        }


        //===========================
        private void error(string Message, string title="ElriRia GWO for RMH")
        {
            GWOGlobal.error(Message,title);
        }

     }
}
