/*
 * Holds the process-wide state that links the web-order code to the RetailHero POS host: one
 * shared SqlConnection, lazily created dialog controls, and host services fetched from
 * ServiceProvider. init refreshes the host references and, on first use, opens the connection
 * built by getConnectionString, creates helper tables and charges, and loads reason codes into
 * GWOGlobal.CurrentWebOrder. ShowOrderList runs init, parses new web orders and shows the order
 * list. The import chain calls OrderImportStepOne, then OrderImportStepTwo, then
 * OrderImportStepThree. Controls are shown through showModalForm, which uses the single shared
 * POSDialog and returns its result as text.
 */
using ValleRio.ViewModels;
using ValleRio.Views;
using RetailHero.POS.Core.Shared.Services;
using System;
using System.IO;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Reflection;
using RetailHero.POS.Core.Shared.BaseClasses;
using RetailHero.POS.Core.Shared.Contracts.Views;
using RetailHero.POS.Core.Shared.Contracts.Models;
using RetailHero.POS.Core.Shared.Contracts.ViewModels;
namespace ValleRio
{
    public abstract class GWO : GWOGlobal
    {
        /// <summary>
        /// Null until init opens it, and set back to null when opening fails so the next init tries
        /// again. All SQL in both classes runs on it.
        /// </summary>
        public static SqlConnection connection = null;
        public static ServiceProvider serviceProvider = ServiceProvider.Instance; 

        #region "Forms"
        //Dont use your own forms... RetialHERO does things better :)
        private static SelectCustomerControl _frmSelectCustomer = null;
        /// <summary>
        /// Created on first access and then reused, so the same control instance is shown each
        /// time.
        /// </summary>
        public static SelectCustomerControl frmSelectCustomer
        {
            get
            {
                if (_frmSelectCustomer == null)
                    _frmSelectCustomer = new SelectCustomerControl();
                return _frmSelectCustomer;
            }
        }
        //_frmOrderList/_frmCommentList/_frmOrderImporting because we have multiple orders...
        private static OrderListControl _frmOrderList = null;
        /// <summary>
        /// Same lazy single-instance pattern as frmSelectCustomer, as are the comment list and
        /// importing controls below.
        /// </summary>
        public static OrderListControl frmOrderList
        {
            get
            {
                if (_frmOrderList == null)
                    _frmOrderList = new OrderListControl();
                return _frmOrderList;
            }
        }

        private static OrderCommentListControl _frmCommentList = null;
        public static OrderCommentListControl frmCommentList
        {
            get
            {
                if (_frmCommentList == null)
                    _frmCommentList = new OrderCommentListControl();
                return _frmCommentList;
            }
        }
        private static OrderImportingControl _frmOrderImporting = null;
        public static OrderImportingControl frmOrderImporting
        {
            get
            {
                if (_frmOrderImporting == null)
                    _frmOrderImporting = new OrderImportingControl();
                return _frmOrderImporting;
            }
        }
        public static IPOSMainWindow MainWindow = null;      //Host for all of teh usercontrols
        public static ITransactionViewModel TransactionViewModel = null;
        public static ITransaction Transaction = null;
        public static ILayoutView LayoutView = null;

        private static RetailHero.POS.Core.BaseDialogs.RHDialog _dialog = null;

        /// <summary>
        /// Created on first use; the setter can swap it. showModalForm reads DialogResult from this
        /// same instance after showing a control.
        /// </summary>
        public static RetailHero.POS.Core.BaseDialogs.RHDialog POSDialog
        {
            get
            {
                if (_dialog == null)
                    _dialog = new RetailHero.POS.Core.BaseDialogs.RHDialog();
                return _dialog;
            }
            set
            {
                _dialog = value;
            }
        }

        #endregion
        //Easy way to get out an install config file (TABLES.xml, GWO.xslt etc)
        public static String getInstallFilePath(string Filename)
        {
            var codeBase = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(codeBase);
            string path = Uri.UnescapeDataString(uri.Path);

            path = Path.GetDirectoryName(path);

            return String.Format("{0}{1}{2}", path, Path.DirectorySeparatorChar, Filename);
        }

        //STEP ONE of most merges... Match customers, present to user, give option to create, edit etc.
        public static void OrderImportStepOne()
        {
            if (GWOGlobal.CurrentWebOrder.AccountNumber == String.Empty)
                GWOGlobal.debug("OrderImportStepOne: Account Number = String.Empty");
            else if (GWOGlobal.CurrentWebOrder.AccountNumber == null)
                GWOGlobal.debug("OrderImportStepOne: Account Number = NULL");
            else
                GWOGlobal.debug("OrderImportStepOne: Account Number = {0}", GWOGlobal.CurrentWebOrder.AccountNumber);

            //Select Account...
            if (GWOGlobal.CurrentWebOrder.CustomerList.Count > 0)
            {
                string s = showModalForm(frmSelectCustomer);
                if (s == GWODialogResult.CUSTOMER_CREATE || s == GWODialogResult.CUSTOMER_IMPORT)
                {
                    OrderImportStepTwo();
                }
                else
                {
                    //The order process should be cancelled if the user cancels the import
                    SetDashboardVisibility(true);
                }
            }

            else
                OrderImportStepTwo();
        }

