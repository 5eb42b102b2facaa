/*
 * Declares the checker contract of Clear, Add devices, Check, then counts and per-device results,
 * and the manager that supplies the current checker and stores its state.
 */
using System;
using System.Collections.Generic;
using jp.co.belnoria.ios.device;

namespace jp.co.belnoria.ios.check
{
	public interface IChecker
	{
		int Count{get;}
		int CheckedCount{get;}
		int NGCount{get;}

		void Clear();
		void Add( IDeviceInfo device );
		void Check();
		Dictionary<string, object> Result( IDeviceInfo device );
	}
	public interface ICheckerManager
	{
		IChecker Current{get;}
		bool Exists{get;}
		bool IsEnabled{get;}
		DateTime Date{get;}

		void Enable();
		void Disable();
		void Load();
		void Save();
	}
}
