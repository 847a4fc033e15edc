/*
 * Keeps Global.Setting.Members in step with pages fetched from MemberService. Sync always throws,
 * so members can be loaded only through SearchAndSync. SearchAndSync fetches one page and, on
 * success, runs UpdateGlobal synchronously on the dispatcher before returning the service result
 * unchanged. UpdateGlobal uses the same OnlineId-based merge as the other list syncs, and
 * IsBackground is fixed at true.
 */
using Selvania.Common;
using Selvania.Common.Extension;
using Selvania.Common.Synchronize;
using Selvania.DAL;
using Selvania.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveLor.View.Synchronize
{
    using Member = Selvania.Model.Member;
    /// <summary>
    /// 会员数据同步，【耦合】
    /// </summary>
    sealed class SyncMember : SynchronizeListBase<Member>
    {
        public override ResultInfo<List<Member>> Sync()
        {
            // Any caller of the generic Sync path gets NotImplementedException for members.
            throw new NotImplementedException("离线功能暂不支持会员");
        }

        /// <summary>
        /// With canDelete true (the default), any member not on this page is dropped from
        /// Global.Setting.Members: memory then holds only the last page searched. Invoke blocks
        /// until the merge ends, so the returned list already holds the in-memory instances.
        /// </summary>
        public ResultInfo<Tuple<int, List<Member>>> SearchAndSync(int pageIndex = 1, int pageSize = 300, string search = null, int birthday = 0, string cardNo = null, bool canDelete = true)
        {
            // Item2 of the result is the page of members; Item1 is passed back to the caller
            // untouched.
            var result = MemberService.GetMemberList(Global.Setting.Token, pageIndex, pageSize, search, birthday, cardNo);
            if (result.IsSucc)
                DispatcherHelper.Invoke(a => { UpdateGlobal(a, canDelete); }, result.Data.Item2);

            return result;
        }

        public override void UpdateGlobal(List<Member> members, bool canDelete = false)
        {
            if (canDelete)
            {
                // The reverse walk keeps RemoveAt from skipping entries. With canDelete true, an
                // empty page empties the cache.
                for (int i = Global.Setting.Members.Count - 1; i >= 0; i--)
                {
                    var member = Global.Setting.Members[i];
                    if (members.All(q => q.OnlineId != member.OnlineId))
                    {
                        member.IsDeleted = true;
                        Global.Setting.Members.RemoveAt(i);
                    }
                }
            }

            for (int i = 0; i < members.Count; i++)
            {
                var member = members[i];
                if (string.IsNullOrEmpty(member.UserId))
                    member.UserId = Global.Setting.User.UserId;

                // On a match the cached object is kept and the page slot is repointed to it, after
                // CopyTo runs if MemberComparer sees a difference.
                var model = Global.Setting.Members.FirstOrDefault(q => q.OnlineId == member.OnlineId);
                if (model == null)
                    Global.Setting.Members.Add(member);
                else
                {
                    if (new MemberComparer().Equals(member, model))
                        members[i] = model;
                    else
                    {
                        member.CopyTo(model);
                        members[i] = model;
                    }
                }
            }
        }

        public override bool IsBackground
        {
            get
            {
                // There is no setter, so this sync cannot be switched to foreground mode.
                return true;
            }
        }
    }
}