        //STEP TWO of most merges... Present any comments to the user...
        public static void OrderImportStepTwo()
        {
            ElriRiaWebOrder xn = GWOGlobal.CurrentWebOrder;
            GWOGlobal.debug("OrderImportStepTwo... Comment count is {0}", xn.Comments.Count);
            // With no comments the import continues at once; otherwise the comment list must
            // return CUSTOMER_IMPORT, and any other result ends the import.
            if (xn.Comments.Count == 0 || (xn.Comments.Count > 0 && (showModalForm(frmCommentList) == GWODialogResult.CUSTOMER_IMPORT)))
            {
                OrderImportStepThree(GWOGlobal.CurrentWebOrder.AccountNumber);
                return;
            }
        }

        //STEP THREE of most merges... Actually merge the Web Order into the Ticket...
        public static void OrderImportStepThree(string sAccountNumber)
        {
            GWOGlobal.debug("OrderImportStepThree Begins with account number = {0}", sAccountNumber);
            GWOGlobal.CurrentWebOrder.ImportOrder(sAccountNumber);


            // When a tax calculation service is in use, the order's "tax" total is pushed as the
            // ticket's tax charge; OrderTotals must contain that key.
            if (GWOGlobal.CurrentWebOrder.usingTaxCalculationService)
            {
                ValleRioController.instance.setTaxCharge(GWOGlobal.CurrentWebOrder.OrderTotals["tax"]);
            }
        }
        public static void SetDashboardVisibility(bool visible)
        {
        }

        //Some GWO decides to debug something...
        protected static void Debug(string s)
        {
            GWOGlobal.debug(s);
        }


        /// <summary>
        /// LayoutView is fetched only once, when the host has it registered. Both LayoutView and
        /// TransactionViewModel (set by init) must be present, or the method just logs and returns.
        /// </summary>
        public static void ShowOrderList()
        {
            init();
            Debug("ShowOrderList() begins..");
            if (LayoutView == null && serviceProvider.IsRegistered(typeof(ILayoutView)))
                LayoutView = (ILayoutView)serviceProvider.GetService(typeof(ILayoutView));

            if (LayoutView != null)
            {
                if (frmOrderList != null && TransactionViewModel != null)
                {
                    OrderDataManager.parseNewWebOrders();
                    
                    showModalForm(frmOrderList);

                }
                else
                {
                    Debug("frmOrderList or transactionviewmodel could not be located");
                }
            }
            else
            {
                Debug("LayoutIvew was NULL!?");
            }
        }
        //Creates Plugin settings tables
        public static void createHelperTables()
        {
            executeSQLQuery(@"IF NOT EXISTS (SELECT * FROM dbo.sysobjects WHERE id = object_id(N'[dbo].[{0}]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1) CREATE TABLE [{1}] ([key] nvarchar(50) not null, [value] nvarchar(50) NOT NULL default 1)", "elriria_gwosettings", "elriria_gwosettings");
            executeSQLQuery(@"IF NOT EXISTS (SELECT * FROM dbo.sysobjects WHERE id = object_id(N'[dbo].[{0}]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1) CREATE TABLE [{1}] ([weborderid] int NOT NULL, [weborderfullname] nvarchar(255) NULL, [webordersource] nvarchar(255) NULL, [webordertotalcost] decimal(19,4) NULL, [webordershipping] nvarchar(255) NULL, [webordercompany] nvarchar(255) NULL, [marketplaceordernumber] nvarchar(255) NULL, [weborderreference] nvarchar(255) NULL)", "elriria_weborder", "elriria_weborder");
            executeSQLQuery(@"IF NOT EXISTS (SELECT * FROM dbo.sysobjects WHERE id = object_id(N'[dbo].[{0}]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1) CREATE TABLE [{1}] ([app] nvarchar(50) not null, [key] nvarchar(50) not null, [value] [bit] NOT NULL default 1)", "elvivan_applicationsettings", "elvivan_applicationsettings");
            executeSQLQuery(@"IF NOT EXISTS (SELECT * FROM dbo.sysobjects WHERE id = object_id(N'[dbo].[{0}]') AND OBJECTPROPERTY(id, N'TableHasPrimaryKey') = 1) ALTER TABLE {1} ADD CONSTRAINT PK_{2} PRIMARY KEY CLUSTERED ([key])", "elvivan_applicationsettings", "elvivan_applicationsettings", "elvivan_applicationsettings");
            executeSQLQuery(@"IF NOT EXISTS (SELECT * FROM dbo.sysobjects WHERE id = object_id(N'[dbo].[{0}]') AND OBJECTPROPERTY(id, N'TableHasPrimaryKey') = 1) ALTER TABLE {1} ADD CONSTRAINT PK_{2} PRIMARY KEY CLUSTERED ([key])", "elriria_gwosettings", "elriria_gwosettings", "elriria_gwosettings");


            //INSERT TAX/ SHIPPING CHARGES
            executeSQLQuery("INSERT INTO POA_Charge (Code, Description, TaxGroupID) SELECT 'TAX', 'Tax Charges', ISNULL((select top 1 ID from itemtax WHERE TaxID01 = 0 AND TaxID02 = 0), 0) WHERE NOT EXISTS(SELECT * FROM POA_Charge WHERE Code = 'TAX')");
            executeSQLQuery("INSERT INTO POA_Charge (Code, Description, TaxGroupID) SELECT 'SHIPPING', 'Shipping', ISNULL((SELECT TOP 1 TaxID FROM Item GROUP BY TaxID ORDER BY count(*) DESC), 0) WHERE NOT EXISTS(SELECT * FROM POA_Charge WHERE Code = 'SHIPPING')");
            
        }
        //Removes any 'render time' specific settings from the connection string. This is basically anything nonstandard
        public static string getConnectionString(bool bDelphiFormat = false)
        {
            string uConnectionString = RetailHero.POS.Core.Shared.Helpers.RHSettingsBase.ConnectionString;
            GWOGlobal.debug("Obtained connection string");

            Regex remover = new Regex(@"(Application Name|MultipleActiveResultSets)\s*=\s*[^;]+", RegexOptions.IgnoreCase);

            if (remover.IsMatch(uConnectionString))
            {
                uConnectionString = remover.Replace(uConnectionString, "");
                GWOGlobal.debug("Post Process 1, connection string updated");
            }

            if (bDelphiFormat)
            {
                //Replace Provider
                remover = new Regex(@"(Integrated Security=False)", RegexOptions.IgnoreCase);
                uConnectionString = "Provider=SQLOLEDB.1;" + remover.Replace(uConnectionString, "Persist Security Info=True");

                //Replace Integrated Security
                remover = new Regex(@"(Integrated Security=True)", RegexOptions.IgnoreCase);
                uConnectionString = remover.Replace(uConnectionString, "Integrated Security=SSPI");
            }

            //Send to back...
            GWOGlobal.debug("Returning connection string");

            return uConnectionString;
        }

