/*
 * Sends HTTP requests through Unity's WWW class from static methods, running each one as a
 * coroutine on a single lazily created AskServer component. Outgoing data becomes a WWWForm:
 * dictionaries and data classes are added field by field, lists become numbered JSON fields, and
 * anything else is sent as text. The URL is resolved against BaseUrl, and a Basic Authorization
 * header is added when login is requested. Replies are trimmed and parsed with MiniJSON into a
 * dictionary or a list of dictionaries, and the typed entry points then fill new objects from
 * those tables with DataFiller or convert a single "data" value. BaseUrl and the login properties
 * are shared static state read when each request is built, so they must be set before the request
 * call.
 */
using System.Text;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Velverix.Utilities.MiniJSON;
using DataReflection;

namespace Velverix.Utilities
{
    public class AskServer : MonoBehaviour
    {
        /// <summary>
        /// Host component for every request coroutine. It is created on first use by Instance and
        /// is not kept across scene loads by anything in this class.
        /// </summary>
        private static AskServer s_instance = null;
        private static Type s_stringType = typeof(string);

        private static AskServer Instance
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed component as null. If the
                // GameObject has been destroyed, the next request creates a fresh one.
                if (s_instance == null)
                {
                    s_instance = new GameObject("AskServer").AddComponent<AskServer>();
                }
                return s_instance;
            }
        }

        /* PROPERTIES: */
        public static string BaseUrl { get; set; }
        /// <summary>
        /// Username and Password are read on every login request; when IsEncrypted is set they must
        /// hold values that Encryption.Decrypt accepts.
        /// </summary>
        public static string Username { get; set; }
        public static string Password { get; set; }
        public static bool IsEncrypted { get; set; }

        /// <summary>
        /// Resolves a relative path against BaseUrl. For example, BaseUrl "root" and target "items"
        /// give "root/items", while BaseUrl "root/" gives the same result without adding a second
        /// separator.
        /// </summary>
        private static string GetFullURL(string targetUrl)
        {
            // Any target starting with "http", which includes "https", is treated as absolute and
            // bypasses BaseUrl.
            if(targetUrl.IndexOf("http") == 0)
            {
                return targetUrl;
            }

            string fullUrl = BaseUrl;
            // A separator is added only when BaseUrl is non-empty and does not already end in '/'
            // or '\\'. With an empty BaseUrl the target is returned as it stands.
            if(fullUrl.Length > 0 && fullUrl[fullUrl.Length - 1] != '/' && fullUrl[fullUrl.Length - 1] != '\\')
            {
                fullUrl += '/';
            }
            fullUrl += targetUrl;

            return fullUrl;
        }

        /// <summary>
        /// Chooses among three WWW constructors. With no form and no login it makes a plain
        /// request. With a form but no login it posts the form. With login it posts the form data
        /// with an Authorization header added to the form's headers.
        /// </summary>
        private static WWW CreateWWWCall(string url, WWWForm form, bool includeLogin)
        {
            // A login request needs a form to carry the header, so one is created even when the
            // caller passed none.
            if(includeLogin && form == null)
            {
                form = new WWWForm();
            }

            WWW www = null;
            if(form != null)
            {
                // Every form-based request gets a random integer field "cache" between 0 and
                // 1,000,000,000. As a result, two otherwise identical posts carry different
                // bodies.
                form.AddField("cache", Mathf.FloorToInt(UnityEngine.Random.value * 1000000000));

                if(includeLogin)
                {
                    Dictionary<string, string> headers = form.headers;
                    // Builds an HTTP Basic credential: "user:password" as ASCII bytes,
                    // Base64-encoded. When IsEncrypted is set, both values are first run through
                    // Encryption.Decrypt.
                    headers["Authorization"] = "Basic " + Convert.ToBase64String(ASCIIEncoding.ASCII.GetBytes(
                                                          (IsEncrypted ? Encryption.Decrypt(Username) : Username)
                                                        + ":" +
                                                          (IsEncrypted ? Encryption.Decrypt(Password) : Password)));
                    www = new WWW(url, form.data, headers);
                }
                else
                {
                    www = new WWW(url, form);
                }
            }
            else
            {
                // Reached only when form is null and includeLogin is false. The request then
                // carries no body and no "cache" field.
                www = new WWW(url);
            }

            return www;
        }

        /// <summary>
        /// Returns true when WWW reported an error, and callers then stop their coroutine. Unlike
        /// the other error paths, there is no Debug.LogError fallback when onError is null, so the
        /// error is reported nowhere.
        /// </summary>
        private static bool CheckForErrors(WWW www, System.Action<string> onError)
        {
            if(!string.IsNullOrEmpty(www.error))
            {
                if(onError != null)
                {
                    onError("(Velverix) RequestJSON: Error response from: " + www.url + ", error: " + www.error);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts only a JSON object at the top level. An array, a scalar, or a null from a failed
        /// parse is reported as invalid JSON, together with the raw response text.
        /// </summary>
        private static void HandleJSONResponse(WWW www, object json, System.Action<Dictionary<string, object>> onResponse, System.Action<string> onError)
        {
            Dictionary<string, object> table;
            if((table = json as Dictionary<string, object>) != null)
            {
                if(onResponse != null)
                {
                    onResponse(table);
                }
                return;
            }
            else if(table == null)
            {
                string error = "(Velverix) RequestJSON: Invalid JSON from: " + www.url + ", error: " + www.text;
                if(onError != null)
                {
                    onError(error);
                }
                else
                {
                    Debug.LogError(error);
                }
                return;
            }

            return;
        }

        /// <summary>
        /// Builds a form from a single value. Dictionaries are checked first because a dictionary
        /// would also pass IsDataClass. Values are added with ToString, so nested objects are not
        /// serialized as JSON here.
        /// </summary>
        private static WWWForm CreateWWWForm<WriteData>(WriteData data, System.Action<string> onError)
        {
            WWWForm form = new WWWForm();

            if(IsDataDictionary<WriteData>(data))
            {
                Dictionary<string, object> table = data as Dictionary<string, object>;
                foreach(KeyValuePair<string, object> kvp in table)
                {
                    form.AddField(kvp.Key, kvp.Value.ToString());
                }

                return form;
            }
            else if(IsDataClass<WriteData>(data))
            {
                Dictionary<string, object> convertedData = null;
                try
                {
                    // A null form is returned when the conversion fails, rather than an empty one.
                    // Callers pass that null on to CreateWWWCall, which then treats the request as
                    // carrying no form.
                    if(!ExtractTable(data, out convertedData, onError))
                    {
                        // Failed to convert data, don't return empty form!
                        return null;
                    }
                    foreach(KeyValuePair<string, object> kvp in convertedData)
                    {
                        form.AddField(kvp.Key, kvp.Value.ToString());
                    }
                }
                catch(Exception e)
                {
                    // Any exception from the conversion or from a null value's ToString is
                    // rethrown as a plain Exception, with the original text included in its
                    // message.
                    throw new Exception("Failed to extract table! Error: " + e.ToString());
                }
                return form;
            }

            // This handles strings and value types, since IsDataClass excludes strings and structs
            // are not classes. For example, data = 5 produces a single field named "data" with the
            // value "5".
            form.AddField("data", data.ToString());
            return form;
        }

        /// <summary>
        /// Encodes a list as an "arrayCount" field plus one numbered field per element. For two
        /// dictionaries this gives arrayCount=2, json0 and json1, each holding JSON text. The
        /// element kind is decided from the first element only.
        /// </summary>
        private static WWWForm CreateWWWForm<WriteData>(List<WriteData> dataList, System.Action<string> onError)
        {
            WWWForm form = new WWWForm();
            form.AddField("arrayCount", dataList.Count);

            // An empty list still yields a form containing only arrayCount=0.
            if(dataList.Count == 0)
            {
                return form;
            }

            if(IsDataDictionary<WriteData>(dataList[0]))
            {
                for(int i=0; i<dataList.Count; ++i)
                {
                    form.AddField("json" + i, Json.Serialize(dataList[i]));
                }
                return form;
            }
            else if(IsDataClass<WriteData>(dataList[0]))
            {
                // Each data class element goes through ExtractTable and then Json.Serialize. One
                // failed element discards the whole form.
                Dictionary<string, object> convertedData = null;
                for(int i = 0; i < dataList.Count; ++i)
                {
                    if(!ExtractTable(dataList[i], out convertedData, onError))
                    {
                        // Failed to convert data, don't return empty form!
                        return null;
                    }
                    form.AddField("json" + i, Json.Serialize(convertedData));
                }
                return form;
            }

            // Scalars and strings are sent as data0, data1, and so on, using ToString rather than
            // JSON.
            for(int i=0; i< dataList.Count; ++i)
            {
                form.AddField("data" + i, dataList[i].ToString());
            }
            
            return form;
        }

        /// <summary>
        /// True for any reference type other than string. Structs and primitives return false and
        /// take the plain ToString path.
        /// </summary>
        private static bool IsDataClass<WriteData>(WriteData data)
        {
            Type type = data.GetType();
            return type.IsClass && !type.IsPrimitive && !type.Equals(s_stringType);
        }

        /// <summary>
        /// Matches a closed generic Dictionary of any key and value types, by comparing its generic
        /// type definition.
        /// </summary>
        private static bool IsDataDictionary<WriteData>(WriteData data)
        {
            Type dataType = data.GetType();
            return dataType.IsGenericType && dataType.GetGenericTypeDefinition() == typeof(Dictionary<,>);
        }

        /// <summary>
        /// Wraps DataFiller.ToDictionary. On failure it reports the type name through onError, or
        /// logs it, and returns false so form building can abort.
        /// </summary>
        private static bool ExtractTable<T>(T data, out Dictionary<string, object> table, Action<string> onError)
        {
            table = new Dictionary<string, object>();
            if(!DataFiller.ToDictionary(data, out table))
            {
                string error = "(Velverix) Failed to convert data of type: " + typeof(T) + " to table!";
                if(onError != null)
                {
                    onError(error);
                }
                else
                {
                    Debug.LogError(error);
                }

                return false;
            }
            return true;
        }

        /* PUBLIC METHODS: */
        public static void Request(string targetUrl, WWWForm form, bool includeLogin, Action<Dictionary<string, object>> onResponse, Action<string> onError = null)
        {
            // Both Request overloads only start a coroutine and return at once. The reply arrives
            // later through the callbacks on Unity's main loop.
            Instance.StartCoroutine(RequestJSONRoutine(targetUrl, form, includeLogin, onResponse, onError));
        }

        public static void Request(string targetUrl, WWWForm form, bool includeLogin, Action<List<Dictionary<string, object>>> onResponse, Action<string> onError = null)
        {
            Instance.StartCoroutine(RequestJSONRoutine(targetUrl, form, includeLogin, onResponse, onError));
        }

        public static void RequestImage<ReadData>(string targetUrl, ReadData data, bool includeLogin, Texture2D targetTexture, Action<Texture2D> onResponse, Action<string> onError = null)
        {
            // The form is built immediately from data, before the coroutine starts.
            Instance.StartCoroutine(RequestImageRoutine(targetUrl, CreateWWWForm(data, onError), includeLogin, targetTexture, onResponse, onError));
        }

        public static void RequestImage(string targetUrl, WWWForm form, bool includeLogin, Texture2D targetTexture, Action<Texture2D> onResponse, Action<string> onError = null)
        {
            Instance.StartCoroutine(RequestImageRoutine(targetUrl, form, includeLogin, targetTexture, onResponse, onError));
        }

        /* COROUTINES: */
        private static IEnumerator RequestJSONRoutine(string targetUrl, WWWForm form, bool includeLogin, Action<Dictionary<string, object>> onResponse, Action<string> onError)
        {
            // The coroutine waits for the WWW download to finish before reading error or text.
            WWW www = CreateWWWCall(GetFullURL(targetUrl), form, includeLogin);
            yield return www;

            if(CheckForErrors(www, onError))yield break;

            string response = www.text.Trim();
            // Sometimes we can have an empty response!
            if(response.Length > 0)
            {
                HandleJSONResponse(www, Json.Deserialize(response), onResponse, onError);
            }
            else
            {
                // An empty or whitespace-only reply is passed on as a null table rather than
                // treated as an error.
                onResponse(null);
            }
        }

        /// <summary>
        /// List variant. It accepts a JSON array whose first element is an object, or an empty
        /// array. Other shapes are routed through HandleJSONResponse so that the correct error is
        /// produced.
        /// </summary>
        private static IEnumerator RequestJSONRoutine(string targetUrl, WWWForm form, bool includeLogin, Action<List<Dictionary<string, object>>> onResponse, Action<string> onError)
        {
            WWW www = CreateWWWCall(GetFullURL(targetUrl), form, includeLogin);
            yield return www;

            if(CheckForErrors(www, onError)) yield break;

            string response = www.text.Trim();
            if(response.Length == 0)
            {
                onResponse(null);
                yield break;
            }

            // A null result here means the text could not be parsed, or parsed to a JSON null.
            object json = Json.Deserialize(response);
            if(json == null)
            {
                string error = "(Velverix) Failed to deserialize: " + www.text;
                if(onError != null)
                {
                    onError(error);
                }
                else
                {
                    Debug.LogError(error);
                }
                yield break;
            }

            IList list = json as IList;
            Dictionary<string, object> dictionaryEntry = (list != null && list.Count > 0 ? list[0] as Dictionary<string, object> : null);
            // Only the first element decides whether the reply is treated as a list of objects.
            // For example, [{"a":1}, 5, {"b":2}] yields two dictionaries and logs an error for
            // index 1.
            if(list != null && (list.Count == 0 || dictionaryEntry != null))
            {
                List<Dictionary<string, object>> resultList = new List<Dictionary<string, object>>();

                if(list.Count > 0)
                {
                    resultList.Add(dictionaryEntry);
                    for(int i = 1; i < list.Count; ++i)
                    {
                        dictionaryEntry = list[i] as Dictionary<string, object>;
                        if(dictionaryEntry != null)
                        {
                            resultList.Add(dictionaryEntry);
                        }
                        else
                        {
                            Debug.LogError("(Velverix) Failed to convert list entry to Dictionary data! Index: " + i);
                        }
                    }
                }

                if(onResponse != null)
                {
                    onResponse(resultList);
                }
                yield break;
            }
            else
            {
                // Reached for a top-level object, or for an array whose first element is not an
                // object. A top-level object triggers the "got Table" misuse error, and anything
                // else is reported as invalid JSON.
                HandleJSONResponse(www, Json.Deserialize(www.text),
                    delegate(Dictionary<string, object> table)
                    {
                        string error = "(Velverix) RequestJSON got Table result from Array request. Use RequestJSON(Dictionary<string, object>) or change web response.";
                        if(onError != null)
                        {
                            onError(error);
                        }
                        else
                        {
                            Debug.LogError(error);
                        }
                    }
                    ,
                    onError);
            }
        }

        private static IEnumerator RequestImageRoutine(string targetUrl, WWWForm form, bool includeLogin, Texture2D targetTexture, Action<Texture2D> onResponse, Action<string> onError = null)
        {
            WWW www = CreateWWWCall(GetFullURL(targetUrl), form, includeLogin);
            yield return www;

            if(CheckForErrors(www, onError))yield break;

            Texture2D texture = www.texture;
            if(texture == null)
            {
                string error = "(Velverix) RequestImage passed base error check, but still no texture.";
                if(onError != null)
                {
                    onError(error);
                }
                else
                {
                    Debug.LogError(error);
                }
                yield break;
            }

            if(targetTexture != null)
            {
                www.LoadImageIntoTexture(targetTexture);
                // The temporary texture is destroyed here because the callback receives
                // targetTexture instead, so nothing else would ever reference it.
                Destroy(texture);
            }

            if(onResponse != null)
            {
                onResponse(targetTexture != null ? targetTexture : texture);
            }
        }

        /*TYPED REQUESTS*/
        public static void RequestSingle<WriteData>(string targetUrl, WWWForm form, bool includeLogin, Action<WriteData> onResponse, Action<string> onError = null)
        {
            Request(targetUrl,
                form,
                includeLogin,
                delegate(Dictionary<string, object> table)
                {
                    string error = string.Empty;
                    // Expects a reply shaped like {"data": value}. An empty reply, which arrives
                    // as a null table, fails here too.
                    if(table == null || !table.ContainsKey("data"))
                    {
                        error = "(Velverix) RequestSingle<T> failed, dictionary doesn't contain data entry!";
                    }
                    else
                    {
                        try
                        {
                            // Convert.ChangeType converts between IConvertible types, for example
                            // turning a parsed JSON number into an int. Because onResponse runs
                            // inside this try, an exception thrown by the callback itself is also
                            // reported as a cast failure.
                            WriteData data = (WriteData)Convert.ChangeType(table["data"], typeof(WriteData));
                            onResponse(data);
                        }
                        catch(Exception e)
                        {
                            error = "(Velverix) RequestSingle<T> failed, could not cast data! Details: " + e.ToString();
                        }
                    }

                    if(error.Length > 0)
                    {
                        if(onError != null)
                        {
                            onError(error);
                        }
                        else
                        {
                            Debug.LogError(error);
                        }
                    }
                },
                onError);
        }

        /// <summary>
        /// Sends no form, or only a login form, and fills one new WriteData from the object reply.
        /// </summary>
        public static void RequestFilledObject<WriteData>(string targetUrl, bool includeLogin, Action<WriteData> onResponse, Action<string> onError = null) where WriteData : new()
        {
            Request<WriteData>(targetUrl, null, includeLogin, onResponse, onError);
        }

        /// <summary>
        /// Sends data using the single-value form rules and fills one WriteData from the reply.
        /// </summary>
        public static void RequestFilledObject<ReadData, WriteData>(string targetUrl, ReadData data, bool includeLogin, Action<WriteData> onResponse, Action<string> onError = null) where WriteData : new()
        {
            Request<WriteData>(targetUrl, CreateWWWForm(data, onError), includeLogin, onResponse, onError);
        }

        /// <summary>
        /// Sends the list of WriteData using the numbered-field encoding and fills one ReadData
        /// from the reply.
        /// </summary>
        public static void RequestFilledObject<ReadData, WriteData>(string targetUrl, List<WriteData> data, bool includeLogin, Action<ReadData> onResponse, Action<string> onError = null) where ReadData : new()
        {
            Request<ReadData>(targetUrl, CreateWWWForm(data, onError), includeLogin, onResponse, onError);
        }

        /// <summary>
        /// Sends one value and fills a list of WriteData from an array reply.
        /// </summary>
        public static void RequestFilledObjects<ReadData, WriteData>(string targetUrl, ReadData data, bool includeLogin, Action<List<WriteData>> onResponse, Action<string> onError = null) where WriteData : new()
        {
            Request<WriteData>(targetUrl, CreateWWWForm(data, onError), includeLogin, onResponse, onError);
        }

        public static void RequestFilledObjects<WriteData>(string targetUrl, bool includeLogin, Action<List<WriteData>> onResponse, Action<string> onError = null) where WriteData : new()
        {
            Request<WriteData>(targetUrl, null, includeLogin, onResponse, onError);
        }

        /// <summary>
        /// Sends a list using the numbered-field encoding and fills a list of WriteData from an
        /// array reply.
        /// </summary>
        public static void RequestFilledObjects<ReadData, WriteData>(string targetUrl, List<ReadData> data, bool includeLogin, Action<List<WriteData>> onResponse, Action<string> onError = null) where WriteData : new()
        {
            Request<WriteData>(targetUrl, CreateWWWForm(data, onError), includeLogin, onResponse, onError);
        }

        /*JSON REQUESTS*/
        public static void RequestJSON<ReadData>(string targetUrl, ReadData data, bool includeLogin, Action<Dictionary<string, object>> onResponse, Action<string> onError = null)
        {
            // The JSON overloads return the raw parsed tables without filling objects. The
            // RequestJSONList overloads expect an array reply.
            Request(targetUrl, CreateWWWForm(data, onError), includeLogin, onResponse, onError);
        }

        public static void RequestJSON<ReadData>(string targetUrl, List<ReadData> dataList, bool includeLogin, Action<Dictionary<string, object>> onResponse, Action<string> onError = null)
        {
            Request(targetUrl, CreateWWWForm(dataList, onError), includeLogin, onResponse, onError);
        }

        public static void RequestJSONList(string targetUrl, bool includeLogin, Action<List<Dictionary<string, object>>> onResponse, Action<string> onError = null)
        {
            Request(targetUrl, null, includeLogin, onResponse, onError);
        }

        public static void RequestJSONList<ReadData>(string targetUrl, ReadData data, bool includeLogin, Action<List<Dictionary<string, object>>> onResponse, Action<string> onError = null)
        {
            Request(targetUrl, CreateWWWForm(data, onError), includeLogin, onResponse, onError);
        }

        public static void RequestJSONList<ReadData>(string targetUrl, List<ReadData> dataList, bool includeLogin, Action<List<Dictionary<string, object>>> onResponse, Action<string> onError = null)
        {
            Request(targetUrl, CreateWWWForm(dataList, onError), includeLogin, onResponse, onError);
        }

        /* PRIVATE METHODS: */
        private static void Request<WriteData>(string targetUrl, WWWForm form, bool includeLogin, Action<WriteData> onResponse, Action<string> onError = null) where WriteData : new()
        {
            // Turns a parsed table into a new WriteData via DataFiller.Fill.
            Request(targetUrl,
                form,
                includeLogin,
                delegate(Dictionary<string, object> table)
                {
                    // An empty reply gives default(WriteData), which is null for class types,
                    // instead of an empty object.
                    if(table == null)
                    {
                        onResponse(default(WriteData));
                    }
                    else
                    {
                        WriteData result = new WriteData();
                        if(DataFiller.Fill(result, table))
                        {
                            onResponse(result);
                        }
                        else
                        {
                            string error = "(Velverix) Request<T>(Object) failed to fill object of type: " + result.GetType().ToString();
                            if(onError != null)
                            {
                                onError(error);
                            }
                            else
                            {
                                Debug.LogError(error);
                            }
                        }
                    }
                },
                onError);
        }

        private static void Request<WriteData>(string targetUrl, WWWForm form, bool includeLogin, Action<List<WriteData>> onResponse, Action<string> onError = null) where WriteData : new()
        {
            // Fills one new WriteData per array entry. An empty reply arrives as a null list.
            Request(targetUrl,
                form,
                includeLogin,
                delegate(List<Dictionary<string, object>> arrayData)
                {
                    if(arrayData == null)
                    {
                        onResponse(null);
                    }
                    else
                    {
                        List<WriteData> resultList = new List<WriteData>();
                        for(int i = 0; i < arrayData.Count; ++i)
                        {
                            WriteData result = new WriteData();
                            if(DataFiller.Fill(result, arrayData[i]))
                            {
                                resultList.Add(result);
                            }
                            else
                            {
                                string error = "(Velverix) Request<T>(List) failed to fill object of type: " + result.GetType().ToString();
                                if(onError != null)
                                {
                                    onError(error);
                                }
                                else
                                {
                                    Debug.LogError(error);
                                }
                                // The first entry that fails to fill aborts everything, and
                                // onResponse is not called with a partial list.
                                return;
                            }
                        }

                        onResponse(resultList);
                    }
                },
                onError);
        }
    }
}
