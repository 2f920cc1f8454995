// Stand-in for the Optimizely REST service (v2): a small HTTP server that keeps what is created.
// Only requests with "Authorization: Bearer <token>" are answered; lists are paged with per_page and
// page, with a LINK header when there is more than one page; experiment and campaign results come
// from the optional seed file only.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace OptimizelyApi
{
    public class OptimizelyApiServer
    {
        private static readonly string[] Collections = { "projects", "experiments", "pages", "events", "audiences", "attributes", "campaigns" };
        private static readonly string[] Archivable = { "pages", "events", "audiences", "attributes" };

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _prefix;
        private readonly string _token;
        private readonly Dictionary<string, List<JObject>> _items = new Dictionary<string, List<JObject>>();
        private readonly Dictionary<string, JObject> _results = new Dictionary<string, JObject>();
        private long _nextId = 1000;

        public OptimizelyApiServer(string prefix, string token, string seedFile = null)
        {
            _prefix = prefix.TrimEnd('/') + "/";
            _token = token;
            _listener.Prefixes.Add(_prefix);
            foreach (var name in Collections)
            {
                _items[name] = new List<JObject>();
            }
            if (seedFile != null)
            {
                Seed(JObject.Parse(File.ReadAllText(seedFile)));
            }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Seed(JObject seed)
        {
            foreach (var name in Collections.Where(item => seed[item] != null))
            {
                _items[name].AddRange(seed[name].Children<JObject>());
            }
            foreach (var result in (seed["results"] as JObject ?? new JObject()).Properties())
            {
                _results[result.Name] = (JObject)result.Value;
            }
            var ids = _items.Values.SelectMany(item => item).Select(item => (long?)item["id"] ?? 0);
            _nextId = Math.Max(_nextId, ids.DefaultIfEmpty(0).Max() + 1);
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                if (context.Request.Headers["Authorization"] != "Bearer " + _token)
                {
                    Write(response, 401, new JObject { ["message"] = "Unauthorized" });
                    return;
                }
                string body = null;
                if (context.Request.HasEntityBody)
                {
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                }
                lock (_items)
                {
                    Route(context.Request, body == null ? null : JObject.Parse(body), response);
                }
            }
            catch (Exception ex)
            {
                Write(response, 400, new JObject { ["message"] = ex.Message });
            }
        }

        private void Route(HttpListenerRequest request, JObject body, HttpListenerResponse response)
        {
            var segments = request.Url.AbsolutePath.Trim('/').Split('/');
            var method = request.HttpMethod;
            var query = request.QueryString;
            if (segments.Length < 2 || segments[0] != "v2" || !Collections.Contains(segments[1]))
            {
                Write(response, 404, new JObject { ["message"] = "Not found" });
                return;
            }
            var name = segments[1];
            var id = segments.Length > 2 ? segments[2] : null;
            var sub = segments.Length > 3 ? segments[3] : null;
            var item = id == null ? null : Find(name, id);

            if (id == null && method == "GET")
            {
                List(request, _items[name].Where(row => Matches(row, query, "project_id") && Matches(row, query, "campaign_id")).ToList(), response);
            }
            else if (id == null && method == "POST")
            {
                Write(response, 201, Create(name, body, query["action"]));
            }
            else if (item == null)
            {
                Write(response, 404, new JObject { ["message"] = "Not found" });
            }
            else if (sub == "results" && method == "GET")
            {
                JObject result;
                Write(response, _results.TryGetValue(id, out result) ? 200 : 204, result);
            }
            else if (sub == "events" && name == "pages" || sub == "custom_events" && name == "projects")
            {
                RouteEvent(name, item, segments.Length > 4 ? segments[4] : null, method, body, response);
            }
            else if (sub == null && method == "GET")
            {
                Write(response, 200, item);
            }
            else if (sub == null && method == "PATCH")
            {
                Write(response, 200, NumberVariations(name, Update(item, body, query["action"])));
            }
            else if (sub == null && method == "DELETE")
            {
                _items[name].Remove(item);
                Write(response, 204, null);
            }
            else
            {
                Write(response, 405, new JObject { ["message"] = "Method not allowed" });
            }
        }

        /// <summary>
        /// In-page events live under their page, custom events under their project.
        /// </summary>
        private void RouteEvent(string owner, JObject parent, string eventId, string method, JObject body, HttpListenerResponse response)
        {
            var ownerField = owner == "pages" ? "page_id" : "project_id";
            if (eventId == null && method == "POST")
            {
                body[ownerField] = parent["id"];
                body["project_id"] = owner == "pages" ? parent["project_id"] : parent["id"];
                if (owner == "projects")
                {
                    body["event_type"] = "custom";
                }
                Write(response, 201, Create("events", body, null));
                return;
            }
            var item = eventId == null ? null : Find("events", eventId);
            if (item == null || item[ownerField]?.ToString() != parent["id"].ToString())
            {
                Write(response, 404, new JObject { ["message"] = "Not found" });
            }
            else if (method == "PATCH")
            {
                Write(response, 200, Update(item, body, null));
            }
            else if (method == "DELETE")
            {
                _items["events"].Remove(item);
                Write(response, 204, null);
            }
            else
            {
                Write(response, 405, new JObject { ["message"] = "Method not allowed" });
            }
        }

        private JObject Find(string name, string id)
        {
            return _items[name].FirstOrDefault(row => row["id"]?.ToString() == id);
        }

        private static bool Matches(JObject row, NameValueCollection query, string field)
        {
            return query[field] == null || row[field]?.ToString() == query[field];
        }

        /// <summary>
        /// Fields are not checked, so a body missing a name or project_id is stored as sent; the
        /// real service answers such a request with 400.
        /// </summary>
        private JObject Create(string name, JObject body, string action)
        {
            var now = Now();
            body["id"] = _nextId++;
            body["created"] = now;
            body["last_modified"] = now;
            if (Archivable.Contains(name) && body["archived"] == null)
            {
                body["archived"] = false;
            }
            if (name == "experiments" || name == "campaigns")
            {
                body["status"] = StatusFor(action) ?? "not_started";
            }
            _items[name].Add(NumberVariations(name, body));
            return body;
        }

        /// <summary>
        /// Gives each variation of an experiment that has no variation_id a new id.
        /// </summary>
        private JObject NumberVariations(string name, JObject item)
        {
            var variations = name == "experiments" ? item["variations"] as JArray : null;
            foreach (var variation in (variations ?? new JArray()).OfType<JObject>().Where(row => row["variation_id"] == null || row["variation_id"].Type == JTokenType.Null))
            {
                variation["variation_id"] = _nextId++;
            }
            return item;
        }

        /// <summary>
        /// Changes only the fields sent.
        /// </summary>
        private static JObject Update(JObject item, JObject body, string action)
        {
            foreach (var property in body.Properties().Where(property => property.Name != "id"))
            {
                item[property.Name] = property.Value;
            }
            var status = StatusFor(action);
            if (status != null)
            {
                item["status"] = status;
            }
            item["last_modified"] = Now();
            return item;
        }

        private static string StatusFor(string action)
        {
            switch (action)
            {
                case "start":
                case "resume":
                    return "running";
                case "pause":
                    return "paused";
                default:
                    return null;
            }
        }

        private static string Now()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
        }

        /// <summary>
        /// Pages from 1; with more than one page the LINK header names the next and the last.
        /// </summary>
        private void List(HttpListenerRequest request, List<JObject> rows, HttpListenerResponse response)
        {
            int perPage, page;
            perPage = int.TryParse(request.QueryString["per_page"], out perPage) && perPage > 0 ? perPage : 25;
            page = int.TryParse(request.QueryString["page"], out page) && page > 0 ? page : 1;
            var lastPage = Math.Max(1, (rows.Count + perPage - 1) / perPage);
            if (lastPage > 1)
            {
                var filters = string.Concat(request.QueryString.AllKeys.Where(key => key != "per_page" && key != "page")
                    .Select(key => key + "=" + Uri.EscapeDataString(request.QueryString[key]) + "&"));
                var link = _prefix.TrimEnd('/') + request.Url.AbsolutePath + "?" + filters + "per_page=" + perPage + "&page=";
                var links = new List<string>();
                if (page < lastPage)
                {
                    links.Add("<" + link + (page + 1) + ">; rel=next");
                }
                links.Add("<" + link + lastPage + ">; rel=last");
                response.Headers.Add("LINK", string.Join(", ", links));
            }
            Write(response, 200, new JArray(rows.Skip((page - 1) * perPage).Take(perPage)));
        }

        private static void Write(HttpListenerResponse response, int status, JToken content)
        {
            response.StatusCode = status;
            if (content != null)
            {
                var bytes = Encoding.UTF8.GetBytes(content.ToString(Formatting.None));
                response.ContentType = "application/json";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
        }
    }
}
