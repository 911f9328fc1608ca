/*
 * Wraps the HTTP API of a CouchDB server with static methods that create, read, update and delete
 * job documents, attach PNG images, query design views, manage databases and read or write command
 * documents. Each method builds its URL from DBAddress (server or client host and port from
 * ConfigFile) plus a database name chosen from enumTypeDB. It then sends one HttpWebRequest or
 * WebClient call with Basic authentication. Most methods hold the shared oLockDB lock, so requests
 * from different threads run one after another, and failures are logged and turned into an empty
 * string, null, false or a negative code instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Data;
using Newtonsoft.Json;

using System.Web;
using SelvaTro.Classes;
using ImageMagick;
using System.Dynamic;

namespace SelvaTro.DataBase
{
    /// <summary>
    /// Holds no instance state: every member is static, so the lock, the timeout and the database
    /// names are shared by all callers in the process.
    /// </summary>
    class CouchDB
    {
        #region enums

        #region enum Type Connection

        /// <summary>
        /// Chooses which host DBAddress builds URLs for: Server uses the configured server address
        /// and port, Client uses the local client address and port.
        /// </summary>
        public enum enumTypeConnection
        {
            Server,
            Client
        }

        #endregion

        #region enum Type DB

        /// <summary>
        /// Chooses the target database, though each method maps the values on its own. Most send
        /// finalJob to inkzone-prepress and final2Job or final2Sheet to inkzone-prepress-2.
        /// commands goes to inkzone-commands only in Get_Couch_content and
        /// Get_Couch_AllSheetDocuments, and any value a method does not map falls back to the
        /// sliced-jobs database.
        /// </summary>
        public enum enumTypeDB
        {
            SlicedJobs,
            finalJob,
            commands,
            final2Job,
            final2Sheet,
        }

        #endregion

        #endregion

        /// <summary>
        /// Serialises every locked request across threads. A C# lock is re-entrant for the thread
        /// that holds it, which is why methods such as CheckInsert_Design and DeleteJob can call
        /// Get_Couch_rev while they already hold the lock.
        /// </summary>
        static object oLockDB = new object();
        /// <summary>
        /// Timeout in milliseconds, set only on the HttpWebRequest calls. The WebClient calls
        /// (UPDATE_Couch, Update_Couch, PNG_Couch, Get_Couch_Zip) keep WebClient's own default
        /// timeout.
        /// </summary>
        static private int requestTimeout = 15000;

        #region Databases Names

        /// <summary>
        /// Database names used in URLs; only the sliced-jobs name is public, the others are read by
        /// the mapping code inside this class.
        /// </summary>
        public const string SlicedJobsName = "inkzone_sliced_jobs";
        const string FinalJobsName = "inkzone-prepress";
        const string Final2JobsName = "inkzone-prepress-2";
        const string CommandsName = "inkzone-commands";

        #endregion

        #region Database address (private)

        static string DBAddress(enumTypeConnection _conn)
        {
            if (_conn == CouchDB.enumTypeConnection.Server)
            {
                return string.Format("http://{0}:{1}",
                ConfigFile.ServerIPAddress,
                ConfigFile.ServerPort);
            }
            else
            {
                return string.Format("http://{0}:{1}",
                ConfigFile.ClientIPAddress_Local,
                ConfigFile.ClientPort);
            }
        }

        #endregion

        #region CheckInsert Design

        /// <summary>
        /// check if design exists, if not , insert it
        /// </summary>
        public static void CheckInsert_Design()
        {
            // Design document "_design/config" for the sliced-jobs database with five map views:
            // Schemes and SchemeByID read the document with id "schemes", ConfigBase emits
            // last_index and active_logs from the "configs" document, Jobs emits per-job summaries
            // keyed by ClientIP for documents that have a JobName, and Logs emits documents whose
            // id starts with "Log_".
            string _jsonDesign = "{\"_id\": \"_design/config\",\"views\": {\"Schemes\": {\"map\": \"function (doc)\\n{\\n\\tif (doc._id === 'schemes')\\n\\t{\\n\\t\\tif(doc.schemes.length >0){for(var indx in doc.schemes)emit(doc.schemes[indx].id, doc.schemes[indx].name_format);}}}\"},\"ConfigBase\": {\"map\": \"function (doc)\\n{\\n  if (doc._id === 'configs')\\n  {\\n    var objReturned = {};\\n    objReturned.last_index = doc.last_index;\\n    objReturned.active_logs = doc.active_logs;\\n    emit(\\\"return\\\", objReturned);\\n  }\\n}\"},\"SchemeByID\": {\"map\": \"function (doc)\\n{\\n  if (doc._id === 'schemes')\\n  {\\n      doc.schemes.forEach(\\n        function(item)\\n        {\\n        \\temit(item.id, item);\\n      \\t});\\n  }\\n}\"},\"Jobs\": {\"map\": \"function (doc)\\n{\\n  if (doc.JobName!=null)\\n  {\\n    emit(doc.ClientIP, {TypeDoc:doc.TypeDoc, JobName:doc.JobName, JobID:doc._id, SheetNumber:doc.SheetNumber, Side:doc.Side, LogID:doc.LogID });\\n  }\\n}\"},\"Logs\": {\"map\": \"function (doc) {\\n\\tvar idArray = doc._id.split('_');\\n\\tif (idArray[0]==='Log') {\\n\\t\\temit(doc._id, doc);\\n\\t}\\n}\"}}}";

            // Get_Couch_rev below takes the same lock again on this thread; that works because
            // Monitor locks are re-entrant.
            lock (oLockDB)
            {
                try
                {
                    // Get_Couch_rev returns an empty string both when the design document is
                    // missing and when the lookup fails, so either case leads to a PUT attempt. If
                    // the document already exists, the design is left unchanged even if this JSON
                    // differs from it.
                    if (CouchDB.Get_Couch_rev(enumTypeConnection.Client, enumTypeDB.SlicedJobs, "_design/config").Count() <= 0)
                    {
                        HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}/{2}", DBAddress(enumTypeConnection.Client), SlicedJobsName, "_design/config"));
                        webRequest.Timeout = requestTimeout;
                        webRequest.Method = "PUT";
                        webRequest.ContentType = "application/json";
                        webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:28.0) Gecko/20100101 Firefox/28.0";

                        //authentication
                        string _user = @"USERNAME:PASSWORD";
                        // Basic authentication is the Base64 of "user:password" in UTF-8, prefixed
                        // with "Basic ". The same block is repeated in every HttpWebRequest
                        // method.
                        _user = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_user));
                        _user = "Basic " + _user;
                        webRequest.Headers.Add("AUTHORIZATION", _user);

                        //validate json
                        JsonConvert.DeserializeObject(_jsonDesign);

                        //serialize object in json format
                        Byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(_jsonDesign);
                        // ContentLength has to be set before GetRequestStream is called, because
                        // HttpWebRequest sends the headers when the request stream is opened.
                        webRequest.ContentLength = byteArray.Length;
                        using (Stream postStream = webRequest.GetRequestStream())
                        {
                            postStream.Write(byteArray, 0, byteArray.Length);
                        }

                        // GetResponse throws a WebException for any non-success HTTP status (404,
                        // 409 conflict, 401 and so on). Those failures go to the catch block, so
                        // the "error" test below only ever sees bodies of successful responses.
                        string result = new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream()).ReadToEnd();
                        // IndexOf returns -1 when the text is absent and 0 when it starts the
                        // body, so only a match after the first character is logged.
                        if (result.IndexOf("error") > 0)
                        {
                            LogFiles.SaveLogFile("postdesgDB " + result, LogLevel.ERROR);
                        }
                    }
                }
                catch (Exception _ex)
                {
                    // Every failure (connection, timeout, HTTP status or JSON validation) is only
                    // logged; callers get no signal back from this void method.
                    LogFiles.SaveLogFile(_ex.ToString(), LogLevel.ERROR);
                }
            }
        }

        #endregion

        #region Set Rev Limit Couch

        /// <summary>
        /// set limit of revisions in db
        /// </summary>
        public static string SET_RevLimit_Couch(int _limit)
        {
            // Returns the marker text "rev" when the response contains "rev" after its first
            // character, and otherwise an empty string; it never returns a revision id.
            string _rev = string.Empty;
            lock (oLockDB)
            {
                try
                {
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}/_revs_limit", DBAddress(enumTypeConnection.Client), SlicedJobsName));
                    webRequest.Timeout = requestTimeout;
                    webRequest.Method = "PUT";
                    webRequest.ContentType = "application/json";
                    webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:28.0) Gecko/20100101 Firefox/28.0";
                    //authentication
                    string _user = @"USERNAME:PASSWORD";
                    _user = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_user));
                    _user = "Basic " + _user;
                    webRequest.Headers.Add("AUTHORIZATION", _user);

                  
                    // The _revs_limit endpoint takes a bare JSON number as its body, so for
                    // example a limit of 5 is sent as the two-byte-free text "5" with no braces or
                    // quotes.
                    string _json = _limit.ToString();
                  
                    //serialize object in json format
                    Byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(_json);
                    webRequest.ContentLength = byteArray.Length;
                    using (Stream postStream = webRequest.GetRequestStream())
                    {
                        postStream.Write(byteArray, 0, byteArray.Length);
                    }
                    string result = new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream()).ReadToEnd();
                    if (result.IndexOf("error") > 0)
                    {
                        LogFiles.SaveLogFile("postlimDB " + result, LogLevel.ERROR);
                    }
                    // Same result rule as the other write methods: "rev" found after position 0
                    // gives the marker "rev", otherwise the result stays empty.
                    int pStart = result.IndexOf("rev");
                    if (pStart > 0)
                    {
                        _rev = "rev";
                    }
                }
                catch (Exception _ex)
                {
                    LogFiles.SaveLogFile(_ex.ToString(), LogLevel.ERROR);
                    _rev = string.Empty;
                }
            }
            return _rev;
        }


        /// <summary>
        /// Asks the server to compact the client's sliced-jobs database with a POST that has no
        /// body. The return value follows the same "rev" marker rule as SET_RevLimit_Couch.
        /// </summary>
        public static string Compact_Couch()
        {
            string _rev = string.Empty;
            lock (oLockDB)
            {
                try
                {
                    // No request stream is opened here, so the POST goes out with an empty body
                    // and no ContentLength is set.
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}/_compact", DBAddress(enumTypeConnection.Client), SlicedJobsName));
                    webRequest.Timeout = requestTimeout;
                    webRequest.Method = "POST";
                    webRequest.ContentType = "application/json";
                    webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:28.0) Gecko/20100101 Firefox/28.0";
                    //authentication
                    string _user = @"USERNAME:PASSWORD";
                    _user = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_user));
                    _user = "Basic " + _user;
                    webRequest.Headers.Add("AUTHORIZATION", _user);



                    //make a request and receive a response
                    string result = new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream()).ReadToEnd();
                    if (result.IndexOf("error") > 0)
                    {
                        LogFiles.SaveLogFile("post setLinitDB: " + result, LogLevel.ERROR);
                    }
                    int pStart = result.IndexOf("rev");
                    if (pStart > 0)
                    {
                        _rev = "rev";
                    }
                }
                catch (Exception _ex)
                {
                    LogFiles.SaveLogFile("failed post setLimitDB " + _ex.ToString(), LogLevel.ERROR);
                    _rev = string.Empty;
                }
            }
            return _rev;
        }

        #endregion

        #region Database List Manager

        /// <summary>
        /// Lists every database name on the server. The names come back as a JSON array of strings,
        /// and each one is passed through ReplaceSpecialCharacters before it is added.
        /// </summary>
        public static List<string> GetDataBaseList()
        {
            List<string> outPut = new List<string>();

            try
            {
                // This request always targets localhost on port 5984 rather than DBAddress, sets
                // no timeout and runs without oLockDB.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create("http://localhost:5984/_all_dbs");
                webRequest.Method = "GET";
                webRequest.ContentType = "application/json";
                webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:28.0) Gecko/20100101 Firefox/28.0";

                //password based authentication
                string _user = @"USERNAME:PASSWORD";
                _user = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_user));
                _user = "Basic " + _user;
                webRequest.Headers.Add("AUTHORIZATION", _user);

                //make a request and receive a response
                dynamic _out = JsonConvert.DeserializeObject(new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream()).ReadToEnd());
                // The response is a JSON array; each element is a JValue that the cast turns into
                // a plain string.
                foreach (var _item in _out)
                {
                    outPut.Add(((string)_item).ReplaceSpecialCharacters());
                }
            }
            catch (Exception _ex)
            {
                LogFiles.SaveLogFile(_ex.ToString(), LogLevel.ERROR);
                // On any failure the partly filled list is cleared, so the caller receives either
                // the complete list or an empty one.
                outPut.Clear();
                return outPut;
            }
            return outPut;
        }

        #endregion

        #region DELETE

        /// <summary>
        /// delete document
        /// </summary>
        public static void DeleteJob(enumTypeConnection _conn, enumTypeDB _DBType, string _jobName, bool urlEncode = false)
        {
            // Removes a document. CouchDB only accepts a DELETE that carries the document's
            // current revision, so the method first looks the revision up and then deletes with
            // "?rev=".
            lock (oLockDB)
            {
                try
                {
                    // Maps the database type to a name: finalJob goes to inkzone-prepress,
                    // final2Job and final2Sheet go to inkzone-prepress-2, and every other value
                    // stays on the sliced-jobs database.
                    string _DBName = SlicedJobsName;
                    if (_DBType == CouchDB.enumTypeDB.finalJob)
                    {
                        _DBName = FinalJobsName;
                    }
                    if (_DBType == CouchDB.enumTypeDB.final2Job || _DBType == CouchDB.enumTypeDB.final2Sheet)
                    {
                        _DBName = Final2JobsName;
                    }

                    //make an html request to get rev number
                    string _rev = Get_Couch_rev(_conn, _DBType, _jobName, urlEncode);
                    // An empty revision means the document was not found or could not be read. In
                    // that case the method returns without deleting anything and without a log
                    // entry of its own; Get_Couch_rev has already logged.
                    if (_rev == string.Empty)
                    {
                        return;
                    }
                    //make a request to delete job
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}/{2}?rev={3}", DBAddress(_conn), _DBName, urlEncode ? HttpUtility.UrlEncode(_jobName) : _jobName, _rev));
                    webRequest.Timeout = requestTimeout;
                    webRequest.Method = "DELETE";
                    webRequest.ContentType = "application/json";
                    webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:28.0) Gecko/20100101 Firefox/28.0";
                    //authentication
                    string _user = @"USERNAME:PASSWORD";
                    _user = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_user));
                    _user = "Basic " + _user;
                    webRequest.Headers.Add("AUTHORIZATION", _user);

                    //receive
                    string result = new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream()).ReadToEnd();
                    // The response body is read but not inspected; a failed delete shows up only
                    // as a WebException in the catch below.
                    return;

                }
                catch (Exception _ex)
                {
                    LogFiles.SaveLogFile("Failed delete job! " + _ex.Message, LogLevel.ERROR);
                    return;
                }
            }
        }

        #endregion

        #region POST

        /// <summary>
        /// post json file and gets revision number
        /// </summary>
        public static string POST_Couch(string _json, enumTypeConnection _conn, enumTypeDB _DBType, string _jobName = "", string _attribute = "")
        {
            // Sends a JSON body with POST and reports success with the same "rev" marker rule as
            // the other write methods. Exceptions return an empty string.
            string _rev = string.Empty;
            lock (oLockDB)
            {
                try
                {
                    string _DBName = SlicedJobsName;
                    if (_DBType == CouchDB.enumTypeDB.finalJob)
                    {
                        // For finalJob the POST goes through the load-or-update-job update handler
                        // of the prepress database, with _jobName as the document id. Every other
                        // type posts to the sliced-jobs database.
                        _DBName = "inkzone-prepress/_design/jobs/_update/load-or-update-job";
                    }

                    // _attribute is appended directly after _jobName with no separator, so it must
                    // carry its own "/" or "?". With _jobName empty, the POST goes to the database
                    // root.
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}/{2}{3}", DBAddress(_conn), _DBName, _jobName, _attribute));
                    webRequest.Timeout = requestTimeout;
                    webRequest.Method = "POST";
                    webRequest.ContentType = "application/json";
                    webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:28.0) Gecko/20100101 Firefox/28.0";
                    //authentication
                    string _user = @"USERNAME:PASSWORD";
                    _user = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_user));
                    _user = "Basic " + _user;
                    webRequest.Headers.Add("AUTHORIZATION", _user);
                    //serialize object in json format 
                    Byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(_json);
                    webRequest.ContentLength = byteArray.Length;
                    using (Stream postStream = webRequest.GetRequestStream())
                    {
                        postStream.Write(byteArray, 0, byteArray.Length);
                    }
                    //make a request and receive a response
                    string result = new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream()).ReadToEnd();
                    if (result.IndexOf("error") > 0)
                    {
                        LogFiles.SaveLogFile("postDB " + result, LogLevel.ERROR);
                    }
                    // pStart greater than 0 means "rev" occurs after the first character of the
                    // response; the returned value is then the literal "rev", not a revision id.
                    int pStart = result.IndexOf("rev");
                    if (pStart > 0)
                    {
                        _rev = "rev";
                    }
                }
                catch (Exception _ex)
                {
                    LogFiles.SaveLogFile(_ex.ToString(), LogLevel.ERROR);
                    _rev = string.Empty;
                    return _rev;
                }
            }
            return _rev;
        }

        #endregion
       
        #region PUT

        /// <summary>
        /// put json file and gets revision number
        /// </summary>
        public static string PUT_Couch(string _json, enumTypeConnection _conn, enumTypeDB _DBType, string _jobName = "", string _attribute = "")
        {
            // Same as POST_Couch but with the PUT verb, which writes the body to the document at
            // the built URL instead of posting it to the database or handler.
            string _rev = string.Empty;
            lock (oLockDB)
            {
                try
                {
                    string _DBName = SlicedJobsName;
                    if (_DBType == CouchDB.enumTypeDB.finalJob)
                    {
                        _DBName = "inkzone-prepress/_design/jobs/_update/load-or-update-job";
                    }

                    // As in POST_Couch, the URL is address/database/_jobName followed directly by
                    // _attribute. A PUT to an existing document id needs a _rev in the JSON body
                    // or in _attribute for the server to accept it.
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}/{2}{3}", DBAddress(_conn), _DBName, _jobName, _attribute));
                    webRequest.Timeout = requestTimeout;
                    webRequest.Method = "PUT";
                    webRequest.ContentType = "application/json";
                    webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:28.0) Gecko/20100101 Firefox/28.0";
                    //authentication
                    string _user = @"USERNAME:PASSWORD";
                    _user = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_user));
                    _user = "Basic " + _user;
                    webRequest.Headers.Add("AUTHORIZATION", _user);
                    //serialize object in json format 
                    Byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(_json);
                    webRequest.ContentLength = byteArray.Length;
                    using (Stream postStream = webRequest.GetRequestStream())
                    {
                        postStream.Write(byteArray, 0, byteArray.Length);
                    }
                    //make a request and receive a response
                    string result = new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream()).ReadToEnd();
                    if (result.IndexOf("error") > 0)
                    {
                        LogFiles.SaveLogFile("putDB " + result, LogLevel.ERROR);
                    }
                    int pStart = result.IndexOf("rev");
                    if (pStart > 0)
                    {
                        _rev = "rev";
                    }
                }
                catch (Exception _ex)
                {
                    LogFiles.SaveLogFile(_ex.ToString(), LogLevel.ERROR);
                    _rev = string.Empty;
                    return _rev;
                }
            }
            return _rev;
        }

        #endregion

        #region POST Update Document

        /// <summary>
        /// call an update handler on a document and gets revision number
        /// </summary>
        public static string POST_Couch_UpdatesDoc(enumTypeConnection _conn, string _docName, string _updateName, string _KeyName = "", string _value = "", bool _retry = true)
        {
            // Calls a named update handler of the sliced-jobs "_design/config" document for
            // _docName, optionally passing one query parameter. The return value follows the "rev"
            // marker rule.
            string _rev = string.Empty;
            lock (oLockDB)
            {
                try
                {

                    // The query string is added only when _KeyName is not empty, and neither the
                    // key nor the value is URL-encoded. For example, updateName "setlog", doc
                    // "configs", key "active" and value "true" give
                    // ".../_update/setlog/configs?active=true".
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}/_design/config/_update/{2}/{3}{4}", DBAddress(_conn), SlicedJobsName, _updateName, _docName, _KeyName == "" ? "" : "?" + _KeyName + "=" + _value));
                    webRequest.Timeout = requestTimeout;
                    webRequest.Method = "POST";
                    webRequest.ContentType = "application/json";
                    webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:28.0) Gecko/20100101 Firefox/28.0";
                    //authentication
                    string _user = @"USERNAME:PASSWORD";
                    _user = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_user));
                    _user = "Basic " + _user;
                    webRequest.Headers.Add("AUTHORIZATION", _user);

                    //make a request and receive a response
                    string result = new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream()).ReadToEnd();
                    if (result.IndexOf("error") > 0)
                    {
                        LogFiles.SaveLogFile("postupDB " + result, LogLevel.ERROR);
                        // The retry call runs while this thread still holds the lock, which works
                        // because the lock is re-entrant. Passing false stops any further
                        // recursion, and the value it returns is discarded, so the result below
                        // still reflects only the first response.
                        if (_retry)// once more, not without end
                        {
                            POST_Couch_UpdatesDoc(_conn, _docName, _updateName, _KeyName, _value, false);
                        }
                    }
                    // A response that contained "error" can still yield "rev" if "rev" also
                    // appears in its text.
                    int pStart = result.IndexOf("rev");
                    if (pStart > 0)
                    {
                        _rev = "rev";
                    }
                }
                catch (Exception _ex)
                {
                    LogFiles.SaveLogFile(_ex.ToString(), LogLevel.ERROR);
                    _rev = string.Empty;
                    return _rev;
                }
            }
            return _rev;

        }

        #endregion
    
        #region UPDATE

        /// <summary>
        /// update json file by job_name and returns error number
        /// </summary>
        public static int UPDATE_Couch(string _json, enumTypeConnection _conn, enumTypeDB _DBType, string _jobName)
        {
            // Writes a whole JSON document with PUT, after looking up its current revision. It
            // returns 0 on success and -1 on an error response or exception. This overload does
            // not take oLockDB itself; only the revision lookup inside Get_Couch_rev runs under
            // the lock.
            int i = -1;
            {
                var request = new WebClient();
                request.Credentials = new NetworkCredential("USERNAME", "PASSWORD");
                request.Headers.Add("Content-Type", "text/plain");
                request.Headers.Add("Accept", "application/json");

                // Removes an empty revision field written as ,"_rev":"" from the body, so the
                // server does not read an empty string as the revision. The URL below supplies the
                // revision instead.
                string _json_fixed = ",\"_rev\":\"\"";

                _json = _json.Replace(_json_fixed, "");
                string _responseString = "";
                try
                {
                    string _DBName = SlicedJobsName;
                    if (_DBType == CouchDB.enumTypeDB.finalJob)
                    {
                        _DBName = "inkzone-prepress/_design/jobs/_update/load-or-update-job";
                    }
                    // The revision lookup reads the document through its plain database path; for
                    // finalJob that is inkzone-prepress, even though the PUT below goes through
                    // its update handler.
                    string _rev = Get_Couch_rev(_conn, _DBType, _jobName);
                    // With a revision the PUT updates the existing document ("?rev=" in the URL);
                    // without one it is a plain PUT, which creates the document if it does not
                    // exist.
                    if (_rev.Count() > 0)
                    {
                        _json_fixed = string.Format("{0}/{1}/{2}?rev={3}", DBAddress(_conn), _DBName, _jobName, _rev);
                    }
                    else
                    {
                        _json_fixed = string.Format("{0}/{1}/{2}", DBAddress(_conn), _DBName, _jobName);
                    }

                    var requestDATA = System.Text.Encoding.UTF8.GetBytes(_json);
                    // WebClient's UploadData throws a WebException on non-success statuses such as
                    // a 409 conflict, so those end up in the catch below.
                    var responseDATA = request.UploadData(_json_fixed, "PUT", requestDATA);
                    // The reply is decoded as ASCII, which is enough for the "error" search even
                    // though any non-ASCII characters come out garbled in the log.
                    _responseString = System.Text.Encoding.ASCII.GetString(responseDATA);

                    if (_responseString.IndexOf("error") > 0)
                    {
                        LogFiles.SaveLogFile("updateDB " + _responseString, LogLevel.ERROR);
                        return -1;
                    }
                    i = 0;
                }
                catch (Exception _ex)
                {
                    // Exceptions are logged at INFO level with the type, job name and any response
                    // text read so far; the response text is still empty when UploadData itself
                    // threw.
                    LogFiles.SaveLogFile("updateDBex: " + _DBType.ToString() + " " + _jobName  + " " + _responseString + "! " + _ex.Message, LogLevel.INFO);
                    i = -1;
                }
            }
            return i;
        }


        public static int UPDATE_Couch(string _json, enumTypeConnection _conn, enumTypeDB _DBType, string _jobName, ref List<string> _sheets, ref List<string> _toDelete)
        {
            // Same PUT-with-revision flow as the first overload, for the prepress-2 database. The
            // reply is also read for two arrays, sheets_to_create and to_delete, which replace the
            // caller's lists.
            int i = -1;
            {
                var request = new WebClient();
                request.Credentials = new NetworkCredential("USERNAME", "PASSWORD");
                request.Headers.Add("Content-Type", "text/plain");
                request.Headers.Add("Accept", "application/json");

                string _json_fixed = ",\"_rev\":\"\"";

                _json = _json.Replace(_json_fixed, "");
                string _responseString = "";

                try
                {
                    // final2Job goes through the loadjob update handler and final2Sheet through
                    // the loadsheet handler; any other type writes straight to inkzone-prepress-2.
                    string _DBName = Final2JobsName;
                    if (_DBType == CouchDB.enumTypeDB.final2Job)
                    {
                        _DBName = "inkzone-prepress-2/_design/jobs/_update/loadjob";
                    }

                    if (_DBType == CouchDB.enumTypeDB.final2Sheet)
                    {
                        _DBName = "inkzone-prepress-2/_design/jobs/_update/loadsheet";
                    }
 
                    // The revision is looked up in inkzone-prepress-2 for both final2 types; other
                    // types are looked up in the sliced-jobs database, while the PUT above still
                    // targets prepress-2.
                    string _rev = Get_Couch_rev(_conn, _DBType, _jobName);
                    
                    if (_rev.Count() > 0)
                    {
                        _json_fixed = string.Format("{0}/{1}/{2}?rev={3}", DBAddress(_conn), _DBName, _jobName, _rev);
                    }
                    else
                    {
                        _json_fixed = string.Format("{0}/{1}/{2}", DBAddress(_conn), _DBName, _jobName);
                    }

                    var requestDATA = System.Text.Encoding.UTF8.GetBytes(_json);
                    var responseDATA = request.UploadData(_json_fixed, "PUT", requestDATA);
                    _responseString = System.Text.Encoding.UTF8.GetString(responseDATA);

                    // The lists are cleared only after the PUT succeeded. If the request throws,
                    // the caller's lists keep their previous contents.
                    _sheets.Clear();
                    _toDelete.Clear();

                    try
                    {
                        // The reply is parsed as UTF-8 JSON. For example,
                        // {"sheets_to_create":["s1","s2"]} sets _sheets to s1 and s2 and leaves
                        // _toDelete empty.
                        dynamic _out = JsonConvert.DeserializeObject(_responseString);


                        if (_out.sheets_to_create != null)
                        {
                            string json = _out.sheets_to_create.ToString();
                            _sheets = JsonConvert.DeserializeObject<List<string>>(json);
                        }


                        // Each array is re-serialised with ToString and deserialised into a new
                        // list, which replaces the reference held by the caller.
                        if (_out.to_delete != null)
                        {
                            string json = _out.to_delete.ToString();
                            _toDelete = JsonConvert.DeserializeObject<List<string>>(json);

                        }

                    }
                    catch
                    {
                    }

                    // Parse errors above are swallowed, leaving the lists cleared or partly
                    // filled; the error check then runs on an ASCII decoding of the same bytes.
                    _responseString = System.Text.Encoding.ASCII.GetString(responseDATA);

                    if (_responseString.IndexOf("error") > 0)
                    {
                        LogFiles.SaveLogFile("updateDB " + _responseString, LogLevel.ERROR);
                        return -1;
                    }
                    i = 0;
                }
                catch (Exception _ex)
                {
                    // Logged at INFO; the ref lists are left untouched on this path, as noted
                    // above.
                    LogFiles.SaveLogFile("updateDBex: " + _DBType.ToString() + " " + _jobName + " " + _responseString + "! " + _ex.Message, LogLevel.INFO);
                    i = -1;
                }
            }
            return i;
        }



        public static int UPDATE_Couch(string _jobName, enumTypeConnection _conn, enumTypeDB _DBType, string _param, string _value)
        {
            // Reads a document, sets its active_logs flag and writes the document back. _value
            // "true" in any letter case gives true, and any other text gives false; _param is not
            // read.
            int result = -1;
            lock (oLockDB)
            {
                // Get_Couch_content returns an empty string when the document cannot be fetched,
                // and the method then returns -1 without writing.
                string _json = Get_Couch_content(_conn, _DBType, _jobName);
                if (_json == "")
                {
                    return result;
                }
                //deserialize
                dynamic _info = JsonConvert.DeserializeObject(_json);
                // Overwrites or adds active_logs as a boolean on the dynamic JObject; every other
                // field, including _rev, is serialised back unchanged.
                _info.active_logs = _value.ToUpper() == "TRUE" ? true : false;

                //Serialize
                _json = JsonConvert.SerializeObject(_info);

                //post modified document
                UPDATE_Couch(_json, _conn, _DBType, _jobName);

                // The method reports 0 once the write was attempted, whatever the inner
                // UPDATE_Couch call returned. A JSON parse failure above is not caught here and
                // reaches the caller.
                result = 0;

            }
            return result;
        }

        #endregion

        #region Get Revision

        /// <summary>
        /// gets a job revision by job_name
        /// </summary>
        public static string Get_Couch_rev(enumTypeConnection _conn, enumTypeDB _DBType, string _jobName, bool urlEncode = false)
        {
            // Returns the current revision string of a document, or an empty string when the
            // request fails (for example a 404 for a missing document) or no revision is found.
            // Callers use an empty result to mean "document does not exist".
            string result = "";
            lock (oLockDB)
            {
                try
                {
                    // Same mapping as DeleteJob: finalJob to inkzone-prepress, final2Job or
                    // final2Sheet to inkzone-prepress-2, and anything else (commands included) to
                    // the sliced-jobs database.
                    string _DBName = SlicedJobsName;
                    if (_DBType == CouchDB.enumTypeDB.finalJob)
                    {
                        _DBName = FinalJobsName;
                    }
                    if (_DBType == CouchDB.enumTypeDB.final2Job || _DBType == CouchDB.enumTypeDB.final2Sheet)
                    {
                        _DBName = Final2JobsName;
                    }

                    //make an html request
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}/{2}", DBAddress(_conn), _DBName,
                            urlEncode ? HttpUtility.UrlEncode(_jobName) : _jobName));
                    webRequest.Timeout = requestTimeout;
                    webRequest.Method = "GET";
                    webRequest.ContentType = "application/json";
                    webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:28.0) Gecko/20100101 Firefox/28.0";
                    //authentication
                    string _user = @"USERNAME:PASSWORD";
                    _user = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_user));
                    _user = "Basic " + _user;
                    webRequest.Headers.Add("AUTHORIZATION", _user);

                    //receive
                    string _result = new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream()).ReadToEnd();
                    // Finds the revision by scanning text rather than parsing JSON: it locates
                    // "_rev", then the next colon, then the opening and closing quotes of the
                    // value. For {"_id":"a","_rev":"3-abc"} this yields 3-abc. A "_rev" occurring
                    // earlier in the body, such as inside a field value, would be picked up
                    // instead.
                    int i1 = _result.IndexOf("_rev");
                    if (i1 > 0)
                    {
                        int i2 = _result.IndexOf(":", i1);
                        if (i2 >= 0)
                        {
                            i2 = _result.IndexOf("\"", i2 + 1);
                            if (i2 >= 0)
                            {
                                int i3 = _result.IndexOf("\"", i2 + 1);
                                if (i3 > i2)
                                {
                                    result = _result.Substring(i2 + 1, i3 - i2 - 1);
                                }
                            }
                        }
                    }
                    return result;
                }
                catch
                {
                    // Every exception, including timeouts and authorization failures, is logged
                    // with this one message and gives an empty string.
                    LogFiles.SaveLogFile("No revision! Document not exists!", LogLevel.ERROR);
                    result = "";
                    return result;
                }
            }
        }

        #endregion
       
        #region PNG

        /// <summary>
        /// upload front and back png files as attachments
        /// </summary>
        public static int PNG_Couch(enumTypeConnection _conn, enumTypeDB _DBType, string _jobName, int _sheetNumber, string _FPng, string _BPng)
        {
            // Uploads up to two PNG files from disk as attachments of one document: a front image
            // and a back image. An empty path skips that side. The method returns 0 on success,
            // including when both are skipped, and -1 on any exception.
            int result = -1;
            lock (oLockDB)
            {
                try
                {
                    string _DBName = SlicedJobsName;
                    if (_DBType == CouchDB.enumTypeDB.finalJob)
                    {
                        _DBName = FinalJobsName;
                    }

                    // Count() on a string counts its characters, so this only checks that a path
                    // was given.
                    if (_FPng.Count() > 0)
                    {
                        // The revision is fetched again for each image, because every attachment
                        // upload creates a new document revision. Reusing the first revision for
                        // the back image would be rejected by the server as a conflict.
                        string _rev = Get_Couch_rev(_conn, _DBType, _jobName);

                        WebClient request = new WebClient();
                        request.Credentials = new NetworkCredential("USERNAME", "PASSWORD");
                        request.Headers.Add("Content-Type", "image/png");
                        string _pngName = "front.png";
                        // A sheet number of zero or more prefixes the name: sheet 2 gives
                        // "2_front.png", while -1 gives plain "front.png".
                        if (_sheetNumber >= 0)
                        {
                            _pngName = string.Format("{0}_front.png", _sheetNumber);
                        }
                        string url = string.Format("{0}/{1}/{2}/{3}?rev={4}", DBAddress(_conn), _DBName, _jobName, _pngName, _rev);
                        // The whole file is read into memory and sent as the PUT body. A missing
                        // file throws and is logged at INFO level by the catch.
                        Byte[] PixelBuffer = File.ReadAllBytes(_FPng);
                        request.UploadData(url, "PUT", PixelBuffer);
                    }

                    if (_BPng.Count() > 0)
                    {
                        string _rev = Get_Couch_rev(_conn, _DBType, _jobName);

                        WebClient request = new WebClient();
                        request.Credentials = new NetworkCredential("USERNAME", "PASSWORD");
                        request.Headers.Add("Content-Type", "image/png");
                        string _pngName = "back.png";
                        if (_sheetNumber >= 0)
                        {
                            _pngName = string.Format("{0}_back.png", _sheetNumber);
                        }
                        string url = string.Format("{0}/{1}/{2}/{3}?rev={4}", DBAddress(_conn), _DBName, _jobName, _pngName, _rev);
                        Byte[] PixelBuffer = File.ReadAllBytes(_BPng);

                        request.UploadData(url, "PUT", PixelBuffer);

                    }
                    // No check is made that the revision lookup succeeded; an empty revision is
                    // still sent as "?rev=", and any resulting HTTP error surfaces through the
                    // catch.
                    result = 0;
                    return result;
                }
                catch (Exception _ex)
                {
                    LogFiles.SaveLogFile(_ex.ToString(), LogLevel.INFO);
                    result = -1;
                    return result;
                }
            }
        }

        public static int PNG_Couch(enumTypeConnection _conn, enumTypeDB _DBType, string _jobName, int _sheetNumber, string _side, string _pngName, byte[] _png, bool _reverse, string _revision = "")
        {
            // Uploads one in-memory PNG as an attachment named after the sheet and side. It
            // returns -2 when the document has no revision, -1 on any exception (not logged), and
            // 0 otherwise, including when nothing was uploaded.
            int result = -1;
            lock (oLockDB)
            {
                try
                {
                    string _DBName = SlicedJobsName;
                    if (_DBType == CouchDB.enumTypeDB.finalJob)
                    {
                        _DBName = FinalJobsName;
                    }

                    // A null _png makes Count() throw, which returns -1; an empty array or empty
                    // name skips the upload and still returns 0.
                    if (_png.Count() > 0 && _pngName != string.Empty)
                    {
                        // A caller that already knows the revision can pass it in to skip the
                        // extra GET; an empty value triggers the lookup.
                        string _rev = _revision;
                        if (_rev == "")
                        {
                            _rev = Get_Couch_rev(_conn, _DBType, _jobName);
                        }

                        // No revision means the document is missing or unreadable, and an
                        // attachment cannot be added to a missing document with a revision, so the
                        // method stops with -2.
                        if (_rev.Length < 1)
                        {
                            result = -2;
                            return result;
                        }
                        else
                        {
                            WebClient request = new WebClient();
                            request.Credentials = new NetworkCredential("USERNAME", "PASSWORD");
                            request.Headers.Add("Content-Type", "image/png");
                            string _imageName;

                            // "all.png" in any letter case is a special name. Sheet 3, side
                            // "Front" gives "3_Front.png"; name "Cyan" gives "3_Front_Cyan.png".
                            // The name is lowercased below, so these become "3_front.png" and
                            // "3_front_cyan.png".
                            if (_pngName.ToUpper() == "ALL.PNG")
                            {
                                _imageName = string.Format("{0}_{1}.png", _sheetNumber, _side);
                            }
                            else
                            {
                                _imageName = string.Format("{0}_{1}_{2}.png", _sheetNumber, _side, _pngName);
                            }

                            string url = string.Format("{0}/{1}/{2}/{3}?rev={4}",
                                DBAddress(_conn),
                                _DBName,
                                _jobName,
                                _imageName.ToLower(),
                                _rev);


                            // When _reverse is set, the image is decoded with System.Drawing,
                            // rotated 180 degrees and converted back to bytes with ImageConverter
                            // before the upload.
                            if (_reverse)
                            {
                                Image img = Image.FromStream(new MemoryStream(_png), true);
                                img.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                ImageConverter converter = new ImageConverter();
                                _png = (byte[])converter.ConvertTo(img, typeof(byte[]));
                            }
           
                            // On success the document gains a new revision, so a revision passed
                            // in through _revision is no longer valid for a further upload.
                            request.UploadData(url, "PUT", _png);

                        }
                        result = 0;



                    }
                    // Both paths that reach this line return 0; only the -2 branch and the catch
                    // differ.
                    result = 0;
                    return result;
                }
                catch
                {
                    result = -1;
                    return result;
                }
            }
        }


        public static int PNG_Couch(enumTypeConnection _conn, enumTypeDB _DBType, string _jobName, string _pngName, byte[] _png, bool _reverse = false, string _revision = "")
        {
            // Same as the previous overload, except that _pngName is used as the full attachment
            // name, only lowercased, and the final2 types are also mapped to the prepress-2
            // database.
            int result = -1;
            lock (oLockDB)
            {
                try
                {
                    string _DBName = SlicedJobsName;
                    if (_DBType == CouchDB.enumTypeDB.finalJob)
                    {
                        _DBName = FinalJobsName;
                    }

                    // This overload, unlike the other two, maps final2Sheet and final2Job to
                    // inkzone-prepress-2; commands still falls back to the sliced-jobs database.
                    if(_DBType == enumTypeDB.final2Sheet || _DBType == enumTypeDB.final2Job)
                    {
                        _DBName = Final2JobsName;
                    }

                    if (_png.Count() > 0 && _pngName != string.Empty)
                    {
                        string _rev = _revision;
                        if (_rev == "")
                        {
                            _rev = Get_Couch_rev(_conn, _DBType, _jobName);
                        }

                        if (_rev.Length < 1)
                        {
                            result = -2;
                            return result;
                        }
                        else
                        {
                            WebClient request = new WebClient();
                            request.Credentials = new NetworkCredential("USERNAME", "PASSWORD");
                            request.Headers.Add("Content-Type", "image/png");

                            // For example, _pngName "Preview.PNG" on document "job7" gives
                            // ".../job7/preview.png?rev=..." followed by the revision.
                            string url = string.Format("{0}/{1}/{2}/{3}?rev={4}",
                                DBAddress(_conn),
                                _DBName,
                                _jobName,
                                _pngName.ToLower(),
                                _rev);


                            if (_reverse)
                            {
                                Image img = Image.FromStream(new MemoryStream(_png), true);
                                img.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                ImageConverter converter = new ImageConverter();
                                _png = (byte[])converter.ConvertTo(img, typeof(byte[]));
                            }

                            request.UploadData(url, "PUT", _png);

                        }
                        result = 0;



                    }
                    // Returns 0 whether or not anything was uploaded; an upload or rotation
                    // failure lands in the catch and returns -1.
                    result = 0;
                    return result;
                }
                catch
                {
                    result = -1;
                    return result;
                }
            }
        }

        #endregion

        #region Get and Set Defaults

        /// <summary>
        /// update json file by job_name and returns error number
        /// </summary>
        public static int Update_Couch(enumTypeConnection _conn, enumTypeDB _DBType, string _jobName, string _json)
        {
            // Replaces an existing document with the given JSON. It returns 0 after the PUT, -2
            // when the document has no revision (missing or unreadable), and -1 on an exception.
            // Only the sliced-jobs and finalJob databases are mapped here.
            int i = -1;
            lock (oLockDB)
            {
                string _DBName = SlicedJobsName;
                if (_DBType == CouchDB.enumTypeDB.finalJob)
                {
                    _DBName = FinalJobsName;
                }
                try
                {
                    string _rev = Get_Couch_rev(_conn, _DBType, _jobName);
                    // Unlike UPDATE_Couch, this method never creates a document: without a
                    // revision it does not send the PUT at all.
                    if (_rev.Count() > 0)
                    {
                        WebClient request = new WebClient();
                        request.Credentials = new NetworkCredential("USERNAME", "PASSWORD");
                        request.Headers.Add("Content-Type", "text/plain");
                        request.Headers.Add("Accept", "application/json");
                        
                        // The placeholder indices are out of order but produce
                        // address/database/job?rev=revision; for example, job "j1" with revision
                        // "2-x" gives ".../j1?rev=2-x".
                        string url = string.Format("{2}/{3}/{0}?rev={1}", _jobName, _rev, DBAddress(_conn), _DBName);
                        
                        
                        //serialize object
                        var requestDATA = System.Text.Encoding.UTF8.GetBytes(_json);
                        request.UploadData(url, "PUT", requestDATA);

                        i = 0;
                        return i;
                    }
                    // -2 means no PUT was sent because the revision lookup returned nothing.
                    i = -2;
                    return i;
                }
                catch(Exception _ex)
                {
                    LogFiles.SaveLogFile(_ex.ToString(), LogLevel.INFO);
                    i = -1;
                    return i;
                }
            }
        }

        /// <summary>
        /// gets a json document by job_name
        /// </summary>
        public static string Get_Couch_content(enumTypeConnection _conn, enumTypeDB _DBType, string _jobName)
        {
            // Fetches a document's raw JSON text by id, or returns an empty string on any failure.
            // This is the only lookup besides Get_Couch_AllSheetDocuments that maps commands to
            // the inkzone-commands database.
            string _out = "";
            lock (oLockDB)
            {
                // final2Job and final2Sheet both map to inkzone-prepress-2, finalJob to
                // inkzone-prepress, commands to inkzone-commands, and SlicedJobs keeps the
                // default.
                string _DBName = SlicedJobsName;
                if (_DBType == CouchDB.enumTypeDB.final2Job)
                {
                    _DBName = Final2JobsName;
                }
                else if (_DBType == CouchDB.enumTypeDB.final2Sheet)
                {
                    _DBName = Final2JobsName;
                }
                else if (_DBType == CouchDB.enumTypeDB.finalJob)
                {
                    _DBName = FinalJobsName;
                }
                else if (_DBType == CouchDB.enumTypeDB.commands)
                {
                    _DBName = CommandsName;
                }
                try
                {
                    //make an html request
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}/{2}", DBAddress(_conn), _DBName , _jobName));
                    webRequest.Timeout = requestTimeout;
                    webRequest.Method = "GET";
                    webRequest.ContentType = "application/json";
                    webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:28.0) Gecko/20100101 Firefox/28.0";
                    //authentication
                    string _user = @"USERNAME:PASSWORD";
                    _user = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_user));
                    _user = "Basic " + _user;
                    webRequest.Headers.Add("AUTHORIZATION", _user);

                    //receive
                    _out = new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream()).ReadToEnd();
                    // The body is returned as-is, with no parsing; callers such as the active_logs
                    // UPDATE_Couch overload deserialise it themselves.
                    return _out;

                }
                catch (Exception _ex)
                {
                    LogFiles.SaveLogFile(_ex.ToString(), LogLevel.INFO);
                    // A missing document (404) throws from GetResponse and ends here, so an empty
                    // string covers both "not found" and "request failed".
                    _out = "";
                    return _out;
                }
            }
        }

        /// <summary>
        /// gets the timestamps view of all sheet documents of a job
        /// </summary>
        public static string Get_Couch_AllSheetDocuments(enumTypeConnection _conn, enumTypeDB _DBType, string _jobName)
        {
            // Queries the "timestamps" view of the jobs design document with the job name as the
            // key and returns the raw view JSON, or an empty string on failure.
            string _out = "";
            lock (oLockDB)
            {
                // final2Sheet is not mapped here and falls back to the sliced-jobs database,
                // unlike in Get_Couch_content.
                string _DBName = SlicedJobsName;
                if (_DBType == CouchDB.enumTypeDB.final2Job)
                {
                    _DBName = Final2JobsName;
                }
                else if (_DBType == CouchDB.enumTypeDB.finalJob)
                {
                    _DBName = FinalJobsName;
                }
                else if (_DBType == CouchDB.enumTypeDB.commands)
                {
                    _DBName = CommandsName;
                }
                try
                {
                    //make an html request
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}/_design/jobs/_view/timestamps?key=\"{2}\"", DBAddress(_conn), _DBName, _jobName));
                    // The key is wrapped in quotes so that the view receives a JSON string, for
                    // example key="job1". It is not URL-encoded, so callers should pass names
                    // without spaces or reserved URL characters.
                    webRequest.Timeout = requestTimeout;
                    webRequest.Method = "GET";
                    webRequest.ContentType = "application/json";
                    webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:28.0) Gecko/20100101 Firefox/28.0";
                    //authentication
                    string _user = @"USERNAME:PASSWORD";
                    _user = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_user));
                    _user = "Basic " + _user;
                    webRequest.Headers.Add("AUTHORIZATION", _user);

                    //receive
                    _out = new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream()).ReadToEnd();
                    return _out;

                }
                catch (Exception _ex)
                {
                    LogFiles.SaveLogFile(_ex.ToString(), LogLevel.INFO);
                    _out = "";
                    return _out;
                }
            }
        }

        public static Bitmap Get_Couch_Image(enumTypeConnection _conn, enumTypeDB _DBType, string _jobName, string _pngName)
        {
            // Downloads one attachment and decodes it into a Bitmap, or returns null on any
            // failure. The mapping covers finalJob and final2Job; every other type reads from the
            // sliced-jobs database.
            Bitmap _out = null;
            lock (oLockDB)
            {
                string _DBName = SlicedJobsName;
                if (_DBType == CouchDB.enumTypeDB.finalJob)
                {
                    _DBName = FinalJobsName;
                }

                // final2Sheet is not included here, so final2Sheet requests are sent to the
                // sliced-jobs database.
                if (_DBType == CouchDB.enumTypeDB.final2Job)
                {
                    _DBName = Final2JobsName;
                }

                try
                {
                    string url = string.Format("{0}/{1}/{2}/{3}", DBAddress(_conn), _DBName, _jobName, _pngName);

                    // Every image request URL is written to the log at ERROR level, whether or not
                    // the download then succeeds.
                    LogFiles.SaveLogFile("request image : " + url, LogLevel.ERROR);

                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                    webRequest.Timeout = requestTimeout;
                    webRequest.Method = "GET";
                    webRequest.ContentType = "application/json";
                    webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:28.0) Gecko/20100101 Firefox/28.0";
                    //authentication
                    string _user = @"USERNAME:PASSWORD";
                    _user = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_user));
                    _user = "Basic " + _user;
                    webRequest.Headers.Add("AUTHORIZATION", _user);

                    //attachment
                    HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();

                    // The Bitmap is built straight from the network stream; a body that is not a
                    // valid image makes the constructor throw, and the method returns null.
                    _out = new Bitmap(response.GetResponseStream());
                    response.Close();
                    return _out;

                }
                catch (Exception _ex)
                {
                    LogFiles.SaveLogFile(_ex.ToString(), LogLevel.INFO);
                    _out = null;
                    return _out;
                }
            }
        }

        public static byte[] Get_Couch_Zip(enumTypeConnection _conn, enumTypeDB _DBType, string _jobName, string _pngName)
        {
            // Downloads an attachment as raw bytes, typically a zip despite the parameter name,
            // and returns null on any failure.
            byte[] _out = null;
            lock (oLockDB)
            {
                string _DBName = SlicedJobsName;
                if (_DBType == CouchDB.enumTypeDB.finalJob)
                {
                    _DBName = FinalJobsName;
                }


                try
                {

                    string url = string.Format("{0}/{1}/{2}/{3}", DBAddress(_conn), _DBName, _jobName, _pngName);



                    // Authentication is set twice, through Credentials and through an explicit
                    // Authorization header. Because the header is present, the request is
                    // authorised without waiting for a challenge.
                    WebClient request = new WebClient();
                    request.Credentials = new NetworkCredential("USERNAME", "PASSWORD");
                    request.Headers.Add("Content-Type", "application/x-zip-compressed");
                    request.Headers.Add("Accept", "application/json");

                    string _user = @"USERNAME:PASSWORD";
                    _user = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_user));
                    _user = "Basic " + _user;
                    request.Headers.Add("Authorization", _user);

                    // DownloadData returns the whole body in memory, so very large attachments are
                    // held entirely in RAM.
                    _out = request.DownloadData(url);
                    return _out;
                }
                catch (Exception _ex)
                {
                    LogFiles.SaveLogFile(_ex.ToString(), LogLevel.INFO);
                    _out = null;
                    return _out;
                }
            }
        }

        #endregion

        #region Get RGB for Spot Name

        public static string[] Get_CouchRGB(enumTypeConnection _conn, string _spot)
        {
            // Default RGB components returned when the spot cannot be looked up or its stored rgb
            // array does not have exactly three entries.
            string[] rgb = new string[] { "162", "212", "165" };

            lock (oLockDB)
            {
                try
                {
                    // Builds the host and port directly from ConfigFile, choosing the same values
                    // DBAddress would choose for the connection type.
                    string _ip = ConfigFile.ServerIPAddress;
                    string _port = ConfigFile.ServerPort;

                    if (_conn == enumTypeConnection.Client)
                    {
                        _ip = ConfigFile.ClientIPAddress_Local;
                        _port = ConfigFile.ClientPort;
                    }

                    // The spot name is uppercased and every space removed before lookup, so "Warm
                    // Red 2" is looked up as "WARMRED2"; the view keys are expected to follow the
                    // same form.
                    _spot = _spot.ToUpper().Replace(" ", "");

                    // The view is queried by exact key with include_docs=true, so each row carries
                    // the full spot document under "doc".
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}:{1}/inkzone-spots/_design/config/_view/inktargets_by_name?key=\"{2}\"&include_docs=true", _ip, _port, _spot));
                    webRequest.Timeout = requestTimeout;
                    webRequest.Method = "GET";
                    webRequest.ContentType = "application/json";
                    webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:28.0) Gecko/20100101 Firefox/28.0";
                    //authentication
                    string _user = @"USERNAME:PASSWORD";
                    _user = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_user));
                    _user = "Basic " + _user;
                    webRequest.Headers.Add("AUTHORIZATION", _user);

                    //make a request and receive a response
                    dynamic _out = JsonConvert.DeserializeObject(new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream()).ReadToEnd());

                    // Only the first matching row is used. No rows makes the indexing throw, and
                    // the catch then returns the default triple.
                    dynamic _rgb = _out.rows[0].doc.rgb;
                    // Each component is converted with ToString, so a stored number 255 becomes
                    // the text "255".
                    if (_rgb.Count == 3)
                    {
                        rgb[0] = _rgb[0].ToString();
                        rgb[1] = _rgb[1].ToString();
                        rgb[2] = _rgb[2].ToString();
                    }
                    return rgb;
                }
                catch (Exception _ex)
                {
                    LogFiles.SaveLogFile(_ex.ToString(), LogLevel.INFO);
                    return rgb;
                }
            }
        }

        /// <summary>
        /// gets all database spots and rgbs values
        /// </summary>
        public static string GetJson_AllSpots4RGB(enumTypeConnection _conn)
        {
            // Returns the raw JSON of the inktargets_rgb view in the calibration-curves database,
            // or an empty string on failure. Host selection works the same way as in Get_CouchRGB.
            string result = string.Empty;
            lock (oLockDB)
            {
                string _ip = ConfigFile.ServerIPAddress;
                string _port = ConfigFile.ServerPort;
                if (_conn == enumTypeConnection.Client)
                {
                    _ip = ConfigFile.ClientIPAddress_Local;
                    _port = ConfigFile.ClientPort;
                }

                try
                {
                    // No key or parameters are sent, so the view returns all of its rows.
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}:{1}/inkzone-calibration-curves/_design/curves/_view/inktargets_rgb", _ip, _port));
                    webRequest.Timeout = requestTimeout;
                    webRequest.Method = "GET";
                    webRequest.ContentType = "application/json";
                    webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:28.0) Gecko/20100101 Firefox/28.0";
                    //authentication
                    string _user = @"USERNAME:PASSWORD";
                    _user = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_user));
                    _user = "Basic " + _user;
                    webRequest.Headers.Add("AUTHORIZATION", _user);

                    //make a request and receive a response
                    result = new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream()).ReadToEnd();
                    return result;
                }
                catch (Exception _ex)
                {
                    LogFiles.SaveLogFile(_ex.ToString(), LogLevel.INFO);
                    result = string.Empty;
                    return result;
                }
            }
        }

        #endregion

        #region Get Handler View
        
        public static string GetJson_View(enumTypeConnection _conn, enumTypeDB _DBType, string _viewName, List<string> _params)
        {
            // Queries a view of the "_design/config" document, optionally restricted to a list of
            // keys, and returns the raw JSON or an empty string on failure. Only SlicedJobs and
            // finalJob are mapped.
            string result = string.Empty;
            lock (oLockDB)
            {
                string _DBName = SlicedJobsName;
                if (_DBType == CouchDB.enumTypeDB.finalJob)
                {
                    _DBName = FinalJobsName;
                }

                // _params must not be null: it is iterated outside the try block, so a null list
                // throws to the caller instead of being logged.
                string sParam = "";
                _params.ForEach(el => { sParam += "\"" + el + "\"" + ","; });
                // Each key is quoted and followed by a comma, and the last comma is then removed.
                // For example, ["A","B"] becomes "A","B" and then keys=["A","B"]; an empty list
                // gives no query string at all.
                if (sParam.Length > 0 && sParam[sParam.Length - 1] == ',')
                {
                    sParam = sParam.Substring(0, sParam.Length - 1);
                }

                // The keys go into the query string without URL-encoding, so keys containing "&",
                // "#" or spaces change the URL the server receives.
                string _url = string.Format("{0}/{1}/_design/config/_view/{2}{3}", DBAddress(_conn), _DBName, _viewName, sParam == "" ? "" : "?keys=[" + sParam + "]");
                try
                {
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(_url);
                    webRequest.Timeout = requestTimeout;
                    webRequest.Method = "GET";
                    webRequest.ContentType = "application/json";
                    webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:28.0) Gecko/20100101 Firefox/28.0";
                    //authentication
                    string _user = @"USERNAME:PASSWORD";
                    _user = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_user));
                    _user = "Basic " + _user;
                    webRequest.Headers.Add("AUTHORIZATION", _user);

                    //make a request and receive a response
                    result = new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream()).ReadToEnd();
                    return result;
                }
                catch(Exception _ex)
                {
                    // The failing URL is logged separately before the exception, so the exact view
                    // request can be found in the log.
                    LogFiles.SaveLogFile(_url, LogLevel.INFO);
                    LogFiles.SaveLogFile(_ex.ToString(), LogLevel.INFO);
                    result = string.Empty;
                    return result;
                }

            }

        }
        
        #endregion

        #region Administrate Database

        public static int ExistsDB(string _webRequest)
        {
            // Checks a database by GETting the full URL the caller passes in. It returns 0 when
            // the reply has no "error" after its first character, 1 when it does, and -1 on an
            // exception.
            int result = 1;
            lock (oLockDB)
            {
                try
                {
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(_webRequest);
                    webRequest.Timeout = requestTimeout;
                    webRequest.Method = "GET";
                    webRequest.ContentType = "application/json";
                    webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:28.0) Gecko/20100101 Firefox/28.0";
                    //authentication
                    string _user = @"USERNAME:PASSWORD";
                    _user = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_user));
                    _user = "Basic " + _user;
                    webRequest.Headers.Add("AUTHORIZATION", _user);

                    string response = new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream()).ReadToEnd();
                    // A missing database answers 404, which throws, so that case normally returns
                    // -1 rather than 1.
                    if (response.IndexOf("error") > 0)
                    {
                        LogFiles.SaveLogFile("postexDB " + response, LogLevel.ERROR);
                        result = 1;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
                catch(Exception _ex)
                {
                    // -1 covers every transport or HTTP failure, including a missing database, so
                    // callers cannot tell "absent" from "unreachable".
                    LogFiles.SaveLogFile(_ex.ToString(), LogLevel.INFO);
                    result = -1;
                    return result;
                }
            }
        }

        public static bool CreateDB(string _webRequest)
        {
            // Creates a database with a PUT to the full URL given, and returns true unless the
            // reply contains "error" after its first character or the request throws.
            bool result = false;
            lock (oLockDB)
            {
                try
                {
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(_webRequest);
                    webRequest.Timeout = requestTimeout;
                    webRequest.Method = "PUT";
                    webRequest.ContentType = "application/json";
                    webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:28.0) Gecko/20100101 Firefox/28.0";
                    //authentication
                    string _user = @"USERNAME:PASSWORD";
                    _user = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_user));
                    _user = "Basic " + _user;
                    webRequest.Headers.Add("AUTHORIZATION", _user);

                    string response = new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream()).ReadToEnd();
                    // An existing database answers 412, which throws and returns false, the same
                    // result as any other failure.
                    if (response.IndexOf("error") > 0)
                    {
                        LogFiles.SaveLogFile("postcrDB " + response, LogLevel.ERROR);
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                    return result;
                }
                catch(Exception _ex)
                {
                    LogFiles.SaveLogFile(_ex.ToString(), LogLevel.INFO);
                    result = false;
                    return result;
                }
            }
        }

        public static bool SecurityDB(string _webRequest)
        {
            // Writes the "_security" object of the database at the given URL, setting empty name
            // and role lists for both admins and members. It returns true on success and false
            // otherwise.
            bool result = false;
            lock (oLockDB)
            {
                try 
	            {
		            //security configuration
                    string _json = "{\"admins\":{ \"names\":[],\"roles\":[]},\"members\":{\"names\": [],\"roles\":[]}}";

                    // _webRequest must be the database URL without a trailing slash; "/_security"
                    // is appended to it directly.
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(string.Format("{0}/_security", _webRequest));
                    webRequest.Timeout = requestTimeout;
                    webRequest.Method = "PUT";
                    webRequest.ContentType = "application/json";
                    webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:28.0) Gecko/20100101 Firefox/28.0";
                    //authentication
                    string _user = @"USERNAME:PASSWORD";
                    _user = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_user));
                    _user = "Basic " + _user;
                    webRequest.Headers.Add("AUTHORIZATION", _user);

                    //serialize object in json format
                    Byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(_json);
                    webRequest.ContentLength = byteArray.Length;
                    using (Stream postStream = webRequest.GetRequestStream())
                    {
                        postStream.Write(byteArray, 0, byteArray.Length);
                    }

                    string response = new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream()).ReadToEnd();
                    // Unlike CreateDB, an error reply here is not logged; only exceptions are.
                    if (response.IndexOf("error") > 0)
                    {
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                    

                    return result;
	            }
	            catch (Exception _ex)
	            {
		            LogFiles.SaveLogFile( "failed create db " + _ex.ToString(), LogLevel.INFO);
                    result = false;
		            return result;
	            }
            }
        }

        #endregion

        #region UpdateServer

        #region Update Status

        /// <summary>
        /// update status of a document by job_name and returns error number
        /// </summary>
        public static int UPDATE_Couch_ServerStatus(string _jobName, enumTypeDB _DBType, string _param, string _status, string _errors = "")
        {
            // Sets the status field, and optionally errors, of a document on the server
            // connection, then writes it back through UPDATE_Couch. It returns -1 when the
            // document is missing or has no status field; _param is not read.
            LogFiles.SaveLogFile("update status ", LogLevel.ERROR);
            int result = -1;
            lock (oLockDB)
            {
                // Always reads from the server connection, whatever the caller's context, and
                // writes back to the same connection below.
                string _json = Get_Couch_content(enumTypeConnection.Server, _DBType, _jobName);
                if (_json == "")
                {
                    return result;
                }
                LogFiles.SaveLogFile("update status content", LogLevel.ERROR);

                //deserialize
                dynamic _info = JsonConvert.DeserializeObject(_json);
                // Documents without a status field are left untouched and the method returns -1.
                if (_info.status != null)
                {
                    LogFiles.SaveLogFile("update status change", LogLevel.ERROR);

                    _info.status = _status;
                    // An empty _errors keeps any existing errors value; only a non-empty string
                    // overwrites it.
                    if (_errors != "")
                    {
                        _info.errors = _errors; 
                    }
                    //Serialize
                    _json = JsonConvert.SerializeObject(_info);

                    //post modified document
                    result = UPDATE_Couch(_json, enumTypeConnection.Server, _DBType, _jobName);

                }


            }
            return result;
        }

        #endregion

        #region Update Prepress Preview

        /// <summary>
        /// update preview of a document by job_name and returns error number
        /// </summary>
        public static int UPDATE_PDF4Preview_Couch(enumTypeConnection _conn, enumTypeDB _DBType, string _jobName, string preview_name, string preview_path)
        {
            // Calls the update_pdf4preview handler to record a preview name and path on a prepress
            // document. It returns 0 on success, -1 when the reply mentions "error" or "found",
            // and -2 on an exception.
            int i = -10;
            lock (oLockDB)
            {
                // final2Sheet selects inkzone-prepress-2; every other type, including SlicedJobs
                // and final2Job, uses inkzone-prepress.
                string _DBName = FinalJobsName;
                if(_DBType == enumTypeDB.final2Sheet)
                {
                    _DBName = Final2JobsName;
                }

                try
                {
                    _DBName += "/_design/jobs/_update/update_pdf4preview";
                    // Both values go into the query string unencoded, so a path with spaces or "&"
                    // reaches the handler altered.
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}/{2}?preview_name={3}&preview_path={4}", DBAddress(_conn), _DBName, _jobName, preview_name, preview_path));
                    webRequest.Timeout = requestTimeout;
                    webRequest.Method = "POST";
                    webRequest.ContentType = "application/json";
                    webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:28.0) Gecko/20100101 Firefox/28.0";
                    //authentication
                    string _user = @"USERNAME:PASSWORD";
                    _user = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_user));
                    _user = "Basic " + _user;
                    webRequest.Headers.Add("AUTHORIZATION", _user);


                    //receive
                    string result = new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream()).ReadToEnd();

                    // The handler's reply is checked for the words "error" or "found" anywhere
                    // after its first character. A reply such as "document not found" therefore
                    // counts as a failure.
                    int i1 = result.IndexOf("error");
                    int i2 = result.IndexOf("found");
                    if (i1 > 0 || i2 > 0)
                    {
                        LogFiles.SaveLogFile("updatepreview " + _jobName + " " + result, LogLevel.ERROR);
                        return -1;
                    }
                    i = 0;
                    return i;
                }
                catch (Exception _ex)
                {
                    LogFiles.SaveLogFile("updatepreviewex: " + _jobName +  _ex.Message, LogLevel.INFO);
                    // -2 marks a transport or HTTP failure, so callers can tell it apart from an
                    // error reply (-1).
                    i = -2;
                    return i;
                }
            }
        }

        #endregion

        #endregion

        #region Commands

        #region READ
        
        public static string ReadCommandLastSeq(enumTypeConnection _conn)
        {
            // Returns the database's current last_seq from a _changes request with since=now. This
            // gives a starting point for reading only changes made after this call, or an empty
            // string on failure.
            string result = string.Empty;
            lock (oLockDB)
            {
                // since=now makes the server return no change rows, only the current sequence, so
                // the call stays cheap however many changes exist.
                string _url = string.Format("{0}/inkzone-commands/_changes?since=now", DBAddress(_conn));
                try
                {
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(_url);
                    webRequest.Timeout = requestTimeout;
                    webRequest.Method = "GET";
                    webRequest.ContentType = "application/json";
                    webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:28.0) Gecko/20100101 Firefox/28.0";
                    //authentication
                    string _user = @"USERNAME:PASSWORD";
                    _user = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_user));
                    _user = "Basic " + _user;
                    webRequest.Headers.Add("AUTHORIZATION", _user);

                    dynamic changes = JsonConvert.DeserializeObject(new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream()).ReadToEnd());

                    // A missing last_seq leaves the result empty, which callers can treat the same
                    // way as a failed request.
                    if (changes != null && changes.last_seq != null)
                    {
                        result = changes.last_seq;
                    }
                    return result;
                }
                catch (Exception _ex)
                {
                    LogFiles.SaveLogFile(_url, LogLevel.INFO);
                    LogFiles.SaveLogFile(_ex.ToString(), LogLevel.INFO);
                    result = string.Empty;
                    return result;
                }

            }
        }

        public static string ReadCommandDocument(enumTypeConnection _conn, int _nrRecords, string _lastSeq = "")
        {
            // Reads up to _nrRecords entries from the commands _changes feed, filtered by the
            // by_app filter of the commands design document, and returns the raw JSON or an empty
            // string on failure.
            string result = string.Empty;
            lock (oLockDB)
            {
                // The filter name and its app parameter are fixed here, and limit caps the number
                // of rows returned; with limit 10, at most ten changes come back.
                string _url = string.Format("{0}/inkzone-commands/_changes?filter=commands/by_app&app=ValneRio&limit={1}", DBAddress(_conn), _nrRecords);
                // Without _lastSeq the feed starts from the beginning of the database. Passing a
                // value such as the one ReadCommandLastSeq returns makes it continue from that
                // point.
                if (_lastSeq != "")
                {
                    _url += "&since=" + _lastSeq;
                }
                try
                {
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(_url);
                    webRequest.Timeout = requestTimeout;
                    webRequest.Method = "GET";
                    webRequest.ContentType = "application/json";
                    webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:28.0) Gecko/20100101 Firefox/28.0";
                    //authentication
                    string _user = @"USERNAME:PASSWORD";
                    _user = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_user));
                    _user = "Basic " + _user;
                    webRequest.Headers.Add("AUTHORIZATION", _user);

                    //make a request and receive a response
                    result = new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream()).ReadToEnd();
                    return result;
                }
                catch (Exception _ex)
                {
                    LogFiles.SaveLogFile(_url, LogLevel.INFO);
                    LogFiles.SaveLogFile(_ex.ToString(), LogLevel.INFO);
                    result = string.Empty;
                    return result;
                }

            }
        }

        #endregion

        #region WRITE

        /// <summary>
        /// write a command document
        /// </summary>
        public static void WriteCommandDocument(enumTypeConnection _conn, string _jobName, int _prepress, bool _ok)
        {
            // Creates a new command document that reports a job's prepress result. The id embeds
            // the local time to the millisecond, and any failure is only logged.
            lock (oLockDB)
            {
                try
                {
                    // The id has the form IZLoop_<local time as
                    // yyyy-MM-ddTHH:mm:ss.fff>_RebuildImage. Two calls in the same millisecond
                    // produce the same id, and the second PUT is refused with a conflict that the
                    // catch logs.
                    string _id = string.Format("IZLoop_{0}_{1}", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff"), "RebuildImage");

                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(string.Format("{0}/inkzone-commands/{1}", DBAddress(_conn), _id));
                    webRequest.Timeout = requestTimeout;
                    webRequest.Method = "PUT";
                    webRequest.ContentType = "application/json";
                    webRequest.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:28.0) Gecko/20100101 Firefox/28.0";
                    //authentication
                    string _user = @"USERNAME:PASSWORD";
                    _user = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_user));
                    _user = "Basic " + _user;
                    webRequest.Headers.Add("AUTHORIZATION", _user);

                    // An ExpandoObject serialises to a JSON object with exactly these four fields;
                    // status is "ok" when _ok is true and "notok" otherwise.
                    dynamic couchDoc = new ExpandoObject();
                    couchDoc._id = _id;
                    couchDoc.job_name = _jobName;
                    couchDoc.prepress = _prepress;
                    couchDoc.status = _ok ? "ok" : "notok";

                    var jsonDoc = JsonConvert.SerializeObject(couchDoc);
                    var byteArray = System.Text.Encoding.UTF8.GetBytes(jsonDoc);

                    webRequest.ContentLength = byteArray.Length;

                    using (Stream stream = webRequest.GetRequestStream())
                    {
                        stream.Write(byteArray, 0, byteArray.Length);
                    }
                    // As elsewhere, HTTP errors throw before this point, so the "error" check only
                    // covers error text inside a successful reply.
                    string result = new StreamReader(((HttpWebResponse)webRequest.GetResponse()).GetResponseStream()).ReadToEnd();
                    if (result.IndexOf("error") > 0)
                    {
                        LogFiles.SaveLogFile("putDB " + result, LogLevel.ERROR);
                    }
                    return;
                }
                catch (Exception _ex)
                {
                    LogFiles.SaveLogFile(_ex.ToString(), LogLevel.ERROR);
                    return;
                }
            }
        }
        #endregion

        #endregion

    }
}
