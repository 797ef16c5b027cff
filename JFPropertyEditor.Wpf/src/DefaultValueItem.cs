/*
 * Holds a default-values file path and its button caption.
 */
namespace JFPropertyEditor.Wpf
{
    public class DefaultValueItem
    {
        public string ButtonText { get; set; } = "";
        public string FilePath { get; set; } = "";
    }
}
