/*
 * Compares a master XML node with a device XML node and returns an annotated XML result. Each
 * public method moves both iterators forward once and reads their current nodes. It copies the
 * device's child or grandchild elements into a new XmlDocument, under an element named after the
 * master node. It adds attributes such as match, master, order and part that record how each entry
 * relates to the master. Some methods treat the children as an unordered set, and others pair them
 * by position. The sibling matchers pair device records with master records through XPath
 * conditions built by the private helpers. TupleCreate normalises values before any name/value
 * comparison.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml;
using System.Xml.Linq;
using System.Text;
using System.Linq;

namespace jp.co.belnoria.ios.diff
{
    /// <summary>
    /// The class has no fields, so calls do not affect each other. Callers must pass iterators that
    /// still hold a node, because the result of MoveNext is never checked before Current is read.
    /// </summary>
    public class Diff
	{
		// 配列用マスタチェック
		public static XPathNodeIterator ArrayCheck(XPathNodeIterator master,XPathNodeIterator device)
		{
			// Compares master and device children as unordered name/value pairs, so position is
			// ignored and duplicate pairs collapse into one output element. For example, master
			// a=1,b=2 and device b=2,c=3 yield b (match true), c (match extra) and a (match
			// short).
			XmlDocument output = new XmlDocument();
			XPathNavigator main = output.CreateNavigator();
			master.MoveNext();
			XPathNavigator masterNavigator = master.Current;
			string masterName = masterNavigator.Name;
			main.AppendChildElement("",masterName,"",null);
			main.MoveToChild(masterName, "");
			List<Tuple<string, string>> masterMatchList = new List<Tuple<string, string>>();
			// Only element children are read, and Value is the concatenated text of each child, so
			// nested markup is compared as flat text.
			XPathNodeIterator masterNodeIterator = (XPathNodeIterator)masterNavigator.Evaluate("*");
			foreach(XPathNavigator masterNavigatorChild in masterNodeIterator)
			{
				// Both sides are normalised with the master's name, so the keyboard mapping in
				// TupleCreate applies to device values whenever the master node has that name.
				masterMatchList.Add(TupleCreate(masterNavigatorChild.Name,masterNavigatorChild.Value,masterName));
			}

			device.MoveNext();
			XPathNavigator deviceNavigator = device.Current;
			List<Tuple<string, string>> deviceMatchList = new List<Tuple<string, string>>();
			XPathNodeIterator deviceNodeIterator = (XPathNodeIterator)deviceNavigator.Evaluate("*");
			foreach(XPathNavigator deviceNavigatorChild in deviceNodeIterator)
			{
				deviceMatchList.Add(TupleCreate(deviceNavigatorChild.Name,deviceNavigatorChild.Value,masterName));
			}
			
			// Tuple equality compares name and value, so Union gives each distinct pair once,
			// device pairs first and then master-only pairs. Each of the two Except lists
			// identifies the pairs present on one side only.
			var common = deviceMatchList.Union(masterMatchList).ToList(); 
			var device_only = deviceMatchList.Except(masterMatchList).ToList(); 
			var master_only = masterMatchList.Except(deviceMatchList).ToList(); 
			foreach(Tuple<string,string> item in common)
			{
				// Device-only pairs keep the device value as text and get no master attribute.
				if(device_only.Any(delegate(Tuple<string,string> n){return n.Equals(item);}))
				{
					XElement elem = new XElement(item.Item1, item.Item2);
					elem.SetAttributeValue("match","extra");
					elem.SetAttributeValue("order",false);
					main.AppendChild( elem.CreateNavigator() );
					continue;
				}

				// Master-only pairs produce an empty element that carries the master value only in
				// the attribute.
				if(master_only.Any(delegate(Tuple<string,string> n){return n.Equals(item);}))
				{
					XElement elem = new XElement(item.Item1);
					elem.SetAttributeValue("match","short");
					elem.SetAttributeValue("master",item.Item2);
					elem.SetAttributeValue("order",false);
					main.AppendChild( elem.CreateNavigator() );
				}else{
					// Pairs present on both sides repeat the same value as text and as the master
					// attribute.
					XElement elem = new XElement(item.Item1, item.Item2);
					elem.SetAttributeValue("match","true");
					elem.SetAttributeValue("master",item.Item2);
					elem.SetAttributeValue("order",false);
					main.AppendChild( elem.CreateNavigator() );
				}
		    }
			return main.Select("./*");
		}

		// orderをみて、配列チェック
		public static XPathNodeIterator ArrayCheckOrder(XPathNodeIterator master, XPathNodeIterator device)
		{
			// Pairs master and device children by index, marking each device entry true only when
			// both the name and the value equal the master entry at the same position. For
			// example, master [x,y,z] against device [x,z] gives x true, z false (master y), then
			// an empty element with master z and match false.
			XmlDocument output = new XmlDocument();
			XPathNavigator main = output.CreateNavigator();
			
			// Master ピックアップ
			master.MoveNext();
			XPathNavigator masterNavigator = master.Current;
			string mastrName = masterNavigator.Name;
			main.AppendChildElement("",mastrName,"",null);
			main.MoveToChild(mastrName, "");
			List<Tuple<string, string>> masterMatchList = new List<Tuple<string, string>>();
			XPathNodeIterator masterNodeIterator = (XPathNodeIterator)masterNavigator.Evaluate("*");
			foreach(XPathNavigator masterNavigatorChild in masterNodeIterator)
			{
				masterMatchList.Add(TupleCreate(masterNavigatorChild.Name,masterNavigatorChild.Value,mastrName));
			}
			
			// Device ピックアップ
			device.MoveNext();
			XPathNavigator deviceNavigator = device.Current;
			List<Tuple<string, string>> deviceMatchList = new List<Tuple<string, string>>();
			XPathNodeIterator deviceNodeIterator = (XPathNodeIterator)deviceNavigator.Evaluate("*");
			foreach(XPathNavigator deviceNavigatorChild in deviceNodeIterator)
			{
				deviceMatchList.Add(TupleCreate(deviceNavigatorChild.Name,deviceNavigatorChild.Value,mastrName));
			}


			// DeviceListがMasterListより長い場合
			if (deviceMatchList.Count >=  masterMatchList.Count) {
				int i = 0;
				for(; i < masterMatchList.Count; i++) {
					Tuple<string, string> devicemate = deviceMatchList[i];
					XElement elem = new XElement (devicemate.Item1, devicemate.Item2);
					Tuple<string, string> mastermate = masterMatchList [i];
					if (devicemate.Equals (mastermate)) {
						elem.SetAttributeValue("match","true");
					} else {
						elem.SetAttributeValue("match","false");
					}
					elem.SetAttributeValue("master",mastermate.Item2);
					elem.SetAttributeValue("order",true);
					main.AppendChild (elem.CreateNavigator ());
					
				}
				// Surplus device entries have no master counterpart, so they are always false and
				// carry no master attribute.
				for (; i < deviceMatchList.Count; i++) {
					Tuple<string, string> devicemate = deviceMatchList[i];
					XElement elem = new XElement (devicemate.Item1, devicemate.Item2);
					elem.SetAttributeValue("match","false");
					elem.SetAttributeValue("order",true);
					main.AppendChild (elem.CreateNavigator ());
				}
			}else{
				// MasterListがDeviceListより長い場合
				int i = 0;
				for(; i < deviceMatchList.Count; i++) {
					Tuple<string, string> devicemate = deviceMatchList[i];
					XElement elem = new XElement (devicemate.Item1, devicemate.Item2);
					Tuple<string, string> mastermate = masterMatchList [i];
					if (devicemate.Equals (mastermate)) {
						elem.SetAttributeValue("match","true");
					} else {
						elem.SetAttributeValue("match","false");
					}
					elem.SetAttributeValue("master",mastermate.Item2);
					elem.SetAttributeValue("order",true);
					main.AppendChild (elem.CreateNavigator ());
				}

				// Surplus master entries are emitted with empty text so that the missing position
				// still shows its expected value.
				for (; i < masterMatchList.Count; i++) {
					Tuple<string, string> mastermate = masterMatchList [i];
					XElement elem = new XElement (mastermate.Item1,"");
					elem.SetAttributeValue("match","false");
					elem.SetAttributeValue("master",mastermate.Item2);
					elem.SetAttributeValue("order",true);
					main.AppendChild (elem.CreateNavigator ());
				}
			}

			return main.Select("./*");
		}

		// トリプルクリックのチェック
		public static XPathNodeIterator TripleClickCheck(XPathNodeIterator master, XPathNodeIterator device)
		{
			// Uses the same positional pairing as ArrayCheckOrder, but gives the children no match
			// attribute. It records one overall verdict on the root element and returns that root
			// instead of its children.
			XmlDocument output = new XmlDocument();
			XPathNavigator main = output.CreateNavigator();
			
			// Master ピックアップ
			master.MoveNext();
			XPathNavigator masterNavigator = master.Current;
			string masterName = masterNavigator.Name;
			main.AppendChildElement("",masterName,"",null);
			main.MoveToChild(masterName, "");
			List<Tuple<string, string>> masterMatchList = new List<Tuple<string, string>>();
			XPathNodeIterator masterNodeIterator = (XPathNodeIterator)masterNavigator.Evaluate("*");
			foreach(XPathNavigator masterNavigatorChild in masterNodeIterator)
			{
				masterMatchList.Add(TupleCreate(masterNavigatorChild.Name,masterNavigatorChild.Value,masterName));
			}
			
			// Masterが 5 の場合は、マスタの値をなくす
			if( masterMatchList.Exists(delegate(Tuple<string, string> n){return n.Item2 == "5";}) )
			{
				masterMatchList.Clear();
			}
			
			
			// Device ピックアップ
			device.MoveNext();
			XPathNavigator deviceNavigator = device.Current;
			List<Tuple<string, string>> deviceMatchList = new List<Tuple<string, string>>();
			XPathNodeIterator deviceNodeIterator = (XPathNodeIterator)deviceNavigator.Evaluate("*");
			foreach(XPathNavigator deviceNavigatorChild in deviceNodeIterator)
			{
				deviceMatchList.Add(TupleCreate(deviceNavigatorChild.Name,deviceNavigatorChild.Value,masterName));
			}
			
			// Deviceが 5 の場合は、Deviceの値をなくす
			if( deviceMatchList.Exists(delegate(Tuple<string, string> n){return n.Item2 == "5";}) )
			{
				deviceMatchList.Clear();
			}
			
			
			// The flag starts true and is cleared by any positional mismatch or any leftover entry
			// on either side. For example, if both sides contain "5", both lists are cleared and
			// the result is an empty root with match true. If only the master contains it, every
			// device entry is a leftover and the result is false.
			bool match = true;
			// DeviceListがMasterListより長い場合
			if (deviceMatchList.Count >=  masterMatchList.Count) {
				int i = 0;
				for(; i < masterMatchList.Count; i++) {
					Tuple<string, string> devicemate = deviceMatchList[i];
					XElement elem = new XElement (devicemate.Item1, devicemate.Item2);
					Tuple<string, string> mastermate = masterMatchList [i];
					if (!devicemate.Equals (mastermate)) {
						match = false;
					}
					elem.SetAttributeValue("master",mastermate.Item2);
					main.AppendChild (elem.CreateNavigator ());
					
				}
				for (; i < deviceMatchList.Count; i++) {
					Tuple<string, string> devicemate = deviceMatchList[i];
					XElement elem = new XElement (devicemate.Item1, devicemate.Item2);
					match = false;
					main.AppendChild (elem.CreateNavigator ());
				}
			}else{
				// MasterListがDeviceListより長い場合
				int i = 0;
				for(; i < deviceMatchList.Count; i++) {
					Tuple<string, string> devicemate = deviceMatchList[i];
					XElement elem = new XElement (devicemate.Item1, devicemate.Item2);
					Tuple<string, string> mastermate = masterMatchList [i];
					if (!devicemate.Equals (mastermate)) {
						match = false;
					}
					elem.SetAttributeValue("master",mastermate.Item2);
					main.AppendChild (elem.CreateNavigator ());
				}

				for (; i < masterMatchList.Count; i++) {
					Tuple<string, string> mastermate = masterMatchList [i];
					XElement elem = new XElement (mastermate.Item1,"");
					match = false;
					elem.SetAttributeValue("master",mastermate.Item2);
					main.AppendChild (elem.CreateNavigator ());
				}
			}
			if (match) {
				// The navigator still points at the root element, so the attribute is created
				// there.
				main.CreateAttribute ("", "match", "", "true");
			} else {
				main.CreateAttribute ("", "match", "", "false");
			}
			// Selecting "." returns the root element itself, which carries the overall match,
			// unlike the other methods, which return its children.
			return main.Select(".");
		}

		// 文章を前から何バイトとか、後ろから何バイトをみると
		public static XPathNodeIterator ContainerPosition(XPathNodeIterator master,XPathNodeIterator device)
		{
			// Walks the device children in order and checks each grandchild against the master
			// field with the same name at the same position. The check uses that field's rule
			// attribute: a Front prefix test, a Rear suffix test or exact text. Master rule fields
			// missing on the device, and master children beyond the device's count, are added with
			// match false.
			XmlDocument output = new XmlDocument();
			XPathNavigator main =  output.CreateNavigator();
			
			// Master ピックアップ
			master.MoveNext();
			XPathNavigator masterNavigator = master.Current;
			string masterName = masterNavigator.Name;

			XElement rootCreate = new XElement(masterName);
			main.AppendChild(rootCreate.CreateNavigator());
			main.MoveToChild(masterName, "");
			
			// Device ピックアップ
			device.MoveNext();
			XPathNavigator deviceNavigator = device.Current;

			// 1-based position of the current device child. After the loop it holds the device
			// child count, which selects the master children that have no device counterpart.
			int devicePosition = 0;
			foreach(XPathNavigator deviceNavigatorChild in (XPathNodeIterator)deviceNavigator.Evaluate("*"))
			{
				devicePosition ++;
				// Collects the grandchild names seen on the device side, so the master rule fields
				// that never appeared can be found afterwards.
				List<string> retData = new List<string>();
				XElement xelem = new XElement(deviceNavigatorChild.Name);
				xelem.SetAttributeValue("order","true");

				foreach(XPathNavigator deviceNavigatorChildChild in (XPathNodeIterator)deviceNavigatorChild.Evaluate("*"))
				{
					XElement deviceRootNode = new XElement(deviceNavigatorChildChild.Name,deviceNavigatorChildChild.Value);
					retData.Add(deviceNavigatorChildChild.Name);
					// Selects, under the master child at the same position, the rule-bearing field
					// with the device field's name. If none exists, the device field is copied
					// without master or match attributes.
					string xpath = string.Format("*[position()={0}]/{1}[@rule]",devicePosition,deviceNavigatorChildChild.Name);
					// Every branch in this loop ends in break, so only the first selected master
					// field is ever used.
					foreach(XPathNavigator masterNavigatorChild in (XPathNodeIterator)master.Current.Evaluate(xpath))
					{
						string rule = masterNavigatorChild.GetAttribute("rule","");
						// For Front and Rear rules the expected text is the compare attribute, not
						// the field's text. For example, compare "ab" with rule Front matches the
						// device value "abc" but not "xab".
						if(rule.StartsWith("Front") || rule.StartsWith("Rear"))
						{
							string compChar = masterNavigatorChild.GetAttribute("compare","");
							deviceRootNode.SetAttributeValue("master",compChar);

							// startwith or endwith
							if(rule.StartsWith("Front") && deviceNavigatorChildChild.Value.StartsWith(compChar) )
							{
								deviceRootNode.SetAttributeValue("match",true);
								deviceRootNode.SetAttributeValue("part","front");
								break;
							}
							
							if(rule.StartsWith("Rear") && deviceNavigatorChildChild.Value.EndsWith(compChar) )
							{
								deviceRootNode.SetAttributeValue("match",true);
								deviceRootNode.SetAttributeValue("part","rear");
								break;
							}

							// Reached only when the Front or Rear test failed, because each
							// success breaks first.
							deviceRootNode.SetAttributeValue("match",false);
							
							break;
						}
						else
						{
							// Any other rule compares the whole device text with the master
							// field's text.
							if(deviceNavigatorChildChild.Value == masterNavigatorChild.Value)
							{
								deviceRootNode.SetAttributeValue("master",masterNavigatorChild.Value);
								deviceRootNode.SetAttributeValue("match",true);
								break;
							}
							else
							{
								deviceRootNode.SetAttributeValue("master",masterNavigatorChild.Value);
								deviceRootNode.SetAttributeValue("match",false);
								break;
							} 
						}
					}
					xelem.Add(deviceRootNode);
					// device側に存在しないノードに対する処理を行う
				}
				// Master rule fields at this position whose names were not seen on the device are
				// added as empty elements marked false.
				string xpath2 = string.Format("*[position()={0}]/*[@rule]",devicePosition);

				foreach(XPathNavigator masterNavigatorChild in (XPathNodeIterator)master.Current.Evaluate(xpath2))
				{
					if(!retData.Contains(masterNavigatorChild.Name)){
						XElement missNode = new XElement(masterNavigatorChild.Name,"");
						string rule = masterNavigatorChild.GetAttribute("rule","");
						missNode.SetAttributeValue("master",rule.StartsWith("Front") || rule.StartsWith("Rear") ? masterNavigatorChild.GetAttribute("compare","") : masterNavigatorChild.Value);
						missNode.SetAttributeValue("match",false);
						xelem.Add(missNode);
					}
				}
				main.AppendChild( xelem.CreateNavigator() );
        	}
			// device側にないノードに対する処理
			string xpath3 = string.Format("*[position() > {0}]",devicePosition);
			XPathNodeIterator masterIterator = (XPathNodeIterator)master.Current.Evaluate(xpath3);
			foreach(XPathNavigator masterNaviChild in masterIterator)
			{
				XElement masterNode = new XElement(masterNaviChild.Name);
				masterNode.SetAttributeValue("order","true");

				// Only rule-bearing fields are reported for these unmatched master children, with
				// the compare attribute or the text as the expected value.
				foreach(XPathNavigator masterNaviChildChild in (XPathNodeIterator)masterNaviChild.Evaluate("*[@rule]"))
				{
					XElement childNode = new XElement(masterNaviChildChild.Name);
					string rule = masterNaviChildChild.GetAttribute("rule","");
					if(rule.StartsWith("Front") || rule.StartsWith("Rear"))
					{
						string compChar = masterNaviChildChild.GetAttribute("compare","");
						childNode.SetAttributeValue("master",compChar);
					}else{
						childNode.SetAttributeValue("master",masterNaviChildChild.Value);
					}
					childNode.SetAttributeValue("match",false);
					masterNode.Add(childNode);
				}
				main.AppendChild(masterNode.CreateNavigator());
			}

			return main.Select("./*");
		}

		// 兄弟探し(複数)タグ探索 2つ以上兄弟をもっている場合、deviceと一致したときに、
		// XPath先はそのマスタのnameが入ります。
		public static XPathNodeIterator MatchWithSibling(XPathNodeIterator master, XPathNodeIterator device)
		{
			// Pairs each device child with the first remaining master record whose XPath condition
			// it satisfies. A master record is built from its fields that have both rule and
			// sibling attributes, plus the nodes those sibling attributes select. A matched record
			// is consumed, so it pairs with at most one device child. Records left over with no
			// satisfying device child are reported as short.
			XmlDocument output = new XmlDocument();
			XPathNavigator main = output.CreateNavigator();
			
			// master の次を移動
			master.MoveNext();
			XPathNavigator masterNavigator = master.Current;
			
			string masterName = masterNavigator.Name;
			
			XElement rootNode = new XElement (masterName,null);
			main.AppendChild(rootNode.CreateNavigator());
			main.MoveToChild(masterName, "");


			// Tuple<name, value, sibliing, rule>
			// シブリングと、キーになるタグの order
			List<List<Tuple<string,string,string,string>>> elemList = new List<List<Tuple<string,string,string,string>>>();
			XPathNodeIterator masterNvigaNodeIterator = (XPathNodeIterator)masterNavigator.Evaluate("*");
			foreach( XPathNavigator masterNvigator in masterNvigaNodeIterator)
			{
				List<Tuple<string,string,string,string>> elements = new List<Tuple<string,string,string,string>>();

				XPathNodeIterator childMasterNvigaNodeIterator = (XPathNodeIterator)masterNvigator.Evaluate("*[@rule and @sibling]");
				foreach( XPathNavigator Nvigator in childMasterNvigaNodeIterator)
				{
					string eleSibling = Nvigator.GetAttribute("sibling","");
					string eleRule = Nvigator.GetAttribute("rule","");
					// A Full rule compares against the field's text, and any other rule compares
					// against its compare attribute. GetAttribute returns an empty string when the
					// attribute is absent.
					if(eleRule.StartsWith("Full"))
					{
						elements.Add(Tuple.Create(Nvigator.Name, Nvigator.Value, eleSibling, eleRule));
					}else{
						string eleCompare = Nvigator.GetAttribute("compare","");
						elements.Add(Tuple.Create(Nvigator.Name, eleCompare, eleSibling, eleRule));	
					}

					// The sibling attribute is evaluated as XPath relative to the master child.
					// Each node it selects becomes an entry with empty sibling and rule, so it is
					// tested by plain equality. An entry is skipped when MasterComparer finds it
					// already in the list.
					foreach( XPathNavigator tagNavi in (XPathNodeIterator)masterNvigator.Evaluate(eleSibling))
					{
						Tuple<string,string,string,string> newTag = Tuple.Create(tagNavi.Name, tagNavi.Value, "", "");
						if(!elements.Contains(newTag,new MasterComparer()))
					    {
							elements.Add(newTag);
						}
					}
				}
				// Master children without any rule-and-sibling field contribute no condition.
				if(elements.Count > 0)
				{
					elemList.Add(elements);
				}
			}


			device.MoveNext();
			XPathNavigator deviceNavigator = device.Current;
			
			foreach(XPathNavigator deviceNavigatorChild in (XPathNodeIterator)deviceNavigator.Evaluate("*"))
			{
				// The flag means no condition has matched yet. It is cleared when a pairing is
				// made and decides whether the device child is copied unannotated.
				bool match = true;
				for(int i = 0; i < elemList.Count ; i++) {

					List<Tuple<string,string,string,string>> condition = elemList[i];
					string cond = MakeXPathCondition(condition);
					
					// The generated expression is built only from comparisons joined by "and", so
					// it evaluates to a boolean against the device child.
					bool checkMatch = (bool)deviceNavigatorChild.Evaluate(cond);
					
					if(checkMatch)
					{
						// Removing the entry and breaking immediately keeps the index valid. It
						// also means a device child satisfying several conditions consumes only
						// the first.
						elemList.RemoveAt(i);
						match = false;	// ここで一致しているので、新規ノードを作成する必要はありません。
						XElement elem = new XElement(deviceNavigatorChild.Name,null);
						elem.SetAttributeValue("order","false");
						foreach(XPathNavigator devNavigatorChild in (XPathNodeIterator)deviceNavigatorChild.Evaluate("*"))
						{
							XElement childelem = new XElement(devNavigatorChild.Name,devNavigatorChild.Value);
							// Only key entries, those with a non-empty sibling, are annotated. The
							// lookup uses the same predicate as the Exists check, so masterItem is
							// found whenever this block runs.
							if(condition.Exists(delegate(Tuple<string, string,string, string> n){
								return n.Item1 == devNavigatorChild.Name && !string.IsNullOrEmpty(n.Item3);
							}))
							{
								var masterItem = condition.FirstOrDefault(delegate(Tuple<string, string,string, string> n){
									return n.Item1 == devNavigatorChild.Name && !string.IsNullOrEmpty(n.Item3);
								});
								if(masterItem != null)
								{
									// Match is set to true without a further test, because the
									// XPath condition already required this field to satisfy its
									// rule.
									childelem.SetAttributeValue("master",masterItem.Item2);
									childelem.SetAttributeValue("match","true");
									// Part is chosen with Contains, while MakeXPathCondition tests
									// the rule with StartsWith, so the two can disagree on rules
									// that mention Front or Rear later in the string.
									if(masterItem.Item4.Contains("Front")){
										childelem.SetAttributeValue("part","front");
									}else if(masterItem.Item4.Contains("Rear"))
									{
										childelem.SetAttributeValue("part","rear");
									}
								}
							}
							elem.Add(childelem);
						}
						main.AppendChild( elem.CreateNavigator() );
						break;
					}
				}
				if(match)
				{
					// このデバイス一致がない場合は、deviceの値を入れます。
					XElement elem = new XElement(deviceNavigatorChild.Name,null);
					elem.SetAttributeValue("order","false");
					foreach(XPathNavigator devNavigatorChild in (XPathNodeIterator)deviceNavigatorChild.Evaluate("*"))
					{
						XElement childelem = new XElement(devNavigatorChild.Name,devNavigatorChild.Value);
						elem.Add(childelem);
					}
					main.AppendChild( elem.CreateNavigator() );
				}
			}
			
			// カウントが残っているものに対して计算する
			foreach(List<Tuple<string,string,string,string>> condition in elemList)
			{
				// Each condition left unconsumed is tested against all device children at once.
				string cond = string.Format("*[{0}]",MakeXPathCondition(condition));

				XPathNodeIterator iterator = (XPathNodeIterator)deviceNavigator.Evaluate(cond);
				// カソル部分があるノードは除く
				if(iterator.Count == 0)
				{
					// Every leftover record is named after the first master child, whatever master
					// child it came from. If the master has no children, nothing is emitted.
					string parentName = "";
					XPathNodeIterator iter = (XPathNodeIterator)masterNavigator.Evaluate("*");
					foreach(XPathNavigator navi in iter)
					{
						parentName = navi.Name;
						break;
					}
					if(!string.IsNullOrEmpty(parentName))
					{
						XElement elem = new XElement(parentName,null);
						elem.SetAttributeValue("order",false);
						foreach(Tuple<string,string,string,string> item in condition)
						{
							// Only key entries are listed as short, and entries added through
							// sibling selection are omitted.
							if(!string.IsNullOrEmpty(item.Item3)){
								XElement  childelem = new XElement(item.Item1, null);
								childelem.SetAttributeValue("master",item.Item2);
								childelem.SetAttributeValue("match","short");
								elem.Add(childelem);
							}
						}
						main.AppendChild( elem.CreateNavigator() );
					}
				}

			}
			return main.Select("./*");
		}

		public static XPathNodeIterator MatchWithSibling2(XPathNodeIterator master, XPathNodeIterator device)
		{
			// Builds master records as MatchWithSibling does, but pairs device children only
			// through the sibling-selected entries, by exact equality. It then tests each key
			// field in C# with starts-with, ends-with or equality, so a paired record can still
			// report match false. When no sibling-selected field names the sibling, leftover
			// records also carry that sibling.
			XmlDocument output = new XmlDocument();
			XPathNavigator main = output.CreateNavigator();
			
			// master の次を移動
			master.MoveNext();
			XPathNavigator masterNavigator = master.Current;
			
			string masterName = masterNavigator.Name;
			
			XElement rootNode = new XElement (masterName,null);
			main.AppendChild(rootNode.CreateNavigator());
			main.MoveToChild(masterName, "");
			
			
			// Tuple<name, value, sibliing, rule>
			// シブリングと、キーになるタグの order
			List<List<Tuple<string,string,string,string>>> elemList = new List<List<Tuple<string,string,string,string>>>();
			XPathNodeIterator masterNvigaNodeIterator = (XPathNodeIterator)masterNavigator.Evaluate("*");
			foreach( XPathNavigator masterNvigator in masterNvigaNodeIterator)
			{
				List<Tuple<string,string,string,string>> elements = new List<Tuple<string,string,string,string>>();
				
				XPathNodeIterator childMasterNvigaNodeIterator = (XPathNodeIterator)masterNvigator.Evaluate("*[@rule and @sibling]");
				foreach( XPathNavigator Nvigator in childMasterNvigaNodeIterator)
				{
					string eleSibling = Nvigator.GetAttribute("sibling","");
					string eleRule = Nvigator.GetAttribute("rule","");
					if(eleRule.StartsWith("Full"))
					{
						elements.Add(Tuple.Create(Nvigator.Name, Nvigator.Value, eleSibling, eleRule));
					}else{
						string eleCompare = Nvigator.GetAttribute("compare","");
						elements.Add(Tuple.Create(Nvigator.Name, eleCompare, eleSibling, eleRule));	
					}
					
					foreach( XPathNavigator tagNavi in (XPathNodeIterator)masterNvigator.Evaluate(eleSibling))
					{
						Tuple<string,string,string,string> newTag = Tuple.Create(tagNavi.Name, tagNavi.Value, "", "");
						if(!elements.Contains(newTag,new MasterComparer()))
						{
							elements.Add(newTag);
						}
					}
				}
				if(elements.Count > 0)
				{
					elemList.Add(elements);
				}
			}
			
			
			device.MoveNext();
			XPathNavigator deviceNavigator = device.Current;
			
			foreach(XPathNavigator deviceNavigatorChild in (XPathNodeIterator)deviceNavigator.Evaluate("*"))
			{
				bool match = true;
				for(int i = 0; i < elemList.Count ; i++) {
					
					List<Tuple<string,string,string,string>> condition = elemList[i];
					// A record with no sibling-selected entries gets "false()", so it never pairs
					// and always reaches the leftover stage.
					string cond = MakeXPathCondition2(condition);
					
					bool checkMatch = (bool)deviceNavigatorChild.Evaluate(cond);
					
					if(checkMatch)
					{
						elemList.RemoveAt(i);
						match = false;	// ここで一致しているので、新規ノードを作成する必要はありません。
						XElement elem = new XElement(deviceNavigatorChild.Name,null);
						elem.SetAttributeValue("order","false");
					
						foreach(XPathNavigator devNavigatorChild in (XPathNodeIterator)deviceNavigatorChild.Evaluate("*"))
						{
							XElement childelem = new XElement(devNavigatorChild.Name,devNavigatorChild.Value);
							if(condition.Exists(delegate(Tuple<string, string,string, string> n){
								return n.Item1 == devNavigatorChild.Name && !string.IsNullOrEmpty(n.Item3);
							}))
							{
								var masterItem = condition.FirstOrDefault(delegate(Tuple<string, string,string, string> n){
									return n.Item1 == devNavigatorChild.Name && !string.IsNullOrEmpty(n.Item3);
								});
								if(masterItem != null)
								{
									childelem.SetAttributeValue("master",masterItem.Item2);
									// For example, with master "ab" and rule Front, the device
									// value "abc" gives true and "xab" gives false.
									if( masterItem.Item4.Contains("Front")){
										childelem.SetAttributeValue("part","front");

										// starswith
										if(devNavigatorChild.Value.StartsWith(masterItem.Item2) ){
											childelem.SetAttributeValue("match","true");
										}else{
											childelem.SetAttributeValue("match","false");
										}
									}
									else if(masterItem.Item4.Contains("Rear"))
									{
										childelem.SetAttributeValue("part","rear");
										// endswith
										if(devNavigatorChild.Value.EndsWith(masterItem.Item2) ){
											childelem.SetAttributeValue("match","true");
										}else{
											childelem.SetAttributeValue("match","false");
										}
									}
									else{
										// Rules that mention neither Front nor Rear compare the
										// whole text.
										if(masterItem.Item2 == devNavigatorChild.Value)
										{
											childelem.SetAttributeValue("match","true");
										}else{
											childelem.SetAttributeValue("match","false");
										}
									}
								}
							}
							elem.Add(childelem);
						}
						main.AppendChild( elem.CreateNavigator() );
						break;
					}
				}
				if(match)
				{
					// このデバイス一致がない場合は、deviceの値を入れます。
					XElement elem = new XElement(deviceNavigatorChild.Name,null);
					elem.SetAttributeValue("order","false");
					foreach(XPathNavigator devNavigatorChild in (XPathNodeIterator)deviceNavigatorChild.Evaluate("*"))
					{
						XElement childelem = new XElement(devNavigatorChild.Name,devNavigatorChild.Value);
						elem.Add(childelem);
					}
					main.AppendChild( elem.CreateNavigator() );
				}
			}
			
			// カウントが残っているものに対して计算する
			foreach(List<Tuple<string,string,string,string>> condition in elemList)
			{
				// Conditions of "false()" select no device child, so those records are always
				// reported as short.
				string cond = string.Format("*[{0}]",MakeXPathCondition2(condition));
				
				XPathNodeIterator iterator = (XPathNodeIterator)deviceNavigator.Evaluate(cond);
				// カソル部分があるノードは除く
				if(iterator.Count == 0)
				{
					string parentName = "";
					XPathNodeIterator iter = (XPathNodeIterator)masterNavigator.Evaluate("*");
					foreach(XPathNavigator navi in iter)
					{
						parentName = navi.Name;
						break;
						
					}
					if(!string.IsNullOrEmpty(parentName))
					{
						XElement elem = new XElement(parentName,null);
						elem.SetAttributeValue("order","false");
						// siblingName ends as the sibling attribute of the last key entry.
						// Matching becomes true when any key entry's sibling attribute equals that
						// entry's own name.
						string siblingName = "";
						bool matching = false;
						foreach(Tuple<string,string,string,string> item in condition)
						{
							if(!string.IsNullOrEmpty(item.Item3)){
								XElement  childelem = new XElement(item.Item1, null);
								childelem.SetAttributeValue("master",item.Item2);
								childelem.SetAttributeValue("match","short");
								elem.Add(childelem);
								
								siblingName = item.Item3;

								if(siblingName == item.Item1)
								{
									matching = true;
								}
							}
						}

						if(matching == false)
						{
							// The value comes from the first entry named siblingName. If there is
							// none, val is null, so the element is empty and SetAttributeValue
							// adds no master attribute.
							string val = condition.Find(n => n.Item1 == siblingName)?.Item2;
								XElement  childelem = new XElement(siblingName, val);
								childelem.SetAttributeValue("master",val);
								elem.Add(childelem);
						}
						
						main.AppendChild( elem.CreateNavigator() );
					}
				}
				
			}
			return main.Select("./*");
		}

		/// <summary>
		/// Joins one test per entry with "and": starts-with for Front rules, a substring suffix
		/// test for Rear rules and equality otherwise. For the Name/Code example it gives "Name =
		/// 'A' and Code = '1'".
		/// </summary>
		private static string MakeXPathCondition(List<Tuple<string,string,string,string>> condition)
		{
			int i=0;
			StringBuilder content = new StringBuilder();
			foreach(Tuple<string,string,string,string> item in condition)
			{
				// The post-increment puts " and " before every entry except the first.
				if( i++ > 0){
					content.Append(" and ");
				}

				string rule = item.Item4;

				// XPath 1.0 has no ends-with, so the Rear branch compares the literal with the
				// value's tail. For a value "report.pdf" and the literal 'pdf', 10-3+1 gives a
				// start of 8 and the substring "pdf". A literal longer than the value never
				// matches.
				if(rule.StartsWith("Front") ){
					// starts-with
					content.AppendFormat("starts-with({0}, {1})",item.Item1,Literal(item.Item2));
				}
				else if(rule.StartsWith("Rear")){
					// ends-with
					content.AppendFormat("{1} = substring({0}, string-length({0})- string-length({1}) +1)",item.Item1,Literal(item.Item2));
				}
				else{
					// 追加
					content.AppendFormat("{0} = {1}",  item.Item1,Literal(item.Item2));
				}
			}
			return content.ToString();
		}

		/// <summary>
		/// Builds an equality test from the sibling-selected entries only, ignoring rules.
		/// </summary>
		private static string MakeXPathCondition2(List<Tuple<string,string,string,string>> condition)
		{
			int i=0;
			StringBuilder content = new StringBuilder();
			foreach(Tuple<string,string,string,string> item in condition)
			{
				//シブリングがないときだけ
				string sibling = item.Item3;
				// Key entries always have a non-empty sibling, so they never enter this
				// expression.
				if(string.IsNullOrEmpty(sibling)){
					if( i++ > 0){
						content.Append(" and ");
					}
					content.AppendFormat("{0} = {1}",  item.Item1,Literal(item.Item2));
				}
			}
			// An empty expression would not be valid XPath, so "false()" stands in and no device
			// child is selected.
			return content.Length > 0 ? content.ToString() : "false()";
		}

		// XPath の文字列リテラル(' を含む値は concat で組み立てる)
		private static string Literal(string value)
		{
			// Values without an apostrophe are wrapped in single quotes.
			if(!value.Contains("'")) return "'" + value + "'";
			// XPath 1.0 literals cannot escape quotes, so the value is split at each apostrophe
			// and rejoined with concat. For example, it's becomes concat('it', "'", 's').
			return "concat('" + value.Replace("'", "', \"'\", '") + "')";
		}

		/// <summary>
		/// Sets or creates an attribute on the first child of navi. Both branches return the
		/// navigator to the node where it started, provided navi has a child.
		/// </summary>
		private static void SetAttribute(XPathNavigator navi,string name,string value)
		{
			navi.MoveToFirstChild();
			if( navi.MoveToAttribute ( name, "" )){
				navi.SetValue(value);
				// This extra step out of the attribute is needed because MoveToAttribute moved the
				// navigator onto it, while CreateAttribute leaves it on the element.
				navi.MoveToParent();
			}else{
				navi.CreateAttribute("",name,"",value);
			}
			navi.MoveToParent();
		}


		// master/device のデータからTupleを作りあげる
		private static Tuple<string, string> TupleCreate(string name, string value,string nodeName)
		{
			// Only values under a node named AppleKeyboards are rewritten. A value without '@'
			// that is one of four short identifiers becomes its full form, and every other value
			// passes through unchanged. For example, en_US becomes en_US@hw=US;sw=QWERTY, so it
			// compares equal to a side that already uses the full form.
			string retValue = value;
			if(nodeName == "AppleKeyboards") {
				if(!value.Contains('@')) {
					if(value == "ja_JP-Kana") {
						retValue = "ja_JP-Kana@sw=Kana;hw=US";
					}else if(value == "ja_JP-Romaji"){
						retValue = "ja_JP-Romaji@sw=QWERTY-Japanese;hw=US";
					}else if(value == "emoji"){
						retValue = "emoji@sw=Emoji";
					}else if(value == "en_US"){
						retValue = "en_US@hw=US;sw=QWERTY";
					}else{
						retValue = value;
					}
				}
			}
			// The pair's equality later compares both name and normalised value.
			return Tuple.Create(name, retValue);
		
		}
	}
}
