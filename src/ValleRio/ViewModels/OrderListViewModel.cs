using RetailHero.POS.Core.Shared.Commands;
using System.Windows;
using System.Windows.Controls;

using RetailHero.POS.Core.Shared.BaseClasses;

namespace ValleRio.ViewModels
{
    public partial class OrderListViewModel : GWOViewModel
    {
    }
}
