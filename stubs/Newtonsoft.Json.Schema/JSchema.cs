// Stand-in for the part of Newtonsoft.Json.Schema (AGPL, not used) that App.Main calls:
// JSchema.Parse and JToken.IsValid. The validation itself is done by the NJsonSchema package.
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json.Schema
{
    public class JSchema
    {
        internal NJsonSchema.JsonSchema Schema { get; }

        private JSchema(NJsonSchema.JsonSchema schema)
        {
            Schema = schema;
        }

        public static JSchema Parse(string json)
        {
            return new JSchema(NJsonSchema.JsonSchema.FromJsonAsync(json).GetAwaiter().GetResult());
        }
    }

    public static class SchemaExtensions
    {
        public static bool IsValid(this JToken source, JSchema schema, out IList<string> errorMessages)
        {
            errorMessages = schema.Schema.Validate(source).Select(error => error.ToString()).ToList();
            return errorMessages.Count == 0;
        }
    }
}
