/*
 * Finds embedded SQL scripts under this namespace and parses each resource name into indexes,
 * names, kind and action. The parsed scripts are sorted into execution order, and their text can
 * be read back. A name that breaks the pattern, or carries an unknown action, throws, so one such
 * resource stops the whole listing. The sorted array is built once and cached in a static field.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using Valsalor.Library.Extensions.Core;

namespace PLMPerformanceAnalytics.Data.Schema;

internal static class Resources
{
   internal readonly struct ResourceName
   {
      internal static ResourceName Parse(string fullQualifiedRessourceName)
      {
         // Example: "PLMPerformanceAnalytics.Data.Schema.01_Tables.02_Events.Table.Create.sql"
         // parses to category 1 "Tables", no object folder, object 2 "Events", kind "Table",
         // action "Create". Dashes or underscores may come before each index, at least one must
         // separate index and name, and the optional middle segment is an object folder.
         Match regexMatch = Regex.Match(fullQualifiedRessourceName, @"^PLMPerformanceAnalytics\.Data\.Schema\.[-_]*?(?<categoryFolderIndex>\d+)[-_]+(?<categoryFolderName>\w+)(\.[-_]*?(?<objectFolderIndex>\d+)[-_]+(?<objectFolderName>\w+))?\.[-_]*?(?<objectIndex>\d+)[-_]+(?<objectName>\w+)\.(?<objectKind>\w+)\.(?<action>\w+)\.(?<extension>sql)$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline);
         if (!regexMatch.Success)
            throw new Exception("Resource did not match pattern: " + fullQualifiedRessourceName);

         // The action part must match a ResourceAction member name, ignoring case.
         if (!Enum.TryParse(regexMatch.Groups["action"].Value, ignoreCase: true, out ResourceAction action))
            throw new InvalidOperationException("Failed to parse unknown sql script action \"" + regexMatch.Groups["action"].Value + "\".");

         return new ResourceName
         {
            FullQualifiedRessourceName = fullQualifiedRessourceName,
            CategoryFolderIndex = int.Parse(regexMatch.Groups["categoryFolderIndex"].Value),
            CategoryFolderName = regexMatch.Groups["categoryFolderName"].Value,
            ObjectFolderIndex = regexMatch.Groups["objectFolderIndex"].Success ? int.Parse(regexMatch.Groups["objectFolderIndex"].Value) : -1,
            ObjectFolderName = regexMatch.Groups["objectFolderName"].Value,
            ObjectIndex = int.Parse(regexMatch.Groups["objectIndex"].Value),
            ObjectName = regexMatch.Groups["objectName"].Value,
            ObjectKind = regexMatch.Groups["objectKind"].Value,
            Action = action,
            Extension = regexMatch.Groups["extension"].Value,
         };
      }

      public string FullQualifiedRessourceName { get; init; }
      public int CategoryFolderIndex { get; init; }
      public string CategoryFolderName { get; init; }
      public int ObjectFolderIndex { get; init; }
      public string ObjectFolderName { get; init; }

      public int ObjectIndex { get; init; }
      public string ObjectName { get; init; }
      public string ObjectKind { get; init; }

      /// <summary>
      /// This is the enum's ordinal, so the member order of ResourceAction is the order in which
      /// whole groups of scripts run.
      /// </summary>
      public int ActionIndex => (int)Action;

      public ResourceAction Action { get; init; }

#pragma warning disable IDE1006 // Naming Styles
      public string Extension { get; init; }
#pragma warning restore IDE1006 // Naming Styles
   }

   /// <summary>
   /// Reordering or inserting members changes script execution order through ActionIndex.
   /// </summary>
   public enum ResourceAction
   {
      Create,
      CreateOrUpdate,
      Initialize,
      ModifySchema,
      PrepareMigration,
      Migrate
   }

   private static ResourceName[]? allResourceNames;
   public static ResourceName[] GetAllResourceNamesInProperExecutionOrder()
   {
      if (allResourceNames != null)
         return allResourceNames;

      // Sorting is by action first, then category, object folder and object index. So every Create
      // script runs before any CreateOrUpdate script, whatever its folder. Ties keep the order
      // from GetManifestResourceNames, since OrderBy is stable.
      return allResourceNames = typeof(Resources).Assembly.GetManifestResourceNames()
         .Where(x => x.StartsWith(typeof(Resources).Namespace!))
         .Select(ResourceName.Parse)
         .OrderBy(x => x.ActionIndex)
         .ThenBy(x => x.CategoryFolderIndex)
         .ThenBy(x => x.ObjectFolderIndex)
         .ThenBy(x => x.ObjectIndex)
         .ToArray();
   }

   /// <summary>
   /// Returns an empty string when the extension finds no text for the name.
   /// </summary>
   public static string GetResourceString(ResourceName resourceName) => typeof(Resources).GetEmbeddedResourceString(resourceName.FullQualifiedRessourceName) ?? "";
}
