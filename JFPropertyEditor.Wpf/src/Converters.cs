/*
 * Two Catel value converters for XAML bindings. One maps an item count to Visibility, and the
 * other turns a collection into a summary text built from its count and element type name.
 */
using System;
using System.Collections;
using System.Text;
using System.Windows;
using Catel.MVVM.Converters;
using Catel.Reflection;

namespace JFPropertyEditor.Wpf
{
    public class CountToVisibilityConverter : ValueConverterBase
    {
        protected override object Convert(object value, Type targetType, object parameter)
        {
            // Only a boxed int above zero shows the element; null, zero and values of other types
            // all collapse it.
            if (value is int)
            {
                var count = (int)value;
                return count > 0 ? Visibility.Visible : Visibility.Collapsed;
            }

            return Visibility.Collapsed;
        }
    }

    public class CollectionToDisplayNameConverter : ValueConverterBase<IEnumerable, string>
    {
        /// <summary>
        /// Builds text such as "Collection of 3 [Person] elements". The count comes from IList or
        /// ICollection, and the element name from the first generic argument or else the first
        /// item's runtime type. A DisplayNameAttribute on that type replaces its name, and a
        /// sequence with neither count nor type gives "Collection of elements".
        /// </summary>
        protected override object Convert(IEnumerable value, Type targetType, object parameter)
        {
            if (value == null)
            {
                return "";
            }

            var type = value.GetType();
            var count = (value as IList)?.Count ?? (value as ICollection)?.Count;
            Type elementType = null;
            if (type.IsGenericType)
            {
                // For a generic type this is the first type argument, so for a two-argument type
                // such as a dictionary it is the key type.
                elementType = type.GenericTypeArguments[0];
            }
            else if (value is IList { Count: > 0 } list)
            {
                foreach (var item in list)
                {
                    elementType = item?.GetType();
                    break;
                }
            }
            else if (value is ICollection { Count: > 0 } coll)
            {
                foreach (var item in coll)
                {
                    elementType = item?.GetType();
                    break;
                }
            }

            var collName = "";

            if (elementType != null)
            {
                collName = elementType.Name;
                if (elementType.TryGetAttribute<System.ComponentModel.DisplayNameAttribute>(out var attribute))
                {
                    collName = attribute.DisplayName;
                }
            }

            var sb = new StringBuilder("Collection of");
            if (count.HasValue)
            {
                sb.Append(" ").Append(count.Value);
            }

            if (!string.IsNullOrEmpty(collName))
            {
                sb.Append(" [").Append(collName).Append("]");
            }

            sb.Append(" elements");
            return sb.ToString();
        }
    }
}
