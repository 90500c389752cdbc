/*
 * Builds short hardware-derived text values from up to four machine readings. For each of four
 * slots, a chosen reading is hashed with MD5 and two digest bytes are appended, or, when the slot
 * is excluded, bytes of a hash of the text built so far are appended instead. A final pair hashed
 * over the whole text ends the value. ReadDeviceId keeps its result in the static fields
 * hasQueried and cachedId, so the device query runs at most once per process. ComposeSecondValue
 * repeats ComposeFirstValue step for step, differing only in the fourth reading.
 */
using System;
using System.Management;

namespace Configuration
{
    #region "Structures & Classes"
    internal sealed partial class DeviceInfoReader
    {
        /// <summary>
        /// Returns groups of two formatted digest bytes, each group followed by the decoded
        /// separator, plus a closing pair with no separator. With all four flags true, the shape is
        /// pair, sep, pair, sep, pair, sep, pair, sep, pair.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string ComposeFirstValue(bool includeFirst, bool includeSecond, bool includeThird, bool includeFourth)
        {
            string value = "";
            byte[] digest;
            // PrepareComponents(true) runs on every call, before the format and separator strings
            // are decoded and before any reading is taken.
            PrepareComponents(true);
            string format = DecodeString(1420);
            string separator = DecodeString(1414);

            if (includeFirst)
            {
                digest = ComputeDigest(EncodeText(GetTextEncoding(), ReadDeviceId()));
                value += digest[3].ToString(format) + digest[11].ToString(format) + separator;
            }
            else
            {
                // An excluded first slot sets the value to a decoded text and appends no
                // separator. The later derived pairs then start from that text rather than from an
                // empty string.
                value = DecodeString(1428);
            }

            if (includeSecond)
            {
                digest = ComputeDigest(EncodeText(GetTextEncoding(), GetBiosSerial()));
                value += digest[3].ToString(format) + digest[11].ToString(format) + separator;
            }
            else
            {
                // When the second reading is excluded, the pair comes from hashing the text built
                // so far, so it still depends on the first slot. Readings take bytes 3 and 11, but
                // each excluded slot uses its own pair of bytes: 15/7 here, 2/14 for the third
                // slot, and 1/9 for the fourth.
                digest = ComputeDigest(EncodeText(GetTextEncoding(), value));
                value += digest[15].ToString(format) + digest[7].ToString(format) + separator;
            }

            if (includeThird)
            {
                digest = ComputeDigest(EncodeText(GetTextEncoding(), GetProcessorId()));
                value += digest[3].ToString(format) + digest[11].ToString(format) + separator;
            }
            else
            {
                digest = ComputeDigest(EncodeText(GetTextEncoding(), value));
                value += digest[2].ToString(format) + digest[14].ToString(format) + separator;
            }

            if (includeFourth)
            {
                digest = ComputeDigest(EncodeText(GetTextEncoding(), GetProcessorOrBoardSerial()));
                value += digest[3].ToString(format) + digest[11].ToString(format) + separator;
            }
            else
            {
                digest = ComputeDigest(EncodeText(GetTextEncoding(), value));
                value += digest[1].ToString(format) + digest[9].ToString(format) + separator;
            }

            // The closing pair hashes the entire value, including every earlier group and
            // separator, so a change in any slot also changes these last two bytes.
            digest = ComputeDigest(EncodeText(GetTextEncoding(), value));
            value += digest[1].ToString(format) + digest[9].ToString(format);
            return value;
        }

        /// <summary>
        /// Follows the same steps and output shape as ComposeFirstValue, and calls
        /// PrepareComponents(true) the same way.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string ComposeSecondValue(bool includeFirst, bool includeSecond, bool includeThird, bool includeFourth)
        {
            string value = "";
            byte[] digest;
            PrepareComponents(true);
            string format = DecodeString(1420);
            string separator = DecodeString(1414);

            if (includeFirst)
            {
                digest = ComputeDigest(EncodeText(GetTextEncoding(), ReadDeviceId()));
                value += digest[3].ToString(format) + digest[11].ToString(format) + separator;
            }
            else
            {
                value = DecodeString(1428);
            }

            if (includeSecond)
            {
                digest = ComputeDigest(EncodeText(GetTextEncoding(), GetBiosSerial()));
                value += digest[3].ToString(format) + digest[11].ToString(format) + separator;
            }
            else
            {
                digest = ComputeDigest(EncodeText(GetTextEncoding(), value));
                value += digest[15].ToString(format) + digest[7].ToString(format) + separator;
            }

            if (includeThird)
            {
                digest = ComputeDigest(EncodeText(GetTextEncoding(), GetProcessorId()));
                value += digest[3].ToString(format) + digest[11].ToString(format) + separator;
            }
            else
            {
                digest = ComputeDigest(EncodeText(GetTextEncoding(), value));
                value += digest[2].ToString(format) + digest[14].ToString(format) + separator;
            }

            if (includeFourth)
            {
                // This is the only step that differs from ComposeFirstValue: the fourth slot reads
                // the board serial as it is, from GetMotherboardId.
                digest = ComputeDigest(EncodeText(GetTextEncoding(), GetMotherboardId()));
                value += digest[3].ToString(format) + digest[11].ToString(format) + separator;
            }
            else
            {
                digest = ComputeDigest(EncodeText(GetTextEncoding(), value));
                value += digest[1].ToString(format) + digest[9].ToString(format) + separator;
            }

            digest = ComputeDigest(EncodeText(GetTextEncoding(), value));
            value += digest[1].ToString(format) + digest[9].ToString(format);
            return value;
        }

