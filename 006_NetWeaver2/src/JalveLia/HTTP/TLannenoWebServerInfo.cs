/*
 * Talks to a web server by posting form fields and reading the reply. Callers set the server
 * address and add fields: permanent items go into every post and query string, while temporary
 * items apply only to the next post and are cleared when it begins. BuildUrl joins the address and
 * a command name, and BuildUrl2 adds the permanent items as a query string. DoPost sends all items
 * form-encoded with up to three tries and copies the reply into the caller's stream. It then
 * fetches the same URL with GET and returns false if that text contains ErrorPattern.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace JalveLia.HTTP
{
    public class TLannenoWebServerInfo
    {

        private readonly HttpClient fHttp;
        private readonly Dictionary<string, object> fPermItems;
        private readonly Dictionary<string, object> fTempFileItems;
        private readonly Dictionary<string, object> fTempItems;
        private string fServerPwd;
        private string fServerUID;
        private string fServerURL;

        public TLannenoWebServerInfo(HttpClient anHttp)
        {
            Debug = false;
            // DoPost returns false whenever the text fetched from the command URL contains this
            // marker.
            ErrorPattern = "ERROR";
            fHttp = anHttp;
            fPermItems = [];
            fTempItems = [];
            fTempFileItems = [];

        }

        public bool Debug { get; set; }
        public string ErrorPattern { get; set; }

        public string ServerPwd
        {
            set => fServerPwd = value;
        }

        public string ServerUID
        {
            set => fServerUID = value;
        }

        public string ServerURL
        {
            set => fServerURL = value;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each permanent name can be registered only
        /// once.
        /// </summary>
        public void AddPermPostItem(string key, string value)
        {
            fPermItems.Add(key, value);
        }

        public void AddPostFile(string key, string fn)
        {
            fTempFileItems.Add(key, fn);
        }

        public void AddPostItem(string key, string value)
        {
            fTempItems.Add(key, value);
        }

        public string BuildUrl(string fn)
        {
            var Result = fServerURL;
            var scheme = "http://";
            if (Result.Contains("//"))
            {
                scheme = Result.Substring(0, Result.IndexOf("//") + 2);
                Result = Result.Substring(Result.IndexOf("//") + 2);
            }
            if (!Result.EndsWith("/"))
                Result += "/";
            return scheme + Result + fn;
        }

        public string BuildUrl2(string fn)
        {
            var Result = BuildUrl(fn) + "?";
            var i = 0;
            foreach (var item in fPermItems)
            {
                var key = item.Key.Trim();
                // The "&" goes only between pairs, and keys are trimmed but nothing is
                // URL-encoded: items a=1 and b=2 give "...?a=1&b=2", and no items leave a trailing
                // "?".
                if (i > 0) Result += "&";
                Result += key + "=" + item.Value.ToString();
                i++;
            }

            return Result;
        }

        public async Task<bool> DoPost(string command, System.IO.Stream inStream)
        {
            var success = false;

            var data = new NameValueCollection();
            foreach (var item in fPermItems) data.Add(item.Key, item.Value.ToString());

            if (fTempItems.Count > 0)
            {
                foreach (var item in fTempItems) data.Add(item.Key, item.Value.ToString());
            }
            // Temporary items are cleared before sending, so they are gone even if every try
            // fails.
            fTempItems.Clear();
            fTempFileItems.Clear();

            var url = BuildUrl(command);
            var tries = 0;
            byte[] responseData = null;
            // Each exception is written to debug output before the next try. A non-success HTTP
            // status does not throw here, so it still counts as success.
            while (!success && (tries < 3))
            {
                try
                {
                    tries++;

                    // A key added as both a permanent and a temporary item holds two values and is
                    // sent as two pairs.
                    HttpContent content = new FormUrlEncodedContent(data.AllKeys.SelectMany(k => data.GetValues(k).Select(v => new KeyValuePair<string, string>(k, v))));
                    var dataReturned = fHttp.PostAsync(url, content).Result;
                    responseData = dataReturned.Content.ReadAsByteArrayAsync().Result;
                    success = true;

                }
                catch(Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                }
            }
            if(success)
            {
                // The reply is written at the stream's current position, and the position is then
                // reset to 0 so the caller reads from the start.
                inStream.Write(responseData, 0, responseData.Length);
                inStream.Position = 0;
            }

            var Result = success;
            var info = await fHttp.GetStringAsync(url);
            if (info.Contains(ErrorPattern))
                Result = false;
            return Result;
        }
    }


}
