/*
 * Declares a string-keyed store of typed objects whose values can be read, created on demand, or
 * removed.
 */
using System;
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble
{
	[ComVisible(false)]
    public interface IPlayerSession
	{
		TObject GetOrCreate<TObject>(string key) where TObject : new();
		TObject GetOrCreate<TObject>(string key, Func<TObject> factory);
		bool Remove(string key);
		bool TryGet<TObject>(string key, out TObject res);
	}
}
