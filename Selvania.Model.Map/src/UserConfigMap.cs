/*
 * Maps the UserConfig entity onto the UserConfig table, binding each stored property to a column
 * of the same name and using OfflineId as the database-generated key. Settings such as the
 * proportions, WipeZeroMode and the payment switches are plain columns, while the member data sits
 * in string columns whose names end in Json.
 */
using System.Linq.Expressions;
using NLite.Data;
using NLite.Data.Mapping.Fluent;
using Selvania.Model;

namespace Selvania.Model.Map.Map
{
    /// <summary>
    /// 用户配置数据映射关系
    /// </summary>
    sealed class UserConfigMap : ClassMap<UserConfig>
	{
		public UserConfigMap()
		{
            TableName("UserConfig");

            Id(q => q.OfflineId).DbGenerated().ColumnName("OfflineId");
            Column(q => q.OnlineId).ColumnName("OnlineId");
            Column(q=>q.UserId).ColumnName("UserId");
			Column(q => q.Creator).ColumnName("Creator");
			Column(q => q.CreatedDate).ColumnName("CreatedDate");
			Column(q => q.Modifier).ColumnName("Modifier");
			Column(q => q.ModifyDate).ColumnName("ModifyDate");
			Column(q => q.IsDeleted).ColumnName("IsDeleted");
			Column(q => q.IsEnabled).ColumnName("IsEnabled");
			Column(q => q.Remarks).ColumnName("Remarks");
            Column(q => q.CashToIntegralProportion).ColumnName("CashToIntegralProportion");
            Column(q => q.WipeZeroMode).ColumnName("WipeZeroMode");
            // These four Json columns hold the member data in the table; their counterparts
            // without the Json ending are excluded at the end of the constructor.
            Column(q => q.MemberCallNamesJson).ColumnName("MemberCallNamesJson");
            Column(q => q.MemberLevelsJson).ColumnName("MemberLevelsJson");
            Column(q => q.MemberGroupsJson).ColumnName("MemberGroupsJson");
            Column(q => q.MemberTagsJson).ColumnName("MemberTagsJson");
            Column(q => q.IntegralToCashIsEnabled).ColumnName("IntegralToCashIsEnabled");
            Column(q => q.IntegralToCashProportion).ColumnName("IntegralToCashProportion");
            Column(q => q.VerifyPasswordIsEnabled).ColumnName("VerifyPasswordIsEnabled");
            Column(q => q.PayByWeChatIsEnabled).ColumnName("PayByWeChatIsEnabled");
            Column(q => q.PayByAlipayIsEnabled).ColumnName("PayByAlipayIsEnabled");
            Column(q=>q.UnitsJson).ColumnName("UnitsJson");

            // SerialNumber and the four member properties get no column, so this map neither reads
            // nor writes them.
            Ignore(q=>q.SerialNumber);
            Ignore(q=>q.MemberCallNames);
            Ignore(q=>q.MemberLevels);
            Ignore(q=>q.MemberGroups);
            Ignore(q => q.MemberTags);
		}
	}
}
