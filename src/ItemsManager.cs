using System.Collections;
using UnityEngine;
using Jayrock.Json.Conversion;

namespace MelbeTix {
	public class ItemsManager {

		/// <summary>
		/// Checks if the current users has purchased item with the specified id.
		/// </summary>
		/// <returns>
		/// The www object representing the request.
		/// </returns>
		/// <param name='itemId'>
		/// The id of the item.
		/// </param>
		public static WWW IsPurchased (int itemId)
		{
			// Requests are only sent by Send; the caller polls the returned WWW and passes the
			// wrapped response to IsPurchasedHandler.
			MuseRequest request = new MuseRequest ("inventory/isPurchased.do");
			
			request.AddField ("itemId", itemId);

			return request.Send ();
		}



		/// <summary>
		/// A handler method for processing a response of method <see cref="ItemsManager.IsPurchased(int)"/>
		/// </summary>
		/// <param name='response'>
		/// The response.
		/// </param>
		public static bool IsPurchasedHandler(MuseResponse response) {

			// A null response, a failed request and a real "not purchased" all come back as false,
			// so callers cannot tell them apart.
			return (response != null  && response.Success) ? response.GetResultAsBoolean() : false;
		}



		/// <summary>
		/// Gets the game items.
		/// </summary>
		/// <returns>
		/// The www object representing this request.
		/// </returns>
		public static WWW GetGameItems ()
		{
			MuseRequest request = new MuseRequest ("inventory/getGameItems.do");

			return request.Send ();

		}



		/// <summary>
		/// A handler method for processing a response of method <see cref="ItemsManager.GetGameItems()" />
		/// </summary>
		/// <returns>
		/// The list of <see cref="MuseItem" /> objects.
		/// </returns>
		/// <param name='response'>
		/// The response to the request.
		/// </param>
		public static ArrayList GetGameItemsHandler (MuseResponse response)
		{

			// Returns null on failure but an empty list when the call succeeds with no items, so
			// callers can tell the two apart.
			if (response != null  && response.Success) {

				ArrayList items = new ArrayList();

				Jayrock.Json.JsonArray array =response.getResultAsArray();
				
				MuseItem gameItem;
				
				
				// Every array element must be a JSON object; any other element type makes the
				// foreach cast throw.
				foreach (Jayrock.Json.JsonObject json in array) {

					// Each object is turned back into text and imported again as a MuseItem;
					// entries that import as null are dropped rather than failing the whole list.
					gameItem = JsonConvert.Import (typeof(MuseItem), json.ToString()) as MuseItem;

					if(gameItem != null)
						items.Add(gameItem);
				}
				
				return items;
				
			}
			
			
			return null;
		}
		



		/// <summary>
		/// Opens a page with purchasing action.
		/// </summary>
		public static void PurchaseFullVersion ()
		{

            // ExternalEval only reaches page script inside the web player, so on every other
            // platform this call does nothing.
            if (Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer)
            {
				Application.ExternalEval("purchaseFullVersion()");
			}
		}





		/// <summary>
		/// Opens a page with purchasing action for a specified item.
		/// </summary>
		/// <param name='itemId'>
		/// The id of the item to be purchased.
		/// </param>
		public static void PurchaseItem (int itemId)
		{
            if (Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer)
            {
				// The item id is pasted into the script text, so the page must define purchaseItem
				// taking one number, e.g. purchaseItem(42).
				Application.ExternalEval("purchaseItem("+ itemId +")");
			}
		}



	}
}
