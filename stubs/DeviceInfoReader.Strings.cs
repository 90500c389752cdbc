// Stand-in for the hidden string table of the protected build. It decodes nothing:
// PrepareComponents has nothing to prepare and DecodeString gives String.Empty for every offset.
using System;

namespace Configuration
{
    internal sealed partial class DeviceInfoReader
    {
        private static void PrepareComponents(bool prepare)
        {
        }

        private static string DecodeString(int offset)
        {
            return String.Empty;
        }
    }
}
