// Replacement for SharpConfig's Setting: one key = value line; the raw text is kept as written.
using System;
using System.Globalization;

namespace SharpConfig
{
	public class Setting
	{
		public Setting(string name, string rawValue = "")
		{
			Name = name;
			RawValue = rawValue ?? "";
		}

		public string Name { get; }

		public string RawValue { get; private set; }

		public string StringValue => RawValue;

		/// <summary>1/0 or true/false; an empty value is false.</summary>
		public bool BoolValue
		{
			get
			{
				var value = RawValue.Trim();
				if (value == "" || value == "0" || value.Equals("false", StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}

				if (value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}

				throw new FormatException($"{Name}: '{RawValue}' is no bool");
			}
		}

		public float FloatValue => float.Parse(RawValue.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);

		/// <summary>Numbers in invariant form, bools as 1 or 0.</summary>
		public void SetValue(object value)
		{
			RawValue = value switch
			{
				bool b => b ? "1" : "0",
				IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
				null => "",
				_ => value.ToString(),
			};
		}
	}
}
