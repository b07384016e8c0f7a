/*
 * Name and value pair for a webhook, keyed by an integer Id; the pair is set only through the
 * constructor, and ToString shows just the name.
 */
namespace Evmeto.RunbookStudio.Models.Automation
{

    public sealed class WebhookParameter
    {
        public WebhookParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public int Id { get; set; }

        public string Name { get; private set; }

        public string Value { get; private set; }

        public override string ToString() => Name;
    }
}
