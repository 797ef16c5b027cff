/*
 * Round-trips the public properties of TEntity marked with SerializedProperty to and from an XML
 * string. The constructor reflects over TEntity once and builds a map from element name to
 * property, optional target field and supported type. SerializeData writes one child element per
 * mapped property under a root named after the type plus "Properties", and DeserializeData reads
 * child elements back through the same map. Unknown elements are skipped, unparsable values fall
 * back to defaults, and other errors are swallowed unless a debugger is attached.
 */
using VALSALOR.Tools;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace PLMPerformanceAnalytics.Model
{
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	internal class SerializedPropertyAttribute : Attribute
	{
		/// <summary>
		/// When null, MappingDetails falls back to the property name as element name.
		/// </summary>
		public string? ElementName { get; set; }
		/// <summary>
		/// Names a field of TEntity that DeserializeData sets instead of the property; a name that
		/// matches no field makes GetTypeConfiguration throw.
		/// </summary>
		public string? DeserializeToFieldName { get; set; }
	}

	internal class SerializedPropertiesHandler<TEntity>
	{
		private readonly XmlWriterSettings writerSettings;
		private readonly string rootXmlElementName;
		private readonly IDictionary<string, MappingDetails> mappedProperties;

		public SerializedPropertiesHandler()
		{
			TypeConfiguration typeConfiguration = GetTypeConfiguration();
			rootXmlElementName = typeConfiguration.RootXmlElementName;
			mappedProperties = typeConfiguration.MappedProperties;
			writerSettings = new XmlWriterSettings {
				Indent = true,
				IndentChars = "  ",
				NewLineChars = "\r\n",
				OmitXmlDeclaration = true
			};
		}

		public string SerializeData(TEntity entity)
		{
#pragma warning disable CS8619 // Wegen .OfType<object>() darf geNULLtes object zurückgegeben werden.
			// Each mapped property becomes one element holding its value as content; a null value
			// yields an empty element.
			object?[] mappedValueElements = mappedProperties
				.Select(p => new XElement(p.Value.ElementName, p.Value.PropertyInfo.GetValue(entity)))
				.OfType<object?>()
				.ToArray();
#pragma warning restore CS8619
			XDocument document = new(
				new XElement(rootXmlElementName, mappedValueElements));
			using (StringWriter stringWriter = new()) {
				using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, writerSettings)) {
					document.WriteTo(xmlWriter);
				}
			}
			return document.ToString();
		}


		public void DeserializeData(TEntity entity, string? xml)
		{
			try {
				// Null, empty or rootless input leaves the entity unchanged.
				if (string.IsNullOrEmpty(xml)) { return; }
				XElement? root = XDocument.Parse(xml!).Root;
				if (root is null) { return; }
				foreach (XElement valueElement in root.Elements()) {
					// Matching uses the local name only, so a namespace prefix does not prevent
					// mapping; elements with no mapped name are ignored.
					if (mappedProperties.TryGetValue(valueElement.Name.LocalName, out MappingDetails mappingDetails)) {
						string valueString = valueElement.Value ?? "";
						object? convertValue = null;
						Type propertyType = mappingDetails.PropertyInfo.PropertyType;
						// Enum values match by name or number, ignoring case; a failed parse falls
						// back to the first value Enum.GetValues returns.
						if (propertyType.IsEnum && !Enum.TryParse(propertyType, valueString, true, out convertValue)) {
							convertValue = Enum.GetValues(propertyType).Cast<object>().FirstOrDefault();
						}
						// Each parse failure yields the type's default, or null for nullable
						// types, so a bad value never throws; floats use the invariant culture, so
						// "1.5" reads as 1.5 under any locale.
						if (convertValue == null) {
							convertValue = mappingDetails.SupportedType switch {
								SupportedType.String => valueString,
								SupportedType.Boolean => bool.TryParse(valueString, out bool boolValue) ? boolValue : false,
								SupportedType.Int => int.TryParse(valueString, out int intValue) ? intValue : 0,
								SupportedType.Float => float.TryParse(valueString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float floatValue) ? floatValue : 0f,
								SupportedType.NullableFloat => float.TryParse(valueString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float floatValue) ? floatValue : null,
								SupportedType.Guid => Guid.TryParse(valueString, out Guid guidValue) ? guidValue : Guid.Empty,
								SupportedType.NullableGuid => Guid.TryParse(valueString, out Guid guidValue) ? guidValue : null,
								SupportedType.TimeSpan => ParseTimeSpan(valueString),
								SupportedType.UtcDateTime => UtcDateTime.TryParse(valueString, out UtcDateTime value) ? value : UtcDateTime.MinValue,
								SupportedType.NullableUtcDateTime => UtcDateTime.TryParse(valueString, out UtcDateTime value) ? value : null,
								_ => throw new NotSupportedException($"The property type {mappingDetails.PropertyInfo.PropertyType.FullName} mapped to property {mappingDetails.PropertyInfo.Name} on entity {entity!.GetType().Name} is not supported for xml serialization."),
							};
						}
						// A configured field is written directly, bypassing the property setter.
						if (mappingDetails.DeserializeToFieldInfo == null) {
							mappingDetails.PropertyInfo.SetValue(entity, convertValue);
						} else {
							mappingDetails.DeserializeToFieldInfo.SetValue(entity, convertValue);
						}
					}
				}
			} catch (Exception) {
				// Any failure, including an unsupported property type, stops processing of later
				// elements while values already set stay set; the exception surfaces only under a
				// debugger.
				if (System.Diagnostics.Debugger.IsAttached) { throw; }
			}
		}

		/// <summary>
		/// Tries TimeSpan's own format such as 01:30:00 first, then the ISO 8601 duration form
		/// XmlConvert reads, such as PT1H30M; if both fail the result is zero.
		/// </summary>
		private static TimeSpan ParseTimeSpan(string valueString)
		{
			if (TimeSpan.TryParse(valueString, out TimeSpan timeSpanValue)) { return timeSpanValue; }
			try { return XmlConvert.ToTimeSpan(valueString); } catch (Exception ex) when (ex is FormatException or OverflowException) { return TimeSpan.Zero; }
		}

		private static TypeConfiguration GetTypeConfiguration()
		{
			Type type = typeof(TEntity);
			// E.g. a TEntity named Widget gives the root element WidgetProperties.
			string propertiesMemberName = type.Name + "Properties";
			FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

			List<MappingDetails> mappedProperties = [];
			// Only public instance properties are scanned, while the field list includes
			// non-public fields so private backing fields can be named as targets.
			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public)) {
				SerializedPropertyAttribute? attrib = (from x in property.GetCustomAttributes<SerializedPropertyAttribute>()
													   select x).FirstOrDefault();
				if (attrib is not null) {
					FieldInfo? deserializeToField = null;
					if (!string.IsNullOrEmpty(attrib.DeserializeToFieldName)) {
						deserializeToField = fields.FirstOrDefault(x => x.Name == attrib.DeserializeToFieldName);
						if (deserializeToField == null) { throw new InvalidOperationException("The configured deserialization field " + attrib.DeserializeToFieldName + " does not exist on type " + typeof(TEntity).Name); }
					}
					// ElementName may be null here; MappingDetails substitutes the property name.
					MappingDetails mappingDetails = new(property, attrib.ElementName!, deserializeToField);
					mappedProperties.Add(mappingDetails);
				}
			}
			return new TypeConfiguration(propertiesMemberName!, mappedProperties);
		}

		private class TypeConfiguration
		{
			public TypeConfiguration(string rootXmlElementName, IEnumerable<MappingDetails> mappedProperties)
			{
				RootXmlElementName = rootXmlElementName;
				// Two properties with the same element name make ToDictionary throw, so the
				// handler cannot be constructed for that type.
				MappedProperties = mappedProperties.ToDictionary(x => x.ElementName, x => x);
			}
			public string RootXmlElementName { get; }
			public IDictionary<string, MappingDetails> MappedProperties { get; }
		}

		private class MappingDetails
		{
			public MappingDetails(PropertyInfo propertyInfo, string elementName, FieldInfo? deserializeToFieldInfo)
			{
				ElementName = elementName ?? propertyInfo.Name;
				PropertyInfo = propertyInfo;
				DeserializeToFieldInfo = deserializeToFieldInfo;
				// A type not listed keeps Unsupported, the enum's default; enum properties are
				// converted in DeserializeData before the switch is reached, and SerializeData
				// does not consult this value.
				if (propertyInfo.PropertyType == typeof(string)) { SupportedType = SupportedType.String; }
				if (propertyInfo.PropertyType == typeof(bool)) { SupportedType = SupportedType.Boolean; }
				if (propertyInfo.PropertyType == typeof(int)) { SupportedType = SupportedType.Int; }
				if (propertyInfo.PropertyType == typeof(float)) { SupportedType = SupportedType.Float; }
				if (propertyInfo.PropertyType == typeof(float?)) { SupportedType = SupportedType.NullableFloat; }
				if (propertyInfo.PropertyType == typeof(Guid)) { SupportedType = SupportedType.Guid; }
				if (propertyInfo.PropertyType == typeof(Guid?)) { SupportedType = SupportedType.NullableGuid; }
				if (propertyInfo.PropertyType == typeof(TimeSpan)) { SupportedType = SupportedType.TimeSpan; }
				if (propertyInfo.PropertyType == typeof(UtcDateTime)) { SupportedType = SupportedType.UtcDateTime; }
				if (propertyInfo.PropertyType == typeof(UtcDateTime?)) { SupportedType = SupportedType.NullableUtcDateTime; }
			}

			public string ElementName { get; }
			public PropertyInfo PropertyInfo { get; }
			public FieldInfo? DeserializeToFieldInfo { get; }
			public SupportedType SupportedType { get; }
		}

		/// <summary>
		/// Unsupported comes first so that it is the default value for an unmatched property type.
		/// </summary>
		private enum SupportedType
		{
			Unsupported,
			String,
			Boolean,
			Int,
			Float,
			NullableFloat,
			Guid,
			NullableGuid,
			TimeSpan,
			UtcDateTime,
			NullableUtcDateTime,
		}
	}
}
