/*
 * Gives subclasses nested debug logging through GWOGlobal. Setting debugGroup lowercases a name,
 * pushes it and logs an opening tag; popDebugGroup logs the closing tag and pops it. Each message
 * is prefixed with the open groups, outermost first and joined by '>', so pushing 'payments' then
 * 'tender' logs 'x' as 'payments>tender: x'. While any open group equals DEBUG_GROUP, messages
 * also appear in a message box.
 */
using RetailHero.POS.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace ValleRio
{
    public abstract class Foundation
    {
        public void popDebugGroup()
        {
            // The count check keeps an extra pop from throwing on an empty stack.
            if (debugGroupStack.Count() > 0)
            {
                debug("</{0}>", debugGroupStack.Peek());
                debugGroupStack.Pop();
            }
        }

        public static string DEBUG_GROUP = "tenderZZZZs";

        public Stack<string> debugGroupStack = new Stack<string>();
        public string debugGroup
        {
            get { return debugGroupStack.Peek(); }
            set
            {
                string lower = value.ToLower();
                debugGroupStack.Push(lower);
                debug("<{0}>", lower);
            }
        }

        protected virtual void debug(string s)
        {
            string prefixed_s = string.Format("{0}: {1}", string.Join(">", debugGroupStack.ToArray().Reverse()), s);
            if (debugGroupStack.Contains(DEBUG_GROUP))
                MessageBox.Show(prefixed_s);
            GWOGlobal.debug(prefixed_s);
        }

        public void debug(string s, params object[] args) { debug(string.Format(s, args)); }

        public void error(string s, string sTitle = "GWO Error")
        {
            GWOGlobal.error(s, sTitle);
        }


        public XmlDocument document = new XmlDocument();
    }
}
