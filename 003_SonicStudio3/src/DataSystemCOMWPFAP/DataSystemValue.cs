/*
 * Holds one value item name for a DataSystemValueList, creatable from XAML with an empty name.
 */
using DataSystemCOMWPFAP;

namespace DataSystemCOMWPFAP
{
	public class DataSystemValue
	{
		public string ValueName
		{
			get;
			set;
		}

		public DataSystemValue()
		{
			ValueName = "";
		}

		public DataSystemValue(string valueName)
		{
			ValueName = valueName;
		}

	}
}
