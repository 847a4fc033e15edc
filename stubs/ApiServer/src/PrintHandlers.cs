// Cloud API stand-in: printer configuration and printer-to-category calls.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    /// <summary>
    /// Printer configs and printer-to-category associations (PrintService: GetPrinterConfigs,
    /// GetPrinterAssociated, RapidSetProcut, DeletePrinterModel):
    ///   GET  /Print/GetPrinterConfigs?key=            values [printer] (sv_printer_id, sv_printer_name, sv_printer_ip, sv_printer_port, sv_print_type, sv_print_model, sv_binding_template, ...)
    ///   GET  /Print/GetPrinterAssociated?key=         values [{since_growth_id, sv_printer_id, procut_category_id "1,2", user_id, add_date, modifier, is_delete}]
    ///   POST /Print/RapidSetProcut?key=               body RapidSetProcutModel {sv_printer_id, user_id, ProcutCategoryList:[{ProcutCategoryId, sv_printer_id, user_id}]}
    ///   POST /Print/SavePrinterModel?key=             body printer (ModelConvertHelper.ToJson); sv_printer_id 0 adds, else updates; values the id
    ///   GET  /Print/DeletePrinterModel?key=&amp;printerId=  (POST accepted too)
    /// </summary>
    public static class PrintHandlers
    {
        public static void Register(Server server)
        {
            var store = server.Store;
            server.MapKey("/Print/GetPrinterConfigs", (req, s) =>
                Reply.Ok(new JArray(store.Printers.Where(p => !Json.Bool(p, "sv_is_active")).Select(Json.Copy))));
            server.MapKey("/Print/GetPrinterAssociated", (req, s) =>
                Reply.Ok(new JArray(store.PrinterAssociations.Where(a => !Json.Bool(a, "is_delete")).Select(Json.Copy))));
            server.MapKey("/Print/RapidSetProcut", (req, s) =>
            {
                var body = req.JsonObject();
                var printerId = Json.Long(body, "sv_printer_id");
                if (!store.Printers.Any(p => Json.Long(p, "sv_printer_id") == printerId && !Json.Bool(p, "sv_is_active")))
                    return Reply.Fail("打印机不存在");
                var ids = (body["ProcutCategoryList"] as JArray ?? new JArray()).OfType<JObject>()
                    .Select(c => Json.Long(c, "ProcutCategoryId")).Where(id => id != 0).Distinct().ToList();
                var row = store.PrinterAssociations.FirstOrDefault(a => Json.Long(a, "sv_printer_id") == printerId && !Json.Bool(a, "is_delete"));
                if (row == null)
                {
                    row = new JObject { { "since_growth_id", store.NextId("association") }, { "sv_printer_id", printerId }, { "is_delete", false } };
                    store.PrinterAssociations.Add(row);
                }
                row["user_id"] = store.ShopUserId;
                row["procut_category_id"] = string.Join(",", ids);
                // A category prints on one printer: it leaves the other printers' links.
                foreach (var other in store.PrinterAssociations.Where(a => a != row))
                    other["procut_category_id"] = string.Join(",", Json.Str(other, "procut_category_id").Split(',').Where(c => c.Length > 0 && !ids.Contains(long.Parse(c))));
                row["add_date"] = Json.Now();
                row["modifier"] = s.Account.Value<string>("sv_employee_name") ?? "";
                return Reply.Ok(true);
            });
            server.MapKey("/Print/SavePrinterModel", (req, s) =>
            {
                var body = req.JsonObject();
                var id = Json.Long(body, "sv_printer_id");
                var printer = id == 0 ? null : store.Printers.FirstOrDefault(p => Json.Long(p, "sv_printer_id") == id && !Json.Bool(p, "sv_is_active"));
                if (id != 0 && printer == null) return Reply.Fail("打印机不存在");
                if (printer == null)
                {
                    printer = new JObject { { "sv_creation_date", Json.Now() } };
                    store.Printers.Add(printer);
                    id = store.NextId("printer");
                }
                foreach (var p in body.Properties()) printer[p.Name] = p.Value;
                printer["sv_printer_id"] = id;
                printer["user_id"] = store.ShopUserId;
                printer["sv_is_active"] = false;
                printer["sv_modification_date"] = Json.Now();
                return Reply.Ok(id);
            });
            server.MapKey("/Print/DeletePrinterModel", (req, s) =>
            {
                var id = req.QLong("printerId");
                var printer = store.Printers.FirstOrDefault(p => Json.Long(p, "sv_printer_id") == id && !Json.Bool(p, "sv_is_active"));
                if (printer == null) return Reply.Fail("打印机不存在");
                // sv_is_active is the client's IsDeleted.
                printer["sv_is_active"] = true;
                foreach (var a in store.PrinterAssociations.Where(a => Json.Long(a, "sv_printer_id") == id)) a["is_delete"] = true;
                return Reply.Ok(true);
            });
        }
    }
}
