// Stand-in for Windows' WMI (System.Management), which does not run off Windows. It answers the
// one query this game makes, "Select * from Win32_ComputerSystem", with one object whose
// "NumberOfLogicalProcessors" is this machine's logical processor count.
using System;
using System.Collections.Generic;

namespace System.Management
{
	public class ManagementBaseObject
	{
		private readonly Dictionary<string, object> mProperties;

		public ManagementBaseObject(Dictionary<string, object> properties)
		{
			mProperties = properties;
		}

		public object this[string propertyName] { get { return mProperties[propertyName]; } }
	}

	public class ManagementObjectSearcher
	{
		private readonly string mQuery;

		public ManagementObjectSearcher(string queryString)
		{
			mQuery = queryString;
		}

		public ManagementBaseObject[] Get()
		{
			if (mQuery.IndexOf("Win32_ComputerSystem", StringComparison.OrdinalIgnoreCase) < 0)
				throw new NotSupportedException("Only Win32_ComputerSystem is answered: " + mQuery);
			return new ManagementBaseObject[]
			{
				new ManagementBaseObject(new Dictionary<string, object> { { "NumberOfLogicalProcessors", Environment.ProcessorCount } })
			};
		}
	}
}
