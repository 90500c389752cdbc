/*
 * Reads hardware identifiers through WMI classes and keeps each result in a static field, so each
 * query runs only until its flag is set. Each Get method checks its boolean flag first and, once
 * it is set, returns the stored string without querying WMI again. Exceptions from WMI are caught
 * in the Get methods and turned into a fallback string instead of propagating. GetBiosSerial
 * leaves the query itself to ReadBiosSerial. GetProcessorOrBoardSerial and GetMotherboardId both
 * match baseboard entries against processor MaxClockSpeed values.
 */
using System;
using System.Collections;
using System.Management;

namespace Configuration
{
	internal sealed partial class DeviceInfoReader
	{
		
		/// <summary>
		/// Returns the UUID of the first Win32_ComputerSystemProduct instance that yields a
		/// non-empty value, keeping only the text after the last backslash. The result is cached,
		/// and "" is returned when nothing qualifies or the query throws.
		/// </summary>
		private static string GetDeviceId()
		{
			if (!DeviceInfoReader.isDeviceIdCached)
			{
				// The flag is set before the query runs, so a failing query is not retried on
				// later calls and the cached fallback is returned instead.
				DeviceInfoReader.isDeviceIdCached = true;
				try
				{
					
					string uuid = string.Empty;
					ManagementClass managementClass = new ManagementClass("Win32_ComputerSystemProduct");
					ManagementObjectCollection managementObjectCollection = managementClass.GetInstances();
					using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = managementObjectCollection.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							ManagementObject managementObject = (ManagementObject)enumerator.Current;
							// An exception while reading one instance's properties is swallowed,
							// and the loop moves on to the next instance.
							try
							{
								if (string.Compare(uuid, string.Empty) == 0)
								{
									if (managementObject["UUID"] == null)
									{
										continue;
									}
									uuid = managementObject["UUID"].ToString();
									if (uuid.Length > 0 && uuid.IndexOf("") >= 0)
									{
										uuid = "";
									}
									// An instance whose Vendor is "Microsoft Corporation" has its
									// UUID discarded, so the loop keeps looking at further
									// instances.
									if (managementObject["Vendor"] != null)
									{
										if (managementObject["Vendor"].ToString() == "Microsoft Corporation")
										{
											uuid = "";
										}
									}
									// The first non-empty UUID ends the search, and later
									// instances are ignored.
									if (uuid.Length != 0)
									{
										break;
									}
									uuid = string.Empty;
								}
							}
							catch
							{
							}
						}
					}
					if (string.Compare(uuid, string.Empty) == 0)
					{
						uuid = "";
					}
					DeviceInfoReader.deviceId = uuid;
					// Only the last backslash-separated segment is kept. For example, "A\B\C"
					// splits into three parts and becomes "C", while a value with no backslash is
					// kept whole.
					if (DeviceInfoReader.deviceId.Length > 0)
					{
						string[] array = DeviceInfoReader.deviceId.Split(new char[]
						{
							'\\'
						});
						DeviceInfoReader.deviceId = array[array.Length - 1];
					}
				}
				catch
				{
					DeviceInfoReader.deviceId = "";
				}
			}
			return DeviceInfoReader.deviceId;
		}
		
		private static string GetProcessorOrBoardSerial()
		{
			// The flag is set before any query, so even a run that finds nothing is not repeated.
			if (DeviceInfoReader.isProcessorOrBoardSerialCached)
			{
				return DeviceInfoReader.processorOrBoardSerial;
			}
			DeviceInfoReader.isProcessorOrBoardSerialCached = true;
			try
			{
				ArrayList arrayList = new ArrayList();
				ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor");
				using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = managementObjectSearcher.Get().GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						ManagementObject managementObject = (ManagementObject)enumerator.Current;
						// Processors with no MaxClockSpeed or Vendor are skipped, as are those
						// whose Vendor is "Microsoft Corporation".
						if (managementObject["MaxClockSpeed"] == null || managementObject["Vendor"] == null)
						{
							continue;
						}
						if (managementObject["Vendor"].ToString() == "Microsoft Corporation")
						{
							continue;
						}
						bool isCandidate = true;
						if (managementObject["UniqueId"] != null && managementObject["UniqueId"].ToString() == "")
						{
							isCandidate = false;
						}
						if (!isCandidate)
						{
							continue;
						}
						object serial = managementObject["SerialNumber"];
						// A processor serial is accepted only if it is non-blank after trimming
						// and does not start with the character "3". The empty check comes first,
						// so Substring never runs on an empty string. An accepted serial is
						// returned trimmed, with its hyphens kept.
						if (serial != null && serial.ToString().Trim() != string.Empty && serial.ToString().Substring(0, 1) != "3")
						{
							DeviceInfoReader.processorOrBoardSerial = serial.ToString().Trim();
							return DeviceInfoReader.processorOrBoardSerial;
						}
						// A processor without an accepted serial adds its MaxClockSpeed string as
						// a key for the baseboard search below.
						arrayList.Add(managementObject["MaxClockSpeed"].ToString());
					}
				}
				managementObjectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
				ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get();
				// The keys are tried in processor order, and every baseboard is scanned for each
				// one. For example, two processors both at "2400" give the list ["2400","2400"],
				// and the baseboards are scanned twice.
				foreach (string clockSpeed in arrayList)
				{
					using (ManagementObjectCollection.ManagementObjectEnumerator enumerator2 = managementObjectCollection.GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							ManagementObject managementObject2 = (ManagementObject)enumerator2.Current;
							// A baseboard matches only when its Product text equals the current
							// MaxClockSpeed string and it has a SerialNumber.
							if (managementObject2["Product"] == null || managementObject2["Product"].ToString() != clockSpeed || managementObject2["SerialNumber"] == null)
							{
								continue;
							}
							object serial = managementObject2["SerialNumber"];
							if (serial.ToString() == string.Empty || serial.ToString().Substring(0, 1) == "3")
							{
								// An empty serial, or one that starts with "3", abandons this key
								// and moves on to the next MaxClockSpeed value.
								break;
							}
							// Unlike GetMotherboardId, the baseboard serial has its hyphens
							// removed here, so "AB-12" becomes "AB12".
							DeviceInfoReader.processorOrBoardSerial = serial.ToString().Trim().Replace("-", "");
							return DeviceInfoReader.processorOrBoardSerial;
						}
					}
				}
			}
			catch
			{
				DeviceInfoReader.processorOrBoardSerial = "";
			}
			return "";
		}
		
		private static string GetBiosSerial()
		{
			
			// Any exception from ReadBiosSerial is cached as the text "NoBoardSerial" rather than
			// "", so callers can tell a failed read from an empty serial.
			if (!DeviceInfoReader.isBiosSerialCached)
			{
				DeviceInfoReader.isBiosSerialCached = true;
				try
				{
					DeviceInfoReader.biosSerial = DeviceInfoReader.ReadBiosSerial();
				}
				catch
				{
					DeviceInfoReader.biosSerial = "NoBoardSerial";
				}
			}
			return DeviceInfoReader.biosSerial;
		}
		
		private static string GetMotherboardId()
		{
			// This follows the same processor-to-baseboard matching as GetProcessorOrBoardSerial,
			// without the processor serial check. The matched serial is trimmed but keeps its hyphens.
			if (DeviceInfoReader.isMotherboardIdCached)
			{
				return DeviceInfoReader.motherboardId;
			}
			DeviceInfoReader.isMotherboardIdCached = true;
			try
			{
				
				ArrayList arrayList = new ArrayList();
				using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = new ManagementObjectSearcher("SELECT * FROM Win32_Processor").Get().GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						ManagementObject managementObject = (ManagementObject)enumerator.Current;
						if (managementObject["MaxClockSpeed"] != null && managementObject["Vendor"] != null && managementObject["Vendor"].ToString() != "Microsoft Corporation")
						{
							arrayList.Add(managementObject["MaxClockSpeed"].ToString());
						}
					}
				}
				ManagementObjectCollection managementObjectCollection = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard").Get();
				foreach (string clockSpeed in arrayList)
				{
					using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = managementObjectCollection.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							ManagementObject managementObject = (ManagementObject)enumerator.Current;
							if (managementObject["Product"] == null || managementObject["Product"].ToString() != clockSpeed || managementObject["SerialNumber"] == null)
							{
								continue;
							}
							object serial = managementObject["SerialNumber"];
							// The Substring check runs only after the empty check, so it never
							// sees an empty string.
							if (serial.ToString() == string.Empty || serial.ToString().Substring(0, 1) == "3")
							{
								break;
							}
							DeviceInfoReader.motherboardId = serial.ToString().Trim();
							return DeviceInfoReader.motherboardId;
						}
					}
				}
			}
			catch
			{
				DeviceInfoReader.motherboardId = "";
			}
			return "";
		}
		
		private static string GetProcessorId()
		{
			// Here the flag is set only after the try block, but because the catch swallows
			// everything, it is still set once the first attempt ends.
			if (!DeviceInfoReader.isProcessorIdCached)
			{
				try
				{
					string id = string.Empty;
					ManagementClass managementClass = new ManagementClass("Win32_Processor");
					ManagementObjectCollection managementObjectCollection = managementClass.GetInstances();
					using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = managementObjectCollection.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							ManagementObject managementObject = (ManagementObject)enumerator.Current;
							if (string.Compare(id, string.Empty) == 0)
							{
								try
								{
									// A missing ProcessorId property throws on ToString(). The
									// inner catch swallows that, and the loop tries the next
									// processor.
									id = managementObject["ProcessorId"].ToString();
									if (id.Length != 0)
									{
										break;
									}
									id = string.Empty;
								}
								catch
								{
								}
							}
						}
					}
					DeviceInfoReader.processorId = id;
				}
				catch
				{
				}
				DeviceInfoReader.isProcessorIdCached = true;
			}
			if (string.Compare(DeviceInfoReader.processorId, string.Empty) == 0)
			{
				DeviceInfoReader.processorId = "";
			}
			return DeviceInfoReader.processorId;
		}
		
		/// <summary>
		/// Returns the trimmed SerialNumber of the first Win32_BIOS instance, or "" when there is
		/// none. A failed read is left to GetBiosSerial's catch.
		/// </summary>
		private static string ReadBiosSerial()
		{
			using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = new ManagementObjectSearcher("SELECT * FROM Win32_BIOS").Get().GetEnumerator())
			{
				if (enumerator.MoveNext())
				{
					return ((ManagementObject)enumerator.Current)["SerialNumber"].ToString().Trim();
				}
			}
			return "";
		}
		
		/// <summary>
		/// Each flag/value pair caches one Get method. The value is meaningful only after its flag
		/// has been set.
		/// </summary>
		private static bool isDeviceIdCached;
		private static string deviceId;
		private static bool isProcessorOrBoardSerialCached;
		private static string processorOrBoardSerial;
		private static bool isBiosSerialCached;
		private static string biosSerial;
		private static bool isMotherboardIdCached;
		private static string motherboardId;
		private static bool isProcessorIdCached;
		private static string processorId;
	}
}
