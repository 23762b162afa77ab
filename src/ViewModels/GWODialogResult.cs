using System.Windows;

using RetailHero.POS.Core.Shared.Commands;
using RetailHero.POS.Core.Shared.Services;
using RetailHero.POS.Core.Shared.Helpers;

using Telerik.Windows.Controls;
using System.Windows.Controls;

using ValleRio.Views;

namespace ValleRio.ViewModels
{
    //===========================
    // this is just a convenience class for managing a couple of uber-common dialog result strings.
    //===========================
    public abstract class GWODialogResult
    {
        /// <summary>
        /// Both the code that closes a dialog and the code that reads its result use these fields,
        /// so one changed value here changes both sides together.
        /// </summary>
        public static string CANCEL_IMPORT = "cancel_import";
        public static string CUSTOMER_IMPORT = "CUSTOMER_IMPORT";
        public static string EXIT_GWO = "exit_gwo";
        public static string CUSTOMER_CREATE = "CUSTOMER_CREATE";
        
    }

}
