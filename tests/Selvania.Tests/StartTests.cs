using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Newtonsoft.Json.Linq;
using Selvania.Common;
using Xunit;

namespace Selvania.Tests
{
    /// <summary>
    /// The start (MelveLor.AppStart): the modules it loads for each industry and mode, and the database step of AppInit.
    /// Under Mono the modules cannot run their Load(): every Bind&lt;T&gt;().To&lt;View&gt;() names a WPF class, and
    /// PresentationFramework is missing. So the bindings are read from the compiled Load() bodies (Mono.Cecil, no type is
    /// loaded), exactly the Bind/Rebind&lt;S&gt;().To&lt;I&gt;() calls the kernel would run, in the order the start runs them.
    /// </summary>
    public class StartTests
    {
        static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        static readonly DefaultAssemblyResolver Resolver = NewResolver();
        static readonly Dictionary<string, ModuleDefinition> Modules = new Dictionary<string, ModuleDefinition>();

        static DefaultAssemblyResolver NewResolver()
        {
            var resolver = new DefaultAssemblyResolver();
            resolver.AddSearchDirectory(Dir);
            return resolver;
        }

        static ModuleDefinition Module(string name)
        {
            ModuleDefinition module;
            if (!Modules.TryGetValue(name, out module))
            {
                var path = Path.Combine(Dir, name + (name == "MelveLor" ? ".exe" : ".dll"));
                Modules[name] = module = ModuleDefinition.ReadModule(path, new ReaderParameters { AssemblyResolver = Resolver });
            }
            return module;
        }

        static MethodDefinition Method(string type, string name)
        {
            return Module("MelveLor").GetType(type).Methods.Single(m => m.Name == name);
        }

        /// <summary>The (service, implementation) of each Bind/Rebind&lt;S&gt;().To&lt;I&gt;() in a method body, in order.</summary>
        static List<KeyValuePair<TypeReference, TypeReference>> Bindings(MethodDefinition method)
        {
            return method.Body.Instructions.Select(i => i.Operand as GenericInstanceMethod)
                .Where(m => m != null && m.Name == "To" && m.DeclaringType.Name == "BindingBuilder`1")
                .Select(m => new KeyValuePair<TypeReference, TypeReference>(((GenericInstanceType)m.DeclaringType).GenericArguments[0], m.GenericArguments[0]))
                .ToList();
        }

        /// <summary>The interfaces that the code of the assembly asks for through Global.Ioc&lt;T&gt;().</summary>
        static IEnumerable<TypeReference> IocCalls(string assembly)
        {
            return Module(assembly).GetTypes().SelectMany(t => t.Methods).Where(m => m.HasBody)
                .SelectMany(m => m.Body.Instructions).Select(i => i.Operand as GenericInstanceMethod)
                .Where(m => m != null && m.Name == "Ioc" && m.DeclaringType.FullName == "Selvania.Common.Global")
                .Select(m => m.GenericArguments[0]).Where(t => !t.IsGenericParameter && Resolve(t) != null && Resolve(t).IsInterface);
        }

        static TypeDefinition Resolve(TypeReference type)
        {
            try { return type.Resolve(); }
            catch (AssemblyResolutionException) { return null; } // a WPF or Windows Forms base class
        }

        /// <summary>The interfaces a class implements, through its bases as far as they can be read.</summary>
        static IEnumerable<string> InterfacesOf(TypeDefinition type)
        {
            var result = new HashSet<string>();
            for (var t = type; t != null; t = t.BaseType == null ? null : Resolve(t.BaseType))
                foreach (var i in t.Interfaces)
                {
                    result.Add(i.InterfaceType.FullName);
                    var def = Resolve(i.InterfaceType);
                    if (def != null) result.UnionWith(InterfacesOf(def));
                }
            return result;
        }

