/*
 * Day-range choices; UnQueryDate (-1) and ThirtyDay (30) fall outside the 0–4 run.
 */
namespace Selvania.Model
{
    public enum EnumQueryDayTypeModel
    {
        Today= 0,
        Yesterday= 1,
        ThisWeek= 2,
        ThisMonth= 3,
        OtherDate= 4,
        UnQueryDate= -1,
        ThirtyDay=30
    }
}
