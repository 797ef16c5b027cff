// Stand-in for the vendor's Infragistics.Controls.Charts.DataAnnotationInfo, an entry of the label and
// shape point lists of a DataAnnotationItem. Its members belong to the chart engine, which is not rebuilt.
namespace Infragistics.Controls.Charts
{
    public class DataAnnotationInfo
    {
    }
}
