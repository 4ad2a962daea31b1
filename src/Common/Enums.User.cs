/*
 * Declares five enums with explicit integer values, so numbers that are stored or passed around
 * map to fixed members. UserPara is the only bit-flag set.
 */
using System;

namespace Normetro.Frame.Common
{
    public enum TopType
    {
        TopSelect = 0,
        TopFirst = 1,
        TopLast = 2
    }

    public enum UserFilter
    {
        Null = 0,
        SameDept = 1,
        UpperDept = 2,
        LowerDept = 3,
        SameRole = 10,
        SameStore = 15,
        SameStoreUp = 20
    }

    /// <summary>
    /// Each member is a single bit, so members combine: FobDisp | PriceDisp gives 3.
    /// </summary>
    [Flags]
    public enum UserPara
    {
        FobDisp = 1,
        PriceDisp = 2
    }

    public enum UserSelect
    {
        Null = 0,
        UserDef = 1,
        UserEmp = 2,
        UserAss = 3,
        UserAll = 10
    }

    public enum ViewType
    {
        LargeIcon = 0,
        Details = 1,
        SmallIcon = 2,
        List = 3,
        Tile = 4
    }
}
