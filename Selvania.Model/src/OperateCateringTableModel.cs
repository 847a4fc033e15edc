using System.Collections.Generic;

namespace Selvania.Model
{
    /// <summary>
    /// Request for a table operation (change, merge or join). AndCateringTableIds nests further
    /// instances of this same type when several tables are merged.
    /// </summary>
    public class OperateCateringTableModel
    {  
        /// <summary>
        /// ID of the target table in a change or merge operation.
        /// </summary>
        public long ChangeOrFightCateringTableId { get; set; }
        /// <summary>
        /// ID of the operator making the change.
        /// </summary>
        public int ModifiedBy { get; set; }
        /// <summary>
        /// 操作台位的类型  换台来台并台 (换台/来台/并台) 3或者5或者4
        /// </summary>
        public EnumOperateCateringTable OperateType { get; set; }
        /// <summary>
        /// ID of the source table being operated on.
        /// </summary>
        public long OperateTableId { get; set; }
        /// <summary>
        /// 页面开启的桌台数量
        /// </summary>
        public int OpenTableNum { get; set; }
        /// <summary>
        /// 页面桌台总数
        /// </summary>
        public int TotalTableNum { get; set; }
        /// <summary>
        /// 并台合集
        /// </summary>
        public List<OperateCateringTableModel> AndCateringTableIds { get; set; }
        /// <summary>
        /// 操作用户ID
        /// </summary> 
        public string UserId { get; set; }
        /// <summary>
        /// 开台并台时传过去的父ID
        /// </summary>
        public int sv_table_merge_parentid { get; set; }
        /// <summary>
        /// 台位服务费合集；json字符串保存；
        /// </summary>
        public string sv_service_fee_json { set; get; }
    }
}
