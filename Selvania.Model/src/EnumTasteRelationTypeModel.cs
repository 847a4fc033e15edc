/*
 * Four relation kinds, 0 to 3; IsBox is an alias sharing 打包's value 3.
 */
namespace Selvania.Model
{
    public enum EnumTasteRelationTypeModel
    {
        菜谱=0, 菜类 = 1, 菜品 = 2, 打包 = 3,
        IsBox = 打包,
    }
}
