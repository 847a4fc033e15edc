/*
 * Maps the Employee entity onto the Employee table for NLite, each property to a column of the
 * same name. Database's static constructor finds this map along with the others in the assembly
 * and creates it through this parameterless constructor, so it needs no other registration.
 */
namespace Selvania.Model.Map.Map
{
    using Selvania.Model;
    using NLite.Data.Mapping;
    using NLite.Data.Mapping.Fluent;
    using System.Linq.Expressions;

    sealed class EmployeeMap : ClassMap<Employee>
    {
        public EmployeeMap()
        {
            TableName("Employee");
            // OfflineId is the key and the database fills it in on insert, so callers leave it
            // unset when adding an employee.
            Id(q => q.OfflineId).DbGenerated().ColumnName("OfflineId");
            Column(q => q.OnlineId).ColumnName("OnlineId");
            Column(q => q.UserId).ColumnName("UserId");
            Column(q => q.Creator).ColumnName("Creator");
            Column(q => q.CreatedDate).ColumnName("CreatedDate");
            Column(q => q.Modifier).ColumnName("Modifier");
            Column(q => q.ModifyDate).ColumnName("ModifyDate");
            Column(q => q.IsDeleted).ColumnName("IsDeleted");
            Column(q => q.IsEnabled).ColumnName("IsEnabled");
            // The columns mapped so far are the same bookkeeping set that the CateringTable map
            // also declares. The columns below belong to employees only.
            Column(q => q.Remarks).ColumnName("Remarks");

            Column(q => q.Name).ColumnName("Name");
            Column(q => q.Birthday).ColumnName("Birthday");
            Column(q => q.IdCard).ColumnName("IdCard");
            Column(q => q.Avatar).ColumnName("Avatar");
            Column(q => q.QQ).ColumnName("QQ");
            Column(q => q.Phone).ColumnName("Phone");
            Column(q => q.Address).ColumnName("Address");
            Column(q => q.Education).ColumnName("Education");
            Column(q=>q.BasePay).ColumnName("BasePay");
            Column(q=>q.LeaveDate).ColumnName("LeaveDate");
            Column(q=>q.EntryDate).ColumnName("EntryDate");
            // Column strings copy the property names exactly, including spellings such as
            // IsAtWorke and Adddate. Renaming a property therefore means changing its column
            // string as well, unless the table column is renamed too.
            Column(q=>q.IsAtWorke).ColumnName("IsAtWorke");
            Column(q=>q.EmployeeNo).ColumnName("EmployeeNo");
            Column(q=>q.CardNo).ColumnName("CardNo");
            Column(q=>q.Adddate).ColumnName("Adddate");
            Column(q=>q.AddPeople).ColumnName("AddPeople");
            Column(q=>q.PositionId).ColumnName("PositionId");
            Column(q=>q.Branch).ColumnName("Branch");  
            Column(q=>q.BranchName).ColumnName("BranchName");  
            Column(q=>q.BranchID).ColumnName("BranchID");
            Column(q=>q.Age).ColumnName("Age");
            Column(q=>q.GroupId).ColumnName("GroupId");
            Column(q=>q.GroupName).ColumnName("GroupName");
            Column(q=>q.GroupPrivilegeJson).ColumnName("GroupPrivilegeJson");
        }
    }
}
