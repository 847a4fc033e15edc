using System;

namespace Selvania.Model
{
    /// <summary>
    /// 数据库表基础类  不同含义的id
    /// 类似-9980101010为本地IDCardNo 是9+本地设备号+用户ID+登陆用户ID+当前用户ID
    /// 9  关键字
    /// 9980  本地设备编号
    /// 987  员工ID
    /// 789  当前用户ID
    /// 789 登陆用户ID
    /// 代表的是在线Id
    /// </summary>
    public interface IDatabaseModel
    {
        /// <summary>
        /// 离线后的Id 为正数
        /// </summary>
        Int64 OfflineId { get; set; }
        /// <summary>
        /// 主键 主要给数据库用
        /// </summary>
        Int64 OnlineId { get; set; }

        /// <summary>
        /// 租户Id
        /// </summary>
        string UserId { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        string Creator { get; set; }
        /// <summary>
        /// 记录创建时间
        /// </summary>
        DateTime CreatedDate { get; set; }

        /// <summary>
        /// 记录更改人
        /// </summary>
        string Modifier { get; set; }

        /// <summary>
        /// 记录更改时间
        /// </summary>
        DateTime ModifyDate { get; set; }
        /// <summary>
        /// 记录是否为删除状态
        /// </summary>
        Boolean IsDeleted { get; set; }
        /// <summary>
        /// 是否开启
        /// </summary>
        Boolean IsEnabled { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        string Remarks { get; set; }
    }
}
