/*
 * Tracks how often each value occurs across devices, per element name, to tell whether a device's
 * value is unique. Init clears the table. Add records the first node of an iterator under that
 * node's local name. Check returns true when that node's value occurs at most once in the table. A
 * static reader-writer lock guards the table against parallel callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace jp.co.belnoria.ios.diff
{
    public class UniqueChecker
    {
        private static Dictionary<string, List<string>> values = new Dictionary<string,List<string>>();
        private static ReaderWriterLockSlim locker = new ReaderWriterLockSlim();
        public static void Init()
        {
            try
            {
                locker.EnterWriteLock();
                values = new Dictionary<string, List<string>>();
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }
        public static void Add(XPathNodeIterator device)
        {
            // Only the first node is used, and the iterator is advanced here, so callers pass one
            // that has not been moved yet.
            device.MoveNext();
            
            XPathNavigator current = device.Current;

            string name = current.LocalName;


            try
            {
                locker.EnterWriteLock();
                List<string> dfs;
                if (values.TryGetValue(name, out dfs))
                {
                    dfs.Add(current.Value);
                }
                else
                {
                    dfs = new List<string>();
                    dfs.Add(current.Value);
                    values.Add(name, dfs);
                }
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        public static bool Check(XPathNodeIterator master, XPathNodeIterator device)
        {
            device.MoveNext();
            
            XPathNavigator current = device.Current;

            string name = current.LocalName;
            string value = current.Value;
            try
            {
                locker.EnterReadLock();
                List<string> dfs;
                if (values.TryGetValue(name, out dfs))
                {
                    // A value recorded once, by the device itself, counts as unique: with values
                    // [A, B, A], A is not unique and B is. Names never added count as unique.
                    return  dfs.Where(n => n == value).Count() <= 1;
                }
                return true;
            }
            finally
            {
                locker.ExitReadLock();
            }
            
        }
    }
}
