/*
 * Converts a stored member tag into a MemberTag and casts its id to long.
 */
using Selvania.Model;

namespace Selvania.Common.Extension{
    public static class Sv_Membertag_Ex {
        public static MemberTag ToMemberTag(this sv_membertag tag) {
            return new MemberTag {
                Id = (long)tag.membertag_id,
                Name = tag.sv_mt_name,
                Color = tag.sv_mt_color
            };
        }
    }
}
