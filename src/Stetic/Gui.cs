#pragma warning disable 1591

namespace Stetic
{
	internal class Gui
	{
		static bool initialized = false;
		
		/// <summary>
		/// The flag makes every later call do nothing; the first call does nothing beyond setting
		/// it.
		/// </summary>
		internal static void Initialize (Gtk.Widget iconRenderer)
		{
			if (!initialized) {
				initialized = true;

			}
		}
	}

	internal class ActionGroups
	{
		public static Gtk.ActionGroup GetActionGroup (System.Type type)
		{
			return GetActionGroup (type.FullName);
		}
		
		public static Gtk.ActionGroup GetActionGroup (string name)
		{
			// Returns null for every name.
			return null;
		}
	}
}
#pragma warning restore 1591