        /// <summary>The AppStart methods that BindMode calls for these settings, found by stepping through its compiled body.</summary>
        static List<string> BindModeCalls(bool isCatering, bool isDinner, bool isEasy)
        {
            var flags = new Dictionary<string, bool> { { "get_IsCatering", isCatering }, { "get_IsDinner", isDinner }, { "get_IsEasy", isEasy } };
            var calls = new List<string>();
            var stack = new Stack<object>();
            var locals = new Dictionary<int, object>();
            for (var i = Method("MelveLor.AppStart", "BindMode").Body.Instructions[0]; i.OpCode.Code != Code.Ret; )
            {
                var next = i.Next;
                var code = i.OpCode.Code.ToString();
                var called = i.Operand as MethodReference;
                if (code == "Nop") { }
                else if (code.StartsWith("Ldarg")) stack.Push(null);
                else if (code == "Ldc_I4_0" || code == "Ldc_I4_1") stack.Push(code == "Ldc_I4_1");
                else if (code.StartsWith("Stloc")) locals[i.Operand is VariableDefinition v ? v.Index : code.Last() - '0'] = stack.Pop();
                else if (code.StartsWith("Ldloc")) stack.Push(locals[i.Operand is VariableDefinition v ? v.Index : code.Last() - '0']);
                else if (called != null && called.DeclaringType.Name == "Setting") { stack.Pop(); stack.Push(flags[called.Name]); }
                else if (called != null && called.DeclaringType.Name == "AppStart") { stack.Pop(); calls.Add(called.Name); }
                else if (code.StartsWith("Br"))
                {
                    if (code.StartsWith("Brfalse") ? !(bool)stack.Pop() : !code.StartsWith("Brtrue") || (bool)stack.Pop()) next = (Instruction)i.Operand;
                }
                else throw new NotSupportedException(i.ToString());
                i = next;
            }
            return calls;
        }

        [Theory]
        [InlineData("fast food", true, false, false)]
        [InlineData("dine-in", true, true, false)]
        [InlineData("retail", false, false, false)]
        [InlineData("easy retail", false, false, true)]
        public void Start_LoadsModulesOfIndustryAndMode_EveryResolvedInterfaceHasAnExistingClass(string mode, bool isCatering, bool isDinner, bool isEasy)
        {
            // LoadModules: GeneralModule, then FastFoodModule (catering) or RetailModule (supermarket).
            var created = Method("MelveLor.AppStart", "LoadModules").Body.Instructions.Where(i => i.OpCode.Code == Code.Newobj)
                .Select(i => ((MethodReference)i.Operand).DeclaringType.Name).ToList();
            Assert.Equal(new[] { "GeneralModule", "FastFoodModule", "RetailModule" }, created);
            var general = Bindings(Method("MelveLor.Modules.GeneralModule", "Load"));
            var shop = Bindings(Method(isCatering ? "MelveLor.Modules.FastFoodModule" : "MelveLor.Modules.RetailModule", "Load"));
            // GeneralModule's rule: a shop module binds none of its interfaces again.
            Assert.Empty(shop.Select(b => b.Key.FullName).Intersect(general.Select(b => b.Key.FullName)));
            var kernel = new Dictionary<string, TypeReference>();
            foreach (var b in general.Concat(shop))
            {
                Assert.False(kernel.ContainsKey(b.Key.FullName), "bound twice: " + b.Key.FullName);
                kernel[b.Key.FullName] = b.Value;
            }
            // The first sync's completion (AppLoginController.OnLogined) runs BindMode, then resolves the home page.
            var set = Method("MelveLor.ViewModel.Login.AppLoginController", "OnLogined").Body.Instructions.First(i => (i.Operand as MethodReference)?.Name == "set_Completed");
            var ldftn = set; while (ldftn.OpCode.Code != Code.Ldftn) ldftn = ldftn.Previous;
            var steps = ((MethodReference)ldftn.Operand).Resolve().Body.Instructions.Select(i => i.Operand as MethodReference).Where(m => m != null)
                .Select(m => m.DeclaringType.Name + "." + m.Name + (m is GenericInstanceMethod g ? "<" + g.GenericArguments[0].Name + ">" : "")).ToList();
            Assert.True(steps.IndexOf("AppStart.BindMode") >= 0 && steps.IndexOf("AppStart.BindMode") < steps.IndexOf("Global.Ioc<IAppIndex>"), string.Join(", ", steps));
            // BindMode's rebinds replace; a switch of the other industry binds nothing.
            var binds = BindModeCalls(isCatering, isDinner, isEasy);
            Assert.Equal(isDinner ? new[] { "BindDinner" } : isEasy ? new[] { "BindEasy" } : new string[0], binds);
            Assert.Equal(binds, BindModeCalls(isCatering, isDinner || !isCatering, isEasy || isCatering));
            foreach (var b in binds.SelectMany(m => Bindings(Method("MelveLor.AppStart", m))))
                kernel[b.Key.FullName] = b.Value;

            var errors = new List<string>();
            // Every binding leads to a class that exists, implements the service, and has a constructor the kernel can fill.
            foreach (var b in kernel)
            {
                var impl = Resolve(b.Value);
                if (impl == null || !impl.IsClass || impl.IsAbstract) { errors.Add(b.Key + " -> " + b.Value.FullName + ": no such class"); continue; }
                if (!InterfacesOf(impl).Contains(b.Key)) errors.Add(b.Key + " -> " + impl.FullName + ": does not implement it");
                var ctors = impl.Methods.Where(m => m.IsConstructor && !m.IsStatic && m.IsPublic).ToList();
                if (!ctors.Any(c => c.Parameters.All(p => { var t = Resolve(p.ParameterType); return t == null || !t.IsInterface || kernel.ContainsKey(t.FullName); })))
                    errors.Add(impl.FullName + ": no public constructor whose interfaces are all bound");
            }
            // Every interface the running parts ask for through Global.Ioc<T>() is bound.
            var parts = new List<string> { "MelveLor", "Selvania.Common", "Selvania.DAL", "Selvania.WPF.Controls" };
            parts.AddRange(isCatering ? new[] { "Selvania.Catering", "Selvania.Catering.FastFood" } : new[] { "Selvania.Retail" });
            if (isEasy) parts.Add("Selvania.Retail.Easy");
            foreach (var service in parts.SelectMany(IocCalls).Select(t => t.FullName).Distinct())
            {
                // Selvania.Catering asks for ITableManager only at a table: under Setting.IsDinner (AppSocket) or from the
                // dine-in counter, neither of which fast food runs.
                if (service == "Selvania.Interfaces.ITableManager" && mode == "fast food") continue;
                if (!kernel.ContainsKey(service)) errors.Add("Global.Ioc<" + service + ">(): no binding");
            }
            Assert.True(errors.Count == 0, mode + ":\n" + string.Join("\n", errors));
        }

