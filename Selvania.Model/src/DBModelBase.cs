using System;

namespace Selvania.Model
{
    /// <summary>
    /// 数据库实体接口（DataBase 增删改的约束）
    /// </summary>
    public interface IDBModelBase : IDatabaseModel
    {
    }
}

namespace Selvania.Model.BaseModel
{
    /// <summary>
    /// 数据库实体基类，实现 IDatabaseModel 的公共字段
    /// </summary>
    public abstract class DBModelBase : IDBModelBase
    {
        /// <summary>
        /// 离线后的Id 为正数
        /// </summary>
        public long OfflineId { get; set; }
        /// <summary>
        /// 在线Id
        /// </summary>
        public long OnlineId { get; set; }
        /// <summary>
        /// 租户Id
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public string Creator { get; set; }
        /// <summary>
        /// 记录创建时间
        /// </summary>
        public DateTime CreatedDate { get; set; }
        /// <summary>
        /// 记录更改人
        /// </summary>
        public string Modifier { get; set; }
        /// <summary>
        /// 记录更改时间
        /// </summary>
        public DateTime ModifyDate { get; set; }
        /// <summary>
        /// 记录是否为删除状态
        /// </summary>
        public bool IsDeleted { get; set; }
        /// <summary>
        /// 是否开启
        /// </summary>
        public bool IsEnabled { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
    }
}

namespace Selvania.Model.Setting
{
    /// <summary>
    /// 设置相关模型的命名空间（目前没有类型，仅供 using 引用）
    /// </summary>
    internal static class SettingNamespace
    {
    }
}
