/*
 * Keeps the metadata of an XML master file under the program's conf folder, and builds, backs up
 * and restores that file. The constructor reads the MasterInfo block once, and the IMasterInfo
 * members return those cached values. save takes the XML of the current master or of a selected
 * device and clears its attributes. For each column key it finds or creates the element with
 * MoveToKey and Create, writes rule attributes on it, then rewrites MasterInfo and saves over
 * MasterPath. backup stamps a copy and names it by its hash; restore copies a backup over
 * master.xml.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Util;
using jp.co.belnoria.ios.master;
using jp.co.belnoria.impl.ios.device;
using System.Text.RegularExpressions;

namespace jp.co.belnoria.impl.ios.master
{
	using jp.co.belnoria.ios.device;

	public class DefaultMasterInfo : IMasterInfo
	{
		private const string confPath = "conf";
		private const string MasterFileName = "master.xml";
		/// <summary>
		/// This is the program directory, then conf, then the given file name, which may include a
		/// subfolder, as backup uses.
		/// </summary>
		private readonly string MasterPath;
		private bool _exists;

		private string _name;
		private DateTime _modified;
		private DateTime _created;
		private DateTime _backuped;
		private string _uuid;

        private string _owner;
		private string _author;
		private string _projectName;

		public DefaultMasterInfo()
			: this(MasterFileName)
		{
		}

		public DefaultMasterInfo(string filename)
		{
			// These Now values stay only when the file is missing; a found file replaces them
			// below, with DateTime.MinValue when a date fails to parse.
			_modified = DateTime.Now;
			_created = DateTime.Now;

			string dir = Application.GetProgramDirectory();
			MasterPath = Path.Combine(dir, confPath, filename);
			_exists = false;

			if (File.Exists(MasterPath))
			{
				_exists = true;
                using (Stream xmlStream = DeviceIO.ReadFile(MasterPath))
                {
                    XPathDocument master = new XPathDocument(xmlStream);
                    XPathNavigator navi = master.CreateNavigator();
                    navi.MoveToRoot();
                    navi.MoveToChild("Root", "");

                    navi.MoveToChild("MasterInfo", "");

                    // Each MoveToNext searches only later siblings, so the file must list Name,
                    // UUID, Created, Owner, Modified and Author in this order, with ProjectName
                    // and BackupDate optional after them.
                    navi.MoveToChild("Name","");
                    _name = navi.Value;

                    navi.MoveToNext("UUID", "");
                    _uuid = navi.Value;

                    navi.MoveToNext("Created", "");
                    string created = navi.Value;
                    DateTime.TryParse(created, out _created);

                    navi.MoveToNext("Owner", "");
                    _owner = navi.Value;

                    navi.MoveToNext("Modified", "");
                    string modified = navi.Value;
                    DateTime.TryParse(modified, out _modified);

                    navi.MoveToNext("Author", "");
                    _author = navi.Value;

					// A missing ProjectName becomes empty, and a missing BackupDate becomes
					// DateTime.MinValue.
					if (navi.MoveToNext("ProjectName", ""))
					{
						_projectName = navi.Value;
					}
					else
					{
						_projectName = "";
					}

					if(navi.MoveToNext("BackupDate",""))
					{
						string backuped = navi.Value;
						DateTime.TryParse(backuped, out _backuped);
					}
					else
					{
						_backuped = DateTime.MinValue;
					}
                }
            }
		}

		#region IMasterInfo メンバ

		DateTime IMasterInfo.Backuped
		{
			get { return _backuped; }
		}

		string IMasterInfo.ProjectName
		{
			get { return _projectName; }
		}

		string IMasterInfo.Name
		{
			get { return _name; }
		}

		DateTime IMasterInfo.Modified
		{
			get { return _modified; }
		}

        string IMasterInfo.Owner {
            get { return _owner; }
        }

        DateTime IMasterInfo.Created
		{
			get { return _created; }
		}

		string IMasterInfo.Author
		{
			get { return _author; }
		}

		/// <summary>
		/// Each call opens a new stream that the caller must close, and returns null when the file
		/// did not exist.
		/// </summary>
		Stream IMasterInfo.OpenStream()
		{
			if (_exists)
			{
				return DeviceIO.ReadFile(MasterPath);
			}
			return null;
		}

		/// <summary>
		/// keys must contain SelectedDevice, or the indexer throws; an empty value rebuilds from
		/// the current master. columns maps each element key to entries such as create, full, part
		/// with match and text, option and dupe.
		/// </summary>
		public void save(Dictionary<string, string> keys, Dictionary<string, Dictionary<string, string>> columns)
		{
			_modified = DateTime.Now;
			_exists = true;

			_owner = "";
			_author = "";
			_projectName = "新しいマスター設定";

			string sDevice = keys["SelectedDevice"];
			Stream devicestream;
			if(string.IsNullOrEmpty(sDevice))
			{
				MasterManagerFactory masterfactory
					= MasterManagerFactory.newFactory(null);
				IMasterManager mastermanager = masterfactory.newManager();

				// In this branch the UUID read at construction is kept; a chosen device supplies
				// its own UUID below.
				devicestream = mastermanager.Current.OpenStream();
			}
			else
			{
				DeviceManagerFactory devicefactory = DeviceManagerFactory.newFactory(null);
				IDeviceManager devicemanager = devicefactory.newManager();
				devicemanager.UpdateAll(false);
				IDeviceInfo deviceinfo = devicemanager.Get(sDevice);
			
				devicestream = deviceinfo.OpenStream();
				_uuid = deviceinfo.UUID;
			}

            XmlDocument defXml = new XmlDocument();
            defXml.Load(Path.Combine(Application.GetProgramDirectory(), confPath, "default.xml"));
            XPathNavigator defNavi = defXml.CreateNavigator();

            XmlDocument deviceXml = new XmlDocument();
            try {
                deviceXml.Load(devicestream);
            }
            finally {
                devicestream.Close();
            }
            XPathNavigator deviceNavi = deviceXml.CreateNavigator();

			//マスターのデフォルトを調整してみる
			InitMasterSetting(deviceNavi);

			//ルートから探索
			deviceNavi.MoveToRoot();
			deviceNavi.MoveToChild("Root", "");
			//保存するマスターのデバイス名。
			deviceNavi.MoveToChild("DeviceName", "");
			_name = deviceNavi.Value;

			//項目が多くてわからなくなりそうだから、ジャンプしたら起点に戻ります
			//見やすさ大事。
			foreach(string key in columns.Keys)
			{
                // MoveToKey and Create leave the navigators wherever the key led, so both return
                // to Root before each key.
                deviceNavi.MoveToRoot();
                deviceNavi.MoveToChild("Root", "");
                defNavi.MoveToRoot();
                defNavi.MoveToChild("Root", "");



                // getdefault is false, so a numbered key such as Item_2 also picks the second Item
                // in default.xml; on success defNavi's Value is the default text.
                bool hasValue = MoveToKey(defNavi, key, false);

                // create first makes sure the path exists in the device XML, filling a newly made
                // leaf with the default text.
                if (columns[key].ContainsKey("create"))
                {
                    string v = hasValue ? defNavi.Value : "";
                    Create(deviceNavi, key, v);
                    deviceNavi.MoveToRoot();
                    deviceNavi.MoveToChild("Root", "");
                }

				if(MoveToKey(deviceNavi, key,false))
				{
					//属性_ruleは何でもある
					//未入力項目を完全一致にしたらこれは死ねる。
					string rule, defvalue;
					// full stores its value as rule and the default.xml text, or empty, as
					// default; part stores match as rule and text as compare, each only if
					// present.
					if (columns[key].TryGetValue("full", out rule))
                    {
                        SetAttribute(deviceNavi, "rule", rule);
                        defvalue = hasValue ? defNavi.Value : "";
                        SetAttribute(deviceNavi, "default", defvalue);
                    }
					else if (columns[key].ContainsKey("part"))
					{
				        if (columns[key].TryGetValue("match", out rule))
				        {
				            SetAttribute(deviceNavi, "rule", rule);
				        }
				        if(columns[key].TryGetValue("text", out rule))
				        {
				            SetAttribute(deviceNavi, "compare", rule);
				        }
					}

                    // option lists other entry names, separated by commas; "a,b" with a="x" and no
                    // b writes only the attribute a="x".
                    if (columns[key].TryGetValue("option", out rule)) {
                        string[] opts = rule.Split(',');
                        foreach (string op in opts) {
                            string opt;
                            if (columns[key].TryGetValue(op, out opt)) {
                                SetAttribute(deviceNavi, op, opt);
                            }
                        }
                    }

					if(columns[key].TryGetValue("dupe",out rule))
					{
					    SetAttribute(deviceNavi, "unique", rule);
					}
				}
			    else
			    {
			        // A key not found in the device XML gets no attributes and is only written to
			        // the console.
			        Console.Write(key);
			    }
			}


			deviceNavi.MoveToRoot();
			deviceNavi.MoveToChild("Root", "");
			//マスター情報を書換え
			if(deviceNavi.MoveToChild("MasterInfo",""))
			{
				SetValue(deviceNavi, "Name", _name);
				SetValue(deviceNavi, "UUID", _uuid);
				SetValue(deviceNavi, "Created", _created.ToString());
				SetValue(deviceNavi, "Owner", _owner);
				SetValue(deviceNavi, "Modified", _modified.ToString());
				SetValue(deviceNavi, "Author", _author);
				SetValue(deviceNavi, "ProjectName", _projectName);
			}
			else
			{
				XmlWriter writer = deviceNavi.AppendChild();
				writer.WriteStartElement("MasterInfo");
					writer.WriteElementString("Name", _name);
					writer.WriteElementString("UUID", _uuid);
					writer.WriteElementString("Created", _created.ToString());
					writer.WriteElementString("Owner", _owner);
					writer.WriteElementString("Modified", _modified.ToString());
					writer.WriteElementString("Author", _author);
					writer.WriteElementString("ProjectName", _projectName);
				writer.WriteEndElement();
				writer.Close();
			}

            deviceXml.Save(MasterPath);
		}

		/// <summary>
		/// Expects navi on the parent element and leaves it there in both branches, so consecutive
		/// calls write sibling children.
		/// </summary>
		private void SetValue(XPathNavigator navi,string name, string value)
		{
			if (!navi.MoveToChild(name, ""))
			{
				navi.AppendChildElement("", name, "", value);
			}
			else
			{
				navi.SetValue(value);
				navi.MoveToParent();
			}
		}

		/// <summary>
		/// Clears every attribute below Root so rules from an earlier master do not carry into the
		/// new one.
		/// </summary>
		private void InitMasterSetting(XPathNavigator navi)
		{
			//タグの属性を消します。
			//一行で消せるようだ
			string delpath = "/Root/descendant::*[@*]";
			XPathNodeIterator delIt = (XPathNodeIterator)navi.Evaluate(delpath);
			while(delIt.MoveNext()) {
				// The clone keeps the iterator's position intact; DeleteSelf moves the clone back
				// to its element, so the loop removes attributes until none remain.
				XPathNavigator r = delIt.Current.Clone();
				while(r.MoveToFirstAttribute()) {
					r.DeleteSelf();
				}
			}

			navi.MoveToRoot();
		}

		/// <summary>
		/// Expects navi on an element and leaves it there, whether the attribute is overwritten or
		/// created.
		/// </summary>
		private void SetAttribute(XPathNavigator navi,string name, string value)
		{
			if (navi.MoveToAttribute(name, ""))
			{
				navi.SetValue(value);
				navi.MoveToParent();
			}
			else
			{
				navi.CreateAttribute("",name,"",value);
			}
		}

		//キー検索して、要素を生やす
		static bool Create(XPathNavigator navi, string key,string defvalue)
		{
			// Walks the slash-separated key from Root, creating each missing step. Entry_Key=Wifi
			// selects Entry[Key='Wifi'], Entry_=Wifi selects an Entry whose own text is Wifi, and
			// a plain segment selects or adds a child with that name.
			string[] items = key.Split('/');
			Regex r = new Regex(@"(?<Item>.+)_(?<RotorItem>.*)=(?<value>.+)");
			// Ends true only if the last plain segment had to be created; for A/B with neither
			// present, A and B are added and B receives defvalue.
			bool HasNullArgument = false;
			navi.MoveToRoot();
			navi.MoveToChild("Root", "");

			string path;
			foreach(string item in items) {
				if (r.IsMatch(item)) {
					Match m = r.Match(item);
					string PairName = m.Groups["Item"].Value;
					string Rotor = m.Groups["RotorItem"].Value;
					string value = m.Groups["value"].Value;

					if (string.IsNullOrEmpty(Rotor)) {
						path = string.Format("{0}[text()='{1}']", PairName, value);
					}
					else {
						path = string.Format("{0}[{1}='{2}']", PairName, Rotor, value);
					}
					XPathNavigator sibl=navi.SelectSingleNode(path);
					if (sibl == null) {
						if (string.IsNullOrEmpty(Rotor)) {
							navi.AppendChildElement("", PairName, "", value);
						}
						else {
							navi.AppendChildElement("", PairName, "", null);
							//新しくできたタグの子供たち
							navi.MoveToChild(PairName, "");
							do { } while(navi.MoveToNext());
							navi.AppendChildElement("", Rotor, "", value);
						}
					}
					else {
						// Reassigning navi changes only this local variable; moves made earlier
						// still affect the caller's navigator, so save resets to Root afterwards.
						navi = navi.SelectSingleNode(path);
					}
					HasNullArgument = false;

				}
				else {
					path = item;
					XPathNavigator pair = navi.SelectSingleNode(path);
					if (pair == null) {
						navi.AppendChildElement("", path, "", null);
						navi.MoveToChild(path, "");
						HasNullArgument = true;
					}
					else {
						navi = navi.SelectSingleNode(path);
					}
				}
			}
			//ぶら下がってるならまだ入力されてないんです
			if (HasNullArgument) {
				navi.SetValue(defvalue);
			}
			return true;
		}


		//キー検索して、該当する要素へ移動する
		//デフォルトをとりたい場合はboolキー
		static bool MoveToKey(XPathNavigator navi, string key,bool getdefault)
		{
			//存在判定機
			bool HasData = true;

			// Moves navi in place, so on success the caller sits on the found element. Name_3
			// advances to the third Name sibling unless getdefault is set; Name_Child=value scans
			// from the first Name for a sibling whose Child text equals value.
			string[] items = key.Split('/');
			foreach(string item in items)
			{
				string[] pair = item.Split('_');
				string name = pair[0];
				if (!navi.MoveToChild(name, ""))
				{
					HasData = false;
					break;
				}

                if (pair.Count() > 1)
                {
                    int pos;
                    if (int.TryParse(pair[1], out pos))
                    {
                        if (!getdefault)
                        {
                            for (int j = 1; j < pos; j++)
                            {
                                navi.MoveToNext(name, "");
                            }
                        }
                    }
                    else {
						HasData = false;
						String[] subpair = pair[1].Split('=');
						do{
                        	if (!string.IsNullOrEmpty(subpair[0])) {
                            	// continue in a do-while still runs the condition, so a sibling
                            	// without Child just advances to the next one.
                            	if (!navi.MoveToChild(subpair[0], "")) continue;
								try {
                            	if (navi.Value == subpair[1])
                            	{
                            	    HasData = true;
                            	    navi.MoveToParent();
                            	    break;
                            	}
								}
								catch(Exception e) { Console.Write(e.Message); } 
                            	navi.MoveToParent();
                        	}
                        	else if (navi.Value == subpair[1]) {
								HasData = true;
								break;
							}
						}while(navi.MoveToNext());
                    }
                }
            }

			return HasData;
		}

		#endregion


		/// <summary>
		/// Works on a copy: the file goes to a random .tmp in conf/backup, is read through a second
		/// instance and stamped with the project name and the current time, then saved.
		/// </summary>
		public bool backup(string projectName)
		{
			if (!(this as IMasterInfo).Exists)
			{
				return false;
			}
			if (File.Exists(MasterPath))
			{
				string tmppath = Path.GetRandomFileName();

				//ランダムファイル名で作成
				string programPath = Application.GetProgramDirectory();
				string confdir = Path.Combine(programPath, confPath, "backup");
				if (!Directory.Exists(confdir)) Directory.CreateDirectory(confdir);

				string tmpfile = Path.Combine(confdir, tmppath + ".tmp");
				File.Copy(MasterPath, tmpfile);

				string subpath = Path.Combine("backup", tmppath + ".tmp");

				IMasterInfo sub = new DefaultMasterInfo(subpath);

				if (sub.Exists)
				{
					Stream str = sub.OpenStream();
					XmlDocument xml = new XmlDocument();
					xml.Load(str);
					XPathNavigator navi = xml.CreateNavigator();
					navi.MoveToRoot();
					navi.MoveToChild("Root", "");
					navi.MoveToChild("MasterInfo", "");

					//バックアップ用設定
					SetValue(navi, "ProjectName", projectName);
					SetValue(navi, "BackupDate", DateTime.Now.ToString());

					// The read stream is closed before Save overwrites the same temp file.
					str.Close();
					xml.Save(tmpfile);

					// テンポラリファイルのハッシュ値をファイル名としてリネーム
					string hash = DeviceIO.FileHash(tmpfile);
					string backupfile = Path.Combine(programPath, confPath, "backup", hash + ".xml");
					File.Move(tmpfile, backupfile);

					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Overwrites conf/master.xml with the named backup; instances already built keep their
		/// cached values.
		/// </summary>
		public static bool restore(string backupName)
		{
			string programPath = Application.GetProgramDirectory();
			string path = Path.Combine(programPath, confPath, "backup", backupName);
			if (File.Exists(path))
			{
				string dest = Path.Combine(programPath, confPath, MasterFileName);
				File.Copy(path, dest, true);
				return true;
			}
			return false;
		}

		/// <summary>
		/// OpenStream returns null afterwards, but the cached metadata remains.
		/// </summary>
		bool IMasterInfo.Delete()
		{
			_exists = false;

			File.Delete(MasterPath);
			return true;
		}

		string IMasterInfo.UUID
		{
			get { return _uuid; }
		}

		bool IMasterInfo.Exists
		{
			get { return _exists; }
		}

		string IMasterInfo.SourceName
		{
			get { return MasterPath; }
		}
	}
}