        /// <summary>账单 (BillMain, IBillModule) hosts the sales list and the returns page that the shop modules bind.</summary>
        [Fact]
        public void BillMain_HostsTheSalesAndReturnPages()
        {
            var asked = Module("MelveLor").GetType("MelveLor.View.Bill.BillMain").Methods.Where(m => m.HasBody)
                .SelectMany(m => m.Body.Instructions).Select(i => i.Operand as GenericInstanceMethod)
                .Where(m => m != null && m.Name == "Ioc" && m.DeclaringType.FullName == "Selvania.Common.Global")
                .Select(m => m.GenericArguments[0].Name);
            Assert.Equal(new[] { "ISaleModule", "IReturnModule" }, asked);
        }

        /// <summary>
        /// AppMain: a tap on a text box of the page (grid_display) shows the keyboard. In the overlay mode BeginShowKeyboard
        /// lifts it out of the empty canvas (Canvas.Top = -height) over grid_main; the canvas is painted after grid_main
        /// (a higher Panel.ZIndex, or the same and later in the panel), so the keys are seen and take the taps.
        /// </summary>
        [Fact]
        public void AppMain_KeyboardIsDrawnAboveThePage()
        {
            var dir = new DirectoryInfo(Dir);
            while (!File.Exists(Path.Combine(dir.FullName, "Selvania.sln"))) dir = dir.Parent;
            System.Xml.Linq.XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            var dock = System.Xml.Linq.XDocument.Load(Path.Combine(dir.FullName, "MelveLor/src/View/Login/AppMain.xaml"))
                .Descendants().Single(e => (string)e.Attribute(x + "Name") == "dock").Elements().ToList();
            Func<string, int> painted = name =>
            {
                var e = dock.Single(q => (string)q.Attribute(x + "Name") == name);
                return ((int?)e.Attribute("Panel.ZIndex") ?? 0) * 1000 + dock.IndexOf(e);
            };
            Assert.True(painted("canvas") > painted("grid_main"));
        }

