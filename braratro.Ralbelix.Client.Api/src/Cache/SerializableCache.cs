using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace braratro.Ralbelix.Client.Api.Cache
{
	/// <summary>
	/// Guid-keyed store kept in a JSON file, so its entries survive a restart of the front. Every
	/// change is written to the file at once; all members are safe to call from several threads.
	/// </summary>
	public class SerializableCache<T>
	{
		private readonly string _path;
		private readonly object _locker = new object();
		private readonly Dictionary<Guid, T> _items;

		public SerializableCache(string path)
		{
			_path = path;
			_items = File.Exists(path)
				? JsonConvert.DeserializeObject<Dictionary<Guid, T>>(File.ReadAllText(path)) ?? new Dictionary<Guid, T>()
				: new Dictionary<Guid, T>();
		}

		public bool TryGetById(Guid id, out T item)
		{
			lock (_locker)
				return _items.TryGetValue(id, out item);
		}

		public void AddOrUpdate(Guid id, T item)
		{
			lock (_locker)
			{
				_items[id] = item;
				Save();
			}
		}

		public void Delete(Guid id)
		{
			lock (_locker)
			{
				if (_items.Remove(id))
					Save();
			}
		}

		public void Clear()
		{
			lock (_locker)
			{
				_items.Clear();
				Save();
			}
		}

		/// <summary>
		/// A copy of the entries, to iterate while the cache itself is changed.
		/// </summary>
		public Dictionary<Guid, T> Clone()
		{
			lock (_locker)
				return JsonConvert.DeserializeObject<Dictionary<Guid, T>>(JsonConvert.SerializeObject(_items));
		}

		private void Save()
		{
			File.WriteAllText(_path, JsonConvert.SerializeObject(_items, Formatting.Indented));
		}
	}
}
