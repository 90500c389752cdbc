using System;
using Configuration;

// Up to four true/false arguments set the include flags; each is true when not given.
bool[] include = { true, true, true, true };
for (int i = 0; i < args.Length && i < include.Length; i++) include[i] = bool.Parse(args[i]);
Console.WriteLine(DeviceInfoReader.ComposeFirstValue(include[0], include[1], include[2], include[3]));
Console.WriteLine(DeviceInfoReader.ComposeSecondValue(include[0], include[1], include[2], include[3]));
