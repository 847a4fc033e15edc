namespace Selvania.Model
{
    /// <summary>
    /// 台位操作枚举
    /// </summary>
    public enum EnumOperateCateringTable
    {
        /// <summary>
        /// 开台
        /// </summary>
        OpenCateringTable =0,
        /// <summary>
        /// 关台 
        /// </summary>
        CloseCateringTable =1,
        /// <summary>
        /// 点餐
        /// </summary>
        OrderCateringTable =2,
        /// <summary>
        /// 换台 
        /// </summary>
        ChangeCateringTable =3,
        /// <summary>
        /// 并台
        /// </summary>
        FightCateringTable =4,
        /// <summary>
        /// 来台
        /// </summary>
        AndCateringTable =5,
        /// <summary>
        /// 开台（同 OpenCateringTable）
        /// </summary>
        OpenTable = OpenCateringTable,
        /// <summary>
        /// 清桌（同 CloseCateringTable）
        /// </summary>
        ClearTable = CloseCateringTable,
        /// <summary>
        /// 换台（同 ChangeCateringTable）
        /// </summary>
        ChangeTable = ChangeCateringTable,
    }
}
