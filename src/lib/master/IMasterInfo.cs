/*
 * Declares the contract for master records and their manager. IMasterInfo exposes metadata,
 * deletion and a content stream, while IMasterManager holds the current master and a hash, plus
 * backup, restore and backup listing operations.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace jp.co.belnoria.ios.master
{
	public interface IMasterInfo
	{
		bool Exists{get;}
		string Name{get;}
		DateTime Modified{get;}
		string Owner{get;}
		DateTime Created{get;}
		string Author{get;}
		string UUID{get;}
		DateTime Backuped{get;}
		string ProjectName { get; }
		string SourceName { get; }

		bool Delete();
	    Stream OpenStream();
	}
	public interface IMasterManager
	{
		IMasterInfo Current{get;}
		string Hash{get;}
		bool Delete();
		bool DeleteBackup( string name );
		bool Backup( string dst );
		bool Restore( string src );
		IEnumerable<IMasterInfo> BackupList();
	}
}
