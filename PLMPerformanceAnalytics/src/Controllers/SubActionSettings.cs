using System.ComponentModel;
using System.Xml.Serialization;

namespace JF.PlmJobManager.JobServer.SubActions;

/// <summary>
/// The settings of one sub-action of the job manager's command-line tools, stored beside a job script as
/// "Name_#Action_#Subaction.xml" (root element SubActionSettings_cls, as the service reads it).
/// </summary>
[XmlRoot("SubActionSettings_cls")]
public class SubActionSettings
{
    [Description("The name of this sub-action.")]
    public string Name { get; set; } = "";

    [Description("The action of the command-line tools to run.")]
    public string Action { get; set; } = "";

    [Description("The sub-action of the action.")]
    public string Subaction { get; set; } = "";

    [Description("The parameters handed to the sub-action.")]
    [XmlArrayItem("Parameter")]
    public List<SubActionParameter> Parameters { get; set; } = new();

    public override string ToString() => $"{Name}: {Action} // {Subaction}";
}

/// <summary>
/// One name/value parameter of a sub-action.
/// </summary>
public class SubActionParameter
{
    public string Name { get; set; } = "";

    public string Value { get; set; } = "";

    public override string ToString() => $"{Name}={Value}";
}
