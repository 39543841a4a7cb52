using System;
using System.Collections.Generic;
using System.Linq;
using braratro.Ralbelix.Client.Api.Cache.Models;
using Resto.Front.Api.UI;

namespace braratro.Ralbelix.Client.Api.Extension
{
	public static class ExViewManager
	{
		/// <summary>
		/// Shows the texts in a chooser and returns the chosen item; null when the list is empty or
		/// nothing is chosen.
		/// </summary>
		public static ModelRalbelixActions ExShowChooserPopup(this IViewManager viewManager, string title, List<Tuple<string, ModelRalbelixActions>> items)
		{
			if (items.Count == 0)
				return null;

			var index = viewManager.ShowChooserPopup(title, items.Select(i => i.Item1).ToArray());
			return index >= 0 && index < items.Count ? items[index].Item2 : null;
		}
	}
}
