/*
 * Declares a device record and the manager over all records. IDeviceInfo exposes identity, match
 * state, hashes and apps; IDeviceManager updates, lists, deletes and saves records and runs a
 * checker over them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using jp.co.belnoria.impl.ios.app;
using jp.co.belnoria.ios.check;

namespace jp.co.belnoria.ios.device
{
	public interface IDeviceInfo
	{
		string UUID{get;}
		string Tag{get;}
		string Name{get;}
		DateTime Registered{get;}
		bool IsMatched{get;}
		bool IsChecked{get;}
		int UnMatchCount{get;}
		string Hash{get;}
		string MasterHash{get;}
		bool Supervised{get;}
		IEnumerable<IAppInfo> Apps{get;}

		Stream OpenStream();
		void CheckUnique();
		void Check();
		/// <summary>
		/// DefaultChecker reads IMEI, Tel and AppleID through Value and casts each to string.
		/// </summary>
		object Value( string name );
	}
	public interface IDeviceManager
	{
		DateTime LastUpdate{get;}
		DateTime LastCollation{get;}

		bool UpdateAll( bool force );
		bool Update( string UUID, bool force );
		bool Delete( string UUID, bool removeFile );
		bool DeleteAll( bool removeFile );
		IEnumerable<IDeviceInfo> List();
		IDeviceInfo Get( string uuid );
		int CountDevice();
		int CountUnmatchDevice();
		bool CheckHash();
		bool Save();
		void CheckAll( IChecker c );
		void Set( object o, bool? watchermode );
	}
}
