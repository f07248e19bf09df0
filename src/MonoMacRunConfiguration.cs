/*
 * Run configuration that adds nothing to its base beyond its name.
 */
using MonoDevelop.Projects;

namespace MonoDevelop.MonoMac
{
	public class MonoMacRunConfiguration : DotNetProjectRunConfiguration
	{
		public MonoMacRunConfiguration (string name) : base (name)
		{
		}
	}
}
