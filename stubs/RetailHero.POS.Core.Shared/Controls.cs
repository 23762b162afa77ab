// Stand-in for the RetailHero POS SDK (RetailHero.POS.Core.Shared): the base control, view model,
// command and dialog that the POS hosts extension views with. Plain WPF, no POS look.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RetailHero.POS.Core.Shared.BaseClasses
{
    public interface IRHControl { }

    public class BaseRHControl : UserControl, IRHControl { }

    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // closes the dialog that shows this view model's control, with the given result
        protected void Close(string result)
        {
            RetailHero.POS.Core.BaseDialogs.RHDialog.Open?.Close(result);
        }
    }
}

namespace RetailHero.POS.Core.Shared.Commands
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) { return canExecute == null || canExecute(parameter); }
        public void Execute(object parameter) { execute(parameter); }
    }
}

namespace RetailHero.POS.Core.BaseDialogs
{
    public class RHDialog
    {
        internal static RHDialog Open;
        private Window window;

        public string DialogResult { get; private set; } = "";

        public void ShowDialog(RetailHero.POS.Core.Shared.BaseClasses.IRHControl control)
        {
            DialogResult = "";
            Open = this;
            window = new Window { Content = control, SizeToContent = SizeToContent.WidthAndHeight };
            window.ShowDialog();
        }

        public void Close(string result)
        {
            DialogResult = result;
            window?.Close();
        }
    }
}
