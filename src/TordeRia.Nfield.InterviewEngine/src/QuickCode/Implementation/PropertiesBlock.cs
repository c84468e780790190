/*
 * Parses a single text argument into a key-value table through PropertiesHelper.SplitProperties
 * and answers lookups on it. GetValueByKey trims the key and returns an empty string on any miss.
 * ToString writes the table back as key:"value" pairs joined by commas.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	using TordeRia.Nfield.InterviewEngine.Helpers;

    /// <summary>
    /// Contains properties with values.
    /// This block MUST be evaluated by API, not by SEE interview engine.
    /// </summary>
	[BlockDefinition(BlockType.Properties)]
	internal sealed class PropertiesBlock : BlockBase, IPropertiesBlock
    {
        private Dictionary<string, string> _properties;

        public override BlockType BlockType
        {
            get { return BlockType.Properties; }
        }

		public string[] GetKeys()
		{
            return _properties.Keys.ToArray();
		}

        public string GetValueByKey(string key)
        {
            // Callers never get null: a missing table, an empty or blank key, or a key that is not
            // present all give an empty string.
            string value = string.Empty;

            if (_properties == null || string.IsNullOrEmpty(key))
            {
                return value;
            }

            // Surrounding spaces are dropped, so " a " looks up "a".
            string correctKey = key.Trim();

            if (!string.IsNullOrEmpty(correctKey))
            {
                // TryGetValue sets value to null on a miss, and the ?? below turns that back into
                // an empty string.
                _properties.TryGetValue(correctKey, out value);
            }

            return value ?? string.Empty;
        }

		protected override void ReadBlockContents(System.IO.Stream reader, IBlockFactory blockFactory, IArgumentFactory argumentFactory, IVariableFactory variableFactory)
        {
			// A non-text argument becomes null through as, so SplitProperties then receives null
			// text.
			ITextArgument arg = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory) as ITextArgument;
            
            _properties = PropertiesHelper.SplitProperties(arg?.Text);
        }

		public override string ToString()
		{
		    StringBuilder value = new StringBuilder();

            foreach (string key in _properties.Keys)
            {
                if (value.Length > 0)
                {
					value.Append(',');
                }

                // Example: keys a and b with values 1 and x produce a:"1",b:"x".
                value.Append(key + ":\"" + this.GetValueByKey(key) + "\"");
            }

		    return value.ToString();
		}
    }
}
