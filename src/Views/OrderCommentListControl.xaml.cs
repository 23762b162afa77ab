/*
 * View for the order comments step. InitForm creates the view model, hands it this control, sets
 * it as the DataContext and shows the current comment. The title, body and counter controls are
 * captured from their Loaded events into public fields that the view model writes to. The title
 * and body handlers redraw once their control is captured, so the comment appears whichever order
 * they load in.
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
    /// Interaction logic for OrderCommentListControl.xaml
    /// </summary>
    /// 
    public partial class OrderCommentListControl : BaseRHControl, IElriRiaRMHControl
    {

        public OrderCommentListViewModel Model;

        public System.Windows.Controls.Label OrderTitleComment = null;
        public System.Windows.Controls.TextBlock OrderBodyComment = null;
        public System.Windows.Controls.Label NumCommentsLabel = null;

        //===========================

        //===========================
        public OrderCommentListControl()
        {
            InitializeComponent();
        }

        //===========================

        //===========================
        public void InitForm()
        {
            Model = new OrderCommentListViewModel();
            Model.Init(this);
            this.DataContext = Model;
            Model.DisplayCurrentComment();

        } 

        private void NumCommentsLabel_Loaded(object sender, RoutedEventArgs e)
        {
            // Does not redraw by itself; DisplayCurrentComment returns early while this is null,
            // so the counter fills on the next redraw.
            NumCommentsLabel = sender as System.Windows.Controls.Label;
        }

        private void CommentBodyLabel_Loaded(object sender, RoutedEventArgs e)
        {
            OrderBodyComment = (sender as System.Windows.Controls.TextBlock);
            // Calls Model directly, so InitForm must have run before this control loads.
            Model.DisplayCurrentComment();
        }

        private void CommentTitleLabel_Loaded(object sender, RoutedEventArgs e)
        {
            OrderTitleComment = (sender as System.Windows.Controls.Label);
            Model.DisplayCurrentComment();
        }
    }
}
