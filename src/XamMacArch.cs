/*
 * Flag values for target architectures; Default is zero, so i386 | x86_64 equals 3.
 */
using System;

namespace MonoDevelop.MonoMac
{
	[Flags]
	public enum XamMacArch {
		Default = 0,
		i386 = 1,
		x86_64 = 2,
	}
}
