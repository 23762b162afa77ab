/*
 * Steps through the current web order's comments one at a time. It writes the title, the body and
 * an 'Order Comment n of m' counter straight into controls held by the owning
 * OrderCommentListControl. Init must run first, to store that owner and reset the position to the
 * first comment. The next command advances the index until the last comment, then closes the step
 * with CUSTOMER_IMPORT. The previous command is enabled only while the index is above zero.
 */
using System;
using System.Linq;
using System.Windows;

using RetailHero.POS.Core.Shared.Commands;
using RetailHero.POS.Core.Shared.Services;
using RetailHero.POS.Core.Shared.Helpers;

using Telerik.Windows.Controls;
using System.Windows.Controls;
using System.Windows.Input;

using ValleRio.Views;

namespace ValleRio.ViewModels
{
    //===========================
    // the following class represents view-model for 'order comments' step of Get WebOrders
    //===========================
    public class OrderCommentListViewModel : GWOViewModel
    {

        private OrderCommentListControl Parent;
        
        /// <summary>
        /// Zero-based position in GWOGlobal.CurrentWebOrder.Comments; the counter label shows it
        /// plus one.
        /// </summary>
        int CommentIndex = 0;

        //===========================
        // constructor
        //===========================
        public OrderCommentListViewModel()
        {
        }


        //===========================
        public void Init(OrderCommentListControl owner)
        {
            Parent = owner;
            IsBusy = false;
            CommentIndex = 0;
            debug("Comments Form is loaded!");
        }


        private RelayCommand _prevCommentCommand;
        private RelayCommand _nextCommentCommand;

        public System.Windows.Input.ICommand NextCommentCommand
        {
            get { return _nextCommentCommand ?? (_nextCommentCommand = new RelayCommand(ExecuteNextComment, CanExecuteNextComment)); }
        }

        private void ExecuteNextComment(object parameter)
        {
            debug("ExecuteNextComment called, CommentIndex is {0} out of {1}", CommentIndex, GWOGlobal.CurrentWebOrder.Comments.Count());
            
            // With 3 comments, index 2 gives 2 + 1 >= 3, so the step closes instead of moving to a
            // fourth comment that does not exist.
            if (CommentIndex + 1 >= GWOGlobal.CurrentWebOrder.Comments.Count)
            {
                // end of comments moving onto next screen.
                IsBusy = true;
                Close(GWODialogResult.CUSTOMER_IMPORT);

            }
            else
            {
                CommentIndex++;
                DisplayCurrentComment();
            }
        }

        private bool CanExecuteNextComment(object parameter)
        {
            return true;
        }

        public System.Windows.Input.ICommand PrevCommentCommand
        {
            get { return _prevCommentCommand ?? (_prevCommentCommand = new RelayCommand(ExecutePrevComment, CanExecutePrevComment)); }
        }

        private void ExecutePrevComment(object parameter)
        {
            CommentIndex--;
            DisplayCurrentComment();
        }

        private bool CanExecutePrevComment(object parameter)
        {
            // Disabled at the first comment, which keeps the index from going below zero.
            return CommentIndex > 0;
        }

        public void DisplayCurrentComment()
        {
            // The owning view captures these controls in its Loaded handlers, so early calls
            // return without writing anything until the title and body controls exist.
            if (!(Parent.OrderTitleComment != null && Parent.OrderBodyComment != null))
                return;

            if (Parent.NumCommentsLabel == null)
                return;

            Parent.NumCommentsLabel.Content = String.Format("Order Comment {0} of {1}", (CommentIndex + 1), GWOGlobal.CurrentWebOrder.Comments.Count);
            debug("Displaying {0}", Parent.NumCommentsLabel.Content);

            Parent.OrderTitleComment.Content = GWOGlobal.CurrentWebOrder.Comments.ElementAt<OrderComment>(CommentIndex).title;
            Parent.OrderBodyComment.Text = GWOGlobal.CurrentWebOrder.Comments.ElementAt<OrderComment>(CommentIndex).content;
        }

    }



}
