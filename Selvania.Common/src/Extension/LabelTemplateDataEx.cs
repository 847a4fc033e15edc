/*
 * Builds a printable label page from label data by loading a JSON layout, hiding blocks whose
 * field is empty, and filling placeholders with the remaining values. ToTemplate picks one of six
 * builders by template type. Unless isDefault is set, each builder first looks in the database for
 * the current user's stored template with a fixed code, and falls back to a layout embedded in the
 * application's resources. It then marks empty fields hidden on the parsed JObject, collects the
 * other values in a dictionary keyed by placeholder text, serializes, substitutes and deserializes
 * into PageInfoOfLabel. The last four builders differ only in template code and resource path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selvania.Model;
using Selvania.Model.Map;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Selvania.Common.Extension
{
	public static class LabelTemplateDataEx
	{
		/// <summary>
		/// Dispatch only: each case passes isDefault through unchanged, so true makes the builder
		/// skip any stored template and read the built-in layout.
		/// </summary>
		public static PageInfoOfLabel ToTemplate(this LabelTemplateData printerData, PrinterTemplateType printerTemplateType, bool isDefault = false)
		{
			switch (printerTemplateType)
			{
				case PrinterTemplateType.LabelFk1: return ToTemplateOfLabelFk1(printerData, isDefault);
				case PrinterTemplateType.CommodityLabel2: return ToTemplateOfCommodityLabel2(printerData, isDefault);
				case PrinterTemplateType.LabelFk2: return ToTemplateOfLabelFk2(printerData, isDefault);
				case PrinterTemplateType.Clothing: return ToTemplateOfClothing(printerData, isDefault);
				case PrinterTemplateType.LabelC: return ToTemplateOfLabelC(printerData, isDefault);
				case PrinterTemplateType.LabelD: return ToTemplateOfLabelD(printerData, isDefault);
				default:
					// A template type without a builder here ends in KeyNotFoundException rather
					// than a null page.
					throw new KeyNotFoundException("暂不支持该模板！");
			}
		}
		/// <summary>
		/// 店内标签
		/// </summary>
		private static PageInfoOfLabel ToTemplateOfLabelFk1(LabelTemplateData printerData, bool isDefault)
		{
			// Stays null when isDefault is true or no stored template matches; a stored row whose
			// Template is empty is treated the same way below.
			string text = null;
			if (!isDefault)
			{
				using (var db = new Database())
				{
					// Matches by exact, case-sensitive code and the signed-in user's id; if
					// several rows match, the first one the query returns wins.
					var list = db.Set<PrintTemplate>()
						.Where(q => "LabelFk1".Equals(q.Code, StringComparison.Ordinal) && q.UserId == Global.Setting.User.UserId).ToList();
					if (list.Count > 0)
						text = list[0].Template;
				}
			}
			// The built-in layout is read in full as UTF-8 and used whenever no non-empty stored
			// text was found.
			if (string.IsNullOrEmpty(text))
			{
				var o = System.Windows.Application.GetResourceStream(new Uri("/MelveLor;component/Res/PrintTemplate/店内标签.json", UriKind.Relative));
				using (System.IO.StreamReader reader = new System.IO.StreamReader(o.Stream, Encoding.UTF8))
				{
					text = reader.ReadToEnd();
				}
			}
			var dict = new Dictionary<string, string>();
			JObject jObject = JObject.Parse(text);
			// Blocks here is an object keyed by block name, so every name used below must exist in
			// the template text, stored or built-in; a missing one makes the indexer yield null
			// and the IsHide assignment throws.
			var blocks = jObject["Blocks"];
			// Each field follows one rule: empty input sets IsHide on its block, otherwise the
			// value is added under its braced placeholder, so a hidden block's placeholder gets no
			// value.
			if (string.IsNullOrEmpty(printerData.ShopName))
				blocks["ShopName"]["IsHide"] = true;
			else
				dict.Add("{ShopName}", printerData.ShopName);
			if (string.IsNullOrEmpty(printerData.NumberOfDishes))
				blocks["NumberOfDishes"]["IsHide"] = true;
			else
				dict.Add("{NumberOfDishes}", printerData.NumberOfDishes);
			if (string.IsNullOrEmpty(printerData.Title))
				blocks["Title"]["IsHide"] = true;
			else
				dict.Add("{Title}", printerData.Title);
			// Taste must not be null, since Count is read directly. Each entry is wrapped in
			// parentheses and joined with no separator, e.g. ["mild", "no onion"] gives "(mild)(no
			// onion)".
			if (printerData.Taste.Count == 0)
				blocks["Taste"]["IsHide"] = true;
			else
			{
				var list = printerData.Taste.ConvertAll(s => "(" + s + ")");
				dict.Add("{Taste}", string.Join(string.Empty, list));
			}
			// The price text uses the custom format "￥0.##": at most two decimals and no trailing
			// zeros, so 9.9 becomes "￥9.9" and 10 becomes "￥10".
			if (printerData.TotalPrice == 0)
				blocks["TotalPrice"]["IsHide"] = true;
			else
				dict.Add("{TotalPrice}", printerData.UnitPrice.ToString("￥0.##"));
			// SerialNo takes priority for the OrderNo block, OrderNo is the fallback, and the
			// block is hidden only when both are empty.
			var num = string.IsNullOrEmpty(printerData.SerialNo) ? printerData.OrderNo : printerData.SerialNo;
			if (string.IsNullOrEmpty(num))
				blocks["OrderNo"]["IsHide"] = true;
			else
				dict.Add("{OrderNo}", num);
			if (string.IsNullOrEmpty(printerData.TableNo))
				blocks["TableNo"]["IsHide"] = true;
			else
				dict.Add("{TableNo}", printerData.TableNo);
			if (string.IsNullOrEmpty(printerData.Phone))
				blocks["Phone"]["IsHide"] = true;
			else
				dict.Add("{Phone}", printerData.Phone);
			// DateTime.MinValue counts as missing, the same as null; a present time prints as
			// month-day and 24-hour time without the year.
			if (printerData.OrderTime == null || printerData.OrderTime == DateTime.MinValue)
				blocks["OrderTime"]["IsHide"] = true;
			else
				dict.Add("{OrderTime}", printerData.OrderTime.Value.ToString("MM-dd HH:mm"));
			if (string.IsNullOrEmpty(printerData.Address))
				blocks["Address"]["IsHide"] = true;
			else
				dict.Add("{Address}", printerData.Address);
			// IsHide flags must be set before this serialization to reach the output. The JSON
			// text is scanned for tokens of braces around letters, digits, underscores or CJK
			// ideographs, and values from dict, passed through JsonEx.EscapeJson, are substituted.
			var json = RegexHelper.Replace(JsonConvert.SerializeObject(jObject, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore }), JsonEx.EscapeJson(dict), @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
			// Deserializing the substituted text yields a new PageInfoOfLabel; the JObject built
			// above is not returned.
			var ser = JsonConvert.DeserializeObject<PageInfoOfLabel>(json);
			return ser;
		}

		/// <summary>
		/// 外卖标签
		/// </summary>
		private static PageInfoOfLabel ToTemplateOfCommodityLabel2(LabelTemplateData printerData, bool isDefault)
		{
			// Same loading and filling pipeline as the in-store builder, keyed by code
			// CommodityLabel2 and its own resource. It handles only ShopName, NumberOfDishes,
			// Title, Taste, TotalPrice and OrderNo, so its template needs blocks with those names.
			string text = null;
			if (!isDefault)
			{
				using (var db = new Database())
				{
					var list = db.Set<PrintTemplate>()
						.Where(q => "CommodityLabel2".Equals(q.Code, StringComparison.Ordinal) && q.UserId == Global.Setting.User.UserId).ToList();
					if (list.Count > 0)
						text = list[0].Template;
				}
			}
			if (string.IsNullOrEmpty(text))
			{
				var o = System.Windows.Application.GetResourceStream(new Uri("/MelveLor;component/Res/PrintTemplate/外卖标签.json", UriKind.Relative));
				using (System.IO.StreamReader reader = new System.IO.StreamReader(o.Stream, Encoding.UTF8))
				{
					text = reader.ReadToEnd();
				}
			}
			var dict = new Dictionary<string, string>();
			JObject jObject = JObject.Parse(text);
			var blocks = jObject["Blocks"];
			if (string.IsNullOrEmpty(printerData.ShopName))
				blocks["ShopName"]["IsHide"] = true;
			else
				dict.Add("{ShopName}", printerData.ShopName);
			if (string.IsNullOrEmpty(printerData.NumberOfDishes))
				blocks["NumberOfDishes"]["IsHide"] = true;
			else
				dict.Add("{NumberOfDishes}", printerData.NumberOfDishes);
			if (string.IsNullOrEmpty(printerData.Title))
				blocks["Title"]["IsHide"] = true;
			else
				dict.Add("{Title}", printerData.Title);
			// As above, Taste must be non-null even when it has no entries.
			if (printerData.Taste.Count == 0)
				blocks["Taste"]["IsHide"] = true;
			else
			{
				var list = printerData.Taste.ConvertAll(s => "(" + s + ")");
				dict.Add("{Taste}", string.Join(string.Empty, list));
			}
			if (printerData.TotalPrice == 0)
				blocks["TotalPrice"]["IsHide"] = true;
			else
				dict.Add("{TotalPrice}", printerData.UnitPrice.ToString("￥0.##"));
			// Serial number first, order number as fallback; both empty hides the block.
			var num = string.IsNullOrEmpty(printerData.SerialNo) ? printerData.OrderNo : printerData.SerialNo;
			if (string.IsNullOrEmpty(num))
				blocks["OrderNo"]["IsHide"] = true;
			else
				dict.Add("{OrderNo}", num);
			var json = RegexHelper.Replace(JsonConvert.SerializeObject(jObject, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore }), JsonEx.EscapeJson(dict), @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
			var ser = JsonConvert.DeserializeObject<PageInfoOfLabel>(json);
			return ser;
		}

		/// <summary>
		/// 标签A
		/// </summary>
		private static PageInfoOfLabel ToTemplateOfLabelFk2(LabelTemplateData printerData, bool isDefault)
		{
			// Product-style builder fed by Title, UnitPrice, Barcode and Specs; its template must
			// contain blocks with exactly those names plus BarcodeImage.
			string text = null;
			if (!isDefault)
			{
				using (var db = new Database())
				{
					var list = db.Set<PrintTemplate>()
						.Where(q => "LabelFk2".Equals(q.Code, StringComparison.Ordinal) && q.UserId == Global.Setting.User.UserId).ToList();
					if (list.Count > 0)
						text = list[0].Template;
				}
			}
			if (string.IsNullOrEmpty(text))
			{
				var o = System.Windows.Application.GetResourceStream(new Uri("/MelveLor;component/Res/PrintTemplate/标签A.json", UriKind.Relative));
				using (System.IO.StreamReader reader = new System.IO.StreamReader(o.Stream, Encoding.UTF8))
				{
					text = reader.ReadToEnd();
				}
			}
			var dict = new Dictionary<string, string>();
			JObject jObject = JObject.Parse(text);
			var blocks = jObject["Blocks"];
			if (string.IsNullOrEmpty(printerData.Title))
				blocks["Title"]["IsHide"] = true;
			else
				dict.Add("{Title}", printerData.Title);
			// Only exactly zero hides the price block; any other value is printed with the "￥0.##"
			// format.
			if (printerData.UnitPrice == 0)
				blocks["UnitPrice"]["IsHide"] = true;
			else
				dict.Add("{UnitPrice}", printerData.UnitPrice.ToString("￥0.##"));
			// An empty barcode hides both the barcode text block and the BarcodeImage block; a
			// non-empty one supplies only the {Barcode} value.
			if (string.IsNullOrEmpty(printerData.Barcode))
			{
				blocks["Barcode"]["IsHide"] = true;
				blocks["BarcodeImage"]["IsHide"] = true;
			}
			else
				dict.Add("{Barcode}", printerData.Barcode);
			if (string.IsNullOrEmpty(printerData.Specs))
				blocks["Specs"]["IsHide"] = true;
			else
				dict.Add("{Specs}", printerData.Specs);
			// Placeholder substitution and deserialization match the in-store builder.
			var json = RegexHelper.Replace(JsonConvert.SerializeObject(jObject, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore }), JsonEx.EscapeJson(dict), @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
			var ser = JsonConvert.DeserializeObject<PageInfoOfLabel>(json);
			return ser;
		}
		
		/// <summary>
		/// 标签B
		/// </summary>
		private static PageInfoOfLabel ToTemplateOfClothing(LabelTemplateData printerData, bool isDefault)
		{
			// Same field handling as the LabelFk2 builder, differing only in the stored code
			// Clothing and the built-in resource it falls back to.
			string text = null;
			if (!isDefault)
			{
				using (var db = new Database())
				{
					var list = db.Set<PrintTemplate>()
						.Where(q => "Clothing".Equals(q.Code, StringComparison.Ordinal) && q.UserId == Global.Setting.User.UserId).ToList();
					if (list.Count > 0)
						text = list[0].Template;
				}
			}
			if (string.IsNullOrEmpty(text))
			{
				var o = System.Windows.Application.GetResourceStream(new Uri("/MelveLor;component/Res/PrintTemplate/标签B.json", UriKind.Relative));
				using (System.IO.StreamReader reader = new System.IO.StreamReader(o.Stream, Encoding.UTF8))
				{
					text = reader.ReadToEnd();
				}
			}
			var dict = new Dictionary<string, string>();
			JObject jObject = JObject.Parse(text);
			var blocks = jObject["Blocks"];
			if (string.IsNullOrEmpty(printerData.Title))
				blocks["Title"]["IsHide"] = true;
			else
				dict.Add("{Title}", printerData.Title);
			if (printerData.UnitPrice == 0)
				blocks["UnitPrice"]["IsHide"] = true;
			else
				dict.Add("{UnitPrice}", printerData.UnitPrice.ToString("￥0.##"));
			// Barcode and BarcodeImage are hidden or shown together.
			if (string.IsNullOrEmpty(printerData.Barcode))
			{
				blocks["Barcode"]["IsHide"] = true;
				blocks["BarcodeImage"]["IsHide"] = true;
			}
			else
				dict.Add("{Barcode}", printerData.Barcode);
			if (string.IsNullOrEmpty(printerData.Specs))
				blocks["Specs"]["IsHide"] = true;
			else
				dict.Add("{Specs}", printerData.Specs);
			var json = RegexHelper.Replace(JsonConvert.SerializeObject(jObject, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore }), JsonEx.EscapeJson(dict), @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
			var ser = JsonConvert.DeserializeObject<PageInfoOfLabel>(json);
			return ser;
		}
		
		/// <summary>
		/// 标签C
		/// </summary>
		private static PageInfoOfLabel ToTemplateOfLabelC(LabelTemplateData printerData, bool isDefault)
		{
			// Identical to the Clothing builder apart from the LabelC code and resource. A change
			// to field handling in one of these four builders has to be repeated in the others to
			// keep them aligned.
			string text = null;
			if (!isDefault)
			{
				using (var db = new Database())
				{
					var list = db.Set<PrintTemplate>()
						.Where(q => "LabelC".Equals(q.Code, StringComparison.Ordinal) && q.UserId == Global.Setting.User.UserId).ToList();
					if (list.Count > 0)
						text = list[0].Template;
				}
			}
			if (string.IsNullOrEmpty(text))
			{
				var o = System.Windows.Application.GetResourceStream(new Uri("/MelveLor;component/Res/PrintTemplate/标签C.json", UriKind.Relative));
				using (System.IO.StreamReader reader = new System.IO.StreamReader(o.Stream, Encoding.UTF8))
				{
					text = reader.ReadToEnd();
				}
			}
			var dict = new Dictionary<string, string>();
			JObject jObject = JObject.Parse(text);
			var blocks = jObject["Blocks"];
			if (string.IsNullOrEmpty(printerData.Title))
				blocks["Title"]["IsHide"] = true;
			else
				dict.Add("{Title}", printerData.Title);
			// Exactly zero hides the price.
			if (printerData.UnitPrice == 0)
				blocks["UnitPrice"]["IsHide"] = true;
			else
				dict.Add("{UnitPrice}", printerData.UnitPrice.ToString("￥0.##"));
			if (string.IsNullOrEmpty(printerData.Barcode))
			{
				blocks["Barcode"]["IsHide"] = true;
				blocks["BarcodeImage"]["IsHide"] = true;
			}
			else
				dict.Add("{Barcode}", printerData.Barcode);
			if (string.IsNullOrEmpty(printerData.Specs))
				blocks["Specs"]["IsHide"] = true;
			else
				dict.Add("{Specs}", printerData.Specs);
			var json = RegexHelper.Replace(JsonConvert.SerializeObject(jObject, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore }), JsonEx.EscapeJson(dict), @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
			var ser = JsonConvert.DeserializeObject<PageInfoOfLabel>(json);
			return ser;
		}
		
		/// <summary>
		/// 标签D
		/// </summary>
		private static PageInfoOfLabel ToTemplateOfLabelD(LabelTemplateData printerData, bool isDefault)
		{
			// Identical to the LabelC builder apart from the LabelD code and resource.
			string text = null;
			if (!isDefault)
			{
				using (var db = new Database())
				{
					var list = db.Set<PrintTemplate>()
						.Where(q => "LabelD".Equals(q.Code, StringComparison.Ordinal) && q.UserId == Global.Setting.User.UserId).ToList();
					if (list.Count > 0)
						text = list[0].Template;
				}
			}
			if (string.IsNullOrEmpty(text))
			{
				var o = System.Windows.Application.GetResourceStream(new Uri("/MelveLor;component/Res/PrintTemplate/标签D.json", UriKind.Relative));
				using (System.IO.StreamReader reader = new System.IO.StreamReader(o.Stream, Encoding.UTF8))
				{
					text = reader.ReadToEnd();
				}
			}
			var dict = new Dictionary<string, string>();
			JObject jObject = JObject.Parse(text);
			var blocks = jObject["Blocks"];
			if (string.IsNullOrEmpty(printerData.Title))
				blocks["Title"]["IsHide"] = true;
			else
				dict.Add("{Title}", printerData.Title);
			if (printerData.UnitPrice == 0)
				blocks["UnitPrice"]["IsHide"] = true;
			else
				dict.Add("{UnitPrice}", printerData.UnitPrice.ToString("￥0.##"));
			if (string.IsNullOrEmpty(printerData.Barcode))
			{
				blocks["Barcode"]["IsHide"] = true;
				blocks["BarcodeImage"]["IsHide"] = true;
			}
			else
				dict.Add("{Barcode}", printerData.Barcode);
			if (string.IsNullOrEmpty(printerData.Specs))
				blocks["Specs"]["IsHide"] = true;
			else
				dict.Add("{Specs}", printerData.Specs);
			// The serialized text is substituted and deserialized into a new page object.
			var json = RegexHelper.Replace(JsonConvert.SerializeObject(jObject, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore }), JsonEx.EscapeJson(dict), @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
			var ser = JsonConvert.DeserializeObject<PageInfoOfLabel>(json);
			return ser;
		}
	}
}
