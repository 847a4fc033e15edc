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
    }

    /// <summary>
    /// A dialog that recharges a member card.
    /// </summary>
    public interface IMemberRecharge
    {
    }
}
