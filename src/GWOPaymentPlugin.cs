/*
 * Loads a native payment library at runtime and exposes its exported functions as managed
 * delegates. The constructor only checks that the file exists and records its path. LoadPaymentLib
 * must run next: it loads the module and binds each delegate field through GetProcAddress, and
 * FreePaymentLib releases the handle. GetLastError, Settle and SetConnectionString wrap private or
 * raw delegates, turning out parameters into return values, and SetConnectionString rewrites the
 * string before passing it on. The two sequential structs mirror records passed by reference to
 * ConfigureTransaction and AddItem.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;

namespace ValleRio
{
    public class GWOPaymentPlugin
    {

        #region "Constants"

        public const int transactionTypeSale = 1;
        public const int transactionTypeWorkOrder = 2;
        public const int transactionTypeQuote = 3;
        public const int transactionTypeBackOrder = 4;

        #endregion

        #region "Function Delegation Prototypes"

        /// <summary>
        /// Each delegate uses Cdecl to match the exports' calling convention, and strings marked
        /// BStr cross the boundary as COM BSTRs.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _AddItem(ref NitroPOSItem Item);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _AddItemExV1(int ItemID, [MarshalAs(UnmanagedType.BStr)] string ItemLookupCode, [MarshalAs(UnmanagedType.BStr)] string ItemDescription, double Price, double QuantityPurchased, bool Taxable, [MarshalAs(UnmanagedType.BStr)] string RefundReasonCode);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool _ConfigureTransaction([In] ref NitroTransactionRecord Transaction);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void _ConfigureTransactionExV1(int ExchangeID, [MarshalAs(UnmanagedType.BStr)] string XML, double ShippingCharge, [MarshalAs(UnmanagedType.BStr)] string ReferenceNumber, int TransactionType, double AmountTendered);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void _DebugTransaction(ref NitroTransactionRecord TXN, out Boolean Result);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void _GetLastError([MarshalAs(UnmanagedType.BStr)] out string Result);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate double _Lookup([MarshalAs(UnmanagedType.BStr)] string LookupType);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void _SetConnectionString([MarshalAs(UnmanagedType.BStr)] string ConnectionString);


        /// <summary>
        /// Settle reports its outcome through the out parameter; the managed Settle wrapper returns
        /// that value and ignores the delegate's own return value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate Boolean _Settle([MarshalAs(UnmanagedType.BStr)] string SettleType, Boolean bCloseWhenSuccessful, [MarshalAs(UnmanagedType.BStr)] string sMailVars, out Boolean Result);

        #endregion

        #region "Function Delcarations"

        /// <summary>
        /// These fields stay null until LoadPaymentLib assigns them, so invoking one earlier throws
        /// NullReferenceException.
        /// </summary>
        public _DebugTransaction DebugTransaction;
        public _Settle __Settle;
        public _AddItem AddItem;
        public _AddItemExV1 AddItemExV1;
        public _ConfigureTransaction ConfigureTransaction;
        public _ConfigureTransactionExV1 ConfigureTransactionExV1;
        _GetLastError __GetLastError;
        public _Lookup Lookup;
        _SetConnectionString __SetConnectionString;

        #endregion


        /// <summary>
        /// Native module handle, IntPtr.Zero before loading and after FreePaymentLib.
        /// </summary>
        private IntPtr pDll { get; set; }
        private string PaymentDLLPath;


        /// <summary>
        /// Only checks existence; nothing is loaded until LoadPaymentLib, so a file that exists but
        /// cannot be loaded fails there instead.
        /// </summary>
        public GWOPaymentPlugin(string DLLPath)
        {
            if (File.Exists(DLLPath) == false)
                throw new Exception("Payment library could not be located or is inaccessible (" + DLLPath + ")");

            PaymentDLLPath = DLLPath;
        }




        /// <summary>
        /// The native export fills a BSTR that is marshaled into Res; requires LoadPaymentLib to
        /// have bound __GetLastError.
        /// </summary>
        public string GetLastError()
        {
            string Res = "";

            //Call
            __GetLastError(out Res);

            //Return
            return Res;
        }
        public Boolean Settle(string settleType, Boolean closeWhenSuccessful, string MailVariables)
        {
            Boolean Res = false;

            //Call
            __Settle(settleType, closeWhenSuccessful, MailVariables, out Res);

            //Return
            return Res;
        }
        /// <summary>
        /// Turns a zero address into an exception naming the export, so a library lacking any one
        /// function aborts LoadPaymentLib with a readable message.
        /// </summary>
        private IntPtr getProcAddress(string functionName)
        {
            var functionAddress = NativeMethods.GetProcAddress(pDll, functionName);
            if (functionAddress == IntPtr.Zero)
            {
                throw new Exception("Failed to locate entry point for " + functionName);
            }
            return functionAddress;
        }
        /// <summary>
        /// Resetting the handle makes a second call a no-op.
        /// </summary>
        public void FreePaymentLib()
        {
            if (pDll != IntPtr.Zero)
            {
                NativeMethods.FreeLibrary(pDll);
                pDll = IntPtr.Zero;
            }
        }
        /// <summary>
        /// Normalises the string into an ADO form before handing it to the library. For example,
        /// "Data Source=srv;Integrated Security=true" has no User ID, so it becomes "Integrated
        /// Security=SSPI". It then gains the Persist prefix and then the Provider prefix, giving
        /// "Provider = SQLOLEDB.1;Persist Security Info=true;Data Source=srv;Integrated
        /// Security=SSPI".
        /// </summary>
        public void SetConnectionString(string connectionString)
        {
            var crChanged = connectionString;

            // Passwords are masked before the string reaches the debug log.
            debug("Initial connection string is: {0}", maskPassword(connectionString));

            var rUid = new System.Text.RegularExpressions.Regex(@"User ID\s*=\s*[^\s;]+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // With a User ID present, any Integrated Security entry is deleted but its separator
            // stays, so "User ID=u;Integrated Security=false;X=1" becomes "User ID=u;;X=1".
            if (rUid.IsMatch(crChanged) == true)
            {
                var rSecurityInfo = new System.Text.RegularExpressions.Regex(@"Integrated Security\s*=\s*[^\s;]+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                if (rSecurityInfo.IsMatch(crChanged) == true)
                    crChanged = rSecurityInfo.Replace(crChanged, "");
            }
            else
            {
                // Only the value "true" (any case) is rewritten; other values such as "SSPI" or
                // "yes" pass through unchanged.
                var rSecurityInfo = new System.Text.RegularExpressions.Regex(@"Integrated Security\s*=\s*true", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                if (rSecurityInfo.IsMatch(crChanged) == true)
                    crChanged = rSecurityInfo.Replace(crChanged, "Integrated Security=SSPI");
            }

            var rPersist = new System.Text.RegularExpressions.Regex(@"Persist Security Info\s*=\s*[^\s;]+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // Any existing Persist Security Info value is forced to true; if absent, the key is
            // prepended.
            if (rPersist.IsMatch(crChanged) == true)
                crChanged = rPersist.Replace(crChanged, "Persist Security Info=true");
            else
                crChanged = crChanged.Insert(0, "Persist Security Info=true;");

            // Runs after the Persist insert, so a prepended Provider ends up first in the string.
            var rProvider = new System.Text.RegularExpressions.Regex(@"Provider\s*=[^\;]+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            if (rProvider.IsMatch(crChanged) == false)
                crChanged = crChanged.Insert(0, "Provider = SQLOLEDB.1;");

            debug("Prepared ADO ConnectionString is: {0}", maskPassword(crChanged));

            __SetConnectionString(crChanged);
        }

        /// <summary>
        /// Replaces everything after Password= or Pwd= up to the next semicolon, keeping the key
        /// and normalising spacing: "Pwd = abc;X=1" becomes "Pwd=*****;X=1". Null passes through.
        /// </summary>
        private static string maskPassword(string connectionString)
        {
            if (connectionString == null)
                return null;

            return System.Text.RegularExpressions.Regex.Replace(connectionString, @"(Password|Pwd)\s*=\s*[^;]*", "$1=*****", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }


        /// <summary>
        /// Both overloads forward to GWOGlobal.debug.
        /// </summary>
        protected void debug(string message)
        {
            GWOGlobal.debug(message);
        }
        protected void debug(string s, params object[] args)
        {
            GWOGlobal.debug(s, args);
        }


        /// <summary>
        /// The handle is stored before the exports are bound, so if getProcAddress throws partway,
        /// the module stays loaded and delegates bound earlier remain assigned.
        /// </summary>
        public void LoadPaymentLib()
        {
            pDll = NativeMethods.LoadLibrary(PaymentDLLPath);

            if (pDll == IntPtr.Zero)
            {
                throw new Exception("Unable to locate payment processing DLL. Aborting");
            }

            {
                __SetConnectionString = (_SetConnectionString)Marshal.GetDelegateForFunctionPointer(getProcAddress("SetConnectionString"), typeof(_SetConnectionString));
                __GetLastError = (_GetLastError)Marshal.GetDelegateForFunctionPointer(getProcAddress("GetLastError"), typeof(_GetLastError));
                ConfigureTransaction = (_ConfigureTransaction)Marshal.GetDelegateForFunctionPointer(getProcAddress("ConfigureTransaction"), typeof(_ConfigureTransaction));
                ConfigureTransactionExV1 = (_ConfigureTransactionExV1)Marshal.GetDelegateForFunctionPointer(getProcAddress("ConfigureTransactionExV1"), typeof(_ConfigureTransactionExV1));
                AddItem = (_AddItem)Marshal.GetDelegateForFunctionPointer(getProcAddress("AddItem"), typeof(_AddItem));
                AddItemExV1 = (_AddItemExV1)Marshal.GetDelegateForFunctionPointer(getProcAddress("AddItemExV1"), typeof(_AddItemExV1));
                Lookup = (_Lookup)Marshal.GetDelegateForFunctionPointer(getProcAddress("Lookup"), typeof(_Lookup));
                __Settle = (_Settle)Marshal.GetDelegateForFunctionPointer(getProcAddress("Settle"), typeof(_Settle));
            }

        }

    }


    /// <summary>
    /// Win32 kernel32 imports, so the plugin can only load its library on Windows.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
        public static extern bool FreeLibrary(IntPtr hModule);
    }


    /// <summary>
    /// Sequential layout makes fields marshal in declaration order with BSTR strings. Taxable is an
    /// int here, while AddItemExV1 takes a bool.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NitroPOSItem
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string ItemLookupCode;
        public int ID;
        public double QuantityPurchased;
        public double Price;
        [MarshalAs(UnmanagedType.BStr)]
        public string Description;
        public int Taxable;
        [MarshalAs(UnmanagedType.BStr)]
        public string RefundReasonCode;
    }

    /// <summary>
    /// Holds the same values in the same order as the parameters of ConfigureTransactionExV1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NitroTransactionRecord
    {
        public int ExchangeID;
        [MarshalAs(UnmanagedType.BStr)]
        public string XML;
        public double ShippingCharge;
        [MarshalAs(UnmanagedType.BStr)]
        public string ReferenceNumber;
        public int TransactionType;
        public double AmountTendered;
    }

}
