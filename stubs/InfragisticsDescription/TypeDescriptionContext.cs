// Stand-in for the vendor's Infragistics.Controls.Description.TypeDescriptionContext, the context the
// description metadata classes register with. Their Register methods register nothing, so it holds nothing.
namespace Infragistics.Controls.Description
{
    public class TypeDescriptionContext
    {
    }
}
