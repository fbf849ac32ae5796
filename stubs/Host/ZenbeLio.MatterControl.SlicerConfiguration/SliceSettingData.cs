// Plain stand-in for the host application's SliceSettingData: how one setting is named, typed and shown.
using System.Collections.Generic;

namespace ZenbeLio.MatterControl.SlicerConfiguration
{
	public class SliceSettingData
	{
		public enum DataEditTypes
		{
			INT,
			POSITIVE_INT,
			DOUBLE,
			POSITIVE_DOUBLE,
			FLOAT,
			PERCENT_OR_MM,
			CHECK_BOX,
			TOGGLE,
			DROPLIST,
			EXTRUDER_NUMBER,
			ARRAY_INT_STRING,
			MULTI_LINE_TEXT
		}

		public string SlicerConfigName { get; set; }

		public string PresentationName { get; set; }

		public bool ShowAsOverride { get; set; }

		public string DefaultValue { get; set; }

		public string HelpText { get; set; }

		public string Units { get; set; }

		public DataEditTypes DataEditType { get; set; }

		public List<(string Name, string Value)> DropDownListValue { get; } = new List<(string Name, string Value)>();
	}
}
