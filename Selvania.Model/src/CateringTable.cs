/*
 * Holds one dining table's layout data and its live session state (status, diners, amount, pending
 * orders, timers and current order) as a bindable model whose own properties are set through the
 * base class's Set helper. OpenTable starts a session. ClearTable resets the session fields to the
 * free state. ChangeTable copies the session to another table and then clears this one. Name,
 * Sort, RegionId, MaximumNumberOfPeople and the service-fee fields are left untouched by all three
 * methods.
 */
using System;
using System.Collections.Generic;
using Selvania.Frame.Mvvm;

namespace Selvania.Model
{
    /// <summary>
    /// 餐饮桌台
    /// </summary>
    public class CateringTable : PropertyChangedBase, IDBModelBase
    {
        #region IDatabaseModel

        /// <summary>
        /// The record fields are repeated here as plain auto-properties because the class's one
        /// base class is PropertyChangedBase rather than DBModelBase; unlike the properties below,
        /// they do not go through Set.
        /// </summary>
        public long OfflineId { get; set; }
        public long OnlineId { get; set; }
        public string UserId { get; set; }
        public string Creator { get; set; }
        public DateTime CreatedDate { get; set; }
        public string Modifier { get; set; }
        public DateTime ModifyDate { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsEnabled { get; set; }
        public string Remarks { get; set; }

        #endregion

        /// <summary>
        /// Each backing field is paired with a property whose setter passes the field by ref to
        /// Set, together with a lambda that selects that same property.
        /// </summary>
        private string name;
        /// <summary>
        /// 桌台名称
        /// </summary>
        public string Name { get { return this.name; } set { this.Set(ref this.name, value, q => q.Name); } }

        private double amount;
        /// <summary>
        /// 消费金额
        /// </summary>
        public double Amount { get { return this.amount; } set { this.Set(ref this.amount, value, q => q.Amount); } }

        private int maximumNumberOfPeople;
        /// <summary>
        /// 可容纳人数
        /// </summary>
        public int MaximumNumberOfPeople { get { return this.maximumNumberOfPeople; } set { this.Set(ref this.maximumNumberOfPeople, value, q => q.MaximumNumberOfPeople); } }

        private int numberOfPeople;
        /// <summary>
        /// 就餐人数
        /// </summary>
        public int NumberOfPeople { get { return this.numberOfPeople; } set { this.Set(ref this.numberOfPeople, value, q => q.NumberOfPeople); } }

        private int countOfWaitingOrder;
        /// <summary>
        /// 待处理的挂单数
        /// </summary>
        public int CountOfWaitingOrder { get { return this.countOfWaitingOrder; } set { this.Set(ref this.countOfWaitingOrder, value, q => q.CountOfWaitingOrder); } }

        private int sort;
        public int Sort { get { return this.sort; } set { this.Set(ref this.sort, value, q => q.Sort); } }

        private long regionId;
        /// <summary>
        /// 区域Id
        /// </summary>
        public long RegionId { get { return this.regionId; } set { this.Set(ref this.regionId, value, q => q.RegionId); } }

        /// <summary>
        /// Stored as int, so two enums share it: OpenTable writes a TableStatus value and
        /// ClearTable writes an EnumTableUsingState value.
        /// </summary>
        private int status;
        /// <summary>
        /// 桌台状态，见 TableStatus / EnumTableUsingState
        /// </summary>
        public int Status { get { return this.status; } set { this.Set(ref this.status, value, q => q.Status); } }

        /// <summary>
        /// OpenTable gives BeginTime and OpenTime the same instant, and ClearTable sets both back
        /// to null.
        /// </summary>
        private DateTime? beginTime;
        /// <summary>
        /// 开始计时的时间
        /// </summary>
        public DateTime? BeginTime { get { return this.beginTime; } set { this.Set(ref this.beginTime, value, q => q.BeginTime); } }

        private DateTime? openTime;
        /// <summary>
        /// 开台时间
        /// </summary>
        public DateTime? OpenTime { get { return this.openTime; } set { this.Set(ref this.openTime, value, q => q.OpenTime); } }

        private long withoutListId;
        /// <summary>
        /// 挂单Id
        /// </summary>
        public long WithoutListId { get { return this.withoutListId; } set { this.Set(ref this.withoutListId, value, q => q.WithoutListId); } }

        private string serviceFeeJson;
        /// <summary>
        /// 服务费（JSON）
        /// </summary>
        public string ServiceFeeJson { get { return this.serviceFeeJson; } set { this.Set(ref this.serviceFeeJson, value, q => q.ServiceFeeJson); } }

        /// <summary>
        /// Starts as an empty list, and no method here resets it or ServiceFeeJson, so fees stay
        /// with this table through clearing and changing.
        /// </summary>
        private List<ServiceFee> fees = new List<ServiceFee>();
        /// <summary>
        /// 服务费，由 ServiceFeeJson 解析
        /// </summary>
        public List<ServiceFee> Fees { get { return this.fees; } set { this.Set(ref this.fees, value, q => q.Fees); } }

        /// <summary>
        /// ChangeTable hands this same reference to the target before ClearTable nulls it here, so
        /// the order object moves to the target instead of being copied.
        /// </summary>
        private SettleOfOrder order;
        /// <summary>
        /// 桌台上的订单
        /// </summary>
        public SettleOfOrder Order { get { return this.order; } set { this.Set(ref this.order, value, q => q.Order); } }

        /// <summary>
        /// 开台
        /// </summary>
        /// <param name="numberOfPeople">就餐人数</param>
        public void OpenTable(int numberOfPeople)
        {
            // Read once so that OpenTime and BeginTime get identical values, not two slightly
            // different clock readings.
            var now = DateTime.Now;
            // Amount, CountOfWaitingOrder, WithoutListId and Order are not touched, so whatever
            // they held before opening remains.
            this.NumberOfPeople = numberOfPeople;
            this.Status = (int)TableStatus.Open;
            this.OpenTime = now;
            this.BeginTime = now;
        }

        /// <summary>
        /// 清桌：恢复空闲状态，清空金额、人数、挂单和时间
        /// </summary>
        public void ClearTable()
        {
            this.Status = (int)EnumTableUsingState.FreeState;
            this.Amount = 0;
            this.NumberOfPeople = 0;
            this.CountOfWaitingOrder = 0;
            this.WithoutListId = 0;
            this.BeginTime = null;
            this.OpenTime = null;
            this.Order = null;
        }

        /// <summary>
        /// 换台：把本桌的使用状态移到目标桌台，本桌清桌
        /// </summary>
        /// <param name="target">目标桌台</param>
        public void ChangeTable(CateringTable target)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            // Copies exactly the eight fields that ClearTable resets, so every session value the
            // source loses is gained by the target, overwriting the target's own.
            target.Status = this.Status;
            target.Amount = this.Amount;
            target.NumberOfPeople = this.NumberOfPeople;
            target.CountOfWaitingOrder = this.CountOfWaitingOrder;
            target.WithoutListId = this.WithoutListId;
            target.BeginTime = this.BeginTime;
            target.OpenTime = this.OpenTime;
            target.Order = this.Order;
            // Must run after the copy; clearing first would hand the target zeros, nulls and the
            // free status.
            this.ClearTable();
        }
    }
}
