// Stand-in for the Branch deep-link SDK's content object: what a link points at, with its metadata.
using System.Collections.Generic;
using System.Text.Json;

public class BranchUniversalObject
{
    public string canonicalIdentifier;
    public ContentIndexMode contentIndexMode;
    public Dictionary<string, string> metadata = new Dictionary<string, string>();

    public string ToJsonString()
    {
        Dictionary<string, object> json = new Dictionary<string, object>();
        json.Add("canonicalIdentifier", canonicalIdentifier);
        json.Add("contentIndexMode", (int)contentIndexMode);
        json.Add("metadata", metadata);
        return JsonSerializer.Serialize(json);
    }
}
