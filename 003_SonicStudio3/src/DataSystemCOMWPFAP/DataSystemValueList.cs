/*
 * Observable collection of value names, used as the ValueList attached property.
 */
using System.Collections.ObjectModel;

namespace DataSystemCOMWPFAP
{
	public class DataSystemValueList : ObservableCollection<DataSystemValue>
	{
	}
}
