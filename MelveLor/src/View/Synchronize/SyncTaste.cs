/*
 * Collects the per-product Taste entries by calling ProductService once for each product in
 * Global.Setting.Products. The entries are kept in Global.Setting.Tastes, a map keyed by
 * ProductId, which is matched against product OnlineId. In background mode, the default, the fetch
 * runs on a worker thread under ThreadHelper.DefaultLock and Sync returns null; otherwise the
 * result of SyncFunc is returned directly. UpdateGlobal merges on the composite key of ProductId,
 * OnlineId and Type, then recomputes each product's CanChooseSpec. UpdateDatabase applies the same
 * key through DataHelper.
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
    /// <summary>
    /// 菜品的辅助加料同步，【耦合】
    /// </summary>
    sealed class SyncTaste : SynchronizeListBase<Taste>
    {
        private bool? isBackground;

        public override ResultInfo<List<Taste>> Sync()
        {
            if (!IsBackground)
                return SyncFunc();

            // Unlike the other list syncs here, this worker takes ThreadHelper.DefaultLock, so it
            // runs serialized with other work queued under that lock.
            ThreadHelper.QueueUserWorkItemWithLock(() =>
            {
                var result = SyncFunc();
                if (!result.IsSucc) return;

                // BeginInvoke queues the in-memory merge; the database write follows it in the
                // same callback so it sees the merged list.
                DispatcherHelper.BeginInvoke(a => { UpdateGlobal(a, true); UpdateDatabase(a, true); }, result.Data);
            }, ThreadHelper.DefaultLock);
            return null;
        }

        /// <summary>
        /// Makes one request per product, and the first failure abandons everything collected so
        /// far, returning that message with IsSucc false. With no products it succeeds with an
        /// empty list, which a deleting merge would then use to clear every cached taste.
        /// </summary>
        private ResultInfo<List<Taste>> SyncFunc()
        {
            var result = new ResultInfo<List<Taste>>();
            var tastes = new List<Taste>();

            foreach (var product in Global.Setting.Products)
            {
                var temp = ProductService.GetCashierTasteInfoQueryByProductId(Global.Setting.Token, product.OnlineId, product.CategoryIdOfFirst);

                if (!temp.IsSucc)
                {
                    result.Msg = temp.Msg;
                    return result;
                }

                tastes.AddRange(temp.Data);
            }

            result.Data = tastes;
            result.IsSucc = true;

            return result;
        }


        public override void UpdateGlobal(List<Taste> tastes, bool canDelete = false)
        {
            if (canDelete)
            {
                // Only the lists inside existing entries are pruned; product keys are never
                // removed and may be left with empty lists.
                foreach (var list in Global.Setting.Tastes.Values)
                {
                    for (int i = list.Count - 1; i >= 0; i--)
                    {
                        var taste = list[i];
                        // A cached taste survives only if the fetch holds one with the same
                        // ProductId, OnlineId and Type; e.g. the same OnlineId under a different
                        // Type does not keep it.
                        if (tastes.Any(q => q.ProductId == taste.ProductId && q.OnlineId == taste.OnlineId && q.Type == taste.Type))
                            continue;

                        taste.IsDeleted = true;
                        list.RemoveAt(i);
                    }
                }
            }

            for (int i = 0; i < tastes.Count; i++)
            {
                var taste = tastes[i];

                if (string.IsNullOrEmpty(taste.UserId))
                    taste.UserId = Global.Setting.User.UserId;

                // Within a product, OnlineId and Type together identify an entry. A product seen
                // for the first time gets a new list holding just this taste.
                if (Global.Setting.Tastes.ContainsKey(taste.ProductId))
                {
                    var list = Global.Setting.Tastes[taste.ProductId];

                    var model = list.FirstOrDefault(q => q.OnlineId == taste.OnlineId && q.Type == taste.Type);

                    if (model == null)
                        list.Add(taste);
                    else
                    {
                        if (new TasteComparer().Equals(taste, model))
                            tastes[i] = model;
                        else
                        {
                            taste.CopyTo(model);
                            tastes[i] = model;
                        }
                    }

                }
                else
                {
                    Global.Setting.Tastes.Add(taste.ProductId, new List<Taste>()
                    {
                        taste
                    });
                }
            }

            // Runs after every merge so that CanChooseSpec reflects the updated map, including
            // products whose entries were just removed.
            SetCanChooseSpec(Global.Setting.Products);
        }

        /// <summary>
        /// 有规格（Type 2）的商品可选规格：商品磁贴与搜索都据此打开规格窗口
        /// </summary>
        internal static void SetCanChooseSpec(IEnumerable<Product> products)
        {
            foreach (var product in products)
            {
                List<Taste> list;
                // A product with no map entry, or whose list has no Type 2 entry, gets false.
                product.CanChooseSpec = Global.Setting.Tastes.TryGetValue(product.OnlineId, out list) && list.Any(q => q.Type == 2);
            }
        }

        public override ResultInfo<bool> UpdateDatabase(List<Taste> list, bool canDelete = false)
        {
            // Rows are scoped to the current user and matched on the same three-field key that
            // UpdateGlobal uses; canDelete is passed through unchanged.
            return DataHelper.UpdateDatabase<Taste>(list,
                q => q.UserId == Global.Setting.User.UserId,
                (a, b) => a.OnlineId == b.OnlineId && a.ProductId == b.ProductId && a.Type == b.Type,
                canDelete);
        }

        public override bool IsBackground
        {
            get
            {
                // Unset means background.
                return isBackground.HasValue ? isBackground.Value : true;
            }
            set
            {
                isBackground = value;
            }
        }
    }
}
