/*
 * Radio button carrying a string Key beside its label, so code can identify the choice without
 * relying on display text.
 */
using ZenbeLio.Agg.UI;

namespace ZenbeLio.MatterControl.Plugins.CloudServices
{
	public class KeyedRadioButton : RadioButton
	{
		public string Key;

		public KeyedRadioButton(string label, string key, int fontSize = 12)
			: base(label, fontSize)
		{
			this.Key = key;
		}
	}
}