        /// <summary>
        /// AppInit's database step. LoginService.UpdateDatabase reads Res/sql.json through Application.GetResourceStream,
        /// which needs PresentationFramework (missing under Mono); so this runs its SQL as it does, through SQLiteHelper:
        /// a table whose stored CREATE matches sql.json (ignoring case) is kept, any other is dropped and made anew, a
        /// table no longer in sql.json is dropped, and expired FileCache rows are deleted.
        /// </summary>
        static void UpdateDatabase(JArray items)
        {
            var dt = SQLiteHelper.ExecuteDataTable("SELECT name,sql FROM sqlite_master WHERE type = 'table' AND name <> 'sqlite_sequence'");
            const string dropTable = "DROP TABLE IF EXISTS 'main'.'{0}';";
            foreach (var item in items)
            {
                var name = (string)item["name"];
                var sql = (string)item["sql"];
                var row = dt.Rows.Cast<DataRow>().FirstOrDefault(r => name.Equals((string)r["name"], StringComparison.OrdinalIgnoreCase));
                if (row != null && sql.Equals((string)row["sql"], StringComparison.OrdinalIgnoreCase)) continue;
                Assert.True(SQLiteHelper.ExecuteNonQuery(string.Format(dropTable, name) + sql).IsSucc, name);
            }
            foreach (DataRow row in dt.Rows)
                if (!items.Any(q => ((string)q["name"]).Equals((string)row["name"], StringComparison.OrdinalIgnoreCase)))
                    Assert.True(SQLiteHelper.ExecuteNonQuery(string.Format(dropTable, row["name"])).IsSucc);
            Assert.True(SQLiteHelper.ExecuteNonQuery($"DELETE FROM FileCache WHERE ExpireDate < '{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}'").IsSucc);
        }

        [Fact]
        public void UpdateDatabase_RunTwiceOnNewFile_SecondRunKeepsTheRows()
        {
            var items = JArray.Parse(File.ReadAllText(Path.Combine(Dir, "sql.json")));
            var file = Path.Combine(Path.GetTempPath(), "selvania-start-" + Guid.NewGuid().ToString("N") + ".db");
            var saved = SQLiteHelper.connectionString;
            SQLiteHelper.connectionString = "Data Source=" + file;
            try
            {
                UpdateDatabase(items);
                var names = SQLiteHelper.ExecuteDataTable("SELECT name FROM sqlite_master WHERE type = 'table' AND name <> 'sqlite_sequence'")
                    .Rows.Cast<DataRow>().Select(r => (string)r["name"]).OrderBy(n => n).ToList();
                Assert.Equal(items.Select(i => (string)i["name"]).OrderBy(n => n), names);
                Assert.True(SQLiteHelper.ExecuteNonQuery("CREATE TABLE Obsolete (Id INTEGER)").IsSucc);
                Assert.True(SQLiteHelper.ExecuteNonQuery("INSERT INTO LoginHistory (Account, Password) VALUES (@account, @password)", CommandType.Text,
                    new SQLiteParameter("@account", "13800000000"), new SQLiteParameter("@password", "123456")).IsSucc);

                UpdateDatabase(items);

                Assert.Equal(1L, Convert.ToInt64(SQLiteHelper.ExecuteScalar("SELECT COUNT(*) FROM LoginHistory WHERE Account = @account", CommandType.Text, new SQLiteParameter("@account", "13800000000"))));
                Assert.Equal(0L, Convert.ToInt64(SQLiteHelper.ExecuteScalar("SELECT COUNT(*) FROM sqlite_master WHERE name = 'Obsolete'")));
            }
            finally
            {
                SQLiteHelper.connectionString = saved;
                SQLiteConnection.ClearAllPools();
                File.Delete(file);
            }
        }
    }
}
