/*
 * Builds a top-up receipt page from member data, reading the user's stored TopUp template from the
 * database unless isDefault is set, otherwise an embedded layout. Unlike the label builders,
 * Blocks is an array addressed by position. It holds four sections, each hidden whole when all its
 * fields are empty, and lines inside a shown section are hidden when only their own field is
 * empty. Values then replace braced placeholders in the serialized JSON, and the result is
 * deserialized into PageInfo.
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
	public static class MemberTemplateDataEx
	{
		public static PageInfo ToTopUpTemplete(this MemberTemplateData data, bool isDefault = false)
		{
			string text = null;
			if (!isDefault)
			{
				using (var db = new Database())
				{
					var list = db.Set<PrintTemplate>()
						.Where(q => "TopUp".Equals(q.Code, StringComparison.Ordinal) && q.UserId == Global.Setting.User.UserId).ToList();
					if (list.Count > 0)
						text = list[0].Template;
				}
			}
			if (string.IsNullOrEmpty(text))
			{
				var o = System.Windows.Application.GetResourceStream(new Uri("/MelveLor;component/Res/PrintTemplate/充值小票.json", UriKind.Relative));
				using (System.IO.StreamReader reader = new System.IO.StreamReader(o.Stream, Encoding.UTF8))
				{
					text = reader.ReadToEnd();
				}
			}
			var dict = new Dictionary<string, string>();
			JObject jObject = JObject.Parse( text);
			// Positions 0 to 3 are the sections driven by ShopName, the member fields, the amounts
			// and the time and note. The template must keep that order and the inner line indexes
			// used below.
			int i0 = 0; int i1 = 1; int i2 = 2; int i3 = 3;
			if (string.IsNullOrEmpty(data.ShopName))
				jObject["Blocks"][i0]["IsHide"] = true;
			else
				dict.Add("{ShopName}", data.ShopName);
			if (string.IsNullOrEmpty(data.Name) && string.IsNullOrEmpty(data.LevelName) && string.IsNullOrEmpty(data.CardNo) && string.IsNullOrEmpty(data.DealType))
				jObject["Blocks"][i1]["IsHide"] = true;
			else
			{
				// Name and LevelName share one line, so both are added when either is set; the
				// same pairing holds for CardNo and DealType.
				if (string.IsNullOrEmpty(data.Name) && string.IsNullOrEmpty(data.LevelName))
					jObject["Blocks"][i1]["Blocks"][0]["IsHide"] = true;
				else
				{
					dict.Add("{Name}", data.Name);
					dict.Add("{LevelName}", data.LevelName);
				}
				if (string.IsNullOrEmpty(data.CardNo) && string.IsNullOrEmpty(data.DealType))
					jObject["Blocks"][i1]["Blocks"][1]["IsHide"] = true;
				else
				{
					dict.Add("{CardNo}", data.CardNo);
					dict.Add("{DealType}", data.DealType);
				}
			}
			if (data.AmountOfBefore <= 0 && data.AmountOfAfter <= 0 && data.Amount <= 0 && data.AmountOfGive <= 0 && string.IsNullOrEmpty(data.PaymentMethod))
				jObject["Blocks"][i2]["IsHide"] = true;
			else
			{
				// Once the amount section shows, these three print even when zero, e.g. 0 becomes
				// "0" and 50.5 stays "50.5".
				dict.Add("{AmountOfBefore}", data.AmountOfBefore.ToString("0.##"));
				dict.Add("{AmountOfAfter}", data.AmountOfAfter.ToString("0.##"));
				dict.Add("{Amount}", data.Amount.ToString("0.##"));
				if (data.AmountOfGive <= 0)
					jObject["Blocks"][i2]["Blocks"][4]["IsHide"] = true;
				else
					dict.Add("{AmountOfGive}", data.AmountOfGive.ToString("0.##"));
				if (data.IntegralOfGive <= 0)
					jObject["Blocks"][i2]["Blocks"][5]["IsHide"] = true;
				else
					dict.Add("{IntegralOfGive}", data.IntegralOfGive.ToString("0.##"));
				if (string.IsNullOrEmpty(data.PaymentMethod))
					jObject["Blocks"][i2]["Blocks"][6]["IsHide"] = true;
				else
					dict.Add("{PaymentMethod}", data.PaymentMethod);
			}
			if ((data.OperateTime == null || data.OperateTime == DateTime.MinValue) && string.IsNullOrEmpty(data.Note))
				jObject["Blocks"][i3]["IsHide"] = true;
			else
			{
				// The time prints with full date and seconds, and MinValue counts as missing.
				if (data.OperateTime == null || data.OperateTime == DateTime.MinValue)
					jObject["Blocks"][i3]["Blocks"][1]["IsHide"] = true;
				else
					dict.Add("{OperateTime}", data.OperateTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));
				if (string.IsNullOrEmpty(data.Note))
					jObject["Blocks"][i3]["Blocks"][2]["IsHide"] = true;
				else
					dict.Add("{Note}", data.Note);
			}
			var json = RegexHelper.Replace(JsonConvert.SerializeObject(jObject, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore }), JsonEx.EscapeJson(dict), @"\{[\u4e00-\u9fa5_a-zA-Z0-9]+\}");
			var ser = JsonConvert.DeserializeObject<PageInfo>(json);
			return ser;
		}
	}
}
