/*
 * Uploads the front-office menu to the delivery service on a repeating timer. PutMenu runs from
 * the timer or is called directly; it converts the menu, posts all categories in one request, then
 * posts items in batches of RalbelixPlugin.CountLoadProducts with a two-second pause after each
 * batch. Both uploads send JSON over HttpWebRequest to the configured host and log the reply.
 * Errors are logged and not rethrown, so a failed category upload does not stop the item upload.
 */
using braratro.Ralbelix.Client.Api.Timers.DTOs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Editors.Stubs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Net.Http;
using System.Collections.Concurrent;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.UI;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using Resto.Front.Api.Data.Orders;

namespace braratro.Ralbelix.Client.Api.Timers
{
    //Service for sending menu to Ralbelix
    public class RalbelixMenuService
    {
        static readonly object _locker = new object();
        static RalbelixMenuService _instance { get; set; }
        /// <summary>
        /// Creates one shared instance lazily; the lock makes the check and the construction one
        /// step, so concurrent first callers get the same object and the log line is written once.
        /// </summary>
        public static RalbelixMenuService GetInstance()
        {
            lock (_locker)
            {
                if (_instance == null)
                {
                    _instance = new RalbelixMenuService();
                    PluginContext.Log.Info("RalbelixMenuService instance constructed!");
                }
                return _instance;
            }
        }

        /// <summary>
        /// Kept in a static so the timer stays referenced; an unreferenced System.Threading.Timer
        /// can be collected and stop firing.
        /// </summary>
        static Timer _timer { get; set; }

        public static void InitTimer()
        {
            // A due time of zero runs the first upload at once on a pool thread, then every
            // MenuUpdateMinute minutes; the timer does not wait for a run to finish, so a slow run
            // can overlap the next one.
            _timer = new Timer(PutMenu, null, TimeSpan.FromMinutes(0), TimeSpan.FromMinutes(Properties.Settings.Default.MenuUpdateMinute));
        }

        #region Menu

        private static void PutMenu(object state)
        {
            // Only acts as a gate: if no active product has a type ordered before Weighed, nothing
            // is sent. ConvertMenu takes no input and builds the menu itself.
            var products = PluginContext.Operations.GetActiveProducts().Where(product => product.IsActive && product.Type < ProductType.Weighed).ToList();
            if (products.Count == 0) return;

            var converter = new RalbelixMenuConverter();

            var ralbelixMenu = converter.ConvertMenu();
            PluginContext.Log.Info($"Count Categories: {ralbelixMenu.Categories.Count }");
            PluginContext.Log.Info($"Count Items: {ralbelixMenu.Items.Count}");
            PluginContext.Log.Info("PutMenu");

            //Upload Categories
            PutCategories(ralbelixMenu.Categories);

            //Upload Products
            int count = 0;
            // Each pass records the remaining count, then sends either one batch of
            // CountLoadProducts items or the whole remainder. Example with 250 items and a batch
            // size of 100: the passes see 250, 150 and 50 items and send 100, 100 and 50; the loop
            // ends after the pass that saw 50, because 50 is not above 100.
            do
            {
                count = ralbelixMenu.Items.Count;
                if (count > 0 && ralbelixMenu.Items.Count > 0)
                {
                    if (ralbelixMenu.Items.Count > RalbelixPlugin.CountLoadProducts)
                    {
                        PutItems(ralbelixMenu.Items.GetRange(0, RalbelixPlugin.CountLoadProducts));
                        // Removing the batch just sent makes the next pass start at the first
                        // unsent item.
                        ralbelixMenu.Items.RemoveRange(0, RalbelixPlugin.CountLoadProducts);
                    }
                    else if (ralbelixMenu.Items.Count <= RalbelixPlugin.CountLoadProducts)
                    {
                        PutItems(ralbelixMenu.Items);
                        ralbelixMenu.Items.Clear();
                    }
                    PluginContext.Log.Info($"Count of RalbelixProducts not shipped: {ralbelixMenu.Items.Count}");
                    // The pause follows every batch, the last one included.
                    Thread.Sleep(2000);
                }
            } while(count > RalbelixPlugin.CountLoadProducts);

        }

        public static void PutMenu()
        {
            PutMenu(null);
        }

        /*
         * Send categories to Ralbelix
         * Method POST
         */
        public static void PutCategories(List<RalbelixMenuCategoryModel> categories)
        {
            try
            {
                // Any failure from here on, including an error status that GetResponse raises as a
                // WebException, goes to the catch and is only logged.
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(Properties.Settings.Default.RalbelixHost + "/rest/delivery/saveCategories?_apikey=" + Properties.Settings.Default.ApiKey);
                // The logged URL leaves out the query string that holds the API key.
                PluginContext.Log.Info("PutCategories url " + Properties.Settings.Default.RalbelixHost + "/rest/delivery/saveCategories");
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json; charset=utf-8";

                var serializedCategories = JsonConvert.SerializeObject(categories);
                // FullLogging decides whether the whole payload or only the count is logged.
                PluginContext.Log.Info("Request ::: " + (Properties.Settings.Default.FullLogging
                    ? serializedCategories
                    : $"Сategories count is {categories.Count}"));

                Byte[] byteArray = Encoding.UTF8.GetBytes(serializedCategories);
                using (Stream st = httpWebRequest.GetRequestStream())
                {
                    st.Write(byteArray, 0, byteArray.Length);
                }
                //Return the response
                using var response = httpWebRequest.GetResponse();
                string result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                PluginContext.Log.Info("Response PutCategories ::: " + result);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Got error in PutCategories.\n{e}");
            }
        }

        /*
         * Send items to Ralbelix
         * Method POST
         */
        public static void PutItems(List<RalbelixMenuItemModel> items)
        {
            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(Properties.Settings.Default.RalbelixHost + "/rest/delivery/saveProducts?_apikey=" + Properties.Settings.Default.ApiKey);
                PluginContext.Log.Info("PutItems url " + Properties.Settings.Default.RalbelixHost + "/rest/delivery/saveProducts");
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json; charset=utf-8";
                // Serialized before PrintItemsWithoutImages clears the image bytes, so the request
                // body still carries the images.
                var serializedItems = JsonConvert.SerializeObject(items);
                PrintItemsWithoutImages(items);
                Byte[] byteArray = Encoding.UTF8.GetBytes(serializedItems);
                using (Stream st = httpWebRequest.GetRequestStream())
                {
                    st.Write(byteArray, 0, byteArray.Length);
                }
                //Return the response
                using var response = httpWebRequest.GetResponse();
                string result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                PluginContext.Log.Info("PutItems reponse: " + result);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Got error in PutItems.\n{e}");
            }
        }

        private static void PrintItemsWithoutImages(List<RalbelixMenuItemModel> items)
        {
            if (!Properties.Settings.Default.FullLogging)
            {
                PluginContext.Log.Info($"Request ::: Items count is {items.Count}");
                return;
            }

            var itemsWithoutImages = new List<RalbelixMenuItemModel>();
            foreach (var item in items)
            {
                // The image is cleared on the caller's item itself, not on a copy.
                item.Base64images = null;
                itemsWithoutImages.Add(item);
            }

            var itemsWithoutImagesJson = JsonConvert.SerializeObject(itemsWithoutImages);
            PluginContext.Log.Info($"Request ::: {itemsWithoutImagesJson}");
        }

        #endregion
    }
}
