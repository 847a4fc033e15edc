using System;
using System.Linq;
using Selvania.Common;
using Selvania.Model;
using Selvania.Model.Map;

namespace MelveLor.ViewModel.More.Update
{
    /// <summary>
    /// 关于界面控制器
    /// </summary>
    internal static class AboutController
    {
        /// <summary>
        /// 是否有比当前版本新、且未被忽略的版本（本地更新记录 UpdateRecord）
        /// </summary>
        public static ResultInfo<bool> GetLatestVersion()
        {
            var result = new ResultInfo<bool>();
            try
            {
                using (var db = new Database())
                {
                    var userId = Global.Setting.User.UserId;
                    var versions = db.Set<UpdateRecord>().Where(q => q.UserId == userId && !q.IsIgnore && !string.IsNullOrEmpty(q.Version)).ToList();
                    Version version;
                    result.Data = versions.Any(q => Version.TryParse(q.Version, out version) && version > Global.Version);
                    result.IsSucc = true;
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.Message, ex, true);
                result.Msg = "检查更新期间，应用程序发生异常！";
            }
            return result;
        }
    }
}
