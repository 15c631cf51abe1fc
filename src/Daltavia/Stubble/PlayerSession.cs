/*
 * Keeps session objects in one string-keyed dictionary. Both GetOrCreate overloads check TryGet
 * first, so a key that is missing or holds another type gets a new value.
 */
using System;
using System.Collections.Generic;

namespace Syvidor.Daltavia.Stubble
{
	internal class PlayerSession : IPlayerSession
    {
        private readonly Dictionary<string, object> _sessionDict = new Dictionary<string, object>();
		ILog Log { get { return DemoPlayer.Instance.Log; } }

		public TObject GetOrCreate<TObject>(string key, Func<TObject> factory)
		{
			TObject res;
			if (TryGet(key, out res)) return res;

			try
			{
				// If the factory throws, the error is logged and res keeps the default set by
				// TryGet, so default(TObject) is returned and nothing is stored.
				res = factory();
				// The indexer replaces any existing entry of a different type under this key.
				_sessionDict[key] = res;
			}
			catch (Exception ex)
			{
				Log.Error("Unable to create instance of type " + typeof(TObject).Name + ": " + ex.Message);
			}
			return res;
		}

		public TObject GetOrCreate<TObject>(string key) where TObject : new()
		{
			return GetOrCreate(key, () => new TObject());
		}

		public bool TryGet<TObject>(string key, out TObject res)
		{
			object sessionItem;
			if (_sessionDict.TryGetValue(key, out sessionItem) && (sessionItem is TObject))
			{
				res = (TObject) sessionItem;
				return true;
			}
			res = default(TObject);
			return false;
		}

		public bool Remove(string key)
		{
			return _sessionDict.Remove(key);
		}
	}
}
