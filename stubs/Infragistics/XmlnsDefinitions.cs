// Stand-in for the Infragistics assemblies' XAML namespace mappings.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.infragistics.com/xaml", "Infragistics.Controls.Editors")]
