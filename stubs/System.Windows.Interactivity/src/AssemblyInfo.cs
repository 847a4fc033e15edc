// Stand-in for System.Windows.Interactivity (Blend SDK), written from its callers in this repository:
// AppMain.xaml puts one behavior into <i:Interaction.Behaviors> on a Grid.
using System.Reflection;
using System.Windows.Markup;

[assembly: AssemblyTitle("System.Windows.Interactivity (stand-in)")]
[assembly: AssemblyVersion("4.5.0.0")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/expression/2010/interactivity", "i")]
