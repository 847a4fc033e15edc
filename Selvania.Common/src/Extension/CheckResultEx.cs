/*
 * Extension that turns a CheckResult's errmsg and values into bracketed text, such as
 * "[msg][vals]", and returns empty when both are null or empty.
 */
using Selvania.Model;
using System;
using System.Text;

namespace Selvania.Common.Extension {
	/// <summary>
	/// 伐樸關箝和
	/// </summary>
	public static class CheckResultEx {
		public static string ToErrorMsg(this CheckResult res, Func<string, string> func_msg = null, Func<string, string> func_value = null) {
			StringBuilder builder = new StringBuilder();
			if (res.errmsg != null && !string.IsNullOrEmpty(res.errmsg.ToString())) {
				if (func_msg == null) {
					builder.Append(string.Format("[{0}]", res.errmsg.ToString()));
				} else {
					// A func_msg returns at once with only the formatted message, so values are
					// never added.
					return string.Format("[{0}]", func_msg(res.errmsg.ToString()));
				}
			}
			if (res.values != null && !string.IsNullOrEmpty(res.values.ToString())) {
				if (func_value == null) {
					builder.Append(string.Format("[{0}]", res.values.ToString()));
				} else {
					// A func_value drops any message already in builder and returns only the
					// formatted values.
					return string.Format("[{0}]", func_value(res.values.ToString()));
				}
			}
			return builder.ToString();
		}
	}
}
