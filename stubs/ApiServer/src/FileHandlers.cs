// Cloud API stand-in: image uploads and the serving of uploaded and exported files.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    /// <summary>
    /// Image upload (api/UploadImg/UpLoadKindeditorImgStream, on the _g_res_images_url base) and
    /// serving: an upload answers the JSON string "images/{UserId}/{FileName}", and GET of that path
    /// below the same base returns the bytes.
    /// </summary>
    public static class FileHandlers
    {
        private static readonly string[] ImageTypes = { "jpg", "jpeg", "png", "gif", "bmp", "ico" };

        public static void Register(Server server)
        {
            var store = server.Store;
            server.Map("/api/UploadImg/UpLoadKindeditorImgStream", req =>
            {
                var body = req.JsonObject();
                var fileName = Path.GetFileName(Json.Str(body, "FileName"));
                var type = Json.Str(body, "UploadFileType").ToLowerInvariant();
                var userId = Json.Str(body, "UserId");
                if (fileName.Length == 0 || !Regex.IsMatch(fileName, @"^[\w\-.]+$")) return Reply.Fail("文件名不正确");
                if (!ImageTypes.Contains(type)) return Reply.Fail("不支持的文件类型");
                if (userId != store.ShopUserId) return Reply.Fail("用户不存在");
                byte[] bytes;
                try { bytes = Convert.FromBase64String(Json.Str(body, "ImagesBytes")); }
                catch (FormatException) { return Reply.Fail("文件内容不正确"); }
                if (bytes.Length == 0) return Reply.Fail("文件内容为空");
                var path = "images/" + userId + "/" + fileName;
                store.Images["/" + path] = bytes;
                return Reply.Json(new JValue(path));
            });
            // The error-log upload (AppLogger, on the logUrl base): kept as sent, answered true.
            server.Map("/api/values/WpfLog", req =>
            {
                store.ErrorLogs.Add(req.JsonObject());
                return Reply.Json(new JValue(true));
            });
        }

        /// <summary>GET /images/...: a stored upload or export, else 404.</summary>
        public static Reply ServeImage(Store store, Request req)
        {
            byte[] bytes;
            if (!store.Images.TryGetValue(req.Path, out bytes))
                return new Reply { Status = 404, ContentType = "text/plain", Body = System.Text.Encoding.UTF8.GetBytes("not found") };
            var ext = Path.GetExtension(req.Path).TrimStart('.').ToLowerInvariant();
            var type = ext == "csv" ? "text/csv" : ext == "jpg" ? "image/jpeg" : "image/" + ext;
            return new Reply { ContentType = type, Body = bytes };
        }
    }
}
