// Stand-in for the Branch deep-link SDK's link properties: the feature a link was made for and its control parameters.
using System.Collections.Generic;
using System.Text.Json;

public class BranchLinkProperties
{
    public string feature;
    public Dictionary<string, string> controlParams = new Dictionary<string, string>();

    public string ToJsonString()
    {
        Dictionary<string, object> json = new Dictionary<string, object>();
        json.Add("feature", feature);
        json.Add("controlParams", controlParams);
        return JsonSerializer.Serialize(json);
    }
}
