// Cloud API stand-in: software-update calls, the version list and the update files.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    /// <summary>
    /// Software update (the client's AboutController.GetLatestVersion and its download centre), on serverUrl:
    ///   GET /Update/GetVersionList?key=     values [{version, update_time, logs:[{type, content}], files:[{name, url, md5}]}]
    ///   GET /update/{version}/{name}        the file's bytes
    /// md5 is written as the client's FileHelper.GetFileMD5 writes it: hyphen-separated uppercase hex pairs.
    /// </summary>
    public static class UpdateHandlers
    {
        public static void Register(Server server)
        {
            var store = server.Store;
            server.MapKey("/Update/GetVersionList", (req, s) =>
                Reply.Ok(new JArray(store.Versions.Select(v => new JObject
                {
                    { "version", Json.Str(v, "version") },
                    { "update_time", v["update_time"] },
                    { "logs", v["logs"] ?? new JArray() },
                    { "files", new JArray((v["files"] as JArray ?? new JArray()).OfType<JObject>().Select(f => new JObject
                        {
                            { "name", Json.Str(f, "name") },
                            { "url", "http://" + req.Host + "/update/" + Json.Str(v, "version") + "/" + Uri.EscapeDataString(Json.Str(f, "name")) },
                            { "md5", BitConverter.ToString(MD5.Create().ComputeHash(Bytes(f))) }
                        })) }
                }))));
        }

        /// <summary>GET /update/{version}/{name}: the file a version offers, else 404.</summary>
        public static Reply ServeFile(Store store, Request req)
        {
            var parts = req.Path.Split('/');
            var file = parts.Length != 4 ? null : store.Versions.Where(v => Json.Str(v, "version") == parts[2])
                .SelectMany(v => (v["files"] as JArray ?? new JArray()).OfType<JObject>()).FirstOrDefault(f => Json.Str(f, "name") == parts[3]);
            if (file == null)
                return new Reply { Status = 404, ContentType = "text/plain", Body = Encoding.UTF8.GetBytes("not found") };
            return new Reply { ContentType = "application/octet-stream", Body = Bytes(file) };
        }

        private static byte[] Bytes(JObject file)
        {
            return Encoding.UTF8.GetBytes(Json.Str(file, "content"));
        }
    }
}
