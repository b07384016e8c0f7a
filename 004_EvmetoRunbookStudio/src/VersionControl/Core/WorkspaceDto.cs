/*
 * Holds a workspace mapped through Newtonsoft.Json, with snake_case keys such as uuid and
 * is_private bound to properties. The string properties default to empty.
 */
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.VersionControl.Core
{
    public class WorkspaceDto
    {
        [JsonProperty("uuid")]
        public string Id { get; set; } = string.Empty;


        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;


        [JsonProperty("slug")]
        public string Slug { get; set; } = string.Empty;


        [JsonProperty("is_private")]
        public bool IsPrivate { get; set; }
    }
}