        //Initialize the main GWO stuff (cotirl settings and gwo settings etc)
        public static void init()
    {
            if (serviceProvider.IsRegistered(typeof(ITransaction)))
                Transaction = (ITransaction)serviceProvider.GetService(typeof(ITransaction));

            if (serviceProvider.IsRegistered(typeof(ITransactionViewModel)))
                TransactionViewModel = (ITransactionViewModel)serviceProvider.GetService(typeof(ITransactionViewModel));

            if (serviceProvider.IsRegistered(typeof(IPOSMainWindow)))
                MainWindow = (IPOSMainWindow)serviceProvider.GetService(typeof(IPOSMainWindow));

            if (connection == null)
            {

                GWOGlobal.debug("Esablishing DB connection...");
                connection = new SqlConnection(getConnectionString());
    
                GWOGlobal.debug("Activating DB connection...");
                try
                {
                    connection.Open();
                    createHelperTables();
                GWOGlobal.CurrentWebOrder.reloadReasonCodes();
                }
                catch
                {
                    GWOGlobal.error("ERROR ESTABLISHING DB CONNECTION!", "GWO Error");
                    if (connection.State != System.Data.ConnectionState.Open)
                        connection = null;
                }
                GWOGlobal.debug("Esablished DB connection OK! Woohooo!");
            }

        }
        /// <summary>
        /// Goes through string.Format, so literal braces in Query must be doubled.
        /// </summary>
        public static void executeSQLQuery(string Query, params object[] args)
        {
            executeSQLQuery(string.Format(Query, args));
        }
        /// <summary>
        /// Errors are logged and swallowed, so callers cannot tell that a statement failed.
        /// </summary>
        public static void executeSQLQuery(string Query)
        {
            SqlCommand cmd = null;
            try
            {
                GWOGlobal.debug("ExecuteSQLQuery: {0}", Query);

                cmd = new SqlCommand(Query, connection);

                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Debug("executeSQLQuery() ERROR: exception whilst executing query: " + ex.Message);
            }
            finally
            {
                Debug("executeSQLQuery completed");
            }

        }
        /// <summary>
        /// An InitForm failure is logged and the form is still shown. The result is DialogResult as
        /// a string, which callers compare against GWODialogResult constants.
        /// </summary>
        public static string showModalForm(IElriRiaRMHControl form, bool init = false)
        {
            try
            {
                form.InitForm();
            }
            catch (Exception ex)
            {
                Debug("EXCEPTION/ERROR in showModalForm: " + ex.Message);
            }
            POSDialog.ShowDialog(form);
            return POSDialog.DialogResult.ToString();
        }
    }
}
