/*
 * Defines the JSON document for a metric data export: header, original metric series, time zones,
 * network routes, job clients, column definitions and metric rows. Every read and write goes
 * through one shared option set that indents output, omits null properties and allows NaN and
 * Infinity as named literals.
 */
using PLMPerformanceAnalytics.Model.Configuration;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PLMPerformanceAnalytics.Data.Export
{
	public class DataExportModel
	{
		public class MetricExportColumnDefinitions
		{
			public string? Time { get; set; }
			public List<string>? Metric { get; set; }
			public List<string>? PingResults { get; set; }
		}

		private static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions
		{
			WriteIndented = true,
			DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
			NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
		};

		public static DataExportModel? FromJson(string json)
		{
			// Uses the same options as ReadJson, so named floating literals such as NaN
			// written by WriteJson are accepted here.
			return JsonSerializer.Deserialize<DataExportModel>(json, SerializerOptions);
		}

		/// <summary>
		/// Serializes into a memory stream, then rewinds it before reading; without the Seek the
		/// reader would start at the end and return an empty string.
		/// </summary>
		public async Task<string> ToJson()
		{
			using var stream = new MemoryStream();

			await WriteJson(stream);
			stream.Seek(0, SeekOrigin.Begin);
			using var reader = new StreamReader(stream);
			return await reader.ReadToEndAsync();
		}

		/// <summary>
		/// Returns null when the stream holds a JSON null; the stream is neither rewound nor
		/// disposed here, so the caller keeps ownership of it.
		/// </summary>
		public static async Task<DataExportModel?> ReadJson(Stream stream)
		{
			return await JsonSerializer.DeserializeAsync<DataExportModel>(stream, SerializerOptions);
		}

		public async Task WriteJson(Stream stream)
		{
			await JsonSerializer.SerializeAsync(stream, this, SerializerOptions, default(CancellationToken));
		}

		/// <summary>
		/// The initializers keep every section non-null on a freshly constructed model, so an empty
		/// export still writes each section instead of omitting it.
		/// </summary>
		public ExportTypes.ExportHeader ExportHeader { get; set; } = new ExportTypes.ExportHeader();

		public MetricSerie OriginalMetricSerie { get; set; } = new MetricSerie(Guid.Empty);

		public List<ExportTypes.ExportTimeZone> TimeZones { get; set; } = new List<ExportTypes.ExportTimeZone>();
		public List<ExportTypes.ExportRoute> NetworkRoutes { get; set; } = new List<ExportTypes.ExportRoute>();
		public List<ExportTypes.ExportJobClient> JobClients { get; set; } = new List<ExportTypes.ExportJobClient>();

		public MetricExportColumnDefinitions ColumnDefinitions { get; set; } = new MetricExportColumnDefinitions();

		[JsonConverter(typeof(NoIndentationConverter))]
		public List<ExportTypes.ExportMetric> Metrics { get; set; } = new List<ExportTypes.ExportMetric>();
	}
}
