/*
 * View for the order importing step. InitForm creates an OrderImportingViewModel and runs its Init
 * before making it the DataContext, so bindings first see the model with IsBusy already set.
 */
using System.Windows;
using System.Windows.Controls;
using RetailHero.POS.Core.Shared.BaseClasses;
using RetailHero.POS.Core.Shared.Commands;

using Telerik.Windows.Controls;

using ValleRio.ViewModels;

namespace ValleRio.Views
{
    /// <summary>
    /// Interaction logic for OrderImportingControl.xaml
    /// </summary>
    /// 
    public partial class OrderImportingControl : BaseRHControl, IElriRiaRMHControl
    {


        public OrderImportingViewModel Model;

        public OrderImportingControl()
        {
            InitializeComponent();


        }

        public void InitForm()
        {
            Model = new OrderImportingViewModel();
            Model.Init();
            this.DataContext = Model;
        }
    }
}
