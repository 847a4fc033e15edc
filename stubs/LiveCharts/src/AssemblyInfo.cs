// Stand-in for LiveCharts / LiveCharts.Wpf, written from its one caller (MelveLor View/Controls/ProgressRound):
// ChartValues<ObservableValue>, ObservableValue, PieChart (InnerRadius), Chart.DisableAnimations, and the
// PieSeries / SeriesCollection a pie needs to show those values.
using System.Reflection;

[assembly: AssemblyTitle("LiveCharts.Wpf (stand-in)")]
[assembly: AssemblyVersion("0.9.7.0")]
