using Selvania.Model;
using System;

namespace Selvania.Interfaces
{
    /// <summary>
    /// A dialog that registers or edits a member.
    /// </summary>
    public interface INewMember
    {
        /// <summary>
        /// The member's password as entered.
        /// </summary>
        string Password { get; set; }

        /// <summary>
        /// Called with the saved member.
        /// </summary>
        Action<Member> Completed { get; set; }

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        void Close();
    }

    /// <summary>
    /// A dialog that picks a member.
    /// </summary>
    public interface IMemberPicker
    {
    }

    /// <summary>
    /// A dialog that selects a coupon.
    /// </summary>
    public interface ICouponSelector
    {
        /// <summary>
        /// The member whose coupons are listed; 0 searches by coupon code only.
        /// </summary>
        long MemberId { get; set; }

        /// <summary>
        /// Called with the picked coupon.
        /// </summary>
        Action<CouponModel> Picked { get; set; }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        void Show();
    }

    /// <summary>
    /// A dialog that recharges a member card.
    /// </summary>
    public interface IMemberRecharge
    {
    }
}
