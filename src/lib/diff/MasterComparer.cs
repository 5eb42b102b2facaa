/*
 * Equality comparer for four-string tuples. Equality uses the tuple's own Equals, and the hash is
 * the sum of the four items' hash codes, so a null item throws.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;

namespace jp.co.belnoria.ios.diff {
    class MasterComparer : EqualityComparer<Tuple<string, string, string, string>> {
        public override bool Equals(Tuple<string, string, string, string> obj, Tuple<string, string, string, string> obj2) {
            return obj.Equals(obj2);
        }

        public override int GetHashCode(Tuple<string, string, string, string> obj) {
            return obj.Item1.GetHashCode() + obj.Item2.GetHashCode() + obj.Item3.GetHashCode() + obj.Item4.GetHashCode();
        }
    }
}
