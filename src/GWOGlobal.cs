using System;
using System.Collections.Generic;
using System.Linq;

using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using System.Windows.Forms;

// POS core
using RetailHero.POS;
using RetailHero.POS.Core;
using System.IO;

namespace ValleRio
{
    public abstract class GWOGlobal
    {
        public static ElriRiaWebOrder CurrentWebOrder = null;
        private static StreamWriter debugLogHandle = null;
        public static bool DebugMode = false;

        /// <summary>
        /// Logs a debug line (no need for a newline!) to file if debugging turned on and/or in debug mode (on open).
        /// Note: This is a global function liberally used around ValleRioController to debug what's happening nefariously.. mostly
        /// </summary>
        /// <param name="debug_log_line">The message to log (no need for a newline)</param>
        public static void debug(string debug_log_line)
        {
            // The time comes from the current culture and carries no date, so entries from
            // different days look alike.
            debug_log_line = string.Format("[{0}] {1}", DateTime.Now.ToLongTimeString(), debug_log_line);
            // The file is written whenever it is open, regardless of DebugMode. Trace output
            // depends only on DebugMode.
            if (debugLogHandle != null)
                debugLogHandle.WriteLine(debug_log_line);
            if (DebugMode)
                Trace.WriteLine(debug_log_line);
        }

        public static void debug(string s, params object[] args)
        {
            debug(string.Format(s, args));
        }

        public static void error(string s, string sTitle = "GWO Error")
        {
            // The error is logged before the message box is shown, so the entry exists even while
            // the box blocks.
            debug("ERROR: {0}: {1}", sTitle, s);
            // ServiceNotification shows the box on the active desktop without an owner window.
            System.Windows.Forms.MessageBox.Show(s, sTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.ServiceNotification);
        }

        public static System.Collections.Generic.Dictionary<String, string> settings = null;

        /// <summary>
        /// Prepares the logging file for debug, giving this session a specific name on the user's desktop.
        /// </summary>
        public static void initLogging(bool debugMode, string logName)
        {
            // if not configured already, this will be NULL..
            if (debugLogHandle == null)
            {
                // Either the flag or a /debug command-line argument opens the file. DebugMode
                // itself is not set here.
                if (debugMode || Environment.GetCommandLineArgs().Contains("/debug"))
                {
                    // For example, logName "POS" gives "POS Debug.log" in the Desktop folder.
                    string filename = string.Format(@"{0}{1}{2} {3}", Environment.GetFolderPath(Environment.SpecialFolder.Desktop), Path.DirectorySeparatorChar, logName, "Debug.log");
                    debugLogHandle = new StreamWriter(filename); // automatically flushes on Close() and this overwrites previous attempt each time
                    debugLogHandle.AutoFlush = true; // may as well do this since we want useful information anyway
                }
            }
            else
            {
                // A second call leaves the first log file in use.
                debug("WARNING: setup() called but we're already setup!");
            }
        }

        public static void finish()
        {
            if (debugLogHandle != null)
            {
                debugLogHandle.Close();
                // Clearing the handle stops debug writing to a closed stream and lets initLogging
                // open a new file.
                debugLogHandle = null;
            }
        }
    }

    public sealed class RequestType
    {
        // for some bizarre reason taxService requires different constants to paymentServices.  Was intended to use RequestType for both but 
        // they're actually assigned two different things, so thought it best to separate the two methods here..
        public static readonly RequestType taxLookup   = new RequestType(0, "lookup"  , "Tax Calculation (Lookup)");
        public static readonly RequestType paymentCapture   = new RequestType(1, "capture"  , "Payment Capture");
        public static readonly RequestType paymentAuthorize  = new RequestType(2, "authorize", "Payment Authorization");
        public static readonly RequestType taxAuthorizeAndCapture = new RequestType(3, "authorizeandcapture", "Tax Authorize and Capture");
        /// <summary>
        /// taxRefund and paymentRefund both return "refund" from ToString. Only reference identity
        /// tells them apart, because value is private and Equals is not overridden.
        /// </summary>
        public static readonly RequestType taxRefund = new RequestType(4, "refund", "Tax Refund");
        public static readonly RequestType paymentRefund = new RequestType(5, "refund", "Payment Refund");

        private readonly int value;
        private readonly string name;
        public readonly string description;

        private RequestType(int value, string name, string description)
        {
            this.name = name;
            this.value = value;
            this.description = description;
        }

        public override string ToString()
        {
            return name;
        }
    }
}
