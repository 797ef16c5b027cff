/*
 * Fluent options carrying an instance name, a measurement profile id and DatabaseAccessOptions
 * (transaction and execution mode). The With methods change this instance and return it. Default
 * is one shared, lazily created instance, so a With call on it affects every later user of
 * Default. Async() and Synchronously() return fresh instances.
 */
using System.Data;
using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.Model.Configuration;

namespace PLMPerformanceAnalytics.Data
{
   public class SettingsOptions
   {
      private string? instanceName;
      public string InstanceName
      {
         // An unset name reads as an empty string.
         get => instanceName ?? "";
         private set => instanceName = value;
      }

      /// <summary>
      /// Guid.Empty means no profile was chosen.
      /// </summary>
      public Guid MeasurementProfileId { get; private set; } = Guid.Empty;

      private static SettingsOptions? defaultOptions;

      public DatabaseAccessOptions DatabaseAccessOptions { get; }

      protected SettingsOptions(IDbTransaction? transaction, ExecutionMode executionMode)
      {
         DatabaseAccessOptions = new DatabaseAccessOptions(transaction, executionMode);
      }

      public static SettingsOptions Default => defaultOptions ??= new SettingsOptions(transaction: null, ExecutionMode.Async);

      public static SettingsOptions Async() => new SettingsOptions(transaction: null, ExecutionMode.Async);

      public static SettingsOptions Synchronously() => new SettingsOptions(transaction: null, ExecutionMode.Synchronously);

      public SettingsOptions With(IDbTransaction? transaction)
      {
         // Sets the transaction on the existing DatabaseAccessOptions object rather than making a
         // new one.
         DatabaseAccessOptions.Transaction = transaction;

         return this;
      }

      public SettingsOptions WithInstanceName(string instanceName)
      {
         this.instanceName = instanceName;

         return this;
      }

      public SettingsOptions With(MeasurementProfile measurementProfile)
      {
         // Keeps only the profile's id, not the profile object.
         MeasurementProfileId = measurementProfile.Id;

         return this;
      }

      public SettingsOptions WithMeasurementProfileId(Guid measurementProfileId)
      {
         MeasurementProfileId = measurementProfileId;

         return this;
      }
   }
}