        /// <summary>
        /// Returns the cached id after the first call, even an empty one. Callers hash "" when
        /// nothing usable was found.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string ReadDeviceId()
        {
            if (!hasQueried)
            {
                // The flag is set before the query runs. A query that throws therefore leaves
                // cachedId as "" for the rest of the process, with no retry.
                hasQueried = true;
                try
                {
                    string id = String.Empty;
                    // ManagementClass takes a WMI class name, here decoded at run time, and
                    // GetInstances enumerates its instances.
                    ManagementClass managementClass = new ManagementClass(DecodeString(1442));

                    foreach (ManagementObject mon in managementClass.GetInstances())
                    {
                        try
                        {
                            // Once an instance has given an id that passes the checks below, later
                            // instances are skipped. An id cleared by a check lets the next
                            // instance be tried.
                            if (id == String.Empty)
                            {
                                PropertyData idProperty = mon.Properties[DecodeString(1476)];
                                if (idProperty != null && idProperty.Value != null)
                                {
                                    id = idProperty.Value.ToString();
                                    if (id.Length > 0 && id.IndexOf(DecodeString(1502)) >= 0) id = "";

                                    PropertyData typeProperty = mon.Properties[DecodeString(1520)];
                                    // The type value is uppercased with the invariant culture
                                    // before the search. The id at 147 and the kind at 155 are
                                    // compared exactly as reported.
                                    if (typeProperty != null && typeProperty.Value != null && NormalizeText(typeProperty.Value.ToString()).IndexOf(DecodeString(1542)) >= 0) id = "";

                                    PropertyData kindProperty = mon.Properties[DecodeString(1564)];
                                    if (kindProperty != null && kindProperty.Value != null)
                                    {
                                        if (kindProperty.Value.ToString() == DecodeString(1594)) id = "";
                                        if (kindProperty.Value.ToString() == DecodeString(1604)) id = "";
                                    }
                                }
                            }
                        }
                        catch
                        {

                        }
                    }

                    if (id == String.Empty) id = "";
                    cachedId = id;

                    if (id.Length > 0)
                    {
                        // Only the text after the last backslash is kept, so "A\B\C" becomes "C".
                        // An id with no backslash is kept whole.
                        string[] parts = id.Split(new Char[] { '\\' });
                        cachedId = parts[parts.Length - 1];
                    }
                }
                catch
                {
                    cachedId = "";
                }
            }
            return cachedId;
        }

        /// <summary>
        /// Shared by every call in the process. It is read and written only inside ReadDeviceId.
        /// </summary>
        private static bool hasQueried;
        private static string cachedId;

        private static System.Text.Encoding GetTextEncoding()
        {
            // Readings and partial values are hashed as UTF-8 bytes, so non-ASCII characters add
            // more than one byte each.
            return System.Text.Encoding.UTF8;
        }

        private static byte[] EncodeText(System.Text.Encoding encoding, string text)
        {
            // GetProcessorId and the two board readers can return null from their caches: a null
            // reading adds no bytes.
            return text == null ? new byte[0] : encoding.GetBytes(text);
        }

        private static byte[] ComputeDigest(byte[] data)
        {
            // An MD5 digest is always 16 bytes, so the indexes 1 through 15 used by the compose
            // methods are all in range.
            return System.Security.Cryptography.MD5.HashData(data);
        }

        private static string NormalizeText(string text)
        {
            // Uppercases with the invariant culture, so the result does not vary with the
            // machine's locale settings.
            return text.ToUpperInvariant();
        }
    }
    #endregion
}
